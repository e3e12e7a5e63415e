// Stand-in for the Unity engine (headless): GUI and GUIUtility, the immediate-mode GUI that
// OnGUI draws with. Labels and text fields record their text and screen rect (GUIHost.Drawn);
// text fields take focus on a click and typed characters; textures draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        static Matrix4x4 _matrix = Matrix4x4.identity;
        static GUISkin _skin;
        static readonly List<Vector2> _clips = new List<Vector2>();
        static int _call, _seq;
        static string _nextName, _wantFocus;
        static readonly Dictionary<int, string> _names = new Dictionary<int, string>();

        /// <summary>Maps GUI space to the screen; reset to identity before each OnGUI.</summary>
        public static Matrix4x4 matrix { get => _matrix; set => _matrix = value; }

        /// <summary>Tint of what is drawn; reset to white before each OnGUI.</summary>
        public static Color color { get; set; } = Color.white;

        /// <summary>Sort order of the script's GUI: lower is in front and sees input first.</summary>
        public static int depth { get; set; }

        public static GUISkin skin => _skin ??= new GUISkin();

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Check();
            if (Event.current.type == EventType.Repaint) Record(text, position, style.normal);
        }

        public static string TextField(Rect position, string text, int maxLength, GUIStyle style) =>
            Field(position, text, maxLength, style, null);

        public static string PasswordField(Rect position, string password, char maskChar, int maxLength, GUIStyle style) =>
            Field(position, password, maxLength, style, maskChar);

        public static void DrawTexture(Rect position, Texture image) => Check();
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) => Check();
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) => Check();
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords, bool alphaBlend) => Check();

        /// <summary>Starts a group: what follows is placed relative to the rect's corner.</summary>
        public static void BeginClip(Rect position)
        {
            Check();
            Vector2 o = Offset();
            _clips.Add(new Vector2(o.x + position.x, o.y + position.y));
        }

        public static void EndClip()
        {
            Check();
            if (_clips.Count > 0) _clips.RemoveAt(_clips.Count - 1);
        }

        /// <summary>Names the next control, for FocusControl and GetNameOfFocusedControl.</summary>
        public static void SetNextControlName(string name) { _nextName = name; }

        public static string GetNameOfFocusedControl() =>
            GUIUtility.keyboardControl != 0 && _names.TryGetValue(GUIUtility.keyboardControl, out var n) ? n : "";

        /// <summary>Gives the keyboard to the named control (now, or when it is next made).</summary>
        public static void FocusControl(string name)
        {
            _wantFocus = null;
            if (string.IsNullOrEmpty(name)) { GUIUtility.keyboardControl = 0; return; }
            foreach (var kv in _names)
                if (kv.Value == name) { GUIUtility.keyboardControl = kv.Key; return; }
            _wantFocus = name;
        }

        static string Field(Rect position, string text, int maxLength, GUIStyle style, char? mask)
        {
            Check();
            text ??= "";
            int id = NextControl();
            Event e = Event.current;
            switch (e.type)
            {
                case EventType.MouseDown:
                    if (position.Contains(e.mousePosition))
                    {
                        GUIUtility.hotControl = id;
                        GUIUtility.keyboardControl = id;
                        e.Use();
                    }
                    break;
                case EventType.MouseUp:
                    if (GUIUtility.hotControl == id) { GUIUtility.hotControl = 0; e.Use(); }
                    break;
                case EventType.KeyDown:
                    if (GUIUtility.keyboardControl != id) break;
                    if (e.keyCode == KeyCode.Backspace)
                    {
                        if (text.Length > 0) text = text.Substring(0, text.Length - 1);
                        e.Use();
                    }
                    else if (e.character >= ' ' && e.character != (char)127)
                    {
                        if (maxLength < 0 || text.Length < maxLength) text += e.character;
                        e.Use();
                    }
                    break;
                case EventType.Repaint:
                    Record(mask.HasValue ? new string(mask.Value, text.Length) : text, position,
                        GUIUtility.keyboardControl == id ? style.focused : style.normal);
                    break;
            }
            return text;
        }

        static void Check()
        {
            if (Event.current == null) throw new ArgumentException("You can only call GUI functions from inside OnGUI.");
        }

        /// <summary>A control id, stable from pass to pass while the script makes the same controls.</summary>
        static int NextControl()
        {
            int id = (_call + 1) * 100000 + ++_seq;
            if (_nextName != null)
            {
                _names[id] = _nextName;
                if (_wantFocus == _nextName) { GUIUtility.keyboardControl = id; _wantFocus = null; }
                _nextName = null;
            }
            else _names.Remove(id);
            return id;
        }

        static void Record(string text, Rect position, GUIStyleState state)
        {
            if (string.IsNullOrEmpty(text) || color.a * state.textColor.a <= 0f) return;
            GUIHost.Drawn.Add((text, ToScreen(position)));
        }

        /// <summary>Resets the per-script state before one script's OnGUI.</summary>
        internal static void BeginCall(int call)
        {
            _matrix = Matrix4x4.identity;
            color = Color.white;
            depth = 0;
            _clips.Clear();
            _call = call;
            _seq = 0;
            _nextName = null;
        }

        internal static void ResetState()
        {
            _names.Clear();
            _wantFocus = _nextName = null;
        }

        static Vector2 Offset() => _clips.Count == 0 ? new Vector2(0f, 0f) : _clips[_clips.Count - 1];

        /// <summary>A GUI-space rect on the screen: the bounds of its corners after clips and matrix.</summary>
        internal static Rect ToScreen(Rect r)
        {
            Vector2 o = Offset();
            var m = Affine.Of(_matrix);
            float x0 = r.x + o.x, y0 = r.y + o.y, x1 = x0 + r.width, y1 = y0 + r.height;
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            foreach (var (px, py) in new[] { (x0, y0), (x1, y0), (x0, y1), (x1, y1) })
            {
                m.Apply(px, py, out float sx, out float sy);
                minX = Math.Min(minX, sx); maxX = Math.Max(maxX, sx);
                minY = Math.Min(minY, sy); maxY = Math.Max(maxY, sy);
            }
            return new Rect(minX, minY, maxX - minX, maxY - minY);
        }

        /// <summary>A screen point (origin top left) in the current GUI space.</summary>
        internal static Vector2 ToGui(Vector2 screen)
        {
            Affine.Of(_matrix).Inverse().Apply(screen.x, screen.y, out float x, out float y);
            Vector2 o = Offset();
            return new Vector2(x - o.x, y - o.y);
        }

        /// <summary>GUI.matrix = GUI.matrix * (a turn or scale about a GUI-space pivot).</summary>
        internal static void AboutPivot(Affine local, Vector2 pivot)
        {
            Vector2 o = Offset();
            float px = pivot.x + o.x, py = pivot.y + o.y;
            var there = new Affine(1, 0, 0, 1, px, py);
            var back = new Affine(1, 0, 0, 1, -px, -py);
            _matrix = Affine.Of(_matrix).Times(there).Times(local).Times(back).Into(_matrix);
        }

        /// <summary>The 2D part of a GUI matrix: x' = a x + c y + tx, y' = b x + d y + ty.</summary>
        internal readonly struct Affine
        {
            readonly float a, b, c, d, tx, ty;

            public Affine(float a, float b, float c, float d, float tx, float ty)
            {
                this.a = a; this.b = b; this.c = c; this.d = d; this.tx = tx; this.ty = ty;
            }

            // Matrix4x4's index runs down the columns: [row + 4 * column].
            public static Affine Of(Matrix4x4 m) => new Affine(m[0], m[1], m[4], m[5], m[12], m[13]);

            public Matrix4x4 Into(Matrix4x4 m)
            {
                m[0] = a; m[1] = b; m[4] = c; m[5] = d; m[12] = tx; m[13] = ty;
                return m;
            }

            public void Apply(float x, float y, out float ox, out float oy)
            {
                ox = a * x + c * y + tx;
                oy = b * x + d * y + ty;
            }

            /// <summary>This after n: (this * n)(p) = this(n(p)).</summary>
            public Affine Times(Affine n) => new Affine(
                a * n.a + c * n.b, b * n.a + d * n.b,
                a * n.c + c * n.d, b * n.c + d * n.d,
                a * n.tx + c * n.ty + tx, b * n.tx + d * n.ty + ty);

            public Affine Inverse()
            {
                float det = a * d - b * c;
                if (Math.Abs(det) < 1e-12f) return new Affine(1, 0, 0, 1, 0, 0);
                float ia = d / det, ib = -b / det, ic = -c / det, id = a / det;
                return new Affine(ia, ib, ic, id, -(ia * tx + ic * ty), -(ib * tx + id * ty));
            }
        }
    }

    public static class GUIUtility
    {
        /// <summary>The control that has the keyboard; 0 for none.</summary>
        public static int keyboardControl { get; set; }

        /// <summary>The control that holds the mouse between its down and up.</summary>
        internal static int hotControl;

        /// <summary>The clipboard (kept in memory headless).</summary>
        public static string systemCopyBuffer { get; set; } = "";

        /// <summary>Turns what follows by angle degrees (clockwise on screen) about a GUI-space point.</summary>
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            double rad = angle * Math.PI / 180.0;
            float cos = (float)Math.Cos(rad), sin = (float)Math.Sin(rad);
            GUI.AboutPivot(new GUI.Affine(cos, sin, -sin, cos, 0, 0), pivotPoint);
        }

        /// <summary>Scales what follows about a GUI-space point.</summary>
        public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint)
        {
            GUI.AboutPivot(new GUI.Affine(scale.x, 0, 0, scale.y, 0, 0), pivotPoint);
        }
    }
}
