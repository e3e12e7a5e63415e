using UnityEngine;

namespace Swing.UnityPort
{
    public sealed partial class SwingSettingsMenu : MonoBehaviour
    {
        // Draws the map surface into `fit` (aspect preserved, re-centred there). Returns the
        // index of the marker under the pointer, or -1.
        int DrawMapLayer(Rect screen, Rect fit, Vector2 ptr, bool act, float U2, out Rect baseR, out Rect img)
        {
            var tex = SwingMap.Texture;
            // A tall map in a landscape window is drawn turned 90° unless north-up is locked:
            // view space is rotated into screen space. ToMap/ToScreen map between the two;
            // everything inside this method is view space.
            _mapTurned = fit.width > fit.height && tex.height > tex.width && !_mapNorthUp;
            // ToMap and ToScreen read _mapTurned and _mapPivot, so both must be set before any
            // conversion below, the pointer's included.
            _mapPivot = fit.center;
            // When turned, the view rect takes fit's height as its width and vice versa, so after
            // the 90° turn about the centre it covers fit exactly.
            var art = _mapTurned ? new Rect(_mapPivot.x - fit.height * 0.5f, _mapPivot.y - fit.width * 0.5f, fit.height, fit.width) : fit;
            // Hit tests against art and the image happen in view space, so the pointer is
            // converted once here.
            var ptrM = ToMap(ptr);
            // Uniform fit scale keeps the aspect ratio. Example: a 1000x2000 texture in a 600x800
            // rect gives s = min(0.6, 0.4) = 0.4, a 400x800 image with 100 px of margin on each
            // side.
            float s = Mathf.Min(art.width / tex.width, art.height / tex.height);
            baseR = new Rect(art.x + (art.width - tex.width * s) * 0.5f,
                                  art.y + (art.height - tex.height * s) * 0.5f, tex.width * s, tex.height * s);
            // Pan and zoom are stepped before img is built, so this frame draws with the updated
            // _mapCenter and _mapZoom.
            if (act)
                StepMapView(baseR, ptrM, art.Contains(ptrM));

            // _mapCenter is a 0..1 point of the base image that is kept at baseR's centre.
            // Example: base 400 wide, centred at x 300, centre 0.5, zoom 2 gives img.x = 300 -
            // 0.5*400*2 = -100 and width 800, so the 0.5 point lands at 300.
            img = new Rect(baseR.center.x - _mapCenter.x * baseR.width * _mapZoom,
                                baseR.center.y - _mapCenter.y * baseR.height * _mapZoom,
                                baseR.width * _mapZoom, baseR.height * _mapZoom);

            bool dark = _mapSat && !_noirPass;
            if (_noirPass)
                NFill(screen, NWater);
            else
                Fill(screen, dark ? new Color(0.02f, 0.07f, 0.13f) : new Color(0.65f, 0.81f, 0.93f)); // water beyond the art

            // Only the visible section of the image is drawn (uv.y inverted: texture rows start
            // at the bottom). Noir street art in noir, satellite when dark, else street art.
            var apertureM = UnityEngine.Rect.MinMaxRect(Mathf.Min(ToMap(new Vector2(screen.x, screen.y)).x, ToMap(new Vector2(screen.xMax, screen.yMax)).x), Mathf.Min(ToMap(new Vector2(screen.x, screen.y)).y, ToMap(new Vector2(screen.xMax, screen.yMax)).y), Mathf.Max(ToMap(new Vector2(screen.x, screen.y)).x, ToMap(new Vector2(screen.xMax, screen.yMax)).x), Mathf.Max(ToMap(new Vector2(screen.x, screen.y)).y, ToMap(new Vector2(screen.xMax, screen.yMax)).y));
            // Drawing is clipped to the part of the image that is both zoomed in and on screen. A
            // large zoom would otherwise submit a huge mostly off-screen quad.
            var sectionM = UnityEngine.Rect.MinMaxRect(Mathf.Max(img.x, apertureM.x), Mathf.Max(img.y, apertureM.y),
                                Mathf.Min(img.xMax, apertureM.xMax), Mathf.Min(img.yMax, apertureM.yMax));
            // Slivers under 1 px are skipped; an empty overlap would give a zero or negative UV
            // span.
            if (sectionM.width > 1f && sectionM.height > 1f)
            {
                // Fallback chain is noir art, then satellite photo when dark, then street art,
                // then the base texture. A missing texture drops to the next one.
                Texture overlay = _noirPass && SwingMap.StreetNoir != null
                    ? SwingMap.StreetNoir
                    : (dark && SwingMap.Photo != null)
                        ? SwingMap.Photo
                        : (SwingMap.Street != null ? SwingMap.Street : tex);
                float u0 = (sectionM.x - img.x) / img.width, u1 = (sectionM.xMax - img.x) / img.width;
                var oldMatrix = GUI.matrix;
                // The section rect is in view space, so the GUI matrix is turned to put it on
                // screen. Points drawn later are turned by W2S instead.
                if (_mapTurned)
                    GUIUtility.RotateAroundPivot(90f, _mapPivot);
                // Example: a section starting at the image top has v0 = 1, the top row of the
                // texture.
                float v0 = 1f - (sectionM.y - img.y) / img.height, v1 = 1f - (sectionM.yMax - img.y) / img.height;
                GUI.DrawTextureWithTexCoords(sectionM, overlay, new Rect(u0, v1, u1 - u0, v0 - v1), false);
                // Restored immediately, or every later marker would be rotated twice.
                GUI.matrix = oldMatrix;
            }

            var ink = dark ? new Color(1f, 1f, 1f) : new Color(0.13f, 0.13f, 0.14f);
            var halo = dark ? new Color(0f, 0f, 0f, 0.85f) : new Color(1f, 1f, 1f, 0.95f);

            // Transit layer: the subway line and its stations, beneath labels and icons.
            if (_layTransit && _noirPass) NoirTransit(img, screen);
            else if (_layTransit)
            {
                var ptsM = SwingSubway.Origins;
                // k + 1 < Count draws nothing for an empty or single-point list.
                for (int k = 0; k + 1 < ptsM.Count; k++)
                    MapLine(W2S(img, ptsM[k].x, ptsM[k].z), W2S(img, ptsM[k + 1].x, ptsM[k + 1].z), 5f, new Color(0.93f, 0.45f, 0.13f, 0.95f));
                for (int k = 0; k < ptsM.Count; k++)
                {
                    Vector2 sp = W2S(img, ptsM[k].x, ptsM[k].z);
                    if (screen.Contains(sp))
                    {
                        Fill(new Rect(sp.x - 6, sp.y - 6, 12, 12), new Color(0.2f, 0.2f, 0.22f));
                        Fill(new Rect(sp.x - 4, sp.y - 4, 8, 8), Color.white);
                    }
                }
            }
            if (_layTraffic && SwingTraffic.Instance != null)
            {
                var carsM = SwingTraffic.Instance.Cars;
                for (int k = 0; k < carsM.Count; k++)
                {
                    var cm = carsM[k];
                    // Destroyed, rootless or inactive cars are left out.
                    if (cm == null || cm.root == null || !cm.root.gameObject.activeInHierarchy) continue;
                    Vector3 wp = cm.root.position * U2;
                    Vector2 sp = W2S(img, wp.x, wp.z);
                    if (!screen.Contains(sp)) continue;
                    // Loose cars count as speed 0 and show red. Dividing by U2 turns the stored
                    // speed back into m/s.
                    float spd = cm.loose ? 0f : Mathf.Abs(cm.speed) / U2; // m/s
                    Color c = spd > 7f ? new Color(0.2f, 0.72f, 0.33f)     // ≳ 25 km/h
                            : spd > 2.5f ? new Color(1f, 0.6f, 0.1f)
                            : new Color(0.9f, 0.2f, 0.2f);                // near stopped
                    Fill(new Rect(sp.x - 3.5f, sp.y - 3.5f, 7f, 7f), new Color(0f, 0f, 0f, 0.55f));
                    Fill(new Rect(sp.x - 2.5f, sp.y - 2.5f, 5f, 5f), c);
                }
            }
            // Crime layer: two-tone opponent markers, only for opponents the director shows.
            if (_layCrime)
            {
                // The director is looked up on every draw. If none exists, or it shows nothing,
                // the crime layer stays empty.
                var oppDir = Object.FindAnyObjectByType<SwingOpponentDirector>();
                var opps = oppDir != null && oppDir.AnyShown ? oppDir.Opponents : null;
                for (int k = 0; opps != null && k < opps.Count; k++)
                {
                    var o = opps[k];
                    if (o == null || o.populationDisabled || o.vanPassenger || o.state == "dead") continue;
                    if (!oppDir.Shows(o)) continue;
                    Vector2 sp = W2S(img, o.anchor.x, o.anchor.z);
                    if (!screen.Contains(sp)) continue;
                    var c = o.faction == "cop" ? new Color(0.25f, 0.55f, 1f) : new Color(1f, 0.25f, 0.35f);
                    Fill(new Rect(sp.x - 4.5f, sp.y - 4.5f, 9f, 9f), new Color(0f, 0f, 0f, 0.6f));
                    Fill(new Rect(sp.x - 3.5f, sp.y - 3.5f, 7f, 7f), c);
                }
            }
            if (_layBoats)
                DrawMapBoats(img, screen, U2, ink, halo);

            // The route to the destination.
            SwingRoute.Tick(motor, true);
            if (SwingRoute.Showing && _noirPass) NoirRoute(img);
            else if (SwingRoute.Showing)
            {
                // Thin dark casing, route tint centreline on top.
                var routeInk = SwingRoute.Tint;
                var casing = new Color(0.04f, 0.05f, 0.09f, 0.92f);
                // Example: zoom 1 gives 5.2 px. The clamp holds the line between 5 and 9 px at any
                // zoom.
                float w = Mathf.Clamp(4f + _mapZoom * 1.2f, 5f, 9f);   // screen px, grows with zoom
                // The casing pass runs first and is 3 px wider, so the tinted line drawn second
                // leaves a 1.5 px dark edge on each side.
                for (int pass = 0; pass < 2; pass++)
                {
                    float pw = pass == 0 ? w + 3f : w;           // pass 0 casing, pass 1 ink on top
                    Color pc = pass == 0 ? casing : routeInk;
                    Vector2 prev = default;
                    for (int i = 0; i < SwingRoute.Count; i++)
                    {
                        Vector2 off = SwingRoute.At(i);
                        Vector2 sp = W2S(img, off.x, off.y);
                        if (i > 0) MapLine(prev, sp, pw, pc);
                        // A square at every vertex fills the gaps where two rotated segments meet
                        // at an angle.
                        Fill(new Rect(sp.x - pw * 0.5f, sp.y - pw * 0.5f, pw, pw), pc);
                        prev = sp;
                    }
                }
            }

            // -1 means nothing is under the pointer. The caller treats any value of 0 or more as a
            // marker index.
            int hot = -1;
            // Noir: the noir markers stand in for the pins.
            if (_noirPass) hot = NoirMarkers(img, screen, fit, ptr);
            // Destinations: locations (big pins) and subway entrances (small pins; cell size
            // 22 vs 28). The pin's foot sits on the feature, its head is the hover target.
            for (int i = 0; i < _places.Count && !_noirPass; i++)
            {
                var p = _places[i];
                // Only entries with a name in the LOCATIONS or SUBWAY groups become pins.
                if (p.name == null || !(p.group == "LOCATIONS" || p.group == "SUBWAY")) continue;
                Vector2 foot = W2S(img, p.at.x * U2, p.at.z * U2);
                if (!screen.Contains(foot)) continue;
                var headC = foot - new Vector2(0f, 16f);
                // The hover target is a 14 px radius around the pin head, 16 px above the foot.
                // The pointer must also be inside fit, so it can't pick through the controls.
                bool inside = Vector2.Distance(ptr, headC) < 14f && fit.Contains(ptr);
                bool big = p.group != "SUBWAY";
                bool hi = inside || i == _mapHover;
                // When pins overlap, the first in list order wins.
                if (inside && hot < 0) hot = i;
                // Hover scales the pin by 20%. Example: 28 becomes 33.6.
                float cell = (big ? 28f : 22f) * (hi ? 1.2f : 1f);
                MapPin(foot, cell, p.tint);
                // Labels under subway pins only while zoomed in, or for the one under the cursor.
                if (_layLabels && (big || hi || _mapZoom > 2.2f))
                    Haloed(new Rect(foot.x + cell * 0.34f, foot.y - cell * 0.8f, 200f, 18f), p.name, 12, ink, halo);
            }

            // His parked truck, unless it's being driven.
            var hisVan = SwingDepot.HisTruck;
            // Skipped while driven, because the player arrow already marks the truck.
            if (hisVan != null && hisVan.root != null && !hisVan.driven)
            {
                Vector3 wp = hisVan.root.position * U2;
                Vector2 sp = W2S(img, wp.x, wp.z);
                if (screen.Contains(sp))
                {
                    // The 36x27 icon is centred on the truck.
                    GUI.DrawTexture(new Rect(sp.x - 18, sp.y - 13.5f, 36, 27), SwingMap.Truck, ScaleMode.StretchToFill, true);
                    if (_noirPass) NoirPlate(new Vector2(sp.x + 18f + 4f, sp.y), "YOUR TRUCK", false);
                    else Haloed(new Rect(sp.x + 18f + 4f, sp.y - 9f, 200f, 18f), "YOUR TRUCK", 12, ink, halo);
                }
            }
            // Pinned location.
            if (SwingWaypoint.Active)
            {
                Vector2 foot = W2S(img, SwingWaypoint.Target.x, SwingWaypoint.Target.y);
                if (screen.Contains(foot))
                {
                    if (_noirPass) NoirMark(foot, true, NBlue, 15f);
                    else MapPin(foot, 40f * 0.85f, new Color(0.92f, 0.26f, 0.21f));
                }
            }

            // Online players — small dots.
            var net = SwingNet.Instance;
            if (net != null && SwingNet.On)
                foreach (var pz in net.Peers)
                {
                    Vector3 wp = pz.Value.cur * U2;
                    Vector2 sp = W2S(img, wp.x, wp.z);
                    if (screen.Contains(sp))
                        Fill(new Rect(sp.x - 3f, sp.y - 3f, 6f, 6f), CPeer);
                }

            // Player's own position: the arrow icon, rotated to heading, kept inside the frame.
            if (motor)
            {
                Vector3 wp = motor.transform.position * U2;
                Vector2 sp = W2S(img, wp.x, wp.z);
                // Clamping keeps the arrow visible at the frame edge when the player is outside
                // the view.
                sp = new Vector2(Mathf.Clamp(sp.x, fit.x + 10f, fit.xMax - 10f), Mathf.Clamp(sp.y, fit.y + 10f, fit.yMax - 10f));
                if (_noirPass) NoirYouDisc(sp);
                var matrix = GUI.matrix;
                // Heading is in screen terms, so the 90° card turn is added when the map is
                // turned.
                GUIUtility.RotateAroundPivot(motor.FacingYaw + (_mapTurned ? 90f : 0f), sp);
                GUI.DrawTexture(new Rect(sp.x - 17f, sp.y - 17f, 34f, 34f), SwingMap.Arrow, ScaleMode.StretchToFill, true);
                GUI.matrix = matrix;
            }
            return hot;
        }


