using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>Car windows that break when shot and are made whole when the car is recycled.</summary>
    public static class SwingCarGlass
    {
        static readonly List<Transform> _tagged = new List<Transform>();

        /// <summary>Marks the car's glass parts (by the names given) as breakable.</summary>
        public static void Tag(Transform root, bool on, string[] names)
        {
            if (root == null) return;
            if (on) { if (!_tagged.Contains(root)) _tagged.Add(root); }
            else _tagged.Remove(root);
        }

        /// <summary>Makes every window of the car whole again.</summary>
        public static void RestoreAll(Transform root) { if (root != null && _tagged.Contains(root)) throw new System.NotImplementedException("gap"); }

        /// <summary>Breaks the car windows along a round's path; broke says which legs broke glass.</summary>
        public static void BreakAlongPath(List<Vector3> path, List<bool> broke, int round)
        {
            broke.Clear();
            for (int i = 0; i + 1 < path.Count; i++) broke.Add(false);
            if (_tagged.Count == 0) return;
            throw new System.NotImplementedException("gap");
        }
    }
}
