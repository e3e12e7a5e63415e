using System.Collections;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The kill cam that rides a bullet.</summary>
    public static class SwingBulletCam
    {
        /// <summary>0 off, 1 scope ride only, 2 scope ride and action shots (game.kill cam = 2).</summary>
        public static int Mode = 2;
        /// <summary>A sting as it cuts in (game.kill cam music = 1).</summary>
        public static bool Music = true;
        /// <summary>True while the camera rides a bullet.</summary>
        public static bool Riding { get; private set; }

        /// <summary>The world's pace while the camera rides, and how fast the view goes along the round, m a second.</summary>
        const float Slow = 0.1f, RideSpeed = 30f;

        /// <summary>A new run starts with the view on him.</summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void Fresh() { Riding = false; }

        /// <summary>Rides the main camera on his killing round from where it left (from) to where it
        /// met the man (to), the world slowed, then gives the view back. A scoped round rides from
        /// mode 1, a round from the hip (an action shot) from mode 2.</summary>
        public static IEnumerator Ride(Vector3 from, Vector3 to, bool scoped)
        {
            Camera cam = Camera.main;
            if (Riding || cam == null || Mode < (scoped ? 1 : 2)) yield break;
            Riding = true;
            if (Music) SwingSfx.KillSting();
            float metres = Vector3.Distance(from, to), before = Time.timeScale;
            Debug.Log("[SWING] kill cam · rides the " + (scoped ? "scoped round " : "action shot ") + metres.ToString("0") + " m to the man it kills");
            // In a room the others' world keeps its pace.
            bool slowed = !SwingNet.InRoom;
            if (slowed) Time.timeScale = Slow;
            Quaternion look = Quaternion.LookRotation(to - from);
            // Just behind and over the round, stopping a stride short of him; still while paused.
            for (float d = 0f; d < metres - 1.5f; d += Time.timeScale > 0f ? Time.unscaledDeltaTime * RideSpeed : 0f)
            {
                // At the frame's end, after the rig has placed the camera.
                yield return new WaitForEndOfFrame();
                cam.transform.SetPositionAndRotation(Vector3.MoveTowards(from, to, d) + look * new Vector3(0f, 0.1f, -0.5f), look);
            }
            // A menu opened on the way keeps the pace it set.
            if (slowed && Time.timeScale == Slow) Time.timeScale = before;
            Riding = false;
        }
    }
}
