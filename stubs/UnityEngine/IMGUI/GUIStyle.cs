// Stand-in for the Unity engine (headless): IMGUI styles, content, the skin, fonts and their enums.
// Text is measured, not rendered: 0.55 x font size a character, 1.2 x font size a line.
using System;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum TextClipping { Overflow, Clip }

    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    /// <summary>A font asset; headless it has only its name.</summary>
    public class Font : Object { }

    public class GUIContent
    {
        public GUIContent(string text) { this.text = text; }
        public string text { get; set; }
    }

    /// <summary>How a style looks in one state (normal, hover, active, focused).</summary>
    public class GUIStyleState
    {
        public Color textColor { get; set; } = new Color(0f, 0f, 0f, 1f);
        public Texture2D background { get; set; }

        internal GUIStyleState Copy() => new GUIStyleState { textColor = textColor, background = background };
    }

    public class GUIStyle
    {
        const int DefaultFontSize = 13;
        const float CharWidth = 0.55f, LineHeight = 1.2f;

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            normal = other.normal.Copy(); hover = other.hover.Copy();
            active = other.active.Copy(); focused = other.focused.Copy();
            var p = other.padding;
            padding = new RectOffset(p.left, p.right, p.top, p.bottom);
            font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle;
            alignment = other.alignment; wordWrap = other.wordWrap; richText = other.richText;
            clipping = other.clipping;
        }

        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        /// <summary>Space between the edge and the text.</summary>
        public RectOffset padding { get; set; } = new RectOffset(0, 0, 0, 0);
        public Font font { get; set; }
        /// <summary>Text size in points; 0 uses the default (13).</summary>
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public TextClipping clipping { get; set; }

        float Size => fontSize > 0 ? fontSize : DefaultFontSize;

        /// <summary>The size the content needs unwrapped: its longest line by its line count, plus padding.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            string[] lines = (content?.text ?? "").Split('\n');
            int longest = 0;
            foreach (var l in lines) longest = Math.Max(longest, l.Length);
            return new Vector2(longest * CharWidth * Size + padding.left + padding.right,
                               lines.Length * LineHeight * Size + padding.top + padding.bottom);
        }

        /// <summary>The height the content needs at the given width (wrapped at words if wordWrap).</summary>
        public float CalcHeight(GUIContent content, float width)
        {
            string[] paragraphs = (content?.text ?? "").Split('\n');
            int lines = 0;
            if (!wordWrap) lines = paragraphs.Length;
            else
            {
                int perLine = Math.Max(1, (int)((width - padding.left - padding.right) / (CharWidth * Size)));
                foreach (var p in paragraphs) lines += Wrapped(p, perLine);
            }
            return lines * LineHeight * Size + padding.top + padding.bottom;
        }

        /// <summary>Lines that greedy word wrapping makes of one paragraph; long words break.</summary>
        static int Wrapped(string paragraph, int perLine)
        {
            int lines = 1, used = 0;
            foreach (var word in paragraph.Split(' '))
            {
                int len = word.Length;
                if (used > 0 && used + 1 + len <= perLine) { used += 1 + len; continue; }
                if (used > 0) { lines++; used = 0; }
                while (len > perLine) { lines++; len -= perLine; }
                used = len;
            }
            return lines;
        }
    }

    /// <summary>The default look of IMGUI controls.</summary>
    public sealed class GUISkin
    {
        public GUIStyle label { get; set; } = new GUIStyle
        {
            normal = { textColor = new Color(0.9f, 0.9f, 0.9f, 1f) },
            padding = new RectOffset(2, 2, 1, 2), wordWrap = true, richText = true,
        };

        public GUIStyle textField { get; set; } = new GUIStyle
        {
            normal = { textColor = new Color(0.8f, 0.8f, 0.8f, 1f) },
            focused = { textColor = new Color(1f, 1f, 1f, 1f) },
            padding = new RectOffset(3, 3, 2, 2), clipping = TextClipping.Clip,
        };
    }
}
