using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The teeth of broken glass left in frames, that rounds knock out.</summary>
    public static class SwingGlassShards
    {
        /// <summary>Knocks out the teeth a round from a to b (metres) passes.</summary>
        public static void ShootTeeth(Vector3 a, Vector3 b) => throw new System.NotImplementedException("gap");
    }
}
