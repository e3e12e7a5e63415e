using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// A gang's van (or a work truck) in the traffic: where it is and goes, its crew, and what
    /// has become of it. Source units.
    /// </summary>
    public sealed class SwingVan
    {
        /// <summary>True once it is set up in the city.</summary>
        public bool initialized;
        /// <summary>Its root in the scene.</summary>
        public Transform root;
        /// <summary>Where it is, its heading (radians) and speed.</summary>
        public Vector3 pos;
        public float yaw, speed;
        /// <summary>On the road: along z or x, and the way it goes (+1 or -1).</summary>
        public bool alongZ;
        public float dir = 1f;
        /// <summary>Traffic lets it pass until this time.</summary>
        public float letPassUntil;
        /// <summary>The men riding in it.</summary>
        public readonly List<SwingOpponent> passengers = new List<SwingOpponent>();
        /// <summary>How the cab sits off the body's model, for the driver's eye.</summary>
        public Vector3 cabShift;
        /// <summary>Its car kind in the traffic; null for the old fixed-size vans.</summary>
        public SwingTraffic.Kind? carKind;
        /// <summary>The traffic car shell it drives as.</summary>
        public SwingTraffic.Car Shell;
        /// <summary>Its box: the roof's height, half its width and half its length.</summary>
        public float BoxTop, BoxHalfW, BoxHalfL;
        /// <summary>Flags: the army's, driven by him, taken from its crew, loose (a physics body),
        /// with no driver, wrecked.</summary>
        public bool army, driven, taken, loose, noDriver, wrecked;

        /// <summary>Shows the cab's glass, or hides it for the driver's eye.</summary>
        public void SetCabGlass(bool shown)
        {
            if (root == null) return;
            foreach (Renderer r in root.GetComponentsInChildren<Renderer>(true))
                if (r.name.IndexOf("glass", System.StringComparison.OrdinalIgnoreCase) >= 0) r.enabled = shown;
        }

        /// <summary>True when x, z (source units) lies within its box grown by pad, turned to its heading.</summary>
        public bool Holds(float x, float z, float pad)
        {
            float dx = x - pos.x, dz = z - pos.z;
            float s = Mathf.Sin(yaw), c = Mathf.Cos(yaw);
            float along = dx * s + dz * c, across = dx * c - dz * s;
            return Mathf.Abs(along) < BoxHalfL + pad && Mathf.Abs(across) < BoxHalfW + pad;
        }

        /// <summary>True when a van stands within pad of x, z.</summary>
        public static bool PointBlocked(float x, float z, float pad)
        {
            var vans = SwingVanController.AllVans;
            for (int i = 0; i < vans.Count; i++)
            {
                SwingVan v = vans[i];
                if (v != null && v.initialized && v.root != null && v.Holds(x, z, pad)) return true;
            }
            return false;
        }
    }
}
