using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The solid hulls of the cars on the street, that bodies are kept out of.</summary>
    public static class SwingCarHulls
    {
        const float U = 6.76f;

        /// <summary>Pushes pos (source units) out of every car hull, keeping radius clear.</summary>
        public static void KeepOut(ref Vector3 pos, float radius)
        {
            var traffic = SwingTraffic.Instance;
            if (traffic == null) return;
            var cars = traffic.Cars;
            for (int i = 0; i < cars.Count; i++)
            {
                SwingTraffic.Car c = cars[i];
                if (c == null || c.root == null) continue;
                Vector3 at = c.root.position * U;
                // Above the roof or below the wheels the hull is not in the way.
                if (pos.y > at.y + c.kind.top || pos.y < at.y - radius) continue;
                float yaw = c.root.eulerAngles.y * Mathf.Deg2Rad;
                float s = Mathf.Sin(yaw), co = Mathf.Cos(yaw);
                float dx = pos.x - at.x, dz = pos.z - at.z;
                float along = dx * s + dz * co, across = dx * co - dz * s;
                float hl = c.kind.l * 0.5f + radius, hw = c.kind.w * 0.5f + radius;
                float inL = hl - Mathf.Abs(along), inW = hw - Mathf.Abs(across);
                if (inL <= 0f || inW <= 0f) continue;
                // Out by the shallower side.
                if (inW < inL) across += Mathf.Sign(across == 0f ? 1f : across) * inW;
                else along += Mathf.Sign(along == 0f ? 1f : along) * inL;
                pos.x = at.x + along * s + across * co;
                pos.z = at.z + along * co - across * s;
            }
        }
    }
}
