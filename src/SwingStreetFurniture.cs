using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Builds the street furniture (benches, bins) of one source into shared meshes: a piece is
    /// begun at a spot, shaped from rounded and tapered parts, and the lot emitted at the end.
    /// </summary>
    public static class SwingStreetFurniture
    {
        /// <summary>Where the furniture belongs.</summary>
        public enum Source { Park }

        /// <summary>Begins a batch for source under root.</summary>
        public static void Begin(Source source, Transform root) => throw new System.NotImplementedException("gap");

        /// <summary>Starts a piece of source at at (owner null for the batch).</summary>
        public static void Spot(Source source, Transform owner, Vector3 at) => throw new System.NotImplementedException("gap");

        /// <summary>Makes the current piece a prop of kind, named, at at, turned by yaw, of
        /// mass, of radius, fixed or loose.</summary>
        public static void Prop(SwingStreetProp.Kind kind, string name, Vector3 at, float yaw, float mass, float radius, bool fixedDown)
            => throw new System.NotImplementedException("gap");

        /// <summary>Says what the current piece burns as (owner null for the batch).</summary>
        public static void Burns(SwingBreakable.Stuff stuff, Transform owner) => throw new System.NotImplementedException("gap");

        /// <summary>Adds a rounded box part: named, of mat, at local, of size, turned by yaw, solid or not.</summary>
        public static void Rounded(string name, Material mat, Vector3 local, Vector3 size, float yaw, bool solid)
            => throw new System.NotImplementedException("gap");

        /// <summary>Adds a tapered part: named, of mat, at at, its bottom and top radii and its height.</summary>
        public static void Taper(string name, Material mat, Vector3 at, float bottom, float top, float height)
            => throw new System.NotImplementedException("gap");

        /// <summary>Emits the batch of source.</summary>
        public static void Emit(Source source) => throw new System.NotImplementedException("gap");
    }
}
