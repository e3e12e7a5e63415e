using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The city's pigeons.
    /// </summary>
    public static class SwingPigeons
    {
        /// <summary>The birds on the ledges and the street, metres; empty until the city has any.</summary>
        public static readonly List<Transform> All = new List<Transform>();

        /// <summary>Puts up the pigeons within radius of at.</summary>
        public static void Disturb(Vector3 at, float radius)
        {
            // Each bird near enough takes off: up and away from the noise.
            for (int i = All.Count - 1; i >= 0; i--)
            {
                Transform p = All[i];
                if (p == null) { All.RemoveAt(i); continue; }
                Vector3 away = p.position - at;
                if (away.sqrMagnitude > radius * radius) continue;
                away.y = 0f;
                p.position += (away.sqrMagnitude > 1e-4f ? away.normalized : Vector3.forward) * 2f + Vector3.up * 3f;
            }
        }
    }
}
