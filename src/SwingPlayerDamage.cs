using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// His health: the rounds he can take with and without powers, going down, and where he comes
    /// back.
    /// </summary>
    public sealed class SwingPlayerDamage : MonoBehaviour
    {
        /// <summary>The one on his body, or null.</summary>
        public static SwingPlayerDamage Instance { get; private set; }
        /// <summary>True while he is down and dead.</summary>
        public static bool Dead { get; private set; }
        /// <summary>Rounds to kill him with powers.</summary>
        public static float HealthPowered = 6f;
        /// <summary>Rounds to kill him without powers.</summary>
        public static float HealthHuman = 3f;
        /// <summary>True while he can't die with powers (for testing).</summary>
        public static bool SuperLife;

        /// <summary>Seconds he lies dead before he comes back.</summary>
        const float DownFor = 4f;
        /// <summary>Seconds without a hit before his wounds start to close, and a round's worth of healing.</summary>
        const float HealAfter = 5f, HealEvery = 2f;

        static bool _hasSafe;
        static Vector3 _safe;
        float _taken, _lastHit = -99f, _downT, _safeT;

        /// <summary>Rounds he has taken and not healed.</summary>
        public float Taken => _taken;
        /// <summary>True while he has his powers, not just the guns.</summary>
        public static bool Powered => !SwingAbilityWheel.GunnerEnabled;
        /// <summary>The rounds it takes to kill him now.</summary>
        public static float Health => Powered ? HealthPowered : HealthHuman;

        void Awake() { Instance = this; Dead = false; }
        void OnDestroy() { if (Instance == this) { Instance = null; Dead = false; } }

        /// <summary>Forgets the safe spot he comes back at.</summary>
        public static void ForgetSafeSpot() { _hasSafe = false; }

        /// <summary>A round hits him; rifle for a rifle's, which counts as a rifle's damage against a
        /// pistol's (one and a half).</summary>
        public void Round(bool rifle)
        {
            if (Dead) return;
            _lastHit = Time.time;
            _taken += rifle ? SwingBullets.DmgRifle / SwingBullets.DmgPistol : 1f;
            Debug.Log("[SWING] he is hit: " + _taken.ToString("0.#") + " of " + Health.ToString("0.#"));
            if (_taken < Health || SuperLife && Powered) return;
            Dead = true;
            _downT = 0f;
            Debug.Log("[SWING] he is down");
        }

        void Update()
        {
            float dt = Time.deltaTime;
            if (Dead)
            {
                _downT += dt;
                if (_downT < DownFor) return;
                // Back on his feet, whole, where he last stood safe (or where he fell).
                Dead = false;
                _taken = 0f;
                _lastHit = -99f;
                if (_hasSafe)
                {
                    var rb = GetComponent<Rigidbody>();
                    if (rb != null) { rb.position = _safe; rb.linearVelocity = Vector3.zero; }
                    transform.position = _safe;
                }
                Debug.Log("[SWING] he is back");
                return;
            }
            if (_taken > 0f && Time.time - _lastHit > HealAfter)
                _taken = Mathf.Max(0f, _taken - dt / HealEvery);
            // A spot counts as safe once he has gone a while unhurt.
            _safeT += dt;
            if (_safeT >= 1f && Time.time - _lastHit > HealAfter)
            {
                _safeT = 0f;
                _safe = transform.position;
                _hasSafe = true;
            }
        }
    }
}
