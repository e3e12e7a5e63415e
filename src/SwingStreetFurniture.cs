using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Builds the street furniture (benches, bins) of one source into shared meshes: a piece is
    /// begun at a spot, shaped from rounded and tapered parts, and the lot emitted at the end.
    /// </summary>
    /// <remarks>
    /// Each piece is an object at its spot holding its parts as plain primitives; its solid parts
    /// share one box collider on the piece, so a bench is one collider, not four. Emit registers the
    /// batch's props with SwingStreetProps.
    /// </remarks>
    public static class SwingStreetFurniture
    {
        /// <summary>Where the furniture belongs.</summary>
        public enum Source { Park }

        /// <summary>One piece being built: its object, and its solid parts' bounds in its own space.</summary>
        sealed class Piece
        {
            public Transform t;
            public bool solid;
            public Vector3 min = Vector3.positiveInfinity, max = Vector3.negativeInfinity;
            public SwingStreetProps.Prop prop;
        }

        sealed class Batch
        {
            public Transform root;
            public readonly List<Piece> pieces = new List<Piece>();
        }

        static readonly Dictionary<Source, Batch> _batches = new Dictionary<Source, Batch>();
        static Piece _piece;

        /// <summary>Begins a batch for source under root.</summary>
        public static void Begin(Source source, Transform root)
        {
            SwingStreetProps.Clear(source);
            var holder = new GameObject(source + "Furniture").transform;
            holder.SetParent(root, false);
            _batches[source] = new Batch { root = holder };
            _piece = null;
        }

        /// <summary>Starts a piece of source at at (owner null for the batch).</summary>
        public static void Spot(Source source, Transform owner, Vector3 at)
        {
            var b = _batches[source];
            var t = new GameObject("Piece").transform;
            t.SetParent(owner ? owner : b.root, false);
            t.position = at;
            _piece = new Piece { t = t };
            b.pieces.Add(_piece);
        }

        /// <summary>Makes the current piece a prop of kind, named, at at, turned by yaw, of
        /// mass, of radius, fixed or loose.</summary>
        public static void Prop(SwingStreetProp.Kind kind, string name, Vector3 at, float yaw, float mass, float radius, bool fixedDown)
        {
            _piece.t.name = name;
            _piece.t.SetPositionAndRotation(at, Quaternion.Euler(0f, yaw, 0f));
            _piece.prop = new SwingStreetProps.Prop { t = _piece.t, kind = kind, mass = mass, radius = radius, fixedDown = fixedDown };
        }

        /// <summary>Says what the current piece burns as (owner null for the batch).</summary>
        public static void Burns(SwingBreakable.Stuff stuff, Transform owner)
        {
            if (_piece.prop != null) _piece.prop.stuff = stuff;
        }

        /// <summary>Adds a rounded box part: named, of mat, at local, of size, turned by yaw, solid or not.</summary>
        public static void Rounded(string name, Material mat, Vector3 local, Vector3 size, float yaw, bool solid)
        {
            var go = Part(PrimitiveType.Cube, name, mat, local, Quaternion.Euler(0f, yaw, 0f), size);
            if (solid) Cover(go.transform, size);
        }

        /// <summary>Adds a tapered part: named, of mat, at at, its bottom and top radii and its height.</summary>
        public static void Taper(string name, Material mat, Vector3 at, float bottom, float top, float height)
        {
            float r = Mathf.Max(bottom, top);
            var size = new Vector3(r * 2f, height, r * 2f);
            // A cylinder primitive is two units tall about its middle.
            var go = Part(PrimitiveType.Cylinder, name, mat, at + Vector3.up * height * 0.5f, Quaternion.identity,
                new Vector3(r * 2f, height * 0.5f, r * 2f));
            Cover(go.transform, new Vector3(size.x, height, size.z));
        }

        /// <summary>Emits the batch of source: each solid piece gets its one collider, each prop is registered.</summary>
        public static void Emit(Source source)
        {
            var b = _batches[source];
            foreach (var p in b.pieces)
            {
                if (p.solid)
                {
                    var col = p.t.gameObject.AddComponent<BoxCollider>();
                    col.center = (p.min + p.max) * 0.5f;
                    col.size = p.max - p.min;
                }
                if (p.prop != null) SwingStreetProps.Add(source, p.prop);
            }
            Debug.Log($"[SWING] furniture · {source} · {b.pieces.Count} pieces");
            _piece = null;
        }

        /// <summary>A part of the current piece, without a collider of its own.</summary>
        static GameObject Part(PrimitiveType type, string name, Material mat, Vector3 at, Quaternion rot, Vector3 scale)
        {
            var go = GameObject.CreatePrimitive(type);
            go.name = name;
            Object.Destroy(go.GetComponent<Collider>());
            go.GetComponent<Renderer>().sharedMaterial = mat;
            go.transform.SetParent(_piece.t, false);
            go.transform.SetPositionAndRotation(at, rot);
            go.transform.localScale = scale;
            return go;
        }

        /// <summary>Widens the current piece's solid bounds over a part of size placed at t.</summary>
        static void Cover(Transform t, Vector3 size)
        {
            _piece.solid = true;
            for (int i = 0; i < 8; i++)
            {
                var c = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                Vector3 w = t.position + t.rotation * Vector3.Scale(c, size);
                Vector3 l = _piece.t.InverseTransformPoint(w);
                _piece.min = Vector3.Min(_piece.min, l);
                _piece.max = Vector3.Max(_piece.max, l);
            }
        }
    }
}
