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
        const float U = 6.76f;
        /// <summary>How far the dead slump forward and to the side, degrees.</summary>
        const float SlumpForward = 28f, SlumpSide = 16f;

        /// <summary>Its root, in the seat or out.</summary>
        public Transform Root { get; private set; }
        /// <summary>True once it is gone: thrown out and settled, or discarded.</summary>
        public bool Over { get; private set; }

        /// <summary>The car it died in, and its id.</summary>
        SwingTraffic.Car _shell;
        int _id;

        /// <summary>Makes the body of the seated figure fig in shell's seat (the driver's when
        /// driver), with id, killed from dir at at, dressed in outfit and then by dress.</summary>
        public static SwingSeatBody Begin(SwingTraffic.Car shell, Transform fig, bool driver, int id, Vector3 dir, Vector3 at,
            SwingBystanders.Outfit outfit, Action<SwingProceduralRig> dress)
        {
            if (shell == null || shell.root == null || fig == null) return null;
            // The body is the figure as it sat, left in its place in the car when the figure goes.
            GameObject copy = UnityEngine.Object.Instantiate(fig.gameObject, fig.parent, false);
            copy.name = (driver ? "DeadDriver_" : "DeadPassenger_") + id;
            copy.SetActive(true);
            var body = new SwingSeatBody { Root = copy.transform, _shell = shell, _id = id };
            SwingTrafficOccupants.DressAvatar(body.Root, outfit);
            // It slumps forward over the wheel or the dash, and away from the blow.
            float away = Vector3.Dot(dir, shell.root.right) >= 0f ? 1f : -1f;
            body.Root.localRotation = fig.localRotation * Quaternion.Euler(SlumpForward, 0f, -away * SlumpSide);
            SwingTrafficOccupants.Spatter(shell, at, dir);
            return body;
        }

        /// <summary>A round strikes it at hit along dir, of hole's size; killed when this round killed it;
        /// by is who fired (null: him or the world).</summary>
        public void Shot(Vector3 hit, Vector3 dir, float hole, bool killed, SwingOpponent by)
        {
            if (Over || Root == null) return;
            // A round into the dead only jerks it a little further down, and splashes.
            Root.localRotation = Root.localRotation * Quaternion.Euler(Mathf.Clamp(hole, 0.5f, 2f) * 3f, 0f, 0f);
            SwingTrafficOccupants.Spatter(_shell, hit, dir);
            if (!killed && SwingCarGore.GoreK > 0f) SwingCarGore.Spatter(hit, dir, 4f, 0.3f * hole);
        }

        /// <summary>Throws it out of the seat: from where, at velocity, toward side, with force and lift.</summary>
        public void Eject(Vector3 from, Vector3 velocity, Vector3 side, float force, float up)
        {
            if (Over || Root == null) return;
            // Out on the street it lands where the throw carries it (force and lift in source
            // units a second), lying flat along the way it went, and stays there.
            var flat = new Vector3(side.x, 0f, side.z);
            flat = flat.sqrMagnitude > 1e-6f ? flat.normalized : Vector3.right;
            float air = 2f * Mathf.Max(0f, up) / SwingTraffic.CarGravity;
            Vector3 throwBy = (new Vector3(velocity.x, 0f, velocity.z) + flat * force / U) * air;
            Vector3 land = from + throwBy;
            land.y = SwingCityBoxes.StreetSurfaceHeightAt(land.x * U, land.z * U) / U + 0.12f;
            Root.SetParent(null, true);
            Root.position = land;
            Root.rotation = Quaternion.LookRotation(flat, Vector3.up) * Quaternion.Euler(-90f, 0f, 0f);
            if (SwingCarGore.GoreK > 0f) SwingCarGore.GroundSplat(land, throwBy, 1.1f, 0.7f);
            Over = true;
        }

        /// <summary>Takes it away at once.</summary>
        public void Discard()
        {
            if (Root != null) UnityEngine.Object.Destroy(Root.gameObject);
            Root = null;
            Over = true;
        }
    }
}
