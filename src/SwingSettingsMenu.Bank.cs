/*
 * Builds one long page of tuning controls under this menu. A single method creates an inactive
 * "Settings" container and fills it with sliders, toggles and one text block. Each control is
 * bound to a static setting on another type through a getter, a setter and, for many of them, a
 * formatter that turns the value into label text. The controls cover wing cloth, ragdoll strikes
 * and motors, gore, rendering and shadows, sound trims, weather and ocean, morality and fame, army
 * screens and the dam. Nothing is cached here, because every control reads and writes its static
 * member directly, so the order of the calls only sets the order in which the controls are built.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Swing.UnityPort
{
    public sealed partial class SwingSettingsMenu : MonoBehaviour
    {
        /// <summary>
        /// Takes no arguments and returns nothing. Each call creates a new "Settings" object,
        /// because nothing here looks for an existing container or removes one.
        /// </summary>
        void Bank()
        {
            // The container starts inactive, so in Unity none of the objects under it are shown or
            // receive enable and update callbacks until it is activated. The RectTransform lets UI
            // layout position it.
            GameObject sim = new("Settings", typeof(RectTransform)); sim.SetActive(false);
            // Passing false for worldPositionStays keeps the object's local position, rotation and
            // scale, so it sits in the menu's own coordinate space instead of keeping a world
            // placement.
            sim.transform.SetParent(transform, false);
            // S is a shorthand that always targets the container and forwards every argument to
            // Slider unchanged. When txt is omitted, null is passed through as the formatter.
            void S(string label, float min, float max, System.Func<float> get, System.Action<float> set, System.Func<float, string> txt = null)
                => Slider(sim.transform, label, min, max, get, set, txt);

            // The setter rounds, so dragging to 2.4 stores 2. The label tests the raw value
            // against the thresholds from the top, so 2.4 reads "medium" and anything below 1
            // reads "off · the rigid wing".
            S("glass softness", 0f, 3f, () => SwingParachute.SixFabDetail,
                v => SwingParachute.SixFabDetail = Mathf.Round(v),
                v => v >= 3f ? "fine" : v >= 2f ? "medium" : v >= 1f ? "coarse" : "off · the rigid wing");
            // Shown with two decimals and a multiplier sign, so 0.85 reads "0.85×".
            S("cloth creep", 0f, 1.2f, () => SwingParachute.SixFabStiff,
                v => SwingParachute.SixFabStiff = v, v => v.ToString("0.00") + "×");
            // Stored as a fraction up to 0.9 but shown as a whole percentage, so 0.37 reads "37%"
            // followed by the porosity note.
            S("cloth porosity", 0f, 0.9f, () => SwingParachute.SixFabPorosity,
                v => SwingParachute.SixFabPorosity = v,
                v => Mathf.RoundToInt(v * 100f) + "%  ·  air through it: softer, calmer");
            // Below 0.025 the note switches to "only drawn". A value of 0.3 reads "30%  ·  its
            // inflation flies the wing".
            S("venting feed", 0f, 0.45f, () => SwingParachute.SixFabFeed,
                v => SwingParachute.SixFabFeed = v,
                v => Mathf.RoundToInt(v * 100f) + (v < 0.025f ? "%  ·  only drawn" : "%  ·  its inflation flies the wing"));
            // This is a static text block, not a control. Its offset and size are computed from
            // the menu's layout constants, and it explains the cloth settings listed above it.
            Rect(sim.transform, new Vector2(0, -HIT * 0.4f), new Vector2(PANEL * 2 - PAD * 2, LINE * 2.7f),
                "the wing knows how full it is: a billows that fills as it falls spreads its panels while it fills, holds while it lifts and goes loose the instant it's off, a gust still fills it through the rolled mouth, and a vent shading inflates the gap behind it", L * LS);

            // The Seven group stores raw slider values with no rounding; only the labels format
            // them, for example 120 reads "120  ·  its motors, a full cell's".
            S("seventh · its motors", 0f, 200f, () => SwingParachute.SevenStiff,
                v => SwingParachute.SevenStiff = v, v => v.ToString("0") + "  ·  its motors, a full cell's");
            S("seventh · each cell's travel", 0f, 22f, () => SwingParachute.SevenLimit,
                v => SwingParachute.SevenLimit = v, v => v.ToString("0") + "°  ·  each cell either way");
            // Stored as a 0..1 fraction and labelled as a whole percent, so 0.6 reads "60%".
            S("seventh · where it touches", 0f, 1f, () => SwingParachute.SevenAttach,
                v => SwingParachute.SevenAttach = v, v => Mathf.RoundToInt(v * 100f) + "%  ·  the cloth held to its ribs");
            // Toggle takes a label, a getter and a setter, with no formatter.
            Toggle(sim.transform, "seventh · every cell its own turn   (off: the whole wing steers as one body)",
                () => SwingParachute.SevenSelf, v => SwingParachute.SevenSelf = v);

            // Any value under 0.25 reads as off at street speed. Otherwise the label uses one
            // decimal, so 8.26 shows "8.3 m/s".
            S("indoor running speed", 0f, 13f, () => SwingPlayerMotor.IndoorPace,
                v => SwingPlayerMotor.IndoorPace = v,
                v => v < 0.25f ? "off · street speed" : v.ToString("0.0") + " m/s  ·  in the apartment tower");

            // These toggles write their booleans straight into the static flags on the other
            // types.
            Toggle(sim.transform, "get-in animation", () => SwingCarEntryAnimation.UseAnimation,
                v => SwingCarEntryAnimation.UseAnimation = v);
            Toggle(sim.transform, "phone booths & car doors open", () => SwingBreakable.Destruction,
                v => SwingBreakable.Destruction = v);
            Toggle(sim.transform, "gore   (off: hits still hurt, nothing reaches the scene)", () => SwingBreakable.GoreOn,
                v => SwingBreakable.GoreOn = v);
            // The setting is stored as a fraction but edited as a percent. The getter multiplies
            // by 100 and rounds, so a stored 1.35 shows 135, and the setter divides by 100, so 135
            // stores 1.35. The label appends the raw float with default formatting.
            Slider(sim.transform, "super hit on vehicles", 0f, 200f,
                () => Mathf.Round(SwingVehicleImpact.SuperStrength * 100f),
                v => SwingVehicleImpact.SuperStrength = v / 100f,
                v => v + "%  ·  every power but GUNNER, on vehicles");
            // Uses the same percent scaling, limited to 25..400, so GoreForce stays between 0.25
            // and 4.
            Slider(sim.transform, "gore reach (glass, door, how far things fly)", 25f, 400f,
                () => Mathf.Round(SwingBreakable.GoreForce * 100f),
                v => SwingBreakable.GoreForce = v / 100f, v => v + "%");
            // Stores metres per second directly. The label shows whole metres per second.
            Slider(sim.transform, "speed gore: from (m/s, 0 off)", 0f, 40f,
                () => SwingSpeedGore.FromSpeed,
                v => SwingSpeedGore.FromSpeed = v, v => v.ToString("0") + " m/s");
            // Uses the same ×100 mapping. The label text is passed through SwingPrompt.Say before
            // it is returned, so the displayed text is whatever Say produces from the string with
            // the braced token.
            Slider(sim.transform, "runner down: gore (0 none, ragdoll only)", 0f, 200f,
                () => Mathf.Round(SwingBystanders.SlamGore * 100f),
                v => SwingBystanders.SlamGore = v / 100f,
                v => SwingPrompt.Say(v + "%  ·  the double {B|C} slam, on anyone it kills"));
            // The setter rounds to an integer from 1 to 10. The label picks the first threshold
            // the raw value meets, checking from the top, so 4.2 reads "4 · see inside" and
            // anything below 2 reads "1 · chunks".
            Slider(sim.transform, "shot blood: how much", 1f, 10f, () => SwingBreakable.GoreStyle,
                v => SwingBreakable.GoreStyle = Mathf.RoundToInt(v),
                v => v >= 10 ? "10 · no slam hitch"
                      : v >= 9 ? "9 · keeps breaking" : v >= 8 ? "8 · contained"
                      : v >= 7 ? "7 · anatomy" : v >= 6 ? "6 · liquid blood"
                      : v >= 5 ? "5 · blown open" : v >= 4 ? "4 · see inside"
                      : v >= 3 ? "3 · blood bath" : v >= 2 ? "2 · fine, wet" : "1 · chunks");
            // Spans 0..4 through this class's quality getter and setter. QualityName is passed as
            // a method group to format the label.
            Slider(sim.transform, "quality · meter", 0, 4, () => QualityIndex(), v => SetQuality(v), QualityName);
            // No formatter is given, so only the getter and setter for RenderScale are passed,
            // over the range 0.2 to 1.
            Slider(sim.transform, "pixelation (3D res, not 2D)", 0.2f, 1f,
                () => SwingRenderPath.RenderScale, v => SwingRenderPath.RenderScale = v);
            // The label treats anything under 0.5 as no shadows. Every value from 499.5 up to the
            // slider's end at 1500 reads "500 m · full", and values in between show whole metres.
            Slider(sim.transform, "draw distance (0 off)", 0f, 1500f, () => SwingRenderPath.ShadowFar,
                        v => SwingRenderPath.ShadowFar = v,
                        v => v < 0.5f ? "no shadows" : v >= 499.5f ? "500 m · full" : v.ToString("0") + " m");
                    // A boolean is exposed as a 0..1 slider. The getter maps true to 1 and false
                    // to 0. The setter turns the sheen on only when the value equals exactly 1, so
                    // any value below 1 turns it off.
                    Slider(sim.transform, "wet ground", 0, 1,
                        () => SwingWeather.WetSheen ? 1 : 0,
                        v => SwingWeather.WetSheen = v == 1);
            // The spread is stored raw in metres and labelled in whole metres.
            S("swing crowd spread (m)", 0f, 120f, () => SwingSeatedBodies.Range,
                v => SwingSeatedBodies.Range = v, v => v.ToString("0") + " m");
            // Most is rounded to an integer. Values below 0.5 read "only him", otherwise the whole
            // number is shown.
            S("swing crowd most", 0f, 120f, () => SwingSeatedBodies.Most,
                v => SwingSeatedBodies.Most = Mathf.RoundToInt(v), v => v < 0.5f ? "only him" : v.ToString("0"));
            // The seven sound-trim sliders share the 0..120 range and have no formatter. Each
            // writes its own SwingSfx trim field without rounding.
            S("sound trim: city", 0f, 120f, () => SwingSfx.TrimCity, v => SwingSfx.TrimCity = v);
            S("sound trim: feet on ground", 0f, 120f, () => SwingSfx.TrimFeet, v => SwingSfx.TrimFeet = v);
            S("sound trim: his moves", 0f, 120f, () => SwingSfx.TrimMoves, v => SwingSfx.TrimMoves = v);
            S("sound trim: wind + contrail", 0f, 120f, () => SwingSfx.TrimWind, v => SwingSfx.TrimWind = v);
            S("sound trim: guns, blood, bullet-time", 0f, 120f, () => SwingSfx.TrimWeapons, v => SwingSfx.TrimWeapons = v);
            S("sound trim: goggles, heat, quiet", 0f, 120f, () => SwingSfx.TrimOutThere, v => SwingSfx.TrimOutThere = v);
            S("sound trim: the score", 0f, 120f, () => SwingSfx.TrimCourse, v => SwingSfx.TrimCourse = v);
            // The setter clamps the value to 0..2, so ButtonsRow never leaves that range whatever
            // value reaches it.
            Slider(sim.transform, "key board: layout (one per column, ESC/P on keyboard, F11 on phone)", 0, 2,
                () => SwingPrompt.ButtonsRow, v => SwingPrompt.ButtonsRow = Mathf.Clamp(v, 0, 2));
            // Vibration gain is stored as a fraction and edited as a percent: a stored 0.75 shows
            // 75, reads "75%", and writing 75 stores 0.75.
            S("controller feel: vibration", 0f, 100f,
                () => Mathf.Round(SwingRumble.PsGain * 100f), v => SwingRumble.PsGain = v / 100f,
                v => v + "%");
            // The three strike impulses are stored raw over 10..200 with no formatter.
            S("strike impulse · punch  (5.6 kg torso per m/s)", 10f, 200f, () => SwingRagConfig.PunchForce,
                v => SwingRagConfig.PunchForce = v);
            S("strike impulse · kick", 10f, 200f, () => SwingRagConfig.KickForce,
                v => SwingRagConfig.KickForce = v);
            S("strike impulse · web swing", 10f, 200f, () => SwingRagConfig.WebForce,
                v => SwingRagConfig.WebForce = v);
            // Up is stored raw over 0..4.
            S("strike push-up (0 spins around the feet)", 0f, 4f, () => SwingRagConfig.Up, v => SwingRagConfig.Up = v);
            Toggle(sim.transform, "rag · joint angle limits", () => SwingRagConfig.JointAngleLimits,
                v => SwingRagConfig.JointAngleLimits = v);
            // Bend limits are stored in degrees as given, from 0 to 180 here and from 0 to 15 for
            // hyperextension below.
            S("rag · knee/elbow max bend (deg)", 0f, 180f, () => SwingRagConfig.KneeElbowMaxBend,
                v => SwingRagConfig.KneeElbowMaxBend = v);
            S("rag · knee/elbow hyperextension (deg beyond straight)", 0f, 15f, () => SwingRagConfig.KneeElbowMaxHyper,
                v => SwingRagConfig.KneeElbowMaxHyper = v);
            Toggle(sim.transform, "rag · body limits", () => SwingRagConfig.BodyLimits,
                v => SwingRagConfig.BodyLimits = v);
            // The three motor toggles each switch one SwingRagConfig flag independently.
            Toggle(sim.transform, "motor · balance", () => SwingRagConfig.MotorBalance,
                v => SwingRagConfig.MotorBalance = v);
            Toggle(sim.transform, "motor · brace", () => SwingRagConfig.MotorBrace,
                v => SwingRagConfig.MotorBrace = v);
            Toggle(sim.transform, "motor · writhe", () => SwingRagConfig.MotorWrithe,
                v => SwingRagConfig.MotorWrithe = v);

            // The four quake sliders share 0..2 with one decimal, and the four spin sliders after
            // them share 0..1 with two decimals.
            Slider(sim.transform, "rag · hips quake on hit", 0f, 2f,
                () => SwingRagConfig.ShakeHips, v => SwingRagConfig.ShakeHips = v, v => v.ToString("0.0"));
            Slider(sim.transform, "rag · spine quake on hit", 0f, 2f,
                () => SwingRagConfig.ShakeSpine, v => SwingRagConfig.ShakeSpine = v, v => v.ToString("0.0"));
            Slider(sim.transform, "rag · chest quake on hit", 0f, 2f,
                () => SwingRagConfig.ShakeChest, v => SwingRagConfig.ShakeChest = v, v => v.ToString("0.0"));
            Slider(sim.transform, "rag · neck quake on hit", 0f, 2f,
                () => SwingRagConfig.ShakeNeck, v => SwingRagConfig.ShakeNeck = v, v => v.ToString("0.0"));
            Slider(sim.transform, "rag · hips spin about back↔belly", 0f, 1f,
                () => SwingRagConfig.QuakeHips, v => SwingRagConfig.QuakeHips = v, v => v.ToString("0.00"));
            Slider(sim.transform, "rag · spine spin about back↔belly", 0f, 1f,
                () => SwingRagConfig.QuakeSpine, v => SwingRagConfig.QuakeSpine = v, v => v.ToString("0.00"));
            Slider(sim.transform, "rag · chest spin about back↔belly", 0f, 1f,
                () => SwingRagConfig.QuakeChest, v => SwingRagConfig.QuakeChest = v, v => v.ToString("0.00"));
            Slider(sim.transform, "rag · neck spin about back↔belly", 0f, 1f,
                () => SwingRagConfig.QuakeNeck, v => SwingRagConfig.QuakeNeck = v, v => v.ToString("0.00"));

            // QuakeSide follows the same 0..1, two-decimal pattern as the spin sliders above.
            Slider(sim.transform, "rag · hips spin about left↔right side", 0f, 1f,
                () => SwingRagConfig.QuakeSide, v => SwingRagConfig.QuakeSide = v, v => v.ToString("0.00"));
            // The 0.05 floor keeps MotorStrength from reaching zero through this slider.
            Slider(sim.transform, "motor · joint drive (springs at full reach)", 0.05f, 2f,
                        () => SwingRagConfig.MotorStrength,
                        v => SwingRagConfig.MotorStrength = v, v => v.ToString("0.0"));
                    // The setter writes the gain and requests a bake only when the new value
                    // differs from the current one by more than Mathf.Approximately's tolerance,
                    // so setting the same value again does not start another bake.
                    S("baked grid: brightness", 0f, 2.5f,
                        () => SwingLightBake.Gain,
                        v => { if (!Mathf.Approximately(v, SwingLightBake.Gain)) { SwingLightBake.Gain = v; SwingLightBake.RequestBake(); } },
                        v => v.ToString("0.00"));
            // The rig weights are 0..1 blends shown with two decimals.
            S("rig marriage · player ragdoll (death body)", 0f, 1f,
                        () => SwingRagConfig.PlayerRigWeight,
                        v => SwingRagConfig.PlayerRigWeight = v, v => v.ToString("0.00"));
            S("rig marriage · player scatter (reeling/sprawl)", 0f, 1f,
                        () => SwingRagConfig.PlayerReelScatterWeight,
                        v => SwingRagConfig.PlayerReelScatterWeight = v, v => v.ToString("0.00"));
            // The 0.02 s floor keeps the drop duration above zero.
            S("ground snap · land drop duration (s)", 0.02f, 0.3f,
                        () => SwingRagConfig.DropDuration,
                        v => SwingRagConfig.DropDuration = v, v => v.ToString("0.00"));
            S("ground snap · land blend (s)", 0f, 0.9f,
                        () => SwingRagConfig.GroundSnap,
                        v => SwingRagConfig.GroundSnap = v, v => v.ToString("0.00"));
            // The range ends at ModeCount - 1, so the top of the slider matches the last mode
            // index: with a ModeCount of 4 the slider spans 0..3.
            Slider(sim.transform, "sky · look", 0, SwingWeather.ModeCount - 1, () => SwingWeather.Mode,
                        v => SwingWeather.Mode = v);
            // The label reads the value as minutes per day. Below 0.5 it shows "clock stopped",
            // and 24 shows "24 min a day".
            S("day seconds", 0f, 300f, () => SwingWeather.DayMinutes,
                        v => SwingWeather.DayMinutes = v,
                        v => v < 0.5f ? "clock stopped" : v.ToString("0") + " min a day");
            // Time is a 0..100 percentage of a day, and the label turns it into a clock time.
            S("v sky · time of day", 0f, 100f, () => SwingWeather.Time,
                        v => SwingWeather.Time = v, v =>
                        {
                            // The percentage becomes minutes out of 1440. A value of 50 gives 720,
                            // and 99 gives 1425.6, which rounds to 1426.
                            int tm = Mathf.RoundToInt(v / 100f * 1440f);
                            // Hours are taken modulo 24, so 1426 minutes shows "23:46" and 100
                            // (1440 minutes) shows "00:00" rather than "24:00".
                            return (tm / 60 % 24).ToString("00") + ":" + (tm % 60).ToString("00");
                        });
            Toggle(sim.transform, "wet streets: puddles on the ground", () => SwingWetStreets.On,
                        v => SwingWetStreets.On = v);
            // The ocean sliders store raw values. Wave height is labelled in metres with two
            // decimals.
            S("ocean · wave height (crest to trough)", 0f, 3f,
                        () => SwingOcean.WaveHeight, v => SwingOcean.WaveHeight = v,
                        v => v.ToString("0.00") + " m crest to trough");
            // The 3 m floor keeps the wavelength above zero.
            S("ocean · wave length", 3f, 120f,
                        () => SwingOcean.WaveLength, v => SwingOcean.WaveLength = v,
                        v => v.ToString("0") + " m");
            // Values below 0.05 read "rolling" and values above 0.95 read "sharp". Anything
            // between shows a rounded percent, so 0.42 reads "42%".
            S("ocean · sharp crests (chop)", 0f, 1f,
                        () => SwingOcean.Chop, v => SwingOcean.Chop = v,
                        v => v < 0.05f ? "rolling" : v > 0.95f ? "sharp" : Mathf.Round(v * 100f) + "%");
            // Wind is stored in degrees from 0 to 360.
            S("ocean · wind direction", 0f, 360f,
                        () => SwingOcean.Wind, v => SwingOcean.Wind = v,
                        v => v.ToString("0") + "°");
            S("ocean · wave speed", 0f, 4f,
                        () => SwingOcean.WaveSpeed, v => SwingOcean.WaveSpeed = v,
                        v => v.ToString("0.00") + "x");
            S("ocean · foam", 0f, 1f,
                        () => SwingOcean.Foam, v => SwingOcean.Foam = v,
                        v => Mathf.Round(v * 100f) + "%");
            S("ocean · ripples", 0f, 1f,
                        () => SwingOcean.Ripple, v => SwingOcean.Ripple = v,
                        v => Mathf.Round(v * 100f) + "%");
            // Values below 0.01 read "flat", otherwise a rounded percent.
            S("surface · normal map", 0f, 1f, () => SwingSurfaceGrain.NormalStrength,
                        v => SwingSurfaceGrain.NormalStrength = v,
                        v => v < 0.01f ? "flat" : Mathf.Round(v * 100f) + "%");
            // Values below 0.01 read "clean", otherwise a rounded percent.
            S("surface · grime map", 0f, 1f, () => SwingSurfaceGrain.GrimeStrength,
                        v => SwingSurfaceGrain.GrimeStrength = v,
                        v => v < 0.01f ? "clean" : Mathf.Round(v * 100f) + "%");
            Toggle(sim.transform, "wet streets: water through holes", () => SwingWetStreets.On,
                        v => SwingWetStreets.On = v);
            // Values below 0.01 read "off", otherwise a rounded percent.
            S("streetlamps · glow outdoors/hall", 0f, 1f, () => SwingStreetLamps.FarGlow,
                        v => SwingStreetLamps.FarGlow = v, v => v < 0.01f ? "off" : Mathf.Round(v * 100f) + "%");
            Toggle(sim.transform, "climb · stairs, fire escapes & the hall", () => SwingSpace.Climb,
                        v => SwingSpace.Climb = v);
            Toggle(sim.transform, "boat · swim, row & ride the boats",
                        () => SwingBoats.On, v => SwingBoats.On = v);
            // The prop-force multipliers share the 0..3 range. Only the car ram slider has a
            // formatter, which adds "x".
            S("hit · punch", 0f, 3f, () => SwingPropForce.Punch, v => SwingPropForce.Punch = v);
            S("hit · kick", 0f, 3f, () => SwingPropForce.Kick, v => SwingPropForce.Kick = v);
            S("hit · bullet (each arrow)", 0f, 3f, () => SwingPropForce.Bullet, v => SwingPropForce.Bullet = v);
            S("hit · bolt (each arrow)", 0f, 3f, () => SwingPropForce.Bolt, v => SwingPropForce.Bolt = v);
            S("hit · car ram", 0f, 3f, () => SwingPropForce.Car, v => SwingPropForce.Car = v, v => v.ToString("0.00") + "x");
            // Bound to the same SwingWeather.Time as the clock-formatted slider above. This one
            // labels it with the rounded percentage followed by TodName of the raw value.
            S("time of day", 0f, 100f, () => SwingWeather.Time,
                        v => SwingWeather.Time = v, v => Mathf.Round(v) + " · " + TodName(v));
            // BulletTime is stored raw over 0..2. The label shows ON above 0.5.
            S("bullet-time", 0f, 2f, () => SwingVision.BulletTime,
                v => SwingVision.BulletTime = v, v => v > 0.5f ? "ON" : "OFF");
            // The window is stored in seconds and the label shows a whole number.
            S("opponent response window (s)", 0.1f, 3f,
                        () => SwingOpponentDirector.Window, v => SwingOpponentDirector.Window = v,
                        v => v.ToString("0"));
            // Toughness is stored as a fraction and edited ×100, so 10..250 maps to 0.1..2.5.
            S("opponent toughness (his ragdoll's bounce)", 10f, 250f,
                        () => Mathf.Round(SwingOpponentDamage.Toughness * 100f), v => SwingOpponentDamage.Toughness = v / 100f,
                        v => v.ToString("0"));
            S("slide speed randomness (%)", 0f, 50f,
                        () => SwingOpponentDamage.SlideSpread, v => SwingOpponentDamage.SlideSpread = v,
                        v => v.ToString("0"));
            // LooseMax is rounded to an integer from 0 to 25.
            S("loose cars: keep", 0f, 25f,
                        () => SwingLooseCars.LooseMax, v => SwingLooseCars.LooseMax = Mathf.RoundToInt(v),
                        v => v.ToString("0"));
            // The label counts rounds, singular only when the value is exactly 1: 1 reads "1 round
            // to kill him" and 3.5 reads "3.5 rounds to kill him".
            S("hit points · player (powers, m/s)", 1f, 20f, () => SwingPlayerDamage.HealthPowered,
                v => SwingPlayerDamage.HealthPowered = v,
                v => v + (v == 1 ? " round" : " rounds") + " to kill him");
            S("hit points · player (HUMAN, m/s — apples to apples)", 1f, 20f,
                () => SwingPlayerDamage.HealthHuman, v => SwingPlayerDamage.HealthHuman = v,
                v => v + (v == 1 ? " round" : " rounds") + " to kill him");
            Toggle(sim.transform, "SUPER LIFE — he can't die       (off: my hit points)",
                () => SwingPlayerDamage.SuperLife, v => SwingPlayerDamage.SuperLife = v);
            // The morality weights share the -1..2 range with no formatter and are stored as
            // given.
            Slider(sim.transform, "h civ · he IS the city", -1f, 2f,
                () => SwingMorality.H, v => SwingMorality.H = v);
            Slider(sim.transform, "g civ · his cape counts for nothing", -1f, 2f,
                () => SwingMorality.G, v => SwingMorality.G = v);
            Slider(sim.transform, "f · defenceless", -1f, 2f,
                () => SwingMorality.FDefenceless, v => SwingMorality.FDefenceless = v);
            Slider(sim.transform, "f · fighting back", -1f, 2f,
                () => SwingMorality.FFighting, v => SwingMorality.FFighting = v);
            Slider(sim.transform, "f · helpless", -1f, 2f,
                () => SwingMorality.FHelpless, v => SwingMorality.FHelpless = v);
            Slider(sim.transform, "f · a cop", -1f, 2f,
                () => SwingMorality.FCop, v => SwingMorality.FCop = v);
            Slider(sim.transform, "i · he had to stop", -1f, 2f,
                () => SwingMorality.IBraked, v => SwingMorality.IBraked = v);
            // The two streak decay times are stored in seconds from 10 to 600.
            Slider(sim.transform, "kind streak decays over (s)", 10f, 600f,
                () => SwingMorality.PatternSeconds, v => SwingMorality.PatternSeconds = v);
            Slider(sim.transform, "mean streak decays over (s)", 10f, 600f,
                () => SwingMorality.SideAt, v => SwingMorality.SideAt = v);
            // A narrow -0.1..0.1 range, stored raw.
            Slider(sim.transform, "a bow pays", -0.1f, 0.1f,
                () => SwingMorality.NameK, v => SwingMorality.NameK = v);
            Slider(sim.transform, "to read his whole name", 0f, 1f,
                () => SwingMorality.NameFull, v => SwingMorality.NameFull = v);
            // Reach is stored in metres and the call-in delay in seconds, both unrounded.
            Slider(sim.transform, "witness reach (m)", 15f, 80f, () => SwingWitness.Reach,
                v => SwingWitness.Reach = v);
            Slider(sim.transform, "call it in after (s)", 0f, 20f, () => SwingWanted.CallInAfter,
                v => SwingWanted.CallInAfter = v);

    Toggle(sim.transform, "civilians know his name   (off: nobody admires a stranger)",
                        () => SwingBystanders.FameOn, v => SwingBystanders.FameOn = v);
                    // The 0.25 floor keeps FameFullAt above zero.
                    Slider(sim.transform, "fame · held max at", 0.25f, 120f,
                        () => SwingBystanders.FameFullAt,
                        v => SwingBystanders.FameFullAt = v);
                    Slider(sim.transform, "fame · reach (m)", 6f, 60f,
                        () => SwingBystanders.FameReach,
                        v => SwingBystanders.FameReach = v);
                    // SwingBystanders.FameName is passed as a method group to format the label.
                    Slider(sim.transform, "fan rush · at fame", 0f, 1f,
                        () => SwingBystanders.FameFansMost,
                        v => SwingBystanders.FameFansMost = v, SwingBystanders.FameName);
                    Slider(sim.transform, "fan chance (0 all, 1 none)", 0f, 1f,
                        () => SwingBystanders.FameTest,
                        v => SwingBystanders.FameTest = v);
                    // Both ask sliders pass SwingCrime.DangerName as their formatter.
                    Slider(sim.transform, "he asks · swing to swing", 0f, 1.5f,
                        () => SwingStoryAsk.Swing,
                        v => SwingStoryAsk.Swing = v, SwingCrime.DangerName);
                    Slider(sim.transform, "he asks · apart from him", 0f, 1.5f,
                        () => SwingStoryAsk.Apart,
                        v => SwingStoryAsk.Apart = v, SwingCrime.DangerName);
                    // Uses SwingStoryAsk.DelayName as the label formatter.
                    Slider(sim.transform, "he asks · wait one punch first", 0f, 1f,
                        () => SwingStoryAsk.Delay,
                        v => SwingStoryAsk.Delay = v, SwingStoryAsk.DelayName);
Toggle(sim.transform, "the point outdoors: arrest or don't (off: stays wanted)",
                        () => SwingCrime.InStory, v => SwingCrime.InStory = v);
            // Record is a -1..1 value edited as -100..100. The getter multiplies by 100 and
            // rounds, and the setter goes through SetRecord with v × 0.01 instead of assigning.
            // The label adds a sign only when the value is zero or more, because a negative number
            // already carries its own: 40 reads StandingOf(0.4) then "  +40", and -25 reads "
            // -25".
            Slider(sim.transform, "record (0 neutral, 100 his best)", -100f, 100f,
                () => Mathf.Round(SwingMorality.Record * 100f), v => SwingMorality.SetRecord(v * 0.01f),
                v => SwingMorality.StandingOf(v * 0.01f) + (v >= 0f ? "  +" : "  ") + Mathf.RoundToInt(v));
            // The setter passes the rounded index to Arrange. The label clamps that index to 0..4
            // before indexing ArrangementNames, so 4.4 reads entry 4, and the array needs at least
            // five names.
            Slider(sim.transform, "arrangement", 0f, 4f, () => SwingArmyOptions.Arrangement,
                v => SwingArmyOptions.Arrange(Mathf.RoundToInt(v)), v => SwingArmyOptions.ArrangementNames[Mathf.Clamp(Mathf.RoundToInt(v), 0, 4)]);
            // These army counts are rounded to integers before they are stored.
            Slider(sim.transform, "screen · men at once", 0f, 5f, () => SwingArmyOptions.MenAtOnce,
                v => SwingArmyOptions.MenAtOnce = Mathf.RoundToInt(v));
            // The label adds a leading "+", so 12 reads "+12".
            Slider(sim.transform, "· threat meter", 0f, 40f, () => SwingArmyOptions.ThreatMore,
                v => SwingArmyOptions.ThreatMore = Mathf.RoundToInt(v), v => "+" + v.ToString("0"));
            Slider(sim.transform, "· men to kill his health", 1f, 60f, () => SwingArmyOptions.ToKill,
                v => SwingArmyOptions.ToKill = Mathf.RoundToInt(v));
            Toggle(sim.transform, "show the whole screen", () => SwingArmyOptions.StandIns,
                v => SwingArmyOptions.StandIns = v);
            // Rounded from 1 to 3. The label reads "1 · SIMPLE FIGURES" below 1.5 and "2 · REAL
            // PARTS" otherwise.
            Slider(sim.transform, "men who aren't him", 1f, 3f, () => SwingArmyOptions.FarSoldiers,
                v => SwingArmyOptions.FarSoldiers = Mathf.RoundToInt(v),
                v => v < 1.5f ? "1 · SIMPLE FIGURES" : "2 · REAL PARTS");
            Slider(sim.transform, "screen · soldiers · pool (he's the rest)", 1f, 200f, () => SwingArmyOptions.Pool,
                v => SwingArmyOptions.Pool = Mathf.RoundToInt(v));
            // Both visibility times are stored in seconds without rounding.
            Slider(sim.transform, "supers · see when he's seen (s)", 0f, 120f, () => SwingArmyOptions.BodySeen,
                v => SwingArmyOptions.BodySeen = v);
            Slider(sim.transform, "supers · see out of view (s)", 0f, 300f, () => SwingArmyOptions.BodyUnseen,
                v => SwingArmyOptions.BodyUnseen = v);
            Slider(sim.transform, "trucks · targets to find (members of the force)", 0f, 16f, () => SwingArmyOptions.Trucks,
                v => SwingArmyOptions.Trucks = Mathf.RoundToInt(v));
            // Values below 0.5 read "OFF", otherwise a whole number.
            Slider(sim.transform, "· his men seen from them", 0f, 20f, () => SwingArmyOptions.TruckLamps,
                v => SwingArmyOptions.TruckLamps = Mathf.RoundToInt(v), v => v < 0.5f ? "OFF" : v.ToString("0"));
            Slider(sim.transform, "helis · altitudes to place", 0f, 14f, () => SwingArmyOptions.Helis,
                v => SwingArmyOptions.Helis = Mathf.RoundToInt(v));
            Slider(sim.transform, "· men dropped when it's beaten", 1f, 6f, () => SwingArmyOptions.Rifles,
                v => SwingArmyOptions.Rifles = Mathf.RoundToInt(v));
            Toggle(sim.transform, "· shadow (each costs a render, plus the men it throws off)", () => SwingArmyOptions.Torches,
                v => SwingArmyOptions.Torches = v);
            // The integer cast truncates instead of rounding, so 2.9 stores 2, unlike the
            // RoundToInt setters around it.
            Slider(sim.transform, "screen · torchlight (shadow-casting torches)", 1, 5,
                () => SwingArmyOptions.ManShadows, v => SwingArmyOptions.ManShadows = (int)v);
            Slider(sim.transform, "yard · hung lamps (0 off)", 0f, 8f, () => SwingArmyOptions.YardLamps,
                v => SwingArmyOptions.YardLamps = Mathf.RoundToInt(v));
            Slider(sim.transform, "· their shadows", 0f, 8f, () => SwingArmyOptions.YardLampShadows,
                v => SwingArmyOptions.YardLampShadows = Mathf.RoundToInt(v));
            Toggle(sim.transform, "a manned yard runs searchlights along its flank and fence", () => SwingArmyOptions.Searchlights,
                v => SwingArmyOptions.Searchlights = v);
            // Stored in metres from 200 to 400, labelled in whole metres.
            Slider(sim.transform, "distance · fixtures", 200, 400, () => SwingArmyOptions.ViewFar,
                v => SwingArmyOptions.ViewFar = v, v => v.ToString("0") + " m");
            // Values below 0.5 read "no shadows", otherwise whole metres.
            Slider(sim.transform, "· shadows", 0, 320, () => SwingArmyOptions.ViewShadow,
                v => SwingArmyOptions.ViewShadow = v, v => v < 0.5f ? "no shadows" : v.ToString("0") + " m");
            // A three-step slider over cascade counts. The getter maps 1 or fewer to 0, 2 or 3 to
            // 1, and 4 or more to 2. The setter maps 2 and above to 4, exactly 1 to 2, and
            // anything else to 1. A stored 3 therefore reads as step 1 and becomes 2 if written
            // back.
            Slider(sim.transform, "shadow resolution", 0, 2,
                () => SwingArmyOptions.Cascades < 4 ? SwingArmyOptions.Cascades < 2 ? 0 : 1 : 2,
                v => SwingArmyOptions.Cascades = v >= 2 ? 4 : v == 1 ? 2 : 1);
            // These toggles each bind one boolean on SwingArmyOptions.
            Toggle(sim.transform, "never show the inside of a room", () => SwingArmyOptions.HideRooms,
                v => SwingArmyOptions.HideRooms = v);
            Toggle(sim.transform, "a destroyed car leaves no lights behind", () => SwingArmyOptions.CarLampsOut,
                v => SwingArmyOptions.CarLampsOut = v);
            Toggle(sim.transform, "hide a car whose wreck it couldn't make", () => SwingArmyOptions.CarsHidden,
                v => SwingArmyOptions.CarsHidden = v);
            Toggle(sim.transform, "a building he's in is whole around him", () => SwingArmyOptions.InsideShut,
                v => SwingArmyOptions.InsideShut = v);
            Toggle(sim.transform, "a car body stays whole under the bridge", () => SwingArmyOptions.BridgeShut,
                v => SwingArmyOptions.BridgeShut = v);
            // The three dam toggles each switch one SwingDam flag.
            Toggle(sim.transform, "dam · first fish: spawn in the water + swim", () => SwingDam.HybridFirstFish,
                v => SwingDam.HybridFirstFish = v);
            Toggle(sim.transform, "dam · first spots: flood copies of his height", () => SwingDam.HybridSpots,
                v => SwingDam.HybridSpots = v);
            Toggle(sim.transform, "dam · first cracks: wider gaps to squeeze into", () => SwingDam.HybridShafts,
                v => SwingDam.HybridShafts = v);
            // The dam sliders store raw values, each within its own range and without a formatter.
            Slider(sim.transform, "dam · push what swims away from him",
                0f, 0.85f, () => SwingDam.HybridFloods, v => SwingDam.HybridFloods = v);
            Slider(sim.transform, "dam · open room · water above it",
                0.3f, 0.85f, () => SwingDam.HybridRoom, v => SwingDam.HybridRoom = v);
            Slider(sim.transform, "dam · light reaching the bed",
                0.05f, 0.7f, () => SwingDam.HybridCaustics, v => SwingDam.HybridCaustics = v);
            Slider(sim.transform, "dam · bed build",
                0.15f, 2f, () => SwingDam.HybridLight, v => SwingDam.HybridLight = v);
            Slider(sim.transform, "dam · glare off the side",
                0.4f, 2f, () => SwingDam.HybridFlash, v => SwingDam.HybridFlash = v);
            return;
        }
    }
}