        // Map-view coordinates of a screen point (pinch-zoom and control rects live in screen
        // space; the image, pins and route live in view space).
        Vector2 ToScreen(Vector2 m) { return _mapTurned ? new Vector2(_mapPivot.x - (m.y - _mapPivot.y), _mapPivot.y + (m.x - _mapPivot.x)) : m; }
        Vector2 ToMap(Vector2 s) { return _mapTurned ? new Vector2(_mapPivot.x + (s.y - _mapPivot.y), _mapPivot.y - (s.x - _mapPivot.x)) : s; }

        // World point → map-image point (drawn in the map's own, possibly turned, space).
        static Vector2 MapToImg(Rect img, float xs, float zs)
        {
            // Max(0.001) keeps a zero-width bounds from dividing by zero.
            float u = (xs - SwingMap.MinX) / Mathf.Max(0.001f, SwingMap.MaxX - SwingMap.MinX);
            // v is inverted so MaxZ, north, is at the top of the image.
            float v = 1f - (zs - SwingMap.MinZ) / Mathf.Max(0.001f, SwingMap.MaxZ - SwingMap.MinZ);
            return new Vector2(img.x + u * img.width, img.y + v * img.height);
        }

        Vector2 W2S(Rect img, float xs, float zs) { return ToScreen(MapToImg(img, xs, zs)); }

