using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Turns the flat's plan geometry into solids he can walk among: sweeps the storey's loose
    /// colliders and assembles its walls and floors into merged solids between two heights.
    /// </summary>
    public static class SwingFlatSolids
    {
        /// <summary>Clears the colliders under geo between floorY and ceilY (metres); all clears the decor's too.</summary>
        public static void Sweep(Transform geo, float floorY, float ceilY, bool all) => throw new System.NotImplementedException("gap");

        /// <summary>Builds the merged solids of the storey between floorY and ceilY (metres).</summary>
        public static void Assemble(Transform geo, float floorY, float ceilY) => throw new System.NotImplementedException("gap");
    }
}
