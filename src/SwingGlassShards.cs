using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The teeth of broken glass left in frames, that rounds knock out.</summary>
    public static class SwingGlassShards
    {
        /// <summary>The name every tooth of glass goes by.</summary>
        public const string ToothName = "GlassTooth";
        static readonly RaycastHit[] _hits = new RaycastHit[8];
        static Material _mat;

        /// <summary>Leaves three teeth of glass standing in the bottom of a broken pane's frame.</summary>
        public static void LeaveTeeth(Renderer pane)
        {
            if (pane == null) return;
            if (_mat == null) _mat = new Material(Shader.Find("Standard")) { name = "GlassTooth", color = new Color(0.7f, 0.8f, 0.85f, 0.4f) };
            Bounds b = pane.bounds;
            // The pane is thin across one level axis and wide along the other.
            bool alongX = b.size.x >= b.size.z;
            for (int i = 1; i <= 3; i++)
            {
                float f = i / 4f;
                var tooth = GameObject.CreatePrimitive(PrimitiveType.Cube);
                tooth.name = ToothName;
                tooth.GetComponent<Renderer>().sharedMaterial = _mat;
                // A trigger: rounds find it (ShootTeeth), but it stops neither him nor a round.
                tooth.GetComponent<Collider>().isTrigger = true;
                tooth.transform.localScale = alongX ? new Vector3(0.12f, 0.2f, 0.01f) : new Vector3(0.01f, 0.2f, 0.12f);
                tooth.transform.position = new Vector3(alongX ? Mathf.Lerp(b.min.x, b.max.x, f) : b.center.x, b.min.y + 0.1f,
                    alongX ? b.center.z : Mathf.Lerp(b.min.z, b.max.z, f));
                tooth.transform.SetParent(pane.transform.parent, true);
            }
        }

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
