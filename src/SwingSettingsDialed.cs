/*
 * Holds a fixed table of tuned float settings, each keyed by a "section.name" string, and exposes
 * it only through TryGet. Callers must pass the full key exactly as written, including spaces and
 * symbols such as "·", "×" and "→", because the lookup is ordinal and case-sensitive. Every value
 * is stored as a float, so callers convert any setting they need in another type.
 */
using System.Collections.Generic;

namespace Swing.UnityPort
{
    /// <summary>
    /// The tuned settings, baked in, looked up by "section.name" key.
    /// </summary>
    public static class SwingSettingsDialed
    {
        /// <summary>
        /// Filled once when the class is first used. The index-initializer form assigns through the
        /// indexer, so a key repeated in this list would silently overwrite the earlier entry
        /// instead of throwing as Add would. The readonly modifier only stops the field being
        /// reassigned; the entries themselves could still be changed by code inside this class.
        /// </summary>
        static readonly Dictionary<string, float> Values = new Dictionary<string, float>
        {
            ["display.compass bar"] = 0f,
            ["display.fps meter"] = 1f,
            ["display.noir ability wheel"] = 1f,
            ["display.noir map"] = 1f,
            ["display.wet streets"] = 0f,
            ["game.aimTargetRange"] = 1700f,
            ["game.apartment destruction"] = 1f,
            ["game.car entry / exit animation"] = 1f,
            ["game.climb style"] = 6f,
            ["game.continuous physics"] = 1f,
            ["game.enemy toughness"] = 20f,
            ["game.gore"] = 1f,
            ["game.gore force"] = 85f,
            ["game.gore option"] = 10f,
            ["game.gun hold"] = 2f,
            ["game.guns"] = 2f,
            ["game.indoor pace"] = 10.5f,
            ["game.invert cam y"] = 0f,
            ["game.kill cam"] = 2f,
            ["game.kill cam music"] = 1f,
            ["game.motion blur"] = 0f,
            ["game.motion blur amount"] = 195f,
            ["game.padLookScale"] = 1f,
            ["game.parachute 6 · camera distance"] = 23f,
            ["game.parachute 6 · camera lag"] = 0.35f,
            ["game.parachute 6 · collision forgiveness"] = 0.5f,
            ["game.parachute 6 · fabric detail"] = 3f,
            ["game.parachute 6 · opening time"] = 0.95f,
            ["game.parachute 6 · turn rate"] = 1.3f,
            ["game.parachute 6 · wind"] = 0.15f,
            ["game.parachute style"] = 7f,
            ["game.quality"] = 1f,
            ["game.render scale · 1.0 = full"] = 1f,
            ["game.slam gore"] = 45f,
            ["game.speed obliterates from"] = 7f,
            ["game.super strength"] = 100f,
            ["game.triggerSense"] = 0.3f,
            ["neon.bloom"] = 1f,
            ["neon.bloom spread · passes"] = 2f,
            ["neon.bloom threshold"] = 1.25f,
            ["neon.bloom ×"] = 0.15f,
            ["neon.tonemap exposure (1.35 = source)"] = 1.35f,
            ["perf.shadow distance"] = 500f,
            ["rag.punch force"] = 66f,
            ["volume.MASTER VOLUME"] = 33f,
            ["volume.music"] = 1f,
            ["volume.music level"] = -3f,
            ["volume.show track names"] = 1f,
            ["water.choppiness"] = 0.9f,
            ["water.ripples"] = 1.1f,
            ["water.swell length"] = 46f,
            ["water.wave height"] = 3.25f,
            ["water.wave speed"] = 0.6f,
            ["water.whitecaps"] = 0.15f,
            ["water.wind direction"] = 120f,
            ["weather.day length"] = 52f,
            ["weather.street reflections"] = 1f,
            ["weather.time of day"] = 66f,
            ["weather.weather"] = 0f,
            ["world.climb to space"] = 1f,
            ["world.enemies"] = 1f,
            ["world.police"] = 1f,
            ["world.police population · lower PC"] = 15f,
            ["world.rival (blue)"] = 1f,
            ["world.skyline reach · 1.0 = source exact"] = 4f,
            ["world.time of day"] = 64f,
            ["world.wrecks kept · 0 → 150"] = 10f,
        };

        /// <summary>
        /// Returns false and sets value to 0f when the key is absent, so callers should check the
        /// result before trusting value. A null key throws ArgumentNullException. For example,
        /// "water.wave height" yields true with 3.25, while "Water.wave height" yields false
        /// because the case differs.
        /// </summary>
        public static bool TryGet(string key, out float value) => Values.TryGetValue(key, out value);
    }
}
