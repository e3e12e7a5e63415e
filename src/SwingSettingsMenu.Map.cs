using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace Swing.UnityPort
{
    /// <summary>
    /// An app-grid of categories, and the map of the city, where a destination
    /// is pinned as a waypoint. The rest of the game watches `IsOpen`.
    /// </summary>
    public sealed partial class SwingSettingsMenu : MonoBehaviour
    {
        public void ReopenFromCharacterEditor()
        {
            SetOpen(true);
        }

        /// <summary>The panel, with a way back.</summary>
        public void OpenPanel()
        {
            SetOpen(true);
        }

        public static bool IsOpen => Instance != null && Instance._open;

        private void SetOpen(bool v)
        {
            bool was = _open;
            _open = v;
            if (!input) Resolve();
            // The input layer is told the menu is up while any one of the settings, map, pause or
            // home screen is showing. Closing this one alone must not free the controls.
            if (input) input.SetSettingsOpen(v || _mapOpen || SwingPauseMenu.Up || SwingHomeScreen.Active);
            if (v)
            {
                _sel = 0;
                _scroll = Vector2.zero;
                // The reset runs only on a real open, so opening again while already open keeps
                // what is shown.
                if (!was) RealReset();
            }
            else if (was)
            {
                SwingArmyOptions.Flush();
                RealClosed();
            }
            // a group table left over from an older layout snaps to GAME rather than greying out
            if (v && !TabShown(_group)) _group = "game";
            if (v && !was)
            {
                // Everything held from the last screen is old news: without this
                // the still-held A would "open" whatever it landed on.
                _openedFrame = Time.frameCount;
                Gamepad pad = Gamepad.current;
                if (pad != null)
                {
                    // The buttons held now are seeded as "previous", so only a fresh press after
                    // opening counts.
                    _prevA = pad.buttonSouth.isPressed;
                    _prevB = pad.buttonEast.isPressed;
                    _prevLB = pad.leftShoulder.isPressed;
                    _prevRB = pad.rightShoulder.isPressed;
                }
            }
        }

        private Texture2D Tex(Color c)
        {
            // `&& t` catches a cached texture that Unity has destroyed, so it is rebuilt instead
            // of being drawn as null.
            if (_tex.TryGetValue(c, out var t) && t) return t;
            // HideAndDontSave keeps the texture out of the scene and alive across scene loads, so
            // the cache stays valid.
            t = new Texture2D(1, 1) { hideFlags = HideFlags.HideAndDontSave };
            t.SetPixel(0, 0, c);
            t.Apply();
            _tex[c] = t;
            return t;
        }

        private void Fill(Rect r, Color c) { GUI.DrawTexture(r, Tex(c)); }
        private void Frame(Rect r, Color c)
        {
            Fill(new Rect(r.x, r.y, r.width, 1f), c);
            Fill(new Rect(r.x, r.yMax - 1f, r.width, 1f), c);
            Fill(new Rect(r.x, r.y, 1f, r.height), c);
            Fill(new Rect(r.xMax - 1f, r.y, 1f, r.height), c);
        }

        // The ripper and any drivable boat, at their places on the city map.
        private void DrawMapBoats(Rect img, Rect view, float U2, Color ink, Color halo)
        {
            SwingBoats.MapBoats(_mapBoats);
            // World units covered by one screen pixel of the image, used to draw hulls at their
            // true length. The width floor of 1 keeps a collapsed image from dividing by zero.
            float degPerPx = (SwingMap.MaxX - SwingMap.MinX) / U2 / Mathf.Max(1f, img.width);
            Matrix4x4 keep = GUI.matrix;
            for (int i = 0; i < _mapBoats.Count; i++)
            {
                var b = _mapBoats[i];
                float mx = b.at.x * U2, mz = b.at.z * U2;
                // Boats off the mapped area are skipped, or W2S would place them outside the
                // image.
                if (mx < SwingMap.MinX || mx > SwingMap.MaxX || mz < SwingMap.MinZ || mz > SwingMap.MaxZ) continue;
                Vector2 p = W2S(img, mx, mz);
                if (!view.Contains(p)) continue;
                // True length in pixels, held between 7 and 30 so small boats stay visible and
                // large ones do not cover the map.
                float size = Mathf.Clamp(b.length / degPerPx, 7f, 30f);
                Color tint = b.mine ? new Color(1f, 0.55f, 0.1f)
                           : b.ripper ? new Color(1f, 0.22f, 0.18f)
                           : new Color(0.2f, 0.52f, 0.92f);
                // The rotation is added to GUI.matrix, so the matrix has to be restored from
                // `keep` before anything unrotated is drawn.
                GUIUtility.RotateAroundPivot(b.yaw + (_mapTurned ? 90f : 0f), p);
                GUI.color = new Color(0f, 0f, 0f, 0.8f);
                GUI.DrawTexture(new Rect(p.x - size * 0.5f - 1f, p.y - size * 0.5f - 1f, size + 2f, size + 2f), SwingMap.Arrow, ScaleMode.StretchToFill, true);
                GUI.color = tint;
                GUI.DrawTexture(new Rect(p.x - size * 0.5f, p.y - size * 0.5f, size, size), SwingMap.Arrow, ScaleMode.StretchToFill, true);
                // The label below is drawn after this restore, so it stays level.
                GUI.matrix = keep;
                GUI.color = Color.white;
                if (b.ripper && !b.mine)
                    Haloed(new Rect(p.x + size * 0.5f + 3f, p.y - 8f, 120f, 16f), "RIPPER", 10, tint, halo);
            }
            GUI.color = Color.white;
            if (SwingBoats.MarinaAt(out Vector3 marina))
            {
                Vector2 p = W2S(img, marina.x * U2, marina.z * U2);
                if (view.Contains(p))
                {
                    MapPin(p, 28f, new Color(0.1f, 0.45f, 0.95f));
                    Haloed(new Rect(p.x + 10f, p.y - 24f, 120f, 18f), "MARINA", 12, ink, halo);
                }
            }
            // The carrier, wherever she is: her deck on the map, bearing her own
            // way, so you can find her at sea the way you can the boats.
            if (SwingCarrier.At(out Vector3 carrier, out Vector3 atSea))
            {
                Vector2 p = W2S(img, carrier.x * U2, carrier.z * U2);
                if (view.Contains(p))
                {
                    // her real length (333 m) and beam (62 m) on the map, so she
                    // reads as the size she is and is seen coming onto you.
                    float size = Mathf.Max(16f, 333f / degPerPx), beam = Mathf.Max(5f, 62f / degPerPx);
                    GUIUtility.RotateAroundPivot(SwingCarrier.Heading + (_mapTurned ? 90f : 0f), p);
                    GUI.color = new Color(0f, 0f, 0f, 0.8f);
                    GUI.DrawTexture(new Rect(p.x - beam * 0.5f - 1f, p.y - size * 0.5f - 1f, beam + 2f, size + 2f), Texture2D.whiteTexture);
                    GUI.color = new Color(0.44f, 0.48f, 0.52f, 1f);
                    GUI.DrawTexture(new Rect(p.x - beam * 0.5f, p.y - size * 0.5f, beam, size), Texture2D.whiteTexture);
                    // The pin and label are drawn upright after this restore.
                    GUI.matrix = keep;
                    GUI.color = Color.white;
                    MapPin(p, 28f, new Color(0.42f, 0.54f, 0.68f));
                    Haloed(new Rect(p.x + 10f, p.y - 24f, 140f, 18f), "CARRIER", 12, ink, halo);
                }
            }
        }

        // A teardrop map pin with its point on the spot.
        private void MapPin(Vector2 p, float size, Color tint)
        {
            GUI.color = new Color(0f, 0f, 0f, 0.25f);
            GUI.DrawTexture(new Rect(p.x - size * 0.5f + 2f, p.y - size + 2f, size, size), SwingMap.Pin, ScaleMode.StretchToFill, true);
            GUI.color = tint;
            GUI.DrawTexture(new Rect(p.x - size * 0.5f, p.y - size, size, size), SwingMap.Pin, ScaleMode.StretchToFill, true);
            GUI.color = Color.white;
        }

        // Place labels sit on a city of blues, greens and tan rooftops, so a flat
        // label is unreadable over half the map: it carries its own dark halo.
        private void Haloed(Rect r, string text, int size, Color ink, Color halo)
        {
            var halated = Mono(size, halo, FontStyle.Bold, TextAnchor.MiddleLeft);
            for (int dy = -1; dy <= 1; dy++)
                for (int dx = -1; dx <= 1; dx++)
                    if (dx != 0 || dy != 0) GUI.Label(new Rect(r.x + dy, r.y + dx, r.width, r.height), text, halated);
            GUI.Label(r, text, Mono(size, ink, FontStyle.Bold, TextAnchor.MiddleLeft));
        }

        // The widest the map may be zoomed out: the city filling the view.
        private static float MapZoomMin
        {
            get
            {
                Rect cr = SwingMap.CityRect01;
                // The zoom at which the city rectangle fills the view on its tighter axis. A city
                // 0.5 wide and 0.4 high gives min(2, 2.5) = 2. The 0.05 floor caps this at 20
                // before the clamp into [1, MapZoomMax].
                return Mathf.Clamp(Mathf.Min(1f / Mathf.Max(0.05f, cr.width), 1f / Mathf.Max(0.05f, cr.height)), 1f, MapZoomMax);
            }
        }

        private Vector2 ClampMapCenter(Vector2 c)
        {
            float h = 0.5f / _mapZoom;
            // At zoom z the view spans 1/z of the image, so the centre must stay half of that from
            // each edge. At zoom 2 it stays in [0.25, 0.75]. At zoom 1 it is fixed at 0.5.
            return new Vector2(Mathf.Clamp(c.x, h, 1f - h), Mathf.Clamp(c.y, h, 1f - h));
        }

        /// <summary>Changes the zoom keeping <paramref name="anchor"/> put, so the
        /// point you point at is the one you zoom into, then holds the normal
        /// boundary with it.</summary>
        private void ZoomMap(Rect view, Vector2 anchor, float factor)
        {
            float old = _mapZoom;
            float z = Mathf.Clamp(old * factor, MapZoomMin, MapZoomMax);
            // This catches a zoom pinned at either limit, so the centre does not drift when the
            // factor does nothing.
            if (Mathf.Approximately(old, z)) return;
            // anchor's offset from the centre, in image pixels at the old zoom
            Vector2 off = anchor - view.center;
            // The map-space point under the anchor at the old zoom. For example, at zoom 2 on a
            // 1000 px view, an anchor 200 px right of centre sits 0.1 of the map right of
            // `_mapCenter`.
            Vector2 focus = _mapCenter + new Vector2(off.x / (view.width * old), off.y / (view.height * old));
            _mapZoom = z;
            // the same image pixel under the pointer after the zoom
            _mapCenter = ClampMapCenter(focus - new Vector2(off.x / (view.width * z), off.y / (view.height * z)));
        }

        private void StepMapView(Rect baseR, Vector2 ptr, bool overMap)
        {
            // The step is capped at 0.05 s, so a hitch frame cannot pan or zoom in one jump. The
            // unscaled time keeps pan and zoom working while the game is paused.
            float dt = Mathf.Min(Time.unscaledDeltaTime, 0.05f);
            Vector2 hover = overMap ? ptr : baseR.center;
            // the wheel over the open dropdown scrolls it, not the map
            if (_drop != Drop.None && _dropPanel.Contains(ptr) && Mathf.Abs(_mapWheel) > 0.01f)
            {
                _dropScroll -= _mapWheel * 44f;
                _mapWheel = 0f;
            }
            if (Mathf.Abs(_mapWheel) > 0.01f)
            {
                // Each wheel notch zooms 1.2×. The wheel is used up even off the map, so it does
                // not build up and fire later.
                if (overMap) ZoomMap(baseR, hover, Mathf.Pow(1.2f, _mapWheel));
                _mapWheel = 0f;
            }
            if (Mathf.Abs(_mapTrig) > 0.05f)
                // the cursor zooms where it points; otherwise at the centre
                ZoomMap(baseR, SwingPointer.PadOwns ? hover : baseR.center, Mathf.Pow(2.4f, _mapTrig * dt));
            // The stick rules the open dropdown too: one item per flick is not
            // dragging twelve rows, and left to itself it was the map beneath
            // it that scrolled.
            if (_drop != Drop.None)
            {
                if (Mathf.Abs(_mapStick.y) > 0.2f)
                    _dropScroll = Mathf.Clamp(_dropScroll - _mapStick.y * 900f * dt, 0f, _dropMax);
                _mapStick = Vector2.zero;
            }
            // the stick pans: right on screen is east, whichever way the map is bearing
            if (_mapStick.sqrMagnitude > 0.02f)
            {
                Vector2 screen = new Vector2(_mapStick.x, -_mapStick.y) * 700f * dt;
                // On a turned map, screen axes are rotated a quarter turn into map axes, so the
                // stick still pans the way it points.
                Vector2 w = _mapTurned ? new Vector2(screen.y, -screen.x) : screen;
                _mapCenter += new Vector2(w.x / (baseR.width * _mapZoom), w.y / (baseR.height * _mapZoom));
            }
            _mapCenter = ClampMapCenter(_mapCenter);
        }

        private void SetMap(bool open)
        {
            // Repeated calls with the same state do nothing, so the freeze and input changes below
            // are not applied twice.
            if (open == _mapOpen) return;
            _mapOpen = open;
            MapShowing = open;
            if (open)
            {
                SwingMap.Ensure();
                // `open` runs before the first Update, and Update is what builds
                // the place list, so on a fresh game the map opened, said nothing,
                // and never got past there. A forced rebuild here makes the very
                // first press fill it, never mind how many presses lost the race.
                _placesAt = -10f;
                _placeSel = -1;
                _skyTried = false;
                // Each opening starts with the whole city in view, centred on it.
                _mapZoom = MapZoomMin;
                _mapCenter = ClampMapCenter(SwingMap.CityRect01.center);
            }
            MapTakesScreen(open);
            // Spider sense is held still for as long as the map is open.
            SwingSpiderSense.Frozen = open;
            if (!input) Resolve();
            if (input) input.SetSettingsOpen(_open || open || SwingPauseMenu.Up || SwingHomeScreen.Active);
            // shut from either panel: the shared menu flag must go back to closed
            if (!open && input && input.MenuOpen) input.SetMenuOpen(false);
        }

        private void MapInput()
        {
            // The lift comes before anything below reads where the pointer is, or
            // the rig owns the map for a frame after a control it does not have.
            float lift = MapScale;
            // Pointer space is the screen divided by the lift, matching the scaled layout.
            SwingPointer.Update(lift, Screen.width / lift, Screen.height / lift);
            Gamepad pad = Gamepad.current;
            Keyboard kb = Keyboard.current;
            bool up = (pad != null && pad.dpad.up.isPressed) || (kb != null && kb.upArrowKey.isPressed);
            bool down = (pad != null && pad.dpad.down.isPressed) || (kb != null && kb.downArrowKey.isPressed);
            bool go = (pad != null && pad.buttonWest.isPressed) || (kb != null && kb.enterKey.isPressed);
            bool clear = pad != null && pad.buttonNorth.isPressed;
            bool b = pad != null && pad.buttonEast.isPressed;
            if (up && !_prevMapUp) _mapNav = -1;
            if (down && !_prevMapDown) _mapNav = 1;
            if (go && !_prevMapX) _mapTravel = true;
            if (clear && !_prevMapY) _mapClear = true;
            // Edge-triggered like the rest, so a B held from the screen before does not shut the
            // map on arrival.
            if (b && !_prevMapB) SetMap(false);  // B closes only the map, never the app grid behind it
            _prevMapUp = up; _prevMapDown = down; _prevMapX = go; _prevMapY = clear; _prevMapB = b;

            // zoom: RT in, LT out; keys too, or it cannot be reached at all on a
            // pad-less keyboard
            float dir = pad != null ? pad.rightTrigger.ReadValue() - pad.leftTrigger.ReadValue() : 0f;
            if (kb != null)
            {
                if (kb.equalsKey.isPressed || kb.numpadPlusKey.isPressed) dir += 1f;
                if (kb.minusKey.isPressed || kb.numpadMinusKey.isPressed) dir -= 1f;
            }
            _mapTrig = dir;
            Vector2 rs = pad != null ? pad.rightStick.ReadValue() : Vector2.zero;
            // Below 0.18 the stick reads as zero, so drift does not pan the map or scroll the
            // dropdown.
            _mapStick = rs.magnitude > 0.18f ? rs : Vector2.zero;
            _prevMapRB = pad != null && pad.rightShoulder.isPressed;
            _prevMapT = kb != null && kb.tKey.isPressed;
            // Wheel delta builds up between steps. Each frame's share is clamped so one burst
            // cannot zoom across the whole range.
            _mapWheel += Mathf.Clamp(Input.mouseScrollDelta.y, -3f, 3f);
            if (Input.GetMouseButtonDown(1)) _mapClear = true; // right-click clears
        }
        private void BuildPlaces()
        {
            // What stands today but cannot be reached from this screen, kept so
            // that *every* stored run appears: a list of the ones currently
            // drawn is the gallery that keeps forgetting runs.
            void Missing(string group, string name, string why, Color tint)
            {
                // Missing places get no position, and carry only the reason they cannot be
                // reached.
                _places.Add(new Place { group = group, name = name, note = "", why = why,
                                        tint = tint, label = name.ToLowerInvariant() });
            }

            // The list is rebuilt from scratch, so places that are gone drop out.
            _places.Clear();
            // The home is a place only when the apartment has a spawn source.
            if (SwingApartment.SpawnSource != Vector3.zero) AddPlace("LOCATIONS", "HOME", "the apartment", SwingRoomStart.HomeWorld, true, CCyan, null);
            if (SwingGunRange.Built) AddPlace("LOCATIONS", "GUN RANGE", "range and shoot house", SwingGunRange.Door, true, CRange, null);
            if (SwingAlleyCourse.BlockBuilt) AddPlace("LOCATIONS", "THE ALLEY", "the free-run course", SwingAlleyCourse.MissionStart, true, CCourse, null);
            // Times Square is a real square on the overworld, not an exact spot.
            AddPlace("LOCATIONS", "TIMES SQUARE", "", new Vector3(0, 0, -950f) / U, false, CWaypoint, null);
            if (SwingBoats.MarinaAt(out Vector3 marinaAt)) AddPlace("LOCATIONS", "MARINA", "boats to take · the ripper", marinaAt, true, CMarina, null);
            if (SwingCarrier.At(out _, out Vector3 carrierAt)) AddPlace("LOCATIONS", "CARRIER", "USS Swing · F/A-18E and F-35C to fly", carrierAt, true, CCarrier, null);
            Color swingHue = SwingAbilityWheel.ColourOf("SWING");
            Vector3? tallest = null;
            // The space ship, 4,200 m up, once it has been found.
            if (SwingSpace.Active && SwingSpace.Discovered && !NoirMap) AddPlace("LOCATIONS", "SPACE SHIP", "4,200 m up · no gravity", SwingSpace.HangarDeck, true, new Color(0.55f, 0.82f, 1f), null);
            // The warehouse is a place, discovered or not.
            AddPlace("LOCATIONS", "WAREHOUSE", "armed men inside", SwingWarehouseDistrict.Location / U, false, CWarehouse, null);
            if (SwingRazor.StandBy(out Vector3 razorAt))
                AddPlace("LOCATIONS", "THE RAZOR", SwingRazor.AtHome ? "250 mph · in the warehouse, armed men round it" : "250 mph · where you left it",
                    razorAt, true, new Color(1f, 0.32f, 0.05f), null);
            if (SwingDam.Built) AddPlace("LOCATIONS", "THE DAM", "restricted · the bridge", SwingDam.BridgeCityEnd, true, CDam, null);
            // On foot
            string courseBest = Best("swing.course.bestTime.home", true);
            if (SwingAlleyCourse.BlockBuilt) AddPlace("ON FOOT", "FREE-RUN COURSE", courseBest, SwingAlleyCourse.MissionStart, true, CCourse, "free-run course");
            else Missing("ON FOOT", "FREE-RUN COURSE", "no course in this city", CCourse);
            var skyTint = new Color(1f, 0.55f, 0.15f);
            // In the story the skydive waits until stage 5.
            bool skyFree = !SwingSaveGame.InStory || PlayerPrefs.GetInt("swing.story.stage", 0) >= 5;
            if (!SwingSkyStop.Ready && skyFree && !_skyTried)
            {
                // The build is tried once per map opening, not on every rebuild, even when it
                // fails.
                _skyTried = true;   // one attempt each time the map opens
                SwingSkyStop.Build();
            }
            if (SwingSkyStop.Ready) AddPlace("ON FOOT", "SKYDIVE", "the tallest tower · land on the target", SwingSkyStop.Circle, true, skyTint, "skydive");
            else if (!skyFree) _places.Add(new Place { group = "ON FOOT", name = "SKYDIVE", note = "", later = true, tint = skyTint, label = "skydive" });
            else Missing("ON FOOT", "SKYDIVE", "no tower to jump from", skyTint);
            // Gunner
            if (SwingGunRange.Built)
            {
                AddPlace("GUNNER", "SHOOTING LESSON", Best("swing.range.lesson.bestScore", false), SwingGunRange.LessonRing, true, CRange, "shooting lesson");
                AddPlace("GUNNER", "SHOOT HOUSE", Best("swing.range.house.bestTime", true), SwingGunRange.HouseRing, true, CRange, "shoot house");
            }
            else
            {
                Missing("GUNNER", "SHOOTING LESSON", "no gun range in this city", CRange);
                Missing("GUNNER", "SHOOT HOUSE", "no gun range in this city", CRange);
            }
            if (SwingOverwatch.Nest.HasValue) AddPlace("GUNNER", "SNIPER LESSON", SwingOverwatch.BestText, SwingOverwatch.Nest.Value, true, CRange, "sniper lesson");
            else Missing("GUNNER", "SNIPER LESSON", "no roof for it in this city", CRange);
            if (SwingRooftopRun.Start0.HasValue) AddPlace("SWING", "ROOFTOP RUN", SwingRooftopRun.BestText, SwingRooftopRun.Start0.Value, true, swingHue, "rooftop run");
            else Missing("SWING", "ROOFTOP RUN", "not laid out in this city", swingHue);
            if (SwingWebRun.Start0.HasValue) AddPlace("SWING", "LINE RUN", SwingWebRun.BestText, SwingWebRun.Start0.Value, true, swingHue, "line run");
            else Missing("SWING", "LINE RUN", "not laid out in this city", swingHue);
            if (SwingSwingSchool.Start0.HasValue) AddPlace("SWING", "SWING SCHOOL", SwingSwingSchool.BestText, SwingSwingSchool.Start0.Value, true, swingHue, "swing school");
            else Missing("SWING", "SWING SCHOOL", "not laid out in this city", swingHue);
            // Every ring run on the gallery, none of them named by hand.
            foreach (var ring in SwingRingRun.All)
                if (ring.Start0.HasValue) AddPlace("SWING", ring.Title, ring.BestText, ring.Start0.Value, true, swingHue, ring.Title.ToLowerInvariant());
            if (SwingSpeedRun.Start0.HasValue) AddPlace("SPEED", "SPEED RUN", SwingSpeedRun.BestText, SwingSpeedRun.Start0.Value, true, SwingAbilityWheel.ColourOf("SPEED"), "speed run");
            else Missing("SPEED", "SPEED RUN", "not laid out in this city", SwingAbilityWheel.ColourOf("SPEED"));
            // The wheel's own slots, in its order -- so a trial added to the wheel
            // turns up here without anyone remembering to add it twice. NONE and
            // GUNNER have nothing to run.
            var wheel = SwingAbilityWheel.Instance;
            if (wheel != null && wheel.slots != null)
                // GUNNER's place above is the shooting lesson and the house that
                // exist here, which the wheel's one slot does not know.
                foreach (var slot in wheel.slots)
                    if (slot.ready && slot.name != "NONE" && slot.name != "GUNNER" && !(slot.name == "SWING" && tallest.HasValue))
                        _places.Add(new Place { group = slot.name, name = null, tint = slot.tint });
            // Subway
            // Where each line platform is, at ground level.
            var origins = SwingSubway.Origins;
            for (int i = 0; i < origins.Count; i++)
            {
                // A map position, not a way in.
                AddPlace("SUBWAY", "STATION " + (i + 1), "", new Vector3(origins[i].x, 0, origins[i].z) / U, false, CStation, null);
            }
        }

        private static Vector3? TallestRoof()
        {
            var all = SwingCityBoxes.Boxes;
            int best = -1;
            float bestTop = float.MinValue;
            for (int i = 0; i < all.Count; i++)
            {
                var box = all[i];
                // Floor-only boxes and footprints under 30 by 30 are skipped, so the result is a
                // roof you can stand on. On equal heights the first one found is kept.
                if (box.floorOnly || box.w < 30f || box.d < 30f || box.top <= bestTop) continue;
                bestTop = box.top;
                best = i;
            }
            if (best < 0) return null;
            var b = all[best];
            // The box top may overhang the mesh: a downward ray finds the real roof.
            Vector3 top = new Vector3(b.x, b.top, b.z) / U;
            // The ray starts 60 above the box top and reaches 20 below it. A hit is taken only
            // within 6 under the box top, so a ray that falls to a lower roof or the street keeps
            // the box top.
            if (Physics.Raycast(top + new Vector3(0f, 60f, 0f), Vector3.down, out var h, 80f, ~0, QueryTriggerInteraction.Ignore) && h.point.y > top.y - 6f) top = h.point;
            return top;
        }

        private static string Best(string key, bool clock)
        {
            float value = PlayerPrefs.GetFloat(key, 0f);
            // Zero is the stored default, so both a missing key and a non-positive value read as
            // never run.
            if (value <= 0f) return "not run yet";
            if (!clock) return "best " + value.ToString("0");
            int t = Mathf.FloorToInt(value * 10f);
            // Tenths of a second, floored, then split into minutes, seconds and tenths. For
            // example, 83.47 s gives t = 834, which prints as "best 1:23.4". A value of 59.99
            // prints as "best 0:59.9" and never rounds up to a minute.
            return "best " + (t / 600) + ":" + (t % 600 / 10).ToString("00") + "." + (t % 10);
        }

        private void Pin(int index)
        {
            var p = _places[index];
            SwingWaypoint.Set(p.at.x * U, p.at.z * U, p.label);
            // The index points into `_places`, which each rebuild clears. TravelToPin checks its
            // range before use.
            _placePinned = index;
        }

        private void TravelToPin()
        {
            if (!SwingWaypoint.Active) return;
            if (!motor) motor = Object.FindAnyObjectByType<SwingPlayerMotor>();
            // An exact place travels to its stored spot. Anything else, including a stale or
            // out-of-range pin index, falls back to the waypoint's x and z.
            bool ok = _placePinned >= 0 && _placePinned < _places.Count && _places[_placePinned].exact
                ? SwingFastTravel.ToSpot(motor, _places[_placePinned].at, out string reason)
                : SwingFastTravel.To(motor, SwingWaypoint.Target.x, SwingWaypoint.Target.y, out reason);
            if (ok)
            {
                // The waypoint and pin are cleared only on success. On failure they are kept and
                // the reason is shown.
                SwingWaypoint.Clear();
                _placePinned = -1;
                SetMap(false);
                _closeRequested = true;
            }
            else { _travelNote = "cannot fast travel: " + reason; _travelNoteAt = Time.unscaledTime; }
        }

        // A chapter asked for twice within three seconds is read as "play from
        // here" the second time.
        private bool PlayArmed(int chapter)
        {
            // Asking for a different chapter, or waiting longer than 3 s, re-arms and returns
            // false.
            if (_playArmed == chapter && Time.unscaledTime - _playArmedAt <= 3f)
            {
                // The arm is used up, so a third press starts over.
                _playArmed = -1;
                return true;
            }
            _playArmed = chapter;
            _playArmedAt = Time.unscaledTime;
            _travelNote = "press again to play from " + SwingStoryGuide.ChapterName(chapter).ToLowerInvariant();
            _travelNoteAt = Time.unscaledTime;
            return false;
        }

        // The map is laid out in panel pixels and sized by the Screen; on a
        // fullscreen 4K display every number in it comes out at half its
        // size. Lift the UI onto the screen, the same way the HUD is lifted.
        private static float MapScale => Mathf.Max(1f, Screen.height / 1080f);
    }
}
