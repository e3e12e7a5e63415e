using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The skydive's landing target, on the ground below the tallest tower.
    /// </summary>
    public static class SwingSkyStop
    {
        /// <summary>True once the target is built.</summary>
        public static bool Ready { get; private set; }
        /// <summary>The target's middle, in metres.</summary>
        public static Vector3 Circle { get; private set; }

        /// <summary>Builds the target.</summary>
        public static void Build() => throw new System.NotImplementedException("gap");
    }
}
