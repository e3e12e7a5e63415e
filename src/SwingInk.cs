using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>Flat IMGUI fills: solid rectangles and outlines in one colour.</summary>
    public static class SwingInk
    {
        /// <summary>Fills r with c.</summary>
        public static void Fill(Rect r, Color c)
        {
            var was = GUI.color;
            GUI.color = c;
            GUI.DrawTexture(r, Texture2D.whiteTexture);
            GUI.color = was;
        }

        /// <summary>Draws the edge of r, width pixels thick, inside it.</summary>
        public static void Outline(Rect r, float width, Color c)
        {
            Fill(new Rect(r.x, r.y, r.width, width), c);
            Fill(new Rect(r.x, r.yMax - width, r.width, width), c);
            Fill(new Rect(r.x, r.y + width, width, r.height - 2f * width), c);
            Fill(new Rect(r.xMax - width, r.y + width, width, r.height - 2f * width), c);
        }
    }
}
