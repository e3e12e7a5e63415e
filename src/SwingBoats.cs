using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The boats on the water: the marina's boats he can take, the ripper, and whether he is at
    /// a helm.
    /// </summary>
    public sealed class SwingBoats : MonoBehaviour
    {
        /// <summary>A boat as the city map shows it.</summary>
        public struct MapBoat
        {
            /// <summary>Where it is, in metres.</summary>
            public Vector3 at;
            /// <summary>Its heading in degrees, and its length in metres.</summary>
            public float yaw, length;
            /// <summary>True for the one he drives, and for the ripper.</summary>
            public bool mine, ripper;
        }

        /// <summary>Boats in the world (SETTINGS &gt; WORLD &gt; boats).</summary>
        public static bool On = true;
        /// <summary>Invert the boat chase camera's x (SETTINGS &gt; GAME); the row's Def is 1.</summary>
        public static bool CamInvertX = true;

        /// <summary>True while he is at a boat's helm.</summary>
        public static bool AtHelm { get; private set; }

        static readonly List<Transform> _hulls = new List<Transform>();

        /// <summary>Takes him from the helm at once, for the home screen.</summary>
        public static void LetGo() { if (AtHelm) throw new System.NotImplementedException("gap"); }

        /// <summary>Fills roots and sizes (length, height in metres) with every boat afloat.</summary>
        public static void Afloat(List<Transform> roots, List<Vector2> sizes)
        {
            roots.Clear(); sizes.Clear();
            if (_hulls.Count > 0) throw new System.NotImplementedException("gap");
        }

        /// <summary>True when c belongs to a boat; hull is its root and boat the boat.</summary>
        public static bool BoatAt(Collider c, out Transform hull, out SwingBoats boat)
        {
            hull = null; boat = null;
            if (c == null) return false;
            boat = c.GetComponentInParent<SwingBoats>();
            if (boat == null) return false;
            hull = boat.transform;
            return true;
        }

        /// <summary>True when the ray meets a boat within limit; boat, at and dist say where.</summary>
        public static bool RayBoat(Ray ray, float limit, out Transform boat, out Vector3 at, out float dist)
        {
            boat = null; at = default; dist = float.MaxValue;
            if (_hulls.Count == 0) return false;
            throw new System.NotImplementedException("gap");
        }

        /// <summary>The deck's footstep sound under p, or null when he is on no boat.</summary>
        public static string DeckStepUnder(Vector3 p)
        {
            if (_hulls.Count == 0) return null;
            throw new System.NotImplementedException("gap");
        }

        /// <summary>Fills into with every boat for the map.</summary>
        public static void MapBoats(List<MapBoat> into)
        {
            into.Clear();
            if (_hulls.Count > 0) throw new System.NotImplementedException("gap");
        }

        /// <summary>True when the city has a marina; at is where, in metres.</summary>
        public static bool MarinaAt(out Vector3 at)
        {
            at = _marina ?? default;
            return _marina.HasValue;
        }

        /// <summary>The marina's place, once the city has laid one out.</summary>
        static Vector3? _marina;

        void OnEnable() { if (!_hulls.Contains(transform)) _hulls.Add(transform); }
        void OnDisable() { _hulls.Remove(transform); }
    }
}
