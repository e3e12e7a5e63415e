using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The teeth of broken glass left in frames, that rounds knock out.</summary>
    public static class SwingGlassShards
    {
        /// <summary>The name every tooth of glass goes by.</summary>
        public const string ToothName = "GlassTooth";
        static readonly RaycastHit[] _hits = new RaycastHit[8];

        /// <summary>Knocks out the teeth a round from a to b (metres) passes.</summary>
        public static void ShootTeeth(Vector3 a, Vector3 b)
        {
            Vector3 d = b - a;
            float len = d.magnitude;
            if (len < 1e-5f) return;
            int n = Physics.RaycastNonAlloc(new Ray(a, d / len), _hits, len, ~0, QueryTriggerInteraction.Collide);
            for (int i = 0; i < n; i++)
            {
                var c = _hits[i].collider;
                if (c == null || !c.name.StartsWith(ToothName)) continue;
                SwingSfx.BulletImpact(_hits[i].point, SwingSfx.Surface.GlassSmall);
                Object.Destroy(c.gameObject);
            }
        }
    }
}
