/*
 * Connects the settings rows to the game's live values, mostly as a getter and a setter per row,
 * plus a formatter wherever a row shows its value as text. Most pairs read and write a static
 * field of the system that owns the value, so the getter always shows the current value and a
 * setter's change is the value the game holds from then on. Rows for scene objects take the
 * component as a parameter and tolerate null: the getter falls back to a fixed value and the
 * setter does nothing. Percent rows multiply by 100 on the way out and divide by 100 on the way
 * in. Count rows round to whole numbers before storing.
 */
using Swing.Character;
using Swing.Cityscape;
using Swing.Meters;
using Swing.Modes;
using Swing.Neon;
using Swing.Story;
using Swing.Traffic;
using Swing.Weather;

namespace Swing.UnityPort
{
    using UnityEngine;

    public sealed partial class SwingSettingsMenu : MonoBehaviour
    {
        sealed partial class SettingsBindings
        {
            /// <summary>
            /// Motion blur's switch and its amount are two separate statics on SwingPostFX, so
            /// turning the switch off leaves the amount where it was.
            /// </summary>
            internal bool MotionBlurOn()
            {
                return SwingPostFX.MotionBlur;
            }

            internal void SetMotionBlurOn(bool v)
            {
                SwingPostFX.MotionBlur = v;
            }

            /// <summary>
            /// Mathf.Round sends a half to the even neighbour, so a stored 0.125 (12.5 percent)
            /// shows 12, while 0.135 shows 14.
            /// </summary>
            internal float MotionBlurAmount()
            {
                // The slider works in whole percent while the amount is a factor: 1.95 shows as 195.
                return Mathf.Round(SwingPostFX.MotionBlurAmount * 100f);
            }

            /// <summary>
            /// The setter divides without rounding, so it keeps whatever the slider hands in: 195
            /// stores 1.95, and a fractional 37.5 would store 0.375.
            /// </summary>
            internal void SetMotionBlurAmount(float v)
            {
                SwingPostFX.MotionBlurAmount = v / 100f;
            }

            /// <summary>
            /// The vertical look inversion is one static on the camera rig; these two methods touch
            /// no rig instance.
            /// </summary>
            internal bool InvertCamY()
            {
                return SwingCameraRig.InvertY;
            }

            internal void SetInvertCamY(bool v)
            {
                SwingCameraRig.InvertY = v;
            }

            /// <summary>
            /// The pace passes through unscaled in both directions: the stored value is the metres
            /// per second the text prints.
            /// </summary>
            internal float IndoorPace()
            {
                return SwingPlayerMotor.IndoorPace;
            }

            internal void SetIndoorPace(float v)
            {
                SwingPlayerMotor.IndoorPace = v;
            }

            /// <summary>
            /// A pace of 1.5 reads "1.5 m/s  ·  in the apartment tower", and 0.2 reads the
            /// street-speed note instead.
            /// </summary>
            internal string IndoorPaceText(float v)
            {
                // Below 0.25 the pace is off and he keeps his street speed indoors.
                return v < 0.25f ? "off · street speed" : v.ToString("0.0") + " m/s  ·  in the apartment tower";
            }

            /// <summary>
            /// The car entry switch is a plain static; reading and writing it has no other effect
            /// here.
            /// </summary>
            internal bool CarEntryAnimOn()
            {
                return SwingCarEntryAnimation.UseAnimation;
            }

            internal void SetCarEntryAnimOn(bool v)
            {
                SwingCarEntryAnimation.UseAnimation = v;
            }

            /// <summary>
            /// Destruction and GoreOn are two separate statics on SwingBreakable. Neither setter
            /// writes the other, so gore can stay on while destruction is off, and the reverse.
            /// </summary>
            internal bool ApartmentDestructionOn()
            {
                return SwingBreakable.Destruction;
            }

            internal void SetApartmentDestructionOn(bool v)
            {
                SwingBreakable.Destruction = v;
            }

            internal bool GoreOn()
            {
                return SwingBreakable.GoreOn;
            }

            internal void SetGoreOn(bool v)
            {
                SwingBreakable.GoreOn = v;
            }

            internal float SuperStrength()
            {
                // Shown in percent, stored as a factor: a stored 1.5 reads 150.
                return Mathf.Round(SwingVehicleImpact.SuperStrength * 100f);
            }

            /// <summary>
            /// The percent from the slider goes straight to the factor with no rounding, so
            /// whatever step the slider uses is what gets stored.
            /// </summary>
            internal void SetSuperStrength(float v)
            {
                SwingVehicleImpact.SuperStrength = v / 100f;
            }

            /// <summary>
            /// v is joined to the text as a float, so 150 prints "150%". A fractional 150.5 would
            /// print "150.5%", because no number format is applied.
            /// </summary>
            internal string SuperStrengthText(float v)
            {
                return v + "%  ·  every power but GUNNER, on vehicles";
            }

            internal float GoreForce()
            {
                // The same percent round trip: 185 on the slider stores 1.85.
                return Mathf.Round(SwingBreakable.GoreForce * 100f);
            }

            /// <summary>
            /// Gore force is divided without rounding, the same way as super strength.
            /// </summary>
            internal void SetGoreForce(float v)
            {
                SwingBreakable.GoreForce = v / 100f;
            }

            internal string GoreForceText(float v)
            {
                return v + "%";
            }

            /// <summary>
            /// The threshold speed is stored in metres per second, just as shown, with no scaling.
            /// </summary>
            internal float ObliterateSpeed()
            {
                return SwingSpeedGore.FromSpeed;
            }

            internal void SetObliterateSpeed(float v)
            {
                SwingSpeedGore.FromSpeed = v;
            }

            /// <summary>
            /// The "0" format rounds to a whole number for display only: a stored 12.6 reads "13
            /// m/s" but stays 12.6.
            /// </summary>
            internal string ObliterateSpeedText(float v)
            {
                return v.ToString("0") + " m/s";
            }

            /// <summary>
            /// The same percent round trip as the other gore factors: a stored 0.8 reads 80, and 80
            /// stores 0.8.
            /// </summary>
            internal float SlamGore()
            {
                return Mathf.Round(SwingBystanders.SlamGore * 100f);
            }

            internal void SetSlamGore(float v)
            {
                SwingBystanders.SlamGore = v / 100f;
            }

            internal string SlamGoreText(float v)
            {
                // The text goes through SwingPrompt.Say, so the {B|C} token names the button in hand.
                return SwingPrompt.Say(v + "%  ·  the double {B|C} slam, on anyone it kills");
            }

            /// <summary>
            /// The getter hands the stored style to the slider unchanged; only the setter rounds
            /// it.
            /// </summary>
            internal float GoreOption()
            {
                return SwingBreakable.GoreStyle;
            }

            /// <summary>
            /// RoundToInt sends a half to the even neighbour, so 6.5 stores 6 and 7.5 stores 8.
            /// </summary>
            internal void SetGoreOption(float v)
            {
                // The style is a whole number from 1 to 10, so the slider value is rounded.
                SwingBreakable.GoreStyle = Mathf.RoundToInt(v);
            }

            /// <summary>
            /// Worked through: 7.4 reads "7 · anatomy" and 9.99 reads "9 · keeps breaking", while 0
            /// or any negative value reads "1 · chunks".
            /// </summary>
            internal string GoreOptionText(float v)
            {
                // The highest step not above v names it; anything below 2 reads as step 1.
                return v >= 10f ? "10 · no slam hitch" : v >= 9f ? "9 · keeps breaking" : v >= 8f ? "8 · contained" : v >= 7f ? "7 · anatomy" : v >= 6f ? "6 · liquid blood" : v >= 5f ? "5 · blown open" : v >= 4f ? "4 · see inside" : v >= 3f ? "3 · blood bath" : v >= 2f ? "2 · fine, wet" : "1 · chunks";
            }

            /// <summary>
            /// The render scale passes through unchanged in both directions; no scaling or rounding
            /// happens here.
            /// </summary>
            internal float RenderScale()
            {
                return SwingRenderPath.RenderScale;
            }

