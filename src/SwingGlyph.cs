using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>Draws button glyphs and whole prompts (glyph and verb) with IMGUI.</summary>
    public static class SwingGlyph
    {
        static GUIStyle _style;

        /// <summary>A glyph's height and the size of the name on it, in design pixels.</summary>
        const float CapH = 40f, CapText = 20f, VerbText = 22f, Gap = 10f;

        static GUIStyle Style(float size, TextAnchor anchor)
        {
            if (_style == null) _style = new GUIStyle { clipping = TextClipping.Overflow, wordWrap = false, richText = false };
            _style.font = SwingType.Lettering;
            _style.fontSize = Mathf.Max(1, Mathf.RoundToInt(size * SwingUI.K));
            _style.fontStyle = FontStyle.Bold;
            _style.alignment = anchor;
            return _style;
        }

        /// <summary>
        /// What a button's glyph reads: the pad's name for it while a pad is in hand (PlayStation
        /// names on that pad), the key otherwise. A prompt with no pad button always reads its key.
        /// </summary>
        static string Name(SwingBtn pad, string key)
        {
            if (!SwingPrompt.Pad || (int)pad < 0) return key ?? "";
            bool ps = SwingPrompt.PlayStation;
            switch (pad)
            {
                case SwingBtn.A: return ps ? "CROSS" : "A";
                case SwingBtn.B: return ps ? "CIRCLE" : "B";
                case SwingBtn.X: return ps ? "SQUARE" : "X";
                case SwingBtn.Y: return ps ? "TRIANGLE" : "Y";
                case SwingBtn.LB: return ps ? "L1" : "LB";
                case SwingBtn.RB: return ps ? "R1" : "RB";
                case SwingBtn.LT: return ps ? "L2" : "LT";
                case SwingBtn.RT: return ps ? "R2" : "RT";
                case SwingBtn.LSClick: return ps ? "L3" : "LS";
                case SwingBtn.RS: return ps ? "R3" : "RS";
                case SwingBtn.DPadUp: return "UP";
                case SwingBtn.DPadDown: return "DOWN";
                default: return "D-PAD";
            }
        }

        /// <summary>The width of a key cap reading text.</summary>
        internal static float KeyWidth(string text)
        {
            float k = SwingUI.K;
            float tw = Style(CapText, TextAnchor.MiddleCenter).CalcSize(new GUIContent(text ?? "")).x;
            // A cap is never narrower than it is tall.
            return Mathf.Max(CapH * k, tw + 20f * k);
        }

        /// <summary>Draws a key cap reading text centred on at, in colour.</summary>
        internal static Rect DrawKey(Vector2 at, string text, Color colour)
        {
            float k = SwingUI.K, w = KeyWidth(text), h = CapH * k;
            var r = new Rect(at.x - w * 0.5f, at.y - h * 0.5f, w, h);
            SwingInk.Outline(SwingBox.Snap(r), Mathf.Max(1f, Mathf.Round(2f * k)), colour);
            GUIStyle st = Style(CapText, TextAnchor.MiddleCenter);
            st.normal.textColor = colour;
            GUI.Label(r, text ?? "", st);
            return r;
        }

        /// <summary>Draws one button's glyph centred on at, or the key when no pad is in use.</summary>
        public static void Draw(Vector2 at, SwingBtn pad, string key, SwingGesture gesture, Vector2 dir, float alpha, float progress = -1f)
        {
            if (alpha <= 0f) return;
            Color c = new Color(1f, 1f, 1f, alpha * GUI.color.a);
            Rect r = DrawKey(at, Name(pad, key), c);
            // A hold shows how far it has gone as a bar along the cap's foot.
            if (gesture == SwingGesture.Hold && progress >= 0f)
                SwingInk.Fill(new Rect(r.x, r.yMax - 3f * SwingUI.K, r.width * Mathf.Clamp01(progress), 3f * SwingUI.K), c);
        }

        /// <summary>The width, in pixels, of one button's glyph.</summary>
        public static float Width(SwingBtn pad, string key) => KeyWidth(Name(pad, key));

        /// <summary>The glyph text of a whole prompt: one button, two together, or either of two.</summary>
        static string Caps(SwingAsk ask)
        {
            string a = Name(ask.btn, ask.key);
            if (!ask.two) return a;
            return a + (ask.together ? " + " : " / ") + Name(ask.btn2, ask.key2);
        }

        /// <summary>The size of a whole prompt.</summary>
        public static Vector2 PromptSize(SwingAsk ask)
        {
            if (ask.None) return Vector2.zero;
            float k = SwingUI.K;
            float w = KeyWidth(Caps(ask));
            if (!string.IsNullOrEmpty(ask.verb))
                w += Gap * k + Style(VerbText, TextAnchor.MiddleLeft).CalcSize(new GUIContent(ask.verb.ToUpperInvariant())).x;
            return new Vector2(w, CapH * k);
        }

        /// <summary>Draws a whole prompt centred on at; returns the box it took, for the mouse.</summary>
        public static Rect Prompt(Vector2 at, SwingAsk ask)
        {
            if (ask.None) return default;
            float k = SwingUI.K;
            Vector2 size = PromptSize(ask);
            var box = new Rect(at.x - size.x * 0.5f, at.y - size.y * 0.5f, size.x, size.y);
            Color c = new Color(1f, 1f, 1f, GUI.color.a);
            string caps = Caps(ask);
            Rect cap = DrawKey(new Vector2(box.x + KeyWidth(caps) * 0.5f, at.y), caps, c);
            if (ask.gesture == SwingGesture.Hold && ask.progress >= 0f)
                SwingInk.Fill(new Rect(cap.x, cap.yMax - 3f * k, cap.width * Mathf.Clamp01(ask.progress), 3f * k), c);
            if (!string.IsNullOrEmpty(ask.verb))
            {
                GUIStyle st = Style(VerbText, TextAnchor.MiddleLeft);
                st.normal.textColor = c;
                GUI.Label(new Rect(cap.xMax + Gap * k, box.y, box.xMax - cap.xMax - Gap * k, box.height), ask.verb.ToUpperInvariant(), st);
            }
            return box;
        }
    }
}
