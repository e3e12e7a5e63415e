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
        public bool HasChunkNear(Transform part, Vector3 at, float reach) => throw new System.NotImplementedException("gap");

        /// <summary>True while part hasn't been cut.</summary>
        public bool Uncut(Transform part) => throw new System.NotImplementedException("gap");

        /// <summary>What a piece of this material and size (metres) is made of.</summary>
        public static Stuff What(Material mat, Vector3 size, bool chair) => throw new System.NotImplementedException("gap");

        /// <summary>How tough a piece of this size and stuff is.</summary>
        public static float Toughness(Vector3 size, Stuff stuff) => throw new System.NotImplementedException("gap");

        /// <summary>A spray of blood at at along dir.</summary>
        public static void BloodSpray(Vector3 at, Vector3 dir, float speed) => throw new System.NotImplementedException("gap");

        /// <summary>Gore thrown from at along dir: force and how many bits.</summary>
        public static void Gore(Vector3 at, Vector3 dir, float force, int bits) => throw new System.NotImplementedException("gap");

        /// <summary>Flakes of skin of the given colour and size.</summary>
        public static void Flakes(Vector3 at, Vector3 dir, int count, Color colour, float size) => throw new System.NotImplementedException("gap");

        /// <summary>A struck debris piece breaks into smaller debris.</summary>
        public static void ShootDebris(SwingDebris piece, Rigidbody body, Collider col, Vector3 at, Vector3 dir, float force) => throw new System.NotImplementedException("gap");
    }
}
