/*
 * Drives the dam story through the headless host. Each test boots the game, starts a SwingStoryDam
 * step (the crossing or the fight in the air), schedules keys and mouse at set frames, and judges
 * the outcome from drawn text and scene objects. Sandbox boots into play with the hero side saved,
 * and Stand teleports him and turns both body and camera. Burn locks a chopper and holds a power
 * on it, and FlyOff takes him out of that hover. Tests that start the story end it, and delete the
 * saved side in finally, so a failed assertion leaves neither running nor saved for the next test.
 */
using System.Linq;
using Swing.UnityPort;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Swing.Tests
{
    public class StoryDamTests : Scene
    {
        /// <summary>The game past the title into the sandbox, the opening's side chosen; the street's
        /// crooks held still (the fights' tests have them).</summary>
        static SwingPlayerMotor Sandbox()
        {
            // The dam waits on the opening's choice (StoryTests shows the refusal), so a side is
            // written to prefs before boot.
            PlayerPrefs.SetInt(SwingStoryOpening.PathKey, SwingStoryOpening.Hero);
            Host.Boot(typeof(SwingWorldSession).Assembly);
            // The click on frame 10 at (100, 255) is the same one StoryTests labels SANDBOX, and
            // the 200 frames carry him through the title into play.
            ScriptedInput.Add(10, "mouse click 100 255");
            Frames(200);
            // Disabling the live director's component stops the street's opponents, so only the
            // dam's own actors act on him.
            SwingOpponentDirector.Live.enabled = false;
            return Object.FindAnyObjectByType<SwingPlayerMotor>();
        }

        /// <summary>Puts him at a spot facing yaw, the camera looking that way.</summary>
        static void Stand(SwingPlayerMotor m, Vector3 at, float yaw)
        {
            // ToSpot must accept the move; the out value is not needed.
            Assert.True(SwingFastTravel.ToSpot(m, at, out _));
            m.FaceYaw(yaw);
            // The rig is snapped to the same yaw with level pitch, so that view and body agree
            // before any input is scripted.
            Object.FindAnyObjectByType<SwingCameraRig>().SnapLook(yaw, 0f);
        }

        [Fact]
        public void TheCrossingLeadsToTheChamberWhoseButtonPlaysTheSignalThenTheFightInTheAir()
        {
            var m = Sandbox();
            try
            {
                // Begin returns true when the step starts; two frames later the crossing has
                // placed him at the bridge's city end, within 0.1 of it.
                Assert.True(SwingStoryDam.Begin(SwingStoryDam.Cross));
                Frames(2);
                Assert.True((m.transform.position - SwingDam.BridgeCityEnd).sqrMagnitude < 0.01f);
                // The crossing raises exactly twelve objects named as the dam's PA horns.
                Assert.Equal(12, Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Count(t => t.name == "PA horn (dam)"));
                Frames(60);
                // Sixty frames in, the bridge alert line must be among the drawn texts.
                Assert.Contains(Host.Drawn, d => d.text == "Unidentified on the bridge. All posts, eyes up.");
                // He runs the bridge's last stretch onto the island: the chamber's step.
                Vector3 over = (SwingDam.BridgeIslandEnd - SwingDam.BridgeCityEnd).normalized;
                // He is put 25 back along the bridge from the island end, facing yaw 270.
                Stand(m, SwingDam.BridgeIslandEnd - over * 25f, 270f);
                ScriptedInput.Add(Host.Frame + 1, "key down W");
                // W stays down until the core's button exists, which marks the chamber step as on;
                // the 300-frame cap ends the loop, and the asserts that follow catch a step that
                // never came.
                for (int i = 0; i < 300 && GameObject.Find("The core's button") == null; i++) Frames(1);
                ScriptedInput.Add(Host.Frame + 1, "key up W");
                Frames(2);
                // Grounded with y above -0.1 means he ended up standing on the island rather than
                // below the deck's height.
                Assert.True(m.Grounded && m.transform.position.y > -0.1f);
                Assert.NotNull(SwingCase.It);
                // Up to the button by the core: pressed, it plays the signal; held Enter skips it.
                Vector3 c = SwingDam.ChamberCentre, e = (SwingDam.ChamberDoorAt - c).normalized;
                // 11.8 from the chamber centre toward the door puts the core's button in reach, so
                // interact focus lands on it two frames later.
                Stand(m, c + e * 11.8f, 270f);
                Frames(2);
                Assert.Equal("The core's button", ((Component)SwingInteract.Focus).name);
                // T presses whatever has interact focus.
                ScriptedInput.Add(Host.Frame + 1, "key press T");
                Frames(3);
                Assert.True(SwingStoryDamSignal.Playing);
                // Enter goes down 10 frames in and stays down about 80 frames; a hold that long
                // ends the signal, so Playing reads false after the release.
                ScriptedInput.Add(Host.Frame + 10, "key down Enter");
                Frames(90);
                ScriptedInput.Add(Host.Frame + 1, "key up Enter");
                Frames(3);
                // Ending the signal starts the air fight: five choppers, the four numbered ones
                // and the shark man's chopper that the other tests find by name.
                Assert.False(SwingStoryDamSignal.Playing);
                // The fight in the air: the choppers up, the core's button gone with the chamber's step.
                Assert.Equal(5, Object.FindObjectsByType<SwingStoryDamChopper>(FindObjectsSortMode.None).Length);
                // Destroyed objects go at the end of the frame, so one frame passes before the
                // button's absence is checked.
                Frames(1);
                Assert.Null(GameObject.Find("The core's button"));
                // The air fight moves him back to the island end of the bridge.
                Assert.True((m.transform.position - SwingDam.BridgeIslandEnd).sqrMagnitude < 0.01f);
            }
            finally { SwingStoryDam.End(); PlayerPrefs.DeleteKey(SwingStoryOpening.PathKey); }
        }

        [Fact]
        public void FlyingIntoAChopperAtSpeedBringsItDown()
        {
            var m = Sandbox();
            try
            {
                // Fly starts the air fight directly, skipping the crossing and chamber.
                SwingStoryDam.Begin(SwingStoryDam.Fly);
                Frames(10);
                var target = GameObject.Find("Chopper 1").GetComponent<SwingStoryDamChopper>();
                // FLIGHT is picked on the ability wheel before he is placed.
                SwingAbilityWheel.Reselect("FLIGHT");
                // Chopper 1 is 30 ahead on +z and 1 up, since yaw 0 faces +z.
                Stand(m, target.Position + new Vector3(0f, -1f, -30f), 0f);
                // FloatHere keeps him hanging at that spot, so he does not drop before the keys
                // land.
                m.FloatHere();
                ScriptedInput.Add(Host.Frame + 1, "key down W");
                // W and E go down on the same frame; forty frames on he is zooming but has not
                // reached the chopper.
                ScriptedInput.Add(Host.Frame + 1, "key down E");
                Frames(40);
                // Not yet at speed when it comes near: the first part of the way it is still up.
                Assert.True(m.Zooming);
                // The first forty frames alone must leave the chopper up.
                Assert.False(target.Down);
                Frames(40);
                // The next forty frames bring him into it at speed: one down of five reads
                // CHOPPERS LEFT 3, the count the burn test also shows after its first.
                Assert.True(target.Down);
                Assert.Contains(Host.Drawn, d => d.text == "CHOPPERS LEFT  3");
                // Its height is taken now, so the next check sees it drop more than 5 within 30
                // frames.
                float y = target.Position.y;
                Frames(30);
                Assert.True(target.Position.y < y - 5f);
            }
            finally { SwingStoryDam.End(); PlayerPrefs.DeleteKey(SwingStoryOpening.PathKey); }
        }

        /// <summary>He floats dist m short of a chopper, facing it, and locks it in the hover; with set
        /// in hand he holds the fire (the mouse's) for frames.</summary>
        static void Burn(SwingPlayerMotor m, SwingStoryDamChopper c, float dist, string set, int frames)
        {
            // Each input is set relative to the current frame: LeftShift at +2, Tab held from +6
            // to +10 with a digit at +8, and the mouse down at +14.
            SwingAbilityWheel.Reselect("FLIGHT");
            Stand(m, c.Position + new Vector3(0f, -1f, -dist), 0f);
            m.FloatHere();
            ScriptedInput.Add(Host.Frame + 2, "key press LeftShift");
            ScriptedInput.Add(Host.Frame + 6, "key down Tab");
            // Digit6 picks FIRE and Digit4 any other set, so only FIRE and ELECTRIC can be reached
            // here.
            ScriptedInput.Add(Host.Frame + 8, "key press " + (set == "FIRE" ? "Digit6" : "Digit4"));
            ScriptedInput.Add(Host.Frame + 10, "key up Tab");
            // The fire button goes down at screen centre, four frames after the wheel closes.
            ScriptedInput.Add(Host.Frame + 14, "mouse down 640 360");
            // 14 frames of setup plus the hold: for a hold of 150 that is 164 frames.
            Frames(14 + frames);
            // The wheel's pick is checked after the hold, so a wrong digit fails here rather than
            // passing with another power.
            Assert.Equal(set, SwingAbilityWheel.SelectedName);
            ScriptedInput.Add(Host.Frame + 1, "mouse up 640 360");
            Frames(2);
        }

        /// <summary>He takes FLIGHT and flies off (W), out of the hover.</summary>
        static void FlyOff(SwingPlayerMotor m)
        {
            ScriptedInput.Add(Host.Frame + 2, "key down Tab");
            // Digit3 on the wheel picks FLIGHT.
            ScriptedInput.Add(Host.Frame + 4, "key press Digit3");
            ScriptedInput.Add(Host.Frame + 6, "key up Tab");
            // W is held from +8 to +60, 52 frames, which must carry him out of the hover.
            ScriptedInput.Add(Host.Frame + 8, "key down W");
            ScriptedInput.Add(Host.Frame + 60, "key up W");
            Frames(62);
            Assert.False(m.GetComponent<SwingLockOn>().InHover);
        }

        [Fact]
        public void TheFightInTheAirIsPassedWithTheBoltAndTheFlameHeldOnTheChoppers()
        {
            var m = Sandbox();
            try
            {
                SwingStoryDam.Begin(SwingStoryDam.Fly);
                Frames(10);
                // Choppers 0 and 1 take the bolt and 2 and 3 the flame, each from 20 for 150
                // frames; the count reads 3, 2, 1, 0 in turn.
                for (int i = 0; i < 4; i++)
                {
                    var c = GameObject.Find("Chopper " + i).GetComponent<SwingStoryDamChopper>();
                    Burn(m, c, 20f, i < 2 ? "ELECTRIC" : "FIRE", 150);
                    Assert.True(c.Down);
                    Assert.Contains(Host.Drawn, d => d.text == "CHOPPERS LEFT  " + (3 - i));
                    // He leaves the hover on one chopper before the next is locked.
                    FlyOff(m);
                }
                // His bolt shorted the PA out: its horns sparked.
                Assert.NotNull(GameObject.Find("Sparks"));
                // Near the shark man's chopper: the offer; KILL HIM, and the bolt brings it down.
                var his = GameObject.Find("The shark man's chopper").GetComponent<SwingStoryDamChopper>();
                // Floating 20 behind the shark man's chopper and 1 under it brings up the offer.
                Stand(m, his.Position + new Vector3(0f, -1f, -20f), 0f);
                m.FloatHere();
                Frames(3);
                Assert.Contains(Host.Drawn, d => d.text == "KILL HIM");
                // TEAM UP is the default (Enter alone takes it in the last test), so RightArrow
                // moves to KILL HIM before Enter.
                ScriptedInput.Add(Host.Frame + 1, "key press RightArrow");
                ScriptedInput.Add(Host.Frame + 3, "key press Enter");
                Frames(5);
                // The bolt is held on his chopper the same way as on the others.
                Burn(m, his, 20f, "ELECTRIC", 150);
                Assert.True(his.Down);
                Frames(10);
                // With his chopper down and the four others already down, the mission passes
                // within ten frames.
                Assert.Contains(Host.Drawn, d => d.text == "MISSION PASSED");
            }
            finally { SwingStoryDam.End(); PlayerPrefs.DeleteKey(SwingStoryOpening.PathKey); }
        }

        [Fact]
        public void AChopperLockedOutOfThePowersReachIsNotTouched()
        {
            var m = Sandbox();
            try
            {
                SwingStoryDam.Begin(SwingStoryDam.Fly);
                Frames(10);
                var c = GameObject.Find("Chopper 0").GetComponent<SwingStoryDamChopper>();
                // The flame reaches 30 m: locked from 45 m, it holds nothing.
                Burn(m, c, 45f, "FIRE", 200);
                var lockOn = m.GetComponent<SwingLockOn>();
                // The lock still takes the chopper: the hover's heli is the rig's own damage
                // object, but flagged out of reach, and 200 frames of flame leave it up.
                Assert.Same(c.Rig.Damage, lockOn.HoverHeli);
                Assert.True(lockOn.HoverOutOfReach);
                Assert.False(c.Down);
            }
            finally { SwingStoryDam.End(); PlayerPrefs.DeleteKey(SwingStoryOpening.PathKey); }
        }

        [Fact]
        public void GoingDownFailsTheStepWhichIsPlayedAgainOnceHeIsUp()
        {
            // Begin is called straight after boot, with no title card chosen.
            Host.Boot(typeof(SwingWorldSession).Assembly);
            Frames(2);
            SwingOpponentDirector.Live.enabled = false;
            Assert.True(SwingStoryDam.Begin(SwingStoryDam.Cross));
            var m = Object.FindAnyObjectByType<SwingPlayerMotor>();
            Frames(2);
            // He is put halfway across the bridge before the rounds are dealt.
            Assert.True(SwingFastTravel.ToSpot(m, Vector3.Lerp(SwingDam.BridgeCityEnd, SwingDam.BridgeIslandEnd, 0.5f), out _));
            // Ten hits through Round(true) put him down, and the failure card is drawn two frames
            // later.
            for (int i = 0; i < 10; i++) SwingPlayerDamage.Instance.Round(true);
            Frames(2);
            Assert.Contains(Host.Drawn, d => d.text == "MISSION FAILED");
            // The card holds while he is down (four seconds), then the crossing is played again.
            Frames(200);
            Assert.True(SwingPlayerDamage.Dead);
            Assert.Contains(Host.Drawn, d => d.text == "MISSION FAILED");
            // Sixty frames past the 200 he is up again, the card is gone, and the crossing has
            // restarted at the bridge's city end, as Begin left it.
            Frames(60);
            Assert.False(SwingPlayerDamage.Dead);
            Assert.DoesNotContain(Host.Drawn, d => d.text == "MISSION FAILED");
            Assert.True((m.transform.position - SwingDam.BridgeCityEnd).sqrMagnitude < 0.01f);
            SwingStoryDam.End();
        }

        [Fact]
        public void TheDamHoldsItsRoomsAndBridgeAndShutsAndOpensItsDoors()
        {
            Host.Boot(typeof(SwingWorldSession).Assembly);
            Frames(2);
            Assert.True(SwingDam.Built);
            // The bridge in source units: its middle, not beside it, not the quay behind it.
            Vector3 mid = Vector3.Lerp(SwingDam.BridgeCityEnd, SwingDam.BridgeIslandEnd, 0.5f) * 6.76f;
            // OnBridge takes x and z in source units, so the world midpoint is multiplied by 6.76,
            // the factor these tests use between the two.
            Assert.True(SwingDam.OnBridge(mid.x, mid.z));
            // Eight world units to the side of the midpoint is off the bridge, and 5 past the city
            // end on x at z 0 is the quay.
            Assert.False(SwingDam.OnBridge(mid.x, mid.z + 8f * 6.76f));
            Assert.False(SwingDam.OnBridge((SwingDam.BridgeCityEnd.x + 5f) * 6.76f, 0f));
            Vector3 c = SwingDam.ChamberCentre;
            Assert.Equal("chamber", SwingDam.ZoneOf(c + Vector3.up).name);
            // WindowPosts[2] stands in the control room, so a point one up from it falls in that
            // zone.
            Assert.Equal("control room", SwingDam.ZoneOf(SwingDam.WindowPosts[2].at + Vector3.up).name);
            // The bridge's island end lies outside every room the dam holds, and the chamber
            // counts as indoors for the player.
            Assert.False(SwingDam.Holds(SwingDam.BridgeIslandEnd + Vector3.up));
            Assert.True(SwingPlayerMotor.IndoorsAt(c + Vector3.up));
            // The side door the signal shuts: open, a ray goes out through it; shut, it stops there.
            Vector3 e = (SwingDam.ChamberDoorAt - c).normalized, side = -Vector3.Cross(e, Vector3.up);
            // side is the horizontal perpendicular to the centre-to-door direction; the ray starts
            // 10 along it and 2 up, and runs 10 further out through the side door's spot.
            Vector3 from = c + side * 10f + Vector3.up * 2f;
            Assert.False(Physics.Raycast(from, side, 10f));
            // CloseBlastDoor(3, 0.5f) shuts door 3 over time: at 10 frames the ray still passes,
            // and by 40 it is stopped.
            SwingDam.CloseBlastDoor(3, 0.5f);
            Frames(10);
            Assert.False(Physics.Raycast(from, side, 10f));
            Frames(30);
            Assert.True(Physics.Raycast(from, side, 10f));
            var crate = SwingDam.LooseProps[0];
            Vector3 home = crate.position;
            crate.position += Vector3.up * 3f;
            // ResetState opens the door again and returns each loose prop to where it was built,
            // here undoing the crate's 3-unit lift.
            SwingDam.ResetState();
            Assert.False(Physics.Raycast(from, side, 10f));
            Assert.True((home - crate.position).sqrMagnitude < 1e-6f);
        }

        [Fact]
        public void FightInTheAirIsPassedOnceNoChopperOpposesHim()
        {
            Host.Boot(typeof(SwingWorldSession).Assembly);
            Frames(2);
            Assert.True(SwingStoryDam.Begin(SwingStoryDam.Fly));
            Frames(5);
            Assert.True(SwingStoryDam.Running);
            var choppers = Object.FindObjectsByType<SwingStoryDamChopper>(FindObjectsSortMode.None);
            Assert.Equal(5, choppers.Length);
            // Destroying every chopper leaves none opposing him, so the mission passes within 30
            // frames.
            foreach (var c in choppers) Object.Destroy(c.gameObject);
            Frames(30);
            Assert.Contains(Host.Drawn, d => d.text == "MISSION PASSED");
            // 420 frames after the card, the step has ended by itself.
            Frames(420);
            Assert.False(SwingStoryDam.Running);
        }

        [Fact]
        public void NearTheSharkMansChopperHeIsOfferedATeamUp()
        {
            Host.Boot(typeof(SwingWorldSession).Assembly);
            Frames(2);
            SwingStoryDam.Begin(SwingStoryDam.Fly);
            Frames(2);
            var his = GameObject.Find("The shark man's chopper").GetComponent<SwingStoryDamChopper>();
            var rb = Object.FindAnyObjectByType<SwingPlayerMotor>().GetComponent<Rigidbody>();
            // Setting the rigidbody 10 under the chopper is near enough for the offer to appear
            // within three frames.
            rb.position = his.Position + Vector3.down * 10f;
            Frames(3);
            Assert.Contains(Host.Drawn, d => d.text == "TEAM UP");
            ScriptedInput.Add(Host.Frame + 1, "key press Enter");
            Frames(120);
            Assert.DoesNotContain(Host.Drawn, d => d.text == "TEAM UP");
            // Accepting clears the prompt within 120 frames and turns the chopper's plan to
            // Escape.
            Assert.Equal(SwingStoryDamChopper.Plan.Escape, his.plan);
            SwingStoryDam.End();
            Assert.False(SwingStoryDam.Running);
        }
    }
}