            internal void SetRenderScale(float v)
            {
                SwingRenderPath.RenderScale = v;
            }

            /// <summary>
            /// The shadow distance is stored in metres, just as shown.
            /// </summary>
            internal float ShadowDistance()
            {
                return SwingRenderPath.ShadowFar;
            }

            internal void SetShadowDistance(float v)
            {
                SwingRenderPath.ShadowFar = v;
            }

            /// <summary>
            /// Worked through: 0.4 reads "no shadows", 120.4 reads "120 m", and 499.6 reads "500 m
            /// · full".
            /// </summary>
            internal string ShadowDistanceText(float v)
            {
                // The default sits a hair under 500, which still reads as the full distance.
                return v < 0.5f ? "no shadows" : v >= 499.5f ? "500 m · full" : v.ToString("0") + " m";
            }

            internal int WetStreets()
            {
                // Option 0 is the reflection and option 1 the sheen.
                return SwingWeather.WetSheen ? 1 : 0;
            }

            /// <summary>
            /// Any option other than 1 turns the sheen off, so option 0 selects the reflection.
            /// </summary>
            internal void SetWetStreets(int v)
            {
                SwingWeather.WetSheen = v == 1;
            }

            /// <summary>
            /// This reads the menu's own static FpsMeter, which is declared with the menu's state
            /// and starts true.
            /// </summary>
            internal bool FpsMeterOn()
            {
                return SwingSettingsMenu.FpsMeter;
            }

            internal void SetFpsMeterOn(bool v)
            {
                SwingSettingsMenu.FpsMeter = v;
            }

            /// <summary>
            /// The range of the seated bodies is stored in metres, unscaled, and its text rounds it
            /// to whole metres.
            /// </summary>
            internal float CarBodiesRange()
            {
                return SwingSeatedBodies.Range;
            }

            internal void SetCarBodiesRange(float v)
            {
                SwingSeatedBodies.Range = v;
            }

            internal string CarBodiesRangeText(float v)
            {
                return v.ToString("0") + " m";
            }

            internal float CarBodiesAtOnce()
            {
                return SwingSeatedBodies.Most;
            }

            internal void SetCarBodiesAtOnce(float v)
            {
                // The count is stored as a whole number.
                SwingSeatedBodies.Most = Mathf.RoundToInt(v);
            }

            /// <summary>
            /// Below 0.5 the row reads "none"; otherwise it reads the rounded count, so 3.6 reads
            /// "4".
            /// </summary>
            internal string CarBodiesAtOnceText(float v)
            {
                return v < 0.5f ? "none" : v.ToString("0");
            }

            internal float CityVolume()
            {
                // The trim is in dB and added to every sound of its group.
                return SwingSfx.TrimCity;
            }

            /// <summary>
            /// The trim is stored as the slider gives it, with no scaling. The same holds for the
            /// six volume rows below, each on its own SwingSfx static.
            /// </summary>
            internal void SetCityVolume(float v)
            {
                SwingSfx.TrimCity = v;
            }

            /// <summary>
            /// The footsteps row writes TrimFeet.
            /// </summary>
            internal float FootstepsVolume()
            {
                return SwingSfx.TrimFeet;
            }

            internal void SetFootstepsVolume(float v)
            {
                SwingSfx.TrimFeet = v;
            }

            /// <summary>
            /// The moves row writes TrimMoves.
            /// </summary>
            internal float MovesVolume()
            {
                return SwingSfx.TrimMoves;
            }

            internal void SetMovesVolume(float v)
            {
                SwingSfx.TrimMoves = v;
            }

            internal float WindVolume()
            {
                return SwingSfx.TrimWind;
            }

            internal void SetWindVolume(float v)
            {
                SwingSfx.TrimWind = v;
            }

            /// <summary>
            /// The guns row writes TrimWeapons.
            /// </summary>
            internal float GunsVolume()
            {
                return SwingSfx.TrimWeapons;
            }

            internal void SetGunsVolume(float v)
            {
                SwingSfx.TrimWeapons = v;
            }

            /// <summary>
            /// The traffic row writes TrimOutThere, and the chimes row below writes TrimCourse: the
            /// row names and the static names differ here.
            /// </summary>
            internal float TrafficVolume()
            {
                return SwingSfx.TrimOutThere;
            }

            internal void SetTrafficVolume(float v)
            {
                SwingSfx.TrimOutThere = v;
            }

            internal float ChimesVolume()
            {
                return SwingSfx.TrimCourse;
            }

            internal void SetChimesVolume(float v)
            {
                SwingSfx.TrimCourse = v;
            }

            internal int ControllerButtons()
            {
                // Option 0 is auto, 1 the Xbox buttons and 2 the PlayStation ones.
                return Mathf.RoundToInt(SwingPrompt.ButtonsRow);
            }

            /// <summary>
            /// The option index is stored as it stands, and the getter rounds it back, so the same
            /// option reads back.
            /// </summary>
            internal void SetControllerButtons(int v)
            {
                SwingPrompt.ButtonsRow = v;
            }

            /// <summary>
            /// The rumble gain is a factor shown as a percent: a PsGain of 0.75 reads 75, and 75 on
            /// the slider stores 0.75.
            /// </summary>
            internal float RumbleScale()
            {
                return Mathf.Round(SwingRumble.PsGain * 100f);
            }

            internal void SetRumbleScale(float v)
            {
                SwingRumble.PsGain = v / 100f;
            }

            /// <summary>
            /// As with the other percent texts, the float is joined as it stands, so 75 prints
            /// "75%".
            /// </summary>
            internal string RumbleScaleText(float v)
            {
                return v + "%";
            }

            /// <summary>
            /// The rag forces pass through unscaled, each to its own SwingRagConfig static. The
            /// launch lift row below writes SwingRagConfig.Up.
            /// </summary>
            internal float RagPunchForce()
            {
                return SwingRagConfig.PunchForce;
            }

            internal void SetRagPunchForce(float v)
            {
                SwingRagConfig.PunchForce = v;
            }

            internal float RagKickForce()
            {
                return SwingRagConfig.KickForce;
            }

            internal void SetRagKickForce(float v)
            {
                SwingRagConfig.KickForce = v;
            }

            internal float RagLineForce()
            {
                return SwingRagConfig.WebForce;
            }

            internal void SetRagLineForce(float v)
            {
                SwingRagConfig.WebForce = v;
            }

            internal float RagLaunchLift()
            {
                return SwingRagConfig.Up;
            }

            internal void SetRagLaunchLift(float v)
            {
                SwingRagConfig.Up = v;
            }

            /// <summary>
            /// The joint limits switch and the two bend limits below are separate statics, so the
            /// limits keep their values while the switch is off.
            /// </summary>
            internal bool RealJointsOn()
            {
                return SwingRagConfig.JointAngleLimits;
            }

            internal void SetRealJointsOn(bool v)
            {
                SwingRagConfig.JointAngleLimits = v;
            }

            /// <summary>
            /// The maximum bend and the hyperextension below are stored exactly as the slider gives
            /// them.
            /// </summary>
            internal float JointMaxBend()
            {
                return SwingRagConfig.KneeElbowMaxBend;
            }

            internal void SetJointMaxBend(float v)
            {
                SwingRagConfig.KneeElbowMaxBend = v;
            }

            internal float JointHyperextend()
            {
                return SwingRagConfig.KneeElbowMaxHyper;
            }

            internal void SetJointHyperextend(float v)
            {
                SwingRagConfig.KneeElbowMaxHyper = v;
            }

            /// <summary>
            /// The no-folding row writes BodyLimits, a switch separate from the joint angle limits
            /// above.
            /// </summary>
            internal bool NoFoldingOn()
            {
                return SwingRagConfig.BodyLimits;
            }

            internal void SetNoFoldingOn(bool v)
            {
                SwingRagConfig.BodyLimits = v;
            }

