using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Runs the tower's other flats: the rooms behind the doors he passes.
    /// </summary>
    /// <remarks>A flat's renderers are shown only while he is near its door, so the storey's other
    /// rooms cost nothing while he is elsewhere.</remarks>
    public sealed class SwingRoomFlats : MonoBehaviour
    {
        /// <summary>How near his door (metres) a flat shows.</summary>
        const float ShowWithin = 40f;

        sealed class Flat
        {
            public HashSet<int> rooms;
            public Vector3 door;
            public List<Renderer> renderers;
            public bool shown = true;
        }

        readonly List<Flat> _flats = new List<Flat>();
        SwingApartmentLights _lights;
        Transform _him;

        /// <summary>Sets it up with the tower's lights.</summary>
        public void Configure(SwingApartmentLights lights) { _lights = lights; }

        /// <summary>Adds a flat: its rooms, its door (metres), and the renderers it shows.</summary>
        public void Add(HashSet<int> rooms, Vector3 door, List<Renderer> renderers)
        {
            _flats.Add(new Flat { rooms = rooms, door = door, renderers = renderers ?? new List<Renderer>() });
        }

        void Update()
        {
            if (!_him)
            {
                var m = FindFirstObjectByType<SwingPlayerMotor>();
                if (m) _him = m.transform;
                else return;
            }
            foreach (var f in _flats)
            {
                bool show = (f.door - _him.position).sqrMagnitude < ShowWithin * ShowWithin;
                if (show == f.shown) continue;
                f.shown = show;
                foreach (var r in f.renderers) if (r) r.enabled = show;
            }
        }
    }
}
