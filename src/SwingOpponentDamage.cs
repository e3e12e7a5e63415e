using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Hits on opponents: the knock, the push up, the damage, and who it counts for.
    /// </summary>
    public static class SwingOpponentDamage
    {
        /// <summary>How much an opponent's ragdoll bounces, 1 for full. Default from
        /// SwingSettingsDialed "game.enemy toughness" (20 percent).</summary>
        public static float Toughness = 0.2f;
        /// <summary>How much a knocked body's slide speed varies, percent.</summary>
        public static float SlideSpread = 20f;

        /// <summary>Hits o along nx, nz with force and up. by is the man who did it (null: him or the
        /// world); damage is how much (null: from the force); world when no one is to blame; part
        /// the body part (-1 any); bullet for a round.</summary>
        public static void Hit(SwingOpponent o, float nx, float nz, float force, float up, SwingOpponent by = null,
            float? damage = null, bool world = false, int part = -1, bool bullet = false)
        {
            if (o == null || o.populationDisabled || o.corpseRemoved) return;
            // A blow whose damage comes from its force waits out the last one's cooldown; rounds and
            // set damage always land.
            if (damage == null && o.cd > 0f) return;
            bool wasDead = o.Dead;
            bool wasFighting = o.noticed && o.state == "stand" && o.tac != "flee";
            float dmg = damage ?? HitDamage(force, up, o);
            o.health = Mathf.Max(0f, o.health - dmg);
            o.cd = 0.2f;
            o.noticed = true;
            // A hit on a cop in his fight with the crooks puts the police on him.
            if (by == null && !world && o.faction == "cop") SwingOpponentAI.PolicePlayerAggro = true;
            // A heavy blow, or the one that kills him, throws him off his feet; a lighter one
            // staggers him.
            var dir = SwingOpponentDirector.Live;
            if (o.Dead || force > 90f || o.state != "stand")
            {
                // The toughness sets how hard the body bounces, the slide spread how much it varies.
                float f = force * (0.8f + SwingOpponentDamage.Toughness) * (1f + (Random.value - 0.5f) * SlideSpread / 100f);
                if (dir != null) dir.Knock(o, nx, nz, force < 90f ? f * 0.4f : f, up);
                else if (o.Dead) o.state = "dead";
            }
            else
            {
                o.staggerT = 0.3f;
                o.anchor += new Vector3(nx, 0f, nz) * Mathf.Min(3f, force * 0.02f);
            }
            if (!o.Dead)
                Debug.Log("[SWING] " + o.faction + " hurt" + (by != null ? " by a " + by.faction : world ? "" : " by him")
                    + ": " + o.health.ToString("0") + " of " + o.maxHealth.ToString("0") + " left");
            else if (!wasDead)
                Debug.Log("[SWING] " + o.faction + " down" + (by != null ? " by a " + by.faction : world ? "" : " by him")
                    + (SwingArmy.Cause != null ? " (" + SwingArmy.Cause + ")" : ""));
            if (by != null || world || o.armyMan && SwingArmyRules.NoCredit) return;
            // His doing: it counts on his record by who the man was.
            SwingMorality.Who who = o.faction == "cop" ? SwingMorality.Who.Cop
                : wasFighting ? SwingMorality.Who.Fighting
                : o.gun || o.crimeMan ? SwingMorality.Who.Helpless : SwingMorality.Who.Defenceless;
            SwingMorality.Harm(who, !wasDead && o.Dead ? 1f : Mathf.Min(1f, dmg / Mathf.Max(1f, o.maxHealth)) * 0.3f,
                o.Dead ? "man down" : "man hurt", o.anchor);
            if (!wasDead && o.Dead && o.faction == "crook") { SwingGoals.Count("takedown"); SwingGoals.Xp(10); }
        }

        /// <summary>The damage a hit of force and up does to o (null: any man).</summary>
        public static float HitDamage(float force, float up, SwingOpponent o = null)
        {
            // A strike of force 100 with a lift of 20 takes about two fifths of a man's health.
            float d = Mathf.Max(0f, force) * 0.35f + Mathf.Max(0f, up) * 0.2f;
            return d;
        }
    }
}
