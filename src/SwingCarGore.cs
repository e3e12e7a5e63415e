using System;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Gore from cars: what a car leaves when it strikes someone, wet ground and tyre tracks,
    /// and whether a blow at a speed kills.
    /// </summary>
    public sealed class SwingCarGore : MonoBehaviour
    {
        /// <summary>The gore factor a car's cuts scale by: the gore reach, or none with gore off.</summary>
        public static float GoreK => SwingBreakable.GoreOn ? SwingBreakable.GoreForce : 0f;

        /// <summary>True when a car blow at this speed change (m/s) kills.</summary>
        public static bool Lethal(float mps) => throw new System.NotImplementedException("gap");

        /// <summary>A car strikes the rival: the car's own gore is stamped.</summary>
        public static void StruckRival(Transform car, Vector3 vel, Vector3 feet, SwingEnemyMesh flesh, Color cloth, Action ruined, Func<Vector3> centre) => throw new System.NotImplementedException("gap");

        /// <summary>A car strikes a bystander.</summary>
        public static void StruckCiv(Transform car, Vector3 vel, SwingBystanders.Civ civ) => throw new System.NotImplementedException("gap");

        /// <summary>A car strikes an opponent.</summary>
        public static void StruckOpp(Transform car, Vector3 vel, SwingOpponent o, SwingOpponentDirector director) => throw new System.NotImplementedException("gap");

        /// <summary>Cleans the car with this root of its gore.</summary>
        public static void ClearCar(Transform root) => throw new System.NotImplementedException("gap");

        /// <summary>A splat on the ground where something lands.</summary>
        public static void GroundSplat(Vector3 at, Vector3 vel, float size, float alpha) => throw new System.NotImplementedException("gap");

        /// <summary>A spatter thrown from at along dir.</summary>
        public static void Spatter(Vector3 at, Vector3 dir, float speed, float size) => throw new System.NotImplementedException("gap");

        /// <summary>Wets the ground at at: radius, wetness and how long it lasts.</summary>
        public static void Wet(Vector3 at, float radius, float wet, float seconds) => throw new System.NotImplementedException("gap");

        /// <summary>Shows the tyre tracks as they were at replay time t.</summary>
        public static void TracksAt(float t) => throw new System.NotImplementedException("gap");

        /// <summary>Puts the tyre tracks back as they are now, after a replay.</summary>
        public static void TracksLive() => throw new System.NotImplementedException("gap");
    }
}
