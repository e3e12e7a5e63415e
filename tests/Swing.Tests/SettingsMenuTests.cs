using System;
using System.IO;
using Swing.UnityPort;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Swing.Tests
{
    /// <summary>The settings screen, the map and the pause menu, driven by scripted input from the start.</summary>
    public class SettingsMenuTests : Scene
    {
        /// <summary>The saves these tests make, taken away again after each so no other test sees them.</summary>
        static readonly string[] Saved =
        {
            "real.mouse sensitivity", "real.vibration", "real.quality", "game.render scale · 1.0 = full",
            "perf.shadow distance", "real.screen mode", "real.resolution w", "real.resolution h", "display.speedometer",
            "weather.day length", "Settings.indoor running speed", "Settings.get-in animation", "Settings.swing crowd most",
            "Settings.streetlamps · glow outdoors/hall",
        };

        /// <summary>Runs the test, then puts back the statics and saves it touched.</summary>
        static void Restoring(Action body)
        {
            try { body(); }
            finally
            {
                Host.Reset();
                SwingPauseMenu.Resume();
                foreach (var k in Saved) PlayerPrefs.DeleteKey("swingCfg." + k);
                PlayerPrefs.Save();
                SwingInput.MouseScale = 1f;
                SwingRumble.Enabled = true;
                SwingRadar.SpeedoShown = true;
                SwingRenderPath.RenderScale = 1f;
                SwingRenderPath.ShadowFar = 500f;
                Screen.SetResolution(1280, 720, FullScreenMode.Windowed);
                SwingPlayerMotor.IndoorPace = 10.5f;
                SwingCarEntryAnimation.UseAnimation = true;
                SwingSeatedBodies.Most = 12;
                SwingStreetLamps.FarGlow = 1f;
                SwingWeather.Time = 66f;
            }
        }

        static void Boot() { Host.Boot(typeof(SwingWorldSession).Assembly); Frames(2); }

        /// <summary>Presses each key on its own frame, one after the other, then runs two more frames.</summary>
        static void Keys(params string[] keys)
        {
            int f = Host.Frame + 1;
            foreach (var k in keys) { ScriptedInput.Add(f, "key press " + k); f += 2; }
            Frames(keys.Length * 2 + 2);
        }

        [Fact]
        public void EscapeOpensItAChangeIsSavedAndAppliedAtTheNextStart()
        {
            Restoring(() =>
            {
                SwingInput.MouseScale = 1f;
                Boot();
                Keys("Escape");
                Assert.True(SwingSettingsMenu.IsOpen);
                // Down to CONTROLS, into its rows: mouse sensitivity is the first.
                Keys("DownArrow", "Enter", "RightArrow");
                Assert.Equal(1.05f, SwingInput.MouseScale, 3);
                Assert.Equal(105f, PlayerPrefs.GetFloat("swingCfg.real.mouse sensitivity"));
                // Back leaves the rows first, then closes.
                Keys("Backspace");
                Assert.True(SwingSettingsMenu.IsOpen);
                Keys("Backspace");
                Assert.False(SwingSettingsMenu.IsOpen);

                // It is in the saves' file, and a new start (the static back at its default) applies it.
                Host.Shutdown();
                Assert.Contains("swingCfg.real.mouse sensitivity\t105",
                    File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt")));
                Host.Reset();
                SwingInput.MouseScale = 1f;
                Boot();
                Assert.Equal(1.05f, SwingInput.MouseScale, 3);
            });
        }

        [Fact]
        public void TheBanksRowsWriteTheirStaticsAndHoldAtTheNextStart()
        {
            Restoring(() =>
            {
                Boot();
                var bank = SwingSettingsMenu.Instance.transform.Find("Settings");
                Assert.False(bank.gameObject.activeSelf);
                // A slider writes its static, saves it under the bank's name and shows it in its words.
                var pace = bank.Find("indoor running speed");
                pace.GetComponent<UnityEngine.UI.Slider>().value = 6f;
                Assert.Equal(6f, SwingPlayerMotor.IndoorPace);
                Assert.Equal(6f, PlayerPrefs.GetFloat("swingCfg.Settings.indoor running speed"));
                Assert.EndsWith("6.0 m/s  ·  in the apartment tower", pace.GetComponent<UnityEngine.UI.Text>().text);
                // A switch saves 0 for off; a whole-number static moves in whole steps.
                bank.Find("get-in animation").GetComponent<UnityEngine.UI.Toggle>().isOn = false;
                Assert.False(SwingCarEntryAnimation.UseAnimation);
                Assert.Equal(0f, PlayerPrefs.GetFloat("swingCfg.Settings.get-in animation", 1f));
                bank.Find("swing crowd most").GetComponent<UnityEngine.UI.Slider>().value = 7.6f;
                Assert.Equal(8, SwingSeatedBodies.Most);

                // The next start puts them back, over the console row's dialed 10.5 for the same static.
                Host.Shutdown();
                Host.Reset();
                SwingPlayerMotor.IndoorPace = 10.5f;
                SwingCarEntryAnimation.UseAnimation = true;
                SwingSeatedBodies.Most = 12;
                Boot();
                Assert.Equal(6f, SwingPlayerMotor.IndoorPace);
                Assert.False(SwingCarEntryAnimation.UseAnimation);
                Assert.Equal(8, SwingSeatedBodies.Most);
            });
        }

        [Fact]
        public void TheBanksLampGlowRowDimsTheStreetLampsAtNight()
        {
            Restoring(() =>
            {
                // Into play (the title screen holds its own hour), then to 01:40.
                Boot();
                Keys("Enter");
                SwingWeather.Time = 5f;
                Frames(2);
                var heads = GameObject.Find("Street Lamp Heads").GetComponent<MeshRenderer>().sharedMaterial;
                Assert.Equal(2f, heads.GetColor("_EmissionColor").r, 3);
                // Its label holds a slash, so the row is picked by name rather than by path.
                foreach (Transform row in SwingSettingsMenu.Instance.transform.Find("Settings"))
                    if (row.name == "streetlamps · glow outdoors/hall") row.GetComponent<UnityEngine.UI.Slider>().value = 0f;
                Frames(2);
                Assert.Equal(0f, heads.GetColor("_EmissionColor").r);
            });
        }

        [Fact]
        public void StartOpensItAndThePadMovesThroughTabsAndRows()
        {
            Restoring(() =>
            {
                Boot();
                int f = Host.Frame + 1;
                ScriptedInput.Add(f, "pad button start press");
                Frames(2);
                Assert.True(SwingSettingsMenu.IsOpen);
                // RB steps to the next tab (CONTROLS), A goes into its rows, right on the pad turns vibration...
                f = Host.Frame + 1;
                ScriptedInput.Add(f, "pad button rightshoulder press");
                ScriptedInput.Add(f + 2, "pad button south press");
                // ... down three rows to vibration, then left turns it off.
                ScriptedInput.Add(f + 4, "pad button dpaddown press");
                ScriptedInput.Add(f + 6, "pad button dpaddown press");
                ScriptedInput.Add(f + 8, "pad button dpaddown press");
                ScriptedInput.Add(f + 10, "pad button dpadleft press");
                Frames(14);
                Assert.False(SwingRumble.Enabled);
                Assert.Equal(0f, PlayerPrefs.GetFloat("swingCfg.real.vibration", 1f));
            });
        }

        [Fact]
        public void TheQualityAndResolutionRowsReachTheEngine()
        {
            Restoring(() =>
            {
                Boot();
                // GRAPHICS: screen mode, resolution, brightness, vsync, frame limit, quality.
                Keys("Escape", "DownArrow", "DownArrow", "Enter");
                Keys("DownArrow", "DownArrow", "DownArrow", "DownArrow", "DownArrow", "LeftArrow");
                // High to Medium: render scale 0.85 and shadows to 250 m, handed to the engine.
                Assert.Equal(0.85f, ScalableBufferManager.widthScaleFactor, 3);
                Assert.Equal(250f, QualitySettings.shadowDistance, 1);

                // The resolution row waits for its press, then asks whether to keep the new size.
                Keys("UpArrow", "UpArrow", "UpArrow", "UpArrow", "RightArrow");
                Assert.Equal(1280, Screen.width);
                Keys("Enter");
                Assert.Equal(1920, Screen.width);
                Keys("Enter");
                Assert.Equal(1920, PlayerPrefs.GetInt("swingCfg.real.resolution w"));
            });
        }

        [Fact]
        public void TheMapPinsAWaypointRoutesToItAndFastTravelsThere()
        {
            Restoring(() =>
            {
                SwingWaypoint.Clear();
                Boot();
                Keys("M");
                Assert.True(SwingSettingsMenu.MapShowing);
                // The subway the city laid: its stations in the legend, and the sidewalk open over each entrance.
                Assert.True(SwingSubway.Origins.Count > 1);
                Assert.Contains(Host.Drawn, d => d.text == "TRANSIT  /  " + SwingSubway.Origins.Count + " STATIONS");
                var hole = SwingSubway.Holes[0];
                Assert.True(Physics.Raycast(new Vector3((hole.x0 + hole.x1) * 0.5f, 20f, (hole.z0 + hole.z1) * 0.5f) / 6.76f, Vector3.down, out var hit));
                Assert.True(hit.point.y < SwingCityBoxes.SidewalkTop / 6.76f - 0.1f);
                // LOCATIONS, then TIMES SQUARE: pinned, with a route to it.
                int f = Host.Frame + 1;
                ScriptedInput.Add(f, "mouse move 700 40");
                ScriptedInput.Add(f + 1, "mouse click 700 40");
                ScriptedInput.Add(f + 4, "mouse move 700 198");
                ScriptedInput.Add(f + 5, "mouse click 700 198");
                Frames(10);
                Assert.True(SwingWaypoint.Active);
                Vector2 pin = SwingWaypoint.Target / 6.76f;
                Assert.True(SwingRoute.Count > 1);
                // The travel key puts him there, on the street, and shuts the map.
                Keys("Enter");
                var motor = UnityEngine.Object.FindAnyObjectByType<SwingPlayerMotor>();
                Assert.Equal(pin.x, motor.transform.position.x, 0);
                Assert.Equal(pin.y, motor.transform.position.z, 0);
                Assert.Equal(SwingCityBoxes.StreetSurfaceHeightAt(pin.x * 6.76f, pin.y * 6.76f) / 6.76f, motor.transform.position.y, 0);
                Assert.False(SwingSettingsMenu.MapShowing);
                Assert.False(SwingWaypoint.Active);
                // Refused, with the reason, on the water and with nobody to move.
                Assert.False(SwingFastTravel.To(motor, 0f, 1e6f, out string why));
                Assert.Equal("that's the water", why);
                Assert.False(SwingFastTravel.ToSpot(null, Vector3.zero, out why));
                Assert.Equal("nobody to move", why);
            });
        }

        [Fact]
        public void InPlayTheHudRowHidesTheSpeedometerAndResetGoesToDialedDefaults()
        {
            Restoring(() =>
            {
                Boot();
                ScriptedInput.Add(10, "mouse click 100 255");   // SANDBOX
                Frames(200);
                Assert.Contains(Host.Drawn, d => d.text.EndsWith("KM/H"));
                // HUD is the fifth tab in play; the speedometer its eighth row.
                Keys("Escape", "DownArrow", "DownArrow", "DownArrow", "DownArrow", "Enter");
                Keys("DownArrow", "DownArrow", "DownArrow", "DownArrow", "DownArrow", "DownArrow", "DownArrow", "LeftArrow");
                Keys("Backspace", "Backspace");
                Assert.False(SwingSettingsMenu.IsOpen);
                Assert.False(SwingRadar.SpeedoShown);
                Assert.DoesNotContain(Host.Drawn, d => d.text.EndsWith("KM/H"));

                // SANDBOX's day length moved, then R and Yes: back on its dialed default (52, not
                // the row's own 24), and nothing saved for it.
                Keys("Escape", "DownArrow", "Enter", "DownArrow", "RightArrow");
                Assert.Equal(53f, SwingWeather.DayMinutes);
                Keys("R", "LeftArrow", "Enter");
                Assert.Equal(52f, SwingWeather.DayMinutes);
                Assert.False(PlayerPrefs.HasKey("swingCfg.weather.day length"));
            });
        }

        [Fact]
        public void SandboxsTimeOfDayRowReadsTheClockTheWorldIsOn()
        {
            Restoring(() =>
            {
                Boot();
                Keys("Enter");
                Frames(200);
                // SANDBOX's tab in play: its first row, at 42, reads noon, as the sky and the lamps (SwingTimeOfDay.HourAt) have it.
                Keys("Escape", "DownArrow", "Enter");
                SwingWeather.Time = 42f;
                Frames(2);
                Assert.Contains(Host.Drawn, d => d.text == "12:00");
            });
        }

        [Fact]
        public void ThePauseMenuStopsTimeAndBackStepsOutOfItOneLevelAtATime()
        {
            Restoring(() =>
            {
                Boot();
                // Into play: SANDBOX from the title screen.
                Keys("Enter");
                Assert.False(SwingPauseMenu.TakesEscape);
                SwingPauseMenu.Escape();
                Assert.True(SwingPauseMenu.Up);
                Assert.Equal(0f, Time.timeScale);
                // Its SETTINGS, then back from their tab list: that closes the settings alone.
                Keys("DownArrow", "Enter");
                Assert.True(SwingSettingsMenu.IsOpen);
                Keys("Backspace");
                Assert.False(SwingSettingsMenu.IsOpen);
                Assert.True(SwingPauseMenu.Up);
                // While it is up, Escape is its own and closes it.
                Keys("Escape");
                Assert.False(SwingPauseMenu.Up);
                Assert.False(SwingSettingsMenu.IsOpen);
                Assert.Equal(1f, Time.timeScale);
                Assert.False(SwingMissionMenu.Retry(out _, out string why));
                Assert.NotEqual("", why);
            });
        }

        [Fact]
        public void TheDamIsPinnedItsRouteIsDrawnAndFastTravelTakesHimToTheBridge()
        {
            Restoring(() =>
            {
                SwingWaypoint.Clear();
                Boot();
                Keys("M");
                // LOCATIONS, then THE DAM: drawing its dashed route once hung the map for good.
                int f = Host.Frame + 1;
                ScriptedInput.Add(f, "mouse move 700 40");
                ScriptedInput.Add(f + 1, "mouse click 700 40");
                ScriptedInput.Add(f + 4, "mouse move 700 268");
                ScriptedInput.Add(f + 5, "mouse click 700 268");
                Assert.True(System.Threading.Tasks.Task.Run(() => Frames(10)).Wait(TimeSpan.FromSeconds(60)), "the map hung");
                Assert.Equal("the dam", SwingWaypoint.Label);
                Assert.True(SwingRoute.Count > 1);
                Assert.Equal(SwingWaypoint.Target, SwingRoute.At(SwingRoute.Count - 1));
                Keys("Enter");
                var motor = UnityEngine.Object.FindAnyObjectByType<SwingPlayerMotor>();
                Assert.True(Vector3.Distance(SwingDam.BridgeCityEnd, motor.transform.position) < 0.5f);
                Assert.False(SwingSettingsMenu.MapShowing);
            });
        }

        [Fact]
        public void AGreyedRowAndARowTheRoomHoldsRefuseAChangeAndSayWhy()
        {
            using var rooms = new Swing.Stubs.RoomServer(0, 4);
            rooms.Start();
            Restoring(() =>
            {
                try
                {
                    PlayerPrefs.SetString(SwingNet.ServerKey, "localhost:" + rooms.Port);
                    Boot();
                    // Greyed as the editor greys it (this build isn't one): GRAPHICS' screen mode keeps its mode.
                    var menu = SwingSettingsMenu.Instance;
                    var row = typeof(SwingSettingsMenu).GetField("_rScreen", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(menu);
                    row.GetType().GetField("Greyed").SetValue(row, (Func<string>)(() => "Works in the built game"));
                    Keys("Escape", "DownArrow", "DownArrow", "Enter", "RightArrow", "Enter");
                    Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
                    Assert.False(PlayerPrefs.HasKey("swingCfg.real.screen mode"));
                    Assert.Contains(Host.Drawn, d => d.text == "WORKS IN THE BUILT GAME");
                    Keys("Backspace", "Backspace");

                    // In a room, GAME's kill cam is the room's: left leaves it, and its save, alone.
                    SwingNet.Knock("K6", true);
                    for (int i = 0; i < 600 && !SwingNet.Inside; i++) { Frames(1); System.Threading.Thread.Sleep(2); }
                    SwingNet.Entered();
                    Assert.True(SwingNet.InRoom);
                    float was = PlayerPrefs.GetFloat("swingCfg.game.kill cam", -1f);
                    Keys("Escape", "Enter", "DownArrow", "LeftArrow");
                    Assert.Equal(was, PlayerPrefs.GetFloat("swingCfg.game.kill cam", -1f));
                    Assert.Equal(2, SwingBulletCam.Mode);
                    Assert.Contains(Host.Drawn, d => d.text == "OFF IN A ROOM");
                }
                finally { SwingNet.Leave(); PlayerPrefs.DeleteKey(SwingNet.ServerKey); }
            });
        }
    }
}
