using System;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Wounds on bodies built of flesh: rounds that open holes in a standing body, in the
    /// crossfire, along a line, and into a body that is already down.
    /// </summary>
    public sealed class SwingFleshDummy : MonoBehaviour
    {
        /// <summary>Above 0 while the hits dealt are not rounds (a web strike), so no bullet holes open.</summary>
        public static int NotARound;

        /// <summary>A round opens a hole in the body; ruined runs once it is torn apart.</summary>
        public static void Shot(SwingEnemyMesh f, Vector3 at, Vector3 dir, float hole, Color cloth, Action ruined = null, Action killed = null, Action hurt = null) => throw new System.NotImplementedException("gap");

        /// <summary>A round from someone else's gun passes through the body.</summary>
        public static void Crossfire(SwingEnemyMesh f, Vector3 at, Vector3 dir, float hole, Color cloth, Action ruined = null, Action hurt = null) => throw new System.NotImplementedException("gap");

        /// <summary>True when the line a to b passes through the body; p0 is where it enters.</summary>
        public static bool LineOn(SwingEnemyMesh f, Color cloth, SwingRigRagdoll rag, Vector3 a, Vector3 b, out Vector3 p0) => throw new System.NotImplementedException("gap");

        /// <summary>True when a round from from to to trips over a limp body; trip is where.</summary>
        public static bool LimpAlong(Vector3 from, Vector3 to, float hole, out Vector3 trip) => throw new System.NotImplementedException("gap");

        /// <summary>True when the body's limp form is kept as a corpse.</summary>
        public static bool Kept(SwingEnemyMesh m) => throw new System.NotImplementedException("gap");

        /// <summary>Keeps the opponent's limp body as a corpse, mapped to its joints; keep runs when kept.</summary>
        public static void Keeps(SwingEnemyMesh m, SwingOpponent o, int[] jmap, Action keep) => throw new System.NotImplementedException("gap");

        /// <summary>True when the line from to to passes near the downed opponent's body.</summary>
        public static bool Near(SwingOpponent o, int[] jmap, Vector3 from, Vector3 to) => throw new System.NotImplementedException("gap");

        /// <summary>A round into an opponent who is down: true when it struck; at is where.</summary>
        public static bool RoundIntoDown(SwingEnemyMesh m, Color cloth, SwingOpponent o, int[] jmap, Vector3 from, Vector3 to, float hole,
            Action kill, Action hurt, Action keep, bool crossfire, out Vector3 at) => throw new System.NotImplementedException("gap");

        /// <summary>A round into a ragdoll that is down (the rival): true when it struck; at is where.</summary>
        public static bool RoundIntoDown(SwingEnemyMesh m, Color cloth, SwingRigRagdoll rag, int[] jmap, Vector3 from, Vector3 to, float hole,
            Action ruined, Action hurt, Action struck, bool crossfire, out Vector3 at) => throw new System.NotImplementedException("gap");

        /// <summary>How far a wound of this age (seconds) has opened, 0 to 1.</summary>
        public static float Opening(float age) => throw new System.NotImplementedException("gap");

        /// <summary>Pushes every body's wounds to its renderers.</summary>
        public static void PushEvery() => throw new System.NotImplementedException("gap");

        /// <summary>Heals every wound on the body under root.</summary>
        public static void Clear(Transform root) => throw new System.NotImplementedException("gap");
    }
}