            /// <summary>
            /// The stagger, brace and wounded-pose rows write MotorBalance, MotorBrace and
            /// MotorWrithe. MotorStrength below is a fourth value, separate from all three
            /// switches.
            /// </summary>
            internal bool StaggerOn()
            {
                return SwingRagConfig.MotorBalance;
            }

            internal void SetStaggerOn(bool v)
            {
                SwingRagConfig.MotorBalance = v;
            }

            internal bool BraceFallOn()
            {
                return SwingRagConfig.MotorBrace;
            }

            internal void SetBraceFallOn(bool v)
            {
                SwingRagConfig.MotorBrace = v;
            }

            internal bool WoundedPoseOn()
            {
                return SwingRagConfig.MotorWrithe;
            }

            internal void SetWoundedPoseOn(bool v)
            {
                SwingRagConfig.MotorWrithe = v;
            }

            internal float MotorStrength()
            {
                return SwingRagConfig.MotorStrength;
            }

            internal void SetMotorStrength(float v)
            {
                SwingRagConfig.MotorStrength = v;
            }

            /// <summary>
            /// The detail level reads back as stored; only the setter keeps it whole.
            /// </summary>
            internal float ChuteFabricDetail()
            {
                return SwingParachute.SixFabDetail;
            }

            internal void SetChuteFabricDetail(float v)
            {
                // Only the whole levels 0 to 3 are stored: 2.4 stores 2.
                SwingParachute.SixFabDetail = Mathf.Round(v);
            }

            /// <summary>
            /// Each test is a floor: 3 reads fine, 2.9 reads medium, 1 reads coarse, and 0 or below
            /// reads the rigid wing.
            /// </summary>
            internal string ChuteFabricDetailText(float v)
            {
                return v >= 3f ? "fine" : v >= 2f ? "medium" : v >= 1f ? "coarse" : "off · the rigid wing";
            }

            /// <summary>
            /// Stiffness passes through unscaled, and its text prints two decimals, so 0.8 reads
            /// "0.80×".
            /// </summary>
            internal float ChuteFabricStiffness()
            {
                return SwingParachute.SixFabStiff;
            }

            internal void SetChuteFabricStiffness(float v)
            {
                SwingParachute.SixFabStiff = v;
            }

            internal string ChuteFabricStiffnessText(float v)
            {
                return v.ToString("0.00") + "×";
            }

            /// <summary>
            /// Porosity is stored as a 0 to 1 fraction; only the text turns it into a percent.
            /// </summary>
            internal float ChuteFabricPorosity()
            {
                return SwingParachute.SixFabPorosity;
            }

            internal void SetChuteFabricPorosity(float v)
            {
                SwingParachute.SixFabPorosity = v;
            }

            /// <summary>
            /// 0.35 reads "35%". RoundToInt sends a half to the even neighbour, so 0.125 reads
            /// "12%".
            /// </summary>
            internal string ChuteFabricPorosityText(float v)
            {
                return Mathf.RoundToInt(v * 100f) + "%  ·  air through it: softer, calmer";
            }

            /// <summary>
            /// Feedback, like porosity, is a 0 to 1 fraction stored as the slider gives it.
            /// </summary>
            internal float ChuteFabricFeedback()
            {
                return SwingParachute.SixFabFeed;
            }

            internal void SetChuteFabricFeedback(float v)
            {
                SwingParachute.SixFabFeed = v;
            }

            internal string ChuteFabricFeedbackText(float v)
            {
                // Under 0.025 (0 to 2%) the cloth is only drawn; above it its inflation flies the wing.
                return Mathf.RoundToInt(v * 100f) + (v < 0.025f ? "%  ·  only drawn" : "%  ·  its inflation flies the wing");
            }

            /// <summary>
            /// The bone stiffness passes through unscaled, and its text rounds it to a whole
            /// number: 1500.4 reads "1500".
            /// </summary>
            internal float ChuteBoneStiffness()
            {
                return SwingParachute.SevenStiff;
            }

            internal void SetChuteBoneStiffness(float v)
            {
                SwingParachute.SevenStiff = v;
            }

            internal string ChuteBoneStiffnessText(float v)
            {
                return v.ToString("0") + "  ·  its motors, a full cell's";
            }

            /// <summary>
            /// The joint limit is stored in degrees, so 30.4 reads "30°".
            /// </summary>
            internal float ChuteJointLimit()
            {
                return SwingParachute.SevenLimit;
            }

            internal void SetChuteJointLimit(float v)
            {
                SwingParachute.SevenLimit = v;
            }

            internal string ChuteJointLimitText(float v)
            {
                return v.ToString("0") + "°  ·  each cell either way";
            }

            /// <summary>
            /// Attachment is a 0 to 1 fraction: 0.9 reads "90%".
            /// </summary>
            internal float ChuteFabricAttach()
            {
                return SwingParachute.SevenAttach;
            }

            internal void SetChuteFabricAttach(float v)
            {
                SwingParachute.SevenAttach = v;
            }

            internal string ChuteFabricAttachText(float v)
            {
                return Mathf.RoundToInt(v * 100f) + "%  ·  the cloth held to its ribs";
            }

            /// <summary>
            /// Self collision is a plain switch on SwingParachute, separate from the fabric detail
            /// level.
            /// </summary>
            internal bool ChuteSelfCollision()
            {
                return SwingParachute.SevenSelf;
            }

            internal void SetChuteSelfCollision(bool v)
            {
                SwingParachute.SevenSelf = v;
            }

            internal float SignGlow(SwingSignage signs)
            {
                // With no signage in the scene the row reads 1, the signs' own strength, and a change
                // goes nowhere.
                return signs != null ? signs.glowScale : 1f;
            }

            /// <summary>
            /// The setter writes the field of the signage it is given. With null it writes nothing,
            /// and the row keeps reading 1.
            /// </summary>
            internal void SetSignGlow(SwingSignage signs, float v)
            {
                if (signs != null) signs.glowScale = v;
            }

            /// <summary>
            /// The cut-off is strict: 0.005 reads "off", while 0.01 reads "0.01×".
            /// </summary>
            internal string SignGlowText(float v)
            {
                return v < 0.01f ? "off" : v.ToString("0.00") + "×";
            }

            /// <summary>
            /// Spill falls back to 1 with no signage, the same as glow.
            /// </summary>
            internal float SignSpill(SwingSignage signs)
            {
                return signs != null ? signs.spillScale : 1f;
            }

            internal void SetSignSpill(SwingSignage signs, float v)
            {
                if (signs != null) signs.spillScale = v;
            }

            internal string SignSpillText(float v)
            {
                return v < 0.01f ? "off" : v.ToString("0.00") + "×";
            }

            /// <summary>
            /// The beacon values work like the signage values: with no beacons component, both glow
            /// and reach read 1 and changes go nowhere.
            /// </summary>
            internal float BeaconGlow(SwingBeacons beacons)
            {
                return beacons != null ? beacons.glowScale : 1f;
            }

            internal void SetBeaconGlow(SwingBeacons beacons, float v)
            {
                if (beacons != null) beacons.glowScale = v;
            }

            internal string BeaconGlowText(float v)
            {
                return v < 0.01f ? "off" : v.ToString("0.00") + "×";
            }

            /// <summary>
            /// The street lamp values (light, reach, pool and shaft) are four fields on the same
            /// lamps component, and each falls back to 1 when it is missing.
            /// </summary>
            internal float StreetLight(SwingStreetLamps lamps)
            {
                return lamps != null ? lamps.lightScale : 1f;
            }

            internal void SetStreetLight(SwingStreetLamps lamps, float v)
            {
                if (lamps != null) lamps.lightScale = v;
            }

            internal string StreetLightText(float v)
            {
                return v < 0.01f ? "off" : v.ToString("0.00") + "×";
            }

            internal float SignReach(SwingSignage signs)
            {
                return signs != null ? signs.reachScale : 1f;
            }

            internal void SetSignReach(SwingSignage signs, float v)
            {
                if (signs != null) signs.reachScale = v;
            }

            internal string SignReachText(float v)
            {
                // Reach never goes below a quarter, so it has no "off".
                return v.ToString("0.00") + "×";
            }

