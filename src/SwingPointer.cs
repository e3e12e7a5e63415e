/*
 * A static menu cursor samples the gamepad and mouse at most once per frame, decides which one
 * drives the position, clamps it to the UI area and derives one-frame button edges from the
 * combined primary button. Click, Holding and Over then test the stored position against rects, so
 * Update must run earlier in the frame than they do. Draw paints either a tinted ring or a
 * stick-mode arrow, both built into textures on first use and cached.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Swing.UnityPort
{
    /// <summary>
    /// One menu cursor, in UI units (screen pixels over the UI scale), moved by
    /// the mouse or by the gamepad's left stick, whichever moved last.
    /// </summary>
    public static class SwingPointer
    {
        /// <summary>
        /// Screen pixels per second at full deflection; Update divides by uiScale, so at scale 2 a
        /// full push moves 260 UI units a second.
        /// </summary>
        public const float StickSpeed = 520f;

        /// <summary>
        /// Drawn size in UI units; the 48x80 texture is shrunk by 3.2 on each axis.
        /// </summary>
        const float ArrowW = 15f;
        const float ArrowH = 25f;

        /// <summary>
        /// Starts at -1, which Time.frameCount never equals, so the first Update always runs.
        /// </summary>
        static int _frame = -1;
        static bool _prevDown;
        static Vector3 _prevMouse;
        static Vector2 _smoothedStick;
        static Texture2D _arrow;
        static Texture2D _brushRing;

        // The arrow's outline, in arrow units (four texels each).
        static readonly Vector2[] ArrowPoly = {
            new Vector2(0f, 0f),
            new Vector2(0f, 16.2f),
            new Vector2(3.9f, 12.4f),
            new Vector2(6.8f, 18.7f),
            new Vector2(9f, 17.7f),
            new Vector2(6.2f, 11.5f),
            new Vector2(11.1f, 11.5f)
        };

        public static Vector2 Position { get; private set; }
        // The stick moved the cursor last.
        public static bool PadOwns { get; private set; }
        public static bool Down { get; private set; }
        public static bool Pressed { get; private set; }
        public static bool Released { get; private set; }
        public static bool SecondaryPressed { get; private set; }

        // Once per frame at most; later calls in the same frame do nothing.
        public static void Update(float uiScale, float uiWidth, float uiHeight) {
            if (_frame == Time.frameCount) return;
            _frame = Time.frameCount;
            // Keeps the divisions below finite if a caller passes zero or a negative scale.
            uiScale = Mathf.Max(0.01f, uiScale);

            Vector2 stick = Vector2.zero;
            bool padDown = false;
            bool padBack = false;
            var pad = Gamepad.current;
            if (pad != null) {
                stick = pad.leftStick.ReadValue();
                padDown = pad.buttonSouth.isPressed;
                padBack = pad.buttonEast.wasPressedThisFrame;
            }

            Vector3 mouse = Input.mousePosition;
            // Only a move over 2 pixels (squared distance 4) counts, so a resting mouse that
            // jitters slightly cannot take the cursor back.
            bool mouseMoved = (mouse - _prevMouse).sqrMagnitude > 4f;
            _prevMouse = mouse;

            // Exponential smoothing that does not depend on frame rate: at 60 fps, 1 - e^-0.3
            // gives about 0.26 of the gap closed each frame.
            float follow = 1f - Mathf.Exp(-18f * Time.unscaledDeltaTime);
            _smoothedStick = Vector2.Lerp(_smoothedStick, stick, follow);
            // Once the stick is inside the 0.2 dead zone and the tail has decayed, snap to zero so
            // the cursor stops instead of creeping.
            if (stick.sqrMagnitude <= 0.04f && _smoothedStick.sqrMagnitude < 0.001f)
                _smoothedStick = Vector2.zero;

            bool stickLive = stick.sqrMagnitude > 0.04f || _smoothedStick.sqrMagnitude > 0.001f;
            if (!mouseMoved && stickLive) {
                PadOwns = true;
                // Stick up is positive y, but UI y grows downward, so y is negated.
                Position += new Vector2(_smoothedStick.x, -_smoothedStick.y)
                    * (Time.unscaledDeltaTime * StickSpeed / uiScale);
            } else if (mouseMoved || !PadOwns) {
                PadOwns = false;
                if (mouseMoved) _smoothedStick = Vector2.zero;
                // Input.mousePosition counts y from the bottom; this flips it and converts to UI
                // units.
                Position = new Vector2(mouse.x / uiScale, (Screen.height - mouse.y) / uiScale);
            }

            Position = new Vector2(Mathf.Clamp(Position.x, 0f, uiWidth), Mathf.Clamp(Position.y, 0f, uiHeight));

            bool down = padDown || Input.GetMouseButton(0);
            // Pressed and Released are each true for a single Update, taken from the combined
            // pad-or-mouse button.
            Pressed = down && !_prevDown;
            Released = !down && _prevDown;
            Down = down;
            _prevDown = down;
            SecondaryPressed = padBack || Input.GetMouseButtonDown(1);
        }

        // Clears every button state, and hands the cursor back to the mouse.
        public static void Rest() {
            // _prevDown is kept, so a button still held across Rest does not produce a fresh
            // Pressed on the next Update.
            SecondaryPressed = false;
            Released = false;
            Down = false;
            Pressed = false;
            PadOwns = false;
        }

        public static void Warp(Vector2 uiPosition) {
            Position = uiPosition;
            // Claiming the stick keeps the warped position through later Updates until the mouse
            // moves, and makes the arrow visible.
            PadOwns = true;
        }

        /// <summary>
        /// Rects must be given in the same UI units as Position.
        /// </summary>
        public static bool Click(Rect r) => Pressed && r.Contains(Position);
        public static bool Holding(Rect r) => Down && r.Contains(Position);
        public static bool Over(Rect r) => r.Contains(Position);

        // With a radius, a tinted brush ring; otherwise the arrow, only while
        // the stick owns the cursor.
        public static void Draw(Color tint, float radius = 0f) {
            Vector2 p = Position;
            if (radius > 0f) {
                // The tint is applied through GUI.color and the previous colour is put back
                // afterwards, so later GUI drawing is not affected.
                var prev = GUI.color;
                GUI.color = tint;
                GUI.DrawTexture(new Rect(p.x - radius, p.y - radius, radius * 2f, radius * 2f),
                    BrushRing(), ScaleMode.StretchToFill, true);
                GUI.color = prev;
                return;
            }
            if (!PadOwns) return;
            GUI.DrawTexture(new Rect(p.x, p.y, ArrowW, ArrowH), Arrow(), ScaleMode.StretchToFill, true);
        }

        static Texture2D BrushRing() {
            // Unity's bool conversion is false for a destroyed texture as well as for null, so one
            // is rebuilt in either case.
            if (_brushRing) return _brushRing;
            const int size = 128;
            // The middle of texel indices 0 to 127.
            const float centre = 63.5f;
            var pixels = new Color32[size * size];
            var white = new Color32(255, 255, 255, 255);
            for (int y = 0; y < size; y++) {
                for (int x = 0; x < size; x++) {
                    float dist = Vector2.Distance(new Vector2(x, y), new Vector2(centre, centre));
                    // Full cover within 7 texels of radius 62.5, fading to none at 8; for example
                    // dist 70 gives |7.5| - 7 = 0.5, so cover is 0.5.
                    float cover = 1f - Mathf.Clamp01(Mathf.Abs(dist - centre + 1f) - 8f + 1f);
                    // Texels that are skipped keep the array default of transparent black.
                    if (cover > 0f) {
                        white.a = (byte)Mathf.RoundToInt(cover * 255f);
                        pixels[y * size + x] = white;
                    }
                }
            }
            _brushRing = new Texture2D(size, size, TextureFormat.RGBA32, false) {
                name = "SwingPointer brush ring",
                hideFlags = HideFlags.HideAndDontSave,
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp
            };
            _brushRing.SetPixels32(pixels);
            _brushRing.Apply();
            return _brushRing;
        }

        // A black arrow with a white outline, drawn at four texels per unit.
        static Texture2D Arrow() {
            if (_arrow) return _arrow;
            int w = 48;
            int h = 80;
            var pixels = new Color32[w * h];
            var ink = new Color32(0, 0, 0, 255);
            var edge = new Color32(255, 255, 255, 255);
            var clear = new Color32(0, 0, 0, 0);
            for (int y = 0; y < h; y++) {
                for (int x = 0; x < w; x++) {
                    // Samples at the texel centre, converted to arrow units at four texels per
                    // unit.
                    float px = (x + 0.5f) / 4f;
                    float py = (y + 0.5f) / 4f;
                    // Texture rows start at the bottom while the outline's y grows downward, so
                    // rows are flipped to keep the tip at the top.
                    int index = (h - 1 - y) * w + x;
                    if (Inside(px, py)) pixels[index] = ink;
                    else if (DistanceToPoly(px, py) <= 0.85f) pixels[index] = edge;
                    else pixels[index] = clear;
                }
            }
            _arrow = new Texture2D(w, h, TextureFormat.RGBA32, false) {
                name = "SwingPointer arrow",
                hideFlags = HideFlags.HideAndDontSave,
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp
            };
            _arrow.SetPixels32(pixels);
            _arrow.Apply();
            return _arrow;
        }

        // Even-odd test against the arrow outline.
        static bool Inside(float x, float y) {
            bool inside = false;
            int count = ArrowPoly.Length;
            for (int i = 0; i < count; i++) {
                Vector2 p = ArrowPoly[i];
                Vector2 q = ArrowPoly[(i + 1) % count];
                // The first condition means the edge straddles y, which also guarantees q.y
                // differs from p.y, so the division is never by zero.
                if ((p.y > y) != (q.y > y) && x < (q.x - p.x) * (y - p.y) / (q.y - p.y) + p.x)
                    inside = !inside;
            }
            return inside;
        }

        // Distance to the nearest edge of the arrow outline.
        static float DistanceToPoly(float x, float y) {
            float best = float.MaxValue;
            int count = ArrowPoly.Length;
            for (int i = 0; i < count; i++) {
                Vector2 p = ArrowPoly[i];
                Vector2 edge = ArrowPoly[(i + 1) % count] - p;
                float lenSq = edge.sqrMagnitude;
                // The projection onto the edge is clamped to the segment; a zero-length edge falls
                // back to its start point.
                float along = lenSq <= 0f ? 0f
                    : Mathf.Clamp01(((x - p.x) * edge.x + (y - p.y) * edge.y) / lenSq);
                best = Mathf.Min(best, Vector2.Distance(new Vector2(x, y), p + edge * along));
            }
            return best;
        }
    }
}
