/*
 * Locks the player's aim and camera onto things, in two modes that share one set of fields. While
 * aloft, a press of the fight input enters a hover that marks or locks a man, helicopter, vehicle
 * or bare place under the crosshair, or stays bare; the lock rides its target, re-picks when the
 * target goes, and can be flicked left or right. On the ground, the same press scores opponents,
 * passers-by, the rival, range boards and registered level pieces and keeps the best one while the
 * input is held. LateUpdate drives both modes each frame in a fixed order: press edge, button
 * breaks, follow, gone check, tracking, flick, settle, then camera framing. Candidate lists and
 * the raycast buffer are refilled by each picker in turn, so a result must be used before the next
 * picker runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{

    public sealed class SwingLockOn : MonoBehaviour
    {
        /// <summary>
        /// Scale between transform space and the "cm" space used by opponent, bystander, rival and
        /// chest positions: those are divided by U to reach transform space, and transform
        /// positions are multiplied by U to reach theirs (PlayerSource is transform.position *
        /// 6.76).
        /// </summary>
        const float U = 6.76f;
        /// <summary>
        /// Default reach of the ground lock in the chest scale; the static Consider uses it as the
        /// range when a caller gives none.
        /// </summary>
        public const float LockRange = 95f;
        public const float LockDrop = 125f;
        /// <summary>
        /// Crosshair reach in transform space for the grab pick, the physics ray and the
        /// fixed-height plane; TrackPoint also drops a point past sqrt(1.7) times this, about 1173.
        /// </summary>
        public const float PointRange = 900f;

        /// <summary>
        /// Helicopter cone half-width in degrees; HoverPick divides a miss by it, so a helicopter
        /// missed by 7.5 degrees scores 0.5.
        /// </summary>
        const float HeliCone = 15f;
        const float HeliReach = 300f;
        const float HeliRadius = 3.5f;
        /// <summary>
        /// Man cone in degrees; narrower than the helicopter's, so a man missed by 4 degrees scores
        /// 4 / 8 = 0.5 while a helicopter missed by 4 would score about 0.27.
        /// </summary>
        const float ManCone = 8f;
        const float ManReach = 120f;
        const float ManRadius = 0.6f;
        /// <summary>
        /// Reach for vehicle candidates in AddVehicle, and for assisted vehicle picks in HoverPick,
        /// measured from the gather origin.
        /// </summary>
        const float VehicleReach = 150f;
        /// <summary>
        /// Angular tolerance of AssistMover, in degrees after the target's own angular radius is
        /// taken off; it also divides the assist miss into a score comparable with the cone scores.
        /// </summary>
        const float AssistDeg = 6f;
        /// <summary>
        /// Subtracted downward in the chest scale from the chest bone when no drawn chest renderer
        /// can be found.
        /// </summary>
        const float CentreMassDrop = 0.4f;
        /// <summary>
        /// Board lock reach for Pick and SwitchBoard; BoardDrop, which is larger, is the horizontal
        /// distance past which StillValidCurrent lets a held board go.
        /// </summary>
        const float BoardRange = 560f;
        const float BoardDrop = 620f;

        /// <summary>
        /// PlayerPrefs key stems for the hover hints; HintShow appends "." and the live save
        /// number, so counts are kept per save.
        /// </summary>
        const string HintBareKey = "swing.hover.hint.bare";
        const string HintLockKey = "swing.hover.hint.lock";
        const string HintDropKey = "swing.hover.hint.drop";
        const string HintMarkKey = "swing.hover.hint.mark";
        /// <summary>
        /// A hint is shown at most this many times per save and key, and lives this many seconds on
        /// screen (HintReads) before HoverHint hides it.
        /// </summary>
        const int HintTimes = 3;
        const float HintReads = 7f;

        // The instant the player actually looks away, the lock lets go.
        static readonly float LockBreakCos = Mathf.Cos(1.02f);
        /// <summary>
        /// Local offset on a helicopter's transform used as its aim point by GatherHover and
        /// HoverWouldTake, and measured against HeliReach.
        /// </summary>
        static readonly Vector3 HeliAim = new Vector3(0f, 0.3f, 1.2f);

        /// <summary>
        /// Scene references; Awake fills motor, input and view from this object or the main camera,
        /// and Resolve fills director, cameraRig and view every LateUpdate when they are missing.
        /// </summary>
        public SwingOpponentDirector director;
        public SwingCameraRig cameraRig;
        public SwingPlayerMotor motor;
        public SwingInput input;
        public Camera view;

        /// <summary>
        /// Sibling components fetched lazily by GetComponent on first use and kept; _pickRival is
        /// found by a scene search in Pick.
        /// </summary>
        SwingGunner _gunner;
        SwingWebSystem _webs;
        SwingElectricArc _volt;
        SwingFirePower _fire;
        SwingPlayerCombatState _down;
        SwingRival _pickRival;

        // ----------------------------------------------------------- things

        // Pieces of the level a lock can land on.
        public interface IThing
        {
            /// <summary>
            /// A point in transform space; Pick and CurrentChest multiply it by U before scoring or
            /// aiming, and only pieces whose Lockable is true are taken or kept.
            /// </summary>
            Vector3 LockPoint { get; }
            bool Lockable { get; }
        }
        /// <summary>
        /// Registry of level pieces scanned by Pick; null entries and pieces that are not lockable
        /// are skipped.
        /// </summary>
        public static readonly List<IThing> Things = new List<IThing>(4);

        /// <summary>
        /// What the hover lock holds: None for a plain point or no lock, Place for a spot on a
        /// surface or in the open, the rest for picked bodies.
        /// </summary>
        public enum HoverLock
        {
            None = 0,
            Man = 1,
            Vehicle = 2,
            Helicopter = 3,
            Place = 4,
        }

        /// <summary>
        /// One hover candidate: at is the world aim point, on the transform the point rides (left
        /// null for men from GatherHover), and radius widens the cone in Miss and shortens the
        /// sight ray in HoverSees.
        /// </summary>
        struct HoverCand
        {
            public HoverLock kind;
            public SwingOpponent man;
            public SwingHeliDamage heli;
            public Transform on;
            public Vector3 at;
            public float radius;
        }

        // ----------------------------------------------------------- point

        public bool HasPoint { get; private set; }

        // The transform the point rides on, or null when it was laid in space.
        public Transform PointOn { get; private set; }
        /// <summary>
        /// A riding point is re-transformed from _pointLocal on every read, so it moves and turns
        /// with its transform; once that transform is destroyed, Unity's null comparison makes this
        /// fall back to _pointWorld until TrackPoint clears the point.
        /// </summary>
        public Vector3 PointWorld
        {
            get { return PointOn != null ? PointOn.TransformPoint(_pointLocal) : _pointWorld; }
        }
        /// <summary>
        /// Smoothed by TrackPoint and zeroed by SetPoint, so it reads zero on the first frame of a
        /// new point.
        /// </summary>
        public Vector3 PointVelocity { get { return _pointVel; } }

        // World position and rotation about the world up only.
        public Quaternion PointFrame { get { return _pointFrame; } }
        /// <summary>
        /// Only the yaw is kept, eased in TrackPoint, so pitch and roll of a rocking carrier never
        /// reach the frame.
        /// </summary>
        Quaternion _pointFrame = Quaternion.identity;

        /// <summary>
        /// One shared buffer for every raycast here; RaycastNonAlloc keeps at most 16 hits in no
        /// set order, and each user reads it straight after its own cast.
        /// </summary>
        readonly RaycastHit[] _pointHits = new RaycastHit[16];

        /// <summary>
        /// _pointLocal is in PointOn's space; _pointWorld is used only when the point does not
        /// ride, or for men, whose point HoverFollow rewrites each frame.
        /// </summary>
        Vector3 _pointLocal;
        Vector3 _pointWorld;
        Vector3 _pointLast;
        Vector3 _pointVel;
        float _pointYaw;      // the ride's heading, eased: tilt rolls, turns must not snap
        /// <summary>
        /// Time.time at SetPoint; TrackPoint waits 0.4 s after it before a landing can clear the
        /// point.
        /// </summary>
        float _pointAt;
        /// <summary>
        /// False right after SetPoint, so the first TrackPoint frame stores a position and computes
        /// no velocity from the old target.
        /// </summary>
        bool _pointLastSet;
        bool _pressPrev;        // the press edge, read in LateUpdate only
        /// <summary>
        /// Remembers that the point was attached, so a later null PointOn is read as the carrier
        /// being destroyed rather than as a point laid in space.
        /// </summary>
        bool _pointRides;
        bool _pointFlown;       // it has left the ground at least once

        /// <summary>
        /// Drops the point and every hover lock reference and mark, and clears the static ViewHeld;
        /// HoverBare and the ground targets are left alone, so HoverLetGo sets bare after it and
        /// HoverEnd clears bare itself.
        /// </summary>
        public void ClearPoint()
        {
            HasPoint = false;
            PointOn = null;
            _pointRides = false;
            ViewHeld = false;
            HoverKind = HoverLock.None;
            _hMan = null;
            _hHeli = null;
            _hChopper = null;
            _hChopperCols = null;
            HoverMarked = false;
            _markAimSet = false;
        }

        /// <summary>
        /// ViewHeld is static, so a disabled component would otherwise leave it true for every
        /// reader.
        /// </summary>
        void OnDisable()
        {
            ViewHeld = false;
        }

        // ---------------------------------------------------------------- hover

        SwingOpponent _hMan;
        /// <summary>
        /// Set by HoverTake: the helicopter held, and when it sits under a story dam chopper, that
        /// chopper and all its colliders for the crosshair test in HoverChopperOwed.
        /// </summary>
        SwingHeliDamage _hHeli;
        SwingStoryDamChopper _hChopper;
        Collider[] _hChopperCols;
        /// <summary>
        /// Time of the last floating frame or the last lock change; HoverSettle and the power keep
        /// test allow 0.6 s off the float from it.
        /// </summary>
        float _hoverUpAt;
        /// <summary>
        /// Stick flick latch for the hover: armed when the stick is under 0.3, fired once past
        /// 0.75, and disarmed by HoverTake and by open menus.
        /// </summary>
        bool _hoverFlickArmed;
        bool _wasInHover;
        /// <summary>
        /// Set when HoverEnd logs, so HoverSettle does not log the drop a second time when it sees
        /// InHover fall.
        /// </summary>
        bool _hoverEndLogged;
        /// <summary>
        /// Set when the hover ended while the ability wheel was open; HoverSettle then reselects
        /// FLIGHT once the wheel closes.
        /// </summary>
        bool _flightOwed;
        /// <summary>
        /// The power name last logged as taken in the hover, so each change is logged and resets
        /// the hint only once.
        /// </summary>
        string _hoverSetWas;

        /// <summary>
        /// The marked surface normal, kept in PointOn's space when the point rides so MarkNormal
        /// turns with the carrier, otherwise kept in world space.
        /// </summary>
        Vector3 _markNLocal;
        Vector3 _markNWorld;
        /// <summary>
        /// A marked vehicle's top aim point in its own space, filled by HoverMark from the
        /// vehicle's gathered candidate.
        /// </summary>
        Vector3 _markAimLocal;
        bool _markAimSet;
        /// <summary>
        /// Per-frame cache of MarkPickNow's result, its candidate, normal and miss; _markFrame
        /// starts at -1 so the first call always computes.
        /// </summary>
        bool _markGot;
        HoverCand _markC;
        Vector3 _markN;
        float _markMiss;
        int _markFrame = -1;

        /// <summary>
        /// Current hint: 0 none, 1 bare, 2 locked, 3 marked; _hintAt is the unscaled time it was
        /// raised and _hintText its text.
        /// </summary>
        int _hint;
        float _hintAt;
        string _hintText;
        /// <summary>
        /// Per-hover flags so each hint kind is raised once a hover; HoverEnter clears them.
        /// </summary>
        bool _hintBareShown;
        bool _hintLockShown;
        bool _hintMarkShown;
        bool _hintOwed;
        /// <summary>
        /// Bitmask of break buttons held last frame, so only fresh presses end a float.
        /// </summary>
        int _breakPrev;
        /// <summary>
        /// The best assisted miss in degrees left by AssistMover, AssistDeg when it found nothing.
        /// </summary>
        float _assistMiss;
        /// <summary>
        /// Seconds a held board has been out of sight; StillValidCurrent lets go past 0.35 and Pick
        /// resets it.
        /// </summary>
        float _boardHidden;
        /// <summary>
        /// Stick flick latch for switching boards, with the same 0.3 and 0.75 thresholds as the
        /// hover latch.
        /// </summary>
        bool _flickArmed = true;
        /// <summary>
        /// Unscaled time the fight input became held; -1 while it is not held.
        /// </summary>
        float _latchedAt = -1f;

        /// <summary>
        /// _cands and _candScore are parallel by index: GatherHover fills the first, each caller
        /// then adds exactly one score per candidate, and BestSeen reads and strikes scores.
        /// </summary>
        readonly List<HoverCand> _cands = new List<HoverCand>(128);
        readonly List<float> _candScore = new List<float>(128);
        readonly List<SwingCharacterPart> _markParts = new List<SwingCharacterPart>(32);
        readonly List<Collider> _markCols = new List<Collider>(32);
        /// <summary>
        /// Filled by SwingBoats.Afloat; each size's x is halved for a radius and y is the top
        /// height, both used without U.
        /// </summary>
        readonly List<Transform> _boatRoots = new List<Transform>(96);
        readonly List<Vector2> _boatSizes = new List<Vector2>(96);

        /// <summary>
        /// In the hover with nothing locked or pointed; HoverLetGo and HoverEnter set it, HoverTake
        /// and HoverEnd clear it.
        /// </summary>
        public bool HoverBare { get; private set; }

        // The lock in him, for the aim, the held rule and the HUD's reticle.
        public HoverLock HoverKind { get; private set; }

        /// <summary>
        /// A point exists and it was taken as a hover lock; RetargetPoint's plain points have kind
        /// None and do not count.
        /// </summary>
        public bool HoverLocked
        {
            get { return HasPoint && HoverKind != HoverLock.None; }
        }

        /// <summary>
        /// True while bare, or while pointed at a man or helicopter, or at a vehicle only when
        /// FlightEnabled is off; Place and None points never hold.
        /// </summary>
        public bool HoverHolds
        {
            get
            {
                return HoverBare
                    || (HasPoint && (HoverKind == HoverLock.Man || HoverKind == HoverLock.Helicopter
                        || (HoverKind == HoverLock.Vehicle && !SwingAbilityWheel.FlightEnabled)));
            }
        }

        /// <summary>
        /// Public way out of the hover; HoverEnd returns at once when neither bare nor pointed, so
        /// a call outside the hover does nothing.
        /// </summary>
        public void EndHover(string why)
        {
            HoverEnd(why);
        }

        // Changes whenever the magnet moves, to a new target or back bare.
        public int HoverSerial { get; private set; }

        /// <summary>
        /// Also true for a plain point while the motor floats, which is how RetargetPoint's float
        /// without flight counts as a hover.
        /// </summary>
        public bool InHover
        {
            get
            {
                return HoverBare || HoverLocked
                    || (HasPoint && motor != null && motor.Floating);
            }
        }

        /// <summary>
        /// Null unless a helicopter is the current lock; the stored reference can still be stale,
        /// which HoverLockGone catches on the next frame.
        /// </summary>
        public SwingHeliDamage HoverHeli
        {
            get { return HoverLocked && HoverKind == HoverLock.Helicopter ? _hHeli : null; }
        }

        /// <summary>
        /// False unless there is a point and the motor floats; at is the live point and velocity
        /// TrackPoint's smoothed one. A marked vehicle aims at its stored top point instead, turned
        /// with the vehicle.
        /// </summary>
        public bool HoverAim(out Vector3 at, out Vector3 velocity)
        {
            at = Vector3.zero;
            velocity = Vector3.zero;
            if (!HasPoint || motor == null || !motor.Floating)
                return false;
            at = PointWorld;
            velocity = _pointVel;
            // A marked vehicle: the aim is the middle of it, however far
            // the crosshair has strayed since.
            if (HoverMarked && _markAimSet && HoverKind == HoverLock.Vehicle && PointOn != null)
                at = PointOn.TransformPoint(_markAimLocal);
            return true;
        }

        /// <summary>
        /// Only asked with Electric or Fire selected; reach comes from that power's component, or
        /// 60 or 30 when it is missing, and is measured from one unit above the transform. With
        /// reach 60 and the point 70 away this is true; a reach of zero or less is never out of
        /// reach.
        /// </summary>
        public bool HoverOutOfReach
        {
            get
            {
                if (!HoverLocked || motor == null || !motor.Floating)
                    return false;
                float reach;
                if (SwingAbilityWheel.ElectricEnabled)
                {
                    if (_volt == null) _volt = GetComponent<SwingElectricArc>();
                    reach = _volt != null ? _volt.HoverReachNow : 60f;
                }
                else if (SwingAbilityWheel.FireEnabled)
                {
                    if (_fire == null) _fire = GetComponent<SwingFirePower>();
                    reach = _fire != null ? _fire.HoverReachNow : 30f;
                }
                else
                    return false;
                if (reach <= 0f)
                    return false;
                return (PointWorld - (transform.position + Vector3.up)).sqrMagnitude > reach * reach;
            }
        }

        /// <summary>
        /// Hands back a locked story chopper only when it is takeable, not down, within reach and
        /// not on top of the player (squared distance under 1e-4 fails). The crosshair ray is
        /// tested against every enabled chopper collider out to herReach plus the camera-to-player
        /// distance; a hit means the crosshair already covers her and false is returned. On false,
        /// at may already hold the point.
        /// </summary>
        public bool HoverChopperOwed(float crosshairY, float herReach, float reach,
            out SwingStoryDamChopper chopper, out Vector3 at, out Vector3 dir)
        {
            chopper = null;
            at = Vector3.zero;
            dir = Vector3.forward;
            if (!HoverLocked || HoverKind != HoverLock.Helicopter || _hChopper == null
                || motor == null || !motor.Floating)
                return false;
            if (!_hChopper.takeable || _hChopper.Down)
                return false;
            Vector3 from = transform.position + Vector3.up;
            at = PointWorld;
            Vector3 d = at - from;
            if (d.sqrMagnitude > reach * reach || d.sqrMagnitude < 1e-4f)
                return false;
            dir = d.normalized;
            Camera cam = Camera.main;
            if (cam != null && _hChopperCols != null)
            {
                Ray r = cam.ViewportPointToRay(new Vector3(0.5f, crosshairY, 0f));
                float limit = herReach + Vector3.Distance(cam.transform.position, transform.position);
                for (int k = 0; k < _hChopperCols.Length; k++)
                {
                    var col = _hChopperCols[k];
                    if (col != null && col.enabled && col.Raycast(r, out RaycastHit hit, limit))
                        return false;
                }
            }
            chopper = _hChopper;
            return true;
        }

        /// <summary>
        /// Viewport x is always the centre; y is the web system's aim height, or 0.55 without one.
        /// Needs view set, which every caller checks first.
        /// </summary>
        Ray CrosshairRay()
        {
            if (_webs == null) _webs = GetComponent<SwingWebSystem>();
            float y = _webs != null ? _webs.aimViewportY : 0.55f;
            return view.ViewportPointToRay(new Vector3(0.5f, y, 0f));
        }

        /// <summary>
        /// Men that are hidden, riding a van, removed or dead cannot be locked; the hover gather,
        /// MarkMan and the gone test all use this.
        /// </summary>
        static bool ManLockable(SwingOpponent o)
        {
            return o != null && !o.populationDisabled && !o.vanPassenger && !o.corpseRemoved && !o.Dead;
        }

        /// <summary>
        /// A helicopter is lockable while active, rigged, not a wreck, not down, and not already
        /// taken in flight; with no Flight on the rig only the other tests apply.
        /// </summary>
        static bool HeliLockable(SwingHeliDamage d)
        {
            return d != null && d.isActiveAndEnabled && d.rig != null && !d.IsWreck
                && !d.Down
                && (d.rig.Flight == null || !d.rig.Flight.Taken);
        }

        // A man's mark: the middle of his drawn body.
        Vector3 ManPoint(SwingOpponent o)
        {
            // Drawn chest in the chest scale when the director has a mesh with a rig, otherwise
            // the chest bone lowered by CentreMassDrop; either is divided by U into world space.
            var drawn = DrawnChest(director != null ? director.MeshOf(o)?.Rig : null);
            return (drawn ?? o.N[1].pos + Vector3.down * CentreMassDrop) / U;
        }

        /// <summary>
        /// Refills _cands around from: lockable helicopters within HeliReach, shown men within
        /// ManReach measured from the chest bone rather than the drawn chest, then, only when
        /// vehicles is true, cars, vans, cruisers, jets and afloat boats through AddVehicle. The
        /// order matters because BestSeen keeps the first of equal scores, so helicopters win ties,
        /// then men.
        /// </summary>
        void GatherHover(Vector3 from, bool vehicles)
        {
            _cands.Clear();
            var helis = SwingHeliDamage.All;
            for (int i = 0; i < helis.Count; i++)
            {
                var d = helis[i];
                if (!HeliLockable(d)) continue;
                var at = d.transform.TransformPoint(HeliAim);
                if ((at - from).sqrMagnitude > HeliReach * HeliReach) continue;
                _cands.Add(new HoverCand
                {
                    kind = HoverLock.Helicopter,
                    heli = d,
                    on = d.transform,
                    at = at,
                    radius = HeliRadius
                });
            }
            if (director != null && director.AnyShown)
            {
                var opp = director.Opponents;
                for (int i = 0; i < opp.Count; i++)
                {
                    var o = opp[i];
                    if (!ManLockable(o) || !director.Shows(o))
                        continue;
                    // Squared distance from the gather origin to the chest bone in world space;
                    // only the reach test uses it, the aim point is the drawn chest.
                    var shown = (o.N[1].pos / U - from).sqrMagnitude;
                    if (shown > ManReach * ManReach) continue;
                    var at = ManPoint(o);
                    _cands.Add(new HoverCand
                    {
                        kind = HoverLock.Man,
                        man = o,
                        at = at,
                        radius = ManRadius
                    });
                }
            }
            if (!vehicles) return;
            var tf = SwingTraffic.Instance;
            if (tf != null)
            {
                var cars = tf.Cars;
                for (int i = 0; i < cars.Count; i++)
                {
                    var k = cars[i];
                    if (k == null || k.root == null || !k.root.gameObject.activeInHierarchy)
                        continue;
                    // Car top height and half the larger footprint side, both divided by U; a car
                    // 30 long and 12 wide gives a radius of 15 / 6.76, about 2.2.
                    AddVehicle(from, k.root, k.kind.top / U,
                        Mathf.Max(k.kind.w, k.kind.l) * 0.5f / U);
                }
            }
            var vans = SwingVanController.AllVans;
            for (int i = 0; vans != null && i < vans.Count; i++)
            {
                var v = vans[i];
                if (v == null || !v.initialized || v.root == null || !v.root.gameObject.activeSelf)
                    continue;
                AddVehicle(from, v.root, v.BoxTop / U,
                    Mathf.Max(v.BoxHalfW, v.BoxHalfL) / U);
            }
            var cruisers = SwingCopCars.AllCruisers;
            for (int i = 0; cruisers != null && i < cruisers.Count; i++)
            {
                var c = cruisers[i];
                if (c == null || c.root == null || !c.root.gameObject.activeSelf)
                    continue;
                // Cruisers use fixed numbers: the top is passed as it stands, and the radius is
                // 44.8 * 0.5 / 6.76, about 3.31.
                AddVehicle(from, c.root, 1.8224851f,
                    Mathf.Max(18.144f, 44.8f) * 0.5f / U);
            }
            AddJets(from);
            // Boats report their sizes already in transform space, so no U division is applied to
            // them.
            SwingBoats.Afloat(_boatRoots, _boatSizes);
            for (int i = 0; i < _boatRoots.Count; i++)
                AddVehicle(from, _boatRoots[i], _boatSizes[i].y, _boatSizes[i].x * 0.5f);
        }

        /// <summary>
        /// Only holdable jets; the top is the HoldBox's highest y and the radius half the larger of
        /// rig length and span.
        /// </summary>
        void AddJets(Vector3 from)
        {
            var team = SwingAircraft.All;
            for (int i = 0; i < team.Count; i++)
            {
                var j = team[i];
                if (j == null || !j.Holdable) continue;
                var box = j.HoldBox;
                AddVehicle(from, j.transform, box.max.y,
                    Mathf.Max(j.rig.length, j.rig.span) * 0.5f);
            }
        }

        /// <summary>
        /// The aim point is raised along the root's up axis, so a tilted vehicle's point tilts with
        /// it; anything past VehicleReach from the gather origin is left out.
        /// </summary>
        void AddVehicle(Vector3 from, Transform root, float topY, float radius)
        {
            var at = root.position + root.up * topY;
            var d = at - from;
            if (d.sqrMagnitude > VehicleReach * VehicleReach) return;
            _cands.Add(new HoverCand { kind = HoverLock.Vehicle, on = root, at = at, radius = radius });
        }

        /// <summary>
        /// Angle off the ray minus the candidate's angular radius; negative when the ray passes
        /// inside that radius. A man (radius 0.6) 30 away and 5 degrees off gives 5 - 1.15, about
        /// 3.85; under one unit away returns MaxValue so it is never picked.
        /// </summary>
        static float Miss(Ray ray, in HoverCand c)
        {
            var to = c.at - ray.origin;
            float dist = to.magnitude;
            if (dist < 1f) return float.MaxValue;
            return Vector3.Angle(ray.direction, to)
                 - Mathf.Atan2(c.radius, dist) * Mathf.Rad2Deg;
        }

        // Nothing between the eye and the candidate but the player and the
        // candidate itself.
        bool HoverSees(Vector3 from, in HoverCand c)
        {
            // Under one unit away counts as seen without a cast.
            Vector3 to = c.at - from;
            float dist = to.magnitude;
            if (dist < 1f)
                return true;
            // The ray stops radius short of the centre so the candidate's own outer shell is not
            // reached; hits on the player, on the candidate's transform tree, or on any collider
            // of the same helicopter are passed over, and any other hit hides it.
            int hits = Physics.RaycastNonAlloc(new Ray(from, to / dist), _pointHits,
                Mathf.Max(0f, dist - c.radius), Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < hits; i++)
            {
                var col = _pointHits[i].collider;
                if (col == null) continue;
                var t = col.transform;
                if (t.IsChildOf(transform)) continue;
                if (c.on != null && t.IsChildOf(c.on)) continue;
                if (c.heli != null && SwingHeliDamage.Of(col) == c.heli) continue;
                return false;
            }
            return true;
        }

        // The lowest score whose candidate can be seen; a hidden one is
        // struck and the next is tried, eight tries at most.
        bool BestSeen(Vector3 from, out HoverCand found, out float score)
        {
            // Each try takes the lowest score (first index on ties) and casts for sight; a hidden
            // one has its score set to MaxValue, which the strict comparison never picks. MaxValue
            // scores from the callers are therefore never chosen, and after eight hidden
            // candidates it gives up even if more remain. _candScore is changed in place.
            for (int tries = 0; tries < 8; tries++)
            {
                int bestIdx = -1;
                float best = float.MaxValue;
                for (int i = 0; i < _candScore.Count; i++)
                {
                    if (_candScore[i] < best)
                    {
                        best = _candScore[i];
                        bestIdx = i;
                    }
                }
                if (bestIdx < 0)
                    break;
                if (HoverSees(from, _cands[bestIdx]))
                {
                    found = _cands[bestIdx];
                    score = best;
                    return true;
                }
                _candScore[bestIdx] = float.MaxValue;
            }
            found = default(HoverCand);
            score = float.MaxValue;
            return false;
        }

        /// <summary>
        /// Men and helicopters compare by object, vehicles and places by the transform the point
        /// rides, and a different kind is never current.
        /// </summary>
        bool IsCurrent(in HoverCand c)
        {
            if (c.kind != HoverKind)
                return false;
            if (c.kind == HoverLock.Man)
                return c.man == _hMan;
            if (c.kind == HoverLock.Helicopter)
                return c.heli == _hHeli;
            return c.on == PointOn;
        }

        /// <summary>
        /// Zero for the same kind as now, 10 for other bodies, 20 for vehicles. Viewport-based
        /// switch scores stay under 3, so any same-kind candidate in view beats every other kind,
        /// and a vehicle comes last.
        /// </summary>
        static float Tier(HoverLock of, HoverLock k)
        {
            if (k == of)
                return 0f;
            return k == HoverLock.Vehicle ? 20f : 10f;
        }

        /// <summary>
        /// Scores men and helicopters inside their cones by miss / cone, takes the best seen, then
        /// checks whether the crosshair point lands on a vehicle, directly or by assist. A direct
        /// hit scores 0 and an assisted one its miss / AssistDeg; the vehicle wins when nothing was
        /// found or when it beats a non-helicopter's score. A man whose ray passes inside his
        /// radius scores below 0 and still beats a direct vehicle hit; a helicopter is never
        /// replaced.
        /// </summary>
        bool HoverPick(out HoverCand found)
        {
            found = default(HoverCand);
            if (view == null)
                return false;
            Ray ray = CrosshairRay();
            GatherHover(ray.origin, false);
            _candScore.Clear();
            for (int i = 0; i < _cands.Count; i++)
            {
                float cone = _cands[i].kind == HoverLock.Helicopter ? HeliCone : ManCone;
                float miss = Miss(ray, _cands[i]);
                _candScore.Add(miss < cone ? miss / cone : float.MaxValue);
            }
            bool got = BestSeen(ray.origin, out found, out float best);
            if (CrosshairPoint(ray, false, out Vector3 at, out Transform on, out bool vehicle, out float assist)
                && vehicle && on != null)
            {
                // A direct hit counts at any crosshair distance; an assisted one only within
                // VehicleReach of the eye.
                if (assist <= 0f || (at - ray.origin).sqrMagnitude <= VehicleReach * VehicleReach)
                {
                    float assistScore = assist / AssistDeg;
                    bool heli = got && found.kind == HoverLock.Helicopter;
                    if (!got || (!heli && assistScore < best))
                    {
                        // Re-gathers with vehicles, replacing _cands, so the vehicle's top aim
                        // point is used instead of the raw hit; found was already copied out, so
                        // nothing is lost.
                        GatherHover(ray.origin, true);
                        for (int i = 0; i < _cands.Count; i++)
                        {
                            if (_cands[i].kind == HoverLock.Vehicle && _cands[i].on == on)
                            {
                                at = _cands[i].at;
                                break;
                            }
                        }
                        // A vehicle with no gathered candidate, such as one beyond VehicleReach,
                        // keeps the hit point and a radius of 1.
                        found = new HoverCand { kind = HoverLock.Vehicle, on = on, at = at, radius = 1f };
                        got = true;
                    }
                }
            }
            return got;
        }

        /// <summary>
        /// With flight enabled the answer is the frame's mark pick, true only when it chose this
        /// helicopter; otherwise the helicopter must be lockable, within HeliReach of the eye,
        /// inside HeliCone and in sight. miss is left at MaxValue on the early false returns.
        /// </summary>
        public bool HoverWouldTake(SwingHeliDamage heli, out float miss)
        {
            miss = float.MaxValue;
            if (view == null || !HeliLockable(heli))
                return false;
            if (SwingAbilityWheel.FlightEnabled)
            {
                if (!MarkPick(out HoverCand marked, out _, out float markMiss)
                    || marked.kind != HoverLock.Helicopter || marked.heli != heli)
                    return false;
                miss = markMiss;
                return true;
            }
            Ray ray = CrosshairRay();
            var cand = new HoverCand
            {
                kind = HoverLock.Helicopter,
                heli = heli,
                on = heli.transform,
                at = heli.transform.TransformPoint(HeliAim),
                radius = HeliRadius
            };
            if ((cand.at - ray.origin).sqrMagnitude > HeliReach * HeliReach)
                return false;
            miss = Miss(ray, cand);
            return miss < HeliCone && HoverSees(ray.origin, cand);
        }

        public bool HoverMarked { get; private set; }

        /// <summary>
        /// Zero when nothing is marked; a riding point's normal is turned back out of its carrier's
        /// space so it follows the carrier.
        /// </summary>
        public Vector3 MarkNormal
        {
            get
            {
                if (!HoverMarked)
                    return Vector3.zero;
                return PointOn != null ? PointOn.TransformDirection(_markNLocal) : _markNWorld;
            }
        }

        /// <summary>
        /// With thingsOnly a pick of a bare Place is refused, so entering the hover while aiming
        /// only at a wall or the ground leaves the hover bare.
        /// </summary>
        bool MarkHere(bool thingsOnly, string how)
        {
            if (!MarkPick(out HoverCand c, out Vector3 n, out _))
                return false;
            if (thingsOnly && c.kind == HoverLock.Place)
                return false;
            HoverMark(c, n, how);
            return true;
        }

        /// <summary>
        /// HoverTake runs first and clears HoverMarked, so marked is set after it. Men come from
        /// HoverTake as world points; when the mark hit a body part, the point is set again to ride
        /// that part. The normal is stored in the carrier's space.
        /// </summary>
        void HoverMark(in HoverCand c, Vector3 n, string how)
        {
            HoverTake(c);
            if (c.kind == HoverLock.Man && c.on != null)
                SetPoint(c.on, c.at);
            HoverMarked = true;
            if (PointOn != null)
                _markNLocal = PointOn.InverseTransformDirection(n);
            else
                _markNWorld = n;
            _markAimSet = false;
            // A marked vehicle also keeps its gathered top point in local space, which HoverAim
            // then aims at however the crosshair moves.
            if (c.kind == HoverLock.Vehicle && PointOn != null && view != null)
            {
                GatherHover(view.transform.position, true);
                for (int i = 0; i < _cands.Count; i++)
                {
                    if (_cands[i].kind == HoverLock.Vehicle && _cands[i].on == PointOn)
                    {
                        _markAimLocal = PointOn.InverseTransformPoint(_cands[i].at);
                        _markAimSet = true;
                        break;
                    }
                }
            }
            // Only for the log: a normal shorter than 0.5 is a middle mark, y at least 0.55 a
            // floor, at most -0.55 a ceiling, anything else a wall.
            string face = n.sqrMagnitude < 0.25f ? "at its middle"
                : n.y >= 0.55f ? "a floor"
                : n.y <= -0.55f ? "a ceiling"
                : "a wall";
            Debug.Log("[SWING] hover · marked " + What() + " at " + c.at.ToString("F1") + ", " + face + how);
        }

        /// <summary>
        /// The normal given to a mark moved by a flick or a lost target: a vehicle's up, otherwise
        /// zero, which HoverMark logs as its middle.
        /// </summary>
        static Vector3 FlickFace(in HoverCand c)
        {
            if (c.kind != HoverLock.Vehicle || c.on == null)
                return Vector3.zero;
            return c.on.up;
        }

        // Computed once a frame, however many callers ask.
        bool MarkPick(out HoverCand found, out Vector3 normal, out float miss)
        {
            // Keyed on the frame count, so LateUpdate, HoverEnter and outside callers such as
            // HoverWouldTake share one pick per frame and see the same answer even if the lock
            // changed in between.
            if (_markFrame != Time.frameCount)
            {
                _markFrame = Time.frameCount;
                _markGot = MarkPickNow(out _markC, out _markN, out _markMiss);
            }
            found = _markC;
            normal = _markN;
            miss = _markMiss;
            return _markGot;
        }

        /// <summary>
        /// Finds the nearest real surface under the crosshair in layers, each shrinking limit: the
        /// vehicle grab pick, then physics hits, then the boat ray, then men's drawn bodies, then
        /// the fixed-height plane. An exact hit returns miss -1. Only when nothing was hit does it
        /// fall back to HoverPick's cone pick, with miss clamped at zero and the spot moved onto
        /// the body by NearSpot.
        /// </summary>
        bool MarkPickNow(out HoverCand found, out Vector3 normal, out float miss)
        {
            found = default(HoverCand);
            normal = Vector3.zero;
            miss = float.MaxValue;
            if (view == null)
                return false;
            Ray ray = CrosshairRay();
            float limit = PointRange;
            bool got = false;
            if (SwingVehicleGrab.Pick(ray, limit, out SwingVehicleGrab.Ref grab, out Vector3 grabAt, false)
                && grab != null && grab.Valid)
            {
                limit = Vector3.Distance(ray.origin, grabAt);
                got = true;
                Transform root = grab.Root;
                SwingHeliDamage grabHeli = grab.IsHeli ? HeliOn(root) : null;
                // A grabbed helicopter that can be locked becomes a Helicopter; a lamp or a
                // helicopter that cannot be locked becomes a Place, anything else a Vehicle; the
                // face comes from PickFace.
                found = grabHeli != null && HeliLockable(grabHeli)
                    ? new HoverCand { kind = HoverLock.Helicopter, heli = grabHeli, on = root, at = grabAt, radius = HeliRadius }
                    : new HoverCand { kind = grab.IsLamp || grab.IsHeli ? HoverLock.Place : HoverLock.Vehicle, on = root, at = grabAt, radius = 1f };
                normal = PickFace(ray, grabAt, grab.Key);
            }
            // Hits come back in no set order, so each accepted hit lowers limit and the distance
            // test skips farther ones; whatever order they arrive in, the last accepted is the
            // nearest.
            int hits = Physics.RaycastNonAlloc(ray, _pointHits, limit, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < hits; i++)
            {
                var hit = _pointHits[i];
                if (hit.collider == null || hit.distance >= limit || hit.collider.transform.IsChildOf(transform))
                    continue;
                limit = hit.distance;
                got = true;
                normal = hit.normal;
                var body = hit.collider.attachedRigidbody;
                Transform on = body != null ? body.transform : hit.collider.transform;
                var hitHeli = SwingHeliDamage.Of(hit.collider);
                // Jets are only looked up when the collider belongs to no helicopter; an
                // unlockable helicopter falls through to the boat test and then to a Place.
                var jet = hitHeli == null ? hit.collider.GetComponentInParent<SwingAircraft>() : null;
                if (hitHeli != null && HeliLockable(hitHeli))
                    found = new HoverCand { kind = HoverLock.Helicopter, heli = hitHeli, on = on, at = hit.point, radius = HeliRadius };
                else if (jet != null && jet.Holdable)
                    found = new HoverCand { kind = HoverLock.Vehicle, on = jet.transform, at = hit.point, radius = 1f };
                else if (SwingBoats.BoatAt(hit.collider, out Transform hull, out _))
                    found = new HoverCand { kind = HoverLock.Vehicle, on = hull != null ? hull : on, at = hit.point, radius = 1f };
                else
                    found = new HoverCand { kind = HoverLock.Place, on = on, at = hit.point, radius = 1f };
            }
            // Boats are found by their own ray test, replace any farther hit and always get an up
            // normal.
            if (SwingBoats.RayBoat(ray, limit, out Transform boat, out Vector3 boatAt, out float boatDist) && boatDist < limit)
            {
                limit = boatDist;
                got = true;
                normal = Vector3.up;
                found = new HoverCand { kind = HoverLock.Vehicle, on = boat, at = boatAt, radius = 1f };
            }
            // Men are tested only nearer than everything found so far, so a wall in front of a man
            // keeps the wall.
            if (MarkMan(ray, limit, out HoverCand man, out Vector3 manNormal, out float manDist))
            {
                limit = manDist;
                got = true;
                found = man;
                normal = manNormal;
            }
            // With nothing hit and the ray pointing down, it meets the horizontal plane at the
            // fixed height in the code; t is the distance along the ray. From y 20 with direction
            // y -0.5, t is about 44.1, inside PointRange, giving a world Place with an up normal.
            if (!got && ray.direction.y < -0.02f)
            {
                float t = (-2.0710058f - ray.origin.y) / ray.direction.y;
                if (t > 0f && t < PointRange)
                {
                    got = true;
                    normal = Vector3.up;
                    found = new HoverCand { kind = HoverLock.Place, at = ray.origin + ray.direction * t, radius = 1f };
                }
            }
            if (got)
            {
                miss = -1f;
                return true;
            }
            // Cone fallback: miss is the angle still off the body, never negative; a vehicle's
            // normal is its up, others get zero until NearSpot finds a surface.
            if (!HoverPick(out HoverCand picked))
                return false;
            miss = Mathf.Max(0f, Miss(ray, picked));
            found = picked;
            normal = picked.kind == HoverLock.Vehicle
                ? (picked.on != null ? picked.on.up : Vector3.up)
                : Vector3.zero;
            if (picked.kind == HoverLock.Helicopter || picked.kind == HoverLock.Man)
                NearSpot(ray, ref found, ref normal);
            return true;
        }

        // Moves a cone pick onto the nearest real surface of its body.
        void NearSpot(Ray ray, ref HoverCand c, ref Vector3 n)
        {
            // foot is the point on the ray nearest the candidate, held at the ray origin when the
            // candidate lies behind; the probe runs from there toward the candidate for its offset
            // plus one, so it strikes the side of the body facing the crosshair ray. A candidate
            // lying on the ray is left as it is.
            Vector3 foot = ray.origin + ray.direction * Mathf.Max(0f, Vector3.Dot(c.at - ray.origin, ray.direction));
            Vector3 off = c.at - foot;
            float dist = off.magnitude;
            if (dist < 0.001f)
                return;
            var probe = new Ray(foot, off / dist);
            if (c.kind == HoverLock.Helicopter && c.heli != null)
            {
                if (HeliHit(c.heli, probe, dist + 1f, out Vector3 heliAt, out Vector3 heliN))
                {
                    c.at = heliAt;
                    n = heliN;
                }
            }
            else if (c.man != null && ManHit(c.man, probe, dist + 1f, out Transform part, out Vector3 manAt, out Vector3 manN, out _))
            {
                c.at = manAt;
                c.on = part;
                n = manN;
            }
        }

        /// <summary>
        /// Looks down the tree first, then up, so both a root above the damage component and a
        /// child collider under it resolve.
        /// </summary>
        static SwingHeliDamage HeliOn(Transform root)
        {
            if (root == null)
                return null;
            var d = root.GetComponentInChildren<SwingHeliDamage>();
            if (d == null)
                d = root.GetComponentInParent<SwingHeliDamage>();
            return d;
        }

        /// <summary>
        /// Casts against every enabled, non-trigger collider under active children of the
        /// helicopter, keeping the nearest within limit; _markCols is emptied afterwards so it
        /// holds no references between calls.
        /// </summary>
        bool HeliHit(SwingHeliDamage d, Ray r, float limit, out Vector3 at, out Vector3 n)
        {
            at = Vector3.zero;
            n = Vector3.zero;
            float best = limit;
            bool got = false;
            d.GetComponentsInChildren(false, _markCols);
            for (int i = 0; i < _markCols.Count; i++)
            {
                var col = _markCols[i];
                if (col != null && col.enabled && !col.isTrigger && col.Raycast(r, out RaycastHit hit, best))
                {
                    best = hit.distance;
                    at = hit.point;
                    n = hit.normal;
                    got = true;
                }
            }
            _markCols.Clear();
            return got;
        }

        /// <summary>
        /// A cheap filter before the box tests: the chest bone must lie ahead on the ray no farther
        /// than the smaller of the current limit and ManReach plus 2, and within 2.2 of the ray
        /// (4.84 squared). dist shrinks with every hit, so the nearest man's part wins.
        /// </summary>
        bool MarkMan(Ray ray, float limit, out HoverCand found, out Vector3 n, out float dist)
        {
            found = default(HoverCand);
            n = Vector3.zero;
            dist = limit;
            if (director == null || !director.AnyShown)
                return false;
            var opp = director.Opponents;
            bool got = false;
            for (int i = 0; i < opp.Count; i++)
            {
                var o = opp[i];
                if (!ManLockable(o) || !director.Shows(o))
                    continue;
                Vector3 to = o.N[1].pos / U - ray.origin;
                float along = Vector3.Dot(to, ray.direction);
                if (along < 0f || along > Mathf.Min(dist, ManReach) + 2f)
                    continue;
                if ((to - ray.direction * along).sqrMagnitude > 4.84f)
                    continue;
                if (!ManHit(o, ray, dist, out Transform part, out Vector3 at, out Vector3 normal, out float hitDist))
                    continue;
                dist = hitDist;
                n = normal;
                got = true;
                found = new HoverCand { kind = HoverLock.Man, man = o, on = part, at = at, radius = ManRadius };
            }
            return got;
        }

        // The nearest drawn body part the ray enters, by its mesh box.
        bool ManHit(SwingOpponent o, Ray ray, float limit, out Transform part, out Vector3 at, out Vector3 n, out float dist)
        {
            // Each drawn part's mesh bounds are tested as a box in the part's own space; the ray
            // is carried into that space as a point and a vector, so the slab parameters stay
            // distances along the world ray.
            part = null;
            at = Vector3.zero;
            n = Vector3.zero;
            dist = limit;
            var mesh = director != null ? director.MeshOf(o) : null;
            SwingProceduralRig rig = mesh != null ? mesh.Rig : null;
            if (rig == null)
                return false;
            rig.GetComponentsInChildren(false, _markParts);
            for (int i = 0; i < _markParts.Count; i++)
            {
                var piece = _markParts[i];
                if (piece == null)
                    continue;
                var filter = piece.GetComponent<MeshFilter>();
                var rend = piece.GetComponent<Renderer>();
                if (filter == null || filter.sharedMesh == null || rend == null || !rend.enabled)
                    continue;
                Transform t = piece.transform;
                Bounds box = filter.sharedMesh.bounds;
                Vector3 origin = t.InverseTransformPoint(ray.origin) - box.center;
                Vector3 dir = t.InverseTransformVector(ray.direction);
                float tMin = 0f;
                float tMax = dist;
                int axis = -1;
                // Slab entry must be ahead of the origin and nearer than the best so far; a ray
                // starting inside a box gives no entry and that part is passed over.
                if (!SlabN(origin.x, dir.x, box.extents.x, 0, ref tMin, ref tMax, ref axis)
                    || !SlabN(origin.y, dir.y, box.extents.y, 1, ref tMin, ref tMax, ref axis)
                    || !SlabN(origin.z, dir.z, box.extents.z, 2, ref tMin, ref tMax, ref axis)
                    || axis < 0 || tMin <= 0f || tMin >= dist)
                    continue;
                // The entry face is the axis that set tMin, signed against the local ray
                // direction; only rotation is applied, so a scaled part still gives a unit normal.
                Vector3 local = Vector3.zero;
                local[axis] = dir[axis] > 0f ? -1f : 1f;
                dist = tMin;
                part = t;
                at = ray.origin + ray.direction * tMin;
                n = (t.rotation * local).normalized;
            }
            _markParts.Clear();
            return part != null;
        }

        /// <summary>
        /// One slab of a ray-box test: t0 and t1 are where the ray crosses -h and +h on this axis.
        /// With o -3, d 1, h 1 they are 2 and 4. tMin and tMax narrow to the overlap, axis records
        /// which slab set the entry, and a ray parallel to the slab passes only from inside it.
        /// </summary>
        static bool SlabN(float o, float d, float h, int ax, ref float tMin, ref float tMax, ref int axis)
        {
            if (Mathf.Abs(d) < 1e-9f)
                return o >= -h && o <= h;
            float inv = 1f / d;
            float t0 = (-h - o) * inv;
            float t1 = (h - o) * inv;
            if (t0 > t1)
            {
                float swap = t0;
                t0 = t1;
                t1 = swap;
            }
            if (t0 > tMin)
            {
                tMin = t0;
                axis = ax;
            }
            if (t1 < tMax)
                tMax = t1;
            return tMin <= tMax;
        }

        // The face of a grabbed vehicle under the crosshair, from two
        // neighbouring picks on the same vehicle.
        Vector3 PickFace(Ray ray, Vector3 at, object key)
        {
            // Two extra grab picks, nudged right and up by a small tilt, must land on the same
            // vehicle key; the cross product of their offsets from the hit is the face normal,
            // turned to face the eye. At a distance of 10 the tilt is 0.012.
            float dist = Vector3.Distance(ray.origin, at);
            float tilt = Mathf.Clamp(0.12f / Mathf.Max(dist, 0.5f), 0.0001f, 0.05f);
            Vector3 right = view.transform.right;
            Vector3 up = view.transform.up;
            if (SwingVehicleGrab.Pick(new Ray(ray.origin, (ray.direction + right * tilt).normalized), dist + 5f,
                    out SwingVehicleGrab.Ref side, out Vector3 sideAt, false)
                && side != null && object.Equals(side.Key, key)
                && SwingVehicleGrab.Pick(new Ray(ray.origin, (ray.direction + up * tilt).normalized), dist + 5f,
                    out SwingVehicleGrab.Ref above, out Vector3 aboveAt, false)
                && above != null && object.Equals(above.Key, key))
            {
                Vector3 face = Vector3.Cross(sideAt - at, aboveAt - at);
                if (face.sqrMagnitude > 1e-10f)
                {
                    face.Normalize();
                    return Vector3.Dot(face, ray.direction) > 0f ? -face : face;
                }
            }
            // Without two matching picks: a steep downward look gives up, otherwise the flat
            // reverse of the look direction, or up when looking straight down.
            if (ray.direction.y < -0.5f)
                return Vector3.up;
            Vector3 back = new Vector3(-ray.direction.x, 0f, -ray.direction.z);
            return back.sqrMagnitude > 1e-6f ? back.normalized : Vector3.up;
        }

        /// <summary>
        /// Text for the hover log lines only; a helicopter is named by its parent when it has one.
        /// </summary>
        string What()
        {
            switch (HoverKind)
            {
                case HoverLock.Man:
                    return "a man";
                case HoverLock.Helicopter:
                    {
                        Transform t = _hHeli != null ? _hHeli.transform : null;
                        string name = t == null ? "?" : t.parent != null ? t.parent.name : t.name;
                        return "helicopter '" + name + "'" + (_hChopper != null ? " (the dam's)" : "");
                    }
                case HoverLock.Vehicle:
                    return "vehicle '" + (PointOn != null ? PointOn.name : "?") + "'";
                case HoverLock.Place:
                    return PointOn != null ? "a place on '" + PointOn.name + "'" : "a place";
                default:
                    return "nothing";
            }
        }

        /// <summary>
        /// Takes a candidate as the lock and unmarks it. Men are given no carrier, so their point
        /// is a world point that HoverFollow moves; everything else rides its transform. A
        /// helicopter under a story dam chopper also caches that chopper and its colliders. The
        /// hover timer restarts and the stick flick is disarmed, so a stick still held does not
        /// flick straight away.
        /// </summary>
        void HoverTake(in HoverCand c)
        {
            HoverMarked = false;
            SetPoint(c.kind == HoverLock.Man ? null : c.on, c.at);
            HoverKind = c.kind;
            _hMan = c.man;
            _hHeli = c.heli;
            HoverBare = false;
            HoverSerial++;
            _hChopper = null;
            _hChopperCols = null;
            if (c.heli != null)
            {
                _hChopper = c.heli.GetComponentInParent<SwingStoryDamChopper>();
                if (_hChopper != null)
                    _hChopperCols = _hChopper.GetComponentsInChildren<Collider>();
            }
            _hoverUpAt = Time.time;
            _hoverFlickArmed = false;
        }

        /// <summary>
        /// Back to bare hover: the point and lock go, and the hover timer restarts so the 0.6 s
        /// grace in HoverSettle counts from now.
        /// </summary>
        void HoverLetGo()
        {
            ClearPoint();
            HoverBare = true;
            _hoverUpAt = Time.time;
        }

        /// <summary>
        /// Each hover starts with all three hints unshown. It marks what is under the crosshair
        /// other than a bare place, or goes bare. The hint is owed until the motor floats. A player
        /// entering from a swing rather than from flight is made to float here and lets go of every
        /// web.
        /// </summary>
        void HoverEnter(bool flying)
        {
            _hintBareShown = false;
            _hintLockShown = false;
            _hintMarkShown = false;
            if (!MarkHere(true, " (entering the hover)"))
            {
                HoverBare = true;
                _hoverUpAt = Time.time;
                Debug.Log("[SWING] hover · entered bare");
            }
            _hintOwed = true;
            _hoverEndLogged = false;
            if (!flying && motor != null)
            {
                motor.FloatHere();
                if (_webs == null) _webs = GetComponent<SwingWebSystem>();
                if (_webs != null) _webs.ReleaseAll();
            }
        }

        /// <summary>
        /// A no-op when neither bare nor pointed, so the drop is logged once; ending the hover also
        /// cancels an owed hint.
        /// </summary>
        void HoverEnd(string why)
        {
            if (!HoverBare && !HasPoint)
                return;
            ClearPoint();
            HoverBare = false;
            _hintOwed = false;
            Debug.Log("[SWING] hover · dropped out (" + why + ")");
            _hoverEndLogged = true;
        }

        /// <summary>
        /// side is the flick direction, the key's value or the stick's sign. Candidates in view,
        /// not current and at least 0.01 of the viewport over that way score step + 2 * vertical
        /// offset + Tier. From the current point at x 0.5: a candidate at x 0.7, same height,
        /// scores 0.2; one at x 0.55, 0.2 higher, scores 0.45; the first is taken. A marked lock
        /// stays marked on its new target.
        /// </summary>
        void HoverSwitch(float side)
        {
            if (!HoverLocked || view == null)
                return;
            Vector3 now = view.WorldToViewportPoint(PointWorld);
            GatherHover(view.transform.position, true);
            _candScore.Clear();
            for (int i = 0; i < _cands.Count; i++)
            {
                HoverCand c = _cands[i];
                float score = float.MaxValue;
                if (!IsCurrent(c))
                {
                    Vector3 v = view.WorldToViewportPoint(c.at);
                    if (v.z > 0f && v.x >= 0f && v.x <= 1f && v.y >= 0f && v.y <= 1f)
                    {
                        float step = (v.x - now.x) * side;
                        if (step >= 0.01f)
                            score = step + Mathf.Abs(v.y - now.y) * 2f + Tier(HoverKind, c.kind);
                    }
                }
                _candScore.Add(score);
            }
            if (!BestSeen(view.transform.position, out HoverCand next, out _))
                return;
            string way = side > 0f ? "right" : "left";
            if (HoverMarked)
                HoverMark(next, FlickFace(next), " (the flick, " + way + ")");
            else
                HoverTake(next);
            Debug.Log("[SWING] hover · next target (" + way + "): " + What());
            _hint = 0;
        }

        // The held target is gone: move to the nearest one in view, or go bare.
        void HoverGone()
        {
            // Places are never replaced; other kinds move to the candidate nearest the crosshair
            // in degrees, with Tier times 100 added so the same kind in view always wins. Vehicles
            // are gathered only when the lost target was one, so a lost man or helicopter never
            // passes to a vehicle. With no seen candidate the hover goes bare and raises the bare
            // hint.
            HoverLock was = HoverKind;
            string wasWhat = What();
            bool marked = HoverMarked;
            bool got = false;
            HoverCand next = default(HoverCand);
            if (view != null && was != HoverLock.Place)
            {
                Ray ray = CrosshairRay();
                GatherHover(ray.origin, was == HoverLock.Vehicle);
                _candScore.Clear();
                for (int i = 0; i < _cands.Count; i++)
                {
                    HoverCand c = _cands[i];
                    float score = float.MaxValue;
                    if (!IsCurrent(c))
                    {
                        Vector3 v = view.WorldToViewportPoint(c.at);
                        if (v.z > 0f && v.x >= 0f && v.x <= 1f && v.y >= 0f && v.y <= 1f)
                            score = Vector3.Angle(ray.direction, c.at - ray.origin) + Tier(was, c.kind) * 100f;
                    }
                    _candScore.Add(score);
                }
                got = BestSeen(ray.origin, out next, out _);
            }
            if (got)
            {
                if (marked)
                    HoverMark(next, FlickFace(next), " (the last went)");
                else
                    HoverTake(next);
                Debug.Log("[SWING] hover · target gone (" + wasWhat + "): lock moved to " + What());
                return;
            }
            HoverLetGo();
            _hint = 0;
            HintShow(1);
            Debug.Log("[SWING] hover · target gone (" + wasWhat + "): bare");
        }

        bool HoverLockGone()
        {
            // A marked point whose carrier was destroyed is gone at once, whatever its kind.
            if (HoverMarked && _pointRides && PointOn == null)
                return true;
            // Squared distance from the player's feet to the point; the limits below are doubled
            // or scaled squares, so a man is lost past about 170, a helicopter past about 424, and
            // a vehicle or place past about 1102.
            float d2 = (PointWorld - transform.position).sqrMagnitude;
            switch (HoverKind)
            {
                case HoverLock.Man:
                    if (ManLockable(_hMan) && (director == null || director.Shows(_hMan)))
                        return d2 > ManReach * ManReach * 2f;
                    return true;
                case HoverLock.Helicopter:
                    return !HeliLockable(_hHeli) || d2 > HeliReach * HeliReach * 2f;
                case HoverLock.Vehicle:
                    return PointOn == null || !PointOn.gameObject.activeInHierarchy
                        || d2 > PointRange * PointRange * 1.5f || JetGone(PointOn);
                case HoverLock.Place:
                    return (_pointRides && (PointOn == null || !PointOn.gameObject.activeInHierarchy))
                        || d2 > PointRange * PointRange * 1.5f;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A jet on the carrier that can no longer be held ends the lock; a carrier with no jet is
        /// unaffected.
        /// </summary>
        static bool JetGone(Transform on)
        {
            var jet = on.GetComponent<SwingAircraft>();
            return jet != null && !jet.Holdable;
        }

        /// <summary>
        /// Men do not ride a transform, so their world point is moved to the drawn chest every
        /// frame before the gone test and tracking read it.
        /// </summary>
        void HoverFollow()
        {
            if (HoverLocked && HoverKind == HoverLock.Man && _hMan != null && ManLockable(_hMan))
                _pointWorld = ManPoint(_hMan);
        }

        /// <summary>
        /// Runs the gone check again, after TrackPoint may have cleared the point; open menus or
        /// the wheel disarm the stick flick; a flick key switches at once; the stick needs to come
        /// back under 0.3 and then pass 0.75 to switch once. Both switches need the motor floating.
        /// </summary>
        void HoverTick()
        {
            if (!HoverLocked)
                return;
            if (HoverLockGone())
            {
                HoverGone();
                if (!HoverLocked)
                    return;
            }
            if (SwingAbilityWheel.Open || (input != null && (input.MenuOpen || input.SettingsOpen || input.CharacterStudioActive)))
            {
                _hoverFlickArmed = false;
                return;
            }
            int key = input != null ? input.FlickKey : 0;
            if (key != 0 && motor != null && motor.Floating)
            {
                HoverSwitch(key);
                return;
            }
            float stick = input != null ? input.RightStickRaw.x : 0f;
            if (Mathf.Abs(stick) < 0.3f)
            {
                _hoverFlickArmed = true;
                return;
            }
            if (_hoverFlickArmed && Mathf.Abs(stick) > 0.75f && motor != null && motor.Floating)
            {
                _hoverFlickArmed = false;
                HoverSwitch(Mathf.Sign(stick));
            }
        }

        void HoverSettle()
        {
            // Every floating frame restarts the timer, so a bare or locked hover ends only after
            // 0.6 s off the float.
            bool floating = motor != null && motor.Floating;
            if (floating)
                _hoverUpAt = Time.time;
            else if ((HoverBare || HoverLocked) && Time.time - _hoverUpAt > 0.6f)
                HoverEnd("the motor let the float go");
            // The hint owed since HoverEnter is shown on the first floating frame: marked 3,
            // locked 2, bare 1.
            if (floating && _hintOwed && (HoverBare || HoverLocked))
            {
                _hintOwed = false;
                HintShow(HoverMarked ? 3 : HoverLocked ? 2 : 1);
            }
            bool inHover = InHover;
            // Nothing more to do outside the hover unless it ended this frame or FLIGHT is still
            // owed.
            if (!inHover && !_wasInHover && !_flightOwed)
                return;
            string set = SwingAbilityWheel.SelectedName;
            bool power = set == "ELECTRIC" || set == "FIRE";
            if (inHover)
            {
                string now = power ? set : null;
                if (now != null && now != _hoverSetWas)
                {
                    Debug.Log("[SWING] hover · " + now + " taken in the hover");
                    _hint = 0;
                }
                _hoverSetWas = now;
            }
            else if (_wasInHover)
            {
                if (!_hoverEndLogged)
                    Debug.Log("[SWING] hover · dropped out (put down, or let go elsewhere)");
                // Leaving the hover with Electric or Fire in hand puts FLIGHT back; if the wheel
                // is open the reselect is owed and retried here once it closes, and only while
                // still aloft and out of the hover.
                if (power)
                    FlightBack("");
                if (SwingAbilityWheel.Open)
                    _flightOwed = true;
                _hoverSetWas = null;
                _hint = 0;
                _hoverEndLogged = false;
            }
            _wasInHover = inHover;
            if (_flightOwed && !SwingAbilityWheel.Open)
            {
                _flightOwed = false;
                set = SwingAbilityWheel.SelectedName;
                if (!InHover && (set == "ELECTRIC" || set == "FIRE") && motor != null && motor.Aloft)
                    FlightBack(" (the wheel was open when the hover ended)");
            }
        }

        /// <summary>
        /// FLIGHT is reselected unless the story locks abilities and has not given it; otherwise
        /// the current power stays in hand and that is logged.
        /// </summary>
        void FlightBack(string note)
        {
            if (!SwingAbilityWheel.StoryLocked || SwingAbilityWheel.StoryHas("FLIGHT"))
            {
                SwingAbilityWheel.Reselect("FLIGHT");
                Debug.Log("[SWING] hover · FLIGHT put back" + note);
                return;
            }
            Debug.Log("[SWING] hover · FLIGHT not his: " + SwingAbilityWheel.SelectedName + " left in hand");
        }

        /// <summary>
        /// The powers the story allows, as hint text; null when neither is allowed, which drops the
        /// power part from every hint.
        /// </summary>
        static string HintPowers()
        {
            bool electric = !SwingAbilityWheel.StoryLocked || SwingAbilityWheel.StoryHas("ELECTRIC");
            bool fire = !SwingAbilityWheel.StoryLocked || SwingAbilityWheel.StoryHas("FIRE");
            if (electric && fire)
                return "ELECTRIC OR FIRE";
            if (electric)
                return "ELECTRIC";
            return fire ? "FIRE" : null;
        }

        // 1 bare, 2 locked, 3 marked; each shown once a hover and a few
        // times a save.
        void HintShow(int which)
        {
            // Flags are set before the per-save count is checked, so a hint that is capped for the
            // save is not retried for the rest of this hover.
            bool shown = which == 1 ? _hintBareShown : which == 3 ? _hintMarkShown : _hintLockShown;
            if (shown)
                return;
            if (which == 1)
                _hintBareShown = true;
            else if (which == 3)
                _hintMarkShown = true;
            else
                _hintLockShown = true;
            bool flight = SwingAbilityWheel.FlightEnabled;
            string key = which == 3 ? HintMarkKey
                : which == 1 ? (flight ? HintDropKey : HintBareKey)
                : HintLockKey;
            // Count key per save: the hint key, a dot and the live save number, e.g. the lock hint
            // on save 2 counts under "swing.hover.hint.lock.2" up to HintTimes.
            string pref = key + "." + PlayerPrefs.GetInt("swing.save.live", 0);
            int times = PlayerPrefs.GetInt(pref, 0);
            if (times >= HintTimes)
                return;
            PlayerPrefs.SetInt(pref, times + 1);
            string powers = HintPowers();
            if (which == 3)
            {
                // Hint texts hold two variants joined by "||": the first with brace button tokens,
                // the second with key names.
                _hintText = "{RT} + {A} · GO THERE   ·   {RS} · NEXT TARGET   ·   {LSC} · LET GO||LEFT CLICK + SPACE · GO THERE   ·   COMMA / PERIOD · NEXT TARGET   ·   SHIFT · LET GO";
            }
            else if (which == 2)
            {
                string hold = SwingAbilityWheel.FlightEnabled && powers != null ? "   ·   HOLD {LB} · " + powers : "";
                _hintText = "{RS} · NEXT TARGET   ·   {LSC} · LET GO" + hold + "||COMMA / PERIOD · NEXT TARGET   ·   SHIFT · LET GO" + hold;
            }
            else
            {
                _hintText = "{LSC|SHIFT}" + (flight ? " · DROP A TARGET" : " · LOCK A TARGET")
                    + (powers != null ? "   ·   HOLD {LB} · " + powers : "");
            }
            _hint = which;
            _hintAt = Time.unscaledTime;
        }

        /// <summary>
        /// Fills prompt entries for the current hint, four at most: the marked hint returns after
        /// up to four, the locked one has two plus FASTER and powers under flight, the bare one has
        /// one plus at most two. Arrays shorter than four get nothing. HoverHint runs first and may
        /// clear an expired or mismatched hint.
        /// </summary>
        public int HoverHintAsks(SwingAsk[] into)
        {
            if (HoverHint(out _) == null || into == null || into.Length < 4)
                return 0;
            int n = 0;
            string powers = HintPowers();
            if (_hint == 3)
            {
                into[n++] = SwingAsk.Together(SwingBtn.RT, SwingBtn.A, "LEFT CLICK", "SPACE", "GO THERE");
                if (SwingPrompt.Pad)
                {
                    SwingAsk tilt = SwingAsk.Tilt(SwingBtn.RS, Vector2.right, "MOUSE", "NEXT TARGET");
                    tilt.dir2 = Vector2.left;
                    into[n++] = tilt;
                }
                else
                    into[n++] = SwingAsk.Either(SwingBtn.RS, SwingBtn.RS, ",", ".", "NEXT TARGET", SwingGesture.Press);
                into[n++] = SwingAsk.Press(SwingBtn.LSClick, "SHIFT", "LET GO");
                if (powers != null && SwingAbilityWheel.FlightEnabled)
                    into[n++] = SwingAsk.Hold(SwingBtn.LB, "TAB", powers, -1f);
                return n;
            }
            if (_hint == 2)
            {
                if (SwingPrompt.Pad)
                {
                    SwingAsk tilt = SwingAsk.Tilt(SwingBtn.RS, Vector2.right, "MOUSE", "NEXT TARGET");
                    tilt.dir2 = Vector2.left;
                    into[n++] = tilt;
                }
                else
                    into[n++] = SwingAsk.Either(SwingBtn.RS, SwingBtn.RS, ",", ".", "NEXT TARGET", SwingGesture.Press);
                into[n++] = SwingAsk.Press(SwingBtn.LSClick, "SHIFT", "LET GO");
            }
            else
            {
                into[n++] = SwingAsk.Press(SwingBtn.LSClick, "SHIFT",
                    SwingAbilityWheel.FlightEnabled ? "DROP A TARGET" : "LOCK A TARGET");
            }
            if (SwingAbilityWheel.FlightEnabled)
                into[n++] = SwingAsk.Hold(SwingBtn.RT, "LEFT CLICK", "FASTER", -1f);
            if (powers != null && (_hint == 1 || SwingAbilityWheel.FlightEnabled))
                into[n++] = SwingAsk.Hold(SwingBtn.LB, "TAB", powers, -1f);
            return n;
        }

        /// <summary>
        /// A hint is cleared when the hover state no longer matches it, when a marked hint meets a
        /// zoom, or after HintReads seconds. alpha fades in over 0.25 s and out over the last 0.6
        /// s: at age 3 it is 1, at 6.7 it is 0.5.
        /// </summary>
        public string HoverHint(out float alpha)
        {
            alpha = 0f;
            if (_hint == 0 || !InHover)
                return null;
            if ((_hint == 2 && !HoverLocked) || (_hint == 1 && !HoverBare) || (_hint == 3 && !HoverMarked))
            {
                _hint = 0;
                return null;
            }
            if (_hint == 3 && motor != null && motor.Zooming)
            {
                _hint = 0;
                return null;
            }
            float age = Time.unscaledTime - _hintAt;
            if (age > HintReads)
            {
                _hint = 0;
                return null;
            }
            alpha = Mathf.Clamp01(age / 0.25f) * Mathf.Clamp01((HintReads - age) / 0.6f);
            return _hintText;
        }

        /// <summary>
        /// Bitmask of the buttons that break a float; menus report none, so opening one cannot end
        /// the hover.
        /// </summary>
        int FloatBreakHeld()
        {
            if (input == null || input.MenuOpen || input.SettingsOpen || input.CharacterStudioActive)
                return 0;
            int held = 0;
            if (input.LeftWebHeld) held |= 4;
            if (input.WebComboHeld) held |= 16;
            if (input.PunchHeld) held |= 32;
            if (input.KickHeld) held |= 64;
            return held;
        }

        // The vehicle nearest the crosshair, within a few degrees and in sight.
        bool AssistMover(Ray ray, out Transform on, out Vector3 at)
        {
            // Starts at AssistDeg so only vehicles within 6 degrees beyond their own angular
            // radius count; Consider aims at each vehicle's middle and keeps its top as the point.
            // _assistMiss stays 6 when nothing is found.
            on = null;
            at = Vector3.zero;
            float best = AssistDeg;
            var tf = SwingTraffic.Instance;
            if (tf != null)
            {
                var cars = tf.Cars;
                for (int i = 0; i < cars.Count; i++)
                {
                    var k = cars[i];
                    if (k == null || k.root == null || !k.root.gameObject.activeInHierarchy)
                        continue;
                    float topM = k.kind.top / U;
                    Consider(ray, k.root, topM * 0.5f, Mathf.Max(k.kind.w, k.kind.l) * 0.5f / U, topM,
                        ref best, ref on, ref at);
                }
            }
            var vans = SwingVanController.AllVans;
            for (int i = 0; vans != null && i < vans.Count; i++)
            {
                var v = vans[i];
                if (v == null || !v.initialized || v.root == null || !v.root.gameObject.activeSelf)
                    continue;
                // Vans with a car kind use their box like a car; others use fixed mid, radius and
                // top numbers.
                if (v.carKind.HasValue)
                    Consider(ray, v.root, v.BoxTop * 0.5f / U, Mathf.Max(v.BoxHalfW, v.BoxHalfL) / U, v.BoxTop / U,
                        ref best, ref on, ref at);
                else
                    Consider(ray, v.root, 1.2869822f, 3.1804733f, 2.8698223f, ref best, ref on, ref at);
            }
            var cruisers = SwingCopCars.AllCruisers;
            for (int i = 0; cruisers != null && i < cruisers.Count; i++)
            {
                var c = cruisers[i];
                if (c == null || c.root == null || !c.root.gameObject.activeSelf)
                    continue;
                float top = 1.8224851f;
                Consider(ray, c.root, top * 0.5f, Mathf.Max(18.144f, 44.8f) * 0.5f / U, top,
                    ref best, ref on, ref at);
            }
            var jets = SwingAircraft.All;
            for (int i = 0; i < jets.Count; i++)
            {
                var j = jets[i];
                if (j == null || !j.Holdable)
                    continue;
                Bounds box = j.HoldBox;
                Consider(ray, j.transform, box.center.y, Mathf.Max(j.rig.length, j.rig.span) * 0.5f, box.max.y,
                    ref best, ref on, ref at);
            }
            SwingBoats.Afloat(_boatRoots, _boatSizes);
            for (int i = 0; i < _boatRoots.Count; i++)
                Consider(ray, _boatRoots[i], _boatSizes[i].y * 0.5f, _boatSizes[i].x * 0.5f, _boatSizes[i].y,
                    ref best, ref on, ref at);
            _assistMiss = best;
            return on != null;
        }

        /// <summary>
        /// Aims at the middle height along root.up, ignores anything under one unit or beyond
        /// PointRange, and takes it only when it beats the best miss and nothing but the player and
        /// the vehicle lies on the line up to radius short of the middle. The stored point is at
        /// the top height.
        /// </summary>
        void Consider(Ray ray, Transform root, float midY, float radius, float topY,
            ref float bestMiss, ref Transform on, ref Vector3 at)
        {
            Vector3 to = root.position + root.up * midY - ray.origin;
            float dist = to.magnitude;
            if (dist < 1f || dist > PointRange)
                return;
            float miss = Vector3.Angle(ray.direction, to) - Mathf.Atan2(radius, dist) * Mathf.Rad2Deg;
            if (miss >= bestMiss)
                return;
            int hits = Physics.RaycastNonAlloc(new Ray(ray.origin, to / dist), _pointHits,
                Mathf.Max(0f, dist - radius), Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < hits; i++)
            {
                Transform t = _pointHits[i].collider != null ? _pointHits[i].collider.transform : null;
                if (t != null && !t.IsChildOf(transform) && !t.IsChildOf(root))
                    return;
            }
            bestMiss = miss;
            on = root;
            at = root.position + root.up * topY;
        }

        /// <summary>
        /// Lays a plain point, kind None, from the crosshair, with the hover references cleared;
        /// orAir lets it fall 40 units ahead in open air when nothing is under the crosshair.
        /// </summary>
        void RetargetPoint(bool orAir)
        {
            if (view == null)
            {
                ClearPoint();
                return;
            }
            Ray ray = CrosshairRay();
            if (!CrosshairPoint(ray, orAir, out Vector3 at, out Transform on, out _, out _))
            {
                ClearPoint();
                return;
            }
            SetPoint(on, at);
            HoverKind = HoverLock.None;
            _hMan = null;
            _hHeli = null;
            _hChopper = null;
            _hChopperCols = null;
        }

        /// <summary>
        /// Same layering as MarkPickNow but for a plain point: the grab pick, nearer physics hits,
        /// then the boat ray. The assist runs whenever no mover was hit directly, so a seen vehicle
        /// within the assist cone replaces a wall or ground hit. miss is 0 for a direct hit and the
        /// clamped assist miss otherwise. The fixed-height plane and the air point come last.
        /// </summary>
        bool CrosshairPoint(Ray ray, bool orAir, out Vector3 at, out Transform on, out bool vehicle, out float miss)
        {
            float limit = PointRange;
            on = null;
            at = Vector3.zero;
            bool found = false;
            bool onMover = false;
            vehicle = false;
            miss = 0f;
            if (SwingVehicleGrab.Pick(ray, limit, out SwingVehicleGrab.Ref grab, out Vector3 grabAt, false)
                && grab != null && grab.Valid)
            {
                limit = Vector3.Distance(ray.origin, grabAt);
                at = grabAt;
                on = grab.Root;
                found = true;
                onMover = true;
                vehicle = !grab.IsLamp;
            }
            int hits = Physics.RaycastNonAlloc(ray, _pointHits, limit, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < hits; i++)
            {
                var hit = _pointHits[i];
                if (hit.collider == null || hit.distance >= limit || hit.collider.transform.IsChildOf(transform))
                    continue;
                limit = hit.distance;
                at = hit.point;
                found = true;
                var body = hit.collider.attachedRigidbody;
                on = body != null ? body.transform : hit.collider.transform;
                // Only boats count as movers among physics hits, so a vehicle behind a plain hit
                // is still open to the assist.
                onMover = SwingBoats.BoatAt(hit.collider, out _, out _);
                vehicle = onMover;
            }
            if (SwingBoats.RayBoat(ray, limit, out Transform boat, out Vector3 boatAt, out float boatDist) && boatDist < limit)
            {
                limit = boatDist;
                at = boatAt;
                on = boat;
                found = true;
                onMover = true;
                vehicle = true;
            }
            if (!onMover && AssistMover(ray, out Transform mover, out Vector3 moverAt))
            {
                at = moverAt;
                on = mover;
                found = true;
                vehicle = true;
                miss = Mathf.Max(0f, _assistMiss);
            }
            if (!found && ray.direction.y < -0.02f)
            {
                float t = (-2.0710058f - ray.origin.y) / ray.direction.y;
                if (t > 0f && t < PointRange)
                {
                    at = ray.origin + ray.direction * t;
                    found = true;
                    on = null;
                }
            }
            if (!found && orAir)
            {
                at = ray.origin + ray.direction * 40f;
                found = true;
                on = null;
            }
            return found;
        }

        /// <summary>
        /// Sets the point, riding on when given, and restarts tracking: yaw taken from the carrier,
        /// velocity zero and the first sample skipped. It clears every ground target, so a point
        /// and a ground lock never stand together.
        /// </summary>
        void SetPoint(Transform on, Vector3 at)
        {
            HasPoint = true;
            PointOn = on;
            _pointRides = on != null;
            if (on != null) _pointLocal = on.InverseTransformPoint(at);
            else _pointWorld = at;
            _pointYaw = on != null ? on.eulerAngles.y : 0f;
            _pointFrame = Quaternion.Euler(0f, _pointYaw, 0f);
            _pointVel = Vector3.zero;      // the velocity prior is about the OLD target
            _pointLastSet = false;
            _pointAt = Time.time;
            // A point laid in flight is already flown; TrackPoint uses this to clear it once the
            // player has landed.
            _pointFlown = motor != null && motor.Flying;
            Target = null;
            CivilianTarget = null;
            RivalTarget = null;
            BoardTarget = null;
            ThingTarget = null;
        }

        void TrackPoint()
        {
            // A riding point whose carrier was destroyed is dropped.
            if (_pointRides && PointOn == null)
            {
                ClearPoint();
                return;
            }
            float dt = Time.deltaTime;
            var now = PointWorld;
            if (_pointLastSet && dt > 1e-5f)
            {
                // Finite-difference speed; anything over 250 units a second (62500 squared) keeps
                // the previous speed, and the rest is eased in at rate 6, about 0.095 of the way
                // at 60 frames a second.
                var v = (now - _pointLast) / dt;
                // A one-frame lurch is the teleport, not a speed.
                if (v.sqrMagnitude > 62500f) v = _pointVel;
                _pointVel = Vector3.Lerp(_pointVel, v, 1f - Mathf.Exp(-6f * dt));
            }
            _pointLast = now;
            _pointLastSet = true;
            // The heading eases after the hull, so a rolling deck does not
            // recentre the crosshair.
            if (PointOn != null)
            {
                // Rate 3 easing: at 60 frames a second the heading moves about 0.049 of the way to
                // the carrier's each frame.
                _pointYaw = Mathf.LerpAngle(_pointYaw, PointOn.eulerAngles.y, 1f - Mathf.Exp(-3f * dt));
                _pointFrame = Quaternion.Euler(0f, _pointYaw, 0f);
            }
            // Dropped past sqrt(1.7) times PointRange from the player, about 1173.
            if ((now - transform.position).sqrMagnitude > PointRange * PointRange * 1.7f)
            {
                ClearPoint();
                return;
            }
            if (motor != null && motor.Flying)
                _pointFlown = true;
            // Once he has flown and really landed again, the point goes.
            if (_pointFlown && motor != null && !motor.Flying && motor.Grounded
                && Time.time - _pointAt > 0.4f)
                ClearPoint();
        }

        // ---------------------------------------------------------------- targets

        public SwingOpponent Target { get; private set; }
        /// <summary>
        /// Ground lock targets besides Target; CurrentChest reads them in order Target, passer-by,
        /// rival, board, level piece.
        /// </summary>
        public SwingBystanders.Civ CivilianTarget { get; private set; }
        public SwingRival RivalTarget { get; private set; }
        public SwingRangeTarget BoardTarget { get; private set; }

        // A lock on a piece of the level.
        public IThing ThingTarget { get; private set; }

        /// <summary>
        /// Includes a point, so a hover lock also counts as a target for the ground logic.
        /// </summary>
        public bool HasTarget
        {
            get
            {
                return Target != null || CivilianTarget != null || RivalTarget != null
                    || BoardTarget != null || ThingTarget != null || HasPoint;
            }
        }

        /// <summary>
        /// Set from the fight or car lock input each LateUpdate and forced true while a point
        /// exists.
        /// </summary>
        public bool Held { get; private set; }
        /// <summary>
        /// Overwritten each LateUpdate from input, clamped to 0..1; FrameTarget eases off the
        /// camera pull by it.
        /// </summary>
        public float LookInputMag { get; set; }

        void Awake()
        {
            if (!motor) motor = GetComponent<SwingPlayerMotor>();
            if (!input) input = GetComponent<SwingInput>();
            // The main camera, when there is one, is the view unless one was assigned.
            if (!view) view = Camera.main != null ? Camera.main : null;
        }

        void Resolve()
        {
            // Runs every LateUpdate but only searches the scene for references that are missing or
            // destroyed.
            if (!director) director = FindFirstObjectByType<SwingOpponentDirector>();
            if (!cameraRig) cameraRig = FindFirstObjectByType<SwingCameraRig>();
            if (!view) view = Camera.main != null ? Camera.main : null;
        }

        /// <summary>
        /// The raw chest bone in the chest scale; hidden men have none.
        /// </summary>
        static Vector3? ChestOf(SwingOpponent o)
        {
            if (o == null || o.populationDisabled)
                return null;
            return o.N[1].pos;
        }

        // The chest the lock actually marks, in cm.
        public Vector3? TargetChestSource
        {
            // The aim in the chest scale for any target kind, null without one.
            get { return HasTarget ? CurrentChest() : null; }
        }

        /// <summary>
        /// The point wins over every ground target and is turned into the chest scale. Passers-by
        /// count only with an active route and an active root. Boards and level pieces return their
        /// centres at once; men and the rival prefer their drawn chest to the bone lowered by
        /// CentreMassDrop.
        /// </summary>
        Vector3? CurrentChest()
        {
            if (HasPoint)
                return PointWorld * U;
            Vector3? chest = null;
            SwingProceduralRig drawnRig = null;
            if (Target != null)
            {
                chest = ChestOf(Target);
                drawnRig = director != null ? director.MeshOf(Target)?.Rig : null;
            }
            else if (CivilianTarget != null && CivilianTarget.routeActive && CivilianTarget.root != null && CivilianTarget.root.gameObject.activeInHierarchy)
            {
                chest = CivilianTarget.chest;
                drawnRig = CivilianTarget.mesh != null ? CivilianTarget.mesh.Rig : null;
            }
            else if (RivalTarget != null)
            {
                chest = RivalTarget.ChestPos;
                drawnRig = RivalTarget.GetComponentInChildren<SwingProceduralRig>();
            }
            else if (BoardTarget != null)
            {
                return BoardTarget.Centre * U;
            }
            else if (ThingTarget != null)
            {
                return ThingTarget.Lockable ? ThingTarget.LockPoint * U : (Vector3?)null;
            }
            if (!chest.HasValue) return null;
            // Aim where he's drawn, not where the chest bone happens to sit.
            var drawn = DrawnChest(drawnRig);
            return drawn ?? chest.Value + Vector3.down * CentreMassDrop;
        }

        // A man's drawn chest renderer, cached per rig.
        readonly Dictionary<SwingProceduralRig, Renderer> _chestOf
            = new Dictionary<SwingProceduralRig, Renderer>();
        /// <summary>
        /// Scratch list for DropGoneChests, since the dictionary cannot be changed while
        /// enumerated.
        /// </summary>
        readonly List<SwingProceduralRig> _goneChests = new List<SwingProceduralRig>(16);

        /// <summary>
        /// Destroyed rigs compare equal to null through Unity, so their keys are collected and then
        /// removed.
        /// </summary>
        void DropGoneChests()
        {
            _goneChests.Clear();
            foreach (var kv in _chestOf)
                if (kv.Key == null) _goneChests.Add(kv.Key);
            for (int i = 0; i < _goneChests.Count; i++)
                _chestOf.Remove(_goneChests[i]);
            _goneChests.Clear();
        }

        /// <summary>
        /// Picks the chest-region renderer with the largest bounds, searching inactive parts too,
        /// and caches it per rig; a cached null is searched again on the next call. Past 64
        /// entries, destroyed rigs are pruned before a new one is added. A disabled or inactive
        /// chest gives null.
        /// </summary>
        Vector3? DrawnChest(SwingProceduralRig rig)
        {
            if (rig == null)
                return null;
            if (!_chestOf.TryGetValue(rig, out var chest) || chest == null)
            {
                chest = null;
                float best = 0f;
                foreach (var part in rig.GetComponentsInChildren<SwingCharacterPart>(true))
                {
                    if (part.region != SwingCharacterRegion.Chest)
                        continue;
                    var r = part.GetComponent<Renderer>();
                    if (r == null)
                        continue;
                    float size = r.bounds.size.sqrMagnitude;
                    if (size > best)
                    {
                        best = size;
                        chest = r;
                    }
                }
                if (_chestOf.Count >= 64 && !_chestOf.ContainsKey(rig))
                    DropGoneChests();
                _chestOf[rig] = chest;
            }
            if (chest == null || !chest.enabled || !chest.gameObject.activeInHierarchy)
                return null;
            return chest.bounds.center * U;
        }

        /// <summary>
        /// The player's position in the chest scale.
        /// </summary>
        Vector3 PlayerSource
        {
            get { return transform.position * U; }
        }

        /// <summary>
        /// A man stays lockable while shown, allowed by the enemies switch or being a crime man,
        /// and within the drop distance across the ground; height is ignored.
        /// </summary>
        bool StillValid(SwingOpponent o)
        {
            if (o == null || o.populationDisabled)
                return false;
            if (director != null && !director.enemiesEnabled && !o.crimeMan)
                return false;
            var chest = ChestOf(o);
            if (!chest.HasValue) return false;
            var p = PlayerSource;
            float dx = chest.Value.x - p.x, dz = chest.Value.z - p.z;
            return Mathf.Sqrt(dx * dx + dz * dz) < SwingArmyRules.LockDropSu;
        }

        bool StillValidCurrent()
        {
            if (Target != null && director != null && !director.enemiesEnabled && !Target.crimeMan)
                return false;
            if (ThingTarget != null && !ThingTarget.Lockable)
                return false;
            if (BoardTarget != null)
            {
                if (!BoardTarget.Up || BoardTarget.Hit)
                    return false;
                // Hidden time adds up only here and is reset by Pick, so a board lost from sight
                // for more than 0.35 s of held frames is let go.
                _boardHidden = InSight(BoardTarget) ? 0f : _boardHidden + Time.deltaTime;
                if (_boardHidden > 0.35f)
                    return false;
                Vector3 toBoard = BoardTarget.Centre * U - PlayerSource;
                // Boards are let go past BoardDrop across the ground; every other target uses
                // LockDropSu on its current chest.
                return new Vector2(toBoard.x, toBoard.z).magnitude < BoardDrop;
            }
            if (Target != null && Target.Dead)
                return false;
            if (CivilianTarget != null && CivilianTarget.isDead)
                return false;
            if (RivalTarget != null && RivalTarget.Defeated)
                return false;
            var chest = CurrentChest();
            if (!chest.HasValue)
                return false;
            Vector3 to = chest.Value - PlayerSource;
            return new Vector2(to.x, to.z).magnitude < SwingArmyRules.LockDropSu;
        }

        /// <summary>
        /// Forces a ground lock on a man from outside, unless he is not lockable, a hover or point
        /// is active, or he is out of drop range. The fight latch is set and the press edge marked
        /// held, so the next LateUpdate sees no new press and keeps him through the held path.
        /// </summary>
        public bool StoryLock(SwingOpponent o)
        {
            if (o == null || o.Dead || o.populationDisabled || o.corpseRemoved)
                return false;
            if (HasPoint || HoverBare || HoverLocked)
                return false;
            if (!input) input = GetComponent<SwingInput>();
            if (!input || !StillValid(o))
                return false;
            input.SetFightLatch(true);
            _pressPrev = true;
            Held = true;
            Target = o;
            CivilianTarget = null;
            RivalTarget = null;
            BoardTarget = null;
            ThingTarget = null;
            return true;
        }

        /// <summary>
        /// A sniper gun under Gunner or Car Gun blocks Pick, so the ground lock picks nothing while
        /// it is up.
        /// </summary>
        bool SniperUp
        {
            get
            {
                if (_gunner == null) _gunner = GetComponent<SwingGunner>();
                return _gunner != null && _gunner.IsSniper
                    && (SwingAbilityWheel.GunnerEnabled || SwingAbilityWheel.CarGunEnabled);
            }
        }

        /// <summary>
        /// Clears every ground target, then scores each category in turn with the static Consider;
        /// each take clears the others, so the highest score across all categories stands last.
        /// Enemies count only when enabled or a crime is on, and then only crime men when enemies
        /// are off. Passers-by count only while standing. The rival is looked up the first time and
        /// kept.
        /// </summary>
        void Pick()
        {
            Target = null;
            CivilianTarget = null;
            RivalTarget = null;
            BoardTarget = null;
            ThingTarget = null;
            if (view == null || SniperUp)
                return;
            Vector3 look = view.transform.forward;
            Vector3 p = PlayerSource;
            float best = float.NegativeInfinity;
            float reach = SwingArmyRules.LockReachSu;
            if (director != null && (director.enemiesEnabled || SwingCrime.Active))
            {
                var opp = director.Opponents;
                for (int i = 0; i < opp.Count; i++)
                {
                    var o = opp[i];
                    if (o.populationDisabled || o.vanPassenger || o.corpseRemoved || o.Dead)
                        continue;
                    if (!director.enemiesEnabled && !o.crimeMan)
                        continue;
                    Consider(ChestOf(o), look, p, ref best, () =>
                    {
                        Target = o;
                        CivilianTarget = null;
                        RivalTarget = null;
                        BoardTarget = null;
                        ThingTarget = null;
                    }, reach);
                }
            }
            var bystanders = SwingBystanders.Instance;
            if (bystanders != null)
            {
                var civs = bystanders.Civs;
                for (int i = 0; i < civs.Count; i++)
                {
                    var c = civs[i];
                    if (!c.routeActive || !c.root || !c.root.gameObject.activeInHierarchy
                        || c.state != "stand" || c.isDead)
                        continue;
                    Consider(c.chest, look, p, ref best, () =>
                    {
                        Target = null;
                        RivalTarget = null;
                        BoardTarget = null;
                        ThingTarget = null;
                        CivilianTarget = c;
                    }, reach);
                }
            }
            // Looked up where it's used: the rival can arrive after the first start.
            if (_pickRival == null) _pickRival = FindFirstObjectByType<SwingRival>();
            SwingRival rival = _pickRival != null && _pickRival.gameObject.activeInHierarchy ? _pickRival : null;
            if (rival && !rival.Defeated)
            {
                Consider(rival.ChestPos, look, p, ref best, () =>
                {
                    Target = null;
                    CivilianTarget = null;
                    BoardTarget = null;
                    ThingTarget = null;
                    RivalTarget = rival;
                }, reach);
            }
            var boards = SwingRangeTarget.All;
            for (int i = 0; i < boards.Count; i++)
            {
                var b = boards[i];
                if (!Lockable(b))
                    continue;
                Consider(b.Centre * U, look, p, ref best, () =>
                {
                    Target = null;
                    CivilianTarget = null;
                    RivalTarget = null;
                    BoardTarget = b;
                    ThingTarget = null;
                }, BoardRange);
            }
            // A newly picked board starts with no hidden time.
            _boardHidden = 0f;
            for (int i = 0; i < Things.Count; i++)
            {
                var th = Things[i];
                if (th == null || !th.Lockable)
                    continue;
                Consider(th.LockPoint * U, look, p, ref best, () =>
                {
                    Target = null;
                    CivilianTarget = null;
                    RivalTarget = null;
                    BoardTarget = null;
                    ThingTarget = th;
                }, reach);
            }
        }

        /// <summary>
        /// A board can be locked while active, up, unhit, not friendly and in sight of the player's
        /// eye.
        /// </summary>
        bool Lockable(SwingRangeTarget b)
        {
            return b != null && b.gameObject.activeInHierarchy && b.Up && !b.Hit
                && b.kind != SwingRangeTarget.Kind.Friendly && InSight(b);
        }

        /// <summary>
        /// Its centre is used in transform space here; the ray from 1.5 above the feet stops 0.05
        /// short, and only the player and the board itself may lie on it.
        /// </summary>
        bool InSight(SwingRangeTarget b)
        {
            Vector3 eye = transform.position + Vector3.up * 1.5f;
            Vector3 to = b.Centre - eye;
            float dist = to.magnitude;
            if (dist < 0.2f)
                return true;
            int hits = Physics.RaycastNonAlloc(new Ray(eye, to / dist), _pointHits, dist - 0.05f,
                Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < hits; i++)
            {
                Transform t = _pointHits[i].collider != null ? _pointHits[i].collider.transform : null;
                if (t != null && !t.IsChildOf(transform) && !t.IsChildOf(b.transform))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Like the hover flick without tiers: boards in front of the camera, at least 0.01 of the
        /// viewport over in the flick's direction and within BoardRange, scored step + 2 * vertical
        /// offset; with none, the board stays.
        /// </summary>
        void SwitchBoard(float side)
        {
            if (BoardTarget == null || view == null)
                return;
            Vector3 now = view.WorldToViewportPoint(BoardTarget.Centre);
            SwingRangeTarget next = null;
            float best = float.MaxValue;
            var boards = SwingRangeTarget.All;
            for (int i = 0; i < boards.Count; i++)
            {
                var b = boards[i];
                if (b == BoardTarget || !Lockable(b))
                    continue;
                Vector3 v = view.WorldToViewportPoint(b.Centre);
                if (v.z <= 0f)
                    continue;
                float step = (v.x - now.x) * side;
                if (step < 0.01f)
                    continue;
                Vector3 to = b.Centre * U - PlayerSource;
                if (new Vector2(to.x, to.z).magnitude > BoardRange)
                    continue;
                float score = step + Mathf.Abs(v.y - now.y) * 2f;
                if (score < best)
                {
                    best = score;
                    next = b;
                }
            }
            if (next != null)
            {
                BoardTarget = next;
                ThingTarget = null;
            }
        }

        /// <summary>
        /// Scores a candidate in the chest scale from a point 6 above the player: under 1.5 or past
        /// range is ignored, and so is anything whose cosine to the look is below 0.15. The score
        /// is facing * 2.6 + (1 - dist / range). Facing 0.9 at 50 of 95 gives 2.81 and beats facing
        /// 1.0 at 90 with 2.65; only a strictly higher score takes.
        /// </summary>
        static void Consider(Vector3? cc, Vector3 look, Vector3 p, ref float bestScore, Action take, float range = LockRange)
        {
            if (!cc.HasValue)
                return;
            Vector3 c = cc.Value;
            float dx = c.x - p.x;
            float dy = c.y - (p.y + 6f);
            float dz = c.z - p.z;
            float dist = Mathf.Sqrt(dx * dx + dy * dy + dz * dz);
            if (dist < 1.5f || dist > range)
                return;
            float facing = (dx * look.x + dy * look.y + dz * look.z) / dist;
            if (facing < 0.15f)
                return;
            float score = facing * 2.6f + (1f - dist / range);
            if (score <= bestScore)
                return;
            bestScore = score;
            take();
        }

        /// <summary>
        /// Without a target on screen the aim stays at the centre column and the given height.
        /// </summary>
        public Vector3 AimViewportPoint(float crosshairViewportY)
        {
            var ndc = ScreenNDC();
            if (!ndc.HasValue)
                return new Vector3(0.5f, crosshairViewportY, 0f);
            return new Vector3(ndc.Value.x * 0.5f + 0.5f, ndc.Value.y * 0.5f + 0.5f, 0f);
        }

        /// <summary>
        /// The current aim in normalized device coordinates, -1 to 1; null without one or behind
        /// the camera.
        /// </summary>
        public Vector2? ScreenNDC()
        {
            var chest = CurrentChest();
            if (!chest.HasValue || view == null)
                return null;
            Vector3 v = view.WorldToViewportPoint(chest.Value / U);
            if (v.z <= 0f)
                return null;
            return new Vector2(v.x * 2f - 1f, v.y * 2f - 1f);
        }

        // Targeting held on with nothing to target: tell him how to turn it off.
        void TargetingLeftOn()
        {
            // After 1.5 s of targeting held with no man or rival locked, out of the hover and with
            // no sniper up, prompts how to turn it off, except during range missions, driving or a
            // hidden HUD.
            if (input == null || !input.FightHeld)
            {
                _latchedAt = -1f;
                return;
            }
            if (_latchedAt < 0f)
                _latchedAt = Time.unscaledTime;
            if (Time.unscaledTime - _latchedAt < 1.5f || Target != null || RivalTarget != null || InHover || SniperUp)
                return;
            if (SwingRangeMission.Running || SwingDriver.Active || SwingHomeScreen.HudSuppressed)
                return;
            SwingHud.Prompt(SwingAsk.Press(SwingBtn.LSClick, "SHIFT", "TURN OFF TARGETING"), SwingHud.Pri.Teach);
        }

        void LateUpdate()
        {
            // Cleared each frame and set again only when a point exists while flying.
            ViewHeld = false;
            Resolve();
            Held = input != null && (input.FightHeld || input.CarLockHeld);
            TargetingLeftOn();
            LookInputMag = input != null ? Mathf.Clamp01(input.LookInputMag) : 0f;
            bool fight = input != null && input.FightHeld;
            // Any change of the fight input, press or release, is an edge; the branches below that
            // must act only on a press test fight.
            bool pressed = fight != _pressPrev && input != null
                && !input.MenuOpen && !input.SettingsOpen && !input.CharacterStudioActive;
            _pressPrev = fight;
            if (pressed && motor != null)
            {
                bool flying = motor.Flying;
                bool flight = SwingAbilityWheel.FlightEnabled;
                bool aloft = flying || (flight && motor.Aloft);
                // Bare: with flight, mark under the crosshair or leave the hover; without, lock by
                // cone or leave. Each hover branch clears the fight latch and the stored edge to
                // match it.
                if (HoverBare)
                {
                    _hint = 0;
                    if (SwingAbilityWheel.FlightEnabled)
                    {
                        if (MarkHere(false, ""))
                            HintShow(3);
                        else
                            HoverEnd("LS on the open sky");
                    }
                    else if (HoverPick(out HoverCand picked))
                    {
                        HoverTake(picked);
                        Debug.Log("[SWING] hover · locked on " + What());
                        HintShow(2);
                    }
                    else
                        HoverEnd("LS on nothing");
                    input.ClearFightLatch();
                    _pressPrev = false;
                }
                else if (HoverLocked)
                {
                    HoverLetGo();
                    Debug.Log("[SWING] hover · let go");
                    _hint = 0;
                    HintShow(1);
                    input.ClearFightLatch();
                    _pressPrev = false;
                }
                else if (HasPoint)
                {
                    ClearPoint();
                    input.ClearFightLatch();
                    _pressPrev = false;
                }
                else if (aloft && (fight || !HasTarget))
                {
                    if (flight)
                        HoverEnter(flying);
                    else
                    {
                        RetargetPoint(true);
                        if (HasPoint && !flying)
                        {
                            motor.FloatHere();
                            if (_webs == null) _webs = GetComponent<SwingWebSystem>();
                            if (_webs != null) _webs.ReleaseAll();
                        }
                    }
                    input.ClearFightLatch();
                    _pressPrev = false;
                }
                else if (!aloft && fight)
                {
                    Pick();
                    Debug.Log("[SWING] lock · " + (Target != null ? "a " + Target.faction : CivilianTarget != null ? "a passer-by"
                        : RivalTarget != null ? "the rival" : BoardTarget != null ? "a board" : ThingTarget != null ? "a piece of the level" : "nothing in reach"));
                    if (!HasTarget && flight)
                    {
                        RetargetPoint(false);
                        if (HasPoint)
                        {
                            input.ClearFightLatch();
                            _pressPrev = false;
                        }
                    }
                }
            }
            int held = FloatBreakHeld();
            // Only bits newly held this frame; a fresh break button ends a pointed or bare float
            // unless Electric or Fire is selected.
            int fresh = held & ~_breakPrev;
            _breakPrev = held;
            if (fresh != 0 && (HasPoint || HoverBare) && motor != null && motor.Floating
                && !SwingAbilityWheel.ElectricEnabled && !SwingAbilityWheel.FireEnabled)
                HoverEnd("a button");
            // Without flight, a point or bare hover is kept only with Electric or Fire in hand, in
            // the hover, and floating or within 0.6 s of it.
            if ((HasPoint || HoverBare) && !SwingAbilityWheel.FlightEnabled)
            {
                bool keep = (SwingAbilityWheel.ElectricEnabled || SwingAbilityWheel.FireEnabled)
                    && InHover && motor != null
                    && (motor.Floating || Time.time - _hoverUpAt < 0.6f);
                if (!keep)
                {
                    if (HoverBare || HoverLocked || (motor != null && motor.Floating))
                        HoverEnd(SwingAbilityWheel.Current.name + " taken: not a set of the hover");
                    else
                        ClearPoint();
                }
            }
            // Men's points are moved before the gone test and before TrackPoint, so both see this
            // frame's chest.
            HoverFollow();
            if (HoverLocked && HoverLockGone())
                HoverGone();
            if (HasPoint)
                TrackPoint();
            HoverTick();
            // Death or locked control ends a bare or locked hover.
            if (HoverBare || HoverLocked)
            {
                if (_down == null) _down = GetComponent<SwingPlayerCombatState>();
                if (SwingPlayerDamage.Dead || (_down != null && _down.ControlLocked))
                    HoverEnd("knocked out of the air");
            }
            HoverSettle();
            // Any point holds the lock. In flight the camera frames the point and looking away
            // never breaks it; otherwise a look away can clear the point before the framing.
            if (HasPoint)
            {
                Held = true;
                ViewHeld = motor != null && motor.Flying;
                if (ViewHeld)
                {
                    FramePoint();
                    return;
                }
                BreakByLookingAway();
                if (HasPoint)
                    FrameTarget();
                return;
            }
            // Releasing the input clears every ground target.
            if (!Held)
            {
                Target = null;
                CivilianTarget = null;
                RivalTarget = null;
                BoardTarget = null;
                ThingTarget = null;
                return;
            }
            // A man or rival caught by a combat web, left side first, overrides the pick while
            // alive or undefeated.
            var webTarget = SwingCombatWeb.TargetL ?? SwingCombatWeb.TargetR;
            var webRival = SwingCombatWeb.RivalL ?? SwingCombatWeb.RivalR;
            if (webTarget != null && webTarget.Dead)
                webTarget = null;
            if (webRival != null && webRival.Defeated)
                webRival = null;
            if (webTarget != null)
            {
                Target = webTarget;
                CivilianTarget = null;
                RivalTarget = null;
                BoardTarget = null;
                ThingTarget = null;
            }
            else if (webRival != null)
            {
                Target = null;
                CivilianTarget = null;
                BoardTarget = null;
                ThingTarget = null;
                RivalTarget = webRival;
            }
            else if (SniperUp || !HasTarget || !StillValidCurrent())
            {
                Pick();
            }
            // The stick must come back under 0.3 before a push past 0.75 switches boards again;
            // the flick key switches every frame it reports a side.
            float stick = input != null ? input.RightStickRaw.x : 0f;
            if (Mathf.Abs(stick) < 0.3f)
                _flickArmed = true;
            else if (_flickArmed && Mathf.Abs(stick) > 0.75f && BoardTarget != null)
            {
                _flickArmed = false;
                SwitchBoard(Mathf.Sign(stick));
            }
            if (input != null && !input.MenuOpen && !input.SettingsOpen && input.FlickKey != 0 && BoardTarget != null)
                SwitchBoard(input.FlickKey);
            // A webbed target is never dropped for looking away.
            bool webbed = webTarget != null || webRival != null;
            if (HasTarget && !webbed)
                BreakByLookingAway();
            if (HasTarget)
                FrameTarget();
        }

        void BreakByLookingAway()
        {
            // Compares the camera's forward with the direction to the aim from 6 above the player;
            // the limit is cos 1.02, about 0.52, so a turn past about 58 degrees drops every
            // target and the point.
            var chest = CurrentChest();
            if (!chest.HasValue || view == null)
                return;
            Vector3 c = chest.Value;
            Vector3 p = PlayerSource;
            Vector3 fwd = view.transform.forward;
            float dx = c.x - p.x;
            float dy = c.y - (p.y + 6f);
            float dz = c.z - p.z;
            float dist = Mathf.Sqrt(dx * dx + dy * dy + dz * dz);
            if (dist < 0.0001f)
                dist = 1f;
            if ((dx * fwd.x + dy * fwd.y + dz * fwd.z) / dist < LockBreakCos)
            {
                Target = null;
                CivilianTarget = null;
                RivalTarget = null;
                BoardTarget = null;
                ThingTarget = null;
                ClearPoint();
            }
        }

        /// <summary>
        /// Static so other components can read it without a reference; true only while a point is
        /// framed in flight.
        /// </summary>
        public static bool ViewHeld { get; private set; }

        /// <summary>
        /// The yaw pull toward the point ramps from nothing at 0.4 units across the ground to full
        /// at 2.4, so a point below the player does not spin the camera. Pitch is three quarters of
        /// the angle from 10.5 above the feet, clamped to -0.87..0.52 radians, and the nudge uses
        /// rate 9.
        /// </summary>
        void FramePoint()
        {
            if (cameraRig == null) return;
            var target = PointWorld * U;          // cm
            var p = PlayerSource;
            float dx = target.x - p.x, dz = target.z - p.z;
            float horiz = Mathf.Sqrt(dx * dx + dz * dz);
            // The horizontal pull ramps in over 2 m.
            float blend = Mathf.Clamp01((horiz / U - 0.4f) / 2f);
            float yaw = Mathf.LerpAngle(cameraRig.LookYaw, Mathf.Atan2(dx, dz) * Mathf.Rad2Deg, blend);
            float pitch = Mathf.Clamp(Mathf.Atan2(target.y - (p.y + 10.5f), Mathf.Max(horiz, 0.01f)) * 0.75f, -0.87f, 0.52f) * Mathf.Rad2Deg;
            cameraRig.NudgeTowards(yaw, pitch, 1f - Mathf.Exp(-Time.deltaTime * 9f));
        }

        // First person aims straight at him with a wider pitch limit;
        // following frames him lower.
        void FrameTarget()
        {
            // The pull is cut by look input: at 0.625 or more it stops, and at 0.3 with 60 frames
            // a second it is 0.083 * 0.52, about 0.043. First person aims from the camera's height
            // with pitch within ±1.2 radians; following aims from 10.5 above the feet at 0.8 of
            // the angle within ±0.55. A target within one unit across the ground is not framed.
            if (cameraRig == null) return;
            var chest = CurrentChest();
            if (!chest.HasValue) return;
            var p = PlayerSource;
            if (_gunner == null) _gunner = GetComponent<SwingGunner>();
            bool fps = _gunner != null && _gunner.FirstPersonActive && view != null;
            float eyeY = fps ? view.transform.position.y * U : p.y + 10.5f;
            float dx = chest.Value.x - p.x, dy = chest.Value.y - eyeY, dz = chest.Value.z - p.z;
            float horiz = Mathf.Sqrt(dx * dx + dz * dz);
            if (horiz <= 1f) return;
            float targetYaw = Mathf.Atan2(dx, dz) * Mathf.Rad2Deg;
            float s = Mathf.Min(1f, Time.deltaTime * 5f) * (1f - Mathf.Min(1f, LookInputMag * 1.6f));
            float targetPitch = fps
                ? Mathf.Clamp(Mathf.Atan2(dy, horiz), -1.2f, 1.2f) * Mathf.Rad2Deg
                : Mathf.Clamp(Mathf.Atan2(dy, horiz) * 0.8f, -0.55f, 0.55f) * Mathf.Rad2Deg;
            cameraRig.NudgeTowards(targetYaw, targetPitch, s);
        }
    }

}
