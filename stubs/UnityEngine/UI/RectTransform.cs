// Stand-in for the Unity engine (headless): RectTransform, a Transform laid out inside its parent's rectangle.

namespace UnityEngine
{
    /// <summary>
    /// A UI rectangle: anchors on the parent's rectangle, a pivot, a size beyond the anchors and a
    /// position from the anchor point. The root of a screen-space canvas fills the screen.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        RectTransform() { }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 anchoredPosition { get; set; }

        /// <summary>The lower-left corner's offset from the lower-left anchor.</summary>
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
            }
        }

        /// <summary>The upper-right corner's offset from the upper-right anchor.</summary>
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += Vector2.Scale(d, pivot);
            }
        }

        /// <summary>The rectangle in its own space, with the pivot at the origin.</summary>
        public Rect rect
        {
            get
            {
                Vector2 size = ScreenCanvas(out var canvas)
                    ? new Vector2(Screen.width, Screen.height) / canvas.scaleFactor
                    : sizeDelta + Vector2.Scale(anchorMax - anchorMin, ParentSize());
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        /// <summary>Sets the size along one axis, keeping the anchors.</summary>
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 d = sizeDelta;
            d[i] = size - ParentSize()[i] * (anchorMax[i] - anchorMin[i]);
            sizeDelta = d;
        }

        Vector2 ParentSize() => parent is RectTransform p ? p.rect.size : Vector2.zero;

        /// <summary>True for the root of a screen-space canvas, whose rectangle the screen drives.</summary>
        bool ScreenCanvas(out Canvas canvas)
        {
            canvas = GetComponent<Canvas>();
            return canvas != null && canvas.isRootCanvas && canvas.renderMode != RenderMode.WorldSpace;
        }
    }
}
