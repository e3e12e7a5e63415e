using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The chapter title card: its heading and title over the screen.
    /// </summary>
    public static class SwingTitleCard
    {
        /// <summary>True while a card shows.</summary>
        public static bool Up { get; private set; }

        /// <summary>Paints a card: heading, title, a line under (null for none), faded by alpha, over ground.</summary>
        public static void Paint(string heading, string title, string under, float alpha, Color ground)
            => throw new System.NotImplementedException("gap");
    }
}
