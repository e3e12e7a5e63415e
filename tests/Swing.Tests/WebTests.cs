/*
 * Tests the webs on a player made by the game's own non-public CreatePlayer, reached through
 * reflection, in a scene with a tagged main camera, a wall ahead and a floor. Each test queues
 * keyboard, mouse or pad input at absolute frame numbers and then steps frames. It then reads hand
 * state (flying, attached, anchor, rope length, car attachment), the combo stage or the shot
 * count. A second class calls the crosshair pick directly on opponents built as two-node ragdolls,
 * varying reach, health, lock marks and a wall.
 */
using System.Reflection;
using Swing.UnityPort;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Swing.Tests
{
    /// <summary>The webs, and the interaction key, on the player's object as the start builds it.</summary>
    public class WebTests : Scene
    {
        /// <summary>The start's player at the origin, with a camera behind him looking up at a wall ahead.</summary>
        internal static SwingWebSystem Hero(float pitch = -30f)
        {
            // The MainCamera tag is what lets Camera.main find it, which Aim and the tests depend
            // on.
            var cam = new GameObject("Main Camera") { tag = "MainCamera" };
            cam.AddComponent<Camera>();
            Aim(pitch);
            // Centred at z 25 and 2 deep, the wall's near face sits at z 24, the anchor depth the
            // first test expects.
            var wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
            wall.transform.position = new Vector3(0f, 20f, 25f);
            wall.transform.localScale = new Vector3(30f, 40f, 2f);
            var floor = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // Renamed so that GameObject.Find("Cube") later finds only the wall.
            floor.name = "Floor";
            floor.transform.position = new Vector3(0f, -0.5f, 0f);
            floor.transform.localScale = new Vector3(100f, 1f, 100f);
            // CreatePlayer is static and non-public, so it is invoked with no target and no
            // arguments, and its result is cast to the player's GameObject.
            var player = (GameObject)typeof(SwingWorldSession).GetMethod("CreatePlayer", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            return player.GetComponent<SwingWebSystem>();
        }

        /// <summary>Puts the camera 5 m behind him, 2 m up, pitched (below 0 looks up).</summary>
        internal static void Aim(float pitch)
        {
            Camera.main.transform.position = new Vector3(0f, 2f, -5f);
            Camera.main.transform.rotation = Quaternion.Euler(pitch, 0f, 0f);
        }

        /// <summary>The title screen as the start shows it, left for the sandbox: play (and its HUD) begins.</summary>
        internal static void PastTheTitle()
        {
            new GameObject("SwingHomeScreen").AddComponent<SwingHomeScreen>();
            ScriptedInput.Add(Host.Frame + 2, "key press Enter");
            // Enter is queued two frames ahead, and frames are stepped until the HUD is no longer
            // suppressed, capped at 600 so a title that never leaves cannot hang the test.
            for (int i = 0; i < 600 && SwingHomeScreen.HudSuppressed; i++) Host.Step();
        }

        [Fact]
        public void AWebFiresAtTheWallItIsAimedAtCatchesAndLetsGo()
        {
            var webs = Hero();
            // Input is keyed to absolute frames; E goes down at frame 2, and three frames let it
            // be read and launch the right-hand line.
            ScriptedInput.Add(2, "key down E");
            Frames(3);
            Assert.True(webs.rightHand.flying);
            Assert.True(webs.rightHand.line.enabled);
            Frames(30);
            Assert.True(webs.rightHand.attached);
            // 24 is the wall's near face: its centre z of 25 minus half its depth of 2.
            Assert.Equal(24f, webs.rightHand.anchor.z, 2);
            Assert.True(webs.HasAttachedWeb);
            Assert.Equal(1, SwingWebMark.Instance.Count);
            // Host.Frame + 1 is used because earlier steps have already moved past any fixed frame
            // number.
            ScriptedInput.Add(Host.Frame + 1, "key up E");
            Frames(2);
            Assert.False(webs.HasAnyWeb);
            Assert.False(webs.rightHand.line.enabled);
        }

        [Fact]
        public void InTheAirTheLineHoldsHimToItsLengthAndSwingsHimUnder()
        {
            var webs = Hero(-30f);
            var body = webs.GetComponent<Rigidbody>();
            // Body and transform are both moved so he starts 12 m up, in the air rather than on
            // the floor.
            body.position = webs.transform.position = new Vector3(0f, 12f, 0f);
            // The camera rises with him, keeping it 2 m above and 5 m behind him.
            Camera.main.transform.position = new Vector3(0f, 14f, -5f);
            ScriptedInput.Add(2, "key down E");
            Frames(40);
            Assert.True(webs.rightHand.attached);
            float rope = webs.rightHand.ropeLength;
            Frames(40);
            // The rope length read after attaching caps his distance from the anchor, with 0.05 of
            // slack.
            Assert.True(Vector3.Distance(body.position, webs.rightHand.anchor) <= rope + 0.05f);
            // Being past z 3 shows the line swung him forward toward the wall's anchor.
            Assert.True(body.position.z > 3f);
        }

        [Fact]
        public void NothingInReachNoWeb()
        {
            var webs = Hero(-60f);
            // Removes the wall, leaving nothing for the steep upward aim to hit.
            Object.Destroy(GameObject.Find("Cube"));
            ScriptedInput.Add(2, "mouse down 640 360 right");
            Frames(10);
            Assert.False(webs.HasAnyWeb);
        }
        [Fact]
        public void TheWebComboStrikesItsThreeStagesThenStartsAgain()
        {
            var webs = Hero();
            var combat = webs.GetComponent<SwingCombat>();
            var shots = SwingWebShot.Instance;
            // f is the frame each press lands on; stepping to one frame past it lets the press be
            // read before the stage is checked, and the presses come two frames apart.
            int f = 2;
            foreach (int stage in new[] { 0, 1, 2 })
            {
                ScriptedInput.Add(f, "key press V");
                Frames(f + 1 - Host.Frame);
                Assert.Equal(stage, combat.Stage);
                Assert.True(combat.Active);
                f += 2;
            }
            // Three strands from the lead hand, then three, then three from each hand.
            Assert.Equal(12, shots.Count);
            // After sixty idle frames the combo is over, so the next press starts again at stage
            // 0.
            Frames(60);
            Assert.False(combat.Active);
            ScriptedInput.Add(Host.Frame + 1, "key press V");
            Frames(2);
            Assert.Equal(0, combat.Stage);
        }

        [Fact]
        public void ACarHeldOnAWebIsHurledToTheViewsRightWithTheRightStickRight()
        {
            // A fixed seed keeps the traffic the same on every run.
            Random.InitState(7);
            // Queued before Boot, so the Enter at frame 5 is read by the booted start.
            ScriptedInput.Add(5, "key press Enter");   // SANDBOX
            Host.Boot(typeof(SwingWorldSession).Assembly);
            var motor = Object.FindFirstObjectByType<SwingPlayerMotor>();
            // Waits, for at most 400 frames, while the settings screen is open.
            for (int i = 0; i < 400 && motor.GetComponent<SwingInput>().SettingsOpen; i++) Frames(1);
            Frames(200);
            var webs = motor.GetComponent<SwingWebSystem>();
            var traffic = SwingTraffic.Instance;
            // The first car that is not loose, not parked and not turning.
            var car = System.Linq.Enumerable.First(traffic.Cars, c => !c.loose && !c.parked && c.turn == null);
            // He stands on the car's street, the car put aside; the view tipped down at the road.
            var rb = motor.GetComponent<Rigidbody>();
            rb.position = motor.transform.position = car.root.position + Vector3.up * 0.3f;
            rb.linearVelocity = Vector3.zero;
            traffic.MakeDriverless(car);
            // Both offsets of 400 move the car well away while he is placed and the view is
            // tipped.
            SwingLooseCars.Displace(car, 400f, 400f);
            // Stick down for eleven frames tips the view toward the road, then it is released.
            ScriptedInput.Add(Host.Frame + 1, "pad stick right 0 -1");
            ScriptedInput.Add(Host.Frame + 12, "pad stick right 0 0");
            Frames(40);
            // The car on the crosshair's line, where it meets the road; his right web takes it.
            var lockOn = Object.FindAnyObjectByType<SwingLockOn>();
            Ray ray = Camera.main.ViewportPointToRay(lockOn.AimViewportPoint(webs.aimViewportY));
            // t is where the ray's height falls to 0.8 above his feet: with origin y 5, feet at 0
            // and direction y −0.5, t = (5 − 0 − 0.8) / 0.5 = 8.4.
            Vector3 at = ray.GetPoint((ray.origin.y - motor.transform.position.y - 0.8f) / -ray.direction.y);
            // The world offset from the car to that point is multiplied by 6.76 before being
            // passed to Displace, the same factor as U below.
            SwingLooseCars.Displace(car, (at.x - car.root.position.x) * 6.76f, (at.z - car.root.position.z) * 6.76f);
            Frames(1);
            ScriptedInput.Add(Host.Frame + 1, "key down E");
            Frames(5);
            Assert.NotNull(webs.rightHand.carAttach);
            // Right stick right and jump: the car goes to the right of the view.
            ScriptedInput.Add(Host.Frame + 1, "pad stick right 1 0");
            ScriptedInput.Add(Host.Frame + 3, "key press Space");
            Frames(6);
            Assert.Null(webs.rightHand.carAttach);
            // Only the car's linear velocity is needed; the second output is discarded.
            SwingLooseCars.ReadState(car, out Vector3 lv, out _);
            Vector3 fwd = Camera.main.transform.forward;
            // Forward turned a quarter turn about up on the ground: forward (0, 0, 1) gives right
            // (1, 0, 0).
            Vector3 right = new Vector3(fwd.z, 0f, -fwd.x).normalized;
            // A dot above 0.7 puts the car's flat heading within about 45° of the view's right.
            Assert.True(Vector3.Dot(new Vector3(lv.x, 0f, lv.z).normalized, right) > 0.7f);
        }
    }
}

namespace Swing.Tests
{
    /// <summary>Which body a web fired at the crosshair takes.</summary>
    public class CombatWebPickTests : Scene
    {
        /// <summary>
        /// Positions in this class are given as world values and multiplied by this factor.
        /// </summary>
        const float U = 6.76f;

        /// <summary>
        /// Two nodes, one 0.4 below the chest and one at it, both scaled by U; the anchor is the
        /// ground point under the chest.
        /// </summary>
        static SwingOpponent Man(Vector3 chest) => new SwingOpponent
        {
            N = new[] { new SwingRigRagdoll.Node { pos = (chest + Vector3.down * 0.4f) * U }, new SwingRigRagdoll.Node { pos = chest * U } },
            anchor = new Vector3(chest.x, 0f, chest.z) * U,
        };

        [Fact]
        public void TheManNearestTheAimIsTakenUnlessAWallHidesHimOrTheLockMarksAnother()
        {
            var cam = new GameObject("Main Camera").AddComponent<Camera>();
            cam.transform.position = new Vector3(0f, 1.5f, 0f);
            var ahead = Man(new Vector3(0.3f, 1.5f, 20f));
            var aside = Man(new Vector3(6f, 1.5f, 20f));
            var far = Man(new Vector3(0f, 1.5f, 200f));
            // The nearest man is listed last, so the pick cannot be passing just because he comes
            // first.
            var opps = new[] { far, aside, ahead };
            // The centre of the viewport, where the crosshair sits.
            var mid = new Vector3(0.5f, 0.5f, 0f);

            // A reach of 100 and a mask of ~0 covering all layers, with no lock mark.
            var g = SwingCombatWeb.PickAtCrosshair(cam, mid, 100f, ~0, opps, null, null, null, null);
            Assert.Same(ahead, g.opp);
            // The grab point is the second node, the chest.
            Assert.Equal(ahead.N[1].pos, SwingCombatWeb.GrabPoint(g));
            // Marked by the lock: taken though off the aim.
            Assert.Same(aside, SwingCombatWeb.PickAtCrosshair(cam, mid, 100f, ~0, opps, aside, null, null, null).opp);
            // Out of reach or dead: nothing.
            Assert.Null(SwingCombatWeb.PickAtCrosshair(cam, mid, 100f, ~0, new[] { far }, null, null, null, null));
            ahead.health = 0f;
            Assert.Null(SwingCombatWeb.PickAtCrosshair(cam, mid, 100f, ~0, new[] { ahead }, null, null, null, null));
            ahead.health = 100f;
            // Behind a wall: hidden.
            var wall = GameObject.CreatePrimitive(PrimitiveType.Cube);
            wall.transform.position = new Vector3(0f, 1.5f, 10f);
            wall.transform.localScale = new Vector3(4f, 4f, 0.5f);
            // One frame lets the new wall take part in physics before the pick; it stands at z 10,
            // between the camera and the man at z 20.
            Frames(1);
            Assert.Null(SwingCombatWeb.PickAtCrosshair(cam, mid, 100f, ~0, new[] { ahead }, null, null, null, null));
        }
    }
}
