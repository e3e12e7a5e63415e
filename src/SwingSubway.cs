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
        public static List<Rect2> SlabPieces(float cx, float cz, float w, float d) => throw new System.NotImplementedException("gap");
    }
}
