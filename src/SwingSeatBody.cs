using System;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// A body killed in a car seat: it slumps where it sat, takes more rounds, and is thrown out
    /// when the car burns or goes over.
    /// </summary>
    public sealed class SwingSeatBody
    {
        /// <summary>Its root, in the seat or out.</summary>
        public Transform Root { get; private set; }
        /// <summary>True once it is gone: thrown out and settled, or discarded.</summary>
        public bool Over { get; private set; }

        /// <summary>Makes the body of the seated figure fig in shell's seat (the driver's when
        /// driver), with id, killed from dir at at, dressed in outfit and then by dress.</summary>
        public static SwingSeatBody Begin(SwingTraffic.Car shell, Transform fig, bool driver, int id, Vector3 dir, Vector3 at,
            SwingBystanders.Outfit outfit, Action<SwingProceduralRig> dress)
            => throw new NotImplementedException("gap");

        /// <summary>A round strikes it at hit along dir, of hole's size; killed when this round killed it;
        /// by is who fired (null: him or the world).</summary>
        public void Shot(Vector3 hit, Vector3 dir, float hole, bool killed, SwingOpponent by)
            => throw new NotImplementedException("gap");

        /// <summary>Throws it out of the seat: from where, at velocity, toward side, with force and lift.</summary>
        public void Eject(Vector3 from, Vector3 velocity, Vector3 side, float force, float up)
            => throw new NotImplementedException("gap");

        /// <summary>Takes it away at once.</summary>
        public void Discard() => throw new NotImplementedException("gap");
    }
}
