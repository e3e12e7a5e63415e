using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// A helicopter in the dam chapter: it hovers, shoots, can be taken and brought down, or escapes.
    /// </summary>
    public sealed class SwingStoryDamChopper : MonoBehaviour
    {
        /// <summary>What it means to do.</summary>
        public enum Plan { Hover, Escape }

        /// <summary>How far it flies off before it is gone from the chapter, m.</summary>
        const float GoneAt = 900f;

        /// <summary>What it means to do now.</summary>
        public Plan plan;
        /// <summary>True while he can take it with his line.</summary>
        public bool takeable;
        /// <summary>True for a police helicopter, false for the villains'.</summary>
        public bool police;
        /// <summary>Its top speed.</summary>
        public float topSpeed;
        /// <summary>Its rig.</summary>
        public SwingHeliDamage.Rig Rig
        {
            get
            {
                var d = GetComponentInChildren<SwingHeliDamage>();
                return d != null ? d.rig : null;
            }
        }
        /// <summary>Where it is.</summary>
        public Vector3 Position => transform.position;

        Vector3 _away, _from;
        float _speed;

        /// <summary>True when he flies into it at flight's top speed.</summary>
        bool Rammed()
        {
            if (_motor == null) _motor = FindFirstObjectByType<SwingPlayerMotor>();
            return _motor != null && _motor.Zooming
                && (_motor.transform.position + Vector3.up - transform.position).sqrMagnitude < RamReach * RamReach;
        }

        /// <summary>Seconds between its rounds while it hovers against him, and how near he must
        /// come before it fires, m.</summary>
        const float FireEvery = 4f, FireReach = 40f;
        float _fireAt;

        /// <summary>Hovering against him (the police when he sides with the blue man, the blue man's
        /// otherwise), it fires a round at him every FireEvery seconds while he is within FireReach.</summary>
        void Shoot()
        {
            if (_motor == null) _motor = FindFirstObjectByType<SwingPlayerMotor>();
            if (_motor == null || SwingBullets.Instance == null || Time.time < _fireAt
                || police != (SwingStoryOpening.Path == SwingStoryOpening.Villain)) return;
            Vector3 to = _motor.transform.position + Vector3.up - transform.position;
            if (to.sqrMagnitude > FireReach * FireReach) return;
            if (_fireAt == 0f) Debug.Log("[SWING] dam · " + name + " opens fire on him");
            _fireAt = Time.time + FireEvery;
            // From outside its own body.
            Vector3 muzzle = transform.position + to.normalized * 3.5f;
            SwingBullets.Instance.FireFrom(muzzle * SwingPlayerMotor.SourceUnitsPerMetre, to, SwingBullets.BulletRange);
        }

        /// <summary>Flies off along away, out of the chapter.</summary>
        public void Escape(Vector3 away)
        {
            away.y = 0f;
            _away = away.sqrMagnitude > 1e-4f ? away.normalized : transform.forward;
            _from = transform.position;
            plan = Plan.Escape;
            takeable = false;
            Debug.Log("[SWING] dam · a chopper escapes");
        }

        /// <summary>True once it is down.</summary>
        public bool Down { get; private set; }
        /// <summary>True once it is gone from the chapter.</summary>
        public bool Gone { get; private set; }

        /// <summary>How near his body must come to it at flight's top speed to bring it down, m.</summary>
        const float RamReach = 5f;
        SwingPlayerMotor _motor;

        void Update()
        {
            var d = GetComponentInChildren<SwingHeliDamage>();
            // He flies into it at speed: it goes down.
            if (!Down && d != null && !d.Down && Rammed()) d.BringDown();
            if (!Down && d != null && d.Down) { Down = true; takeable = false; }
            // Down, it falls to the sea.
            if (Down && transform.position.y > SwingOcean.RestY)
                transform.position += Vector3.down * Mathf.Min(transform.position.y - SwingOcean.RestY, 15f * Time.deltaTime);
            if (plan == Plan.Hover && !Down) Shoot();
            if (plan != Plan.Escape || Down || Gone) return;
            // It speeds up to its top speed and climbs a little as it goes.
            _speed = Mathf.MoveTowards(_speed, Mathf.Max(10f, topSpeed), 8f * Time.deltaTime);
            transform.position += (_away + Vector3.up * 0.12f) * _speed * Time.deltaTime;
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(_away), 1f - Mathf.Exp(-2f * Time.deltaTime));
            if ((transform.position - _from).sqrMagnitude > GoneAt * GoneAt) { Gone = true; Debug.Log("[SWING] dam · the chopper is gone"); }
        }
    }
}
