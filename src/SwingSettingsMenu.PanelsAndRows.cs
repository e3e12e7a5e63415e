/*
 * Runs a paged help panel and registers the settings menu's rows. PanelLayout places a list of
 * panel names beside a picture, PanelInput turns keys, pad buttons, wheel and clicks into panel
 * and page changes, and PanelDraw paints the list, the picture and a row of prompts. The row
 * builders append Value, Toggle, Seg and Act rows to _rows, and Def, R, RoomOff and Move change
 * whichever row was added last, so they must follow their builder directly. StepRoom holds room
 * rows while SwingNet reports a room, and RoomConditions and ApplyRoomConditions carry room row
 * values as text.
 */
using UnityEngine;
using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using UnityEngine.InputSystem;
using Swing.UnityPort.UI;

namespace Swing.UnityPort {
    public sealed partial class SwingSettingsMenu : MonoBehaviour {
        /// <summary>
        /// On a wide screen (aspect at least 1.45), a 1920x1080 canvas is scaled uniformly and
        /// centred. At 2560x1440, k is 1.333 and the offsets are 0, so the list sits at (64, 64,
        /// 336, 1312). Otherwise the picture alone is fitted inside the screen, minus 24 pixels
        /// across and 90 * SwingUI.K down, and the list rect collapses to zero.
        /// </summary>
        void PanelLayout() {
            float sw = Screen.width, sh = Screen.height;
            _pHasNav = sw / Mathf.Max(1f, sh) >= 1.45f;
            if (_pHasNav) {
                float k = Mathf.Min(sw / 1920f, sh / 1080f);
                float ox = Mathf.Round((sw - 1920f * k) * 0.5f), oy = Mathf.Round((sh - 1080f * k) * 0.5f);
                _pNav = new Rect(ox + 48 * k, oy + 48 * k, 252 * k, 984 * k);
                _pImg = new Rect(ox + 320 * k, oy + 48 * k, _pW * k, _pH * k);
            } else { float k = Mathf.Min((sw - 24) / _pW, (sh - 90 * SwingUI.K) / _pH);
              _pNav = new Rect(0, 0, 0, 0);
              _pImg = new Rect(Mathf.Round((sw - _pW * k) * 0.5f), Mathf.Round(12), _pW * k, _pH * k); }

            float c = _pImg.width / _pW;  // the picture's own layout coordinates
            // The previous and next hotspots are stored in picture units, so they scale and move
            // with the picture.
            _pPrevR = new Rect(_pImg.x + _pPrev.x * c, _pImg.y + _pPrev.y * c, _pPrev.width * c, _pPrev.height * c);
            _pNextR = new Rect(_pImg.x + _pNext.x * c, _pImg.y + _pNext.y * c, _pNext.width * c, _pNext.height * c);
        }
        /// <summary>
        /// Rows are 37.5 canvas units tall until the names no longer fit in 874 units. With 30
        /// names each row shrinks to 874 / 30 ≈ 29.1, and the result is then scaled by the list's
        /// height over 984.
        /// </summary>
        float PanelNavRow {
            get {
                int n = _pNames.Count;
                if (n <= 0) return 1f;
                const float Pitch = 37.5f, Band = 874f;
                return Mathf.Min(Pitch, Band / n) * (_pNav.height / 984f);
            }
        }
        /// <summary>
        /// Rows stack from 96 canvas units below the list's top, inset 18 units on each side.
        /// </summary>
        Rect PanelNavRect(int i) {
            float k = _pNav.height / 984f;
            return new Rect(_pNav.x + 18 * k, _pNav.y + 96 * k + i * PanelNavRow,
                            _pNav.width - 36 * k, PanelNavRow);
        }
        void PanelInput(Keyboard kb, Gamepad gp, Mouse ms) {
            PanelFetch();
            PanelLayout();
            int n = _pNames.Count;
            bool go = Nav(kb, gp, out int dy, out int dx, out _);
            // Up and down wrap around: with 4 panels, -1 from panel 0 gives (0 - 1 + 4) % 4 = 3.
            // Choosing a panel always reopens it at page 0.
            if (go && dy != 0 && n > 0) { _pCtx = (_pCtx + dy + n) % n; _pPage = 0; }
            // This method only steps _pPage up or down and applies no bound to it.
            if (go && dx != 0) _pPage += dx;
            // LB/RB turns the panel's page.
            if (gp != null && gp.leftShoulder.wasPressedThisFrame) _pPage--;
            if (gp != null && gp.rightShoulder.wasPressedThisFrame) _pPage++;
            if ((kb != null && kb.backspaceKey.wasPressedThisFrame) || (gp != null && gp.buttonEast.wasPressedThisFrame)) { PanelClose(); return; }
            if (ms != null) { var m = MouseNow();
                if (ms.rightButton.wasPressedThisFrame) { PanelClose(); return; }
                // Each frame with wheel movement turns exactly one page, whatever the amount: up
                // goes back, down goes forward.
                float w = ms.scroll.ReadValue().y; if (Mathf.Abs(w) > 0.01f) _pPage += w > 0 ? -1 : 1;
                if (ms.leftButton.wasPressedThisFrame) {
                    // The back prompt is tested before the pager hotspots, and list rows only when
                    // the list is shown. _pBackR is set by PanelDraw, so a click can only hit it
                    // after a draw.
                    if (_pBackR.Contains(m)) { PanelClose(); return; }
                    if (_pPrevR.Contains(m)) _pPage--; else if (_pNextR.Contains(m)) _pPage++;
                    else if (_pHasNav) for (int i = 0; i < n; i = i + 1) if (PanelNavRect(i).Contains(m)) { _pCtx = i; _pPage = 0; break; }
                }
                _rMouseWas = m; }
            PanelFetch();
        }
        /// <summary>
        /// PanelDraw recomputes the layout itself, so it stays right when the screen size changes
        /// between input and drawing.
        /// </summary>
        void PanelDraw() {
            PanelLayout();
            float k = SwingUI.K, sw = Screen.width, sh = Screen.height;
            if (_pHasNav) {
                float k2 = _pNav.height / 984f;
                SwingBox.Frame();
                SwingBox.Draw(_pNav, 1f, false);
                SwingType.Caps(new Rect(_pNav.x + 22 * k2, _pNav.y + 18 * k2, _pNav.width - 44 * k2, 66 * k2),
                               "CONTROLS", 60 * k2 / k, SwingUI.White, TextAnchor.MiddleLeft);
                SwingInk.Fill(new Rect(_pNav.x + 18 * k2, _pNav.y + 88 * k2, _pNav.width - 36 * k2, Mathf.Max(1f, 2f * k2)), SwingUI.White);
                for (int i = 0; i < _pNames.Count; i = i + 1) { var r = PanelNavRect(i); bool on = i == _pCtx;
                    if (on) SwingInk.Fill(SwingBox.Snap(r), SwingUI.Paper);
                    SwingType.Caps(new Rect(r.x + 10 * k2, r.y, r.width - 12 * k2, r.height), _pNames[i],
                                   Mathf.Min(27f, PanelNavRow / k2 * 0.76f) * k2 / k,
                                   on ? SwingUI.Black : SwingUI.White, TextAnchor.MiddleLeft); }
            }
            if (_pTex) GUI.DrawTexture(_pImg, _pTex);
            // The pager prompts show only when the panel has more than one page.
            bool paged = PanelPages(_pCtx) > 1;
            var icBack = SwingAsk.Back("Back");
            var icNav  = SwingAsk.Either(SwingBtn.DPadUp,   SwingBtn.DPadDown,
                                         "UP", "DOWN", "Panel", SwingGesture.Press);
            var icPage = paged ? SwingAsk.Either(SwingBtn.LB, SwingBtn.RB, "LEFT", "RIGHT", "Page", SwingGesture.Press) : default;
            float wNav = SwingGlyph.PromptSize(icNav).x, wPage = icPage.None ? 0 : SwingGlyph.PromptSize(icPage).x, wBack = SwingGlyph.PromptSize(icBack).x;
            float gap = Mathf.Round(10 * k), y = Mathf.Round(64 * k);
            // With the list shown, the prompts centre under picture x 439 and sit near picture y
            // 954. Without it they centre on the screen just below the picture, and either way
            // they are kept above the screen's bottom edge.
            float cx = _pHasNav ? _pImg.x + 439 * (_pImg.width / _pW) : sw * 0.5f;
            float by = Mathf.Min(sh - y * 0.5f - 6, _pHasNav ? _pImg.y + 954 * (_pImg.width / _pW) : _pImg.yMax + y * 0.5f + 6);
            // Two prompts need one gap and three need two. The left edge is clamped to 6 pixels so
            // a wide row is not cut off.
            float totalW = wNav + wPage + wBack + gap * (icPage.None ? 1 : 2);
            float left = Mathf.Max(6, cx - totalW * 0.5f);
            SwingGlyph.Prompt(new Vector2(left + wNav * 0.5f, by), icNav); left += wNav + gap;
            if (!icPage.None) { SwingGlyph.Prompt(new Vector2(left + wPage * 0.5f, by), icPage); left += wPage + gap; }
            _pBackR = SwingGlyph.Prompt(new Vector2(left + wBack * 0.5f, by), icBack);
        }
        // The editor is this port's debug build.
        public static bool Developer { get {
            // Outside the editor this is always false. In the editor, DoorKept is read once and
            // the result is cached in _door.
            if (!Application.isEditor) return false;
            if (!_doorRead) { _doorRead = true; _door = DoorKept; }
            return _door;
        } }
        static bool DoorKept { get { return false; } set { } }
        /// <summary>
        /// Outside the editor, a row with no PlayerTab counts as locked.
        /// </summary>
        static bool Locked(Row r) => !Application.isEditor && r.PlayerTab == null;
        int TabCount => Groups.GetLength(0);
        string TabId(int i) => Groups[i, 0];
        /// <summary>
        /// Groups holds the id in column 0 and the label in column 1. An unknown id is returned as
        /// its own label.
        /// </summary>
        static string TabLabel(string id) { for (int i = 0; i < Groups.GetLength(0); i++) if (Groups[i, 0] == id) return Groups[i, 1]; return id; }

