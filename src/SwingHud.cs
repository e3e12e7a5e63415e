using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The HUD: what each system asks it to show this frame (prompts, the mission's step,
    /// objective, counts and clocks, tags), which screen owns it, and whether tips are shown.
    /// </summary>
    public static class SwingHud
    {
        /// <summary>How much a prompt matters: a higher one wins the prompt line.</summary>
        public enum Pri { Teach, Interact, Mission }

        /// <summary>What owns the middle of the screen.</summary>
        public enum Owner { None, Wheel, Card }

        /// <summary>Tips shown (the row's Def is 1).</summary>
        public static bool Tips = true;

        /// <summary>True while the HUD shows play (no menu, scene or hidden HUD).</summary>
        public static bool Play => !SwingHomeScreen.HudSuppressed && !SwingSettingsMenu.IsOpen;

        /// <summary>What owns the middle of the screen now.</summary>
        public static Owner Now { get; private set; }

        /// <summary>Where the top centre's lines end, in pixels, for what is drawn under them.</summary>
        public static float TopCentreBottom { get; private set; }

        static int _frame = -1;
        static Pri _pri;
        static readonly List<SwingAsk> _asks = new List<SwingAsk>();
        static string _line;
        static readonly Dictionary<string, string> _lines = new Dictionary<string, string>();

        /// <summary>Starts a fresh frame of requests on the first request of a frame.</summary>
        static bool Take(Pri pri)
        {
            if (_frame != Time.frameCount) { _frame = Time.frameCount; _asks.Clear(); _line = null; _lines.Clear(); _pri = pri; return true; }
            if (pri < _pri) return false;
            if (pri > _pri) { _asks.Clear(); _line = null; _pri = pri; }
            return true;
        }

        /// <summary>Asks for one prompt this frame.</summary>
        public static void Prompt(SwingAsk ask, Pri pri)
        {
            if (Take(pri) && !ask.None) _asks.Add(ask);
        }

        /// <summary>Asks for the first count prompts of asks this frame; stack puts them one over another.</summary>
        public static void Prompt(SwingAsk[] asks, int count, Pri pri, bool stack = true)
        {
            if (!Take(pri) || asks == null) return;
            for (int i = 0; i < count && i < asks.Length; i++) if (!asks[i].None) _asks.Add(asks[i]);
        }

        /// <summary>Asks for a whole line in place of the prompts this frame.</summary>
        public static void PromptLine(string line, Pri pri)
        {
            if (Take(pri)) _line = line;
        }

        static void Say(string id, string text)
        {
            if (_frame != Time.frameCount) Take(Pri.Teach);
            _lines[id] = text;
        }

        /// <summary>A tag at the top of the screen this frame.</summary>
        public static void Tag(string id, string text, Color colour) => Say(id, text);

        /// <summary>The mission's step this frame.</summary>
        public static void Step(string id, string text) => Say(id, text);

        /// <summary>The mission's objective this frame.</summary>
        public static void Objective(string text) => Say("objective", text);

        /// <summary>A count this frame: its label and value.</summary>
        public static void Count(string id, string label, string value) => Say(id, label + "  " + value);

        /// <summary>A count this frame in a colour and a text size.</summary>
        public static void Count(string id, string label, int value, Color colour, int size) => Say(id, label + "  " + value);

        /// <summary>A clock this frame: seconds, counting up or down.</summary>
        public static void Clock(string id, string label, float seconds, bool up)
        {
            int s = Mathf.Max(0, Mathf.FloorToInt(seconds));
            Say(id, label + "  " + (s / 60) + ":" + (s % 60).ToString("00"));
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Spawn()
        {
            if (Object.FindAnyObjectByType<View>()) return;
            var go = new GameObject("~SwingHud") { hideFlags = HideFlags.HideAndDontSave };
            Object.DontDestroyOnLoad(go);
            go.AddComponent<View>();
        }

        /// <summary>
        /// Draws what was asked for this frame: the lines at the top centre, the compass, the
        /// prompts along the foot (tips only while Tips is on), the minimap and speedometer, and the
        /// flow counter, each only while its setting is on.
        /// </summary>
        sealed class View : MonoBehaviour
        {
            SwingPlayerMotor _motor;

            void OnGUI()
            {
                if (Event.current.type != EventType.Repaint) return;
                TopCentreBottom = 0f;
                if (!Play || SwingSettingsMenu.MapShowing) return;
                float W = Screen.width, H = Screen.height, k = SwingUI.K;
                if (!_motor) _motor = FindAnyObjectByType<SwingPlayerMotor>();
                float y = Mathf.Round(24f * k);
                if (SwingCompass.StripOn) y = SwingCompass.DrawStrip(y);
                if (SwingCompass.LineOn) y = SwingCompass.DrawLine(y);
                bool now = _frame == Time.frameCount;
                if (now)
                    foreach (var kv in _lines)
                    {
                        float h = Mathf.Round(34f * k), w = SwingUI.Width(kv.Value, 24f, true) + 32f * k;
                        var r = new Rect(Mathf.Round((W - w) * 0.5f), y, w, h);
                        SwingUI.Plate(r, 0.55f);
                        SwingUI.Text(r, kv.Value, 24f, SwingUI.White, TextAnchor.MiddleCenter, true);
                        y += h + Mathf.Round(6f * k);
                    }
                TopCentreBottom = y;
                // A tip is a teaching prompt; with tips off only the others show.
                if (now && (Tips || _pri > Pri.Teach))
                {
                    float by = H - Mathf.Round(70f * k);
                    if (_line != null) SwingUI.Text(new Rect(0, by - 20f * k, W, 40f * k), _line, 24f, SwingUI.White, TextAnchor.MiddleCenter, true);
                    else if (_asks.Count > 0)
                    {
                        float gap = 28f * k, total = -gap;
                        foreach (var a in _asks) total += SwingGlyph.PromptSize(a).x + gap;
                        float x = (W - total) * 0.5f;
                        foreach (var a in _asks)
                        {
                            float w = SwingGlyph.PromptSize(a).x;
                            SwingGlyph.Prompt(new Vector2(x + w * 0.5f, by), a);
                            x += w + gap;
                        }
                    }
                }
                if (_motor)
                {
                    if (SwingRadar.Shown) SwingRadar.Draw(_motor);
                    if (SwingRadar.SpeedoShown) SwingRadar.DrawSpeed(_motor);
                    if (SwingFlowHud.Counter) SwingFlowHud.Draw(_motor);
                }
            }
        }
    }
}
