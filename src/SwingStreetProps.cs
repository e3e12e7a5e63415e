using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The street furniture as the traffic sees it.
    /// </summary>
    public static class SwingStreetProps
    {
        /// <summary>One prop: its object, what it is, its mass and radius (source units), fixed down or loose, what it burns as.</summary>
        public sealed class Prop
        {
            public Transform t;
            public SwingStreetProp.Kind kind;
            public float mass, radius;
            public bool fixedDown;
            public SwingBreakable.Stuff stuff;
        }

        const float U = 6.76f;
        static readonly Dictionary<SwingStreetFurniture.Source, List<Prop>> _props = new Dictionary<SwingStreetFurniture.Source, List<Prop>>();

        /// <summary>Every prop of source, as SwingStreetFurniture emitted them.</summary>
        public static IReadOnlyList<Prop> Of(SwingStreetFurniture.Source source)
            => _props.TryGetValue(source, out var l) ? l : (IReadOnlyList<Prop>)System.Array.Empty<Prop>();

        /// <summary>Registers a prop of source.</summary>
        public static void Add(SwingStreetFurniture.Source source, Prop p)
        {
            if (!_props.TryGetValue(source, out var l)) _props[source] = l = new List<Prop>();
            l.Add(p);
        }

        /// <summary>Forgets the props of source.</summary>
        public static void Clear(SwingStreetFurniture.Source source) { if (_props.TryGetValue(source, out var l)) l.Clear(); }

        /// <summary>The gap ahead of car in its lane, narrowed to the nearest prop in the way.</summary>
        public static float NarrowGapForLane(SwingTraffic.Car car, float gap)
        {
            Prop nearest = null;
            foreach (var list in _props.Values)
                foreach (var p in list)
                {
                    if (!p.t) continue;
                    Vector3 at = p.t.position * U;
                    float across = car.alongZ ? at.x : at.z, along = car.alongZ ? at.z : at.x;
                    if (Mathf.Abs(across - car.lane) > car.kind.w * 0.5f + p.radius * U) continue;
                    float ahead = (along - car.pos) * car.dir - car.NoseReach - p.radius * U;
                    if (ahead > 0f && ahead < gap) { gap = ahead; nearest = p; }
                }
            SwingStreetPropsDriver.Note(car, nearest);
            return gap;
        }
    }
}
