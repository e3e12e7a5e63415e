/*
 * Fills the settings menu's row list in one pass, then settles each row's starting value. Build
 * marks the menu built, calls Resolve, empties _rows and increments _rowsBuilt, then appends rows
 * tab by tab through short helper calls. Most of those calls pass a group string, a label, what
 * read as a low bound, high bound and step, a getter and setter (mostly from Bindings) and an
 * optional formatter. Scene components are looked up once and captured in lambdas, except the
 * window bounce component, which is found on first use and cached. After BuildReal, qualifying
 * rows take a Default from SwingSettingsDialed; then prefs load with _armyQuiet raised, and
 * RealAfterLoad, Bank and SaySaved run in that order.
 */
using Swing;
using Swing.Character;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Swing.Meters;
using Swing.Cityscape;
using Swing.Modes;
using Swing.Neon;
using Swing.Story;
using Swing.Traffic;
using Swing.Weather;
using TW = UnityEngine.TextureWrapMode;

namespace Swing.UnityPort
{
    public sealed partial class SwingSettingsMenu : MonoBehaviour
    {
        /// <summary>
        /// Rebuilds the whole list every time it is called. Rows are appended in the order the
        /// calls appear, so this order is the order of _rows. The several edits below that address
        /// _rows[_rows.Count - 1] depend on that: each one changes whatever row was appended last,
        /// so it has to stay directly after the call that creates its row.
        /// </summary>
        private void Build()
        {
            // Formats with the custom "0" pattern, so no decimal point appears and any fraction is
            // rounded off. For example 16f gives "16" and 93.6f gives "94". The army count rows
            // use it as their formatter.
            string Whole(float v) => v.ToString("0");
            // Shows a fraction as a whole percent, with anything under 0.01 shown as "off".
            // Traced: 0.75 becomes Mathf.Round(75) and prints "75%"; 1.3 prints "130%"; 0.004
            // prints "off". A value of exactly 0.01 fails the test and prints "1%". Only the
            // hybrid rows use it, since their values sit around 0 to 3.
            string Pct(float v) => v < 0.01f ? "off" : Mathf.Round(v * 100f).ToString() + "%";

            // Set before Resolve and before any row is created, so it is already true while the
            // rest of this method runs.
            _built = true;
            // Runs ahead of every row call. The S rows further down receive input, web, webThrow,
            // motor, rig and contacts as arguments at the moment each call runs, so they get
            // whatever these fields hold once Resolve has returned.
            Resolve();
            // Emptying the list first stops a second Build from appending a second copy of every
            // row after the first. The last-row edits and the end-of-build loop also assume the
            // list holds only rows from this pass.
            _rows.Clear();
            // Counts calls to Build, not finished builds. It goes up by one at entry, before any
            // row exists, whether or not the rest of the method completes.
            _rowsBuilt++;

            // ---- volume -----------------------------------------------------
            T("volume", "music", Bindings.MusicOn, Bindings.SetMusicOn);
            // The loop near the end of Build overwrites row.Default whenever SwingSettingsDialed
            // holds the row's group-and-key string. So a starting number written beside a row in
            // this method is not always the value the row ends up with.
            Def(1f);
            // The decibel rows use Db as formatter, and most span -24 to 12 in steps of 1, which
            // gives 37 positions. The row below for music under the TV is the exception: it
            // reaches down to -40, its upper end is 0, and it starts at -16.
            V("volume", "music level", -24f, 12f, 1f, Bindings.MusicTrimDb, Bindings.SetMusicTrimDb, Db);
            Def(0f);
            V("volume", "music under the TV", -40f, 0f, 1f, Bindings.MusicUnderTvDb, Bindings.SetMusicUnderTvDb, Db);
            Def(-16f);
            T("volume", "show track names", Bindings.ShowSongNames, Bindings.SetShowSongNames);
            Def(1f);
            // Master volume works on a 0 to 100 scale and formats with Bindings.FormatPercent. The
            // Pct helper above expects fractions: Pct(100) would compute 100 × 100 and print
            // "10000%", so the two formatters are not interchangeable.
            V("volume", "MASTER VOLUME", 0f, 100f, 1f, Bindings.MasterVolume, Bindings.SetMasterVolume, Bindings.FormatPercent);
            Def(100f);

            // ---- game -------------------------------------------------------
            V("game", "hero / villain record", -1f, 1f, 0.05f, Bindings.MoralityRecord, Bindings.SetMoralityRecord, Bindings.FormatMorality);
            Def(0f);
            // Marks the hero/villain record row, the one just appended, as Unsaved. The loop at
            // the end of Build skips Unsaved rows, so this row never takes a dialed Default. The
            // assignment must stay right after this row's V and Def calls, because it changes
            // whichever row is last in the list.
            _rows[_rows.Count - 1].Unsaved = true;
            A("game", "character editor", "OPEN", OpenCharacterEditor);
            // On a WebGL player the three recording rows are never created. Every row appended
            // after this point therefore sits three places earlier in _rows there than it does on
            // other platforms.
            if (Application.platform != RuntimePlatform.WebGLPlayer)
            {
                A("game", "record", "START", ToggleRecording);
                // Sets ActFn on the row that the A call just above appended. It sits inside the
                // same platform check for that reason: moved outside the block, on WebGL it would
                // land on the character editor row.
                _rows[_rows.Count - 1].ActFn = Bindings.RecordButtonLabel;
                A("game", "film the last recording", "OPEN IN CAMERA", FilmLastRecording);
                // Same last-row pattern as above. Each ActFn assignment needs its own A call
                // immediately before it, with no other row call in between.
                _rows[_rows.Count - 1].ActFn = Bindings.OpenButtonLabel;
                A("game", "export the last recording", "EXPORT", ExportLastRecording);
                _rows[_rows.Count - 1].ActFn = Bindings.ExportButtonLabel;
            }

            // ---- display ----------------------------------------------------
            T("display", "compass bar", Bindings.CompassStripOn, Bindings.SetCompassStripOn);
            Def(0f);
            // UI scale spans 70 to 150 in steps of 5, which gives 17 positions, and 100 is written
            // beside it.
            V("display", "UI scale", 70f, 150f, 5f, Bindings.UiScale, Bindings.SetUiScale, Bindings.FormatUiScale);
            Def(100f);
            T("display", "compass line", Bindings.CompassLineOn, Bindings.SetCompassLineOn);
            Def(1f);
            T("display", "minimap", Bindings.RadarShown, Bindings.SetRadarShown);
            Def(1f);
            T("display", "speedometer", Bindings.SpeedoShown, Bindings.SetSpeedoShown);
            Def(1f);
            T("display", "noir wheels", Bindings.WheelNoirOn, Bindings.SetWheelNoirOn);
            Def(1f);
            // Replaces the Key of the noir wheels row. The end-of-build lookup joins Group, a dot
            // and Key, so for a row whose Group is "display" the string checked is "display.noir
            // ability wheel". Editing the visible label above would not change that lookup,
            // because this assignment comes after it.
            _rows[_rows.Count - 1].Key = "noir ability wheel";
            T("display", "noir map", Bindings.NoirMapOn, Bindings.SetNoirMapOn);
            Def(1f);
            T("display", "map markers", Bindings.MarkerPlaces, Bindings.SetMarkerPlaces);
            Def(1f);
            T("display", "small place markers", Bindings.MarkerMinor, Bindings.SetMarkerMinor);
            Def(1f);
            T("display", "marker distances", Bindings.MarkerDistances, Bindings.SetMarkerDistances);
            Def(1f);
            // Marker range runs from 200 to 3000 in steps of 100, which gives 29 positions, with
            // 2600 written beside it.
            V("display", "marker range", 200f, 3000f, 100f, Bindings.MarkerRange, Bindings.SetMarkerRange, Bindings.FormatMarkerRange);
            Def(2600f);
            T("display", "goals panel", Bindings.GoalsShown, Bindings.SetGoalsShown);
            Def(1f);
            T("display", "hero / villain meter", Bindings.MoralityShown, Bindings.SetMoralityShown);
            Def(1f);
            T("display", "crosshair", Bindings.ReticleShown, Bindings.SetReticleShown);
            Def(1f);
            V("display", "crosshair size", 50f, 200f, 10f, Bindings.ReticleSize, Bindings.SetReticleSize, Bindings.FormatReticleSize);
            Def(100f);
            T("display", "tips", Bindings.HudTips, Bindings.SetHudTips);
            Def(1f);
            T("display", "flow counter", Bindings.FlowCounter, Bindings.SetFlowCounter);
            Def(1f);
            T("display", "impact flash", Bindings.ImpactFlashShown, Bindings.SetImpactFlashShown);
            Def(1f);

            // The group strings in this method do not follow the section comments. These rows pass
            // "game" again, although they come after the display block, and later rows in this
            // stretch pass "perf" and "display".
            T("game", "motion blur", Bindings.MotionBlurOn, Bindings.SetMotionBlurOn);
            Def(1f);
            V("game", "motion blur amount", 0f, 200f, 5f, Bindings.MotionBlurAmount, Bindings.SetMotionBlurAmount, Bindings.FormatRoundedPercent);
            Def(100f);
            T("game", "invert cam y", Bindings.InvertCamY, Bindings.SetInvertCamY);
            T("game", "invert boat chase cam x", Bindings.BoatCamInvertX, Bindings.SetBoatCamInvertX);
            Def(1f);
            T("game", "opening shot", Bindings.IntroCutsceneOn, Bindings.SetIntroCutsceneOn);
            Def(1f);
            T("game", "players can hurt each other", Bindings.HurtEachOther, Bindings.SetHurtEachOther);
            Def(1f);
            T("game", "continuous physics", Bindings.ContinuousPhysics, Bindings.SetContinuousPhysics);
            Def(0f);
            T("game", "climb your line", Bindings.ClimbOn, Bindings.SetClimbOn);
            Def(1f);
            V("game", "climb style", 1f, 6f, 1f, Bindings.ClimbStyle, Bindings.SetClimbStyle, Bindings.FormatClimbStyle);
            Def(2f);
            V("game", "closet style", 1f, 3f, 1f, Bindings.ClosetStyle, Bindings.SetClosetStyle, Bindings.FormatClosetStyle);
            Def(3f);
            // A null last argument gives a row no formatter of its own. The vehicle count rows,
            // the render scale row, the rag force rows, the prop shove rows and the morality
            // weight rows all pass null here.
            V("game", "delivery trucks", 0f, 20f, 1f, Bindings.DeliveryCount, Bindings.SetDeliveryCount, null);
            Def(8f);
            V("game", "fire engines", 0f, 6f, 1f, Bindings.EngineCount, Bindings.SetEngineCount, null);
            Def(2f);
            V("game", "ambulances", 0f, 4f, 1f, Bindings.AmbulanceCount, Bindings.SetAmbulanceCount, null);
            Def(1f);
            V("game", "kill cam", 0f, 2f, 1f, Bindings.BulletCamMode, Bindings.SetBulletCamMode, Bindings.FormatBulletCamMode);
            Def(2f);
            RoomOff();
            V("game", "kill cam music", 0f, 1f, 1f, Bindings.BulletCamMusic, Bindings.SetBulletCamMusic, Bindings.FormatBulletCamMusic);
            Def(1f);
            RoomOff();
            V("game", "gun hold", 1f, 2f, 1f, Bindings.GunnerHold, Bindings.SetGunnerHold, Bindings.FormatGunnerHold);
            Def(2f);
            V("game", "guns", 1f, 2f, 1f, Bindings.GunPropLook, Bindings.SetGunPropLook, Bindings.FormatGunPropLook);
            Def(2f);
            V("game", "fast swim kick speed", 0.5f, 1.5f, 0.05f, Bindings.SwimKickRate, Bindings.SetSwimKickRate, Bindings.FormatSwimKickRate);
            Def(1f);
            V("game", "fast swim kick size", 0.4f, 1.6f, 0.05f, Bindings.SwimKickSize, Bindings.SetSwimKickSize, Bindings.FormatSwimKickSize);
            Def(1f);
            V("game", "parachute style", 1f, 7f, 1f, Bindings.ParachuteStyle, Bindings.SetParachuteStyle, Bindings.FormatParachuteStyle);
            Def(6f);
            // The parachute 6 and 7 rows form one run in the game group. Move("chute") follows
            // most of them. The turn rate, camera distance, camera lag, collision forgiveness,
            // wind and fabric detail rows have no Move("chute") after them, and the wind row is
            // followed by R("wind") instead. A new row added to this run needs the same choice
            // made for it.
            V("game", "parachute 6 · opening time", 0.5f, 2f, 0.05f, Bindings.SixOpenTime, Bindings.SetSixOpenTime, Bindings.FormatSixOpenTime);
            Def(1f);
            Move("chute");
            V("game", "parachute 6 · canopy size", 12f, 32f, 0.5f, Bindings.SixArea, Bindings.SetSixArea, Bindings.FormatSixArea);
            Def(20f);
            Move("chute");
            V("game", "parachute 6 · trim speed", 7f, 16f, 0.25f, Bindings.SixTrim, Bindings.SetSixTrim, Bindings.FormatSixTrim);
            Def(11f);
            Move("chute");
            V("game", "parachute 6 · turn rate", 0.4f, 2.5f, 0.05f, Bindings.SixTurn, Bindings.SetSixTurn, Bindings.FormatSixTurn);
            Def(1.2f);
            V("game", "parachute 6 · bank max", 15f, 70f, 1f, Bindings.SixBankMax, Bindings.SetSixBankMax, Bindings.FormatSixBankMax);
            Def(45f);
            Move("chute");
            V("game", "parachute 6 · pendulum damping", 0.3f, 1.5f, 0.05f, Bindings.SixDamp, Bindings.SetSixDamp, Bindings.FormatSixDamp);
            Def(0.9f);
            Move("chute");
            V("game", "parachute 6 · flare strength", 0.3f, 2f, 0.05f, Bindings.SixFlare, Bindings.SetSixFlare, Bindings.FormatSixFlare);
            Def(1f);
            Move("chute");
            V("game", "parachute 6 · camera distance", 5f, 25f, 0.5f, Bindings.SixCamDist, Bindings.SetSixCamDist, Bindings.FormatSixCamDist);
            Def(12.5f);
            V("game", "parachute 6 · camera lag", 0.05f, 1f, 0.05f, Bindings.SixCamLag, Bindings.SetSixCamLag, Bindings.FormatSixCamLag);
            Def(0.3f);
            V("game", "parachute 6 · collision forgiveness", 0f, 1f, 0.05f, Bindings.SixForgive, Bindings.SetSixForgive, Bindings.FormatSixForgive);
            Def(0.6f);
            V("game", "parachute 6 · turn physics", 0f, 1f, 0.05f, Bindings.SixTurnPhys, Bindings.SetSixTurnPhys, Bindings.FormatSixTurnPhys);
            Def(0.7f);
            Move("chute");
            V("game", "parachute 6 · wind", 0f, 1f, 0.05f, Bindings.SixWind, Bindings.SetSixWind, Bindings.FormatSixWind);
            Def(0.6f);
            R("wind");
            V("game", "parachute 6 · flare physics", 0f, 1f, 0.05f, Bindings.SixFlarePhys, Bindings.SetSixFlarePhys, Bindings.FormatSixFlarePhys);
            Def(0.8f);
            Move("chute");
            V("game", "parachute 6 · tracking", 0f, 1f, 0.05f, Bindings.SixTrack, Bindings.SetSixTrack, Bindings.FormatSixTrack);
            Def(0.8f);
            Move("chute");
            V("game", "parachute 6 · pendulum speed", 0.8f, 3f, 0.05f, Bindings.SixSwing, Bindings.SetSixSwing, Bindings.FormatSixSwing);
            Def(1.8f);
            Move("chute");
            V("game", "parachute 6 · fabric detail", 0f, 3f, 1f, Bindings.ChuteFabricDetail, Bindings.SetChuteFabricDetail, Bindings.ChuteFabricDetailText);
            Def(2f);
            V("game", "parachute 6 · fabric stiffness", 0.2f, 3f, 0.05f, Bindings.ChuteFabricStiffness, Bindings.SetChuteFabricStiffness, Bindings.ChuteFabricStiffnessText);
            Def(1f);
            Move("chute");
            V("game", "parachute 6 · fabric porosity", 0f, 1f, 0.05f, Bindings.ChuteFabricPorosity, Bindings.SetChuteFabricPorosity, Bindings.ChuteFabricPorosityText);
            Def(0.3f);
            Move("chute");
            V("game", "parachute 6 · fabric feedback", 0f, 1f, 0.05f, Bindings.ChuteFabricFeedback, Bindings.SetChuteFabricFeedback, Bindings.ChuteFabricFeedbackText);
            Def(0.3f);
            Move("chute");
            // The parachute 7 rows continue the same run, each followed by its Def and
            // Move("chute"). The self-collision toggle at the end follows the same pattern as the
            // sliders.
            V("game", "parachute 7 · bone stiffness", 10f, 200f, 5f, Bindings.ChuteBoneStiffness, Bindings.SetChuteBoneStiffness, Bindings.ChuteBoneStiffnessText);
            Def(60f);
            Move("chute");
            V("game", "parachute 7 · joint limit", 10f, 60f, 1f, Bindings.ChuteJointLimit, Bindings.SetChuteJointLimit, Bindings.ChuteJointLimitText);
            Def(40f);
            Move("chute");
            V("game", "parachute 7 · fabric attach", 0f, 1f, 0.05f, Bindings.ChuteFabricAttach, Bindings.SetChuteFabricAttach, Bindings.ChuteFabricAttachText);
            Def(0.25f);
            Move("chute");
            T("game", "parachute 7 · self-collision", Bindings.ChuteSelfCollision, Bindings.SetChuteSelfCollision);
            Def(1f);
            Move("chute");
            V("game", "indoor pace", 0f, 12f, 0.5f, Bindings.IndoorPace, Bindings.SetIndoorPace, Bindings.IndoorPaceText);
            Def(5f);
            T("game", "car entry / exit animation", Bindings.CarEntryAnimOn, Bindings.SetCarEntryAnimOn);
            Def(1f);
            T("game", "apartment destruction", Bindings.ApartmentDestructionOn, Bindings.SetApartmentDestructionOn);
            Def(1f);
            T("game", "gore", Bindings.GoreOn, Bindings.SetGoreOn);
            Def(1f);
            // Super strength and gore force both read 100 percent-style values without using Pct.
            // Their own Bindings text functions do the formatting, and their ranges reach 300.
            V("game", "super strength", 25f, 300f, 5f, Bindings.SuperStrength, Bindings.SetSuperStrength, Bindings.SuperStrengthText);
            Def(100f);
            V("game", "gore force", 10f, 300f, 5f, Bindings.GoreForce, Bindings.SetGoreForce, Bindings.GoreForceText);
            Def(185f);
            V("game", "speed obliterates from", 5f, 40f, 1f, Bindings.ObliterateSpeed, Bindings.SetObliterateSpeed, Bindings.ObliterateSpeedText);
            Def(12f);
            V("game", "slam gore", 0f, 100f, 5f, Bindings.SlamGore, Bindings.SetSlamGore, Bindings.SlamGoreText);
            Def(45f);
            V("game", "gore option", 1f, 10f, 1f, Bindings.GoreOption, Bindings.SetGoreOption, Bindings.GoreOptionText);
            Def(10f);
            // The quality choices are given inline in this order: auto, high, med, low.
            // QualityIndex and SetQuality are members of this class rather than of Bindings.
            G("game", "quality", new string[] { "auto", "high", "med", "low" }, QualityIndex, SetQuality);
            Move("perf");
            // Render scale is skipped on WebGL. Its Def and Move("perf") calls sit inside the same
            // block, next to the row they follow, so on that platform none of the three run.
            if (Application.platform != RuntimePlatform.WebGLPlayer)
            {
                V("game", "render scale · 1.0 = full", 0.5f, 1f, 0.05f, Bindings.RenderScale, Bindings.SetRenderScale, null);
                Def(1f);
                Move("perf");
            }
            // This row passes "perf" as its group string directly, where the rows just above pass
            // "game" and are followed by Move("perf").
            V("perf", "shadow distance", 0f, 500f, 25f, Bindings.ShadowDistance, Bindings.SetShadowDistance, Bindings.ShadowDistanceText);
            Def(499.99997f);
            G("display", "wet streets", new string[] { "reflection", "sheen" }, Bindings.WetStreets, Bindings.SetWetStreets);
            Def(0f);
            // Sets the wet streets row's Key explicitly. For a row whose Group is "display", the
            // end-of-build lookup checks "display.wet streets".
            _rows[_rows.Count - 1].Key = "wet streets";
            Move("perf");
            T("display", "fps meter", Bindings.FpsMeterOn, Bindings.SetFpsMeterOn);
            Def(1f);
            Move("perf");
            V("perf", "real bodies in cars · range", 15f, 90f, 5f, Bindings.CarBodiesRange, Bindings.SetCarBodiesRange, Bindings.CarBodiesRangeText);
            Def(40f);
            V("perf", "real bodies in cars · at once", 0f, 40f, 1f, Bindings.CarBodiesAtOnce, Bindings.SetCarBodiesAtOnce, Bindings.CarBodiesAtOnceText);
            Def(12f);

            // These seven sound rows pass the "volume" group string, although they are written
            // after the game and performance rows. Each spans -24 to 12 like music level and has 0
            // written beside it.
            V("volume", "city & rooms", -24f, 12f, 1f, Bindings.CityVolume, Bindings.SetCityVolume, Db);
            Def(0f);
            V("volume", "footsteps", -24f, 12f, 1f, Bindings.FootstepsVolume, Bindings.SetFootstepsVolume, Db);
            Def(0f);
            V("volume", "moves & landings", -24f, 12f, 1f, Bindings.MovesVolume, Bindings.SetMovesVolume, Db);
            Def(0f);
            V("volume", "wind", -24f, 12f, 1f, Bindings.WindVolume, Bindings.SetWindVolume, Db);
            Def(0f);
            V("volume", "guns & powers", -24f, 12f, 1f, Bindings.GunsVolume, Bindings.SetGunsVolume, Db);
            Def(0f);
            V("volume", "traffic, horns & sirens", -24f, 12f, 1f, Bindings.TrafficVolume, Bindings.SetTrafficVolume, Db);
            Def(0f);
            V("volume", "course chimes", -24f, 12f, 1f, Bindings.ChimesVolume, Bindings.SetChimesVolume, Db);
            Def(0f);

            // Absent rows pass a trailing name string such as "easyMode" instead of a getter,
            // setter and formatter. Ten more appear after the body block and one in the neon
            // block.
            Absent("game", "easy swing", 0f, 1f, 1f, "easyMode");
            Absent("game", "villain skill · 0 easy → 1 hard", 0f, 1f, 0.05f, "villainSkill");
            // S rows take one of the fields left by Resolve, a name string and a final bool. No S
            // row in this method is followed by a Def call.
            S("game", input, "triggerSense", "trigger sensitivity ({LT}/{RT})||pad trigger sensitivity", 0.05f, 0.9f, 0.05f, false);
            G("game", "controller buttons", new string[] { "auto", "xbox", "playstation" }, Bindings.ControllerButtons, Bindings.SetControllerButtons);
            Def(0f);
            // Rumble spans 25 to 200 in steps of 5 and is formatted by its own Bindings text
            // function.
            V("game", "playstation rumble", 25f, 200f, 5f, Bindings.RumbleScale, Bindings.SetRumbleScale, Bindings.RumbleScaleText);
            Def(100f);
            S("game", input, "padLookScale", "pad look speed", 0.2f, 1.5f, 0.05f, false);
            Absent("game", "replay playback speed", 0.25f, 2f, 0.05f, "replaySpeed");
            S("game", web, "aimTargetRange", "enemy targeting reach", 400f, 4000f, 50f, true);

            // ---- speed ------------------------------------------------------
            S("speed", motor, "runSpeed", "run top speed · sprint scales off it", 30f, 140f, 1f, true);
            // The speed rows draw on motor, web and rig in one list. The "speed" group string, not
            // the source object, is what they share.
            S("speed", motor, "jumpVelocity", "jump power", 50f, 160f, 2f, true);
            S("speed", motor, "gravity", "gravity · whole world", 80f, 320f, 5f, true);
            S("speed", motor, "airAcceleration", "air control", 60f, 500f, 10f, true);
            S("speed", web, "reelSpeed", "reel-in speed", 30f, 200f, 5f, true);
            S("speed", motor, "walkSpeed", "walk speed", 5f, 150f, 1f, true);
            S("speed", motor, "walkZone", "walk stick zone", 0.2f, 0.95f, 0.01f, false);
            S("speed", motor, "sprintMultiplier", "sprint top ×", 1f, 4f, 0.05f, false);
            S("speed", rig, "diveStrength", "air dive strength", 0f, 1.4f, 0.05f, false);
            S("speed", rig, "diveRamp", "air dive · time to full (s)", 0.3f, 2.5f, 0.1f, false);

            // ---- crawl ------------------------------------------------------
            S("crawl", motor, "crawlSpeed", "speed", 20f, 65f, 1f, true);
            // The crawl rows change source object partway through. Speed, response and release
            // come from motor, the limb placement rows from contacts, and the chest and elbow rows
            // from rig.
            S("crawl", motor, "crawlResponse", "stick response", 6f, 30f, 0.5f, false);
            S("crawl", motor, "crawlRelease", "release settle", 4f, 20f, 0.5f, false);
            S("crawl", contacts, "crawlStride", "wall coverage", 3.5f, 9f, 0.1f, false);
            S("crawl", contacts, "crawlReach", "replant distance", 0.78f, 0.99f, 0.01f, false);
            S("crawl", contacts, "crawlArmReach", "arm anatomical reach", 0.75f, 0.995f, 0.005f, false);
            S("crawl", contacts, "crawlLegReach", "leg anatomical reach", 0.75f, 0.97f, 0.01f, false);
            S("crawl", contacts, "crawlStepTime", "limb time ×", 0.65f, 1.8f, 0.05f, false);
            S("crawl", contacts, "crawlCadence", "limb cadence × · fast without flailing", 0.65f, 1.6f, 0.05f, false);
            S("crawl", contacts, "crawlHandHeight", "hand hold height", -0.5f, 2f, 0.05f, false);
            S("crawl", contacts, "crawlHandWidth", "hand spread · wall X", 0.8f, 2.4f, 0.05f, false);
            S("crawl", contacts, "crawlHandLead", "hand travel · wall direction", 0.6f, 1.6f, 0.05f, false);
            S("crawl", contacts, "crawlDownHandLead", "descent · hand travel ×", 0.3f, 1f, 0.05f, false);
            S("crawl", contacts, "crawlHandPeel", "palm clearance · wall depth", 0.5f, 1.8f, 0.05f, false);
            S("crawl", contacts, "crawlOverheadReach", "overhead reach", 0f, 2.5f, 0.05f, false);
            S("crawl", contacts, "crawlHumanSync", "gecko pair lock · path shaping", 0.75f, 1f, 0.05f, false);
            S("crawl", contacts, "crawlArc", "reach arc ×", 0.35f, 1.8f, 0.05f, false);
            S("crawl", rig, "crawlChest", "chest motion ×", 0f, 1.8f, 0.05f, false);
            S("crawl", rig, "crawlElbowSide", "elbow pole · side X", 0.2f, 1.6f, 0.05f, false);
            S("crawl", rig, "crawlElbowDown", "elbow pole · down Y", 0.1f, 1.2f, 0.05f, false);
            S("crawl", rig, "crawlElbowBack", "elbow pole · back Z", 0.05f, 1.2f, 0.05f, false);
            S("crawl", rig, "crawlDownElbowLift", "descent · elbow lift Y", 0f, 0.8f, 0.05f, false);

            // ---- wall -------------------------------------------------------
            S("wall", motor, "wallJumpUp", "jump · climb height ×", 0.6f, 2.6f, 0.05f, false);
            // All four wall jump rows come from motor and are multipliers, with ranges reaching
            // below and above 1.
            S("wall", motor, "wallJumpDistance", "jump · travel distance ×", 0.55f, 1.8f, 0.05f, false);
            S("wall", motor, "wallJumpClearance", "jump · wall clearance ×", 0.5f, 4f, 0.1f, false);
            S("wall", motor, "wallJumpRegrab", "jump · regrab pull ×", 0.65f, 1.6f, 0.05f, false);

            // ---- web --------------------------------------------------------
            S("web", web, "webShotSpeed", "shot · projectile speed", 150f, 1500f, 10f, true);
            // The web rows mix web, webThrow, motor and rig sources under the single "web" group
            // string.
            S("web", web, "webTravelTimeCap", "shot · far-shot time cap (s)", 0.02f, 1f, 0.01f, false);
            S("web", webThrow, "throwChordBuffer", "throw · {LB}+{A} direction forgiveness (s)||throw · SPACE direction forgiveness (s)", 0.04f, 0.3f, 0.01f, false);
            S("web", webThrow, "throwDirectionDeadzone", "throw · direction deadzone", 0.05f, 0.35f, 0.01f, false);
            S("web", motor, "webWallWalkSpeed", "wall walk · top speed", 6f, 50f, 1f, true);
            S("web", motor, "webWallWalkZone", "wall walk · stick zone", 0.2f, 0.85f, 0.01f, false);
            S("web", motor, "webWallRunSpeed", "wall run · directional speed", 30f, 180f, 2f, true);
            S("web", motor, "webWallRunResponse", "wall run · response", 5f, 24f, 0.5f, false);
            S("web", motor, "webWallRunRelease", "wall · neutral braking", 6f, 30f, 0.5f, false);
            S("web", motor, "webWallGravity", "wall · sticky gravity ×", 0f, 1.2f, 0.05f, false);
            S("web", motor, "webWallGravityFast", "wall · fast gravity ×", 0f, 1.2f, 0.05f, false);
            S("web", motor, "webWallStickySpeed", "wall · sticky-feet speed", 4f, 40f, 1f, true);
            S("web", motor, "webWallImpactKeep", "wall · impact → flow ×", 0f, 1f, 0.05f, false);
            S("web", motor, "webWallCarve", "wall · carve steer", 2f, 15f, 0.5f, false);
            S("web", motor, "webWallCarveBleed", "wall · carve bleed /s", 0f, 1f, 0.02f, false);
            S("web", motor, "webWallSlideSpeed", "wall · slide-pose speed", 40f, 180f, 2f, true);
            S("web", motor, "webWallRunSteer", "wall run · side speed ×", 0f, 1.5f, 0.05f, false);
            S("web", rig, "webWallRunCadence", "wall run · step cadence", 0.8f, 5f, 0.1f, false);
            S("web", motor, "webWallJumpDistance", "wall run · {A} jump distance ×", 0.5f, 4f, 0.1f, false);
            S("web", rig, "webWallPerchTip", "pose · standstill perch °", 10f, 90f, 1f, false);
            S("web", rig, "webWallBodyTip", "pose · slow horizontal tip °", 45f, 105f, 1f, false);
            S("web", rig, "webWallFastBodyTip", "pose · fast vertical tip °", 0f, 75f, 1f, false);
            S("web", rig, "webWallChestCounter", "pose · chest upright °", 0f, 65f, 1f, false);
            S("web", rig, "webWallPelvisCounter", "pose · pelvis upright °", 0f, 40f, 1f, false);
            S("web", rig, "webWallRigHeight", "pose · vertical placement", -1f, 4f, 0.05f, false);
            S("web", rig, "webWallRigBack", "pose · wall reach", 2.5f, 6.5f, 0.05f, false);
            S("web", rig, "webWallStride", "step · vertical stride ×", 0.4f, 1.5f, 0.05f, false);
            S("web", rig, "webWallStepLift", "step · foot peel ×", 0.1f, 2f, 0.05f, false);

            // ---- body -------------------------------------------------------
            S("body", rig, "strideBase", "stride base", 0.4f, 4f, 0.05f, false);
            // The body rows all come from rig. The speed lean row below has the finest step in
            // this method, 0.0002 over a 0 to 0.006 span, which gives 31 positions.
            S("body", rig, "strideCoefficient", "stride ÷ speed", 0f, 0.12f, 0.005f, false);
            S("body", rig, "postureLift", "posture height", 0f, 2.5f, 0.05f, false);
            S("body", rig, "kneeWalk", "knee lift · walk", 0f, 2f, 0.05f, false);
            S("body", rig, "kneeRun", "knee lift · run", 0f, 2.5f, 0.05f, false);
            S("body", rig, "kneeSprint", "knee lift · sprint", 0f, 4f, 0.05f, false);
            S("body", rig, "bobWalk", "body bob · walk", 0f, 1.5f, 0.05f, false);
            S("body", rig, "bobRun", "body bob · run", 0f, 2.5f, 0.05f, false);
            S("body", rig, "bobSprint", "body bob · sprint", 0f, 3f, 0.05f, false);
            S("body", rig, "armSwingRun", "arm swing · run", 0f, 5f, 0.1f, false);
            S("body", rig, "armSwingSprint", "arm swing · sprint", 0f, 7f, 0.1f, false);
            S("body", rig, "armPumpUp", "forearm pump", 0f, 2f, 0.05f, false);
            S("body", rig, "heelKick", "sprint heel-kick", 0f, 3f, 0.05f, false);
            S("body", rig, "chestTwist", "chest twist", 0f, 0.5f, 0.01f, false);
            S("body", rig, "leanSpeed", "speed lean", 0f, 0.006f, 0.0002f, false);
            S("body", rig, "leanSprint", "sprint lean", 0f, 0.6f, 0.02f, false);
            S("body", rig, "leanMax", "max lean", 0.1f, 1.2f, 0.02f, false);
            S("body", rig, "leanSettle", "lean settle", 2f, 20f, 0.5f, false);
            S("body", rig, "idleLean", "idle lean", -0.2f, 0.3f, 0.01f, false);

            // These ten Absent rows fall in the speed, crawl and wall groups. Like the earlier
            // ones, each carries only a name string.
            Absent("speed", "swing pump", 0.5f, 6f, 0.1f, "swingPull");
            Absent("speed", "line-run speed ×", 0.5f, 3f, 0.05f, "webRunBoost");
            Absent("speed", "attack step ×", 0f, 2f, 0.05f, "punchDrive");
            Absent("crawl", "Up+{A} boost ×", 1f, 3.2f, 0.05f, "crawlSprint");
            Absent("crawl", "wall jump · gather time", 0.06f, 0.3f, 0.01f, "crawlGather");
            Absent("wall", "ride · min speed", 12f, 80f, 1f, "wallRideMinSpeed");
            Absent("wall", "ride · anti-gravity", 0f, 1f, 0.02f, "wallRideLift");
            Absent("wall", "ride · time before kick (s)", 0.1f, 1f, 0.02f, "wallRideKickTime");
            Absent("wall", "ride · kick outward", 10f, 70f, 2f, "wallRideKickOut");
            Absent("wall", "ride · kick upward", 30f, 140f, 2f, "wallRideKickUp");

            // ---- rag --------------------------------------------------------
            V("rag", "punch force", 0f, 180f, 2f, Bindings.RagPunchForce, Bindings.SetRagPunchForce, null);
            // The rag force rows pass null formatters. Several rag toggles below have no Def call
            // after them.
            Def(64f);
            V("rag", "kick force", 0f, 180f, 2f, Bindings.RagKickForce, Bindings.SetRagKickForce, null);
            Def(84f);
            V("rag", "line force", 0f, 220f, 2f, Bindings.RagLineForce, Bindings.SetRagLineForce, null);
            Def(90f);
            V("rag", "launch lift", 0f, 90f, 1f, Bindings.RagLaunchLift, Bindings.SetRagLaunchLift, null);
            Def(32f);
            T("rag", "joints · knees & elbows bend like real ones", Bindings.RealJointsOn, Bindings.SetRealJointsOn);
            V("rag", "knee/elbow max bend", 90f, 175f, 1f, Bindings.JointMaxBend, Bindings.SetJointMaxBend, null);
            Def(150f);
            V("rag", "knee/elbow hyperextend", 0f, 20f, 1f, Bindings.JointHyperextend, Bindings.SetJointHyperextend, null);
            Def(6f);
            T("rag", "joints · no folding through himself", Bindings.NoFoldingOn, Bindings.SetNoFoldingOn);
            T("rag", "motors · stagger to keep his feet", Bindings.StaggerOn, Bindings.SetStaggerOn);
            T("rag", "motors · arms out to break the fall", Bindings.BraceFallOn, Bindings.SetBraceFallOn);
            T("rag", "motors · down: knees up, hands to the wound", Bindings.WoundedPoseOn, Bindings.SetWoundedPoseOn);
            V("rag", "motors · strength ×", 0f, 2f, 0.05f, Bindings.MotorStrength, Bindings.SetMotorStrength, null);
            Def(1f);

            // ---- neon -------------------------------------------------------
            SwingStreetLamps lamps = FindAnyObjectByType<SwingStreetLamps>();
            // Each FindAnyObjectByType here runs once per Build, and the lambdas below capture its
            // result. A lamps, signage or beacons component that appears in the scene later is not
            // seen by these rows until Build runs again. One that is missing now is passed to the
            // Bindings calls as null.
            SwingSignage signs = FindAnyObjectByType<SwingSignage>();
            SwingBeacons beac = FindAnyObjectByType<SwingBeacons>();
            V("neon", "sign glow × (1 = source)", 0f, 3f, 0.05f, () => Bindings.SignGlow(signs), v => Bindings.SetSignGlow(signs, v), Bindings.SignGlowText);
            V("neon", "sign edge spill ×", 0f, 2f, 0.02f, () => Bindings.SignSpill(signs), v => Bindings.SetSignSpill(signs, v), Bindings.SignSpillText);
            V("neon", "beacon glow × (1 = source)", 0f, 3f, 0.05f, () => Bindings.BeaconGlow(beac), v => Bindings.SetBeaconGlow(beac, v), Bindings.BeaconGlowText);
            V("neon", "street light × (1 = source)", 0f, 3f, 0.05f, () => Bindings.StreetLight(lamps), v => Bindings.SetStreetLight(lamps, v), Bindings.StreetLightText);
            SwingWindowBounce bounce = null;
            // Finds the window bounce component on first use instead of now, and caches it in
            // bounce. UnityEngine.Object overloads !=, so a cached component that has since been
            // destroyed compares equal to null, and the next call searches the scene again. The
            // window bounce row's getter and setter both call wb, so they share one cache.
            System.Func<SwingWindowBounce> wb = () => bounce != null ? bounce : (bounce = FindAnyObjectByType<SwingWindowBounce>());
            V("neon", "sign reach × (1 = source)", 0.25f, 3f, 0.05f, () => Bindings.SignReach(signs), v => Bindings.SetSignReach(signs, v), Bindings.SignReachText);
            V("neon", "beacon reach × (1 = source)", 0.25f, 3f, 0.05f, () => Bindings.BeaconReach(beac), v => Bindings.SetBeaconReach(beac, v), Bindings.BeaconReachText);
            V("neon", "street light reach × (1 = source)", 0.25f, 3f, 0.05f, () => Bindings.StreetLightReach(lamps), v => Bindings.SetStreetLightReach(lamps, v), Bindings.StreetLightReachText);
            V("neon", "road pool decal × (1 = source)", 0f, 1.5f, 0.05f, () => Bindings.RoadPool(lamps), v => Bindings.SetRoadPool(lamps, v), Bindings.RoadPoolText);
            V("neon", "light shaft decal × (1 = source)", 0f, 1.5f, 0.05f, () => Bindings.LightShaft(lamps), v => Bindings.SetLightShaft(lamps, v), Bindings.LightShaftText);
            V("neon", "baked city light ×", 0f, 6f, 0.05f, Bindings.BakedLight, Bindings.SetBakedLight, Bindings.BakedLightText);
            V("neon", "window bounce × (1 = physical)", 0f, 80f, 1f, () => Bindings.WindowBounce(wb()), v => Bindings.SetWindowBounce(wb(), v), Bindings.WindowBounceText);
            Absent("neon", "light cones ×", 0f, 3f, 0.05f, "coneI");
            // A delegate to PostFX, not its result. Every bloom and exposure getter or setter
            // below calls PostFX again when it runs, so these rows follow whatever it returns at
            // that moment rather than what it returned during Build.
            System.Func<SwingPostFX> fx = PostFX;
            T("neon", "bloom", () => Bindings.BloomOn(fx()), v => Bindings.SetBloomOn(fx(), v));
            Def(1f);
            V("neon", "bloom ×", 0f, 3f, 0.05f, () => Bindings.Bloom(fx()), v => Bindings.SetBloom(fx(), v), Bindings.BloomText);
            Def(0.45f);
            V("neon", "bloom threshold", 0.6f, 4f, 0.05f, () => Bindings.BloomThreshold(fx()), v => Bindings.SetBloomThreshold(fx(), v), Bindings.BloomThresholdText);
            Def(1.3f);
            V("neon", "bloom spread · passes", 1f, 4f, 1f, () => Bindings.BloomPasses(fx()), v => Bindings.SetBloomPasses(fx(), v), Bindings.BloomPassesText);
            Def(3f);
            // Exposure runs from 0.4 to 3 in steps of 0.05, with 1.35 written beside it, matching
            // the figure in its label.
            V("neon", "tonemap exposure (1.35 = source)", 0.4f, 3f, 0.05f, () => Bindings.Exposure(fx()), v => Bindings.SetExposure(fx(), v), Bindings.ExposureText);
            Def(1.35f);

            // ---- weather ----------------------------------------------------
            G("weather", "weather", SwingWeather.Names, Bindings.WeatherIndex, Bindings.SetWeatherIndex);
            R("wx");
            // Day length spans 0 to 120 in whole steps, with 24 written beside it. The weather
            // rows are each followed by an R call with a short tag.
            V("weather", "day length", 0f, 120f, 1f, Bindings.DayLength, Bindings.SetDayLength, Bindings.DayLengthText);
            Def(24f);
            R("day");
            V("weather", "time of day", 0f, 100f, 1f, Bindings.TimeOfDay, Bindings.SetTimeOfDay, Bindings.TimeOfDayText);
            R("tod");
            T("weather", "street reflections", Bindings.WeatherReflectionsOn, Bindings.SetWeatherReflectionsOn);

            // ---- water ------------------------------------------------------
            V("water", "wave height", 0f, 4f, 0.05f, Bindings.WaveHeight, Bindings.SetWaveHeight, Bindings.WaveHeightText);
            // Every water row follows the same three-call pattern: the row, a Def, then an R call
            // whose tag begins with "sea.".
            Def(0.8f);
            R("sea.h");
            V("water", "swell length", 6f, 150f, 1f, Bindings.SwellLength, Bindings.SetSwellLength, Bindings.SwellLengthText);
            Def(30f);
            R("sea.l");
            V("water", "choppiness", 0f, 1f, 0.05f, Bindings.Choppiness, Bindings.SetChoppiness, Bindings.ChoppinessText);
            Def(0.6f);
            R("sea.c");
            V("water", "wind direction", 0f, 355f, 5f, Bindings.WindDirection, Bindings.SetWindDirection, Bindings.WindDirectionText);
            Def(35f);
            R("sea.w");
            V("water", "wave speed", 0f, 3f, 0.05f, Bindings.WaveSpeed, Bindings.SetWaveSpeed, Bindings.WaveSpeedText);
            Def(1f);
            R("sea.s");
            V("water", "whitecaps", 0f, 1f, 0.05f, Bindings.Whitecaps, Bindings.SetWhitecaps, Bindings.WhitecapsText);
            Def(0.5f);
            R("sea.f");
            V("water", "ripples", 0f, 2f, 0.05f, Bindings.Ripples, Bindings.SetRipples, Bindings.RipplesText);
            Def(0.7f);
            R("sea.r");

            // ---- render -----------------------------------------------------
            V("render", "normals", 0f, 2f, 0.05f, Bindings.NormalsStrength, Bindings.SetNormalsStrength, Bindings.NormalsStrengthText);
            // The render rows use their own Bindings text functions. The street reflections toggle
            // here is a separate binding from the weather tab's toggle with the same label.
            Def(1f);
            V("render", "grime", 0f, 2f, 0.05f, Bindings.Grime, Bindings.SetGrime, Bindings.GrimeText);
            Def(1f);
            T("render", "street reflections", Bindings.RenderReflectionsOn, Bindings.SetRenderReflectionsOn);
            V("render", "far lamps", 0f, 3f, 0.05f, Bindings.FarLamps, Bindings.SetFarLamps, Bindings.FarLampsText);
            Def(1f);

            // ---- world ------------------------------------------------------
            T("world", "climb to space", Bindings.ClimbToSpaceOn, Bindings.SetClimbToSpaceOn);
            T("world", "boats", Bindings.BoatsOn, Bindings.SetBoatsOn);
            R("boats");
            // These two A rows call SpawnRipper and SpawnRazor, which are members of this class.
            A("world", "the ripper · 250 mph speedboat", "GO", SpawnRipper);
            A("world", "the razor · 250 mph supercar", "GO", SpawnRazor);
            // The five prop shove rows each span 0 to 4 in steps of 0.1 (41 positions). They pass
            // null formatters and have no Def call after them.
            V("world", "prop shove · punch", 0f, 4f, 0.1f, Bindings.PropShovePunch, Bindings.SetPropShovePunch, null);
            V("world", "prop shove · kick", 0f, 4f, 0.1f, Bindings.PropShoveKick, Bindings.SetPropShoveKick, null);
            V("world", "prop shove · bullet", 0f, 4f, 0.1f, Bindings.PropShoveBullet, Bindings.SetPropShoveBullet, null);
            V("world", "prop shove · bolt", 0f, 4f, 0.1f, Bindings.PropShoveBolt, Bindings.SetPropShoveBolt, null);
            V("world", "prop shove · cars", 0f, 4f, 0.1f, Bindings.PropShoveCars, Bindings.SetPropShoveCars, null);
            V("world", "light level · 1.0 = authored", 0.1f, 1.5f, 0.02f, Bindings.LightLevel, Bindings.SetLightLevel, Bindings.LightLevelText);
            V("world", "ambient fill · 1.0 = source exact", 1f, 6f, 0.1f, Bindings.AmbientFill, Bindings.SetAmbientFill, Bindings.AmbientFillText);
            V("world", "skyline reach · 1.0 = source exact", 1f, 4f, 0.1f, Bindings.SkylineReach, Bindings.SetSkylineReach, Bindings.SkylineReachText);
            // A second time-of-day row, with a step of 2, bound to this class's WorldTimeOfDay
            // members rather than to the Bindings pair used on the weather tab.
            V("world", "time of day", 0f, 100f, 2f, WorldTimeOfDay, SetWorldTimeOfDay, WorldTimeOfDayText);
            R("tod2");
            // Found once per Build. dir is shared by the enemies, enemy population, police, police
            // population and swat rows. civs serves only the pedestrian cameos row.
            SwingOpponentDirector dir = FindAnyObjectByType<SwingOpponentDirector>();
            SwingBystanders civs = FindAnyObjectByType<SwingBystanders>();
            V("world", "enemies", 0f, 1f, 1f, () => Bindings.EnemiesOn(dir), v => Bindings.SetEnemiesOn(dir, v), Bindings.EnemiesText);
            Move("enemies");
            V("world", "enemy population · lower PC", 0f, 30f, 1f, () => Bindings.EnemyPopulation(dir), v => Bindings.SetEnemyPopulation(dir, v), Bindings.EnemyPopulationText);
            Move("enemies");
            // Clears Backed on the enemy population row, the last one appended. The end-of-build
            // loop requires Backed, so this row never takes a dialed Default. It is the only row
            // this method marks that way.
            _rows[_rows.Count - 1].Backed = false;
            // Found once and captured by the formatter lambda, which adapts the two-argument
            // EnemyToughnessText to the single-argument form the row expects. This row passes
            // "game" as its group string although it sits among the world rows.
            SwingGunner gun = FindAnyObjectByType<SwingGunner>();
            V("game", "enemy toughness", 20f, 300f, 5f, Bindings.EnemyToughness, Bindings.SetEnemyToughness, v => Bindings.EnemyToughnessText(gun, v));
            Def(60f);
            Move("enemies");
            // The rival toggle's getter and setter both close over this one lookup, so a rival
            // spawned after Build is not reached through them.
            SwingRival rival = FindAnyObjectByType<SwingRival>();
            T("world", "rival (blue)", () => Bindings.RivalOn(rival), v => Bindings.SetRivalOn(rival, v));
            Def(1f);
            Move("enemies");
            T("world", "police", () => Bindings.PoliceOn(dir), v => Bindings.SetPoliceOn(dir, v));
            Def(1f);
            Move("police");
            V("world", "police population · lower PC", 0f, 15f, 1f, () => Bindings.PolicePopulation(dir), v => Bindings.SetPolicePopulation(dir, v), Bindings.PolicePopulationText);
            Move("police");
            // The swat toggle passes "police" as its group string, though it is written among the
            // world rows.
            T("police", "swat", () => Bindings.SwatOn(dir), v => Bindings.SetSwatOn(dir, v));
            Def(1f);
            V("world", "pedestrian cameos · quiet → busy corners", 0f, 240f, 1f, () => Bindings.PedestrianCameos(civs), v => Bindings.SetPedestrianCameos(civs, v), Bindings.PedestrianCameosText);
            // Wrecks kept spans 0 to 150 in steps of 5, which gives 31 positions, and is followed
            // by Move("perf").
            V("world", "wrecks kept · 0 → 150", 0f, 150f, 5f, Bindings.WrecksKept, Bindings.SetWrecksKept, Bindings.WrecksKeptText);
            Move("perf");
            Absent("world", "respawn crowd", 0f, 1f, 1f, "respawnOpponents");
            Move("enemies");
            // Each tab's reset is its own A row labelled "this tab", one for each of the enemies,
            // police, world, health, morality, army and hybrid groups. Each calls a separate Reset
            // method.
            A("enemies", "this tab", "RESET TAB", ResetEnemiesTab);
            A("police", "this tab", "RESET TAB", ResetPoliceTab);
            A("world", "city map · M", "OPEN MAP", OpenCityMap);
            A("world", "all settings", "EXPORT", Export);
            A("world", "this tab", "RESET TAB", ResetWorldTab);
            // The world tab also holds the whole-menu actions: opening the map, exporting all
            // settings, and resetting everything.
            A("world", "everything", "RESET ALL", ResetEverything);

            // ---- health -----------------------------------------------------
            V("health", "with powers", 1f, 30f, 1f, Bindings.PowersHealth, Bindings.SetPowersHealth, Bindings.PowersHealthText);
            // Health with powers spans 1 to 30 in whole steps. Health without powers spans 1 to 10
            // in halves.
            Def(6f);
            V("health", "no powers", 1f, 10f, 0.5f, Bindings.PlainHealth, Bindings.SetPlainHealth, Bindings.PlainHealthText);
            Def(3f);
            T("health", "can't die with powers (for testing)", Bindings.GodModeOn, Bindings.SetGodModeOn);
            Def(0f);
            // DieNow and ResetHealthTab are members of this class, reached through A rows in the
            // health group.
            A("health", "die now, to try the checkpoint", "DIE", DieNow);
            A("health", "this tab", "RESET TAB", ResetHealthTab);

            // ---- morality ---------------------------------------------------
            V("morality", "H · what harm costs", 0f, 50f, 1f, Bindings.HarmCost, Bindings.SetHarmCost, null);
            Def(15f);
            // The morality weight rows pass null formatters. The f and i factor rows below span 0
            // to 1 in steps of 0.01, which gives 101 positions each.
            V("morality", "G · what help earns", 0f, 50f, 1f, Bindings.HelpEarns, Bindings.SetHelpEarns, null);
            Def(10f);
            V("morality", "f · someone defenceless", 0f, 1f, 0.01f, Bindings.DefencelessFactor, Bindings.SetDefencelessFactor, null);
            Def(0f);
            V("morality", "f · a crook fighting him", 0f, 1f, 0.01f, Bindings.CrookFightingFactor, Bindings.SetCrookFightingFactor, null);
            Def(1f);
            V("morality", "f · a crook fleeing or down", 0f, 1f, 0.01f, Bindings.CrookFleeingFactor, Bindings.SetCrookFleeingFactor, null);
            Def(0.67f);
            V("morality", "f · a cop", 0f, 1f, 0.01f, Bindings.CopFactor, Bindings.SetCopFactor, null);
            Def(0.2f);
            V("morality", "i · one vehicle hit, he braked", 0f, 1f, 0.01f, Bindings.VehicleHitFactor, Bindings.SetVehicleHitFactor, null);
            Def(0.33f);
            V("morality", "i · more than one within (s): back to 1", 0f, 120f, 1f, Bindings.VehicleHitWindow, Bindings.SetVehicleHitWindow, null);
            Def(30f);
            V("morality", "side changes at ±", 15f, 70f, 1f, Bindings.SideThreshold, Bindings.SetSideThreshold, null);
            Def(40f);
            V("morality", "name · k, per point of the meter seen", 0f, 20f, 0.5f, Bindings.NameK, Bindings.SetNameK, null);
            Def(5f);
            V("morality", "name · witnesses for all of it", 1f, 6f, 1f, Bindings.NameWitnesses, Bindings.SetNameWitnesses, null);
            Def(3f);
            V("morality", "witness · sees from (m)", 10f, 120f, 5f, Bindings.WitnessRange, Bindings.SetWitnessRange, null);
            Def(45f);
            V("morality", "witness · calls it in after (s)", 0f, 10f, 0.5f, Bindings.WitnessCallDelay, Bindings.SetWitnessCallDelay, null);
            Def(2.5f);
            T("morality", "crowd · reacts to his name", Bindings.CrowdReactsOn, Bindings.SetCrowdReactsOn);
            Def(1f);
            V("morality", "crowd · his name is everywhere at level", 2f, 20f, 1f, Bindings.CrowdFameLevel, Bindings.SetCrowdFameLevel, null);
            Def(6f);
            V("morality", "crowd · notices him from (m)", 10f, 80f, 5f, Bindings.CrowdNoticeRange, Bindings.SetCrowdNoticeRange, null);
            Def(35f);
            V("morality", "crowd · most walking up to him", 0f, 20f, 1f, Bindings.CrowdMaxApproach, Bindings.SetCrowdMaxApproach, null);
            Def(6f);
            V("morality", "crowd · his name, for testing (0: his own)", 0f, 1f, 0.05f, Bindings.CrowdTestName, Bindings.SetCrowdTestName, null);
            Def(0f);
            // Marks the crowd test name row as Unsaved, so the end-of-build loop skips it. Like
            // the other last-row edits, it must follow its own V and Def calls directly.
            _rows[_rows.Count - 1].Unsaved = true;
            V("morality", "question · swing against his side", 5f, 100f, 1f, Bindings.QuestionSwing, Bindings.SetQuestionSwing, null);
            Def(25f);
            V("morality", "question · at least apart (s of play)", 0f, 600f, 10f, Bindings.QuestionGap, Bindings.SetQuestionGap, null);
            Def(180f);
            V("morality", "question · after the deed (s)", 0f, 10f, 0.1f, Bindings.QuestionDelay, Bindings.SetQuestionDelay, null);
            Def(1.5f);
            T("morality", "street crimes in story", Bindings.StoryCrimesOn, Bindings.SetStoryCrimesOn);
            Def(1f);
            V("morality", "set the meter", -100f, 100f, 1f, Bindings.MeterValue, Bindings.SetMeterValue, Bindings.MeterText);
            Def(0f);
            // The meter row, spanning -100 to 100, is the third row in this method marked Unsaved,
            // after the hero/villain record and the crowd test name.
            _rows[_rows.Count - 1].Unsaved = true;
            // The four ASK NOW rows each call a different member of this class and have no Def or
            // other follow-up call.
            A("morality", "the question · he killed, in full", "ASK NOW", AskKilled);
            A("morality", "the question · he hurt someone, in full", "ASK NOW", AskHurt);
            A("morality", "the question · he saved someone, in full", "ASK NOW", AskSaved);
            A("morality", "the question · the short one", "ASK NOW", AskShort);
            A("morality", "this tab", "RESET TAB", ResetMoralityTab);

            // ---- army -------------------------------------------------------
            V("army", "arrangement (restage for all)", 0f, 4f, 1f, Bindings.ArmyArrangement, Bindings.SetArmyArrangement, Bindings.ArmyArrangementText);
            // The army rows use ArmyDef, which also takes a key string and a third text. Rows
            // whose label ends "(next retry)" pass "next retry" there, most others pass "live",
            // and the arrangement row passes a longer text.
            ArmyDef("arrangement", 0f, "men at once and the stand-ins live, the rest next retry");
            A("army", "stand the army again", "RESTAGE THE YARD", ArmyRestage);
            // Sets ActFn on the restage row just appended, following the same last-row rule as the
            // recording rows.
            _rows[_rows.Count - 1].ActFn = Bindings.RestageLabel;
            // Formatted with Whole, so a value of 16 shows as "16". The army count rows that
            // follow use the same helper.
            V("army", "real men at once", 4f, 94f, 1f, Bindings.ArmyMenAtOnce, Bindings.SetArmyMenAtOnce, Whole);
            ArmyDef("menAtOnce", 16f, "live");
            V("army", "more under a threat", 0f, 20f, 1f, Bindings.ArmyThreatMore, Bindings.SetArmyThreatMore, Bindings.ArmyThreatMoreText);
            ArmyDef("threatMore", 6f, "live");
            V("army", "how many to kill in all (next retry)", 20f, 94f, 1f, Bindings.ArmyToKill, Bindings.SetArmyToKill, Whole);
            ArmyDef("toKill", 94f, "next retry");
            T("army", "stand-in figures", Bindings.ArmyStandIns, Bindings.SetArmyStandIns);
            ArmyDef("standIns", 1f, "live");
            V("army", "far soldiers", 1f, 2f, 1f, Bindings.ArmyFarSoldiers, Bindings.SetArmyFarSoldiers, Bindings.ArmyFarSoldiersText);
            ArmyDef("farSoldiers", 2f, "live");
            V("army", "bodies in the pool (next retry)", 30f, 94f, 2f, Bindings.ArmyPool, Bindings.SetArmyPool, Whole);
            ArmyDef("pool", 30f, "next retry");
            // Both body-lying rows format with SwingArmyOptions.SecondsText, a static member of
            // another class, and span 2 to 120 in steps of 2.
            V("army", "a body lies · in his view", 2f, 120f, 2f, Bindings.ArmyBodySeen, Bindings.SetArmyBodySeen, SwingArmyOptions.SecondsText);
            ArmyDef("bodySeen", 12f, "live");
            V("army", "a body lies · out of his view", 2f, 120f, 2f, Bindings.ArmyBodyUnseen, Bindings.SetArmyBodyUnseen, SwingArmyOptions.SecondsText);
            ArmyDef("bodyUnseen", 4f, "live");
            V("army", "trucks (next retry)", 0f, 4f, 1f, Bindings.ArmyTrucks, Bindings.SetArmyTrucks, Whole);
            ArmyDef("trucks", 4f, "next retry");
            V("army", "truck headlights lit", 0f, 8f, 1f, Bindings.ArmyTruckLamps, Bindings.SetArmyTruckLamps, Bindings.ArmyTruckLampsText);
            ArmyDef("truckLamps", 6f, "live");
            V("army", "helicopters", 0f, 2f, 1f, Bindings.ArmyHelis, Bindings.SetArmyHelis, Whole);
            ArmyDef("helis", 2f, "live");
            V("army", "rifles firing at once", 1f, 30f, 1f, Bindings.ArmyRifles, Bindings.SetArmyRifles, Whole);
            ArmyDef("rifles", 6f, "live");
            T("army", "gun torches", Bindings.ArmyTorches, Bindings.SetArmyTorches);
            ArmyDef("torches", 1f, "live");
            G("army", "the men's shadows", SwingArmyOptions.ShadowNames, Bindings.ArmyManShadows, Bindings.SetArmyManShadows);
            ArmyDef("manShadows", 1f, "live");
            V("army", "yard lamps lit", 0f, 8f, 1f, Bindings.ArmyYardLamps, Bindings.SetArmyYardLamps, Whole);
            ArmyDef("yardLamps", 6f, "live");
            V("army", "yard lamps with shadows", 0f, 4f, 1f, Bindings.ArmyYardLampShadows, Bindings.SetArmyYardLampShadows, Whole);
            ArmyDef("yardLampShadows", 1f, "live");
            T("army", "tower searchlights", Bindings.ArmySearchlights, Bindings.SetArmySearchlights);
            ArmyDef("searchlights", 1f, "live");
            V("army", "view distance", 100f, 1200f, 20f, Bindings.ArmyViewFar, Bindings.SetArmyViewFar, Bindings.ArmyViewFarText);
            ArmyDef("viewFar", 300f, "live");
            V("army", "shadow distance", 0f, 200f, 5f, Bindings.ArmyViewShadow, Bindings.SetArmyViewShadow, Bindings.ArmyViewShadowText);
            ArmyDef("viewShadow", 60f, "live");
            // The cascade choices are the literal strings "1", "2" and "4", given inline in that
            // order.
            G("army", "the moon's shadow cascades", new string[] { "1", "2", "4" }, Bindings.ArmyCascades, Bindings.SetArmyCascades);
            ArmyDef("cascades", 1f, "live");
            T("army", "rooms behind the walls hidden", Bindings.ArmyHideRooms, Bindings.SetArmyHideRooms);
            ArmyDef("hideRooms", 1f, "live");
            T("army", "city cars' headlights out", Bindings.ArmyCarLampsOut, Bindings.SetArmyCarLampsOut);
            ArmyDef("carLampsOut", 1f, "live");
            T("army", "city cars not drawn", Bindings.ArmyCarsHidden, Bindings.SetArmyCarsHidden);
            ArmyDef("carsHidden", 1f, "live");
            T("army", "the inside shut and off", Bindings.ArmyInsideShut, Bindings.SetArmyInsideShut);
            ArmyDef("insideShut", 1f, "live");
            T("army", "the bridge shut", Bindings.ArmyBridgeShut, Bindings.SetArmyBridgeShut);
            ArmyDef("bridgeShut", 1f, "live");
            A("army", "this tab", "RESET TAB", ResetArmyTab);

            // ---- hybrid -----------------------------------------------------
            T("hybrid", "first walk's fish", Bindings.HybridFish, Bindings.SetHybridFish);
            // The hybrid toggles are followed by Def like the sliders. Every hybrid slider formats
            // with Pct.
            Def(1f);
            T("hybrid", "spot lights off the walkway", Bindings.HybridSpotLights, Bindings.SetHybridSpotLights);
            Def(1f);
            T("hybrid", "shafts of light from above", Bindings.HybridShafts, Bindings.SetHybridShafts);
            Def(1f);
            V("hybrid", "floodlight pools on the reef", 0f, 1.5f, 0.05f, Bindings.HybridFloodPools, Bindings.SetHybridFloodPools, Pct);
            Def(0.3f);
            V("hybrid", "light pattern over the room", 0f, 3f, 0.05f, Bindings.HybridPattern, Bindings.SetHybridPattern, Pct);
            Def(0.4f);
            V("hybrid", "pattern painted on the reef", 0f, 1f, 0.05f, Bindings.HybridReefPattern, Bindings.SetHybridReefPattern, Pct);
            Def(0.75f);
            // With Pct, the lowest value of water brightness, 0.3, shows as "30%", and 0.8 shows
            // as "80%".
            V("hybrid", "water brightness", 0.3f, 1.3f, 0.05f, Bindings.HybridWaterBrightness, Bindings.SetHybridWaterBrightness, Pct);
            Def(0.8f);
            V("hybrid", "lightning flash", 0f, 1f, 0.05f, Bindings.HybridLightning, Bindings.SetHybridLightning, Pct);
            Def(0.75f);
            A("hybrid", "this tab", "RESET TAB", ResetHybridTab);

            // Runs after every row above has been appended and before the dialed-default loop. The
            // loop therefore covers whatever _rows holds once BuildReal returns.
            BuildReal();
            foreach (Row row in _rows)
            {
                // A row takes a dialed value only if it is Backed, not Unsaved and not an Act row.
                // Because && short-circuits, the lookup string is built and TryGet called only for
                // rows that pass the first three tests.
                if (row.Backed && !row.Unsaved && row.Type != RowType.Act
                    && SwingSettingsDialed.TryGet(row.Group + "." + row.Key, out float dialed))
                {
                    // When the lookup succeeds, the dialed value becomes Default and Dialed is
                    // set. When it fails, both are left as the row was built.
                    row.Default = dialed;
                    row.Dialed = true;
                }
            }
            // Raised only for the length of LoadPrefs and lowered right after it, so anything that
            // reads it during the prefs load sees true.
            _armyQuiet = true;
            LoadPrefs();
            _armyQuiet = false;
            // Runs only after LoadPrefs has finished and _armyQuiet is down again.
            RealAfterLoad();
            // The bank's own rows, over the same statics, load after the console's rows.
            Bank();
            // The last step of Build, after Bank has run.
            SaySaved();
        }
    }
}
