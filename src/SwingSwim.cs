using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Swimming: in the water it holds his body; his fast kick; and how far his line reaches from it.
    /// Off the land and under the sea's surface he floats chest-deep and swims where the stick points
    /// (faster with the free-run button); a jump lifts him out, and ground underfoot walks him out.
    /// </summary>
    public static class SwingSwim
    {
        /// <summary>True while he swims.</summary>
        public static bool Holding { get; private set; }
        /// <summary>The fast swim's kick speed ×.</summary>
        public static float KickRate = 1f;
        /// <summary>The fast swim's kick size ×.</summary>
        public static float KickSize = 1f;

        /// <summary>Swimming speed, and the fast swim's before its kick is scaled, m/s.</summary>
        const float SwimSpeed = 2.2f, FastSwimSpeed = 4.5f;
        /// <summary>How far his feet hang under the surface while he floats, m.</summary>
        const float FloatDepth = 1.3f;

        /// <summary>How far his line reaches from from: range, or less while he swims.</summary>
        public static float WebReach(Vector3 from, float range)
        {
            if (!Holding) return range;
            // From the water he throws a line half as far.
            return range * 0.5f;
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Boot()
        {
            Holding = false;
            if (Object.FindFirstObjectByType<Driver>() != null) return;
            var go = new GameObject("~SwingSwim") { hideFlags = HideFlags.HideAndDontSave };
            Object.DontDestroyOnLoad(go);
            go.AddComponent<Driver>();
        }

        /// <summary>Runs the swim each physics step.</summary>
        sealed class Driver : MonoBehaviour
        {
            SwingPlayerMotor _motor;

            void FixedUpdate()
            {
                if (!_motor) _motor = FindFirstObjectByType<SwingPlayerMotor>();
                if (_motor) Step(_motor, Time.fixedDeltaTime);
            }

            // The swim goes with the object that runs it: nothing holds him in the water after.
            void OnDestroy() { Holding = false; }
        }

        /// <summary>One step: takes him into the water, floats and swims him, lets him out.</summary>
        static void Step(SwingPlayerMotor motor, float dt)
        {
            var rb = motor.GetComponent<Rigidbody>();
            if (rb == null || rb.isKinematic || SwingDriver.Active || SwingBoats.AtHelm || SwingAircraft.Piloting || SwingParachute.Holding)
            {
                Holding = false;
                return;
            }
            Vector3 p = rb.position;
            float u = SwingPlayerMotor.SourceUnitsPerMetre;
            bool sea = !SwingOcean.IsLand(p.x * u, p.z * u);
            float surface = SwingOcean.RestY + SwingOcean.HeightAt(p.x, p.z);
            if (!Holding)
            {
                // Rising (a jump out) he is not taken back until he falls in again.
                if (!sea || p.y > surface - FloatDepth * 0.5f || rb.linearVelocity.y > 0f) return;
                Holding = true;
                Debug.Log("[SWING] swim · in the sea at " + p.ToString("F1") + ", falling " + (-rb.linearVelocity.y).ToString("0.0") + " m/s");
            }
            // Ground near the surface under him is the shallows: he walks out.
            bool shallows = Physics.Raycast(p + Vector3.up * 0.5f, Vector3.down, 1.5f, motor.environmentMask, QueryTriggerInteraction.Ignore);
            if (!sea || shallows)
            {
                Holding = false;
                Debug.Log("[SWING] swim · out of the water at " + p.ToString("F1"));
                return;
            }
            SwingInput input = motor.input;
            Vector3 v = rb.linearVelocity;
            if (input != null && input.ConsumeJumpPressed())
            {
                // Up out of the water; the motor takes him from here (onto a quay's ledge, say).
                Holding = false;
                v.y = motor.jumpVelocity;
                rb.linearVelocity = v;
                Debug.Log("[SWING] swim · jumped out at " + p.ToString("F1"));
                return;
            }
            Vector2 move = input != null ? input.Move : Vector2.zero;
            Vector3 wish = motor.WishDirectionFor(move) * Mathf.Clamp01(move.magnitude);
            bool fast = input != null && input.FreeRunHeld;
            float speed = fast ? FastSwimSpeed * KickRate * KickSize : SwimSpeed;
            Vector3 hv = Vector3.Lerp(new Vector3(v.x, 0f, v.z), wish * speed, 1f - Mathf.Exp(-3f * dt));
            // Buoyancy: a damped spring holds his feet FloatDepth under the swell.
            float vy = v.y + ((surface - FloatDepth - p.y) * 8f - v.y * 4f) * dt;
            rb.linearVelocity = new Vector3(hv.x, vy, hv.z);
            if (wish.sqrMagnitude > 0.01f) motor.FaceYaw(Mathf.Atan2(wish.x, wish.z) * Mathf.Rad2Deg);
        }
    }
}
