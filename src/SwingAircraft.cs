using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// A jet he can fly (the carrier's F/A-18E and F-35C). Keeps the list of every jet in the
    /// world and whether he is at the stick of one.
    /// </summary>
    public sealed class SwingAircraft : MonoBehaviour
    {
        /// <summary>The airframe's size, in metres.</summary>
        public sealed class Rig { public float length, span; }

        /// <summary>Where a round met the pilot of a jet.</summary>
        public struct PilotHit
        {
            public SwingAircraft jet;
            public Vector3 at;
            public float dist;
        }

        /// <summary>Every jet in the world.</summary>
        public static readonly List<SwingAircraft> All = new List<SwingAircraft>();

        /// <summary>True while he flies one.</summary>
        public static bool Piloting { get; private set; }

        public Rig rig = new Rig();

        /// <summary>Whether a hover can take hold of it (not flown, not wrecked).</summary>
        public bool Holdable => isActiveAndEnabled;

        /// <summary>The world box the hover holds it by.</summary>
        public Bounds HoldBox
        {
            get
            {
                var b = new Bounds(transform.position, Vector3.zero);
                foreach (var r in GetComponentsInChildren<Renderer>()) b.Encapsulate(r.bounds);
                return b;
            }
        }

        void OnEnable() { if (!All.Contains(this)) All.Add(this); }
        void OnDisable() { All.Remove(this); }

        /// <summary>Takes him out of the cockpit at once, for the home screen.</summary>
        public static void LetGo() { if (Piloting) throw new System.NotImplementedException("gap"); }

        /// <summary>A round from a to b puts out the jets' lamps it crosses.</summary>
        public static void ShootLampsAlong(Vector3 a, Vector3 b, SwingAircraft skip, bool his) { if (All.Count > 0) throw new System.NotImplementedException("gap"); }

        /// <summary>True when a round from a to b meets a jet's pilot; pilot says where.</summary>
        public static bool PilotAlong(Vector3 a, Vector3 b, SwingAircraft skip, bool his, out PilotHit pilot)
        {
            pilot = default;
            if (All.Count == 0) return false;
            throw new System.NotImplementedException("gap");
        }

        /// <summary>The pilot takes the round.</summary>
        public static void PilotShot(in PilotHit pilot, Vector3 from, Vector3 dir, float hole) => throw new System.NotImplementedException("gap");

        /// <summary>The shell of the jet within reach of p, or null.</summary>
        public static SwingTraffic.Car ShellNear(Vector3 p, float reach, SwingAircraft skip, SwingTraffic.Car skipShell, bool his)
        {
            if (All.Count == 0) return null;
            throw new System.NotImplementedException("gap");
        }
    }
}
