using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The solid hulls of the cars on the street, that bodies are kept out of.</summary>
    public static class SwingCarHulls
    {
        /// <summary>Pushes pos (source units) out of every car hull, keeping radius clear.</summary>
        public static void KeepOut(ref Vector3 pos, float radius) => throw new System.NotImplementedException("gap");
    }
}
