using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Swing.UnityPort
{
    /// <summary>
    /// The settings screen: tabs of rows over the game's tunable values, each saved as a
    /// PlayerPrefs float under <c>PrefPrefix + group + "." + key</c> and applied again on load.
    /// It also routes Escape / Start and the map key between the map, the pause menu and
    /// the home screen.
    /// </summary>
    public sealed partial class SwingSettingsMenu : MonoBehaviour
    {
        /// <summary>Whether the painted map is up.</summary>
        public static bool MapShowing { get; private set; }

        /// <summary>
        /// After a row's edit, read the value back and, if it really moved, report one
        /// change for it. It wraps the row itself, so every way of editing it is counted.
        /// </summary>
        void ArmyWrap(Row r, string when)
        {
            if (r.Type == RowType.Seg)
            {
                // Keep the original getter and setter, so the new delegate calls them rather than
                // itself. Wrapping a row twice would report each change twice.
                var get = r.GetOpt;
                var set = r.SetOpt;
                // Option rows compare whole indices exactly. The value branch below uses
                // Mathf.Approximately, so float noise from a setter is not reported as a change.
                r.SetOpt = i =>
                {
                    var was = get();
                    set(i);
                    var now = get();
                    if (was != now) ArmyChanged(r, ArmyText(r, was), ArmyText(r, now), when);
                };
            }
            else
            {
                var get = r.Get;
                var set = r.Set;
                r.Set = v =>
                {
                    var was = get();
                    set(v);
                    var now = get();
                    if (!Mathf.Approximately(was, now)) ArmyChanged(r, ArmyText(r, was), ArmyText(r, now), when);
                };
            }
        }

        /// <summary>A row's value for the record, as the screen would show it.</summary>
        static string ArmyText(Row r, float v)
        {
            if (r.Type == RowType.Toggle) return v > 0.5f ? "ON" : "OFF";
            if (r.Type == RowType.Seg)
            {
                // Option values are stored as floats. An index outside the options shows as the
                // bare number.
                var i = Mathf.RoundToInt(v);
                return r.Opts != null && i >= 0 && i < r.Opts.Length ? r.Opts[i] : i.ToString();
            }
            return r.Fmt != null ? r.Fmt(v) : Format(r, v);
        }

        /// <summary>
        /// Records a change to an army row. Any other key that no longer matches the chosen
        /// arrangement turns it into the custom one; a change of the arrangement saves every
        /// arranged key. The change is then applied and, while in force, the screen says
        /// when it takes effect.
        /// </summary>
        void ArmyChanged(Row r, string was, string now, string when)
        {
            const int custom = 4;
            var look = r.Key == "arrangement";
            // Any other army key edited away from the chosen arrangement turns it into the custom
            // one (index 4). It is already custom, so no switch happens, when the arrangement is
            // 4.
            if (!look && SwingArmyOptions.Arrangement != custom
                      && !SwingArmyOptions.Matches(SwingArmyOptions.Arrangement))
            {
                SwingArmyOptions.Arrangement = custom;
                // While _armyQuiet is set, nothing is saved or toasted. The change is still
                // recorded and applied.
                if (!_armyQuiet) ArmySave("arrangement");
            }
            if (look && !_armyQuiet)
                foreach (var k in ArmyArranged) ArmySave(k);
            // A change of the arrangement is recorded with SwingArmyOptions.ArrangementLine in
            // place of the option's own text.
            SwingArmyOptions.Changed(r.Label, was, look ? SwingArmyOptions.ArrangementLine : now, when);
            SwingArmyOptions.Apply();
            // Changes marked "live" take effect at once, so they get no restage notice.
            if (SwingArmyOptions.InForce && !_armyQuiet && when != "live")
                Toast(look
                    ? "men at once and stand-ins now · the rest at the next restage"
                    : "takes effect at the next restage");
        }

        void ArmySave(string key)
        {
            foreach (var r in _rows)
                if (r.Group == "army" && r.Key == key) { SavePref(r); return; }
        }

        /// <summary>
        /// Restage the yard with the current arrangement by retrying its checkpoint.
        /// Only while the yard's fight is on.
        /// </summary>
        void ArmyRestage()
        {
            if (!SwingStoryDam.YardOn) { Toast("only in the yard's fight · chapter 5, the yard"); return; }
            // A retry that succeeds but gives a reason is still treated as refused.
            if (!SwingMissionMenu.Retry(out var def, out var why) || why.Length > 0)
            { Toast(why.Length > 0 ? "not now · " + why : "not now"); return; }
            // Flush, close and resume before the retry, so the retry starts with the flushed
            // options and a running game.
            SwingArmyOptions.Flush();
            Debug.Log("[SWING] army · option · RESTAGE THE YARD (SETTINGS > ARMY): the retry of checkpoint (32, 1)");
            SetOpen(false);
            SwingPauseMenu.Resume();
            SwingMissionMenu.DoRetry();
        }

        void SaySaved()
        {
            try
            {
                // Every saved value that is not its default, named and valued (a name may be
                // duplicated across tabs, hence the tab prefix), or "nothing".
                var s = new StringBuilder();
                int n = 0;
                foreach (var r in _rows)
                {
                    if (!r.Backed || r.Unsaved || r.Type == RowType.Act || Locked(r)) continue;
                    var key = PrefPrefix + r.Group + "." + r.Key;
                    if (!UnityEngine.PlayerPrefs.HasKey(key)) continue;
                    float v = UnityEngine.PlayerPrefs.GetFloat(key);
                    // A saved value within 0.0001 of its default counts as default and is not
                    // listed.
                    if (Mathf.Abs(v - r.Default) < 0.0001f) continue;
                    string t;
                    if (r.Type == RowType.Toggle) t = v > 0.5f ? "ON" : "OFF";
                    else if (r.Type == RowType.Seg)
                    {
                        int i = Mathf.RoundToInt(v);
                        t = r.Opts != null && i >= 0 && i < r.Opts.Length ? r.Opts[i] : i.ToString();
                    }
                    else t = r.Fmt != null ? r.Fmt(v) : v.ToString("0.###", CultureInfo.InvariantCulture);
                    // The separator goes before every entry but the first.
                    if (n++ > 0) s.Append(", ");
                    s.Append(TabLabel(r.Group)).Append(' ').Append(r.Label).Append(' ').Append(t);
                }
                Debug.Log("[SWING] settings · saved and not at default: " + (n > 0 ? s.ToString() : "nothing"));
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        static int QualityIndex()
        {
            int l = QualitySettings.GetQualityLevel();
            int c = QualitySettings.names.Length;
            // With c levels: the top level reads 1, levels from c/2 up read 2, and lower levels
            // read 3. With 6 levels: 5 gives 1, 3 and 4 give 2, 0 to 2 give 3.
            return l >= c - 1 ? 1 : l >= c / 2 ? 2 : 3;
        }

        static void SetQuality(int i)
        {
            int c = QualitySettings.names.Length;
            // Index 0 leaves the quality level as it is.
            if (i == 0) return;
            // With 6 levels: 1 sets level 5, 2 sets level 3, and anything else sets level 0.
            int t = i == 2 ? c / 2 : i == 1 ? c - 1 : 0;
            QualitySettings.SetQualityLevel(t, true);
            // Switching the quality level resets its settings, so the render path's floors are put
            // back after it.
            SwingRenderPath.ReassertQualityFloors();
        }

        /// <summary>
        /// Loads the saved values: clears them all when the save format changed, carries
        /// renamed keys over to their new names, then applies what is saved.
        /// </summary>
        void LoadPrefs()
        {
            // A save whose version is not 3 loses every row's saved value, then gets stamped 3. It
            // returns before the key migrations below, so those only ever run on version 3 saves.
            if (PlayerPrefs.GetInt(PrefPrefix + "version", 0) != 3)
            {
                int cleared = 0;
                foreach (var r in _rows)
                {
                    if (r.Type == RowType.Act) continue;
                    var key = PrefPrefix + r.Group + "." + r.Key;
                    if (!PlayerPrefs.HasKey(key)) continue;
                    PlayerPrefs.DeleteKey(key);
                    cleared++;
                }
                PlayerPrefs.SetInt(PrefPrefix + "version", 3);
                PlayerPrefs.Save();
                if (cleared > 0)
                    Debug.Log("[SWING] settings · cleared " + cleared + " saved value(s) — the lighting pass moved their defaults, "
                        + "and a saved value always beats a default. Everything is back to what the code says.");
                ApplySaved();
                return;
            }

            const string sfxKey = PrefPrefix + "game.sfx volume";
            // One-shot per install: the flag is set whether or not anything was found.
            if (PlayerPrefs.GetInt(PrefPrefix + "sfxVolumeRescued", 0) == 0)
            {
                // A saved sfx volume under 5 (percent) counts as saved before the game had sound.
                // The key is dropped, and volume goes back to full.
                if (PlayerPrefs.HasKey(sfxKey) && PlayerPrefs.GetFloat(sfxKey) < 5f)
                {
                    float was = PlayerPrefs.GetFloat(sfxKey);
                    PlayerPrefs.DeleteKey(sfxKey);
                    AudioListener.volume = 1f;
                    Debug.Log("[SWING] settings · sfx volume was saved at " + was.ToString("0") + "% from before the game had sound: back to 100%.");
                }
                PlayerPrefs.SetInt(PrefPrefix + "sfxVolumeRescued", 1);
                PlayerPrefs.Save();
            }
            // The old sfx volume becomes master volume only when no master volume is saved yet.
            // This must run before the table below, which then carries game.master volume on to
            // volume.MASTER VOLUME.
            if (PlayerPrefs.HasKey(sfxKey))
            {
                if (!PlayerPrefs.HasKey(PrefPrefix + "game.master volume"))
                    PlayerPrefs.SetFloat(PrefPrefix + "game.master volume", PlayerPrefs.GetFloat(sfxKey));
                PlayerPrefs.DeleteKey(sfxKey);
                PlayerPrefs.Save();
            }

            // Old key, new key.
            var moved = new string[,]
            {
                { "game.master volume", "volume.MASTER VOLUME" },
                { "game.sound · city & rooms", "volume.city & rooms" },
                { "game.sound · footsteps", "volume.footsteps" },
                { "game.sound · moves & landings", "volume.moves & landings" },
                { "game.sound · wind", "volume.wind" },
                { "game.sound · guns & powers", "volume.guns & powers" },
                { "game.sound · traffic, horns & sirens", "volume.traffic, horns & sirens" },
                { "game.sound · course chimes", "volume.course chimes" },
            };
            bool any = false;
            for (int i = 0; i < moved.GetLength(0); i++)
            {
                var from = PrefPrefix + moved[i, 0];
                var to = PrefPrefix + moved[i, 1];
                if (!PlayerPrefs.HasKey(from)) continue;
                // A value already under the new key wins. The old key is dropped either way.
                if (!PlayerPrefs.HasKey(to)) PlayerPrefs.SetFloat(to, PlayerPrefs.GetFloat(from));
                PlayerPrefs.DeleteKey(from);
                any = true;
            }
            if (any) PlayerPrefs.Save();

            const string carKey = PrefPrefix + "game.car entry / exit animation";
            // Editor only, and one-shot like the sfx rescue above.
            if (Application.isEditor && PlayerPrefs.GetInt(PrefPrefix + "carEntryRestored", 0) == 0)
            {
                if (PlayerPrefs.HasKey(carKey) && PlayerPrefs.GetFloat(carKey) < 0.5f)
                {
                    PlayerPrefs.DeleteKey(carKey);
                    SwingCarEntryAnimation.UseAnimation = true;
                    Debug.Log("[SWING] settings · car entry / exit animation was saved OFF, which is the teleport into the seat: back on.");
                }
                PlayerPrefs.SetInt(PrefPrefix + "carEntryRestored", 1);
                PlayerPrefs.Save();
            }
            ApplySaved();
        }

        /// <summary>
        /// Applies every saved value. A locked row is put back on its default instead;
        /// a dialed row without a saved value is put on its default too.
        /// </summary>
        void ApplySaved()
        {
            StringBuilder reset = null;
            foreach (var r in _rows)
            {
                // LoadLast rows are not applied in this pass.
                if (!r.Backed || r.Unsaved || r.Type == RowType.Act || r.LoadLast) continue;
                var key = PrefPrefix + r.Group + "." + r.Key;
                float v;
                if (Locked(r))
                {
                    // A locked row already on its default is left alone and not logged.
                    if (Mathf.Abs(ValueOf(r) - r.Default) < 0.0001f) continue;
                    v = r.Default;
                    // Dialed rows are reset silently. Only the others are listed in the log.
                    if (!r.Dialed)
                    {
                        if (reset == null) reset = new StringBuilder();
                        reset.Append(r.Group).Append('.').Append(r.Key).Append(' ')
                             .Append(ValueOf(r).ToString("0.###", CultureInfo.InvariantCulture))
                             .Append(" to ").Append(v.ToString("0.###", CultureInfo.InvariantCulture)).Append(", ");
                    }
                }
                else if (PlayerPrefs.HasKey(key)) v = PlayerPrefs.GetFloat(key);
                else if (r.Dialed) v = r.Default;
                else continue;

                // Option indices are stored as floats, so they are rounded back to an index.
                if (r.Type == RowType.Seg) r.SetOpt?.Invoke(Mathf.RoundToInt(v));
                else r.Set?.Invoke(v);
            }
            if (reset != null)
                Debug.Log("[SWING] settings · developer rows put on their stated Def in a build: " + reset);
        }

        void SavePref(Row r)
        {
            if (!r.Backed || r.Unsaved || r.Type == RowType.Act || Locked(r)) return;
            // In a room, rows with a room note, and developer-only rows while RoomDevOff is set,
            // keep their saved value. && binds before ||, so RoomDevOff only gates the
            // developer-only rows.
            if (SwingNet.InRoom && (r.RoomNote != null || RoomDevOff && r.PlayerTab == null)) return;
            // An option row with no getter saves 0.
            float v = r.Type == RowType.Seg ? r.GetOpt?.Invoke() ?? 0 : r.Get();
            PlayerPrefs.SetFloat(PrefPrefix + r.Group + "." + r.Key, v);
            PlayerPrefs.Save();
        }

        void ClearPref(Row r)
        {
            if (!r.Backed || r.Unsaved || r.Type == RowType.Act || Locked(r)) return;
            if (SwingNet.InRoom && (r.RoomNote != null || RoomDevOff && r.PlayerTab == null)) return;
            // No PlayerPrefs.Save here. Callers that clear several rows save once at the end.
            PlayerPrefs.DeleteKey(PrefPrefix + r.Group + "." + r.Key);
        }

        /// <summary>Puts a tab's rows (or every row, for null) back on their defaults.</summary>
        void ResetGroup(string group)
        {
            foreach (var r in _rows)
            {
                // The developer door matches rows by the tab they are shown on, the player door by
                // their player tab.
                if (group != null && (Developer ? r.Shown : r.PlayerTab) != group) continue;
                // The player door never resets developer-only rows, even on "reset everything".
                if (!Developer && r.PlayerTab == null) continue;
                if (!r.Backed || r.Unsaved || r.Type == RowType.Act) continue;
                if (SwingNet.InRoom && (r.RoomNote != null || RoomDevOff && r.PlayerTab == null)) continue;
                if (r.Type == RowType.Seg) r.SetOpt?.Invoke(Mathf.RoundToInt(r.Default));
                else r.Set?.Invoke(r.Default);
                PlayerPrefs.DeleteKey(PrefPrefix + r.Group + "." + r.Key);
            }
            PlayerPrefs.Save();
            Toast(group == null ? "reset everything" : "reset " + TabLabel(group).ToLowerInvariant());
        }

        /// <summary>
        /// Writes every value outside the player tab as JSON to a file and the clipboard;
        /// in a web build the text also goes to the console.
        /// </summary>
        void Export()
        {
            var s = new StringBuilder();
            s.Append("{\n");
            for (int i = 0; i < _rows.Count; i++)
            {
                var r = _rows[i];
                // Action rows and the RealGroup tab are not exported. Unbacked rows are exported
                // with a marker.
                if (r.Type == RowType.Act || r.Group == RealGroup) continue;
                float v = r.Type == RowType.Seg ? r.GetOpt?.Invoke() ?? 0 : r.Get();
                s.Append("  \"").Append(r.Group).Append('.').Append(r.Key).Append("\": ")
                 .Append(v.ToString("0.######", CultureInfo.InvariantCulture));
                if (!r.Backed) s.Append("   /* no system */");
                s.Append(",\n");
            }
            s.Append("}\n");
            var text = s.ToString();
            var path = Path.Combine(Application.persistentDataPath, "swing_settings.json");
            // A failed write is swallowed; the clipboard copy, the log and the toast still happen.
            try { File.WriteAllText(path, text); }
            catch { }
            GUIUtility.systemCopyBuffer = text;
            Debug.Log("[SWING] settings exported -> " + path);
            bool web = Application.platform == RuntimePlatform.WebGLPlayer;
            Toast(web ? "exported · in the browser console" : "exported · copied to clipboard");
            if (web) Debug.Log(text);
        }

        void Toast(string s)
        {
            _toast = s;
            _toastT = 2.2f;
        }

        static string Clock(float secs)
        {
            // Negative time shows as 0:00. For example, 125.7 seconds shows as 2:05.
            int t = Mathf.Max(0, Mathf.FloorToInt(secs));
            return (t / 60).ToString() + ":" + (t % 60).ToString("00");
        }

        void SetVal(Row r, float v)
        {
            if (!r.Backed || Held(r)) return;
            // Clamp first, then snap to the step. For example, with range 0..1 and step 0.05, the
            // value 0.537 becomes 0.55. The snap counts from zero, not from Min.
            v = Mathf.Clamp(v, r.Min, r.Max);
            v = Mathf.Round(v / r.Step) * r.Step;
            r.Set?.Invoke(v);
            SavePref(r);
        }

        void Nudge(Row r, int dir, float scale)
        {
            if (r == null || Held(r)) return;
            switch (r.Type)
            {
                case RowType.Seg:
                    if (r.Opts == null || r.Opts.Length == 0) return;
                    // Adding the option count before the modulo keeps a step left from going
                    // negative. With 3 options, 0 stepped left gives 2.
                    r.SetOpt((r.GetOpt() + dir + r.Opts.Length) % r.Opts.Length);
                    SavePref(r);
                    return;
                case RowType.Toggle:
                    // Left always sets the toggle off and right always sets it on; only Activate
                    // flips it.
                    r.Set(dir > 0 ? 1f : 0f);
                    SavePref(r);
                    return;
                case RowType.Value:
                    // Scale is at least 1, so a nudge always moves by at least one step.
                    SetVal(r, r.Get() + dir * r.Step * Mathf.Max(1f, scale));
                    return;
            }
        }

        void Activate(Row r)
        {
            if (r == null || Held(r)) return;
            switch (r.Type)
            {
                case RowType.Act:
                    r.Act?.Invoke();
                    return;
                case RowType.Toggle:
                    r.Set(r.Get() > 0.5f ? 0f : 1f);
                    SavePref(r);
                    return;
                case RowType.Seg:
                    if (r.Opts == null || r.Opts.Length == 0) return;
                    r.SetOpt((r.GetOpt() + 1) % r.Opts.Length);
                    SavePref(r);
                    return;
            }
        }

        /// <summary>
        /// Sets every visible row to its max, min, default or a random value. "default"
        /// also clears the saved values; the others save what they set.
        /// </summary>
        void Chaos(string mode)
        {
            bool def = mode == "default";
            foreach (var r in Visible())
            {
                if (!r.Backed || r.Unsaved || r.Type == RowType.Act || Held(r)) continue;
                switch (r.Type)
                {
                    case RowType.Value:
                    {
                        float v = mode == "max" ? r.Max : mode == "min" ? r.Min : mode == "default" ? r.Default
                            : r.Min + Mathf.Floor(UnityEngine.Random.value * (Mathf.Max(0f, Mathf.Round((r.Max - r.Min) / r.Step)) + 1f)) * r.Step;
                        // Default bypasses SetVal, so the default is set unclamped and unsnapped,
                        // and the saved value is cleared rather than written.
                        if (def) { r.Set(v); ClearPref(r); }
                        else SetVal(r, v);
                        break;
                    }
                    case RowType.Toggle:
                        r.Set(mode == "max" ? 1f : mode == "min" ? 0f : mode == "default" ? r.Default : UnityEngine.Random.value > 0.5f ? 1f : 0f);
                        if (def) ClearPref(r);
                        else SavePref(r);
                        break;
                    case RowType.Seg:
                    {
                        if (r.Opts == null || r.Opts.Length == 0) break;
                        int i = mode == "max" ? r.Opts.Length - 1 : mode == "min" ? 0 : mode == "default" ? Mathf.RoundToInt(r.Default) : UnityEngine.Random.Range(0, r.Opts.Length);
                        r.SetOpt(i);
                        if (def) ClearPref(r);
                        else SavePref(r);
                        break;
                    }
                }
            }
            // Only the "default" mode needs a save here, since ClearPref does not save. SetVal and
            // SavePref already save each row they write.
            if (def) PlayerPrefs.Save();
            Toast(mode);
        }

        /// <summary>
        /// The visible rows, rebuilt only when something they are read from has changed:
        /// the door, the room, the tab, the row count or a rebuild of the rows.
        /// </summary>
        List<Row> Visible()
        {
            bool dev = Developer, room = SwingNet.InRoom;
            // The cached list is reused only while the tab, door, room, row count and row build
            // all match what it was built from.
            if (_visible != null && _visGroup == _group && _visDev == dev
                && _visRoom == room && _visRows == _rows.Count && _visBuilt == _rowsBuilt)
                return _visible;
            var list = new List<Row>(32);
            foreach (var r in _rows)
                if (r.Shown == _group) list.Add(r);
            _visible = list;
            _visGroup = _group;
            _visDev = dev;
            _visRoom = room;
            _visRows = _rows.Count;
            _visBuilt = _rowsBuilt;
            return list;
        }

        int GroupIndex()
        {
            for (int i = 0; i < TabCount; i++)
                if (TabId(i) == _group) return i;
            return 0;
        }

        void StepTab(int d)
        {
            int n = TabCount;
            // Adding n keeps a step back from the first tab wrapping to a negative index.
            _group = TabId((GroupIndex() + d + n) % n);
            _sel = 0;
            _scroll = Vector2.zero;
        }

        void Awake()
        {
            // Skipping the GUILayout pass saves a layout event each frame. In exchange, OnGUI here
            // cannot use GUILayout.
            useGUILayout = false;
        }

        /// <summary>The live instance.</summary>
        public static SwingSettingsMenu Instance { get; private set; }
        void OnEnable()
        {
            Instance = this;
            // The spider sense is unfrozen on enable, since a map left open may have frozen it.
            SwingSpiderSense.Frozen = false;
        }

        void Update()
        {
            if (!_built) Build();
            StepRoom();
            if (_toastT > 0f) _toastT -= Time.unscaledDeltaTime;
            // Smoothed frame rate: each frame moves 10% toward the instant rate. The floor on
            // delta time avoids a divide by zero.
            _fps = Mathf.Lerp(_fps, 1f / Mathf.Max(0.00001f, Time.unscaledDeltaTime), 0.1f);
            SwingArmyOptions.Tick();
            SwingBrightness.Sync();

            // Screens that own the input while they are up.
            if (SwingCharacterEditor.Active) return;
            if (SwingDirector.On) return;
            var kb = Keyboard.current; var gp = Gamepad.current;
            if (_closeRequested) { _closeRequested = false; SetOpen(false); }
            // Map key: M on the keyboard, or Select on a pad while not piloting.
            bool mk = kb != null && kb.mKey.isPressed;
            // The keyboard M works while piloting; the pad's Select does not. The map only toggles
            // on the frame the key goes down.
            bool mp = mk || (gp != null && gp.selectButton.isPressed);
            if (mp && !_prevMap
                && (mk || !SwingAircraft.Piloting)
                && !SwingPauseMenu.Showing
                && !SwingSaveGame.Busy
                && !SwingTitleCard.Up
                && !SwingStudioIdent.Up
                && !SwingStoryOpening.Choosing
                && !SwingHomeScreen.Typing) // a type-to-name screen owns M as a letter
            {
                SetMap(!_mapOpen);
            }
            _prevMap = mp;

            bool back = kb != null && kb.escapeKey.wasPressedThisFrame;
            // Start is read as held and turned into a press by comparing with the last frame.
            bool bk = gp != null && gp.startButton.isPressed;
            if (bk && !_prevStart) back = true;
            _prevStart = bk;
            // Back closes from the top down: the map first while it is open.
            if (back && _mapOpen) { SetMap(false); back = false; }
            // A save in flight, or a card, ident or opening choice still up, takes the back press.
            if (back && (SwingSaveGame.Busy || SwingTitleCard.Up || SwingStudioIdent.Up || SwingStoryOpening.Choosing)) back = false;
            if (back)
            {
                if (_open)
                {
                    // In the player door, RealBack may take the press itself. The developer door
                    // always closes on back.
                    if (Developer || !RealBack()) SetOpen(false);
                }
                else if (SwingHomeScreen.Active)
                {
                    // On the home screen, back steps back there first. Settings open only when
                    // there is nothing left to step back from.
                    if (!SwingHomeScreen.BackStep()) SetOpen(true);
                }
                else if (SwingPauseMenu.TakesEscape)
                {
                    // A level with a pause menu of its own: Escape is that menu's.
                    SwingPauseMenu.Escape();
                }
                else if (!SwingHomeScreen.HudSuppressed)
                {
                    SetOpen(true);
                }
            }

            if (_mapOpen) { MapInput(); return; }
            if (!_open) return;
            // The frame the screen was opened does not also read the input that opened it.
            if (Time.frameCount == _openedFrame) return;

            if (Application.isEditor)
            {
                // Editor only: backslash, a requested swap, or Y on a pad in the developer door swaps doors.
                bool y = gp != null && gp.buttonNorth.isPressed;
                // Y only swaps on the frame it goes down, and only from the developer door.
                bool swap = (kb != null && kb.backslashKey.wasPressedThisFrame) || _doorRequested || (Developer && y && !_prevY);
                _prevY = y;
                _doorRequested = false;
                if (swap) { SetDoor(!Developer); return; }
            }
            if (!Developer) { RealUpdate(); return; }

            var rows = Visible();
            // The selection is clamped, since the row count may have shrunk since it was set.
            var cur = rows.Count > 0 ? rows[Mathf.Clamp(_sel, 0, rows.Count - 1)] : null;
            bool shift = kb != null && kb.leftShiftKey.isPressed;
            if (kb != null)
            {
                if (kb.upArrowKey.wasPressedThisFrame)    Move(-1, rows.Count);
                if (kb.downArrowKey.wasPressedThisFrame)  Move(1, rows.Count);
                if (kb.leftArrowKey.wasPressedThisFrame)  Nudge(cur, -1, shift ? 8f : 1f);
                if (kb.rightArrowKey.wasPressedThisFrame) Nudge(cur, 1, shift ? 8f : 1f);
                if (kb.enterKey.wasPressedThisFrame || kb.spaceKey.wasPressedThisFrame) Activate(cur);
                if (kb.leftBracketKey.wasPressedThisFrame)  StepTab(-1);
                if (kb.rightBracketKey.wasPressedThisFrame) StepTab(1);
            }
            PadNav(gp, rows, cur);

            if (gp != null)
            {
                bool a = gp.buttonSouth.isPressed, b = gp.buttonEast.isPressed;
                bool lb = gp.leftShoulder.isPressed, rb = gp.rightShoulder.isPressed;
                if (a && !_prevA) Activate(cur);
                if (b && !_prevB) SetOpen(false);
                if (lb && !_prevLB) StepTab(-1);
                if (rb && !_prevRB) StepTab(1);
                _prevA = a; _prevB = b; _prevLB = lb; _prevRB = rb;
            }
        }

        void Move(int d, int count)
        {
            if (count <= 0) return;
            _sel = Mathf.Clamp(_sel + d, 0, count - 1);
        }

        /// <summary>
        /// Pad navigation with key-repeat: a step on every press, then after a held delay a
        /// steady cadence, accelerating the longer the stick is pushed. The stick is read
        /// unprocessed.
        /// </summary>
        void PadNav(Gamepad gp, List<Row> rows, Row cur)
        {
            if (gp == null) { _navX = _navY = 0; _repT = 0f; _rep = 0; return; }
            var dpad = gp.dpad.ReadValue();
            var st = gp.leftStick.ReadUnprocessedValue();
            // Up on the pad or stick is -1, which moves up the list. The unprocessed stick needs
            // this 0.45 dead zone of its own.
            int y = dpad.y > 0.5f ? -1 : dpad.y < -0.5f ? 1 : Mathf.Abs(st.y) > 0.45f ? (st.y > 0f ? -1 : 1) : 0;
            int x = dpad.x < -0.5f ? -1 : dpad.x > 0.5f ? 1 : Mathf.Abs(st.x) > 0.45f ? (int)Mathf.Sign(st.x) : 0;
            // Any change of direction, not only a release, fires a fresh step and restarts the
            // delay.
            bool changed = y != _navY || x != _navX;
            _navY = y; _navX = x;
            if (y == 0 && x == 0) { _repT = 0f; _rep = 0; return; }
            bool fire = false;
            if (changed)
            {
                fire = true;
                // The first repeat waits 0.18 s sideways and 0.34 s up or down. Later repeats come
                // every 0.045 s or 0.085 s.
                _repT = x != 0 ? 0.18f : 0.34f;
                _rep = 0;
            }
            else if ((_repT -= Time.unscaledDeltaTime) <= 0f)
            {
                fire = true;
                _rep++;
                _repT = x != 0 ? 0.045f : 0.085f;
            }
            if (!fire) return;
            if (y != 0) Move(y, rows.Count);
            // Held sideways, nudges grow to 6 steps after 5 repeats and to 25 steps after 13.
            float scale = _rep > 12 ? 25f : _rep > 4 ? 6f : 1f;
            if (x != 0 && cur != null) Nudge(cur, x, scale);
        }

        void OnDisable()
        {
            // Closing the map on disable also unfreezes the spider sense, so it is not left
            // frozen.
            if (_mapOpen) { _mapOpen = false; SwingSpiderSense.Frozen = false; }
            MapShowing = false;
            MapTakesScreen(false);
            // The profiler recorders are native: dispose them rather than leave them to a finalizer.
            if (_recBatches.Valid) _recBatches.Dispose();
            if (_recTris.Valid) _recTris.Dispose();
        }
    }
}
