using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Swing.UnityPort
{
    // Settings — one tab at a time, tabs listed down the left.
    // Inside a tab the settings; the controls rows open the device's controls page.
    public sealed partial class SwingSettingsMenu : MonoBehaviour
    {
        // Leave, one step at a time and losing nothing.
        bool RealBack()
        {
            // Back peels one layer per press: the question first, then an open panel, then the
            // rows back to the tabs. It returns false only when there is nothing left, so the
            // caller closes the menu.
            if (_askOn) { AskDone(false); return true; }
            if (_pOpen) { PanelClose(); return true; }
            // Leaving the rows drops any screen or resolution change still waiting for its press.
            if (_rInRows) { _rInRows = false; _scrPending = _resPending = -1; _navX = _navY = 0; return true; }
            return false;
        }

        // Along the tab list, wrapping — and off the developer settings.
        void StepCat(int d)
        {
            int n = _rCats.Count;
            int i = _rCats.IndexOf(_rCat);
            if (n == 0) return;
            _rOnDoor = false;
            // Adding n keeps the index non-negative before the modulo: with 4 tabs, index 0 and d
            // = -1 gives (0 - 1 + 4) % 4 = 3. A current tab missing from the list counts as index
            // 0.
            SelectCat(_rCats[(Mathf.Max(0, i) + d + n) % n]);
        }

        // Along the tab list without wrapping; in the editor the developer settings sit one stop above the first tab.
        void MoveCat(int d)
        {
            int i = _rOnDoor ? -1 : _rCats.IndexOf(_rCat);
            int min = Application.isEditor ? -1 : 0;
            // Outside the editor the lowest stop is the first tab, so the door is never reached.
            i = Mathf.Clamp(i + d, min, _rCats.Count - 1);
            if (i < 0) { _rOnDoor = true; return; }
            _rOnDoor = false;
            SelectCat(_rCats[i]);
        }

        void SelectCat(string id)
        {
            // Selecting the tab already shown keeps the row and scroll place.
            if (id == _rCat) return;   // the same finger resting on one doesn't reset the place you'd got to
            _rCat = id;
            _sel = 0;
            _rScroll = _rScrollTo = 0f;
            _rFollowed = -1;
            _scrPending = _resPending = -1;   // a change you opened somewhere else and decided not to take
            // The graphics tab scans the resolutions again each time it is entered.
            if (id == "graphics") ResScan();
        }

        /// <summary>
        /// A row is stuck when it isn't backed, is held, or its Greyed gives a reason; any non-null
        /// string, even an empty one, greys it.
        /// </summary>
        static bool Stuck(Row r) => !r.Backed || Held(r) || r.Greyed?.Invoke() != null;

        void RealActivate(Row r)
        {
            if (r == null || Stuck(r)) return;
            // The screen and resolution rows only change when pressed; pressing either applies
            // what is waiting.
            if (r == _rScreen || r == _rRes) { ScreenApply(); return; }   // both wait for the one press
            if (r.Ask != null)
            {
                var row = r;
                Ask(r.Ask, "This can't be undone.", () => { row.Act?.Invoke(); RealAfterReset(null); }, null,
                    "Yes", "No");
                return;
            }
            // A stepped slider steps up and wraps to Min once it passes Max; the 0.001 allows for
            // float drift. Min 0, Max 1, Step 0.25: 0.75 goes to 1.0, and 1.0 goes to 0. A press
            // on a continuous slider does nothing.
            if (r.Type == RowType.Value) { if (r.Stepped) { float nx = r.Get() + r.Step; SetVal(r, nx > r.Max + 0.001f ? r.Min : nx); } return; }
            Activate(r);
        }

        // The mouse on the settings: the foot's prompts, the developer-settings door, the category tabs,
        // the rows, value changes and drags. A right click goes back.
        void RealMouse(Mouse ms, Keyboard kb, Gamepad gp)
        {
            if (ms == null) return;
            var L = RealLayoutNow();
            var p = MouseNow();
            bool moved = (p - _rMouseWas).sqrMagnitude > 4f;
            _rMouseWas = p;
            bool click = ms.leftButton.wasPressedThisFrame;
            // The right click is handled before a drag or any hit test.
            if (ms.rightButton.wasPressedThisFrame)
            {
                if (!RealBack()) SetOpen(false);
                return;
            }

            // A value being dragged holds the mouse.
            if (_rDrag != null)
            {
                if (!ms.leftButton.isPressed) { _rDrag = null; return; }
                // A bar under a pixel wide can't map a position to a value, so the drag just holds
                // the mouse.
                if (Mathf.Abs(_rDragX1 - _rDragX0) > 1f)   // the bar's own width, not the row's
                    SetVal(_rDrag, Mathf.Lerp(_rDrag.Min, _rDrag.Max, Mathf.InverseLerp(_rDragX0, _rDragX1, p.x)));
                return;
            }

            var rows = _rOnDoor ? null : RealRows(_rCat);
            int n = rows?.Count ?? 0;

            // The wheel scrolls the list whether or not it has the keyboard.
            float w = ms.scroll.ReadValue().y;
            if (Mathf.Abs(w) > 0.01f && L.list.Contains(p) && n > 0)
            {
                // One row per wheel notch, however far the wheel turns. 10 rows 70 tall in a
                // 500-high list clamp the target to 0 to 200.
                _rScrollTo = Mathf.Clamp(_rScrollTo - Mathf.Sign(w) * L.rowH, 0f,
                    Mathf.Max(0f, n * L.rowH - L.list.height));
                // Marks the selection as already followed, so the next draw doesn't scroll back to
                // it.
                _rFollowed = _sel;
            }

            // The foot's prompts: 1 select, 2 back, 3 reset.
            if (click)
            {
                // The prompt boxes are the ones the last repaint drew; an id of 0 marks a slot
                // with nothing in it.
                for (int i = 0; i < _rPromptR.Length; i++)
                    if (_rPromptId[i] != 0 && _rPromptR[i].Contains(p))
                    {
                        if (_rPromptId[i] == 2) { if (!RealBack()) SetOpen(false); }
                        else if (_rPromptId[i] == 3) AskReset();
                        else if (_rPromptId[i] == 1)
                        {
                            if (_rOnDoor) SetDoor(true);
                            else if (!_rInRows) { if (n > 0) { _rInRows = true; _sel = 0; _rFollowed = -1; } }
                            else if (n > 0) RealActivate(rows[Mathf.Clamp(_sel, 0, n - 1)]);
                        }
                        return;
                    }
            }

            _rHoverCat = -9;
            // Developer settings first: it sits above the tabs.
            if (L.hasDoor && L.door.Contains(p))
            {
                _rHoverCat = -1;
                if (click) { SetDoor(true); return; }
            }
            for (int i = 0; i < _rCats.Count; i++)
                if (CatRect(L, i).Contains(p))
                {
                    _rHoverCat = i;
                    if (click) { _rOnDoor = false; _rInRows = false; SelectCat(_rCats[i]); return; }
                }

            // The rows move; the foot doesn't, and the wheel already read them.
            if (n > 0 && L.list.Contains(p))
            {
                // Row index from the pointer plus scroll: list at y 100, scroll 140, rows 70 tall,
                // pointer at y 180 gives (80 + 140) / 70 = 3.14, so row 3.
                int i = Mathf.FloorToInt((p.y - L.list.y + _rScroll) / L.rowH);
                if (i >= 0 && i < n)
                {
                    // The hover only takes the selection when the pointer has moved more than 2
                    // pixels (squared distance 4) or clicked, so a resting cursor doesn't pull the
                    // selection away from the keys.
                    if (moved || click)
                    {
                        // Moving to another row drops any screen or resolution change waiting for
                        // its press.
                        if (_sel != i) _scrPending = _resPending = -1;
                        _sel = i;
                        _rInRows = true;
                        _rFollowed = i;
                    }
                    if (click) RowPress(rows[i], RowRect(L, i), p, L);
                }
            }
        }

        void RowPress(Row r, Rect box, Vector2 p, RealLay L)
        {
            if (Stuck(r)) return;
            ValueParts(r, box, L.k, out var valueR, out var barR);
            // A slider you can take — anywhere along the bar. A stepped one keeps its small segments: those are
            // presets, and dragging away from one would set something nobody picked.
            if (r.Type == RowType.Value && !r.Stepped)
            {
                // The grab area runs 8k past each end of the bar and the full row height.
                var hit = new Rect(barR.x - 8f * L.k, box.y, barR.width + 16f * L.k, box.height);
                if (hit.Contains(p))
                {
                    _rDrag = r;
                    _rDragX0 = barR.x; _rDragX1 = barR.xMax;
                    SetVal(r, Mathf.Lerp(r.Min, r.Max, Mathf.InverseLerp(barR.x, barR.xMax, p.x)));
                }
                return;
            }
            if (r.Type != RowType.Act && valueR.Contains(p))
            {
                // The arrows change it one step, exactly as the keys do.
                float nudgeZone = 54f * L.k;
                // A click within 54k of either end of the value steps it; a click in the middle
                // falls through to activating the row.
                if (p.x < valueR.x + nudgeZone) { Nudge(r, -1, 1f); return; }
                if (p.x > valueR.xMax - nudgeZone) { Nudge(r, 1, 1f); return; }
            }
            RealActivate(r);
        }

        RealLay RealLayoutNow()
        {
            float k = SwingUI.K;
            float W = Screen.width, H = Screen.height;
            var L = new RealLay { k = k, hasDoor = Application.isEditor };
            // The margin is 5% of the shorter side but at least 52k: 1920×1080 at k 1 gives 54.
            float m = L.m = Mathf.Round(Mathf.Max(52f * k, Mathf.Min(W, H) * 0.05f));
            bool big = H / k >= 800f && W / k >= 1000f;
            L.titleSize = big ? 144f : 60f;
            float th = Mathf.Round(L.titleSize * (big ? 0.98f : 1.1f) * k);
            L.title = new Rect(m, Mathf.Round(m * 0.62f), W - 2 * m, th);
            float top = L.title.yMax + Mathf.Round((big ? 14f : 10f) * k);
            float fh = Mathf.Round(64f * k);
            // The foot grows to two lines rather than clipping.
            float ft = FootTall(W - 2 * m, fh);
            L.foot = new Rect(m, H - Mathf.Round(m * 0.62f) - ft, W - 2 * m, ft);
            float ah = Mathf.Round(74f * k);
            float aboutY = L.foot.y - ah - Mathf.Round(16f * k);
            L.about = new Rect(0f, aboutY + Mathf.Round(10f * k), 0f, ah);

            // A quarter of the width, kept between 230k and 430k, and never over 36% of the width:
            // 1920 wide at k 1 gives 430, 800 wide gives 230.
            float col = Mathf.Min(Mathf.Clamp(W * 0.25f, 230f * k, 430f * k), W * 0.36f);
            L.cats = new Rect(m, top, col, aboutY - top);

            float gap = Mathf.Round(44f * k);
            // The list owns everything the categories don't, bounded above the about line, so it scrolls.
            L.list = new Rect(m + col + gap, top,
                W - 2 * m - col - gap, Mathf.Max(60f * k, aboutY - top));
            L.about.x = L.list.x; L.about.width = L.list.width;
            L.rowH = Mathf.Round(70f * k);

            // The developer-settings door, in the editor only.
            float doorH = 0f;
            if (L.hasDoor)
            {
                L.door = new Rect(L.cats.x, L.cats.y, col, Mathf.Round(52f * k));
                L.doorRule = new Rect(L.cats.x, L.door.yMax + Mathf.Round(9f * k), col, Mathf.Max(1f, Mathf.Round(2f * k)));
                doorH = L.door.height + Mathf.Round(20f * k);
            }

            // The tabs share what the door leaves; when they don't fit at full size they shrink.
            int tabs = Mathf.Max(1, _rCats.Count);
            float room = L.cats.height - doorH;
            bool roomy = 76f * k * tabs <= room;
            // Full-size tabs need 76k each: 6 tabs at k 1 need 456, so in 400 of room they drop to
            // min(54, 66.7) = 54.
            L.catH = Mathf.Round(Mathf.Min((roomy ? 76f : 54f) * k, room / tabs));
            L.catSize = roomy ? 60f : 36f;
            // The tab height is worked out from the room below the door before the top moves down,
            // and CatRect starts at cats.y, so this must come last.
            L.cats.yMin += doorH;   // stand the first tab below the door's rule, never on it
            return L;
        }

        // Where tab i sits.
        Rect CatRect(RealLay L, int i)
        {
            return new Rect(L.cats.x, L.cats.y + i * L.catH, L.cats.width, L.catH);
        }

        Rect RowRect(RealLay L, int i) => new Rect(L.list.x, L.list.y + i * L.rowH - _rScroll,
            L.list.width - ScrollW(L), L.rowH);

        // The scrollbar's room — borrowed off the value's side, only when the rows overflow.
        float ScrollW(RealLay L)
        {
            var rows = _rOnDoor ? null : RealRows(_rCat);
            // The scrollbar takes room only when the rows overflow, and RowRect narrows by the
            // same amount, so the values shift left with it.
            return rows != null && rows.Count * L.rowH > L.list.height ? Mathf.Round(26f * L.k) : 0f;
        }

        // Where a row's live value sits, and the bar behind it.
        static void ValueParts(Row r, Rect box, float k, out Rect value, out Rect bar)
        {
            float pad = Mathf.Round(22f * k);
            float w = Mathf.Round(Mathf.Min(box.width * 0.5f, 520f * k));
            value = new Rect(box.xMax - pad - w, box.y, w, box.height);
            float seg = Mathf.Min(Mathf.Round(170f * k), w * 0.42f);
            bar = new Rect(value.x, box.center.y - 2f, w - seg - Mathf.Round(18f * k), 4f);
        }

        static string RealValue(Row r)
        {
            switch (r.Type)
            {
                case RowType.Toggle: return r.Get() > 0.5f ? "On" : "Off";
                // An option index out of range, or no options, shows an empty value.
                case RowType.Seg: { int i = r.GetOpt?.Invoke() ?? 0; return r.Opts == null || i < 0 || i >= r.Opts.Length ? "" : r.Opts[i]; }
                case RowType.Act:    return r.ActFn != null ? r.ActFn() : r.ActText;
                default:
                {
                    float v = r.Get();
                    // RealFmt comes before Fmt, and Format only when neither is set.
                    return r.RealFmt != null ? r.RealFmt(v) : r.Fmt != null ? r.Fmt(v) : Format(r, v);
                }
            }
        }

        static string Fitted(string s, float size, float w, out float used)
        {
            used = SwingType.Fit(s, size, w);
            if (SwingType.CapsWidth(s, used) <= w) return s;
            string t = s;   // cut from the end until it fits with its ellipsis
            while (t.Length > 3 && SwingType.CapsWidth(t + "...", used) > w) t = t.Substring(0, t.Length - 1);
            // Trailing spaces and middle dots go first, so the ellipsis never follows a separator.
            return t.TrimEnd(' ', '·') + "...";
        }

        void RealGUI()
        {
            // Drawing runs only on Repaint; the prompt boxes the mouse reads are written here too.
            if (Event.current.type != EventType.Repaint) return;
            float W = Screen.width, H = Screen.height;
            SwingInk.Fill(new Rect(0, 0, W, H), new Color(SwingUI.Black.r, SwingUI.Black.g, SwingUI.Black.b, 0.93f));
            if (_pOpen) { PanelDraw(); if (_askOn) AskDraw(); return; }
            SwingBox.Frame();
            var L = RealLayoutNow();
            float k = L.k;

            SwingType.Caps(L.title, "SETTINGS",
                SwingType.Fit("SETTINGS", L.titleSize, L.title.width), SwingUI.White);
            if (L.hasDoor)
            {
                bool dOn = _rOnDoor && !_rInRows;
                if (dOn) SwingInk.Fill(SwingBox.Snap(L.door), SwingUI.Paper);
                else if (_rHoverCat == -1) SwingInk.Outline(SwingBox.Snap(L.door), Mathf.Max(1f, Mathf.Round(2f * k)), SwingUI.Paper);
                string dl = Fitted("DEVELOPER SETTINGS", 36f, L.door.width - 24f * k, out float df);
                SwingType.Caps(new Rect(L.door.x + 12f * k, L.door.y, L.door.width - 24f * k, L.door.height), dl, df,
                    dOn ? SwingUI.Black : SwingUI.White);
                SwingInk.Fill(L.doorRule, SwingUI.White);
            }
            for (int i = 0; i < _rCats.Count; i++)
            {
                string c = _rCats[i];
                var r = CatRect(L, i);
                bool on = !_rOnDoor && c == _rCat, focus = on && !_rInRows;
                if (focus) SwingInk.Fill(SwingBox.Snap(r), SwingUI.Paper);
                else if (_rHoverCat == i) SwingInk.Outline(SwingBox.Snap(r), Mathf.Max(1f, Mathf.Round(2f * k)), SwingUI.Paper);
                float dot = Mathf.Round(14f * k);
                if (on && !focus) SwingInk.Fill(SwingBox.Snap(new Rect(r.x + 12f * k, r.center.y - dot * 0.5f, dot, dot)), SwingUI.Paper);
                float inset = 14f * k + dot + 12f * k;
                string cl = Fitted(CatLabel(c), L.catSize, r.width - inset - 8f * k, out float cf);
                SwingType.Caps(new Rect(r.x + inset, r.y, r.width - inset - 8f * k, r.height), cl, cf,
                    focus ? SwingUI.Black : on ? SwingUI.Paper : SwingUI.White);
            }

            var rows = _rOnDoor ? null : RealRows(_rCat);
            int n = rows?.Count ?? 0;
            if (n > 0)
            {
                // The row list can shrink between frames, so the selection is clamped before use.
                _sel = Mathf.Clamp(_sel, 0, n - 1);
                // The list scrolls only when the selection changes, keeping half a row of margin.
                // Rows 70 tall, list 500 high, row 8 selected: bottom 630 plus 35 is past 500, so
                // the target becomes 165.
                if (_rInRows && _rFollowed != _sel)
                {
                    _rFollowed = _sel;
                    float top = _sel * L.rowH, bot = top + L.rowH, pad = L.rowH * 0.5f;
                    if (top - pad < _rScrollTo) _rScrollTo = top - pad;
                    else if (bot + pad > _rScrollTo + L.list.height) _rScrollTo = bot + pad - L.list.height;
                }
                float maxS = Mathf.Max(0f, n * L.rowH - L.list.height);
                _rScrollTo = Mathf.Clamp(_rScrollTo, 0f, maxS);
                _rScroll = Mathf.Clamp(_rScroll, 0f, maxS);
                float sw = ScrollW(L);

                // Inside the clip the rows are drawn from y 0 in the list's own space.
                GUI.BeginClip(L.list);   // the rows scroll; what holds them doesn't
                for (int i = 0; i < n; i++)
                {
                    float y = i * L.rowH - _rScroll;
                    if (y + L.rowH < 0 || y > L.list.height) continue;
                    DrawRealRow(new Rect(0, y, L.list.width - sw, L.rowH), rows[i], _rInRows && i == _sel, k);
                }
                GUI.EndClip();
                if (sw > 0f)
                    SwingMenu.Scroll(new Rect(L.list.xMax - Mathf.Round(14f * k), L.list.y,
                        Mathf.Round(14f * k), L.list.height), maxS > 0 ? _rScroll / maxS : 0f,
                        L.list.height / (n * L.rowH), 1f);
            }

            // The lead says what the focused thing is; on the developer door it says nothing.
            string about = _rOnDoor ? "" : _rInRows && n > 0 ? RowAbout(rows[_sel]) : CatAbout(_rCat);
            if (!string.IsNullOrEmpty(about))
            {
                float ah = SwingType.ReadHeight(about, 27f, L.about.width);
                // When the text is taller than the box it grows upward from the box's bottom.
                SwingType.Read(new Rect(L.about.x, Mathf.Min(L.about.y, L.about.yMax - ah), L.about.width, ah),
                    about, 27f, SwingUI.Paper);
            }
            DrawFoot(L, rows, n);
            if (_askOn) AskDraw();
        }

        string RowAbout(Row r)
        {
            // A greyed row can't be pressed, so its text loses the press hint.
            if (r.Greyed?.Invoke() != null) return r.About == null ? "" : StripPress(r.About);
            if (ScreenPending && (r == _rScreen || r == _rRes))   // the one thing the screen doesn't do at once
                return "Press {A|ENTER} to apply. You can go back if it looks wrong.";
            return r.About ?? "";
        }

        // Drops a trailing press hint: "Delete." rather than "Delete. Press {Trash}."
        static string StripPress(string s)
        {
            int i = s.IndexOf(" Press {", StringComparison.Ordinal);
            // Only a hint after some text is dropped; one at the very start is kept.
            return i > 0 ? s.Substring(0, i) : s;
        }

        void DrawRealRow(Rect box, Row r, bool focus, float k)
        {
            var snap = SwingBox.Snap(box);   // rounded to whole pixels
            string gray = r.Greyed?.Invoke();
            bool listening = Held(r);
            bool quiet = listening || gray != null || !r.Backed;   // held, greyed, or not backed in this build
            if (focus) SwingInk.Fill(snap, SwingUI.Paper);
            else SwingInk.Fill(new Rect(snap.x, snap.yMax - 1, snap.width, 1), new Color(1, 1, 1, 0.16f));
            Color tc = focus ? SwingUI.Black : SwingUI.White;
            if (quiet) tc.a = focus ? 0.6f : 0.5f;

            ValueParts(r, box, k, out var valueR, out var barR);

            float labelW = valueR.x - box.x - Mathf.Round(22f * k) - Mathf.Round(18f * k);
            string label = Fitted(SwingPrompt.Say(r.RealLabel ?? r.Label), 36f, labelW, out float lf);
            SwingType.Caps(new Rect(box.x + Mathf.Round(22f * k), box.y, labelW, box.height),
                label, lf, tc);

            if (quiet)
            {
                string note = listening ? r.RoomNote : gray;
                string val = listening && r.RoomId == null ? "" : RealValue(r);
                // A greyed row shows only its reason; otherwise the value comes first, then the
                // note.
                string s = string.IsNullOrEmpty(val) || gray != null ? note : val + "  ·  " + note;
                string bt = Fitted(s ?? "", 36f, valueR.width, out float bf);
                SwingType.Caps(valueR, bt, bf, tc, TextAnchor.MiddleRight);
                return;
            }

            if (r.Type == RowType.Act)
            {
                // The action's readout, to the right.
                string t = Fitted(RealValue(r), 36f, valueR.width, out float af);
                SwingType.Caps(valueR, t, af, tc, TextAnchor.MiddleRight);
                return;
            }
            // One continuous value reads as a BAR filling with it; the rest are a value a step at a time.
            if (r.Type == RowType.Value && !r.Stepped)
            {
                float f = Mathf.Clamp01(Mathf.InverseLerp(r.Min, r.Max, r.Get()));
                float bh = Mathf.Max(2f, Mathf.Round(4f * k));
                var bar = new Rect(Mathf.Round(barR.x), Mathf.Round(box.center.y - bh * 0.5f),
                    Mathf.Round(barR.width), bh);
                SwingInk.Fill(bar, new Color(tc.r, tc.g, tc.b, tc.a * 0.32f));
                SwingInk.Fill(new Rect(bar.x, bar.y, Mathf.Round(bar.width * f), bh), tc);
                float nw = Mathf.Max(4f, Mathf.Round(10f * k));
                float nh = Mathf.Round(30f * k);
                SwingInk.Fill(new Rect(Mathf.Round(bar.x + (bar.width - nw) * f), Mathf.Round(box.center.y - nh * 0.5f), nw, nh), tc);
                float textX = barR.xMax + Mathf.Round(18f * k);
                var tr = new Rect(textX, box.y, valueR.xMax - textX, box.height);
                string tt = Fitted(RealValue(r), 36f, tr.width, out float tf);
                SwingType.Caps(tr, tt, tf, tc, TextAnchor.MiddleRight);
                return;
            }

            // The arrows either side of the value, on the focused row.
            float arrowW = Mathf.Round(15f * k), nudgeZone = Mathf.Round(40f * k);
            if (focus)
            {
                SwingBox.Arrow(new Vector2(valueR.x + nudgeZone - arrowW, box.center.y), Vector2.left, arrowW, tc);
                SwingBox.Arrow(new Vector2(valueR.xMax - nudgeZone + arrowW, box.center.y), Vector2.right, arrowW, tc);
            }
            var seg = new Rect(valueR.x + nudgeZone + 8f * k, box.y, valueR.width - 2 * nudgeZone - 16f * k, box.height);
            // A PENDING value reads as what it is: the new one waiting on its press.
            bool pend = (r == _rScreen && _scrPending >= 0) || (r == _rRes && _resPending >= 0);
            string segS = Fitted(RealValue(r) + (pend ? "  ·  apply" : ""), 36f, seg.width, out float sf);
            SwingType.Caps(seg, segS, sf, tc, TextAnchor.MiddleCenter);
        }

        // How tall the foot is drawn — two lines when the asks can't all fit one.
        float FootTall(float room, float boxH)
        {
            float w = 0f;
            FootAsks(out var a, out var b, out var c);
            if (!a.None) w += SwingGlyph.PromptSize(a).x + 12f * SwingUI.K;
            if (!b.None) w += SwingGlyph.PromptSize(b).x + 12f * SwingUI.K;
            if (!c.None) w += SwingGlyph.PromptSize(c).x + 12f * SwingUI.K;
            // Each prompt takes its width plus a 12k gap; past the room the foot becomes two lines
            // and an 8k gap.
            return w <= room ? boxH : boxH * 2 + 8f * SwingUI.K;
        }

        // The faces this room's foot answers THIS frame — select, back, reset. Shared by the layout, the
        // drawing and the mouse, so the mouse hits exactly the buttons drawn. Reset is offered everywhere
        // but on the door, except in the sandbox while in a room.
        void FootAsks(out SwingAsk a, out SwingAsk b, out SwingAsk c)
        {
            var rows = _rOnDoor ? null : RealRows(_rCat);
            Row cur = _rInRows && rows != null && rows.Count > 0 ? rows[Mathf.Clamp(_sel, 0, rows.Count - 1)] : null;
            string nameSel = _rOnDoor ? "Open" : cur != null && (cur == _rScreen || cur == _rRes) ? "Apply" : "Select";
            // Select is hidden when the focused row is stuck; with no row focused it shows.
            a = cur == null || !Stuck(cur) ? SwingAsk.Accept(nameSel) : default;
            b = SwingAsk.Back(_rInRows ? "Back" : "Close");
            // Reset shows everywhere but the door, and not on the sandbox tab while in a room.
            c = !_rOnDoor && (_rCat != "sandbox" || !SwingNet.InRoom) ? SwingAsk.Press(SwingBtn.Y, "R", "Reset") : default;
        }

        void DrawFoot(RealLay L, List<Row> rows, int n)
        {
            FootAsks(out var a, out var b, out var c);
            float k = L.k, mx = L.foot.xMax;
            float fh = Mathf.Round(64f * k), pill = Mathf.Round(12f * k);
            float y = L.foot.yMax - fh * 0.5f;   // first line: along the foot's bottom
            // Laid from the right edge, so reset sits rightmost and select leftmost; ids must stay
            // in the same order as asks.
            SwingAsk[] asks = { c, b, a };
            int[] ids = { 3, 2, 1 };   // reset, back, select — what RealMouse reads back
            // laid right to left, wrapping up a line when the room runs out
            for (int i = 0; i < asks.Length; i++)
            {
                // Every slot is cleared first, so a prompt hidden this frame can't still be
                // clicked.
                _rPromptR[i] = default;
                _rPromptId[i] = 0;
                if (asks[i].None) continue;
                float w = SwingGlyph.PromptSize(asks[i]).x;
                // When a prompt would cross the foot's left edge it starts a new line one prompt
                // height plus 8k higher, at the right edge again.
                if (mx - w < L.foot.x) { mx = L.foot.xMax; y -= fh + 8f * k; }
                _rPromptR[i] = SwingGlyph.Prompt(new Vector2(Mathf.Round(mx - w * 0.5f), Mathf.Round(y)), asks[i]);
                _rPromptId[i] = ids[i];
                mx -= w + pill;
            }
        }

        // ---- the controls panels: the manifest's inventory ----

        static string PanelDevice => SwingPrompt.Pad ? (SwingPrompt.PlayStation ? "ps" : "xbox") : "keys";

        // Parse the manifest the export wrote: the page size, the page arrows, the panels and their pages
        // per device, then one row per panel.
        void PanelsLoad()
        {
            // Read once; a missing manifest also sets this, so it isn't looked for again.
            if (_pRead) return;
            _pRead = true;
            var tas = Resources.Load<TextAsset>("UI/Controls/manifest");
            if (tas == null) { Debug.LogWarning("[SWING] settings · no controls page in this build"); return; }
            foreach (var ln in tas.text.Split('\n'))
            {
                var f = ln.Split('\t');
                if (f.Length < 2) continue;
                switch (f[0])
                {
                    case "size": _pW = F(f[1]); _pH = F(f[2]); break;
                    case "prev": _pPrev = new Rect(F(f[1]), F(f[2]), F(f[3]), F(f[4])); break;
                    case "next": _pNext = new Rect(F(f[1]), F(f[2]), F(f[3]), F(f[4])); break;
                    case "panel":
                        _pNames.Add(f[1]);
                        _pSubs.Add(f.Length > 2 ? f[2] : "");
                        break;
                    case "page":
                        _pFile[f[1] + "." + f[2] + "." + f[3]] = f[4];
                        // A panel's page count is its highest page index plus one per device, so a
                        // "page ps 2 3" line makes _pCount["ps.2"] at least 4 even if pages 0 to 2
                        // are listed later or never.
                        _pCount[f[1] + "." + f[2]] = Mathf.Max(_pCount.TryGetValue(f[1] + "." + f[2], out var c) ? c : 0, int.Parse(f[3]) + 1);
                        break;
                }
            }
            Resources.UnloadAsset(tas);
            _rPanels.Clear();
            for (int i = 0; i < _pNames.Count; i++)
            {
                // A for-loop variable is shared by every closure made in the loop, so each row
                // captures its own copy; without it every row would open the panel past the last
                // one.
                int idx = i;
                _rPanels.Add(new Row { Type = RowType.Act, Group = RealGroup, Key = "panel." + i,
                    Label = _pNames[i], RealLabel = _pNames[i], About = _pSubs[i], ActText = "View",
                    Act = () => PanelOpen(idx), Unsaved = true, PlayerTab = "controls" });
            }
        }

        /// <summary>
        /// The invariant culture keeps "1.5" parsing the same in every locale.
        /// </summary>
        static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>
        /// 0 when the current device has no pages for this panel.
        /// </summary>
        int PanelPages(int ctx) => _pCount.TryGetValue(PanelDevice + "." + ctx, out var c) ? c : 0;

        /// <summary>
        /// Taking the mouse position now stops the opening frame from counting as a move.
        /// </summary>
        void PanelOpen(int ctx) { _pOpen = true; _pCtx = ctx; _pPage = 0; PanelFetch(); _rMouseWas = MouseNow(); _navX = _navY = 0; }
        void PanelClose() { _pOpen = false; PanelUnload(); _navX = _navY = 0; }

        // Only one page is ever in memory.
        void PanelFetch()
        {
            int pages = PanelPages(_pCtx);
            // With no pages the page is 0 and the file lookup below finds nothing.
            _pPage = Mathf.Clamp(_pPage, 0, Mathf.Max(0, pages - 1));
            string want = _pFile.TryGetValue(PanelDevice + "." + _pCtx + "." + _pPage, out var f) ? f : null;
            if (want == _pLoaded) return;
            PanelUnload();
            // The wanted name is recorded even when the load below fails, so the next fetch of the
            // same page returns early instead of trying the missing file again.
            _pLoaded = want;
            if (want == null) return;
            var tas = Resources.Load<TextAsset>("UI/Controls/" + want);
            if (tas == null) return;
            // Decoded non-readable: the CPU copy is dropped once it's uploaded.
            var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false) { name = want, wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear, anisoLevel = 0, hideFlags = HideFlags.HideAndDontSave };
            // LoadImage resizes the 2×2 placeholder to the image; the second argument drops the
            // CPU copy after upload. On failure the texture is destroyed and _pTex stays null.
            if (tex.LoadImage(tas.bytes, true)) _pTex = tex;
            else Destroy(tex);
            Resources.UnloadAsset(tas);
        }

        void PanelUnload()
        {
            if (_pTex) Destroy(_pTex);
            _pTex = null;
            _pLoaded = null;
        }
    }
}
