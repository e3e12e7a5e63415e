using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// His wanted level with the police: harm he does where a passer-by sees it is called in a
    /// little later, a star a call, and the police then fight him too.
    /// </summary>
    public static class SwingWanted
    {
        /// <summary>The most stars he can have.</summary>
        const int Most = 5;
        static int _stars;
        static float _callAt = -1f;

        /// <summary>How many stars he has.</summary>
        public static int Stars { get { CallIn(); return _stars; } }
        /// <summary>Seconds after a crime before a witness calls it in.</summary>
        public static float CallInAfter = 2.5f;

        /// <summary>A new run starts unwanted.</summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void Fresh() => Forget();

        /// <summary>Forgets his wanted level.</summary>
        public static void Forget() { _stars = 0; _callAt = -1f; SwingOpponentAI.PolicePlayerAggro = false; }

        /// <summary>He did harm: a passer-by standing within the witness reach of him calls it in
        /// after CallInAfter seconds.</summary>
        public static void Crime()
        {
            var people = SwingBystanders.Instance;
            var him = SwingPlayerDamage.Instance;
            if (people == null || him == null || _callAt >= 0f) return;
            Vector3 at = him.transform.position;
            foreach (var c in people.Civs)
                if (c != null && c.root != null && c.state == "stand" && !c.isDead
                    && (c.pos / 6.76f - at).sqrMagnitude < SwingWitness.Reach * SwingWitness.Reach)
                {
                    _callAt = Time.time + CallInAfter;
                    return;
                }
        }

        /// <summary>A call that is due raises a star and puts the police on him.</summary>
        static void CallIn()
        {
            if (_callAt < 0f || Time.time < _callAt) return;
            _callAt = -1f;
            _stars = Mathf.Min(Most, _stars + 1);
            SwingOpponentAI.PolicePlayerAggro = true;
            Debug.Log("[SWING] wanted · a witness called it in: " + _stars + " star" + (_stars == 1 ? "" : "s"));
        }
    }
}
