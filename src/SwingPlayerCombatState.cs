using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// His state in a fight, on his body: the shake of a blow, knocked down and locked out of
    /// control, and the rounds that hit him.
    /// </summary>
    public sealed class SwingPlayerCombatState : MonoBehaviour
    {
        /// <summary>True while he is knocked down.</summary>
        public bool IsDown { get; private set; }
        /// <summary>True while a blow or a fall holds him still, or he is down and dead.</summary>
        public bool ControlLocked { get => _locked || SwingPlayerDamage.Dead; private set => _locked = value; }
        bool _locked;
        /// <summary>His feet, in source units.</summary>
        public Vector3 SourcePos => transform.position * SwingPlayerMotor.SourceUnitsPerMetre;

        /// <summary>Adds amount (0 to 1) to the camera's shake.</summary>
        public void AddShake(float amount)
        {
            if (_combat == null) _combat = GetComponent<SwingCombat>();
            if (_combat != null) _combat.RaiseShake(Mathf.Clamp01(amount));
            SwingImpactFlash.FireForShake(amount);
        }

        SwingCombat _combat;

        /// <summary>The rival's punch lands on him from the way nx, nz; heavy for the last of a combo.</summary>
        public void TakeRivalBlow(float nx, float nz, bool heavy)
        {
            // The blow shoves him along its way; the last of a combo puts him down for a while.
            var rb = GetComponent<Rigidbody>();
            if (rb != null && !rb.isKinematic) rb.linearVelocity += new Vector3(nx, 0f, nz) * (heavy ? HeavyShove : Shove);
            AddShake(heavy ? 0.8f : 0.4f);
            if (heavy) { IsDown = true; _downUntil = Time.time + DownFor; }
            Flinch(heavy ? DownFor : 0.3f);
        }

        /// <summary>How hard a rival's blow shoves him, light and heavy, in metres a second; how long
        /// a heavy one keeps him down, in seconds.</summary>
        const float Shove = 3f, HeavyShove = 7f, DownFor = 1.2f;
        float _downUntil, _lockedUntil;

        void Update()
        {
            if (IsDown && Time.time >= _downUntil) IsDown = false;
            if (ControlLocked && Time.time >= _lockedUntil) ControlLocked = false;
        }

        /// <summary>He flinches for seconds.</summary>
        public void Flinch(float seconds)
        {
            if (seconds <= 0f) return;
            ControlLocked = true;
            _lockedUntil = Mathf.Max(_lockedUntil, Time.time + seconds);
        }

        /// <summary>A round hits him from the way nx, nz; rifle for a rifle's. Returns true when the
        /// round flies on past him.</summary>
        public bool TakeBullet(float nx, float nz, bool rifle)
        {
            // Down and dead, rounds fly on over him; otherwise his body stops the round.
            if (SwingPlayerDamage.Dead) return true;
            var health = GetComponent<SwingPlayerDamage>();
            if (health != null) health.Round(rifle);
            return false;
        }
    }
}
