using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// How opponents look.
    /// </summary>
    public static class SwingOpponentVisual
    {
        /// <summary>The skin tone of look skin.</summary>
        public static Color SkinTone(int skin) => throw new System.NotImplementedException("gap");
    }
}
