using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// His record with the city: what he does to the people in it, weighed by who they were, and
    /// the word it earns him.
    /// </summary>
    public static class SwingMorality
    {
        /// <summary>Who was hurt, for the weight the harm carries.</summary>
        public enum Who { Defenceless, Fighting, Helpless, Cop }

        /// <summary>H: what harm costs.</summary>
        public static float H = 15f;
        /// <summary>G: what help earns.</summary>
        public static float G = 10f;
        /// <summary>The weight of harming someone defenceless.</summary>
        public static float FDefenceless = 0f;
        /// <summary>The weight of harming a crook fighting him.</summary>
        public static float FFighting = 1f;
        /// <summary>The weight of harming a crook fleeing or down.</summary>
        public static float FHelpless = 0.67f;
        /// <summary>The weight of harming a cop.</summary>
        public static float FCop = 0.2f;
        /// <summary>The weight of one vehicle hit when he braked.</summary>
        public static float IBraked = 0.33f;
        /// <summary>Seconds within which more than one vehicle hit counts in full again.</summary>
        public static float PatternSeconds = 30f;
        /// <summary>The meter reading (±) at which his side changes.</summary>
        public static float SideAt = 40f;
        /// <summary>k: how much of his name is read per point of the meter seen.</summary>
        public static float NameK = 5f;
        /// <summary>How many witnesses it takes for all of his name.</summary>
        public static float NameFull = 3f;
        /// <summary>True while the record's meter is shown.</summary>
        public static bool Shown = true;

        static float _record;

        /// <summary>His record, from -1 (his worst) through 0 (neutral) to 1 (his best).</summary>
        public static float Record => _record;

        /// <summary>Sets the record, held to -1..1.</summary>
        public static void SetRecord(float v) { _record = Mathf.Clamp(v, -1f, 1f); }

        /// <summary>The word his record earns now, in capitals: UNKNOWN while it says nothing yet.</summary>
        public static string Standing => StandingOf(_record);

        /// <summary>The word a record of v earns, in capitals: HERO or VILLAIN once the meter
        /// (v × 100) passes ±SideAt, UNKNOWN between.</summary>
        public static string StandingOf(float v)
        {
            float meter = v * 100f;
            return meter >= SideAt ? "HERO" : meter <= -SideAt ? "VILLAIN" : "UNKNOWN";
        }

        /// <summary>Counts harm against him: who was hurt, how much (a death weighs 1), why, and where.</summary>
        public static void Harm(Who who, float amount, string why, Vector3 at)
        {
            // The weight says how far the harm is his right: full against a man fighting him,
            // none against someone who could not fight back, so that harm costs all of H.
            float f = who == Who.Defenceless ? FDefenceless : who == Who.Fighting ? FFighting
                : who == Who.Helpless ? FHelpless : FCop;
            float cost = H * (1f - Mathf.Clamp01(f)) * Mathf.Max(0f, amount);
            if (cost <= 0f) return;
            SetRecord(_record - cost / 100f);
            SwingWanted.Crime();
            Debug.Log("[SWING] record -" + cost.ToString("0.#") + " (" + why + "): " + Standing + " " + (_record * 100f).ToString("0"));
        }

        /// <summary>Counts help for him: how much, and why.</summary>
        public static void Help(float amount, string why)
        {
            float gain = G * Mathf.Max(0f, amount);
            if (gain <= 0f) return;
            SetRecord(_record + gain / 100f);
            Debug.Log("[SWING] record +" + gain.ToString("0.#") + " (" + why + "): " + Standing + " " + (_record * 100f).ToString("0"));
        }

        /// <summary>Paints the big record meter centred at centre, showing value, at size scale,
        /// shaking while moving, faded by alpha.</summary>
        public static void PaintBig(Vector2 centre, float value, float scale, bool moving, float alpha)
        {
            if (alpha <= 0f) return;
            // A bar from VILLAIN (left) to HERO (right), its needle at value, the word above it.
            float w = 220f * scale, h = 10f * scale;
            float shake = moving ? Mathf.Sin(Time.unscaledTime * 60f) * 1.5f * scale : 0f;
            var bar = new Rect(centre.x - w * 0.5f + shake, centre.y - h * 0.5f, w, h);
            Color was = GUI.color;
            GUI.color = new Color(0f, 0f, 0f, 0.6f * alpha);
            GUI.DrawTexture(bar, Texture2D.whiteTexture);
            float v = Mathf.Clamp(value, -1f, 1f);
            GUI.color = v >= 0f ? new Color(0.35f, 0.7f, 1f, alpha) : new Color(1f, 0.3f, 0.25f, alpha);
            GUI.DrawTexture(new Rect(bar.x + w * 0.5f * (1f + Mathf.Min(0f, v)), bar.y, w * 0.5f * Mathf.Abs(v), h), Texture2D.whiteTexture);
            GUI.color = new Color(1f, 1f, 1f, alpha);
            var style = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, fontSize = Mathf.RoundToInt(14f * scale), fontStyle = FontStyle.Bold };
            GUI.Label(new Rect(bar.x, bar.y - 26f * scale, w, 22f * scale), StandingOf(v), style);
            GUI.color = was;
        }
    }
}
