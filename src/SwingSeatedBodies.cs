using System;
using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Real bodies in the cars near him, seated in place of the cars' stand-in figures.
    /// </summary>
    /// <remarks>
    /// A seated body here is the seat's figure itself, dressed as the person sitting in it: the
    /// outfit on its parts. It is kept while its car is within Range of him, up to Most at once.
    /// </remarks>
    public static class SwingSeatedBodies
    {
        /// <summary>How far from him cars get real bodies, m.</summary>
        public static float Range = 40f;
        /// <summary>The most real bodies at once.</summary>
        public static int Most = 12;

        /// <summary>Who sits on a figure: the car, the seat, the id and the side.</summary>
        sealed class Sitter
        {
            public SwingTraffic.Car shell;
            public bool passenger;
            public int id;
            public SwingBystanders.Side side;
        }

        static readonly Dictionary<Transform, Sitter> _seated = new Dictionary<Transform, Sitter>();
        static readonly List<Transform> _drop = new List<Transform>();

        /// <summary>Seats a real body over the figure fig in shell (the passenger seat when
        /// passenger), with id, dressed in outfit and then by dress, on side.</summary>
        public static void Seat(Transform fig, SwingTraffic.Car shell, bool passenger, int id, SwingBystanders.Outfit outfit,
            Action<SwingProceduralRig> dress, SwingBystanders.Side side)
        {
            if (fig == null || shell == null || shell.root == null) return;
            Prune();
            Camera cam = Camera.main;
            // Cars out of range of him keep their stand-ins, and so does a car past the most.
            if (cam != null && (shell.root.position - cam.transform.position).sqrMagnitude > Range * Range * 9f) return;
            if (!_seated.ContainsKey(fig) && _seated.Count >= Most) return;
            _seated[fig] = new Sitter { shell = shell, passenger = passenger, id = id, side = side };
            SwingTrafficOccupants.DressAvatar(fig, outfit);
        }

        /// <summary>Takes the real body off the figure fig.</summary>
        public static void Vacate(Transform fig)
        {
            if (fig == null || !_seated.Remove(fig)) return;
            SwingTrafficOccupants.UndressAvatar(fig);
        }

        /// <summary>True when car's driver is a real body; eye is his eyes.</summary>
        public static bool EyeOf(SwingTraffic.Car car, out Vector3 eye)
        {
            eye = default;
            if (car == null) return false;
            foreach (var pair in _seated)
            {
                if (pair.Key == null || pair.Value.shell != car || pair.Value.passenger || !pair.Key.gameObject.activeInHierarchy) continue;
                // The eyes are in the head, a little forward of its middle.
                eye = pair.Key.TransformPoint(new Vector3(0f, 0.84f, 0.08f));
                return true;
            }
            return false;
        }

        /// <summary>Drops the bodies whose figures or cars are gone.</summary>
        static void Prune()
        {
            _drop.Clear();
            foreach (var pair in _seated)
                if (pair.Key == null || pair.Value.shell.root == null) _drop.Add(pair.Key);
            foreach (Transform t in _drop) _seated.Remove(t);
        }
    }
}
