using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Clears a spot of the city's loose things before something is set down there.
    /// </summary>
    public static class SwingSpotClear
    {
        /// <summary>Clears a box at spot turned by yaw, half length by half width, for what (named
        /// in the log), leaving pad to spare.</summary>
        /// <remarks>Metres. The loose lamps lying there are taken away.</remarks>
        public static void Clear(Vector3 spot, float yaw, float halfLength, float halfWidth, string what, float pad)
        {
            float a = yaw * Mathf.Deg2Rad, sin = Mathf.Sin(a), cos = Mathf.Cos(a);
            int n = 0;
            for (int i = SwingLooseLamp.All.Count - 1; i >= 0; i--)
            {
                var l = SwingLooseLamp.All[i];
                if (l == null) continue;
                Vector3 d = l.transform.position - spot;
                // Into the box's frame: along its heading and across it.
                float along = d.x * sin + d.z * cos, across = d.x * cos - d.z * sin;
                if (Mathf.Abs(along) > halfLength + pad || Mathf.Abs(across) > halfWidth + pad) continue;
                Object.Destroy(l.gameObject);
                n++;
            }
            if (n > 0) Debug.Log($"[SWING] spot clear · {n} loose thing{(n == 1 ? "" : "s")} taken away for {what}");
        }
    }
}
