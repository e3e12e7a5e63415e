using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The ELECTRIC set's bolt, on the player's object.</summary>
    public sealed class SwingElectricArc : MonoBehaviour
    {
        /// <summary>Seconds a power is held on a helicopter before it comes down.</summary>
        const float DownAfter = 2f;

        /// <summary>True while a bolt is held on something.</summary>
        public bool Holding { get; private set; }
        /// <summary>How far a hover can take hold with the bolt right now, in metres.</summary>
        public float HoverReachNow { get; private set; } = 60f;

        float _held;
        int _on;

        void Update() => Holding = Hold(this, "ELECTRIC", HoverReachNow, ref _held, ref _on);

        /// <summary>One frame of a power: fired (RT, or the mouse's fire: the free-run button) in the
        /// hover with its set in hand, it holds on what the hover has locked within reach, and a
        /// helicopter held DownAfter seconds comes down. True while it holds; held counts its seconds
        /// on the lock numbered on (0 for none).</summary>
        internal static bool Hold(Component him, string set, float reach, ref float held, ref int on)
        {
            var input = him.GetComponent<SwingInput>();
            var lockOn = him.GetComponent<SwingLockOn>();
            if (SwingAbilityWheel.SelectedName != set || input == null || !input.FreeRunHeld || input.SettingsOpen
                || lockOn == null || !Reaches(lockOn, reach)) { on = 0; return false; }
            // A new hold, or a new lock (the flick, or the last one down), starts the count again.
            if (on != lockOn.HoverSerial)
            {
                held = 0f;
                on = lockOn.HoverSerial;
                var heli = lockOn.HoverHeli;
                Debug.Log("[SWING] " + set + " · held on " + (heli != null ? "'" + heli.name + "'" : "a " + lockOn.HoverKind.ToString().ToLower()));
            }
            held += Time.deltaTime;
            if (held >= DownAfter && lockOn.HoverHeli != null) lockOn.HoverHeli.BringDown();
            return true;
        }

        /// <summary>True when a power reaches what the hover has locked: within reach, and a
        /// helicopter where the crosshair meets it, or, for a dam chopper it misses, bent to it.</summary>
        static bool Reaches(SwingLockOn lockOn, float reach)
        {
            if (!lockOn.HoverLocked || lockOn.HoverOutOfReach || !lockOn.HoverAim(out _, out _)) return false;
            var heli = lockOn.HoverHeli;
            if (heli == null) return true;
            var webs = lockOn.GetComponent<SwingWebSystem>();
            float y = webs != null ? webs.aimViewportY : 0.55f;
            if (lockOn.HoverChopperOwed(y, reach, reach, out _, out _, out _)) return true;
            var cam = Camera.main;
            if (cam == null) return false;
            Ray r = cam.ViewportPointToRay(new Vector3(0.5f, y, 0f));
            float limit = reach + Vector3.Distance(cam.transform.position, lockOn.transform.position);
            foreach (var col in heli.GetComponentsInChildren<Collider>())
                if (col.enabled && col.Raycast(r, out _, limit)) return true;
            return false;
        }
    }
}
