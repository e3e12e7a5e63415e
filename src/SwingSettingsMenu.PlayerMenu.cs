using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Swing.UnityPort
{
    public sealed partial class SwingSettingsMenu : MonoBehaviour
    {
        private void RealReset()
        {
            RealCatsNow();
            _rCat = "game";
            _rOnDoor = false;
            _rInRows = false;
            _sel = 0;
            _rScroll = _rScrollTo = 0f;
            _rFollowed = -1;
            _rDrag = null;
            _askOn = false;
            _pOpen = false;
            _scrPending = _resPending = -1;
            // The mouse position is recorded so that a pointer that has not moved does not pick a
            // row as the menu opens.
            _rMouseWas = MouseNow();
        }

        // The menu went away. Anything half-done by then must not be left
        // dangling — an open confirm, a panel still open, a pending
        // screen-size change — or the next open starts in the middle of it.
        private void RealClosed()
        {
            if (_askOn && _askNo != null)
            {
                // The callback is taken and cleared before it runs, so it can never run twice even
                // if it leads back here.
                Action no = _askNo;
                _askOn = false; _askNo = null;
                no();   // same as backing out of it, so nothing is dropped
            }
            // This also covers a question with no No action, such as the reset confirm.
            _askOn = false;
            _pOpen = false;
            _rDrag = null;
            _scrPending = _resPending = -1;
            PanelUnload();
        }

        // ------------------------------------------------------------------
        //  What the door lists
        // ------------------------------------------------------------------
        private static bool Playing { get { return SwingHomeScreen.Chosen != SwingHomeScreen.Mode.None && !SwingHomeScreen.Active; } }

        // The Sandbox tab exists only while a sandbox is being played outside
        // a story level.
        private static bool SandboxShown { get { return SwingHomeScreen.Chosen == SwingHomeScreen.Mode.Sandbox && Playing && !SwingSaveGame.InStory; } }

        private void RealCatsNow()
        {
            _rCats.Clear();
            for (int i = 0; i < Cats.GetLength(0); i++)
            {
                string cat = Cats[i, 0];
                // Sandbox is listed while in a room, or while SandboxShown holds.
                if (cat == "sandbox" && !SwingNet.InRoom && !SandboxShown) continue;
                _rCats.Add(cat);
            }
            // If the current category has just disappeared, the page returns to the top of Game.
            if (_rCats.IndexOf(_rCat) < 0)
            {
                _rCat = "game"; _sel = 0;
                _rInRows = false; _rScroll = _rScrollTo = 0f;
            }
            // Cached row lists depend on whether a room is joined, so they are dropped when that
            // flips.
            if (_rListsRoom != SwingNet.InRoom) { _rListsRoom = SwingNet.InRoom; _rLists.Clear(); }
        }

        // ROOM is what the sandbox category is called once you are hosting or
        // in one.
        private static string CatLabel(string id)
        {
            if (id == "sandbox" && SwingNet.InRoom) return "ROOM";
            for (int i = 0; i < Cats.GetLength(0); i++)
            {
                if (Cats[i, 0] == id) return Cats[i, 1];
            }
            return id;
        }

        private static string CatAbout(string id)
        {
            if (id == "sandbox" && SwingNet.InRoom) return RoomAbout;
            for (int i = 0; i < Cats.GetLength(0); i++)
            {
                if (Cats[i, 0] == id) return Cats[i, 2];
            }
            return "";
        }

        private List<Row> RealRows(string cat)
        {
            List<Row> kept;
            // Lists are built once per category and kept until _rLists is cleared.
            if (_rLists.TryGetValue(cat, out kept)) return kept;

            kept = new List<Row>(32);
            bool room = cat == "sandbox" && SwingNet.InRoom;
            // Stops at the shorter of the two lists so that i indexes both.
            for (int i = 0; i < Table.Length && i < _rTableRows.Count; i++)
            {
                Row r = _rTableRows[i];
                if (r == null) continue;
                // While in a room Sandbox shows only what the room has a place
                // for; outside one it shows the rows the table places there.
                if (room ? r.RoomId != null && r.RoomId != "tod2"
                         : Table[i].Cat == cat)
                    kept.Add(r);
            }
            // Controls also carries the mapping panels.
            if (cat == "controls")
            {
                PanelsLoad();
                kept.AddRange(_rPanels);
            }
            _rLists[cat] = kept;
            return kept;
        }

        private Row Last { get { return _rows[_rows.Count - 1]; } }
        private Row Find(string key)
        {
            for (int i = 0; i < _rows.Count; i++)
            {
                // Keys are matched as "group.key".
                if (_rows[i].Group + "." + _rows[i].Key == key) return _rows[i];
            }
            return null;
        }

        // ------------------------------------------------------------------
        //  Building — the rows that exist now, under their plain names
        // ------------------------------------------------------------------
        // Every setting this build has, in the order it should read in.
        // Placed into its category by the table.
        private void BuildReal()
        {
            // Mouse sensitivity — a plain percentage of SwingInput's own
            // scale.
            V(RealGroup, "mouse sensitivity", 25f, 300f, 5f,
              () => Mathf.Round(SwingInput.MouseScale * 100f),
              v => SwingInput.MouseScale = v / 100f,
              v => Mathf.Round(v).ToString() + "%");
            Def(100f);
            T(RealGroup, "vibration",
              () => SwingRumble.Enabled,
              v => SwingRumble.Enabled = v);
            Def(1f);

            // Greyed, not hidden, where switching has no effect.
            G(RealGroup, "screen mode", ScreenNames,
              () => _scrPending >= 0 ? _scrPending : ScreenIndex(Screen.fullScreenMode),
              i => _scrPending = i);
            // The row shows the pending choice until it is applied; ScreenSave stores it under its
            // own keys.
            _rScreen = Last;
            _rScreen.Unsaved = true;
            _rScreen.Greyed = ScreenGrey;
            G(RealGroup, "resolution", new[] { "" },
              () => _resPending >= 0 ? _resPending : ResIndexNow(),
              i => _resPending = i);
            _rRes = Last;
            _rRes.Unsaved = true;
            _rRes.Greyed = ScreenGrey;
            V(RealGroup, "brightness", 50f, 150f, 5f,
              () => Mathf.Round(SwingBrightness.Level * 100f),
              v => SwingBrightness.Level = v / 100f,
              v => Mathf.Round(v).ToString() + "%");
            Def(100f);
            T(RealGroup, "vsync",
              () => QualitySettings.vSyncCount > 0,
              v => QualitySettings.vSyncCount = v ? 1 : 0);
            _rVsync = Last;
            _rVsync.LoadLast = true;
            G(RealGroup, "frame limit", FrameNames,
              FrameIndex,
              i => Application.targetFrameRate =
                       FrameRates[Mathf.Clamp(i, 0, FrameRates.Length - 1)]);
            _rFrame = Last;
            _rFrame.LoadLast = true;
            G(RealGroup, "quality", QualityNames, () => _quality, SetQualityRow);
            _rQuality = Last;
            _rQuality.LoadLast = true;
            // 2 is High.
            _rQuality.Default = 2f;
            V(RealGroup, "effects", 0f, 150f, 5f,
              () => Mathf.Round(SwingSfx.Effects * 100f),
              v => SwingSfx.Effects = v / 100f, v => Mathf.Round(v).ToString() + "%");
            // A change of either of these two that came from the rows
            // themselves, not from the quality row following them, is what the
            // quality row then reports.
            void Watch(Row r) { if (r == null) return; Action<float> set = r.Set; r.Set = v => { set(v); QualityTouched(); }; }
            Def(100f);
            // Placement comes from the table.
            _rTableRows.Clear(); _rLists.Clear();
            foreach (Line entry in Table)
            {
                Row r = Find(entry.Key);
                // A null is added too, so index i here always matches Table[i]; RealRows depends
                // on that pairing.
                _rTableRows.Add(r);
                if (r == null)
                {
                    if (Application.platform != RuntimePlatform.WebGLPlayer)
                        Debug.LogWarning("[SWING] settings · the table names a row that isn't there: " + entry.Key);
                    continue;
                }
                // A "room" entry leaves the row's player tab as it is.
                if (entry.Cat != "room") r.PlayerTab = entry.Cat;
                r.RealLabel = entry.Label;
                r.About = entry.About;
                r.Ask = entry.Ask;
                r.RealFmt = entry.Fmt;
            }
            // Kept for the quality row's own steps.
            _rRender = Find("game.render scale · 1.0 = full");
            _rShadow = Find("perf.shadow distance");
            // This has to follow the Find calls above; a row that wasn't found is skipped inside
            // Watch.
            Watch(_rRender);
            Watch(_rShadow);
        }

        // Called right after Load() has put every saved value back. The two
        // rows whose default is what the game launched with (vsync, frame
        // limit) take that default first, then their saved value.
        private void RealAfterLoad()
        {
            string k;
            if (_rVsync != null)
            {
                // The default is read before the saved value is applied, so it is whatever the
                // game launched with.
                _rVsync.Default = _rVsync.Get();
                k = "swingCfg.real.vsync";
                if (PlayerPrefs.HasKey(k)) _rVsync.Set(PlayerPrefs.GetFloat(k));
            }
            if (_rFrame != null)
            {
                _rFrame.Default = FrameIndex();
                k = "swingCfg.real.frame limit";
                if (PlayerPrefs.HasKey(k)) _rFrame.SetOpt(Mathf.RoundToInt(PlayerPrefs.GetFloat(k)));
            }
            // The quality setting is read after every other graphics row; with
            // nothing saved it is worked out from what those came to.
            k = "swingCfg.real.quality";
            _quality = PlayerPrefs.HasKey(k) ? Mathf.Clamp(Mathf.RoundToInt(PlayerPrefs.GetFloat(k)), 0, 3) : MatchQuality();
            _qLoaded = true;
            // High and Custom leave the extra rows at their loaded values; only Low and Medium
            // override them.
            if (_quality == 0 || _quality == 1) QualityExtrasOn(_quality);
            ScreenLoad();
        }

        // The render scale and shadow distance a quality preset stands for;
        // High is the rows' own defaults.
        private float QualityRender(int q) { switch (q)
        {
            case 1:  return 0.85f;
            case 0:  return 0.7f;
            default: return _rRender != null ? _rRender.Default : 1f;
        } }
        private float QualityShadow(int q) { switch (q)
        {
            case 1:  return 250f;
            case 0:  return 100f;
            default: return _rShadow != null ? _rShadow.Default : 500f;
        } }

        // Whichever preset the two rows are on, or Custom when they are none
        // of them. Compared with a tolerance, because the values are floats.
        private int MatchQuality()
        {
            // Without both rows there is nothing to compare, so the result is High.
            if (_rRender == null || _rShadow == null) return 2;
            float r = _rRender.Get(), s = _rShadow.Get();
            // The presets are tried from High down, so High wins if two presets ever coincide. For
            // example, 0.85 and 250 is Medium, while 0.85 and 300 is Custom (3).
            for (int q = 2; q >= 0; q--)
                if (Mathf.Abs(r - QualityRender(q)) < 0.001f && Mathf.Abs(s - QualityShadow(q)) < 0.01f) return q;
            return 3;
        }

        // Moving this row moves the two it summarises; moving either of those
        // afterwards says so in this row.
        private void SetQualityRow(int i)
        {
            if (!_qLoaded) { _quality = i; return; }   // a load's clamp, not a choice
            // Custom cannot be applied as a preset. Landing on it from High moves on to Low (2 → 3
            // → 0); from anywhere else it goes to High.
            if (i == 3) i = _quality == 2 ? 0 : 2;
            _quality = i;
            // While the preset moves the two watched rows, their QualityTouched calls are ignored.
            // Otherwise the state halfway through, with render scale set and shadows not yet,
            // would read as Custom.
            _qApplying = true;
            if (_rRender != null)
            {
                _rRender.Set(QualityRender(i));
                // On High the saved value is dropped, because the rows' own defaults are what High
                // stands for.
                if (i == 2) ClearPref(_rRender); else SavePref(_rRender);
            }
            if (_rShadow != null)
            {
                _rShadow.Set(QualityShadow(i));
                if (i == 2) ClearPref(_rShadow); else SavePref(_rShadow);
            }
            _qApplying = false;
            QualityExtrasOn(i);
        }

        // Low and Medium also turn down the extra rows the preset covers.
        // Their own value is kept for going back to on High or Custom.
        private void QualityExtrasOn(int q)
        {
            foreach (var pair in QualityExtras)
            {
                Row r = Find(pair.Item1);
                if (r == null || !r.Backed) continue;
                if (q == 0 || q == 1)
                {
                    // Only the first value is kept, so going from Low to Medium never overwrites
                    // the player's own value with the Low one.
                    if (!_qKept.ContainsKey(r)) _qKept[r] = ValueOf(r);
                    Put(r, q == 0 ? pair.Item2 : pair.Item3);
                }
                else if (_qKept.TryGetValue(r, out float back))
                {
                    Put(r, back);
                    _qKept.Remove(r);
                }
            }
        }

        private void QualityTouched()
        {
            // Ignored during load and while a preset is being applied; only a change the player
            // makes to the rows themselves counts.
            if (!_qLoaded || _qApplying || _rQuality == null) return;
            int now = MatchQuality();
            if (now == _quality) return;
            // Saved so that the next load reads the derived preset, and the extras follow the new
            // state at once.
            _quality = now; QualityExtrasOn(now); SavePref(_rQuality);
        }

        // Index into FrameNames; anything not in the list reads back as
        // uncapped.
        private static int FrameIndex()
        {
            // Index 0 is never matched here; it is only the fallback.
            for (int i = 1; i < FrameRates.Length; i++)
                if (Application.targetFrameRate == FrameRates[i]) return i;
            return 0;
        }

        // --------------------------------------------------------------
        //  Screen mode and resolution, as rows in the list
        // --------------------------------------------------------------
        // In the editor neither of these does anything a player could see, so
        // the rows say so.
        static string ScreenGrey() { return Application.isEditor ? "Works in the built game" : null; }

        static bool Mac { get { return Application.platform == RuntimePlatform.OSXPlayer
                                    || Application.platform == RuntimePlatform.OSXEditor; } }

        static FullScreenMode ModeFor(int i)
        {
            if (i == 2) return FullScreenMode.Windowed;
            // Index 0 is exclusive full screen and index 1 is borderless. On a Mac, 0 is
            // borderless and 1 is a maximised window. Index 2 is always windowed.
            return Mac ? (i == 0 ? FullScreenMode.FullScreenWindow : FullScreenMode.MaximizedWindow)
                       : (i == 0 ? FullScreenMode.ExclusiveFullScreen : FullScreenMode.FullScreenWindow);
        }
        static int ScreenIndex(FullScreenMode m)
        {
            if (m == FullScreenMode.Windowed) return 2;
            // This is the inverse of ModeFor. Any other mode folds onto 0 or 1, such as exclusive
            // on a Mac or maximised elsewhere.
            if (Mac) return m == FullScreenMode.MaximizedWindow ? 1 : 0;
            return m == FullScreenMode.ExclusiveFullScreen ? 0 : 1;
        }

        static Vector2Int NativeRes { get { return new Vector2Int(Display.main.systemWidth, Display.main.systemHeight); } }

        // The resolutions this machine reports, plus the display's own and the
        // current one.
        void ResScan()
        {
            _res.Clear();
            foreach (Resolution x in Screen.resolutions) AddResolution(x.width, x.height);
            AddResolution(NativeRes.x, NativeRes.y);
            AddResolution(Screen.width, Screen.height);
            // Sorted by width, then height: 1280 × 720, then 1280 × 1024, then 1920 × 1080.
            _res.Sort((a, b) => a.x == b.x ? a.y.CompareTo(b.y) : a.x.CompareTo(b.x));
            if (_rRes == null) return;
            var names = new string[_res.Count];
            for (int i = 0; i < _res.Count; i++) names[i] = _res[i].x + " × " + _res[i].y;
            // With no sizes reported there is still one blank option, so the row never has zero
            // options.
            _rRes.Opts = names.Length > 0 ? names : new[] { "" };
        }

        int ResIndexNow()
        {
            int i = _res.IndexOf(new Vector2Int(Screen.width, Screen.height));
            // A size missing from the list reads as the first entry.
            return i < 0 ? 0 : i;
        }

        bool ScreenPending { get { return _scrPending >= 0 || _resPending >= 0; } }

        void ScreenApply()
        {
            if (!ScreenPending || Application.isEditor) return;
            int i = _scrPending >= 0 ? _scrPending : ScreenIndex(Screen.fullScreenMode);
            Vector2Int want = _resPending >= 0 && _resPending < _res.Count
                ? _res[_resPending] : new Vector2Int(Screen.width, Screen.height);
            // Pending values are cleared before the question, so the rows read the live screen
            // again and a second apply does nothing.
            _scrPending = _resPending = -1;
            // Only a real change is worth the question.
            if (ModeFor(i) == Screen.fullScreenMode && want.x == Screen.width && want.y == Screen.height) return;
            _keepMode = ScreenIndex(Screen.fullScreenMode);
            _keepW = Screen.width; _keepH = Screen.height;
            // The old mode and size were recorded just above, before this call, so ScreenRevert
            // can put them back if the question ends in No.
            Screen.SetResolution(want.x, want.y, ModeFor(i));
            Debug.Log("[SWING] settings · screen " + want.x + "x" + want.y + " " + ModeFor(i));
            // The 12-second countdown ends in ScreenRevert, so a mode or size the player cannot
            // see or reach undoes itself without any input.
            Ask("Keep this?", null,
                () => ScreenSave(i, want),
                ScreenRevert, "Keep", "Go back", 12f);
            // Ask always starts on No, so Keep is selected after the call rather than inside it.
            _askSel = 0;   // keep is the thing you came here for and the timer is running
        }

        void ScreenSave(int m, Vector2Int r)
        {
            PlayerPrefs.SetFloat(ModeKey, m);
            PlayerPrefs.SetInt(WKey, r.x);
            PlayerPrefs.SetInt(HKey, r.y);
            PlayerPrefs.Save();
            // Rescanned because the list includes the current size.
            ResScan();
        }

        // The question went away without keep — back to the mode and size
        // from before the change.
        void ScreenRevert()
        {
            Screen.SetResolution(_keepW, _keepH, ModeFor(_keepMode));
            ResScan();
        }

        // Launch. Puts back the saved mode and size; a size this display can
        // no longer do is replaced by the display's own.
        void ScreenLoad()
        {
            ResScan();
            // The editor never changes the screen, and with nothing saved the launch state is left
            // alone.
            if (Application.isEditor || (!PlayerPrefs.HasKey(ModeKey) && !PlayerPrefs.HasKey(WKey))) return;
            // The mode is saved as a float and clamped to 0–2. With only a size saved, the current
            // mode is kept.
            int m = PlayerPrefs.HasKey(ModeKey) ? Mathf.Clamp(Mathf.RoundToInt(PlayerPrefs.GetFloat(ModeKey)), 0, 2)
                                                : ScreenIndex(Screen.fullScreenMode);
            int w = PlayerPrefs.GetInt(WKey, Screen.width), h = PlayerPrefs.GetInt(HKey, Screen.height);
            // A size below 640 × 480, or one the display no longer lists, falls back to the native
            // size. For example, a saved 2560 × 1440 on a screen without it becomes the display's
            // own size.
            if (w < 640 || h < 480 || !_res.Contains(new Vector2Int(w, h))) { w = NativeRes.x; h = NativeRes.y; }
            // SetResolution runs only when the mode or size actually differs.
            if (ModeFor(m) != Screen.fullScreenMode || w != Screen.width || h != Screen.height)
                Screen.SetResolution(w, h, ModeFor(m));
        }

        // Back to how the game came — on the Graphics page itself and on ALL,
        // never anywhere else. A saved screen setting is dropped and the
        // display goes back to borderless full screen at its own size.
        void RealAfterReset(string cat)
        {
            // A null category means ALL.
            if (cat != null && cat != "graphics") return;
            // Read before the deletes, so the screen is moved only if a setting had been saved.
            bool was = PlayerPrefs.HasKey(ModeKey) || PlayerPrefs.HasKey(WKey);
            PlayerPrefs.DeleteKey(ModeKey);
            PlayerPrefs.DeleteKey(WKey);
            PlayerPrefs.DeleteKey(HKey);
            PlayerPrefs.Save();
            _scrPending = _resPending = -1;
            if (was && !Application.isEditor) Screen.SetResolution(NativeRes.x, NativeRes.y, FullScreenMode.FullScreenWindow);
            // QualityExtrasOn(2) gives back any values that Low or Medium had kept aside.
            _quality = 2; QualityExtrasOn(2);   // High is the built-in preset
        }

        // ------------------------------------------------------------------
        //  A yes/no question over the page, optionally counting down to No
        // ------------------------------------------------------------------
        private void Ask(string title, string sub, Action yes, Action no, string yesWord = "Yes", string noWord = "No", float seconds = 0f)
        {
            _askOn = true;
            _askTitle2 = title;
            _askSub2 = sub;
            _askYes = yes;
            _askNo = no;
            _askYesW = yesWord;
            _askNoW = noWord;
            _askSel = 1;
            _askLeft = seconds;
            // Clearing the held direction means a direction still held from the page counts as a
            // fresh press on the question.
            _navX = _navY = 0;
        }

        private void AskDone(bool yes)
        {
            Action then = yes ? _askYes : _askNo;
            _askOn = false;
            _askYes = _askNo = null;
            if (then != null) then();
        }

        private void AskInput(Keyboard kb, Gamepad gp, Mouse ms)
        {
            // Unscaled time keeps the countdown running while the game's time scale is zero.
            // Reaching zero counts as No.
            if (_askLeft > 0f)
            {
                _askLeft -= Time.unscaledDeltaTime;
                if (_askLeft <= 0f) { AskDone(false); return; }
            }

            int stepY, stepX;
            float mult;
            if (Nav(kb, gp, out stepY, out stepX, out mult) && (stepY != 0 || stepX != 0))
                _askSel = _askSel != 0 ? 0 : 1;

            if (Confirm(kb, gp)) { AskDone(_askSel == 0); return; }
            if (kb != null && kb.backspaceKey.wasPressedThisFrame ||
                gp != null && gp.buttonEast.wasPressedThisFrame)
            {
                AskDone(false);
                return;
            }

            if (ms == null) return;
            Vector2 at = MouseNow();
            // Hover changes the selection only after the mouse moves more than 2 pixels, so a
            // resting pointer does not override the keyboard or pad.
            if ((at - _rMouseWas).sqrMagnitude > 4f)
            {
                _rMouseWas = at;
                if (_askYesR.Contains(at)) _askSel = 0;
                else if (_askNoR.Contains(at)) _askSel = 1;
            }
            if (ms.leftButton.wasPressedThisFrame)
            {
                if (_askYesR.Contains(at)) AskDone(true);
                else if (_askNoR.Contains(at)) AskDone(false);
            }
            else if (ms.rightButton.wasPressedThisFrame) AskDone(false);
        }

        private void AskDraw()
        {
            float k = SwingUI.K;
            float sw = Screen.width, sh = Screen.height;
            SwingInk.Fill(new Rect(0f, 0f, sw, sh), new Color(SwingUI.Black.r, SwingUI.Black.g, SwingUI.Black.b, 0.6f));

            // At most 860 scaled units wide, and always at least 30 units clear of each screen
            // edge.
            float w = Mathf.Min(860f * k, sw - 60f * k);
            // Two buttons share the width less 96 units: 40 of margin on each side and a 16 gap
            // between them.
            float buttonW = (w - 96f * k) * 0.5f;
            float buttonH = Mathf.Round(64f * k);
            // During the countdown the subtitle is replaced by the seconds left, rounded up, so
            // 11.2 seconds shows as 12.
            string sub = _askLeft > 0f ? "Going back in " + Mathf.CeilToInt(_askLeft).ToString() + "." : _askSub2;
            float subH = string.IsNullOrEmpty(sub) ? 0f : SwingType.ReadHeight(sub, 27f, w - 80f * k);
            float size = SwingType.Fit(_askTitle2, 60f, w - 80f * k);
            float h = Mathf.Round(40f * k + size * 1.05f * k + subH + 30f * k + buttonH + 36f * k);

            Rect box = new Rect(Mathf.Round((sw - w) * 0.5f), Mathf.Round((sh - h) * 0.5f), Mathf.Round(w), h);
            SwingBox.Draw(box, 1f, false);

            float y = box.y + 34f * k;
            float titleH = Mathf.Round(size * 1.05f * k);
            SwingType.Caps(new Rect(box.x + 40f * k, y, w - 80f * k, titleH), _askTitle2, size, SwingUI.White, TextAnchor.MiddleLeft);
            y += titleH + 6f * k;
            if (subH > 0f)
                SwingType.Read(new Rect(box.x + 40f * k, y, w - 80f * k, subH), sub, 27f, SwingUI.Paper, TextAnchor.UpperLeft, false, true);

            y = box.yMax - buttonH - 30f * k;
            _askYesR = new Rect(box.x + 40f * k, y, buttonW, buttonH);
            _askNoR = new Rect(box.xMax - 40f * k - buttonW, y, buttonW, buttonH);
            SwingMenu.Button(_askYesR, _askYesW, _askSel == 0, true, 1f);
            SwingMenu.Button(_askNoR, _askNoW, _askSel == 1, true, 1f);
        }

        // Mouse position with the origin at the top left, as the menu draws.
        private static Vector2 MouseNow()
        {
            if (Mouse.current == null) return Vector2.zero;
            Vector2 p = Mouse.current.position.ReadValue();
            // Input System positions start at the bottom left, so y is flipped.
            return new Vector2(p.x, Screen.height - p.y);
        }

        // One step of keyboard or gamepad navigation, with key repeat that
        // speeds up the longer a direction is held.
        private bool Nav(Keyboard kb, Gamepad gp, out int vy, out int vx, out float scale)
        {
            vy = vx = 0;
            scale = 1f;
            int y = 0, x = 0;
            if (kb != null)
            {
                if (kb.upArrowKey.isPressed || kb.wKey.isPressed) y = -1;
                else if (kb.downArrowKey.isPressed || kb.sKey.isPressed) y = 1;
                if (kb.leftArrowKey.isPressed || kb.aKey.isPressed) x = -1;
                else if (kb.rightArrowKey.isPressed || kb.dKey.isPressed) x = 1;
            }
            // The gamepad is read only when the keyboard gives no direction, so the keyboard wins.
            if (gp != null && y == 0 && x == 0)
            {
                Vector2 pad = gp.dpad.ReadValue();
                // The raw stick value is used, so the 0.45 threshold below applies before any
                // deadzone.
                Vector2 stick = gp.leftStick.ReadUnprocessedValue();
                if (pad.y > 0.5f) y = -1;
                else if (pad.y < -0.5f) y = 1;
                else if (Mathf.Abs(stick.y) > 0.45f) y = stick.y > 0f ? -1 : 1;
                if (pad.x < -0.5f) x = -1;
                else if (pad.x > 0.5f) x = 1;
                else if (Mathf.Abs(stick.x) > 0.45f) x = (int)Mathf.Sign(stick.x);
            }

            bool changed = y != _navY || x != _navX;
            _navY = y;
            _navX = x;
            if (y == 0 && x == 0)
            {
                _repT = 0f;
                _rep = 0;
                return false;
            }

            bool step = false;
            if (changed)
            {
                step = true;
                // The first repeat waits 0.26 s sideways and 0.34 s vertically; after that it
                // repeats every 0.05 s and 0.085 s.
                _repT = x != 0 ? 0.26f : 0.34f;
                _rep = 0;
            }
            else
            {
                _repT -= Time.unscaledDeltaTime;
                if (_repT <= 0f)
                {
                    step = true;
                    _rep++;
                    _repT = x != 0 ? 0.05f : 0.085f;
                }
            }
            if (!step) return false;

            vy = y;
            // A diagonal moves vertically only.
            vx = y != 0 ? 0 : x;
            // The first five steps of a hold use 1, steps 5–12 use 6, and later steps use 25. Left
            // Shift raises this to at least 8.
            scale = _rep > 12 ? 25f : _rep > 4 ? 6f : 1f;
            if (kb != null && kb.leftShiftKey.isPressed) scale = Mathf.Max(scale, 8f);
            return true;
        }

        private static bool Confirm(Keyboard kb, Gamepad gp)
        {
            return kb != null && (kb.enterKey.wasPressedThisFrame || kb.numpadEnterKey.wasPressedThisFrame || kb.spaceKey.wasPressedThisFrame)
                || gp != null && gp.buttonSouth.wasPressedThisFrame;
        }

        private void RealUpdate()
        {
            Keyboard kb = Keyboard.current;
            Gamepad gp = Gamepad.current;
            Mouse ms = Mouse.current;

            // Rebuilt every frame, so joining or leaving a room shows or hides the Sandbox tab at
            // once.
            RealCatsNow();

            // An open question or panel takes all input for the frame.
            if (_askOn) { AskInput(kb, gp, ms); return; }
            if (_pOpen) { PanelInput(kb, gp, ms); return; }

            List<Row> rows = _rOnDoor ? null : RealRows(_rCat);

            int shift = 0;
            if (kb != null)
            {
                if (kb.leftBracketKey.wasPressedThisFrame) shift = -1;
                if (kb.rightBracketKey.wasPressedThisFrame) shift = 1;
            }
            if (gp != null)
            {
                // When both are pressed in the same frame, the gamepad's direction is the one
                // used.
                if (gp.leftShoulder.wasPressedThisFrame) shift = -1;
                if (gp.rightShoulder.wasPressedThisFrame) shift = 1;
            }
            if (shift != 0) { StepCat(shift); return; }

            int stepY, stepX;
            float mult;
            bool fresh = Nav(kb, gp, out stepY, out stepX, out mult);

            if (!_rInRows)
            {
                if (fresh && stepY != 0) MoveCat(stepY);
                // Right, as well as confirm, steps from the category list into its rows.
                if (Confirm(kb, gp) || (fresh && stepX > 0))
                {
                    if (_rOnDoor) { SetDoor(true); return; }
                    if (rows != null && rows.Count > 0)
                    {
                        _rInRows = true; _sel = 0;
                        _rFollowed = -1;   // a new page starts at its own top
                    }
                }
            }
            else if (rows != null && rows.Count > 0)
            {
                // The list can shrink between frames (for example when room state changes), so the
                // selection is pulled back into range.
                _sel = Mathf.Clamp(_sel, 0, rows.Count - 1);
                int from = _sel;
                if (fresh && stepY != 0) _sel = Mathf.Clamp(_sel + stepY, 0, rows.Count - 1);
                if (from != _sel)
                {
                    _rFollowed = -1;
                    _scrPending = _resPending = -1;   // a pending size is dropped when the row is left
                }

                Row one = rows[_sel];
                if (fresh && stepX != 0 && !Stuck(one)) Nudge(one, stepX, mult);
                if (Confirm(kb, gp)) RealActivate(one);
            }

            if (gp != null && gp.buttonEast.wasPressedThisFrame ||
                kb != null && kb.backspaceKey.wasPressedThisFrame)
            {
                // Back goes one level, and closes only from the top.
                if (!RealBack()) SetOpen(false);
                return;
            }
            if (kb != null && kb.rKey.wasPressedThisFrame ||
                gp != null && gp.buttonNorth.wasPressedThisFrame)
            {
                // R resets the category it is standing in rather than
                // everything on every page.
                if (!_rOnDoor) AskReset();
            }
            RealMouse(ms, kb, gp);

            // The rows glide toward their own target every frame.
            float dt = Time.unscaledDeltaTime;
            // Frame-rate independent easing: at 60 fps about 23% of the remaining distance is
            // covered each frame.
            _rScroll = Mathf.Lerp(_rScroll, _rScrollTo, 1f - Mathf.Exp(-16f * dt));
            // Snaps within half a pixel so the glide actually ends.
            if (Mathf.Abs(_rScroll - _rScrollTo) < 0.5f) _rScroll = _rScrollTo;

            // The resolution list is rescanned every 120 frames while the
            // graphics page is open, never while a change is pending.
            if (_rRes != null && _rCat == "graphics" && (_res.Count == 0 || Time.frameCount % 120 == 0))
                if (!ScreenPending) ResScan();
        }


        // ------------------------------------------------ confirming a reset
        void AskReset()
        {
            if (_rCat == "sandbox" && SwingNet.InRoom) return;   // a room's setting isn't one player's to reset
            string cat = _rCat;
            Ask("Reset " + CatLabel(cat) + "?",
                "Puts this category back to how the game came.", () =>
                {
                    ResetGroup(cat);
                    RealAfterReset(cat);
                }, null);
        }
    }
}
