using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The baked light grid: emitters (lamps, windows) whose light is baked into a grid the shaders read.</summary>
    public static class SwingLightBake
    {
        /// <summary>One emitter added beside the city's own.</summary>
        struct Emitter
        {
            public Vector3 at;
            public Color colour;
            public float strength, range, spread;
        }

        /// <summary>The baked grid's brightness.</summary>
        public static float Gain = 1f;

        static readonly List<Emitter> _extra = new List<Emitter>();
        static bool _wanted;

        /// <summary>Adds an emitter (source units): colour, strength, range and spread.</summary>
        public static void AddEmitter(Vector3 at, Color colour, float strength, float range, float spread)
        {
            _extra.Add(new Emitter { at = at, colour = colour, strength = strength, range = range, spread = spread });
            _wanted = true;
        }

        /// <summary>Forgets the emitters added beside the city's own.</summary>
        public static void ClearExtraEmitters() { _extra.Clear(); _wanted = true; }

        /// <summary>Asks for the grid to be baked again.</summary>
        public static void RequestBake() { _wanted = true; }
    }
}
