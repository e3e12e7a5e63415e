using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>His fists: the combo he is in, its stage and progress, his fight stance and the shake of a blow.</summary>
    public sealed class SwingCombat : MonoBehaviour
    {
        /// <summary>A blow of a combo.</summary>
        public enum Kind { Jab, Punch, Kick }

        /// <summary>True while a blow is thrown.</summary>
        public bool Active { get; private set; }
        /// <summary>The blow thrown.</summary>
        public Kind ComboKind { get; private set; }
        /// <summary>The combo's stage, from 0.</summary>
        public int Stage { get; private set; }
        /// <summary>How far the blow has gone, 0 to 1.</summary>
        public float Progress { get; private set; }
        /// <summary>How far he stands in his fight stance, 0 to 1.</summary>
        public float FightStance { get; private set; }
        /// <summary>True when he leads with his right.</summary>
        public bool Southpaw { get; private set; }
        /// <summary>True while a blow turns him to face FacingOverrideYaw.</summary>
        public bool FacingOverride { get; private set; }
        public float FacingOverrideYaw { get; private set; }

        float _shake;

        /// <summary>Raises the camera shake to at least amount.</summary>
        public void RaiseShake(float amount) { _shake = Mathf.Max(_shake, amount); }

        /// <summary>Which side leads a web strike at a combo stage: below 0 the left, else the right.</summary>
        public static float WebLeadSide(int stage) => stage % 2 == 0 ? 1f : -1f;

        /// <summary>How long a blow's throw lasts, how long after it the next press carries the
        /// combo on, and how fast the stance comes and goes, in seconds.</summary>
        const float StrikeTime = 0.3f, ComboWindow = 0.6f, StanceIn = 0.2f;

        SwingInput _input;
        bool _webPrev, _punchPrev, _kickPrev, _swapPrev;
        float _strikeAt = -10f;

        void Awake() { _input = GetComponent<SwingInput>(); }

        void Update()
        {
            float dt = Time.deltaTime;
            bool fight = _input != null && _input.FightHeld;
            FightStance = Mathf.MoveTowards(FightStance, fight ? 1f : 0f, dt / StanceIn);
            bool swap = _input != null && _input.StanceSwapHeld;
            if (swap && !_swapPrev) Southpaw = !Southpaw;
            _swapPrev = swap;

            // The web combo (V), thrown as jabs from the lead hand: each press within the window
            // strikes the next stage, the third from both hands; a press after it starts again from
            // the first. His punches (X) and kicks (C) carry the same combo on. Down, he throws nothing.
            bool up = _input != null && !SwingPlayerDamage.Dead;
            bool web = up && _input.WebComboHeld;
            bool punch = up && _input.PunchHeld, kick = up && _input.KickHeld;
            bool webPressed = web && !_webPrev && SwingAbilityWheel.WebsEnabled && SwingWebStrike.Instance != null;
            bool punchPressed = punch && !_punchPrev, kickPressed = kick && !_kickPrev;
            _webPrev = web; _punchPrev = punch; _kickPrev = kick;
            if (webPressed || punchPressed || kickPressed)
            {
                bool carries = Time.time - _strikeAt <= ComboWindow && Stage < 2;
                Stage = carries ? Stage + 1 : 0;
                _strikeAt = Time.time;
                Active = true;
                ComboKind = webPressed ? Kind.Jab : punchPressed ? Kind.Punch : Kind.Kick;
                if (webPressed) SwingWebStrike.Instance.Strike(Stage);
            }
            Progress = Mathf.Clamp01((Time.time - _strikeAt) / StrikeTime);
            if (Active && Progress >= 1f) Active = false;
        }
    }
}
