/*
 * Runs an in-flight helicopter lesson, the mission-passed banner, the finale's teardown and a
 * public-address intercom round the dam. Each frame StepHoverLesson refreshes its targets through
 * HoverScan, updates the per-move flags, and then HoverAsk and HoverAgain put up or take down
 * prompts, with at most one stop-and-show hold running at a time. The lesson's delegates read the
 * same `_hv` fields that HoverScan rewrites, so marks and done checks follow the current targets.
 * For the intercom, Horns builds the horns once, Bark queues lines, and StepBarks plays one line
 * at a time through the nearest horns. Electric fire that starts while held triggers ShortOut,
 * which silences the horns for a while.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    public sealed partial class SwingStoryDam : MonoBehaviour
    {
        /// <summary>
        /// Builds the six lesson delegates once; all six are set together, so checking one of them
        /// is enough to guard the rest. The lambdas read the fields when they are called, not when
        /// they are built, so the marks follow whichever helicopter `_hvNear` or `_hvOn` holds at
        /// that moment, and give null when there is none.
        /// </summary>
        void HoverHooks()
        {
            if (_hvMarkNear != null) { return; }
            _hvMarkNear = () => _hvNear != null ? _hvNear.transform.TransformPoint(HvCabin) : (Vector3?)null;
            _hvMarkOn = () => _hvOn != null ? _hvOn.transform.TransformPoint(HvCabin) : (Vector3?)null;
            _hvLocked = () => _hvDidLock;
            _hvPowered = () => _hvDidPower;
            // Only true after step 2 has recorded a baseline: if 3 were down when it began, a
            // fourth downed helicopter makes it true.
            _hvDowned = () => _hvDown0 >= 0 && _choppersDown > _hvDown0;
            _hvMoved = () => _hvDidMove;
        }

        void HoverLessonBegin()
        {
            // Order matters: hooks exist before anything reads them, and saved progress is
            // forgotten before the in-memory flags are cleared.
            try { HoverHooks(); _ogUp.Clear(); HoverLessonForget(); HoverLessonReset(); }
            catch (Exception e) { Oops("the hover's lesson, begun", e); }
        }

        void HoverLessonForget()
        {
            // Saving happens only when at least one stored key was actually deleted.
            bool any = false;
            for (int i = 0; i < HvMoves.Length; i++)
            {
                if (PlayerPrefs.HasKey(OgKey + HvMoves[i])) { PlayerPrefs.DeleteKey(OgKey + HvMoves[i]); any = true; }
                _ogAsked.Remove(HvMoves[i]);
            }
            // The two reminder moves are dropped from `_ogAsked` too, though they have no stored
            // key to delete here.
            _ogAsked.Remove(HvClick); _ogAsked.Remove(HvPick);
            if (any) { PlayerPrefs.Save(); }
        }

        void HoverLessonReset()
        {
            // Clears progress as well as state; `_hvDown0` at -1 means no baseline, and a
            // `_hvSeenAt` of -99 keeps the 0.3 s grace used in StepHoverLesson from counting as
            // near at the start.
            for (int i = 0; i < _hvDone.Length; i++) { _hvDone[i] = false; _hvStopped[i] = false; }
            if (_hvStop >= 0) { SwingStopShow.Release("the lesson reset"); _hvStop = -1; }
            _hvNear = null; _hvOn = null; _hvWasOn = null; _hvOther = _hvMarked = _hvDidLock = _hvDidPower = _hvDidMove = false;
            _hvSerial = 0; _hvDown0 = -1; _hvSeenAt = -99f;
        }

        void HoverLessonDown()
        {
            // Takes prompts and any hold down but keeps progress: the done flags and `_hvDid*`
            // flags are left as they are, unlike in HoverLessonReset.
            if (_hvStop >= 0) { SwingStopShow.Release("the lesson put away"); _hvStop = -1; }
            for (int i = 0; i < HvMoves.Length; i++) { if (OgUp(HvMoves[i])) { Undo(HvMoves[i]); } }
            if (OgUp(HvClick)) { Undo(HvClick); } if (OgUp(HvPick)) { Undo(HvPick); }
            _hvNear = null; _hvOn = null; _hvWasOn = null; _hvOther = _hvMarked = false;
        }

        void StepHoverLesson(Vector3 me)
        {
            try
            {
                // No lesson while an offer is on screen or without a motor, but StepGive still
                // runs on every path.
                if (_offer != 0 || _motor == null) { HoverLessonDown(); StepGive(); return; }
                if (_hvLock == null) { _hvLock = _motor.GetComponent<SwingLockOn>(); }
                // The lock component is fetched once; a motor without SwingLockOn ends the lesson
                // for this frame.
                if (_hvLock == null) { HoverLessonDown(); StepGive(); return; }
                // Cheap to call every frame because of its guard.
                HoverHooks();
                HoverScan(me);
                float now = Time.unscaledTime;
                string atWheel = SwingAbilityWheel.SelectedName;
                bool powered = atWheel == "ELECTRIC" || atWheel == "FIRE";
                // Holding any lock at all counts as the targeting move done.
                if (_hvOn != null) { _hvDidLock = true; }
                // Picking ELECTRIC or FIRE counts only while hovering, and only the first time.
                if (powered && _hvLock.InHover && !_hvDidPower)
                {
                    _hvDidPower = true;
                    if (SwingWheelLesson.Running)
                    {
                        // He has taken it in the hover before the wheel's lesson asked: put the
                        // wheel's lesson away.
                        SwingWheelLesson.Stop();
                        Log("the wheel's lesson put away: he has just taken " + atWheel + " in the hover");
                    }
                }
                int serial = _hvLock.HoverSerial;
                // A flick counts when the locked helicopter changed, the lock is still
                // hover-locked, its serial moved on, and the old one is neither down nor gone, so
                // a kill that frees the lock is not taken as a flick.
                if (_hvWasOn != null && _hvOn != _hvWasOn && _hvLock.HoverLocked && serial != _hvSerial
                    && !_hvWasOn.Down && !_hvWasOn.Gone) { _hvDidMove = true; }
                // The comparison above needs last frame's values, so these are stored only after
                // it.
                _hvSerial = serial;
                _hvWasOn = _hvOn;
                if (_hvNear != null) { _hvSeenAt = now; }
                StepGive();
                bool free = !SwingWheelLesson.Running;
                bool locking = _hvOn != null;
                // In a bare hover a candidate must exist now; otherwise one seen within 0.3 s is
                // enough, so if it was last seen at 10.0 s, it still counts at 10.25 s but not at
                // 10.31 s.
                bool near = _hvLock.HoverBare ? _hvNear != null : now - _hvSeenAt < 0.3f;
                // Step 0 asks only while flying with no wheel lesson running, and either in a bare
                // hover or with no target, on FLIGHT, and not in space.
                bool holding = free && near && _motor.Flying
                    && (_hvLock.HoverBare || (!_hvLock.HasTarget && atWheel == "FLIGHT" && !SwingSpace.InSpace));

                HoverAsk(0, _hvDidLock, holding, OutKeyLS, HvTarget, _hvMarkNear, _hvLocked);
                // Step 1 asks once step 0 is done and a helicopter is locked, while the wheel is
                // still on FLIGHT.
                bool switching = free && _hvDone[0] && locking && atWheel == "FLIGHT";
                HoverAsk(1, _hvDidPower, switching, WheelKey, HvWheel, null, _hvPowered);
                bool burning = free && _hvDone[0] && _hvDone[1] && locking && powered;
                // The downed count is captured on the first frame step 2 asks: with 5 down then, a
                // sixth satisfies it.
                if (burning && _hvDown0 < 0) { _hvDown0 = _choppersDown; }
                HoverAsk(2, _hvDown0 >= 0 && _choppersDown > _hvDown0, burning, SwingPrompt.RT,
                    "HOLD  ·  BRING IT DOWN", _hvMarkOn, _hvDowned);
                // The two reminders repeat the first two moves until step 2 is done, each only
                // after its own step is done.
                bool again = !_hvDone[2];
                HoverAgain(HvClick, again && holding && _hvDone[0], OutKeyLS, HvTarget, _hvMarkNear);
                HoverAgain(HvPick, again && switching && _hvDone[1], WheelKey, HvWheel, null);
                // Step 3 is offered only on a pad and only when HoverScan found another helicopter
                // on screen.
                HoverAsk(3, _hvDidMove, free && _hvDone[2] && locking && _hvOther && SwingPrompt.Pad,
                    "FLICK RS", "FLICK  ·  NEXT TARGET", null, _hvMoved);
                // Marked when a lock or click prompt is up and a candidate exists, or the down
                // prompt is up while locked.
                _hvMarked = ((OgUp(HvLock) || OgUp(HvClick)) && _hvNear != null) || (OgUp(HvDown) && _hvOn != null);

                // Stop and show: the first time a move's prompt is up and not yet done, the game
                // holds and shows it, until it is done, its prompt goes, or the hold runs out.
                if (_hvIn == null) { _hvIn = _motor.GetComponent<SwingInput>(); }
                // At most one new hold starts per frame, since the loop stops once `_hvStop` is
                // set, and `_hvStopped` lets each move hold only once until a reset.
                for (int i = 0; i < 4 && _hvStop < 0; i++)
                {
                    if (_hvStopped[i] || _hvDone[i] || !OgUp(HvMoves[i])) { continue; }
                    _hvStopped[i] = true; _hvStop = i;
                    if (i == 0) { SwingStopShow.Hold(OutKeyLS, "TARGET THE HELICOPTER", "CLICK  ·  YOU'LL FLOAT RIGHT HERE, LOCKED ON", _hvMarkNear); }
                    else if (i == 1) { SwingStopShow.Hold(WheelKey, "SWITCH TO ELECTRIC OR FIRE", "HOLD  ·  YOU STAY UP IN THE AIR", _hvMarkOn); }
                    else if (i == 2) { SwingStopShow.Hold(SwingPrompt.RT, "BRING IT DOWN", "HOLD  ·  IT AIMS FOR YOU", _hvMarkOn); }
                    else { SwingStopShow.Hold("RS", "NEXT HELICOPTER", "FLICK  ·  YOU KEEP YOUR HEIGHT", null); }
                    Log("the hover's lesson · stop and show: " + HvMoves[i]);
                }
                if (_hvStop >= 0)
                {
                    // A hold ends when its move is done or its prompt is gone; step 1 also ends
                    // when the wheel opens, step 2 when either web trigger is held, and step 3
                    // when the look stick passes 0.6 sideways.
                    bool done = _hvStop == 0 ? (_hvDidLock || !OgUp(HvLock))
                        : _hvStop == 1 ? (_hvDidPower || SwingAbilityWheel.Open || !OgUp(HvPower))
                        : _hvStop == 2 ? ((_hvIn != null && (_hvIn.RightWebHeld || _hvIn.LeftWebHeld)) || !OgUp(HvDown))
                        : (_hvDidMove || (_hvIn != null && Mathf.Abs(_hvIn.Look.x) > 0.6f) || !OgUp(HvNext));
                    bool gone = !SwingStopShow.Holding;
                    // Releasing sets `_hvStop` back to -1, which lets the loop above start the
                    // next move's hold.
                    if (done || gone) { SwingStopShow.Release(HvMoves[_hvStop] + (done ? " done" : " (timed out)")); _hvStop = -1; }
                }
            }
            catch (Exception e) { _hvMarked = false; Oops("the hover's lesson", e); }
        }

        // Which helicopter the lock holds, which free one within 150 m is best to take next, and
        // whether another one is on screen within 300 m of the camera.
        void HoverScan(Vector3 me)
        {
            // Cleared on every call, so the three results only ever describe this frame.
            _hvNear = null; _hvOn = null; _hvOther = false;
            SwingHeliDamage already = _hvLock.HoverHeli;
            var cam = Camera.main;
            // Only helicopters whose police flag equals Villain are considered.
            bool want = Villain;
            // Candidates for taking are searched only until step 2 is done; the locked and
            // on-screen checks still run after that.
            bool asking = !_hvDone[2];
            float best = float.MaxValue;
            for (int i = 0; i < _choppers.Count; i++)
            {
                var h = _choppers[i];
                if (h == null || h.Down || h.Gone || h.plan == SwingStoryDamChopper.Plan.Escape) { continue; }
                if (h.police != want || h == _his || !h.takeable) { continue; }
                var rig = h.Rig;
                var damage = rig != null ? rig.Damage : null;
                // The locked helicopter becomes `_hvOn` and is skipped for both the on-screen test
                // and candidacy.
                if (already != null && damage == already) { _hvOn = h; continue; }
                Vector3 at = h.transform.TransformPoint(HvCabin);
                // On screen means within 300 m of the camera, more than 0.3 in front of it, and
                // inside a 6% margin of the viewport.
                if (cam != null && (at - cam.transform.position).sqrMagnitude < 300f * 300f)
                {
                    Vector3 v = cam.WorldToViewportPoint(at);
                    if (v.z > 0.3f && v.x > 0.06f && v.x < 0.94f && v.y > 0.06f && v.y < 0.94f) { _hvOther = true; }
                }
                // The 150 m radius is compared as squared lengths, which avoids a square root.
                if (!asking || damage == null || (at - me).sqrMagnitude > 150f * 150f) { continue; }
                float d;
                // Among those the lock would take, the smallest distance reported by
                // HoverWouldTake wins.
                if (_hvLock.HoverWouldTake(damage, out d) && d < best) { best = d; _hvNear = h; }
            }
        }

        void HoverAsk(int i, bool did, bool ask, string key, string what, Func<Vector3?> mark, Func<bool> done)
        {
            // Once a step is done it is never asked again until HoverLessonReset.
            if (_hvDone[i]) { return; }
            string move = HvMoves[i];
            bool up = OgUp(move);
            if (did)
            {
                // A move done while its prompt is up is not marked done here; this waits until the
                // prompt has gone.
                if (up) { return; }
                if (!Did(move))
                {
                    // Writes the same OgKey-plus-move key that HoverLessonForget deletes, so
                    // stored progress and this flag agree.
                    PlayerPrefs.SetInt(OgKey + move, 1); PlayerPrefs.Save();
                    OutLog("lesson · " + move + " done (its prompt was not up when he did it)");
                }
                _hvDone[i] = true;
                return;
            }
            // When the step should not be asked, any prompt still up is taken down.
            if (!ask) { if (up) { Undo(move); } return; }
            Do(move, key, what, mark, done);
        }

        void HoverAgain(string move, bool ask, string key, string what, Func<Vector3?> mark)
        {
            // Reminders keep no done state of their own: up while asked, down otherwise.
            if (ask) { Do(move, key, what, mark); }
            else if (OgUp(move)) { Undo(move); }
        }

        void EnterPassed()
        {
            // The banner's fade and its 6.5 s end are both timed from `_passedAt`.
            _passedAt = Time.unscaledTime;
            _passedShown = true;
            PowersFor(Done);
            Daybreak();
            SwingSfx.Ui("finish");
            Music(null, 0f, 2f);
            Log("MISSION PASSED · ALL POWERS UNLOCKED");
        }

        int TickPassed(Vector3 me)
        {
            // 6.5 s is past the end of the fade, which finishes at 5.6 + 0.7 = 6.3 s, so the
            // banner is gone before the step changes.
            if (Time.unscaledTime - _passedAt > 6.5f) { return Done; }
            return Passed;
        }

        void DrawPassed(float W, float H, float k)
        {
            float t = Time.unscaledTime - _passedAt;
            // Fades in over 0.35 s and fades out from 5.6 s over 0.7 s. Below 0.002
            // nothing is drawn.
            float a = Smooth(t / 0.35f) * (1f - Smooth((t - 5.6f) / 0.7f));
            if (a <= 0.002f) { return; }
            string one = "MISSION PASSED";
            string two = "ALL POWERS UNLOCKED";
            float cy = H * 0.3f;
            // A plate behind the words.
            float bar = SwingUI.Width(one, 44f, true) + 160f * k;
            // The plate is the headline's width at size 44 plus 160 scaled units, centred, and
            // drawn at half the text's alpha.
            SwingUI.Plate(new Rect(W * 0.5f - bar * 0.5f, cy - 6f * k, bar, 110f * k), 0.5f * a);
            SwingUI.Text(new Rect(0f, cy, W, 58f * k), one, 44, new Color(SwingUI.GoodC.r, SwingUI.GoodC.g, SwingUI.GoodC.b, a), TextAnchor.MiddleCenter, true);
            SwingUI.Text(new Rect(0f, cy + 56f * k, W, 40f * k), two, 28, new Color(SwingUI.Ink.r, SwingUI.Ink.g, SwingUI.Ink.b, a), TextAnchor.MiddleCenter, true);
        }

        void UpdateFinale()
        {
            // Offer polling runs only while `_watchOffer` is set.
            if (_watchOffer && _motor != null) { OfferTick(_motor.transform.position); }
            if (_escapeAt > 0f && Time.time > _escapeAt && _his != null && _motor != null)
            {
                // Reset to -1 first so the escape fires only once; he flees along the line from
                // the player through him.
                _escapeAt = -1f;
                _his.Escape(_his.Position - _motor.transform.position);
                _his.topSpeed = 45f;
            }
        }

        void DrawExtras(float W, float H, float k)
        {
            if (_step == Fly && _flyCard && _offer == 0)
            {
                // The choppers-left count is coloured by side: blue when Villain, otherwise
                // FLIGHT's wheel colour.
                SwingHud.Count("dam.choppers", "CHOPPERS LEFT", Opposing(), Villain
                    ? BlueC : SwingAbilityWheel.ColourOf("FLIGHT"), 10);
                float since = Time.time - _flyCardAt;
                // The toast is said once per fly card, because `_flyToldFor` is keyed on the
                // card's time, between 2.5 s and 16 s after the card and never over the wheel
                // lesson or a hover prompt.
                if (_flyToldFor != _flyCardAt && since > 2.5f && since < 16f && !SwingWheelLesson.Running && !HoverPrompting)
                {
                    _flyToldFor = _flyCardAt;
                    SwingToast.Say("FLY INTO THEM AT SPEED  ·  OR ANY ABILITY", SwingToast.Rank.Info, 10f, "dam.fly");
                }
            }
            if (_step == Fly && _offer == 3)
            {
                float ty = H * 0.54f;
                DrawSub(W, H, k, ty, "THE SHARK MAN", BlueC, "You're impressive. We should team up.");
                _choice.Draw(ty + 70f * k, "TEAM UP", "KILL HIM");
            }
            if (_step == Passed && _passedShown) { DrawPassed(W, H, k); }
            // The black fade is drawn last, so it covers everything above.
            float b = FadeBlack();
            if (b > 0.002f) { SwingUI.Fill(new Rect(0, 0, W, H), new Color(0f, 0f, 0f, b)); }
        }

        // The finale cleared: the blue door, the strap, the door's voice and light go.
        void StrikeFinale()
        {
            // Any open offer is closed before its pieces are destroyed.
            if (_hid != null || _froze) { OfferOver(); }
            if (_blueDoor != null) { UnityEngine.Object.Destroy(_blueDoor.gameObject); }
            if (_strap != null) { UnityEngine.Object.Destroy(_strap.gameObject); }
            if (_doorVoice != null) { UnityEngine.Object.Destroy(_doorVoice.gameObject); }
            if (_doorLight != null) { UnityEngine.Object.Destroy(_doorLight.gameObject); }
            // References are cleared after destruction so later null checks, as in UpdateFinale,
            // skip them.
            _blueDoor = null; _strap = null; _doorVoice = null; _his = null; _doorLight = null;
            _flyCard = _launched = _retreated = _passedShown = _killing = _watchOffer = false;
            _offer = 0;
            _escapeAt = -1f; _flyCardAt = 0f;
            // Settings are left alone while a cutscene plays.
            if (_input != null && !SwingCutscene.Playing) { _input.SetSettingsOpen(false); }
            StrikeHoverLesson();
        }

        void StrikeHoverLesson()
        {
            // Prompts go first, then stored progress, then state; `_hvLock` is cleared so it is
            // fetched again next time.
            try { HoverLessonDown(); HoverLessonForget(); HoverLessonReset(); _hvLock = null; }
            catch (Exception e) { Oops("the hover's lesson, put away", e); }
        }

        int TryAgain(int step)
        {
            // Cross has its own retry; every other step moves the player to its start spot, when
            // one is found, before staging.
            if (step == Cross) { return TryAgainCross(); }
            if (FindHim() && StartSpot(step, out Vector3 at, out float yaw))
            {
                SwingFastTravel.ToSpot(_motor, at, out string how);
                _motor.FaceYaw(yaw);
            }
            StageFor(step);
            return step;
        }

        /// <summary>
        /// Static entry points that act on the instance held in `It`.
        /// </summary>
        public static void ColumnOn() => It.SetColumn(true);
        public static void ColumnOff() => It.SetColumn(false);

        // ---- PA horns and the intercom's barks ---------------------------------------------------

        void Horns()
        {
            // Built once, and only after the dam exists.
            if (_horns.Count > 0 || !SwingDam.Built) { return; }
            if (_hornMat == null)
            {
                // One material is made once and shared by every pole and horn head.
                _hornMat = new Material(Shader.Find("Standard")) { name = "PAHorn",
                    color = new Color(0.62f, 0.64f, 0.6f) };
                _hornMat.SetFloat("_Glossiness", 0.35f);
            }
            var spots = new List<(Vector3 at, Vector3 faces)>();
            Vector3 top = Axis;
            float mast = SwingDam.LightTop.y - 4.6f;
            for (int i = 0; i < 4; i++)
            {
                // Four spots at quarter turns, offset by 0.35 rad, 15.2 m out from the axis at
                // mast height, each facing outward.
                float a = i * Mathf.PI * 0.5f + 0.35f;
                var outward = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                spots.Add((new Vector3(top.x, mast, top.z) + outward * 15.2f, outward));
            }
            // The bridge end gets a horn 8.6 m either side, each facing back toward the end; the
            // gate gets a pair 6 m apart, each facing away from it.
            Vector3 bEnd = SwingDam.BridgeIslandEnd, bFwd = Quaternion.Euler(0f, SwingDam.BridgeIslandEndYaw + 90f, 0f) * Vector3.forward;
            spots.Add((bEnd + bFwd * 8.6f, -bFwd));
            spots.Add((bEnd - bFwd * 8.6f, bFwd));
            Vector3 gEnd = SwingDam.OutsideGate, gFwd = Quaternion.Euler(0f, SwingDam.OutsideGateYaw + 90f, 0f) * Vector3.forward;
            spots.Add((gEnd + gFwd * 6f, gFwd)); spots.Add((gEnd - gFwd * 6f, -gFwd));
            foreach (var p in SwingDam.GuardPosts)
            {
                // Only the posts outside every zone get a horn.
                if (SwingDam.ZoneOf(p.at + Vector3.up) != null) { continue; }
                spots.Add((p.at + p.Rotation * new Vector3(1.4f, 0f, -0.6f), p.Rotation * Vector3.forward));
            }
            // No more than 18 horns are made, taken in the order the spots were added.
            for (int i = 0; i < spots.Count && _horns.Count < 18; i++)
            {
                var (at, faces) = spots[i];
                Vector3 f = Flatten(faces);
                // A facing with almost no horizontal part falls back to world forward before it is
                // normalised.
                if (f.sqrMagnitude < 0.01f) { f = Vector3.forward; }
                f.Normalize();
                var root = new GameObject("PA horn (dam)").transform;
                root.SetParent(Set, false);
                root.position = at;
                root.rotation = Quaternion.LookRotation(f);
                var pole = SwingPrimitives.Create(root, "PA pole", PrimitiveType.Cylinder, _hornMat);
                // A Unity cylinder is 2 units tall, so a 1.6 y-scale at 1.6 up gives a 3.2 m pole;
                // the head sits at 3.15 m, the height the sparks and sounds use below.
                pole.localPosition = new Vector3(0f, 1.6f, 0f);
                pole.localScale = new Vector3(0.08f, 1.6f, 0.08f);
                var head = SwingPrimitives.Create(root, "PA horn", PrimitiveType.Cylinder, _hornMat);
                head.localPosition = new Vector3(0f, 3.15f, 0.16f);
                head.localRotation = Quaternion.Euler(80f, 0f, 0f);
                head.localScale = new Vector3(0.36f, 0.2f, 0.36f);
                // The voice: top priority, mostly 3D, linear rolloff from 20 m out to 220 m.
                var src = root.gameObject.AddComponent<AudioSource>();
                src.priority = 0; src.spatialBlend = 0.65f; src.spread = 110f; src.dopplerLevel = 0f;
                src.playOnAwake = false; src.rolloffMode = AudioRolloffMode.Linear;
                src.minDistance = 20f; src.maxDistance = 220f;
                _horns.Add(new Horn { t = root, src = src });
            }
            Log(_horns.Count + " PA horns up round the island");
        }

        void Bark(string clip, string text, int last = 33, Func<bool> ok = null)
        {
            // Each clip is queued at most once until StrikeHorns clears `_barked`.
            if (_barked.Contains(clip)) { return; }
            _barked.Add(clip);
            _barkQueue.Add((clip, text, last, ok));
        }

        void StepBarks()
        {
            if (_horns.Count == 0) { return; }
            float now = Time.unscaledTime;
            if (_volt == null && _motor != null) { _volt = _motor.GetComponent<SwingElectricArc>(); }
            // ShortOut fires only on the frame the electric hold begins, not on every frame it is
            // held.
            bool bolt = SwingAbilityWheel.ElectricEnabled && _volt != null && _volt.Holding;
            if (bolt && !_voltWas) { ShortOut(); }
            _voltWas = bolt;

            if (_stutterUntil > 0f)
            {
                // At 23 cycles a second, the sound is on for 45% of each cycle while stuttering.
                bool on = Mathf.Repeat(now * 23f, 1f) < 0.45f;
                foreach (var h in _horns) { if (h.src != null && h.src.isPlaying) { h.src.volume = on ? LineLevel(0.8f) : 0f; } }
                if (now > _stutterUntil) { _stutterUntil = -1f; StopBark(true); }
            }
            if (_deadUntil > 0f)
            {
                // Silent while shorted out; afterwards the back-on sound plays once, and the next
                // line waits at least 1.2 s.
                if (now < _deadUntil) { return; }
                _deadUntil = -1f;
                if (!_backSaid) { _backSaid = true; HornsSay("pa_back", 0.7f); }
                _barkNextAt = Mathf.Max(_barkNextAt, now + 1.2f);
            }
            // A line counts as finished 0.3 s after its length.
            if (_barkOn && now - _barkStartAt > _barkLen + 0.3f) { _barkOn = false; }
            // Only the front of the queue is checked: lines past their last step, or whose `ok`
            // now says no, are dropped until a playable one leads.
            while (_barkQueue.Count > 0 && (_step > _barkQueue[0].last
                || (_barkQueue[0].ok != null && !_barkQueue[0].ok())))
            {
                Log("the intercom's \"" + _barkQueue[0].text + "\" has missed its moment: not said");
                _barkQueue.RemoveAt(0);
            }
            if (_barkOn || _barkQueue.Count == 0 || now < _barkNextAt || _card != null
                || SwingCutscene.Playing || _motor == null) { return; }

            var (clip, text, _, _) = _barkQueue[0];
            _barkQueue.RemoveAt(0);
            var vo = Resources.Load<AudioClip>("VO/" + clip);
            _barkText = text; _barkStartAt = now; _barkOn = true;
            // Without a clip the text's estimated length stands in, so subtitles and pacing still
            // work.
            _barkLen = vo != null ? vo.length : LineLength(null, text);
            // The next word comes soon while he holds fire, otherwise 12 to 20 seconds on.
            _barkNextAt = now + _barkLen + (_holdFire ? UnityEngine.Random.Range(1.2f, 2.5f) : UnityEngine.Random.Range(12f, 20f));
            // The three nearest horns play the word, slightly staggered.
            Vector3 me = _motor.transform.position;
            // Every horn is stopped, then the three nearest play the clip, delayed 0, 0.075 and
            // 0.15 s.
            _horns.Sort((a, b) => (a.t.position - me).sqrMagnitude.CompareTo((b.t.position - me).sqrMagnitude));
            for (int i = 0; i < _horns.Count; i++)
            {
                var h = _horns[i];
                if (h.src == null) { continue; }
                h.src.Stop();
                if (i < 3 && vo != null) { Speak(h.src, vo, DuckBark, i == 0 ? OgSurgeLen : 0.5f, i * 0.075f); }
            }
            Log("INTERCOM: \"" + text + "\"" + (vo == null ? " (no VO/" + clip + " yet)" : ""));
        }

        // His bolts short the PA out for four seconds: the three nearest horns spark, and a word
        // being said stutters and is cut.
        void ShortOut()
        {
            if (_horns.Count == 0 || _motor == null) { return; }
            // Sparks and crackle come only when the PA was not already dead; later bolts just
            // extend the four seconds.
            bool first = _deadUntil < 0f;
            _deadUntil = Time.unscaledTime + 4f;
            _backSaid = false;
            if (_barkOn)
            {
                _stutterUntil = Time.unscaledTime + 0.35f;
                // The next line is pushed to at least 1.5 s after the PA comes back.
                _barkNextAt = Mathf.Max(_barkNextAt, _deadUntil + 1.5f);
            }
            if (!first) { return; }
            Vector3 me = _motor.transform.position;
            _horns.Sort((a, b) => (a.t.position - me).sqrMagnitude.CompareTo((b.t.position - me).sqrMagnitude));
            for (int i = 0; i < _horns.Count && i < 3; i++)
            {
                Vector3 p = _horns[i].t.position + Vector3.up * 3.15f;
                SwingFire.Sparks(p, 16, 5f);
                SwingSfx.Scene("pa_crackle", p, 1f, 18f, 22000f);
            }
            Log("the PA shorted out (his bolts)");
        }

        void HornsSay(string sfx, float scale)
        {
            if (_motor == null) { return; }
            Vector3 me = _motor.transform.position;
            _horns.Sort((a, b) => (a.t.position - me).sqrMagnitude.CompareTo((b.t.position - me).sqrMagnitude));
            // The two nearest horns play it, from the horn heads' height.
            for (int i = 0; i < _horns.Count && i < 2; i++)
            {
                SwingSfx.Scene(sfx, _horns[i].t.position + Vector3.up * 3.15f, scale, 16f, 22000f);
            }
        }

        void StopBark(bool cut)
        {
            foreach (var h in _horns) { if (h.src != null) { h.src.Stop(); } }
            if (_barkOn) { SpokeEnd(); }
            if (_barkOn && cut)
            {
                // A cut line's length becomes the time it played, so the subtitle fades from the
                // cut.
                _barkLen = Time.unscaledTime - _barkStartAt;
                Log("the intercom cut off");
            }
            _barkOn = false;
        }

        void DrawBark(float W, float H, float k)
        {
            if (_barkText == null) { return; }
            float t = Time.unscaledTime - _barkStartAt;
            // Past the line's length plus 1.2 s, the subtitle is not drawn at all.
            if (t > _barkLen + 1.2f) { return; }
            // Fades in over 0.15 s and out over 0.5 s from 0.3 s past its length: a 3 s line is
            // full until 3.3 s and gone by 3.8 s.
            float a = Smooth(t / 0.15f) * (1f - Smooth((t - _barkLen - 0.3f) / 0.5f));
            // Dims to 20% in the same phase in which StepBarks mutes the horns.
            if (_stutterUntil > 0f && Mathf.Repeat(Time.unscaledTime * 23f, 1f) > 0.45f) { a *= 0.2f; }
            // Never drawn over a line that is already up.
            if (LineUp) { return; }
            DrawSub(W, H, k, H * 0.66f, "INTERCOM", new Color(0.62f, 0.78f, 1f), _barkText, a);
        }

        void StrikeHorns()
        {
            foreach (var h in _horns) { if (h.t != null) { UnityEngine.Object.Destroy(h.t.gameObject); } }
            _horns.Clear();
            _barkQueue.Clear(); _barked.Clear();
            _barkText = null; _barkOn = false; _deadUntil = -1f;
            // `_backSaid` is set true so no back-on sound follows a teardown.
            _stutterUntil = -1f; _backSaid = true;
        }

        static bool OpenWaterFor(Vector3 mid, Vector3 fwd, bool ahead)
        {
            var across = Vector3.Cross(Vector3.up, fwd);
            // The grid runs 6 m along and 5.9 m across; rows beyond 2 ahead sample only the centre
            // line, giving 18 points when `ahead` is set and 15 otherwise.
            for (int i = -2; i <= (ahead ? 5 : 2); i++)
            for (int j = -1; j <= 1; j++)
                if (i <= 2 || j == 0)
                {
                    Vector3 at = mid + fwd * (i * 6f) + across * (j * 5.9f);
                    // Coordinates are scaled by 6.76 before the land and bridge queries; any hit
                    // means no open water.
                    if (SwingOcean.IsLand(at.x * 6.76f, at.z * 6.76f)
                        || SwingDam.OnBridge(at.x * 6.76f, at.z * 6.76f))
                    { return false; }
                }
            return true;
        }
    }
}
