using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The subway: its stations' entrances, and the holes they leave in the ground.
    /// </summary>
    public static class SwingSubway
    {
        /// <summary>A flat rectangle, x0..x1 by z0..z1.</summary>
        public struct Rect2
        {
            public float x0, x1, z0, z1;
        }

        /// <summary>Where each station is, in source units.</summary>
        public static List<Vector3> Origins { get; } = new List<Vector3>();
        /// <summary>The holes the entrances leave in the ground.</summary>
        public static List<Rect2> Holes { get; } = new List<Rect2>();

        /// <summary>The pieces of a slab centred at cx, cz of w by d that the holes leave.</summary>
        /// <remarks>Null when no hole meets the slab, so it stays one piece. Each hole splits every
        /// piece it meets into the strips in front of and behind it (the piece's full width) and the
        /// strips at its sides (as deep as the hole).</remarks>
        public static List<Rect2> SlabPieces(float cx, float cz, float w, float d)
        {
            var pieces = new List<Rect2> { new Rect2 { x0 = cx - w * 0.5f, x1 = cx + w * 0.5f, z0 = cz - d * 0.5f, z1 = cz + d * 0.5f } };
            bool cut = false;
            foreach (var h in Holes)
            {
                for (int i = pieces.Count - 1; i >= 0; i--)
                {
                    var p = pieces[i];
                    if (h.x1 <= p.x0 || h.x0 >= p.x1 || h.z1 <= p.z0 || h.z0 >= p.z1) continue;
                    cut = true;
                    pieces.RemoveAt(i);
                    float z0 = Mathf.Max(p.z0, h.z0), z1 = Mathf.Min(p.z1, h.z1);
                    if (h.z0 > p.z0) pieces.Add(new Rect2 { x0 = p.x0, x1 = p.x1, z0 = p.z0, z1 = h.z0 });
                    if (h.z1 < p.z1) pieces.Add(new Rect2 { x0 = p.x0, x1 = p.x1, z0 = h.z1, z1 = p.z1 });
                    if (h.x0 > p.x0) pieces.Add(new Rect2 { x0 = p.x0, x1 = h.x0, z0 = z0, z1 = z1 });
                    if (h.x1 < p.x1) pieces.Add(new Rect2 { x0 = h.x1, x1 = p.x1, z0 = z0, z1 = z1 });
                }
            }
            return cut ? pieces : null;
        }
    }
}
