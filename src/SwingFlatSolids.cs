using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Turns the flat's plan geometry into solids he can walk among: sweeps the storey's loose
    /// colliders and assembles its walls and floors into merged solids between two heights.
    /// </summary>
    /// <remarks>
    /// Sweep takes the plain box colliders of the storey's fixed pieces off them (the pieces that
    /// move or that he uses, named "~nomerge", keep theirs unless all is asked) and keeps their
    /// world boxes; Assemble merges those boxes where two meet face to face and puts one collider
    /// on each merged box.
    /// </remarks>
    public static class SwingFlatSolids
    {
        static readonly List<Bounds> _swept = new List<Bounds>();

        /// <summary>Clears the colliders under geo between floorY and ceilY (metres); all clears the decor's too.</summary>
        public static void Sweep(Transform geo, float floorY, float ceilY, bool all)
        {
            _swept.Clear();
            foreach (var c in geo.GetComponentsInChildren<BoxCollider>())
            {
                if (c.attachedRigidbody != null || c.isTrigger) continue;
                var b = c.bounds;
                if (b.min.y < floorY - 0.05f || b.max.y > ceilY + 0.05f) continue;
                string n = c.gameObject.name;
                if (n.Contains("~nomerge") && !(all && n.StartsWith("Fitting"))) continue;
                if (c.GetComponent<MonoBehaviour>() != null) continue;
                _swept.Add(b);
                Object.Destroy(c);
            }
        }

        /// <summary>Builds the merged solids of the storey between floorY and ceilY (metres).</summary>
        public static void Assemble(Transform geo, float floorY, float ceilY)
        {
            var boxes = new List<Bounds>(_swept);
            _swept.Clear();
            bool merged = true;
            while (merged)
            {
                merged = false;
                for (int i = 0; i < boxes.Count && !merged; i++)
                    for (int j = i + 1; j < boxes.Count; j++)
                    {
                        if (!Joins(boxes[i], boxes[j])) continue;
                        var b = boxes[i];
                        b.Encapsulate(boxes[j]);
                        boxes[i] = b;
                        boxes.RemoveAt(j);
                        merged = true;
                        break;
                    }
            }
            var holder = new GameObject("FlatSolids").transform;
            holder.SetParent(geo, true);
            foreach (var b in boxes)
            {
                var c = holder.gameObject.AddComponent<BoxCollider>();
                c.center = holder.InverseTransformPoint(b.center);
                c.size = holder.InverseTransformVector(b.size);
                c.size = new Vector3(Mathf.Abs(c.size.x), Mathf.Abs(c.size.y), Mathf.Abs(c.size.z));
            }
            Debug.Log($"[SWING] flat solids · {boxes.Count} merged solids between {floorY:0.0} and {ceilY:0.0} m");
        }

        /// <summary>True when two boxes share two extents and touch (or overlap) along the third, so together they are one box.</summary>
        static bool Joins(Bounds a, Bounds b)
        {
            const float E = 0.01f;
            bool sx = Mathf.Abs(a.min.x - b.min.x) < E && Mathf.Abs(a.max.x - b.max.x) < E;
            bool sy = Mathf.Abs(a.min.y - b.min.y) < E && Mathf.Abs(a.max.y - b.max.y) < E;
            bool sz = Mathf.Abs(a.min.z - b.min.z) < E && Mathf.Abs(a.max.z - b.max.z) < E;
            bool tx = a.min.x <= b.max.x + E && b.min.x <= a.max.x + E;
            bool tz = a.min.z <= b.max.z + E && b.min.z <= a.max.z + E;
            bool ty = a.min.y <= b.max.y + E && b.min.y <= a.max.y + E;
            return (sy && sz && tx) || (sy && sx && tz) || (sx && sz && ty);
        }
    }
}
