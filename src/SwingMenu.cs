using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The menus' own drawn controls: a word button and a scroll bar, in the settings look.
    /// </summary>
    public static class SwingMenu
    {
        /// <summary>Draws a button with its word in r: lit when selected, dimmed when not enabled,
        /// faded by alpha.</summary>
        public static void Button(Rect r, string word, bool selected, bool enabled, float alpha)
            => throw new System.NotImplementedException("gap");

        /// <summary>Draws a scroll bar in r: at is how far down the list is (0 to 1), shown the
        /// part of it in view (0 to 1), faded by alpha.</summary>
        public static void Scroll(Rect r, float at, float shown, float alpha)
            => throw new System.NotImplementedException("gap");
    }
}
