using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// What a surface is made of, for its sounds.
    /// </summary>
    public static class SwingSurfaces
    {
        /// <summary>What the thing hit is made of.</summary>
        public static SwingSfx.Surface Of(RaycastHit hit) => throw new System.NotImplementedException("gap");
    }
}
