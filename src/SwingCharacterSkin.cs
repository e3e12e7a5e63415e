using System.Collections;
using System.Globalization;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Puts a look on a rig, and keeps the player's own look (in PlayerPrefs, so it outlasts the
    /// run). The looks are plain paint: the skin colour on the head and hands, the clothing colour
    /// (or the outfit's own) on the rest, and a cap for headgear.
    /// </summary>
    public static class SwingCharacterSkin
    {
        const string LookKey = "swing.character.look";
        // The wardrobe names only the cap; any other value is no gear at all.
        const SwingNpcWardrobe.Gear NoGear = (SwingNpcWardrobe.Gear)(-1);

        /// <summary>What ApplySlowly yields while it waits for a record to load.</summary>
        public static readonly object Waiting = new object();

        /// <summary>The player's look as last loaded, or null before the first load.</summary>
        public static SwingCharacterSkinData PlayerLook { get; private set; }

        /// <summary>A fresh default look.</summary>
        public static SwingCharacterSkinData Default() => new SwingCharacterSkinData();

        /// <summary>The player's saved look.</summary>
        public static SwingCharacterSkinData Load()
        {
            var look = Default();
            string[] f = PlayerPrefs.GetString(LookKey, "").Split('|');
            if (f.Length == 5)
            {
                int.TryParse(f[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out look.outfitPreset);
                look.skinColor = f[1];
                look.clothingColor = f[2];
                int.TryParse(f[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out look.headgear);
                foreach (string part in f[4].Split(',')) if (part.Length > 0) look.parts.Add(part);
            }
            PlayerLook = look;
            return look.Clone();
        }

        /// <summary>Saves the player's look.</summary>
        public static void Save(SwingCharacterSkinData look)
        {
            if (look == null) return;
            PlayerPrefs.SetString(LookKey, string.Join("|", look.outfitPreset.ToString(CultureInfo.InvariantCulture),
                look.skinColor ?? "", look.clothingColor ?? "", look.headgear.ToString(CultureInfo.InvariantCulture),
                string.Join(",", look.parts)));
            PlayerPrefs.Save();
            PlayerLook = look.Clone();
        }

        /// <summary>Puts a look on a rig at once.</summary>
        public static void Apply(SwingProceduralRig rig, SwingCharacterSkinData look)
        {
            var steps = ApplySlowly(rig, look);
            while (steps.MoveNext()) { }
        }

        /// <summary>Puts a look on a rig a step a frame; yields Waiting while a record loads.</summary>
        public static IEnumerator ApplySlowly(SwingProceduralRig rig, SwingCharacterSkinData look)
        {
            if (rig == null || look == null) yield break;
            rig.WearPainted(0, ColourOr(look.skinColor, new Color(0.72f, 0.55f, 0.43f)), look.headgear > 0 ? SwingNpcWardrobe.Gear.Cap : NoGear);
            yield return null;
            rig.WearPainted(1, ColourOr(look.clothingColor, OutfitColour(look.outfitPreset)), look.headgear > 0 ? SwingNpcWardrobe.Gear.Cap : NoGear);
        }

        /// <summary>Loads a look's records ahead of use. The looks are paint, made as they are put
        /// on, so there is nothing to load ahead.</summary>
        public static void Warm(SwingCharacterSkinData look) { }

        /// <summary>The colour in "#RRGGBB", or otherwise when it is empty or not a colour.</summary>
        static Color ColourOr(string hex, Color otherwise)
        {
            if (string.IsNullOrEmpty(hex)) return otherwise;
            return ColorUtility.TryParseHtmlString(hex, out Color c) ? c : otherwise;
        }

        /// <summary>An outfit's own colour: each preset its own hue round the wheel.</summary>
        static Color OutfitColour(int preset)
        {
            float h = Mathf.Repeat(preset * 0.161f, 1f) * 2f * Mathf.PI;
            return new Color(0.25f + 0.2f * Mathf.Cos(h), 0.25f + 0.2f * Mathf.Cos(h - 2.094f), 0.25f + 0.2f * Mathf.Cos(h - 4.189f));
        }
    }
}