            internal float BeaconReach(SwingBeacons beacons)
            {
                return beacons != null ? beacons.reachScale : 1f;
            }

            internal void SetBeaconReach(SwingBeacons beacons, float v)
            {
                if (beacons != null) beacons.reachScale = v;
            }

            internal string BeaconReachText(float v)
            {
                return v.ToString("0.00") + "×";
            }

            internal float StreetLightReach(SwingStreetLamps lamps)
            {
                return lamps != null ? lamps.reachScale : 1f;
            }

            internal void SetStreetLightReach(SwingStreetLamps lamps, float v)
            {
                if (lamps != null) lamps.reachScale = v;
            }

            internal string StreetLightReachText(float v)
            {
                return v.ToString("0.00") + "×";
            }

            /// <summary>
            /// The road pool reads "off" under 0.01, like the other lamp scales that can be turned
            /// down to nothing.
            /// </summary>
            internal float RoadPool(SwingStreetLamps lamps)
            {
                return lamps != null ? lamps.poolScale : 1f;
            }

            internal void SetRoadPool(SwingStreetLamps lamps, float v)
            {
                if (lamps != null) lamps.poolScale = v;
            }

            internal string RoadPoolText(float v)
            {
                return v < 0.01f ? "off" : v.ToString("0.00") + "×";
            }

            internal float LightShaft(SwingStreetLamps lamps)
            {
                return lamps != null ? lamps.shaftScale : 1f;
            }

            internal void SetLightShaft(SwingStreetLamps lamps, float v)
            {
                if (lamps != null) lamps.shaftScale = v;
            }

            internal string LightShaftText(float v)
            {
                return v < 0.01f ? "off" : v.ToString("0.00") + "×";
            }

            /// <summary>
            /// Baked light is a static gain, not a component field, so it needs no object to be
            /// passed in.
            /// </summary>
            internal float BakedLight()
            {
                return SwingLightBake.Gain;
            }

            /// <summary>
            /// Mathf.Approximately treats a tiny float difference as equal, so a value that only
            /// differs in its last digits asks for no bake.
            /// </summary>
            internal void SetBakedLight(float v)
            {
                // A new bake is asked for only when the gain really moves, so writing the same value
                // back bakes nothing.
                if (!Mathf.Approximately(v, SwingLightBake.Gain)) { SwingLightBake.Gain = v; SwingLightBake.RequestBake(); }
            }

            internal string BakedLightText(float v)
            {
                return v < 0.01f ? "off" : v.ToString("0.00") + "×";
            }

            /// <summary>
            /// The window bounce falls back to 1 when no bounce component is given.
            /// </summary>
            internal float WindowBounce(SwingWindowBounce bounce)
            {
                return bounce != null ? bounce.bounceScale : 1f;
            }

            internal void SetWindowBounce(SwingWindowBounce bounce, float v)
            {
                if (bounce != null) bounce.bounceScale = v;
            }

            internal string WindowBounceText(float v)
            {
                // The slider steps in whole numbers, so the factor prints without decimals.
                return v < 0.5f ? "off" : v.ToString("0") + "×";
            }

            /// <summary>
            /// Unlike the lighting rows, a missing post effect reads off and 0 rather than 1.
            /// Bloom's switch and its intensity are separate fields, so the intensity holds while
            /// bloom is off.
            /// </summary>
            internal bool BloomOn(SwingPostFX fx)
            {
                return fx != null && fx.bloom;
            }

            internal void SetBloomOn(SwingPostFX fx, bool v)
            {
                if (fx != null) fx.bloom = v;
            }

            /// <summary>
            /// The intensity text reads "off" under 0.01, but this does not touch the bloom switch
            /// itself.
            /// </summary>
            internal float Bloom(SwingPostFX fx)
            {
                return fx != null ? fx.bloomIntensity : 0f;
            }

            internal void SetBloom(SwingPostFX fx, float v)
            {
                if (fx != null) fx.bloomIntensity = v;
            }

            internal string BloomText(float v)
            {
                return v < 0.01f ? "off" : v.ToString("0.00") + "×";
            }

            /// <summary>
            /// The threshold falls back to 0, and its text prints two decimals, so 1.1 reads
            /// "1.10".
            /// </summary>
            internal float BloomThreshold(SwingPostFX fx)
            {
                return fx != null ? fx.bloomThreshold : 0f;
            }

            internal void SetBloomThreshold(SwingPostFX fx, float v)
            {
                if (fx != null) fx.bloomThreshold = v;
            }

            internal string BloomThresholdText(float v)
            {
                return v.ToString("0.00");
            }

            internal float BloomPasses(SwingPostFX fx)
            {
                return fx != null ? fx.bloomPasses : 0f;
            }

            internal void SetBloomPasses(SwingPostFX fx, float v)
            {
                // The pass count is a whole number.
                if (fx != null) fx.bloomPasses = Mathf.RoundToInt(v);
            }

            /// <summary>
            /// 1 reads "1 pass" and 2 reads "2 passes". The 1.5 split keeps a value such as 1.2,
            /// which prints "1", singular as well.
            /// </summary>
            internal string BloomPassesText(float v)
            {
                return v.ToString("0") + (v < 1.5f ? " pass" : " passes");
            }

            /// <summary>
            /// Exposure falls back to 0 with no post effect, like the bloom values above it.
            /// </summary>
            internal float Exposure(SwingPostFX fx)
            {
                return fx != null ? fx.exposure : 0f;
            }

            internal void SetExposure(SwingPostFX fx, float v)
            {
                if (fx != null) fx.exposure = v;
            }

            /// <summary>
            /// A value within 0.001 of 1.35 counts as the source: 1.3504 prints "1.35  ·  source".
            /// </summary>
            internal string ExposureText(float v)
            {
                // 1.35 is the exposure the look was made at.
                return v.ToString("0.00") + (Mathf.Abs(v - 1.35f) < 0.001f ? "  ·  source" : "");
            }

            /// <summary>
            /// The getter returns the mode as stored, so it reads back the option last written.
            /// </summary>
            internal int WeatherIndex()
            {
                return SwingWeather.Mode;
            }

            internal void SetWeatherIndex(int v)
            {
                // Option 0 leaves the weather to turn by itself; any other option holds the one it
                // names, as the room chooser does.
                SwingWeather.Mode = v;
                // Option 1 asks SwingWeather.Set for weather 0, option 2 for weather 1, and so on.
                // Option 0 stores the mode and calls nothing else.
                if (v > 0) SwingWeather.Set(v - 1);
            }

            internal float DayLength()
            {
                return SwingWeather.DayMinutes;
            }

            /// <summary>
            /// The day length is stored in minutes, and its text rounds it: 24.4 reads "24 min a
            /// day".
            /// </summary>
            internal void SetDayLength(float v)
            {
                SwingWeather.DayMinutes = v;
            }

            internal string DayLengthText(float v)
            {
                // Below 0.5 the clock stands still.
                return v < 0.5f ? "clock stopped" : v.ToString("0") + " min a day";
            }

            /// <summary>
            /// The time is kept on the slider's own 0 to 100 scale; only its text maps that scale
            /// to a clock.
            /// </summary>
            internal float TimeOfDay()
            {
                return SwingWeather.Time;
            }

            internal void SetTimeOfDay(float v)
            {
                SwingWeather.Time = v;
            }

            internal string TimeOfDayText(float v)
            {
                // The slider's 0 to 100 reads on the world's uneven clock: 42 reads "12:00" and
                // 18 reads "06:00". The hour wraps, so 100 reads "00:00" like 0.
                int tm = (int)(SwingTimeOfDay.HourAt(v) * 60f);
                // tm counts minutes. If HourAt gives 12.5, tm is 750, the hour is 750 / 60 = 12
                // and the minutes are 750 % 60 = 30, so it reads "12:30". The cast to int drops
                // any part of a minute.
                return (tm / 60).ToString("00") + ":" + (tm % 60).ToString("00");
            }

