using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>The white flash on screen as a heavy blow lands.</summary>
    public static class SwingImpactFlash
    {
        /// <summary>The flash shown (the row's Def is 1).</summary>
        public static bool Shown = true;

        /// <summary>How bright the flash is, 0 to 1, and when it was fired (unscaled time).</summary>
        static float _strength;
        static float _firedAt = -99f;

        /// <summary>Fires the flash at a strength.</summary>
        public static void Fire(float strength = 1f)
        {
            if (!Shown) return;
            _strength = Mathf.Clamp01(strength);
            _firedAt = Time.unscaledTime;
        }

        /// <summary>Fires the flash for a camera shake of the given size.</summary>
        public static void FireForShake(float shake) => Fire(Mathf.Clamp01(shake));
    }
}
