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
        public static Vector3 GrabPoint(Grab g) => throw new System.NotImplementedException("gap");

        /// <summary>The opponent marked under the ray, when no lock marks one.</summary>
        public static SwingOpponent MarkedFor(Ray ray) => throw new System.NotImplementedException("gap");

        /// <summary>The body under the crosshair within reach, or null.</summary>
        public static Grab PickAtCrosshair(Camera cam, Vector3 viewport, float reach, LayerMask mask, IReadOnlyList<SwingOpponent> opps,
            SwingOpponent marked, SwingRival rival, SwingRival rivalTarget, IList<SwingBystanders.Civ> civs) => throw new System.NotImplementedException("gap");
    }
}
