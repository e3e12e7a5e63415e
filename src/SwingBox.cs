using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The menus' boxes: the paper panel, its frame, the arrows, and pixel snapping.</summary>
    public static class SwingBox
    {
        /// <summary>Rounds r to whole pixels.</summary>
        public static Rect Snap(Rect r)
        {
            float x = Mathf.Round(r.x), y = Mathf.Round(r.y);
            return new Rect(x, y, Mathf.Round(r.xMax) - x, Mathf.Round(r.yMax) - y);
        }

        /// <summary>Draws the frame around the whole screen of a menu.</summary>
        public static void Frame() => throw new System.NotImplementedException("gap");

        /// <summary>Draws a panel box at r.</summary>
        public static void Draw(Rect r, float alpha, bool lit) => throw new System.NotImplementedException("gap");

        /// <summary>Draws a value arrow at tip pointing along dir.</summary>
        public static void Arrow(Vector2 tip, Vector2 dir, float size, Color c) => throw new System.NotImplementedException("gap");

        /// <summary>Draws the ground texture over r.</summary>
        public static void Ground(Rect r, float alpha) => throw new System.NotImplementedException("gap");
    }
}
