using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>Fire effects: sparks and flame.</summary>
    public static class SwingFire
    {
        /// <summary>A burst of count sparks at at, flying at speed.</summary>
        public static void Sparks(Vector3 at, int count, float speed) => throw new System.NotImplementedException("gap");
    }
}