            /// <summary>
            /// This is the weather's wet-street switch, a static on SwingWetStreets. It is separate
            /// from the render tab's fog-pass flag further down.
            /// </summary>
            internal bool WeatherReflectionsOn()
            {
                return SwingWetStreets.On;
            }

            internal void SetWeatherReflectionsOn(bool v)
            {
                SwingWetStreets.On = v;
            }

            /// <summary>
            /// The ocean values below are SwingOcean statics, stored exactly as the slider gives
            /// them; only their texts format them.
            /// </summary>
            internal float WaveHeight()
            {
                return SwingOcean.WaveHeight;
            }

            internal void SetWaveHeight(float v)
            {
                SwingOcean.WaveHeight = v;
            }

            /// <summary>
            /// A height of 0.5 reads "0.50 m crest to trough".
            /// </summary>
            internal string WaveHeightText(float v)
            {
                return v.ToString("0.00") + " m crest to trough";
            }

            internal float SwellLength()
            {
                return SwingOcean.WaveLength;
            }

            internal void SetSwellLength(float v)
            {
                SwingOcean.WaveLength = v;
            }

            /// <summary>
            /// The swell length is rounded to whole metres for display only.
            /// </summary>
            internal string SwellLengthText(float v)
            {
                return v.ToString("0") + " m";
            }

            internal float Choppiness()
            {
                return SwingOcean.Chop;
            }

            internal void SetChoppiness(float v)
            {
                SwingOcean.Chop = v;
            }

            internal string ChoppinessText(float v)
            {
                // Under 0.05 reads "rolling" and over 0.95 reads "sharp". Anything between reads
                // as a percent: 0.4 reads "40%".
                return v < 0.05f ? "rolling" : v > 0.95f ? "sharp" : Mathf.Round(v * 100f) + "%";
            }

            internal float WindDirection()
            {
                return SwingOcean.Wind;
            }

            internal void SetWindDirection(float v)
            {
                SwingOcean.Wind = v;
            }

            /// <summary>
            /// The wind is kept in degrees as shown: 270.4 reads "270°".
            /// </summary>
            internal string WindDirectionText(float v)
            {
                return v.ToString("0") + "°";
            }

            internal float WaveSpeed()
            {
                return SwingOcean.WaveSpeed;
            }

            internal void SetWaveSpeed(float v)
            {
                SwingOcean.WaveSpeed = v;
            }

            /// <summary>
            /// The speed prints two decimals with a trailing "x": 1.5 reads "1.50x".
            /// </summary>
            internal string WaveSpeedText(float v)
            {
                return v.ToString("0.00") + "x";
            }

            internal float Whitecaps()
            {
                return SwingOcean.Foam;
            }

            internal void SetWhitecaps(float v)
            {
                SwingOcean.Foam = v;
            }

            /// <summary>
            /// Whitecaps and ripples are 0 to 1 fractions. Only the texts scale them to percent;
            /// the setters store the raw slider value.
            /// </summary>
            internal string WhitecapsText(float v)
            {
                return Mathf.Round(v * 100f) + "%";
            }

            internal float Ripples()
            {
                return SwingOcean.Ripple;
            }

            internal void SetRipples(float v)
            {
                SwingOcean.Ripple = v;
            }

            internal string RipplesText(float v)
            {
                return Mathf.Round(v * 100f) + "%";
            }

            /// <summary>
            /// The surface grain values are SwingSurfaceGrain statics, stored as fractions and
            /// shown as percents.
            /// </summary>
            internal float NormalsStrength()
            {
                return SwingSurfaceGrain.NormalStrength;
            }

            internal void SetNormalsStrength(float v)
            {
                SwingSurfaceGrain.NormalStrength = v;
            }

            /// <summary>
            /// Under 0.01 the normals read "flat", and the grime below reads "clean" in the same
            /// way.
            /// </summary>
            internal string NormalsStrengthText(float v)
            {
                return v < 0.01f ? "flat" : Mathf.Round(v * 100f) + "%";
            }

            internal float Grime()
            {
                return SwingSurfaceGrain.GrimeStrength;
            }

            internal void SetGrime(float v)
            {
                SwingSurfaceGrain.GrimeStrength = v;
            }

            internal string GrimeText(float v)
            {
                return v < 0.01f ? "clean" : Mathf.Round(v * 100f) + "%";
            }

            /// <summary>
            /// The render tab's street reflections are the camera's own capture of the frame for
            /// them (its fog pass's wet flag), apart from the weather's wet streets. With no such
            /// pass in the scene it reads off and a change goes nowhere.
            /// </summary>
            internal bool RenderReflectionsOn()
            {
                // FindAnyObjectByType searches the loaded scene on every call, so the row picks up
                // a fog pass that appears after the menu opens. If there are several, it takes any
                // one of them, in no set order.
                var fog = Object.FindAnyObjectByType<SwingDeferredFog>();
                return fog != null && fog.wet;
            }

            internal void SetRenderReflectionsOn(bool v)
            {
                // The setter searches again instead of reusing the getter's result, so it writes
                // to whichever fog pass the scene holds at the moment of the change.
                var fog = Object.FindAnyObjectByType<SwingDeferredFog>();
                if (fog != null) fog.wet = v;
            }

            /// <summary>
            /// FarGlow is a static fraction: 0.6 reads "60%", and anything under 0.01 reads "off".
            /// </summary>
            internal float FarLamps()
            {
                return SwingStreetLamps.FarGlow;
            }

            internal void SetFarLamps(float v)
            {
                SwingStreetLamps.FarGlow = v;
            }

            internal string FarLampsText(float v)
            {
                return v < 0.01f ? "off" : Mathf.Round(v * 100f) + "%";
            }

            /// <summary>
            /// Climb to space is a single static switch on SwingSpace.
            /// </summary>
            internal bool ClimbToSpaceOn()
            {
                return SwingSpace.Climb;
            }

            internal void SetClimbToSpaceOn(bool v)
            {
                SwingSpace.Climb = v;
            }

            /// <summary>
            /// This is the boats' static switch. The map's boat layer uses its own _layBoats flag,
            /// which is a separate field.
            /// </summary>
            internal bool BoatsOn()
            {
                return SwingBoats.On;
            }

            internal void SetBoatsOn(bool v)
            {
                SwingBoats.On = v;
            }

            /// <summary>
            /// The five shove forces (punch, kick, bullet, bolt and cars) each pass through
            /// unscaled to their own SwingPropForce static.
            /// </summary>
            internal float PropShovePunch()
            {
                return SwingPropForce.Punch;
            }

            internal void SetPropShovePunch(float v)
            {
                SwingPropForce.Punch = v;
            }

            internal float PropShoveKick()
            {
                return SwingPropForce.Kick;
            }

            internal void SetPropShoveKick(float v)
            {
                SwingPropForce.Kick = v;
            }

            internal float PropShoveBullet()
            {
                return SwingPropForce.Bullet;
            }

            internal void SetPropShoveBullet(float v)
            {
                SwingPropForce.Bullet = v;
            }

            internal float PropShoveBolt()
            {
                return SwingPropForce.Bolt;
            }

            internal void SetPropShoveBolt(float v)
            {
                SwingPropForce.Bolt = v;
            }

            internal float PropShoveCars()
            {
                return SwingPropForce.Car;
            }

            internal void SetPropShoveCars(float v)
            {
                SwingPropForce.Car = v;
            }

            /// <summary>
            /// Light level, ambient fill and skyline reach are statics on SwingTimeOfDay. Their
            /// texts differ only in decimals: a light level of 1.24 reads "1.24×", while a fill of
            /// 1.24 reads "1.2×".
            /// </summary>
            internal float LightLevel()
            {
                return SwingTimeOfDay.LightLevel;
            }

            internal void SetLightLevel(float v)
            {
                SwingTimeOfDay.LightLevel = v;
            }

            internal string LightLevelText(float v)
            {
                return v.ToString("0.00") + "×";
            }

            internal float AmbientFill()
            {
                return SwingTimeOfDay.AmbientFill;
            }

