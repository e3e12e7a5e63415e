using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>Car windows that break when shot and are made whole when the car is recycled.</summary>
    public static class SwingCarGlass
    {
        static readonly List<Transform> _tagged = new List<Transform>();
        /// <summary>The names of each tagged car's glass parts.</summary>
        static readonly Dictionary<Transform, string[]> _panes = new Dictionary<Transform, string[]>();

        /// <summary>Marks the car's glass parts (by the names given) as breakable.</summary>
        public static void Tag(Transform root, bool on, string[] names)
        {
            if (root == null) return;
            if (on) { if (!_tagged.Contains(root)) _tagged.Add(root); _panes[root] = names ?? new string[0]; }
            else { _tagged.Remove(root); _panes.Remove(root); }
        }

        /// <summary>Makes every window of the car whole again.</summary>
        public static void RestoreAll(Transform root)
        {
            if (root == null || !_panes.TryGetValue(root, out string[] names)) return;
            // A broken pane is one whose renderer is out; whole again, it shows.
            foreach (Renderer r in root.GetComponentsInChildren<Renderer>(true))
                if (System.Array.IndexOf(names, r.name) >= 0) r.enabled = true;
        }

        /// <summary>Breaks the car windows along a round's path; broke says which legs broke glass.</summary>
        public static void BreakAlongPath(List<Vector3> path, List<bool> broke, int round)
        {
            broke.Clear();
            for (int i = 0; i + 1 < path.Count; i++) broke.Add(false);
            if (_tagged.Count == 0) return;
            for (int k = _tagged.Count - 1; k >= 0; k--)
            {
                Transform root = _tagged[k];
                if (root == null) { _tagged.RemoveAt(k); continue; }
                if (!root.gameObject.activeInHierarchy || !_panes.TryGetValue(root, out string[] names)) continue;
                foreach (Renderer r in root.GetComponentsInChildren<Renderer>(false))
                {
                    if (!r.enabled || System.Array.IndexOf(names, r.name) < 0) continue;
                    Bounds b = r.bounds;
                    for (int i = 0; i + 1 < path.Count; i++)
                    {
                        Vector3 d = path[i + 1] - path[i];
                        float len = d.magnitude;
                        if (len < 1e-5f) continue;
                        // A pane the leg crosses goes out; the rifle's round makes no difference to glass.
                        if (!b.IntersectRay(new Ray(path[i], d / len), out float at) || at > len) continue;
                        r.enabled = false;
                        broke[i] = true;
                        break;
                    }
                }
            }
        }
    }
}
