using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Swing.UnityPort
{
    public sealed partial class SwingSettingsMenu : MonoBehaviour
    {
        private readonly Dictionary<(int, Color, FontStyle, TextAnchor), GUIStyle> _monoStyles =
            new Dictionary<(int, Color, FontStyle, TextAnchor), GUIStyle>();

        /// <summary>
        /// The one set of bindings the rows read and write through.
        /// </summary>
        private static SettingsBindings Bindings => SettingsBindings.Instance;

        /// <summary>
        /// A value row's text when it has no formatter of its own. It shows as many decimals as
        /// the row's step has, so a row never reads finer than it moves: step 1 prints "16", step
        /// 0.05 prints "0.35". A row without a step prints up to three decimals.
        /// </summary>
        static string Format(Row r, float v)
        {
            if (r == null || r.Step <= 0f) return v.ToString("0.###", CultureInfo.InvariantCulture);
            string step = ((decimal)r.Step).ToString(CultureInfo.InvariantCulture);
            int dot = step.IndexOf('.');
            int places = dot < 0 ? 0 : step.Length - dot - 1;
            return v.ToString("F" + places, CultureInfo.InvariantCulture);
        }

        /// <summary>A fraction as a whole percent: 0.6 reads "60%".</summary>
        static string Pct100(float v) => Mathf.Round(v * 100f) + "%";

        /// <summary>
        /// The name of a quality choice, as the game row lists them: 0 is auto, then high,
        /// medium and low. Anything past low reads low.
        /// </summary>
        static string QualityName(float v)
        {
            int i = Mathf.RoundToInt(v);
            return i <= 0 ? "auto" : i == 1 ? "high" : i == 2 ? "med" : "low";
        }

        /// <summary>
        /// A label style for the map, kept per size, colour, weight and anchor so that drawing
        /// makes no new style each frame.
        /// </summary>
        private GUIStyle Mono(int size, Color c, FontStyle style, TextAnchor a)
        {
            GUIStyle basis = GUI.skin.label;
            // Styles made over another skin's font are dropped, so the map follows the skin.
            if (_monoStylesFont != basis.font) { _monoStyles.Clear(); _monoStylesFont = basis.font; }
            var key = (size, c, style, a);
            if (_monoStyles.TryGetValue(key, out GUIStyle st) && st != null) return st;
            st = new GUIStyle(basis)
            {
                fontSize = size, fontStyle = style, alignment = a, wordWrap = false, richText = false,
                clipping = TextClipping.Overflow, normal = { textColor = c }
            };
            _monoStyles[key] = st;
            return st;
        }

        /// <summary>
        /// Fills the list that drops from the open map tab: the locations and stations, the
        /// story's chapters and the runs, or the cutscenes.
        /// </summary>
        private void BuildDropRows()
        {
            _dropRows.Clear();
            switch (_drop)
            {
                case Drop.Places:
                    DropPlaces("LOCATIONS", true);
                    DropPlaces("SUBWAY", true);
                    break;
                case Drop.Missions:
                    int chapters = SwingStoryGuide.ChapterCount;
                    if (chapters > 0) AddDropHead("STORY", NPaper, true);
                    for (int c = 0; c < chapters; c++)
                    {
                        string why = SwingStoryGuide.PlayFromBlocked(c);
                        _dropRows.Add(new DropRow
                        {
                            name = SwingStoryGuide.ChapterName(c), chapter = c, why = why,
                            note = why.Length == 0 ? "play from here" : "", tint = NPaper, h = 40f
                        });
                    }
                    // Every group other than the locations and stations, in the order the places
                    // first name it.
                    var groups = new List<string>();
                    foreach (Place p in _places)
                        if (p.group != "LOCATIONS" && p.group != "SUBWAY" && !groups.Contains(p.group)) groups.Add(p.group);
                    foreach (string g in groups) DropPlaces(g, false);
                    break;
                case Drop.Cuts:
                    int i = 0;
                    foreach (SwingCutscenes.Entry cut in SwingCutscenes.All)
                    {
                        // A cutscene without a blocked check counts as open.
                        string why = cut.blocked != null ? cut.blocked() : "";
                        _dropRows.Add(new DropRow { name = cut.name, cut = i, why = why, note = "", tint = NPaper, h = 40f });
                        i++;
                    }
                    break;
            }
            // A highlight left from a longer list is dropped.
            if (_dropSel >= _dropRows.Count) _dropSel = -1;
        }

        /// <summary>
        /// One group of places under its heading. A place that waits for later in the story is
        /// listed with that as its reason, and a group with nothing laid out yet says so.
        /// </summary>
        private void DropPlaces(string group, bool big)
        {
            int head = _dropRows.Count;
            bool any = false;
            for (int i = 0; i < _places.Count; i++)
            {
                Place p = _places[i];
                if (p.group != group) continue;
                if (!any) { AddDropHead(group, p.tint, big); any = true; }
                if (p.name == null) continue;
                _dropRows.Add(new DropRow
                {
                    name = p.name, note = p.note, why = p.later ? "later in the story" : p.why,
                    place = i, tint = p.tint, h = 28f
                });
            }
            if (any && _dropRows.Count == head + 1) _dropRows[head].note = "none yet";
        }

        // ---- the action rows --------------------------------------------------------------

        /// <summary>Starts a recording, or stops the one running.</summary>
        private void ToggleRecording()
        {
            if (SwingPathRecorder.Recording) SwingPathRecorder.StopClip();
            else SwingPathRecorder.StartClip();
        }

        private void OpenCharacterEditor() => throw new NotImplementedException("gap");
        /// <summary>Shuts the settings and plays the last take (the newest saved one when none was
        /// taken this run) through its camera.</summary>
        private void FilmLastRecording()
        {
            string take = SwingDirector.Newest();
            if (take == null) { Toast("nothing recorded yet"); return; }
            SetOpen(false);
            SwingDirector.OpenTake(take, fromMenu: true);
        }

        /// <summary>Writes the last take (or the newest saved one) to ~/Movies/SWING.</summary>
        private void ExportLastRecording()
        {
            string to = SwingDirector.Export(SwingDirector.Newest());
            Toast(to != null ? "exported · " + System.IO.Path.GetFileName(to) : "nothing recorded yet");
        }
        private void SpawnRipper() => throw new NotImplementedException("gap");

        /// <summary>
        /// Brings the Razor to stand beside him, facing his way; with none in the city yet, one
        /// is made.
        /// </summary>
        private void SpawnRazor()
        {
            Resolve();
            var traffic = SwingTraffic.Instance;
            if (traffic == null || !motor) { Toast("no city to bring it to"); return; }
            SwingTraffic.Car razor = null;
            foreach (SwingTraffic.Car c in traffic.Cars) if (SwingRazor.Is(c) && c.root != null) razor = c;
            if (razor == null) razor = traffic.SpawnParkedShell("super", null);
            // Parked first, so the traffic leaves it where it is put.
            SwingRazor.PutHome(razor);
            Vector3 at = motor.transform.position + motor.transform.right * (SwingTraffic.CarL / U);
            at.y = SwingCityBoxes.StreetSurfaceHeightAt(at.x * U, at.z * U) / U;
            razor.root.position = at;
            razor.root.rotation = Quaternion.Euler(0f, motor.transform.eulerAngles.y, 0f);
            SetOpen(false);
        }

        /// <summary>Kills him on the spot, round by round, to try the checkpoint he comes back at.</summary>
        private void DieNow()
        {
            var d = SwingPlayerDamage.Instance;
            if (d == null) { Toast("nobody to die"); return; }
            SetOpen(false);
            // Stops short when he can't die (SUPER LIFE with his powers).
            while (!SwingPlayerDamage.Dead && d.Taken < SwingPlayerDamage.Health) d.Round(false);
        }

        private void AskKilled() => AskNow(1, true);
        private void AskHurt() => AskNow(2, true);
        private void AskSaved() => AskNow(3, true);
        private void AskShort() => AskNow(1, false);

        /// <summary>
        /// Shuts the settings and asks the story's question now: kind 1 after a kill, 2 after he
        /// hurt someone, 3 after a save; full asks the whole question, otherwise the short one
        /// again. The meter stands at his record, and his answer is only logged.
        /// </summary>
        private void AskNow(int kind, bool full)
        {
            SetOpen(false);
            float r = SwingMorality.Record;
            SwingStoryOpening.Ask(kind, r, r, full,
                (k, side) => Debug.Log("[SWING] settings · the question " + k + " answered: " + (side == SwingStoryOpening.Hero ? "hero" : "villain")));
        }

        /// <summary>Shuts the settings and opens the city map in their place.</summary>
        private void OpenCityMap()
        {
            SetOpen(false);
            SetMap(true);
        }

        private void ResetEnemiesTab() => ResetGroup("enemies");
        private void ResetPoliceTab() => ResetGroup("police");
        private void ResetWorldTab() => ResetGroup("world");
        private void ResetHealthTab() => ResetGroup("health");
        private void ResetMoralityTab() => ResetGroup("morality");
        private void ResetArmyTab() => ResetGroup("army");
        private void ResetHybridTab() => ResetGroup("hybrid");
        private void ResetEverything() => ResetGroup(null);

        /// <summary>
        /// Finishes the army row just added: its key (the name it is saved and arranged under),
        /// its default, and when a change to it takes effect, "live" or "next retry". Every change
        /// to it is then recorded through ArmyWrap.
        /// </summary>
        private void ArmyDef(string key, float def, string when)
        {
            if (_rows.Count == 0) return;
            Row r = _rows[_rows.Count - 1];
            r.Key = key;
            r.Default = def;
            ArmyWrap(r, when);
        }

        /// <summary>The scene's post effects, looked up again while there are none.</summary>
        private SwingPostFX PostFX()
        {
            if (!postfx) postfx = FindAnyObjectByType<SwingPostFX>();
            return postfx;
        }

        /// <summary>
        /// The clock of the scene's time of day, 0 to 100 over a day. With no time of day in the
        /// scene it reads 0 and a change goes nowhere.
        /// </summary>
        private float WorldTimeOfDay()
        {
            if (!tod) tod = FindAnyObjectByType<SwingTimeOfDay>();
            return tod ? tod.GetTOD() : 0f;
        }

        private void SetWorldTimeOfDay(float v)
        {
            if (!tod) tod = FindAnyObjectByType<SwingTimeOfDay>();
            if (tod) tod.SetTOD(v);
        }

        /// <summary>The clock as a whole number and the part of the day it falls in.</summary>
        private static string WorldTimeOfDayText(float v) => Mathf.Round(v) + " · " + TodName(v);
    }
}