        bool TabShown(string id) {
            for (int i = 0; i < TabCount; i++) if (TabId(i) == id) return true;
            return false; }
        /// <summary>
        /// Switching also clears the selection, the scroll and the cached visible list, and falls
        /// back to the "game" tab if the current one is no longer listed.
        /// </summary>
        void SetDoor(bool on) {
            if (!Application.isEditor) return;
            _door = on; _doorRead = true; DoorKept = on;
            if (!TabShown(_group)) _group = "game";
            _scroll = Vector2.zero; _sel = 0; _selScrolled = -1; _visible = null; RealReset();
            Debug.Log("[SWING] settings · " + (on ? "through the door" : "back on the real menu"));
        }
        /// <summary>
        /// Returns the name of the last mark whose threshold is at or below v. Values below every
        /// threshold get the first mark's name.
        /// </summary>
        static string TodName(float v) {
            string s = TodMarks[0].Item2;
            foreach (var m in TodMarks) { if (v >= m.Item1) s = m.Item2; }
            return s; }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Spawn() {
            if (FindAnyObjectByType<SwingSettingsMenu>()) return;
            var go = new GameObject("~SwingSettingsMenu") { hideFlags = HideFlags.HideAndDontSave };
            DontDestroyOnLoad(go); go.AddComponent<SwingSettingsMenu>();
        }
        void Resolve() {
            // Only missing or destroyed references are looked up again, and contacts come from the
            // rig once it is found.
            if (!motor) motor = FindAnyObjectByType<SwingPlayerMotor>();
            if (!rig) rig = FindAnyObjectByType<SwingProceduralRig>();
            if (!web) web = FindAnyObjectByType<SwingWebSystem>();
            if (!webThrow) webThrow = FindAnyObjectByType<SwingWebThrow>();
            if (contacts == null && rig) contacts = rig.WallContacts;
            if (!cam) cam = FindAnyObjectByType<SwingCameraRig>();
            if (!input) input = FindAnyObjectByType<SwingInput>();
            if (!postfx) postfx = FindAnyObjectByType<SwingPostFX>();
            if (!tod) tod = FindAnyObjectByType<SwingTimeOfDay>();
        }
        void S(string g, object target, string field, string label,
               float min, float max, float step, bool metre = false) {
            var r = new Row { Type = RowType.Value, Group = g, Label = label, Key = field,
                              Min = min, Max = max, Step = step };
            // For Unity objects the test uses Unity's destroyed-object check, not just a null
            // check.
            bool alive = (target is UnityEngine.Object && (UnityEngine.Object)target) || (!(target is UnityEngine.Object) && target != null);
            FieldInfo fi = alive
                           ? target.GetType().GetField(field, BindingFlags.Public | BindingFlags.Instance)
                           : null;
            // The row stays unbacked if the target is gone or lacks a public float field of that
            // name. Its Missing text tells a missing field apart from a missing component.
            if (fi == null || fi.FieldType != typeof(float)) {
                // A missing component or field leaves the row unbacked.
                r.Backed = false; r.Missing = alive
                    ? "field missing" : "component missing";
                r.Get = () => min; r.Set = _ => { }; r.Default = min;
            } else {
                // With metre set, the menu shows field * U and writes the entered value / U back.
                // Default is the live value read when the row is registered.
                float scale = metre ? U : 1f;
                object t = target;
                r.Get = () => (float)fi.GetValue(t) * scale;
                r.Set = v => fi.SetValue(t, v / scale);
                r.Default = r.Get();
            }
            _rows.Add(r);
        }
        void V(string g, string label, float min, float max, float step,
               Func<float> get, Action<float> set, Func<float, string> fmt = null) {
            // A computed field: no component is left to go missing.
            var r = new Row { Type = RowType.Value, Group = g, Label = label, Key = label,
                              Min = min, Max = max, Step = step, Get = get, Set = set, Fmt = fmt };
            r.Default = get();
            _rows.Add(r);
        }
        void T(string g, string label, Func<bool> get, Action<bool> set) {
            var r = new Row { Type = RowType.Toggle, Group = g, Label = label, Key = label,
                              Get = () => get() ? 1f : 0f, Set = v => set(v > 0.5f) };
            r.Default = r.Get();
            _rows.Add(r);
        }
        void G(string g, string label, string[] opts, Func<int> get, Action<int> set) {
            _rows.Add(new Row { Type = RowType.Seg, Group = g, Label = label, Key = label,
                                Opts = opts, GetOpt = get, SetOpt = set, Default = get() });
        }
        /// <summary>
        /// Def replaces the default of the last row added.
        /// </summary>
        void Def(float v) { if (_rows.Count > 0) _rows[_rows.Count - 1].Default = v; }

