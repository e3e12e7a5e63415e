using System;
using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// A thing that breaks into chunks when struck or shot (furniture, fittings, a carcass), and
    /// the game's gore and destruction settings.
    /// </summary>
    public sealed class SwingBreakable : MonoBehaviour
    {
        /// <summary>What a thing is made of: it picks the sound, the chunks and the toughness.</summary>
        public enum Stuff { Wood, Metal, Appliance, Stone, Screen, Flesh, Bone, Soft, Foliage }

        /// <summary>Phone booths and car doors open (SETTINGS, game.apartment destruction = 1).</summary>
        public static bool Destruction = true;
        /// <summary>Gore on (game.gore = 1).</summary>
        public static bool GoreOn = true;
        /// <summary>How far gore throws things, 1 = source (game.gore force = 85%).</summary>
        public static float GoreForce = 0.85f;
        /// <summary>How much shot blood, 1 to 10 (game.gore option = 10).</summary>
        public static int GoreStyle = 10;
        /// <summary>From style 9 ("keeps breaking") a body or a thing keeps breaking after it is down.</summary>
        public static bool KeepsBreaking => GoreStyle >= 9;

        /// <summary>Every breakable still standing.</summary>
        public static readonly List<SwingBreakable> Standing = new List<SwingBreakable>();

        public Stuff stuff;
        public float toughness = 1f;
        /// <summary>How hard its chunks hold together.</summary>
        public float glue = 1f;
        /// <summary>True when its insides are anatomy (a carcass).</summary>
        public bool anatomy;
        /// <summary>Sends a hit on to another collider (its insides), or returns the one hit.</summary>
        public Func<Collider, Vector3, Vector3, float, Collider> Redirect;

        Material _mat;
        List<Transform> _parts;

        void OnEnable() { if (!Standing.Contains(this)) Standing.Add(this); }
        void OnDisable() { Standing.Remove(this); }

        /// <summary>Makes t breakable, of the given stuff and toughness; returns it.</summary>
        public static SwingBreakable Mark(Transform t, Material mat, Stuff stuff, float toughness)
        {
            if (t == null) return null;
            var b = t.GetComponent<SwingBreakable>();
            if (b == null) b = t.gameObject.AddComponent<SwingBreakable>();
            b.stuff = stuff; b.toughness = toughness; b._mat = mat;
            return b;
        }

        /// <summary>The pieces inside it that can be cut loose.</summary>
        public void SetParts(List<Transform> parts) => _parts = parts;

        /// <summary>True while a chunk of it is still near part, within reach of at.</summary>
        public bool HasChunkNear(Transform part, Vector3 at, float reach)
        {
            if (part == null || !part.gameObject.activeInHierarchy) return false;
            // Measured to the nearest point of the part's collider, or to its middle without one.
            var col = part.GetComponent<Collider>();
            Vector3 near = col != null ? col.bounds.ClosestPoint(at) : part.position;
            return (near - at).sqrMagnitude <= reach * reach;
        }

        /// <summary>True while part hasn't been cut.</summary>
        /// <remarks>Cut means gone, or no longer one of its parts under it.</remarks>
        public bool Uncut(Transform part) =>
            part != null && _parts != null && _parts.Contains(part) && part.IsChildOf(transform);

        /// <summary>What a piece of this material and size (metres) is made of.</summary>
        /// <remarks>A chair is wood; a metallic finish is metal; a thin dark panel is a screen; a
        /// glossy pale piece is stone; a big boxy one is an appliance; the rest is wood.</remarks>
        public static Stuff What(Material mat, Vector3 size, bool chair)
        {
            if (chair) return Stuff.Wood;
            float metal = mat != null && mat.HasProperty("_Metallic") ? mat.GetFloat(Shader.PropertyToID("_Metallic")) : 0f;
            float gloss = mat != null && mat.HasProperty("_Glossiness") ? mat.GetFloat(Shader.PropertyToID("_Glossiness")) : 0f;
            Color c = mat != null ? mat.color : Color.grey;
            float light = (c.r + c.g + c.b) / 3f;
            float thin = Mathf.Min(size.x, Mathf.Min(size.y, size.z)), big = Mathf.Max(size.x, Mathf.Max(size.y, size.z));
            if (metal >= 0.5f) return Stuff.Metal;
            if (thin < 0.06f && light < 0.2f) return Stuff.Screen;
            if (gloss >= 0.6f && light > 0.6f) return Stuff.Stone;
            if (thin > 0.5f && big > 0.8f && big < 2.2f) return Stuff.Appliance;
            return Stuff.Wood;
        }

        /// <summary>How tough a piece of this size and stuff is.</summary>
        /// <remarks>The stuff's own toughness, scaled by the piece's bulk: twice the cube root of its
        /// volume (m³), kept between a half and three times.</remarks>
        public static float Toughness(Vector3 size, Stuff stuff)
        {
            float k;
            switch (stuff)
            {
                case Stuff.Metal: k = 2.5f; break;
                case Stuff.Appliance: k = 2f; break;
                case Stuff.Stone: k = 3f; break;
                case Stuff.Screen: k = 0.6f; break;
                case Stuff.Soft: k = 0.5f; break;
                case Stuff.Foliage: k = 0.3f; break;
                case Stuff.Flesh: k = 0.8f; break;
                case Stuff.Bone: k = 1.2f; break;
                default: k = 1f; break;
            }
            float bulk = Mathf.Pow(Mathf.Max(1e-6f, size.x * size.y * size.z), 1f / 3f);
            return k * Mathf.Clamp(bulk * 2f, 0.5f, 3f);
        }

        /// <summary>A spray of blood at at along dir.</summary>
        public static void BloodSpray(Vector3 at, Vector3 dir, float speed)
        {
            if (!GoreOn || speed <= 0f) return;
            // A tight cone of drops, more the faster it comes, each at up to the spray's speed.
            int n = Mathf.Clamp(Mathf.RoundToInt(speed * 0.3f * GoreForce), 2, 16);
            Vector3 way = dir.sqrMagnitude > 1e-6f ? dir.normalized : Vector3.up;
            for (int i = 0; i < n; i++)
                Drop(at, (way + UnityEngine.Random.insideUnitSphere * 0.15f).normalized * speed * UnityEngine.Random.Range(0.5f, 1f) * 0.3f,
                     UnityEngine.Random.Range(0.01f, 0.02f));
        }

        /// <summary>Gore thrown from at along dir: force and how many bits.</summary>
        public static void Gore(Vector3 at, Vector3 dir, float force, int bits)
        {
            if (!GoreOn || force <= 0f || bits <= 0) return;
            // The drops scatter wide around dir at 2.5 m/s per unit of force, scaled by the gore force.
            Vector3 way = dir.sqrMagnitude > 1e-6f ? dir.normalized : Vector3.up;
            float speed = 2.5f * force * GoreForce;
            for (int i = 0; i < bits; i++)
                Drop(at, (way + UnityEngine.Random.insideUnitSphere * 0.6f + Vector3.up * 0.3f).normalized * speed * UnityEngine.Random.Range(0.4f, 1f),
                     UnityEngine.Random.Range(0.012f, 0.028f));
        }

        static Material _blood;
        static readonly Dictionary<Color, Material> _flakeMats = new Dictionary<Color, Material>();

        /// <summary>One flying drop of blood: it stretches as it flies and flattens into a stain where it lands.</summary>
        static void Drop(Vector3 at, Vector3 vel, float size)
        {
            if (_blood == null) _blood = new Material(Shader.Find("Standard")) { name = "BloodDrop", color = new Color(0.38f, 0.02f, 0.03f) };
            var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            go.name = "Drop";
            go.transform.position = at;
            go.transform.localScale = Vector3.one * size;
            go.GetComponent<MeshRenderer>().sharedMaterial = _blood;
            var rb = go.AddComponent<Rigidbody>();
            rb.mass = 0.01f;
            rb.linearVelocity = vel;
            go.AddComponent<SwingDrop>().size = size;
            var d = go.AddComponent<SwingDebris>();
            d.lands = SwingDebris.Lands.Drop;
            d.stuff = Stuff.Flesh;
        }

        /// <summary>Flakes of skin of the given colour and size.</summary>
        public static void Flakes(Vector3 at, Vector3 dir, int count, Color colour, float size)
        {
            if (!GoreOn || count <= 0 || size <= 0f) return;
            if (!_flakeMats.TryGetValue(colour, out var mat))
                _flakeMats[colour] = mat = new Material(Shader.Find("Standard")) { name = "Flake", color = colour };
            Vector3 way = dir.sqrMagnitude > 1e-6f ? dir.normalized : Vector3.up;
            for (int i = 0; i < count; i++)
            {
                // Thin soft chips that fall without a sound.
                var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
                go.name = "Flake";
                go.transform.SetPositionAndRotation(at, Quaternion.Euler(UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(0f, 360f), 0f));
                go.transform.localScale = new Vector3(size, size * 0.2f, size * UnityEngine.Random.Range(0.6f, 1.2f));
                go.GetComponent<MeshRenderer>().sharedMaterial = mat;
                var rb = go.AddComponent<Rigidbody>();
                rb.mass = 0.005f;
                rb.linearVelocity = (way + UnityEngine.Random.insideUnitSphere * 0.5f).normalized * UnityEngine.Random.Range(1f, 3f);
                go.AddComponent<SwingDebris>().stuff = Stuff.Soft;
            }
        }

        /// <summary>A struck debris piece breaks into smaller debris.</summary>
        /// <remarks>Too small a piece (under 8 cm across) is only pushed. Otherwise it splits along
        /// its longest side into two halves of its stuff, thrown apart from the hit, and goes.</remarks>
        public static void ShootDebris(SwingDebris piece, Rigidbody body, Collider col, Vector3 at, Vector3 dir, float force)
        {
            if (piece == null || body == null || col == null) return;
            Vector3 size = piece.transform.localScale;
            float longest = Mathf.Max(size.x, Mathf.Max(size.y, size.z));
            Vector3 way = dir.sqrMagnitude > 1e-6f ? dir.normalized : Vector3.down;
            if (longest < 0.08f)
            {
                piece.Shove(at, way, force);
                return;
            }
            int axis = size.x == longest ? 0 : size.y == longest ? 1 : 2;
            Vector3 half = size;
            half[axis] *= 0.5f;
            var r = piece.GetComponent<Renderer>();
            var mf = piece.GetComponent<MeshFilter>();
            for (int k = -1; k <= 1; k += 2)
            {
                Vector3 side = piece.transform.TransformDirection(axis == 0 ? Vector3.right : axis == 1 ? Vector3.up : Vector3.forward) * k;
                var go = new GameObject(piece.name + " splinter");
                go.transform.SetPositionAndRotation(piece.transform.position + side * longest * 0.25f, piece.transform.rotation);
                go.transform.localScale = half;
                go.AddComponent<MeshFilter>().sharedMesh = mf != null ? mf.sharedMesh : SwingPrimitives.Cube;
                go.AddComponent<MeshRenderer>().sharedMaterial = r != null ? r.sharedMaterial : null;
                go.AddComponent<BoxCollider>();
                var rb = go.AddComponent<Rigidbody>();
                rb.mass = Mathf.Max(0.02f, body.mass * 0.5f);
                // Each half keeps the piece's flight and is thrown along the hit and away from it.
                rb.linearVelocity = body.linearVelocity + (way + side).normalized * Mathf.Clamp(force, 0.5f, 6f);
                rb.angularVelocity = UnityEngine.Random.insideUnitSphere * 6f;
                var d = go.AddComponent<SwingDebris>();
                d.stuff = piece.stuff;
                d.air = piece.air;
            }
            Destroy(piece.gameObject);
        }
    }
}
