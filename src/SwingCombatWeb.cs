using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// What each of his web lines holds in a fight: an opponent, the rival, a bystander or an
    /// actor, one per hand.
    /// </summary>
    public static class SwingCombatWeb
    {
        /// <summary>One hand's hold on a body.</summary>
        public sealed class Grab
        {
            public SwingOpponent opp;
            public SwingRival rival;
            public SwingBystanders.Civ civ;
            public SwingActor actor;

            /// <summary>True while the body held is still there to hold.</summary>
            public bool Valid => (opp != null && !opp.Dead) || rival != null || civ != null || actor != null;
        }

        public static Grab GrabL { get; private set; }
        public static Grab GrabR { get; private set; }

        public static SwingOpponent TargetL => GrabL?.opp;
        public static SwingOpponent TargetR => GrabR?.opp;
        public static SwingRival RivalL => GrabL?.rival;
        public static SwingRival RivalR => GrabR?.rival;
        public static SwingBystanders.Civ CivL => GrabL?.civ;
        public static SwingBystanders.Civ CivR => GrabR?.civ;
        public static SwingActor ActorL => GrabL?.actor;
        public static SwingActor ActorR => GrabR?.actor;

        /// <summary>True while either hand holds a body.</summary>
        public static bool AnyHeld => GrabL != null || GrabR != null;

        /// <summary>Puts a hold in one hand; false when it can't be taken.</summary>
        public static bool SetGrab(bool left, Grab g)
        {
            if (g == null || !g.Valid) return false;
            if (left) GrabL = g; else GrabR = g;
            return true;
        }

        /// <summary>Lets go with one hand.</summary>
        public static void ClearHand(bool left) { if (left) GrabL = null; else GrabR = null; }

        /// <summary>Lets go with both hands.</summary>
        public static void ClearAll() { GrabL = null; GrabR = null; }

        /// <summary>Lets go of this opponent, with whichever hands hold him.</summary>
        public static void ClearTarget(SwingOpponent o)
        {
            if (o == null) return;
            if (GrabL?.opp == o) GrabL = null;
            if (GrabR?.opp == o) GrabR = null;
        }

        /// <summary>Lets go of the rival, with whichever hands hold him.</summary>
        public static void ClearTarget(SwingRival r)
        {
            if (r == null) return;
            if (GrabL?.rival == r) GrabL = null;
            if (GrabR?.rival == r) GrabR = null;
        }

        /// <summary>How many hands hold this opponent.</summary>
        public static int HeldCountFor(SwingOpponent o) => o == null ? 0 : (GrabL?.opp == o ? 1 : 0) + (GrabR?.opp == o ? 1 : 0);

        /// <summary>How many hands hold this bystander.</summary>
        public static int HeldCountFor(SwingBystanders.Civ c) => c == null ? 0 : (GrabL?.civ == c ? 1 : 0) + (GrabR?.civ == c ? 1 : 0);

        /// <summary>Where the hold's line meets the body, in source units.</summary>
        public static Vector3 GrabPoint(Grab g)
        {
            if (g == null) return Vector3.zero;
            if (g.opp != null) return g.opp.N != null && g.opp.N.Length > 1 ? g.opp.N[1].pos : g.opp.anchor + Vector3.up * ChestUp;
            if (g.rival != null) return g.rival.ChestPos;
            if (g.civ != null) return g.civ.chest;
            return g.actor != null ? g.actor.Chest * U : Vector3.zero;
        }

        /// <summary>Source units to a metre.</summary>
        const float U = 6.76f;
        /// <summary>A standing man's chest above his feet, in source units.</summary>
        const float ChestUp = 1.3f * U;
        /// <summary>How wide a body is to the aim, in metres, and how far past its edge the aim may fall, in degrees.</summary>
        const float BodyRadius = 0.6f, PickCone = 4f;

        /// <summary>
        /// How far the ray's aim misses a chest (metres), in degrees past the body's own width;
        /// MaxValue when it is behind, nearer than a metre or beyond reach.
        /// </summary>
        static float Miss(Ray ray, Vector3 chest, float reach)
        {
            Vector3 to = chest - ray.origin;
            float dist = to.magnitude;
            if (dist < 1f || dist > reach || Vector3.Dot(to, ray.direction) <= 0f) return float.MaxValue;
            return Vector3.Angle(ray.direction, to) - Mathf.Atan2(BodyRadius, dist) * Mathf.Rad2Deg;
        }

        /// <summary>True when nothing of the mask stands between the eye and the chest.</summary>
        static bool Sees(Vector3 eye, Vector3 chest, LayerMask mask)
        {
            Vector3 to = chest - eye;
            float dist = to.magnitude;
            if (dist <= BodyRadius) return true;
            return !Physics.Raycast(eye, to / dist, dist - BodyRadius, mask, QueryTriggerInteraction.Ignore);
        }

        static bool Standing(SwingOpponent o) => o != null && !o.Dead && !o.populationDisabled && !o.vanPassenger && !o.corpseRemoved;

        /// <summary>The opponent marked under the ray, when no lock marks one.</summary>
        public static SwingOpponent MarkedFor(Ray ray)
        {
            var director = Object.FindAnyObjectByType<SwingOpponentDirector>();
            var opps = director ? director.Opponents : null;
            if (opps == null) return null;
            SwingOpponent best = null;
            float bestMiss = PickCone;
            for (int i = 0; i < opps.Count; i++)
            {
                var o = opps[i];
                if (!Standing(o)) continue;
                float miss = Miss(ray, GrabPoint(new Grab { opp = o }) / U, SwingLockOn.LockRange);
                if (miss < bestMiss) { bestMiss = miss; best = o; }
            }
            return best;
        }

        /// <summary>The body under the crosshair within reach, or null.</summary>
        public static Grab PickAtCrosshair(Camera cam, Vector3 viewport, float reach, LayerMask mask, IReadOnlyList<SwingOpponent> opps,
            SwingOpponent marked, SwingRival rival, SwingRival rivalTarget, IList<SwingBystanders.Civ> civs)
        {
            if (cam == null) return null;
            Ray ray = cam.ViewportPointToRay(viewport);
            // A body the lock or the aim has marked is taken first, wherever it sits on screen.
            if (Standing(marked))
            {
                Vector3 chest = GrabPoint(new Grab { opp = marked }) / U;
                if ((chest - ray.origin).magnitude <= reach && Sees(ray.origin, chest, mask)) return new Grab { opp = marked };
            }
            if (rivalTarget != null && !rivalTarget.Defeated)
            {
                Vector3 chest = rivalTarget.ChestPos / U;
                if ((chest - ray.origin).magnitude <= reach && Sees(ray.origin, chest, mask)) return new Grab { rival = rivalTarget };
            }

            // Otherwise the body nearest the aim ray, within the pick cone, that the eye can see.
            Grab best = null;
            float bestMiss = PickCone;
            void Try(Grab g)
            {
                Vector3 chest = GrabPoint(g) / U;
                float miss = Miss(ray, chest, reach);
                if (miss >= bestMiss || !Sees(ray.origin, chest, mask)) return;
                bestMiss = miss;
                best = g;
            }
            if (rival != null && !rival.Defeated) Try(new Grab { rival = rival });
            if (opps != null)
                for (int i = 0; i < opps.Count; i++)
                    if (Standing(opps[i])) Try(new Grab { opp = opps[i] });
            if (civs != null)
                for (int i = 0; i < civs.Count; i++)
                {
                    var c = civs[i];
                    if (c == null || c.isDead || (c.root != null && !c.root.gameObject.activeInHierarchy)) continue;
                    Try(new Grab { civ = c });
                }
            return best;
        }
    }
}
