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

        static Material _mat;

        /// <summary>Sets count birds on the sill of a pane (its renderer's lower edge).</summary>
        public static void Perch(Renderer pane, int count)
        {
            if (pane == null) return;
            All.RemoveAll(p => p == null);
            if (_mat == null) _mat = new Material(Shader.Find("Standard")) { name = "Pigeon", color = new Color(0.45f, 0.46f, 0.5f) };
            Bounds b = pane.bounds;
            for (int i = 1; i <= count; i++)
            {
                float f = i / (count + 1f);
                var bird = SwingPrimitives.Create(null, "Pigeon", PrimitiveType.Sphere, _mat);
                bird.localScale = new Vector3(0.18f, 0.16f, 0.28f);
                bird.position = new Vector3(Mathf.Lerp(b.min.x, b.max.x, f), b.min.y + 0.08f, Mathf.Lerp(b.min.z, b.max.z, f));
                bird.SetParent(pane.transform.parent, true);
                All.Add(bird);
            }
        }

        /// <summary>Puts up the pigeons within radius of at.</summary>
        public static void Disturb(Vector3 at, float radius)
        {
            // Each bird near enough takes off: up and away from the noise.
            int up = 0;
            for (int i = All.Count - 1; i >= 0; i--)
            {
                Transform p = All[i];
                if (p == null) { All.RemoveAt(i); continue; }
                Vector3 away = p.position - at;
                if (away.sqrMagnitude > radius * radius) continue;
                away.y = 0f;
                p.position += (away.sqrMagnitude > 1e-4f ? away.normalized : Vector3.forward) * 2f + Vector3.up * 3f;
                up++;
            }
            if (up == 0) return;
            SwingSfx.PigeonsTakeOff(at);
            Debug.Log("[SWING] pigeons · " + up + " take off");
        }
    }
}
