using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The apartment tower's lights: its ceiling fixtures, lit windows and ceilings, lit as the
    /// night comes on. Only the fixtures near him are made real lights.
    /// </summary>
    public sealed class SwingApartmentLights : MonoBehaviour
    {
        /// <summary>What kind of real light a fixture becomes.</summary>
        public enum RealKind { Bulb }

        readonly List<Vector3> _fixtures = new List<Vector3>();
        readonly List<Vector3> _windows = new List<Vector3>();
        readonly List<Renderer> _ceilings = new List<Renderer>();
        readonly List<Transform> _moving = new List<Transform>();
        readonly Dictionary<int, Light> _real = new Dictionary<int, Light>();
        float _nightSet = -1f;

        /// <summary>Adds a ceiling fixture at (metres); returns its index.</summary>
        public int AddFixture(Vector3 at, Renderer shade = null, Light light = null, float a = 0f, float b = 0f)
        {
            _fixtures.Add(at);
            return _fixtures.Count - 1;
        }

        /// <summary>Adds a lit window at (metres); returns its index.</summary>
        public int AddWindow(Vector3 at)
        {
            _windows.Add(at);
            return _windows.Count - 1;
        }

        /// <summary>Adds a ceiling that glows with the fixtures.</summary>
        public void AddCeiling(Renderer r) { if (r != null) _ceilings.Add(r); }

        /// <summary>Adds a fixture that rides with a lift car.</summary>
        public void AddMovingFixture(Transform t) { if (t != null) _moving.Add(t); }

        /// <summary>Makes a fixture a real light.</summary>
        public void MakeReal(int fixture, RealKind kind, Vector3 offset)
        {
            if (fixture < 0 || fixture >= _fixtures.Count || _real.ContainsKey(fixture)) return;
            var l = new GameObject("Fixture " + fixture).AddComponent<Light>();
            l.transform.SetParent(transform, true);
            l.transform.position = _fixtures[fixture] + offset;
            l.type = LightType.Point;
            l.color = new Color(1f, 0.92f, 0.78f);
            l.range = 4f;
            l.intensity = 1.2f;
            _real[fixture] = l;
        }

        /// <summary>The real light fixture became, or null.</summary>
        public Light RealLight(int fixture) => _real.TryGetValue(fixture, out var l) ? l : null;

        /// <summary>The ceilings glow as the night comes on.</summary>
        void Update()
        {
            float night = SwingTimeOfDay.LampNight;
            if (Mathf.Abs(night - _nightSet) < 0.02f) return;
            _nightSet = night;
            foreach (var r in _ceilings)
                if (r != null && r.sharedMaterial != null) r.sharedMaterial.SetColor("_EmissionColor", new Color(1f, 0.92f, 0.78f) * night);
        }
    }
}