            internal void SetAmbientFill(float v)
            {
                SwingTimeOfDay.AmbientFill = v;
            }

            internal string AmbientFillText(float v)
            {
                return v.ToString("0.0") + "×";
            }

            internal float SkylineReach()
            {
                return SwingTimeOfDay.SkylineReach;
            }

            internal void SetSkylineReach(float v)
            {
                SwingTimeOfDay.SkylineReach = v;
            }

            internal string SkylineReachText(float v)
            {
                return v.ToString("0.0") + "×";
            }

            internal float EnemiesOn(SwingOpponentDirector director)
            {
                // A switch on a 0 to 1 slider: with no director in the scene it reads off.
                return director != null && director.enemiesEnabled ? 1f : 0f;
            }

            internal void SetEnemiesOn(SwingOpponentDirector director, float v)
            {
                if (director != null) director.enemiesEnabled = v >= 0.5f;
            }

            internal string EnemiesText(float v)
            {
                return v > 0.5f ? "on" : "off";
            }

            /// <summary>
            /// The populations fall back to 0 with no director and are rounded to whole counts, so
            /// 0.4 reads "none" and stores 0.
            /// </summary>
            internal float EnemyPopulation(SwingOpponentDirector director)
            {
                return director != null ? director.enemyPopulation : 0f;
            }

            internal void SetEnemyPopulation(SwingOpponentDirector director, float v)
            {
                // RoundToInt sends a half to the even neighbour, so 2.5 stores 2 enemies.
                if (director != null) director.enemyPopulation = Mathf.RoundToInt(v);
            }

            internal string EnemyPopulationText(float v)
            {
                return v < 0.5f ? "none" : v.ToString("0");
            }

            internal float EnemyToughness()
            {
                // Percent on the slider, a factor in the game: 60 stores 0.6.
                return Mathf.Round(SwingOpponentDamage.Toughness * 100f);
            }

            internal void SetEnemyToughness(float v)
            {
                SwingOpponentDamage.Toughness = v / 100f;
            }

            internal string EnemyToughnessText(SwingGunner gun, float v)
            {
                // The row hands over the gunner it found; the text needs only the value.
                return v.ToString("0") + "%";
            }

            /// <summary>
            /// With no rival in the scene, the switch reads off and a change goes nowhere.
            /// </summary>
            internal bool RivalOn(SwingRival rival)
            {
                return rival != null && rival.rivalEnabled;
            }

            internal void SetRivalOn(SwingRival rival, bool v)
            {
                if (rival != null) rival.rivalEnabled = v;
            }

            /// <summary>
            /// The police and SWAT switches are separate fields on the director, so turning police
            /// off leaves the SWAT flag as it was.
            /// </summary>
            internal bool PoliceOn(SwingOpponentDirector director)
            {
                return director != null && director.policeEnabled;
            }

            internal void SetPoliceOn(SwingOpponentDirector director, bool v)
            {
                if (director != null) director.policeEnabled = v;
            }

            /// <summary>
            /// The police population rounds and falls back just like the enemy population.
            /// </summary>
            internal float PolicePopulation(SwingOpponentDirector director)
            {
                return director != null ? director.policePopulation : 0f;
            }

            internal void SetPolicePopulation(SwingOpponentDirector director, float v)
            {
                if (director != null) director.policePopulation = Mathf.RoundToInt(v);
            }

            internal string PolicePopulationText(float v)
            {
                return v < 0.5f ? "none" : v.ToString("0");
            }

            internal bool SwatOn(SwingOpponentDirector director)
            {
                return director != null && director.swatEnabled;
            }

            internal void SetSwatOn(SwingOpponentDirector director, bool v)
            {
                if (director != null) director.swatEnabled = v;
            }

            /// <summary>
            /// Cameos fall back to 0 with no bystanders component and are stored as whole counts.
            /// </summary>
            internal float PedestrianCameos(SwingBystanders civs)
            {
                return civs != null ? civs.cameos : 0f;
            }

            internal void SetPedestrianCameos(SwingBystanders civs, float v)
            {
                if (civs != null) civs.cameos = Mathf.RoundToInt(v);
            }

            internal string PedestrianCameosText(float v)
            {
                return v < 0.5f ? "none" : v.ToString("0");
            }

            /// <summary>
            /// The number of wrecks kept is a static on SwingLooseCars and needs no component.
            /// </summary>
            internal float WrecksKept()
            {
                return SwingLooseCars.LooseMax;
            }

            internal void SetWrecksKept(float v)
            {
                // The number of wrecks kept is a whole count.
                SwingLooseCars.LooseMax = Mathf.RoundToInt(v);
            }

            internal string WrecksKeptText(float v)
            {
                return v.ToString("0");
            }

            /// <summary>
            /// Health is counted in rounds and stored as shown: 3 reads "3 rounds to kill him", and
            /// 1 reads "1 round to kill him".
            /// </summary>
            internal float PowersHealth()
            {
                return SwingPlayerDamage.HealthPowered;
            }

            internal void SetPowersHealth(float v)
            {
                SwingPlayerDamage.HealthPowered = v;
            }

            internal string PowersHealthText(float v)
            {
                // "round" is singular only at exactly 1.
                return v + (v == 1 ? " round" : " rounds") + " to kill him";
            }

            /// <summary>
            /// This is the unpowered health, with the same text and the same pass-through storage.
            /// </summary>
            internal float PlainHealth()
            {
                return SwingPlayerDamage.HealthHuman;
            }

            internal void SetPlainHealth(float v)
            {
                SwingPlayerDamage.HealthHuman = v;
            }

            internal string PlainHealthText(float v)
            {
                return v + (v == 1 ? " round" : " rounds") + " to kill him";
            }

            /// <summary>
            /// God mode writes SuperLife. It is separate from both health counts, and neither
            /// setter here changes them.
            /// </summary>
            internal bool GodModeOn()
            {
                return SwingPlayerDamage.SuperLife;
            }

            internal void SetGodModeOn(bool v)
            {
                SwingPlayerDamage.SuperLife = v;
            }

            /// <summary>
            /// Every morality weight below passes through unscaled to its own SwingMorality static,
            /// under names that differ from the rows: harm cost writes H and help earns writes G.
            /// </summary>
            internal float HarmCost()
            {
                return SwingMorality.H;
            }

            internal void SetHarmCost(float v)
            {
                SwingMorality.H = v;
            }

            internal float HelpEarns()
            {
                return SwingMorality.G;
            }

            internal void SetHelpEarns(float v)
            {
                SwingMorality.G = v;
            }

            internal float DefencelessFactor()
            {
                return SwingMorality.FDefenceless;
            }

            internal void SetDefencelessFactor(float v)
            {
                SwingMorality.FDefenceless = v;
            }

            internal float CrookFightingFactor()
            {
                return SwingMorality.FFighting;
            }

            internal void SetCrookFightingFactor(float v)
            {
                SwingMorality.FFighting = v;
            }

            /// <summary>
            /// The fleeing-crook row writes FHelpless, and the fighting row above it writes
            /// FFighting.
            /// </summary>
            internal float CrookFleeingFactor()
            {
                return SwingMorality.FHelpless;
            }

            internal void SetCrookFleeingFactor(float v)
            {
                SwingMorality.FHelpless = v;
            }

            internal float CopFactor()
            {
                return SwingMorality.FCop;
            }

            internal void SetCopFactor(float v)
            {
                SwingMorality.FCop = v;
            }

            /// <summary>
            /// The vehicle hit factor writes IBraked, and its time window writes PatternSeconds, in
            /// seconds.
            /// </summary>
            internal float VehicleHitFactor()
            {
                return SwingMorality.IBraked;
            }

            internal void SetVehicleHitFactor(float v)
            {
                SwingMorality.IBraked = v;
            }

            internal float VehicleHitWindow()
            {
                return SwingMorality.PatternSeconds;
            }

            internal void SetVehicleHitWindow(float v)
            {
                SwingMorality.PatternSeconds = v;
            }

