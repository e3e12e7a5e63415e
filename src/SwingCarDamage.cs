using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The damage each car has taken: its engine's health, worn down by rounds and crashes.</summary>
    public static class SwingCarDamage
    {
        static readonly Dictionary<SwingTraffic.Car, float> _engine = new Dictionary<SwingTraffic.Car, float>();

        /// <summary>What is left of the car's engine, 1 = whole.</summary>
        public static float Engine(SwingTraffic.Car car) => car != null && _engine.TryGetValue(car, out var e) ? e : 1f;

        /// <summary>Forgets the car's damage, when its shell is recycled.</summary>
        public static void Forget(SwingTraffic.Car car) { if (car != null) _engine.Remove(car); }

        /// <summary>A round hits the car at at; dent says whether the body may crunch this time.</summary>
        public static void Shot(SwingTraffic.Car car, Vector3 at, Vector3 dir, float hole, bool dent) => throw new System.NotImplementedException("gap");
    }
}