        // A thick line segment.
        void MapLine(Vector2 a, Vector2 b, float w, Color c)
        {
            var d = b - a;
            float len = d.magnitude;
            // Segments under half a pixel are dropped; their angle is unstable.
            if (len < 0.5f) return;
            var matrix = GUI.matrix;
            // Atan2 gives radians; 57.29578 converts to degrees for RotateAroundPivot.
            GUIUtility.RotateAroundPivot(Mathf.Atan2(d.y, d.x) * 57.29578f, a);
            Fill(new Rect(a.x, a.y - w * 0.5f, len, w), c);
            GUI.matrix = matrix;
        }


        // Map UI: layers, zoom in/out, recentre on the player, scale bar, compass, pan and tap.
        void MapControls(Rect screen, Rect baseR, Rect img, Vector2 ptr, bool act, ref bool pressed, Rect list, Rect goR, Rect topBar, int hotMarker)
        {
            float btnY = screen.yMax - 76f;
            // Bottom-left anchor for the layers button.
            Rect mini = new Rect(list.xMax - 68f, btnY - 74f, 74f, 74f);

            // LAYERS: opens a row of toggle buttons beside it.
            var layersBtn = new Rect(mini.xMax + 10f, mini.yMax - 30f, 86f, 30f);
            Fill(layersBtn, _layersOpen || layersBtn.Contains(ptr) ? new Color(0.93f, 0.95f, 1f) : Color.white);
            GUI.Label(layersBtn, _layersOpen ? "LAYERS  <" : "LAYERS  >",
                Mono(11, new Color(0.2f, 0.2f, 0.22f), FontStyle.Bold, TextAnchor.MiddleCenter));
            // Clearing pressed consumes the tap, so one press triggers at most one control. The
            // map pan check below only sees presses no button took.
            if (pressed && layersBtn.Contains(ptr)) { _layersOpen = !_layersOpen; pressed = false; }
            if (_layersOpen)
            {
                string[] toggles = { "TRAFFIC", "TRANSIT", "BOATS", "CRIME", "LABELS" };
                for (int i = 0; i < toggles.Length; i++)
                {
                    var r = new Rect(layersBtn.xMax + 8f + i * 92f, layersBtn.y, 86f, 30f);
                    bool on = i == 0 ? _layTraffic : i == 1 ? _layTransit : i == 2 ? _layBoats : i == 3 ? _layCrime : _layLabels;
                    Fill(r, on ? new Color(0.1f, 0.45f, 0.95f) : r.Contains(ptr) ? new Color(0.93f, 0.95f, 1f) : Color.white);
                    GUI.Label(r, toggles[i], Mono(11, on ? Color.white : new Color(0.25f, 0.25f, 0.28f), FontStyle.Bold, TextAnchor.MiddleCenter));
                    if (pressed && r.Contains(ptr)) { pressed = false;
                        if (i == 0) _layTraffic = !_layTraffic;
                        else if (i == 1) _layTransit = !_layTransit;
                        else if (i == 2) _layBoats = !_layBoats;
                        else if (i == 3) _layCrime = !_layCrime;
                        else _layLabels = !_layLabels;
                    }
                }
            }

            // Locate, zoom in and zoom out: white buttons floating over the map (right side).
            var btnR = new Rect(screen.xMax - 56f, btnY - 118f, 36f, 36f);
            var meR = new Rect(screen.xMax - 56f, btnY - 74f, 36f, 36f);
            var backR = new Rect(screen.xMax - 56f, btnY - 36f, 36f, 36f);
            foreach (var b in new[] { btnR, meR, backR })
            {
                Fill(new Rect(b.x - 1, b.y - 1, b.width + 2, b.height + 2), new Color(0f, 0f, 0f, 0.35f));
                Fill(b, b.Contains(ptr) ? new Color(0.93f, 0.95f, 1f) : Color.white);
            }
            GUI.Label(meR, "+", Mono(20, new Color(0.25f, 0.25f, 0.28f), FontStyle.Bold, TextAnchor.MiddleCenter));
            GUI.Label(backR, "-", Mono(20, new Color(0.25f, 0.25f, 0.28f), FontStyle.Bold, TextAnchor.MiddleCenter));
            Fill(new Rect(btnR.center.x - 7, btnR.center.y - 7, 14, 14), new Color(0.1f, 0.45f, 0.95f));
            Fill(new Rect(btnR.center.x - 4, btnR.center.y - 4, 8, 8), Color.white);
            Fill(new Rect(btnR.center.x - 2.5f, btnR.center.y - 2.5f, 5f, 5f), new Color(0.1f, 0.45f, 0.95f));
            // Button zoom pivots on the base centre. Two presses in opposite directions cancel,
            // since 1.6 * (1/1.6) = 1.
            if (pressed && meR.Contains(ptr)) { ZoomMap(baseR, baseR.center, 1.6f); pressed = false; }
            if (pressed && backR.Contains(ptr)) { ZoomMap(baseR, baseR.center, 1f / 1.6f); pressed = false; }
            if (pressed && btnR.Contains(ptr) && motor)
            {
                pressed = false;
                Vector3 wm = motor.transform.position * U;
                // Recentring zooms to at least 3 and never zooms out.
                _mapZoom = Mathf.Max(_mapZoom, 3f);
                _mapCenter = ClampMapCenter(SwingMap.WorldToMap01(wm.x, wm.z));
            }

            // True-to-ground ruler (meters or kilometers).
            float screenPerWorld = (SwingMap.MaxX - SwingMap.MinX) / U / Mathf.Max(1f, img.width);
            float[] candidates = { 10f, 20f, 50, 100, 200, 500, 1000, 2000 };
            float target = candidates[candidates.Length - 1];
            // The first candidate at least 60 px long is picked. If none reaches 60 px, the
            // largest is used.
            for (int c = 0; c < candidates.Length; c++) { if (candidates[c] / screenPerWorld >= 60f) { target = candidates[c]; break; } }
            float barPx = target / screenPerWorld;
            var bar = new Rect(screen.xMax - 76f - barPx, btnY + 12f, barPx, 4);
            Fill(new Rect(bar.x - 1, bar.y - 1, bar.width + 2, bar.height + 2), new Color(0f, 0f, 0f, 0.5f));
            Fill(bar, Color.white);
            // 1000 and above are shown in km, for example 2000 as "2 km".
            GUI.Label(new Rect(bar.x, bar.y - 18f, Mathf.Max(80f, bar.width), 16), target >= 1000 ? (target / 1000f) + " km" : (int)target + " m",
                Mono(11, Color.white, FontStyle.Bold, TextAnchor.MiddleLeft));

            // Compass: red north arrow; tap to lock north up.
            var compass = new Rect(screen.xMax - 60f, topBar.yMax + 12f, 44f, 44f);
            Fill(new Rect(compass.x - 1, compass.y - 1, compass.width + 2, compass.height + 2), new Color(0f, 0f, 0f, 0.35f));
            Fill(compass, compass.Contains(ptr) ? new Color(0.93f, 0.95f, 1f) : Color.white);
            // On the map the arrow turns so it stays pointing at true north (which is also
            // how you tell which way the card is turned); locking north up is a tap.
            var cm = GUI.matrix;
            GUIUtility.RotateAroundPivot(_mapTurned ? 90f : 0f, compass.center);
            GUI.color = new Color(0.9f, 0.2f, 0.2f);
            GUI.DrawTexture(new Rect(compass.center.x - 11f, compass.center.y - 15f, 22f, 22f), SwingMap.Arrow, ScaleMode.StretchToFill, true);
            GUI.color = Color.white;
            GUI.matrix = cm;
            // The "N" moves with the turned arrow so it stays by the arrow's tip.
            Vector2 nPos = compass.center + (_mapTurned ? new Vector2(12f, 8f) : new Vector2(-4f, 6f));
            GUI.Label(new Rect(nPos.x - 6, nPos.y, 14, 14), "N", Mono(10, new Color(0.2f, 0.2f, 0.22f), FontStyle.Bold, TextAnchor.MiddleCenter));
            if (pressed && compass.Contains(ptr)) { _mapNorthUp = !_mapNorthUp; pressed = false; }
            _mapToggle = false;

            // Drag the map to pan; a quick tap on the artwork still spawns the pin.
            bool startable = list.Contains(ptr) || goR.Contains(ptr) || topBar.Contains(ptr)
                || (_drop != Drop.None && _dropPanel.Contains(ptr));
            bool clicked = false;
            if (act)
            {
                // Presses on the list, go button, top bar or an open drop panel never start a pan.
                if (pressed && !startable && screen.Contains(ptr))
                { _mapPressing = true; _mapDragging = false; _mapDownAt = ptr; _mapDownCenter = _mapCenter; pressed = false; }
                if (_mapPressing)
                {
                    if (SwingPointer.Down)
                    {
                        // The drag delta is taken in view space so content follows the finger on a
                        // turned card. It is divided by the image size to get 0..1 centre units.
                        var q = ToMap(ptr) - ToMap(_mapDownAt);        // drag is content motion: in view space,
                        // The 36 is a squared 6 px threshold; smaller motion still counts as a
                        // tap.
                        if (!_mapDragging && (ptr - _mapDownAt).sqrMagnitude > 36f) _mapDragging = true;  // and it survives rotating the card
                        if (_mapDragging)
                            _mapCenter = ClampMapCenter(_mapDownCenter - new Vector2(q.x / img.width, q.y / img.height));
                    }
                    else { clicked = !_mapDragging; _mapPressing = false; _mapDragging = false; }
                }
            }
            var imgP = ToMap(ptr);
            // A tap only acts when it lands on the image, not on the water around it.
            if (clicked && img.Contains(imgP))
            {
                // Double-tap travels to the placed pin; a pin under the tap becomes the
                // destination; anywhere else places a new one.
                bool dbl = Time.unscaledTime - _lastClickAt < 0.4f && (ptr - _lastClickPos).sqrMagnitude < 144f;
                _lastClickAt = Time.unscaledTime; _lastClickPos = ptr;
                if (dbl && SwingWaypoint.Active) { TravelToPin(); }
                else if (hotMarker >= 0) { _placeSel = hotMarker; Pin(hotMarker); }
                else
                {
                    float u = (imgP.x - img.x) / img.width, vv = (imgP.y - img.y) / img.height;
                    // z runs from MaxZ to MinZ, matching the flipped v in MapToImg, so the pin
                    // lands where it was tapped.
                    SwingWaypoint.Set(Mathf.Lerp(SwingMap.MinX, SwingMap.MaxX, u), Mathf.Lerp(SwingMap.MaxZ, SwingMap.MinZ, vv), "pin");
                    _placePinned = -1;
                }
            }

            // Trash button requested removal (also from the destinations list).
            if (act && _mapClear) { SwingWaypoint.Clear(); _placePinned = -1; }
            // The clear request lasts one active frame, whether or not it fired.
            if (act) _mapClear = false;
        }


        // While the map is open a solid backdrop covers the whole screen; cull the main camera
        // so the world stops rendering under it. Undone on close.
        void MapTakesScreen(bool open)
        {
            var main = Camera.main;
            // int.MinValue marks "no mask saved". Only the first open saves the mask, so repeated
            // calls while open never store the zeroed mask.
            if (open && main != null && _mapMainMask == int.MinValue)
            {
                _mapMainMask = main.cullingMask;
                SwingMap.SceneMask = _mapMainMask;     // remembered for the off-screen publish pass
                SwingMap.HasSceneMask = true;
                main.cullingMask = 0;
            }
            else if (!open)
            {
                // Restoring only when a mask was saved leaves the camera alone if the map closes
                // without ever having taken the screen.
                if (main != null && _mapMainMask != int.MinValue) main.cullingMask = _mapMainMask;
                _mapMainMask = int.MinValue;
                SwingMap.HasSceneMask = false;
            }
        }
    }
}
