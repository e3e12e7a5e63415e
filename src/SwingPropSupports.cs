using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The colliders props rest on, so a prop knows when what held it up is gone.
    /// </summary>
    public static class SwingPropSupports
    {
        static readonly HashSet<Collider> _all = new HashSet<Collider>();

        /// <summary>Counts col as something props rest on.</summary>
        public static void Register(Collider col) { if (col) _all.Add(col); }
    }
}