            /// <summary>
            /// The side threshold writes SideAt unscaled, on the same raw scale as the meter's
            /// stored record.
            /// </summary>
            internal float SideThreshold()
            {
                return SwingMorality.SideAt;
            }

            internal void SetSideThreshold(float v)
            {
                SwingMorality.SideAt = v;
            }

            internal float NameK()
            {
                return SwingMorality.NameK;
            }

            internal void SetNameK(float v)
            {
                SwingMorality.NameK = v;
            }

            /// <summary>
            /// The witnesses row writes NameFull, a static next to NameK.
            /// </summary>
            internal float NameWitnesses()
            {
                return SwingMorality.NameFull;
            }

            internal void SetNameWitnesses(float v)
            {
                SwingMorality.NameFull = v;
            }

            /// <summary>
            /// The witness range lives on SwingWitness, while the call-in delay below lives on
            /// SwingWanted, a different class.
            /// </summary>
            internal float WitnessRange()
            {
                return SwingWitness.Reach;
            }

            internal void SetWitnessRange(float v)
            {
                SwingWitness.Reach = v;
            }

            internal float WitnessCallDelay()
            {
                return SwingWanted.CallInAfter;
            }

            internal void SetWitnessCallDelay(float v)
            {
                SwingWanted.CallInAfter = v;
            }

            /// <summary>
            /// The crowd rows all write SwingBystanders statics: FameOn, FameFullAt, FameReach,
            /// FameFansMost and FameTest.
            /// </summary>
            internal bool CrowdReactsOn()
            {
                return SwingBystanders.FameOn;
            }

            internal void SetCrowdReactsOn(bool v)
            {
                SwingBystanders.FameOn = v;
            }

            internal float CrowdFameLevel()
            {
                return SwingBystanders.FameFullAt;
            }

            internal void SetCrowdFameLevel(float v)
            {
                SwingBystanders.FameFullAt = v;
            }

            internal float CrowdNoticeRange()
            {
                return SwingBystanders.FameReach;
            }

            internal void SetCrowdNoticeRange(float v)
            {
                SwingBystanders.FameReach = v;
            }

            /// <summary>
            /// The maximum approach is stored as the slider gives it, with no rounding.
            /// </summary>
            internal float CrowdMaxApproach()
            {
                return SwingBystanders.FameFansMost;
            }

            internal void SetCrowdMaxApproach(float v)
            {
                SwingBystanders.FameFansMost = v;
            }

            internal float CrowdTestName()
            {
                return SwingBystanders.FameTest;
            }

            internal void SetCrowdTestName(float v)
            {
                SwingBystanders.FameTest = v;
            }

            /// <summary>
            /// The story question timings are three SwingStoryAsk statics (Swing, Apart and Delay),
            /// each stored unscaled.
            /// </summary>
            internal float QuestionSwing()
            {
                return SwingStoryAsk.Swing;
            }

            internal void SetQuestionSwing(float v)
            {
                SwingStoryAsk.Swing = v;
            }

            internal float QuestionGap()
            {
                return SwingStoryAsk.Apart;
            }

            internal void SetQuestionGap(float v)
            {
                SwingStoryAsk.Apart = v;
            }

            internal float QuestionDelay()
            {
                return SwingStoryAsk.Delay;
            }

            internal void SetQuestionDelay(float v)
            {
                SwingStoryAsk.Delay = v;
            }

            /// <summary>
            /// The story crimes switch writes SwingCrime.InStory.
            /// </summary>
            internal bool StoryCrimesOn()
            {
                return SwingCrime.InStory;
            }

            internal void SetStoryCrimesOn(bool v)
            {
                SwingCrime.InStory = v;
            }

            internal float MeterValue()
            {
                // The meter is shown as -100 to 100 but kept as -1 to 1, and written through SetRecord.
                return Mathf.Round(SwingMorality.Record * 100f);
            }

            /// <summary>
            /// Multiplying by 0.01 turns 45 into 0.45 and -30 into -0.3, and SetRecord takes it
            /// from there.
            /// </summary>
            internal void SetMeterValue(float v)
            {
                SwingMorality.SetRecord(v * 0.01f);
            }

            /// <summary>
            /// For example, -30 reads the standing for -0.3 followed by "  -30", while 0 reads the
            /// standing for 0 followed by "  +0".
            /// </summary>
            internal string MeterText(float v)
            {
                // Zero and above get an explicit "+"; a negative value carries its own minus.
                return SwingMorality.StandingOf(v * 0.01f) + (v >= 0f ? "  +" : "  ") + Mathf.RoundToInt(v);
            }

            /// <summary>
            /// The getter reads the stored index directly, while the setter goes through Arrange.
            /// </summary>
            internal float ArmyArrangement()
            {
                return SwingArmyOptions.Arrangement;
            }

            internal void SetArmyArrangement(float v)
            {
                // An arrangement is chosen through Arrange, which sets every value it stands for.
                SwingArmyOptions.Arrange(Mathf.RoundToInt(v));
            }

            /// <summary>
            /// Worked through: 7 reads name 4 and -2 reads name 0, so an out-of-range value never
            /// indexes past the array.
            /// </summary>
            internal string ArmyArrangementText(float v)
            {
                // The index is clamped to 0..4, the five arrangements.
                return SwingArmyOptions.ArrangementNames[Mathf.Clamp(Mathf.RoundToInt(v), 0, 4)];
            }

            internal string RestageLabel()
            {
                // The restage works only while the yard's fight is on, and the button says so.
                return SwingStoryDam.YardOn ? "RESTAGE THE YARD" : "IN THE YARD'S FIGHT ONLY";
            }

            /// <summary>
            /// The men-at-once count reads back as stored.
            /// </summary>
            internal float ArmyMenAtOnce()
            {
                return SwingArmyOptions.MenAtOnce;
            }

            internal void SetArmyMenAtOnce(float v)
            {
                // The army counts are all stored as whole numbers.
                SwingArmyOptions.MenAtOnce = Mathf.RoundToInt(v);
            }

            internal float ArmyThreatMore()
            {
                return SwingArmyOptions.ThreatMore;
            }

            internal void SetArmyThreatMore(float v)
            {
                SwingArmyOptions.ThreatMore = Mathf.RoundToInt(v);
            }

            /// <summary>
            /// The text is shown as an addition: 3 reads "+3".
            /// </summary>
            internal string ArmyThreatMoreText(float v)
            {
                return "+" + v.ToString("0");
            }

            /// <summary>
            /// The number to kill is a whole count, like the other army counts.
            /// </summary>
            internal float ArmyToKill()
            {
                return SwingArmyOptions.ToKill;
            }

            internal void SetArmyToKill(float v)
            {
                SwingArmyOptions.ToKill = Mathf.RoundToInt(v);
            }

            internal bool ArmyStandIns()
            {
                return SwingArmyOptions.StandIns;
            }

            internal void SetArmyStandIns(bool v)
            {
                SwingArmyOptions.StandIns = v;
            }

            internal float ArmyFarSoldiers()
            {
                return SwingArmyOptions.FarSoldiers;
            }

            internal void SetArmyFarSoldiers(float v)
            {
                SwingArmyOptions.FarSoldiers = Mathf.RoundToInt(v);
            }

            /// <summary>
            /// Values below 1.5 read simple figures, so 1 reads simple figures and 2 reads real
            /// parts.
            /// </summary>
            internal string ArmyFarSoldiersText(float v)
            {
                return v < 1.5f ? "1 · SIMPLE FIGURES" : "2 · REAL PARTS";
            }

            internal float ArmyPool()
            {
                return SwingArmyOptions.Pool;
            }

            internal void SetArmyPool(float v)
            {
                SwingArmyOptions.Pool = Mathf.RoundToInt(v);
            }

            /// <summary>
            /// The seen and unseen body values are stored as given, without rounding.
            /// </summary>
            internal float ArmyBodySeen()
            {
                return SwingArmyOptions.BodySeen;
            }

