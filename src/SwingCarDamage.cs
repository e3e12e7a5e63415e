using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The damage each car has taken: its engine's health, worn down by rounds and crashes.</summary>
    public static class SwingCarDamage
    {
        /// <summary>How much engine one round of hole size 1 takes when it lands by the engine.</summary>
        const float PerRound = 0.08f;
        /// <summary>A round elsewhere on the body takes this share of that.</summary>
        const float OffEngine = 0.35f;
        /// <summary>How far a crunching round pushes the panel it strikes in, m.</summary>
        const float DentDepth = 0.025f;

        static readonly Dictionary<SwingTraffic.Car, float> _engine = new Dictionary<SwingTraffic.Car, float>();
        static readonly HashSet<SwingTraffic.Car> _his = new HashSet<SwingTraffic.Car>();

        /// <summary>What is left of the car's engine, 1 = whole.</summary>
        public static float Engine(SwingTraffic.Car car) => car != null && _engine.TryGetValue(car, out var e) ? e : 1f;

        /// <summary>True when the last damage the car took was his.</summary>
        public static bool His(SwingTraffic.Car car) => car != null && _his.Contains(car);

        /// <summary>Forgets the car's damage, when its shell is recycled.</summary>
        public static void Forget(SwingTraffic.Car car) { if (car != null) { _engine.Remove(car); _his.Remove(car); } }

        /// <summary>A round hits the car at at; dent says whether the body may crunch this time.
        /// by is who fired (null: him or the world).</summary>
        public static void Shot(SwingTraffic.Car car, Vector3 at, Vector3 dir, float hole, bool dent, SwingOpponent by = null)
        {
            if (car == null || car.root == null) return;
            // The engine sits in the front half: a round there takes the whole share.
            Vector3 local = car.root.InverseTransformPoint(at);
            bool engine = local.z > 0f;
            float loss = PerRound * Mathf.Max(0.1f, hole) * (engine ? 1f : OffEngine);
            _engine[car] = Mathf.Max(0f, Engine(car) - loss);
            if (by == null) _his.Add(car); else _his.Remove(car);
            if (!dent) return;
            // The panel nearest the hit is pushed in along the round.
            Transform best = null;
            float bestSq = float.MaxValue;
            foreach (MeshRenderer r in car.root.GetComponentsInChildren<MeshRenderer>())
            {
                if (r.name == "ContactShadow" || r.name == "CarGore") continue;
                float sq = (r.transform.position - at).sqrMagnitude;
                if (sq < bestSq) { bestSq = sq; best = r.transform; }
            }
            if (best != null && dir.sqrMagnitude > 1e-6f) best.position += dir.normalized * DentDepth;
        }
    }
}
