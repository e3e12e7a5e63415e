using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The ability wheel's icons.
    /// </summary>
    public static class SwingWheelIcons
    {
        /// <summary>The icon of the named ability.</summary>
        public static Texture2D Ability(string name) => throw new System.NotImplementedException("gap");
    }
}