            internal void SetArmyBodySeen(float v)
            {
                SwingArmyOptions.BodySeen = v;
            }

            internal float ArmyBodyUnseen()
            {
                return SwingArmyOptions.BodyUnseen;
            }

            internal void SetArmyBodyUnseen(float v)
            {
                SwingArmyOptions.BodyUnseen = v;
            }

            internal float ArmyTrucks()
            {
                return SwingArmyOptions.Trucks;
            }

            internal void SetArmyTrucks(float v)
            {
                SwingArmyOptions.Trucks = Mathf.RoundToInt(v);
            }

            internal float ArmyTruckLamps()
            {
                return SwingArmyOptions.TruckLamps;
            }

            internal void SetArmyTruckLamps(float v)
            {
                SwingArmyOptions.TruckLamps = Mathf.RoundToInt(v);
            }

            /// <summary>
            /// 0.4 reads "OFF", and 3 reads "3".
            /// </summary>
            internal string ArmyTruckLampsText(float v)
            {
                return v < 0.5f ? "OFF" : v.ToString("0");
            }

            internal float ArmyHelis()
            {
                return SwingArmyOptions.Helis;
            }

            internal void SetArmyHelis(float v)
            {
                SwingArmyOptions.Helis = Mathf.RoundToInt(v);
            }

            internal float ArmyRifles()
            {
                return SwingArmyOptions.Rifles;
            }

            internal void SetArmyRifles(float v)
            {
                SwingArmyOptions.Rifles = Mathf.RoundToInt(v);
            }

            internal bool ArmyTorches()
            {
                return SwingArmyOptions.Torches;
            }

            internal void SetArmyTorches(bool v)
            {
                SwingArmyOptions.Torches = v;
            }

            internal int ArmyManShadows()
            {
                // The option index is the shadow setting itself, one of SwingArmyOptions.ShadowNames.
                return SwingArmyOptions.ManShadows;
            }

            /// <summary>
            /// The option index is stored unchanged as the shadow setting.
            /// </summary>
            internal void SetArmyManShadows(int v)
            {
                SwingArmyOptions.ManShadows = v;
            }

            /// <summary>
            /// The yard lamps and their shadow count are stored as whole numbers.
            /// </summary>
            internal float ArmyYardLamps()
            {
                return SwingArmyOptions.YardLamps;
            }

            internal void SetArmyYardLamps(float v)
            {
                SwingArmyOptions.YardLamps = Mathf.RoundToInt(v);
            }

            internal float ArmyYardLampShadows()
            {
                return SwingArmyOptions.YardLampShadows;
            }

            internal void SetArmyYardLampShadows(float v)
            {
                SwingArmyOptions.YardLampShadows = Mathf.RoundToInt(v);
            }

            /// <summary>
            /// The searchlights switch writes a SwingArmyOptions static.
            /// </summary>
            internal bool ArmySearchlights()
            {
                return SwingArmyOptions.Searchlights;
            }

            internal void SetArmySearchlights(bool v)
            {
                SwingArmyOptions.Searchlights = v;
            }

            /// <summary>
            /// The view distance is in metres and is stored unrounded; its text rounds only for
            /// display.
            /// </summary>
            internal float ArmyViewFar()
            {
                return SwingArmyOptions.ViewFar;
            }

            internal void SetArmyViewFar(float v)
            {
                SwingArmyOptions.ViewFar = v;
            }

            internal string ArmyViewFarText(float v)
            {
                return v.ToString("0") + " m";
            }

            internal float ArmyViewShadow()
            {
                return SwingArmyOptions.ViewShadow;
            }

            internal void SetArmyViewShadow(float v)
            {
                SwingArmyOptions.ViewShadow = v;
            }

            /// <summary>
            /// Below 0.5 reads "no shadows", so 0.4 turns the shadow distance text off while 120.4
            /// reads "120 m".
            /// </summary>
            internal string ArmyViewShadowText(float v)
            {
                return v < 0.5f ? "no shadows" : v.ToString("0") + " m";
            }

            /// <summary>
            /// Round trip: a stored 3 reads option 1, and writing option 1 back stores 2.
            /// </summary>
            internal int ArmyCascades()
            {
                // The three options stand for 1, 2 and 4 cascades. A count below 2 reads option 0, 2 or
                // 3 reads option 1, and 4 or more reads option 2.
                return SwingArmyOptions.Cascades < 4 ? SwingArmyOptions.Cascades < 2 ? 0 : 1 : 2;
            }

            /// <summary>
            /// A negative option also falls through to 1 cascade.
            /// </summary>
            internal void SetArmyCascades(int v)
            {
                // Option 0 writes 1 cascade, option 1 writes 2 and option 2 or more writes 4.
                SwingArmyOptions.Cascades = v >= 2 ? 4 : v == 1 ? 2 : 1;
            }

            /// <summary>
            /// Each army switch from here on is its own static, and none of these setters touches
            /// another.
            /// </summary>
            internal bool ArmyHideRooms()
            {
                return SwingArmyOptions.HideRooms;
            }

            internal void SetArmyHideRooms(bool v)
            {
                SwingArmyOptions.HideRooms = v;
            }

            internal bool ArmyCarLampsOut()
            {
                return SwingArmyOptions.CarLampsOut;
            }

            internal void SetArmyCarLampsOut(bool v)
            {
                SwingArmyOptions.CarLampsOut = v;
            }

            internal bool ArmyCarsHidden()
            {
                return SwingArmyOptions.CarsHidden;
            }

            internal void SetArmyCarsHidden(bool v)
            {
                SwingArmyOptions.CarsHidden = v;
            }

            internal bool ArmyInsideShut()
            {
                return SwingArmyOptions.InsideShut;
            }

            internal void SetArmyInsideShut(bool v)
            {
                SwingArmyOptions.InsideShut = v;
            }

            internal bool ArmyBridgeShut()
            {
                return SwingArmyOptions.BridgeShut;
            }

            internal void SetArmyBridgeShut(bool v)
            {
                SwingArmyOptions.BridgeShut = v;
            }

            /// <summary>
            /// The dam's hybrid switches and levels write SwingDam statics with no scaling or
            /// rounding.
            /// </summary>
            internal bool HybridFish()
            {
                return SwingDam.HybridFirstFish;
            }

            internal void SetHybridFish(bool v)
            {
                SwingDam.HybridFirstFish = v;
            }

            internal bool HybridSpotLights()
            {
                return SwingDam.HybridSpots;
            }

            internal void SetHybridSpotLights(bool v)
            {
                SwingDam.HybridSpots = v;
            }

            internal bool HybridShafts()
            {
                return SwingDam.HybridShafts;
            }

            internal void SetHybridShafts(bool v)
            {
                SwingDam.HybridShafts = v;
            }

            internal float HybridFloodPools()
            {
                return SwingDam.HybridFloods;
            }

            internal void SetHybridFloodPools(float v)
            {
                SwingDam.HybridFloods = v;
            }

            /// <summary>
            /// The pattern row writes HybridRoom, and the reef pattern row below writes
            /// HybridCaustics.
            /// </summary>
            internal float HybridPattern()
            {
                return SwingDam.HybridRoom;
            }

            internal void SetHybridPattern(float v)
            {
                SwingDam.HybridRoom = v;
            }

            internal float HybridReefPattern()
            {
                return SwingDam.HybridCaustics;
            }

            internal void SetHybridReefPattern(float v)
            {
                SwingDam.HybridCaustics = v;
            }

            /// <summary>
            /// Water brightness writes HybridLight.
            /// </summary>
            internal float HybridWaterBrightness()
            {
                return SwingDam.HybridLight;
            }

            internal void SetHybridWaterBrightness(float v)
            {
                SwingDam.HybridLight = v;
            }

            /// <summary>
            /// Lightning writes HybridFlash, stored as the slider gives it.
            /// </summary>
            internal float HybridLightning()
            {
                return SwingDam.HybridFlash;
            }

            internal void SetHybridLightning(float v)
            {
                SwingDam.HybridFlash = v;
            }
        }
    }
}
