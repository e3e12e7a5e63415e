/*
 * Draws the full-screen city map menu on a scaled GUI canvas and acts on its input in the same
 * pass. The screen is split into a header with three tabs and ESC, the map layer, a side panel for
 * the shown place, and a footer of control hints. An open tab's menu is laid out and hit-tested
 * first, then drawn last over everything. Input is handled only on the Repaint event, and a click
 * cleared by one control is not seen by the controls after it. Selection, pin, scroll, pan and
 * note state live in the class's fields and carry over between frames. Every exit puts GUI.matrix
 * back as it was found.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Swing.UnityPort
{
    public sealed partial class SwingSettingsMenu : MonoBehaviour
    {
        /// <summary>
        /// Called once per GUI event; every return path first restores GUI.matrix, so a new exit
        /// needs the same step.
        /// </summary>
        void DrawMapNoir()
        {
            // Without a generated map with its street layer, only a notice and an ESC button are
            // drawn.
            bool ready = SwingMap.Ensure() && SwingMap.StreetNoirReady();

            // The map is drawn on a scaled canvas, so every size below is in canvas units.
            float s = MapScale;
            // Saved so it can be restored on each exit; the scale below would otherwise leak into
            // later GUI drawing.
            Matrix4x4 restore = GUI.matrix;
            GUI.matrix = Matrix4x4.Scale(new Vector3(s, s, 1));
            // Canvas size in scaled units. For example, a 1920 by 1080 screen at scale 1.5 gives a
            // 1280 by 720 canvas.
            float W = Screen.width / s, H = Screen.height / s;
            // Input is acted on only during Repaint, so a click is handled once per frame and not
            // again on Layout or other events.
            bool press = Event.current.type == EventType.Repaint;
            Vector2 m = SwingPointer.Position;
            // click is passed by reference into NButton and NTool, and is cleared once something
            // claims it.
            bool click = press && SwingPointer.Pressed;

            // The side panel is NPanelW wide, but never more than 34% of the canvas width.
            float ph = Mathf.Min(NPanelW, W * .34f);
            Rect head = new Rect(0, 0, W, NHeadH);
            Rect foot = new Rect(0, H - NFootH, W, NFootH);
            Rect map = new Rect(0, NHeadH, W - ph, H - NHeadH - NFootH);
            Rect panel = new Rect(map.xMax, NHeadH, ph, map.height);
            // ESC sits 24 units in from the right edge; the tabs are laid out leftward from it.
            Rect x = new Rect(W - 24 - 70, 19, 70, 44);

            if (!ready)
            {
                NFill(new Rect(0, 0, W, H), NInk);
                NText(new Rect(0, H * .5f - 20, W, 40),
                    "NO CITY GENERATED YET", 28, NDim, TextAnchor.MiddleCenter);
                // On the notice screen, ESC is the only control.
                if (NButton(x, "ESC", false, m, ref click, 22, true)) SetMap(false);
                SwingPointer.Draw(Color.white);
                GUI.matrix = restore;
                return;
            }

            // The place list is rebuilt at most once per second of unscaled time, so it keeps
            // working while the game is paused.
            if (Time.unscaledTime - _placesAt > 1f) { _placesAt = Time.unscaledTime; BuildPlaces(); }
            if (!motor) motor = FindAnyObjectByType<SwingPlayerMotor>();

            // _noirPass is raised only for the DrawMapLayer call. mp is the index of the marker
            // under the pointer, or negative; r and camR are the rects used below for zooming, the
            // scale bar, panning and taps.
            _noirPass = true;
            int mp;
            Rect r, camR;
            // The map layer is inset 12 units from each side of the map area.
            mp = DrawMapLayer(map, new Rect(map.x + 12, map.y + 12,
                map.width - 24, map.height - 24), m, press, U, out r, out camR);
            _noirPass = false;

            // The header bar.
            NFill(head, NInk);
            NFill(new Rect(0, head.yMax - 1, W, 1), NRule);
            NText(new Rect(24, 0, 260, NHeadH), "CITY MAP", 42, Color.white, TextAnchor.MiddleLeft);
            // The TIME STOPPED pill starts 18 units after the measured width of the title.
            float hx = 24 + NWidth("CITY MAP", 42) + 18;
            float hw = NWidth("TIME STOPPED", 17) + 18;
            NFill(new Rect(hx, 28, hw, 26), NPaper);
            NText(new Rect(hx, 28, hw, 26), "TIME STOPPED", 17, NInk, TextAnchor.MiddleCenter);

            // Three tabs left of ESC: locations, missions and cutscenes.
            Rect cutsR = new Rect(x.x - 18 - 160,    19, 160, 44);
            // Tabs are 160 wide with 8-unit gaps. On a 1920-wide canvas, ESC is at x 1826,
            // CUTSCENES at 1648, MISSIONS at 1480 and LOCATIONS at 1312.
            Rect missR = new Rect(cutsR.x - 8 - 160, 19, 160, 44);
            Rect locR  = new Rect(missR.x - 8 - 160, 19, 160, 44);

            // Rows are rebuilt before layout so that the height, hit test and keyboard walk below
            // all use the same list.
            BuildDropRows();
            // The open menu hangs under its tab and pages when it is longer than the room
            // down to the controls strip.
            Rect panA = _drop == Drop.Places   ? locR
                      : _drop == Drop.Missions ? missR
                      : _drop == Drop.Cuts     ? cutsR : default;
            Rect panOpen = default;
            if (_drop != Drop.None)
            {
                // The full menu height is 12 units of padding plus 1.25 times each row's h.
                float rows = 12;
                foreach (DropRow r2 in _dropRows) rows += r2.h * 1.25f;
                // The menu is 420 wide and lines up with its tab's left edge, but shifts left to
                // stay 12 units inside the canvas.
                float dw = 420, dx = Mathf.Min(panA.x, W - dw - 12);
                panOpen = new Rect(dx, panA.yMax + 8,
                    dw, Mathf.Min(rows, H - panA.yMax - NFootH - 24));
                // _dropMax is how far the menu can scroll. For example, 900 units of rows in a
                // 600-unit panel allow 300 units of scroll.
                _dropMax = Mathf.Max(0, rows - panOpen.height);
            }
            else _dropScroll = _dropMax = 0;
            // Clamping here keeps the scroll in range after the row list shrinks or the menu
            // closes.
            _dropScroll = Mathf.Clamp(_dropScroll, 0, _dropMax);
            _dropPanel = panOpen;

            // rowUnder is the hovered non-header row. rowPlace is set only when that row is a
            // place row with no blocking reason.
            int rowUnder = -1, rowPlace = -1;
            // This hit-test pass must use the same offsets, padding and skip rules as the drawing
            // loop at the end, or clicks would land on the wrong row.
            float dyy = panOpen.y + 6 - _dropScroll;
            for (int i = 0; i < _dropRows.Count && _drop != Drop.None; i++)
            {
                DropRow d = _dropRows[i];
                Rect rr = new Rect(panOpen.x + 6, dyy, panOpen.width - 12, d.h * 1.25f - 2);
                dyy += d.h * 1.25f;
                // Rows that start above the panel's top are skipped, and the first row that runs
                // past its bottom ends the pass.
                if (rr.y < panOpen.y + 2) continue;
                if (rr.yMax > panOpen.yMax) break;
                if (d.head == null && rr.Contains(m)) { rowUnder = i; if (d.place >= 0 && string.IsNullOrEmpty(d.why)) rowPlace = d.place; }
            }

            // Up and down walk the open menu past its headers, and the pointer follows the highlight.
            if (press && _mapNav != 0)
            {
                // A navigation press with no menu open opens LOCATIONS with nothing highlighted.
                if (_drop == Drop.None) { _drop = Drop.Places; _dropSel = -1; BuildDropRows(); }
                int cnt = _dropRows.Count;
                int hh = _dropSel;
                for (int g2 = 0; g2 < cnt; g2++)
                {
                    // This wraps around the list. From no highlight, a step of +1 gives index 0
                    // and a step of -1 gives cnt-1. Header rows are stepped past, and the loop
                    // stops after cnt steps, so a list of only headers selects nothing.
                    hh = ((hh < 0 ? (_mapNav > 0 ? -1 : 0) : hh) + _mapNav + cnt) % cnt;
                    if (_dropRows[hh].head == null) break;
                }
                // An empty list, or one made only of headers, leaves the highlight as it was.
                if (hh >= 0 && hh < cnt && _dropRows[hh].head == null)
                {
                    _dropSel = hh;
                    float off = 0;
                    // off is the row's top offset within the full, unscrolled menu.
                    for (int k = 0; k < hh; k++) off += _dropRows[k].h * 1.25f;
                    // Follow the highlight down the panel, bringing the row to the bottom into
                    // view without pushing the top one off in the other direction.
                    float vis = Mathf.Max(40, (panOpen.height > 0 ? panOpen.height : H - panA.yMax - NFootH - 32) - 12);
                    if (off - _dropScroll < 0) _dropScroll = off;
                    // For example, with off 300, a row h of 40 (50 units tall), a visible height
                    // of 288 and scroll 0, the scroll becomes 62, which puts the row's bottom on
                    // the panel's bottom.
                    if (off + _dropRows[hh].h * 1.25f - _dropScroll > vis) _dropScroll = off + _dropRows[hh].h * 1.25f - vis;
                    float ry = (panOpen.height > 0 ? panOpen.y : panA.yMax + 8) + 6 + off - _dropScroll;
                    // The pointer is moved to 40 units inside the menu's right edge, at the row's
                    // vertical middle (h times .625 is half of 1.25 h).
                    SwingPointer.Warp(new Vector2((panOpen.width > 0 ? panOpen.xMax : panA.x + 420) - 40,
                        ry + _dropRows[hh].h * .625f));
                }
                // The navigation step is used up so it moves the highlight only once.
                _mapNav = 0;
            }

            if (click)
            {
                // A tab opens and shuts its menu, and picking another tab switches to it.
                Drop anyTab = cutsR.Contains(m) ? Drop.Cuts : missR.Contains(m) ? Drop.Missions
                    : locR.Contains(m) ? Drop.Places : Drop.None;
                if (anyTab != Drop.None)
                {
                    // Clicking the open tab closes its menu; clicking another tab switches to that
                    // menu, with no highlight and the scroll at the top.
                    _drop = _drop == anyTab ? Drop.None : anyTab;
                    _dropSel = -1;
                    _dropScroll = 0;
                    // The click is cleared so the tab buttons drawn further down do not act on it
                    // a second time.
                    click = false;
                }
                else if (_drop != Drop.None && panOpen.Contains(m))
                {
                    // Any click inside the open menu is used up, even one on a header or on
                    // padding.
                    click = false;
                    if (rowUnder >= 0)
                    {
                        DropRow dd = _dropRows[rowUnder];
                        if (dd.place >= 0 && !string.IsNullOrEmpty(dd.why))
                        {
                            // A blocked place row only posts its reason to the footer note.
                            _travelNote = "can't play " + (dd.name ?? "").ToLowerInvariant() + ": " + dd.why;
                            _travelNoteAt = Time.unscaledTime;
                        }
                        else if (dd.place >= 0)
                        {
                            // A mission row pins and travels at once; a location row pins and
                            // centres the map on it.
                            _placeSel = dd.place;
                            if (_drop == Drop.Missions)
                            {
                                Pin(dd.place);
                                _drop = Drop.None;
                                TravelToPin();
                            }
                            else if (dd.place == _placePinned && SwingWaypoint.Active)
                            {
                                // Picking a row whose waypoint is already set fast travels at once,
                                // like clicking its marker twice on the map.
                                _drop = Drop.None;
                                TravelToPin();
                            }
                            else
                            {
                                Pin(dd.place);
                                Vector3 at = _places[dd.place].at;
                                // The world position is multiplied by U, turned into 0..1 map
                                // coordinates and clamped before it becomes the new centre.
                                _mapCenter = ClampMapCenter(SwingMap.WorldToMap01(at.x * U, at.z * U));
                                _drop = Drop.None;
                            }
                        }
                        else if (dd.chapter >= 0)
                        {
                            // A blocked chapter says why; an open one plays once it is armed.
                            string why = SwingStoryGuide.PlayFromBlocked(dd.chapter);
                            // PlayArmed is consulted only when there is no blocking reason. If it
                            // returns false, the click does nothing further.
                            if (why.Length != 0 || PlayArmed(dd.chapter))
                            {
                                if (why.Length == 0)
                                {
                                    _drop = Drop.None;
                                    SetMap(false);
                                    SwingStoryGuide.PlayFrom(dd.chapter);
                                    // The map closes and the chapter starts, so the rest of this
                                    // frame's drawing is skipped.
                                    GUI.matrix = restore;
                                    return;
                                }
                                _travelNote = "can't play from " + SwingStoryGuide.ChapterName(dd.chapter).ToLowerInvariant()
                                    + ": " + why;
                                _travelNoteAt = Time.unscaledTime;
                            }
                        }
                        else if (dd.cut >= 0)
                        {
                            // A blocked cutscene says why; an open one plays with the map shut.
                            SwingCutscenes.Entry cut = SwingCutscenes.All[dd.cut];
                            // A cutscene with no blocked delegate counts as open.
                            string why = cut.blocked != null ? cut.blocked() : "";
                            if (why.Length == 0)
                            {
                                _drop = Drop.None;
                                SetMap(false);
                                // Without a watch delegate, the map still closes but nothing
                                // plays.
                                cut.watch?.Invoke();
                                GUI.matrix = restore;
                                return;
                            }
                            _travelNote = "can't play " + cut.name.ToLowerInvariant() + ": " + why;
                            _travelNoteAt = Time.unscaledTime;
                        }
                    }
                }
                else if (_drop != Drop.None) _drop = Drop.None;
            }

            // A step above may have closed the map. In that case drawing stops here.
            if (!_mapOpen)
            {
                GUI.matrix = restore;
                return;
            }

            // Hover is reported only for an open place row under the pointer, and is -1 otherwise.
            _mapHover = rowPlace;

            // The tabs toggle their menu.
            NButton(locR, "LOCATIONS", _drop == Drop.Places,   m, ref click, 22, true);
            // The return values are ignored because tab clicks were handled above; these calls
            // only draw the tabs.
            NButton(missR, "MISSIONS", _drop == Drop.Missions, m, ref click, 22, true);
            NButton(cutsR, "CUTSCENES", _drop == Drop.Cuts,     m, ref click, 22, true);
            if (NButton(x, "ESC", false, m, ref click, 22, true))
            {
                SetMap(false);
                GUI.matrix = restore;
                return;
            }

            // A hovered marker overrides the clicked one, so the panel shows what the cursor is on.
            int rowShown = mp >= 0 ? mp : rowPlace >= 0 ? rowPlace : _placeSel >= 0 ? _placeSel : _placePinned;
            // A stored index can outlive a rebuild that shortens _places, so out-of-range values
            // show nothing.
            if (rowShown >= _places.Count) rowShown = -1;

            // ---- place panel ----
            NFill(panel, NInk);
            NFill(new Rect(panel.x, panel.y, 1, panel.height), NRule);
            float px = panel.x + 22;
            float pw = panel.width - 44;
            float py = panel.y + 24;

            // An empty string means fast travel is allowed. Otherwise the text is the reason,
            // which is shown on the button.
            string blocked = SwingFastTravel.Blocked(motor);
            if (rowShown >= 0)
            {
                Place p = _places[rowShown];
                // Only the LOCATIONS and SUBWAY groups count as locations; every other group is
                // shown as a mission.
                NText(new Rect(px, py, pw, 16), p.group == "LOCATIONS" || p.group == "SUBWAY" ? "SELECTED LOCATION" : "SELECTED MISSION",
                    14, NDim, TextAnchor.MiddleLeft);
                py += 24;
                float ps = 54;
                while (ps > 26 && NWidth(p.name, ps) > pw) ps -= 2;
                // The title font shrinks in steps of 2 from 54 until the name fits, down to a
                // floor of 26 even if it still overflows.
                NText(new Rect(px, py, pw, ps), p.name, ps, Color.white, TextAnchor.MiddleLeft);
                py += ps + 6;
                string name = p.group == "SUBWAY" ? "SUBWAY STATION"
                    : (p.group == "LOCATIONS" ? "LOCATION" : "MISSION  ·  " + p.group);
                NText(new Rect(px, py, pw, 22), name, 19, NPaper, TextAnchor.MiddleLeft);
                py += 34;
                // The note gets a capital first letter and a closing full stop.
                string ntxt = string.IsNullOrEmpty(p.note) ? "" : char.ToUpperInvariant(p.note[0]) + p.note.Substring(1) + ".";
                if (ntxt.Length > 0)
                {
                    // The wrapped height is measured so the divider below sits under the last line
                    // of the note.
                    float nh = NStyle(19, TextAnchor.UpperLeft, true).CalcHeight(new GUIContent(ntxt), pw);
                    NText(new Rect(px, py, pw, nh), ntxt, 19, NRead, TextAnchor.UpperLeft, true);
                    py += nh + 14;
                }
                NFill(new Rect(px, py, pw, 1), new Color(1, 1, 1, .27f));
                py += 16;
                if (motor)
                {
                    Vector3 here = motor.transform.position;
                    // The distance ignores height. Only x and z are compared.
                    float dist = Vector3.Distance(new Vector3(p.at.x, 0, p.at.z), new Vector3(here.x, 0, here.z));
                    // For example, 1234 gives "1.2 KM" and 870.6 gives "871 M".
                    string fromText = dist >= 1000 ? (dist / 1000).ToString("0.0") + " KM" : Mathf.RoundToInt(dist) + " M";
                    NText(new Rect(px, py, pw, 44), fromText, 44, Color.white, TextAnchor.MiddleLeft);
                    NText(new Rect(px + NWidth(fromText, 44) + 12, py + 8, pw, 30), "FROM YOU", 14, NDim, TextAnchor.MiddleLeft);
                    py += 58;
                }
                bool already = rowShown == _placePinned && SwingWaypoint.Active;
                // When the shown place is already the active pin, the button reads WAYPOINT SET
                // and its last argument is false.
                if (NButton(new Rect(px, py, pw, 50), already ? "WAYPOINT SET" : "SET WAYPOINT", true, m, ref click, 24, !already))
                {
                    _placeSel = rowShown;
                    Pin(rowShown);
                }
                py += 60;
                bool can = blocked.Length == 0;
                // When travel is blocked, the button shows the reason in a smaller font, and its
                // last argument is false.
                if (NButton(new Rect(px, py, pw, 50), can ? "FAST TRAVEL" : blocked.ToUpperInvariant(),
                    false, m, ref click, can ? 24 : 17, can))
                {
                    _placeSel = rowShown;
                    Pin(rowShown);
                    TravelToPin();
                    // If travel closed the map, the frame stops here.
                    if (!_mapOpen) { GUI.matrix = restore; return; }
                }
                py += 60;
            }
            else
            {
                NText(new Rect(px, py, pw, 16), "NOTHING SELECTED", 14, NDim, TextAnchor.MiddleLeft);
                py += 24;
                NText(new Rect(px, py, pw, NFootH), "PICK A PLACE", 48, Color.white, TextAnchor.MiddleLeft);
                py += 62;
                NText(new Rect(px, py, pw, 80),
                    "On the map, or from LOCATIONS and MISSIONS above.", 19, NRead, TextAnchor.UpperLeft, true);
            }

            // The route legend sits at the panel's foot.
            {
                // The legend is anchored 96 units above the panel's bottom and does not depend on
                // the content above it.
                float ly = panel.yMax - 96;
                NText(new Rect(px, ly, pw, 16), "ROUTE LEGEND", 14, NDim, TextAnchor.MiddleLeft);
                NFill(new Rect(px, ly + 36, 50, 3), NOrange);
                NText(new Rect(px + 62, ly + 24, pw - 62, 26), "TRANSIT  /  " + SwingSubway.Origins.Count + " STATIONS", 18, NRead, TextAnchor.MiddleLeft);
                for (int k = 0; k < 4; k++)
                    NFill(new Rect(px + k * 14, ly + 68, 9, 3), NBlue);
                NText(new Rect(px + 62, ly + 56, pw - 62, 26), "YOUR WAYPOINT", 18, NRead, TextAnchor.MiddleLeft);
            }

            // The tool stack. North up or facing-way-up, then zoom in, zoom out and back to you.
            Rect orient = new Rect(map.xMax - 18 - 50, map.y + 18, 50, NFootH);
            // This button toggles _mapNorthUp, but the arrow's rotation reads _mapTurned.
            if (NTool(orient, m, ref click)) _mapNorthUp = !_mapNorthUp;
            NText(new Rect(orient.x, orient.y + 4, orient.width, 22), "N", 22, NInk, TextAnchor.MiddleCenter);
            // RotateAroundPivot changes GUI.matrix, so the matrix is saved here and put back after
            // the arrow is drawn.
            Matrix4x4 orx = GUI.matrix;
            Vector2 arc = new Vector2(orient.center.x, orient.y + 38);
            GUIUtility.RotateAroundPivot(_mapTurned ? 90 : 0, arc);
            Color orc = GUI.color;
            GUI.color = NInk;
            GUI.DrawTexture(new Rect(arc.x - 9, arc.y - 9, 18, 18), SwingMap.Arrow, ScaleMode.StretchToFill, true);
            GUI.color = orc;
            GUI.matrix = orx;

            // The tools stack upward from the map's bottom-right corner: zoom out, then zoom in 50
            // units above it, then centre-on-you 50 units above that.
            Rect zoomOutBtn = new Rect(map.xMax - 18 - 44, map.yMax - 18 - 44, 44, 44);
            Rect zoomInBtn  = new Rect(zoomOutBtn.x, zoomOutBtn.y - 50, 44, 44);
            Rect youBtn     = new Rect(zoomOutBtn.x, zoomInBtn.y - 50, 44, 44);
            // Zoom in and zoom out use reciprocal factors around the centre of r, so one press of
            // each returns to the same zoom.
            if (NTool(zoomInBtn, m, ref click)) ZoomMap(r, r.center, 1.6f);
            NText(zoomInBtn, "+", 30, NInk, TextAnchor.MiddleCenter);
            if (NTool(zoomOutBtn, m, ref click)) ZoomMap(r, r.center, 1f / 1.6f);
            NText(zoomOutBtn, "-", 30, NInk, TextAnchor.MiddleCenter);
            if (NTool(youBtn, m, ref click) && motor)
            {
                Vector3 t = motor.transform.position * U;
                // Centring on the player also zooms in to at least 3, without zooming out.
                _mapZoom = Mathf.Max(_mapZoom, 3f);
                _mapCenter = ClampMapCenter(SwingMap.WorldToMap01(t.x, t.z));
            }

            // A crosshair on the centre-on-you button.
            Vector2 you = youBtn.center;
            NFrame(new Rect(you.x - 8, you.y - 8, 16, 16), NInk, 2);
            NFill(new Rect(you.x - 1, you.y - 14, 2, 6), NInk);
            NFill(new Rect(you.x - 1, you.y + 8,  2, 6), NInk);
            NFill(new Rect(you.x - 14, you.y - 1, 6, 2), NInk);
            NFill(new Rect(you.x + 8,  you.y - 1, 6, 2), NInk);
            NFill(new Rect(you.x - 2,  you.y - 2, 4, 4), NInk);

            // A scale bar: the first round distance that is at least 70 units long.
            float pxMetre = (SwingMap.MaxX - SwingMap.MinX) / U / Mathf.Max(1, camR.width);
            float[] cand = { 10, 20, 50, 100, 200, 500, 1000, 2000 };
            float pick = cand[cand.Length - 1];
            // For example, at 2.5 per unit, 10, 20, 50 and 100 give bars shorter than 70, so 200
            // is picked with an 80-unit bar. If no candidate reaches 70, 2000 is used.
            foreach (float cc in cand) if (cc / pxMetre >= 70f) { pick = cc; break; }
            float barW = pick / pxMetre;
            float bx = map.x + 24, by = map.yMax - 24;
            // Round thousands become kilometres, so 2000 shows as "2 KM".
            NText(new Rect(bx, by - 26, 160, 20), pick >= 1000 ? (pick / 1000) + " KM" : pick + " M",
                17, NMapInk, TextAnchor.MiddleLeft);
            NFill(new Rect(bx, by - 1, barW, 1), NMapInk);
            NFill(new Rect(bx, by - 6, 1, 6), NMapInk);
            NFill(new Rect(bx + barW - 1, by - 6, 1, 6), NMapInk);

            // The controls strip: a key glyph beside each hint.
            NFill(foot, NInk);
            NFill(new Rect(0, foot.y, W, 1), NRule);
            float fx = 24, fy = foot.center.y;
            // Each hint advances fx, so hints, the clear button and the text after them line up
            // left to right. The glyph width is divided by the canvas scale s to match the other
            // sizes.
            void Ask(SwingBtn bb, string key, string verb)
            {
                float gw = SwingGlyph.Width(bb, key) / s;
                NGlyph(new Vector2(fx + gw * .5f, fy), bb, key, s);
                fx += gw + 8;
                NText(new Rect(fx, foot.y, 200, NFootH), verb, 17, NDim, TextAnchor.MiddleLeft);
                fx += NWidth(verb, 17) + 22;
            }
            if (SwingPrompt.Pad)
            {
                Ask(SwingBtn.A, "ENTER", "PICK");
                Ask(SwingBtn.X, "F", "FAST TRAVEL");
                Ask(SwingBtn.B, "ESC", "CLOSE");
                NText(new Rect(fx, foot.y, 300, NFootH), "TRIGGERS TO ZOOM", 17, NDim, TextAnchor.MiddleLeft);
                fx += NWidth("TRIGGERS TO ZOOM", 17) + 22;
            }
            else
            {
                string help = "DRAG TO PAN      SCROLL TO ZOOM      CLICK TO PICK      AGAIN TO TRAVEL";
                NText(new Rect(fx, foot.y, 700, NFootH), help, 17, NDim, TextAnchor.MiddleLeft);
                fx += NWidth(help, 17) + 22;
            }
            if (SwingWaypoint.Active)
            {
                // The clear button follows the last hint, at whatever x the hints ended on.
                Rect clr = new Rect(fx, foot.y + 10, NWidth("CLEAR WAYPOINT", 17) + 24, 34);
                if (NButton(clr, "CLEAR WAYPOINT", false, m, ref click, 17))
                {
                    SwingWaypoint.Clear(); _placePinned = -1;
                }
            }

            // A travel note stays on screen for 2.5 seconds after it is set.
            bool noting = Time.unscaledTime - _travelNoteAt < 2.5f && _travelNote.Length > 0;
            // Priority order: a fresh note, then the active waypoint and its distance, then the
            // shown place, then a prompt.
            string over = noting ? _travelNote.ToUpperInvariant()
                : SwingWaypoint.Active && motor
                ? "WAYPOINT  /  " + SwingWaypoint.Label.ToUpperInvariant() + "  ·  "
                    + Mathf.RoundToInt(SwingWaypoint.DistanceMetres(motor.transform.position)) + " M"
                : rowShown >= 0 ? _places[rowShown].name + " SELECTED" : "SELECT A PLACE";
            NText(new Rect(W - 24 - 700, foot.y, 700, NFootH), over, 17, noting ? NOrange : NPaper,
                TextAnchor.MiddleRight);

            // Tab travels to the waypoint from anywhere on the map.
            if (press && _mapTravel)
            {
                // The flag is used up on the first repaint whether or not travel happens.
                _mapTravel = false;
                if (SwingWaypoint.Active && blocked.Length == 0) { TravelToPin(); if (!_mapOpen) { GUI.matrix = restore; return; } }
                else if (blocked.Length > 0) { _travelNote = "cannot fast travel: " + blocked; _travelNoteAt = Time.unscaledTime; }
            }

            // A press on the open map starts a pan or a pick; letting go without dragging is a tap.
            _mapToggle = false;
            // tap becomes true only on the frame the button is released after a press that never
            // became a drag.
            bool tap = false;
            // The chrome over or beside the map: header, footer, side panel, open menu and tool
            // buttons. A press on any of these must not start a pan.
            bool overPill = head.Contains(m) || foot.Contains(m) || panel.Contains(m)
                || _drop != Drop.None && _dropPanel.Contains(m)
                || orient.Contains(m) || zoomInBtn.Contains(m) || zoomOutBtn.Contains(m) || youBtn.Contains(m);
            if (press)
            {
                // Only a click that no control above has cleared can begin a press on the map.
                if (click && !overPill && map.Contains(m))
                {
                    _mapPressing = true;
                    _mapDragging = false;
                    _mapDownAt = m;
                    _mapDownCenter = _mapCenter;
                    click = false;
                }
            }
            if (press && _mapPressing)
            {
                // On release, a press that never dragged counts as a tap.
                if (!SwingPointer.Down)
                {
                    tap = !_mapDragging;
                    _mapPressing = false;
                    _mapDragging = false;
                }
                else
                {
                    Vector2 moved = ToMap(m) - ToMap(_mapDownAt);
                    // A drag starts once the pointer has moved more than 6 units (36 squared). The
                    // pan offsets the centre from where the press began, as a fraction of camR, so
                    // the map follows the pointer.
                    if (!_mapDragging && (m - _mapDownAt).sqrMagnitude > 36) _mapDragging = true;
                    if (_mapDragging)
                        _mapCenter = ClampMapCenter(_mapDownCenter
                            - new Vector2(moved.x / camR.width, moved.y / camR.height));
                }
            }
            Vector2 q = ToMap(m);
            if (tap && camR.Contains(q))
            {
                // Two taps within 0.4 seconds and 12 units (144 squared) count as a double tap,
                // which travels to an active waypoint.
                bool twice = Time.unscaledTime - _lastClickAt < .4f && (m - _lastClickPos).sqrMagnitude < 144;
                _lastClickAt = Time.unscaledTime; _lastClickPos = m;
                if (twice && SwingWaypoint.Active) { TravelToPin(); if (!_mapOpen) { GUI.matrix = restore; return; } }
                else if (mp >= 0) { _placeSel = mp; Pin(mp); }
                else
                {
                    // A tap on empty map drops a waypoint there.
                    float tx = (q.x - camR.x) / camR.width;
                    // The tap's position within camR, as 0..1 fractions across and down.
                    float ty = (q.y - camR.y) / camR.height;
                    // The x fraction runs MinX to MaxX, and the y fraction runs from MaxZ down to
                    // MinZ, so the top of the map is the largest Z. For example, tx .25 between
                    // -1000 and 1000 gives -500.
                    SwingWaypoint.Set(
                        Mathf.Lerp(SwingMap.MinX, SwingMap.MaxX, tx),
                        Mathf.Lerp(SwingMap.MaxZ, SwingMap.MinZ, ty), "pin");
                    // A free waypoint belongs to no listed place, so both the pinned and the
                    // selected index are reset.
                    _placePinned = -1; _placeSel = -1;
                }
            }
            if (press && _mapClear) { SwingWaypoint.Clear(); _placePinned = -1; }
            // The clear request is used up on each repaint, whether or not it acted.
            if (press) _mapClear = false;

            // The open menu draws last, over the map.
            if (_drop != Drop.None)
            {
                // The menu is drawn after the map and the panel so it sits on top of them.
                NFill(panOpen, NInk);
                NFrame(panOpen, NRule, 1);
                if (_dropRows.Count == 0)
                    NText(new Rect(panOpen.x + 16, panOpen.y + 8, panOpen.width - 32, 30),
                        "NONE YET", 18, NDim, TextAnchor.MiddleLeft);
                if (_dropMax > .5f)
                {
                    float track = panOpen.height - 8;
                    // The thumb length is proportional to the visible share of the menu, with a
                    // minimum of 24. For example, a 400-unit panel with 200 of scroll gives 392
                    // times 400/600, which is about 261.
                    float thumb = Mathf.Max(24, track * panOpen.height / (panOpen.height + _dropMax));
                    // The thumb moves along the track in proportion to _dropScroll over _dropMax.
                    NFill(new Rect(panOpen.xMax - 5, panOpen.y + 4 + (track - thumb) * (_dropScroll / _dropMax), 3, thumb), NPaper);
                }
                // This uses the same offsets and skip rules as the hit-test pass above.
                float rowY = panOpen.y + 6 - _dropScroll;
                for (int i = 0; i < _dropRows.Count; i++)
                {
                    DropRow row = _dropRows[i];
                    float rh = row.h * 1.25f;
                    Rect rr = new Rect(panOpen.x + 6, rowY, panOpen.width - 12, rh - 2);
                    rowY += rh;
                    if (rr.y < panOpen.y + 2) continue;
                    if (rr.yMax > panOpen.yMax) break;
                    if (row.head != null)
                    {
                        NText(new Rect(rr.x + 8, rr.y + 4, rr.width - 16, 22), row.head.ToUpperInvariant(),
                            row.big ? 20 : 15, row.big ? Color.white : NDim, TextAnchor.MiddleLeft);
                        if (!string.IsNullOrEmpty(row.note))
                            NText(new Rect(rr.x + 8, rr.y + 4, rr.width - 16, 22), row.note.ToUpperInvariant(),
                                14, NDim, TextAnchor.MiddleRight);
                        if (row.big)
                            NFill(new Rect(rr.x + 4, rr.yMax - 2, rr.width - 8, 1), new Color(1, 1, 1, .27f));
                        continue;
                    }
                    bool hot = i == rowUnder || i == _dropSel;
                    bool open = string.IsNullOrEmpty(row.why);
                    bool pinned = row.place >= 0 && row.place == _placePinned && SwingWaypoint.Active;
                    // Hover, keyboard highlight or an active pin fills a row, but only when the
                    // row is not blocked.
                    bool big = (hot | pinned) & open;
                    if (big) NFill(rr, NPaper);
                    // Blocked rows that are not highlighted draw dimmed.
                    Color ink = big ? NInk : open ? (Color)Color.white : NDim;
                    Color goes = big ? NInk : NDim;
                    if (row.place >= 0)
                    {
                        Vector2 mark = new Vector2(rr.x + 16, rr.center.y);
                        bool miss = _drop == Drop.Missions;
                        // The marker style depends on which menu is open, not on the row.
                        NoirMark(mark, miss, NPaper, 8);
                        NText(new Rect(rr.x + 34, rr.y, rr.width - 38, rr.height), (row.name ?? "").ToUpperInvariant(),
                            19, ink, TextAnchor.MiddleLeft);
                        // An open row shows its note on the right; a blocked row shows its reason
                        // there instead.
                        string goes2 = open ? row.note : row.why;
                        if (!string.IsNullOrEmpty(goes2))
                            NText(new Rect(rr.x + 34, rr.y, rr.width - 42, rr.height), goes2.ToUpperInvariant(),
                                14, goes, TextAnchor.MiddleRight);
                    }
                    else
                    {
                        // A story chapter: its name, what it owes under the name, and NOW on the
                        // current one.
                        bool now = row.chapter >= 0 && row.chapter == SwingStoryGuide.ChapterNow;
                        NText(new Rect(rr.x + 10, rr.y + 3, rr.width - 20, 24), (row.name ?? "").ToUpperInvariant(),
                            20, now && !big ? NPaper : ink, TextAnchor.MiddleLeft);
                        Rect sub = new Rect(rr.x + 10, rr.y + 27, rr.width - 20, 20);
                        string why2 = open ? row.note : row.why;
                        NText(sub, (why2 ?? "").ToUpperInvariant(), 14, goes, TextAnchor.MiddleLeft);
                        if (now)
                            NText(new Rect(rr.x + 10, rr.y + 3, rr.width - 20, 24), "NOW",
                                15, big ? NInk : NPaper, TextAnchor.MiddleRight);
                    }
                }
            }

            // The pointer is drawn last, so it sits above the menu.
            SwingPointer.Draw(Color.white);
            GUI.matrix = restore;
        }
    }
}