        static bool RoomDevOff => SwingNet.InRoom && !Application.isEditor;
        void R(string id) {
            if (_rows.Count == 0) return;
            var r = _rows[_rows.Count - 1];
            // The last row joins _roomRows under this id, and a repeated id replaces the earlier
            // row.
            r.RoomNote = "set by the room"; r.RoomId = id; _roomRows[id] = r;
        }
        void RoomOff() { if (_rows.Count > 0) _rows[_rows.Count - 1].RoomNote = "off in a room"; }
        static bool Held(Row r) => r.RoomNote != null && SwingNet.InRoom;
        /// <summary>
        /// A Seg row reports its option index. A row with no getter reports 0.
        /// </summary>
        static float ValueOf(Row r) => r.Type == RowType.Seg ? (r.GetOpt != null ? r.GetOpt() : 0) : (r.Get != null ? r.Get() : 0);
        static void Put(Row r, float v) {
            if (r.Type == RowType.Seg) r.SetOpt?.Invoke(Mathf.RoundToInt(v));
            else r.Set?.Invoke(v);
        }
        /// <summary>
        /// StepRoom acts only when SwingNet.InRoom changes. On entering a room, backed rows that
        /// are saved and not actions have their values kept if they carry a room id. Developer rows
        /// are kept too, but only outside the editor, and they are reset to their defaults when
        /// they differ by more than 0.0001. On leaving, each kept value is written back.
        /// </summary>
        void StepRoom() {
            bool on = SwingNet.InRoom;
            if (on == _roomWas) return;
            _roomWas = on;
            if (on) {
                _roomKept.Clear();
                for (int i = 0; i < _rows.Count; i++) { var row = _rows[i];
                    if (!row.Backed || row.Unsaved || row.Type == RowType.Act) continue;
                    bool dev = RoomDevOff && row.PlayerTab == null;
                    if (!dev && row.RoomId == null) continue;
                    else _roomKept[row] = ValueOf(row);
                    if (dev && Mathf.Abs(ValueOf(row) - row.Default) > 0.0001f) Put(row, row.Default);
                }
                if (!TabShown(_group)) _group = "game";
                Debug.Log("[SWING] settings · in a room: " + _roomKept.Count + " rows held for it"
                    + (Application.isEditor ? " (the Editor keeps its developer rows)" : ", developer rows at their defaults"));
            } else {
                foreach (var kv in _roomKept) if (Mathf.Abs(ValueOf(kv.Key) - kv.Value) > 0.0001f) Put(kv.Key, kv.Value);
                _roomKept.Clear();
                if (!TabShown(_group)) _group = "game";
                Debug.Log("[SWING] settings · out of the room: his own values back");
            }
            _visible = null;
        }
        /// <summary>
        /// Nothing happens until the menu has built its rows.
        /// </summary>
        public static void RoomDoorNow() { if (Instance != null && Instance._built) Instance.StepRoom(); }
        // Every room row as "key=milli".
        public static string RoomConditions() {
            if (Instance == null) return "";
            var z = new StringBuilder(256);
            foreach (var kv in Instance._roomRows) {
                if (kv.Key.StartsWith("tod", StringComparison.Ordinal)) continue;
                if (!kv.Value.Backed) continue;
                if (z.Length > 0) z.Append('|');
                z.Append(kv.Key).Append('=').Append(Mathf.RoundToInt(ValueOf(kv.Value) * 1000f).ToString(CultureInfo.InvariantCulture));
            }
            return z.ToString();
        }
        public static void ApplyRoomConditions(string c) {
            // Text over 2000 characters is ignored. Entries with no key, an unknown key or a value
            // that is not an integer are skipped.
            if (Instance == null || string.IsNullOrEmpty(c) || c.Length > 2000) return;
            foreach (var p in c.Split(new[] { '|' })) {
                int i = p.IndexOf('=');
                if (i <= 0 || !Instance._roomRows.TryGetValue(p.Substring(0, i), out var r)) continue;
                if (!int.TryParse(p.Substring(i + 1), System.Globalization.NumberStyles.Integer, CultureInfo.InvariantCulture, out int m)) continue;
                float v = m * 0.001f;
                // Values are clamped to the row's range, toggles snap to 0 or 1, and Seg indices
                // are rounded and clamped. For a three-option row, 2400 gives 2.4, which becomes
                // 2.
                if (r.Type == RowType.Value) v = Mathf.Clamp(v, r.Min, r.Max);
                else if (r.Type == RowType.Toggle) v = v > 0.5f ? 1f : 0f;
                else if (r.Type == RowType.Seg) v = Mathf.Clamp(Mathf.RoundToInt(v), 0, r.Opts != null ? r.Opts.Length - 1 : 0);
                if (Mathf.Abs(ValueOf(r) - v) > 0.001f) Put(r, v);
            }
        }
        /// <summary>
        /// Move sets DevTab on the last row added.
        /// </summary>
        void Move(string tab) { if (_rows.Count > 0) _rows[_rows.Count - 1].DevTab = tab; }
        /// <summary>
        /// Prints 3 as "+3 dB" and 0 as "0 dB". A negative value keeps its own minus sign.
        /// </summary>
        static string Db(float v) { return (v > 0 ? "+" : "") + v.ToString("0") + " dB"; }
        void A(string g, string label, string text, Action act) {
            _rows.Add(new Row { Type = RowType.Act, Group = g, Label = label, Key = label, ActText = text, Act = act });
        }
        /// <summary>
        /// A placeholder row for a system that is not present, reading min and ignoring writes.
        /// </summary>
        void Absent(string g, string label, float min, float max, float step, string key) {
            _rows.Add(new Row { Type = RowType.Value, Group = g, Label = label, Key = key,
                                Min = min, Max = max, Step = step,
                                Backed = false, Missing = "no system",
                                Get = () => min, Set = _ => {}, Default = min });
        }
    }
}
