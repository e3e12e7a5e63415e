/*
 * Boots the game and checks the player's motor through scripted key, pad and mouse input stepped a
 * frame at a time: his parts, standing, walking, jumping, climbing, vaulting, sitting, swimming,
 * perching and the camera. Most tests go through OnFloor, which calls Play to boot, lays a 60 m
 * floor whose top is at Sky and moves him onto it with Place. Place zeroes his velocity and clears
 * the motor's traversal state and its remembered safe position, so each move starts from rest
 * wherever he was put. At queues input relative to Host.Frame, so an action has to be queued
 * before the Frames call that is meant to see it.
 */
using Swing.UnityPort;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Swing.Tests
{
    /// <summary>The hero as the start builds him: input, the motor's moves on boxes of the test's own,
    /// high over the city, and the camera they are read against.</summary>
    public class HeroTests : Scene
    {
        const float Sky = 400f;   // over the tallest tower, so only the test's boxes are there

        /// <summary>Boots the game and returns his motor, in play: through SANDBOX on the title
        /// screen, or (quicker, for the moves) with the title screen put away.</summary>
        static SwingPlayerMotor Play(bool throughTitle = false)
        {
            // Every test starts from a fresh boot of the game's assembly, and the motor is looked
            // up afterwards, so it is the one the start built.
            Host.Boot(typeof(SwingWorldSession).Assembly);
            var motor = Object.FindFirstObjectByType<SwingPlayerMotor>();
            if (throughTitle)
            {
                // Enter two frames from now chooses on the title screen. The loop then runs at
                // least 4 and at most 600 frames, stopping once neither the title screen nor the
                // settings are open.
                At(2, "key press Enter");
                // The title screen holds play input until its swoop down to him ends.
                for (int i = 0; i < 600 && (i < 4 || SwingHomeScreen.Active || motor.input.SettingsOpen); i++) Frames(1);
            }
            else
            {
                // Two frames let the boot's objects exist before the title screen component is
                // disabled and the settings flag is cleared directly, instead of waiting out the
                // title screen.
                Frames(2);
                Object.FindFirstObjectByType<SwingHomeScreen>().enabled = false;
                motor.input.SetSettingsOpen(false);
            }
            // Both routes must end with settings closed, and this assert catches a boot that left
            // them open.
            Assert.False(motor.input.SettingsOpen);
            // Yaw 0 and pitch 0 point the walk along +z, which the later tests treat as forward;
            // yaw 90 turns it to +x.
            Object.FindFirstObjectByType<SwingCameraRig>().SnapLook(0f, 0f);
            return motor;
        }

        /// <summary>An input action that many frames from now.</summary>
        static void At(int after, string action) => ScriptedInput.Add(Host.Frame + after, action);

        /// <summary>
        /// The box is a unit cube scaled about its centre, so its top is at centre.y + size.y / 2.
        /// For example, a centre at Sky - 0.5 with a height of 1 puts the top at Sky.
        /// </summary>
        static GameObject Box(Vector3 centre, Vector3 size, int layer = 0)
        {
            var b = GameObject.CreatePrimitive(PrimitiveType.Cube);
            b.transform.position = centre;
            b.transform.localScale = size;
            b.layer = layer;
            return b;
        }

        /// <summary>A floor whose top is at Sky, and him standing on it at x, z.</summary>
        static SwingPlayerMotor OnFloor(float x = 0f, float z = 0f)
        {
            var motor = Play();
            // The floor is 60 by 60 m, so x and z within ±30 stand on it. The edge test starts him
            // at z 29, a metre short of the far edge.
            Box(new Vector3(0f, Sky - 0.5f, 0f), new Vector3(60f, 1f, 60f));
            Place(motor, new Vector3(x, Sky, z));
            // Ten frames let the capsule settle and the motor register the ground before the
            // assert.
            Frames(10);
            Assert.True(motor.Grounded);
            return motor;
        }

        static void Place(SwingPlayerMotor motor, Vector3 feet)
        {
            // The body is moved through its rigidbody rather than its transform.
            var rb = motor.GetComponent<Rigidbody>();
            rb.position = feet;
            rb.linearVelocity = Vector3.zero;
            motor.ResetTraversalState();
            motor.ForgetSafePosition();
        }

        [Fact]
        public void TheStartBuildsThePlayerWithHisPartsAndTheRigOnTheCamera()
        {
            // Going through the title screen checks the parts the real start builds. The motor's
            // input, webs and tricks fields must be the very components on his own object.
            var motor = Play(throughTitle: true);
            Assert.NotNull(motor);
            var player = motor.gameObject;
            Assert.NotNull(player.GetComponent<Rigidbody>());
            Assert.NotNull(player.GetComponent<CapsuleCollider>());
            Assert.Same(player.GetComponent<SwingInput>(), motor.input);
            Assert.Same(player.GetComponent<SwingWebSystem>(), motor.webs);
            Assert.Same(player.GetComponent<SwingAirTricks>(), motor.tricks);
            Assert.NotNull(player.GetComponent<SwingPlayerCombatState>());
            Assert.NotNull(player.GetComponent<SwingCombat>());
            Assert.NotNull(player.GetComponent<SwingLockOn>());
            Assert.NotNull(Camera.main.GetComponent<SwingCameraRig>());
        }

        [Fact]
        public void ADroppedHeroComesToRestStandingOnABox()
        {
            var motor = Play();
            Box(new Vector3(0f, Sky - 0.5f, 0f), new Vector3(4f, 1f, 4f));
            // He is dropped from 3 m over a 4 m box. After 5 frames he is still falling; after 95
            // his feet must be within 2 cm of the box's top and he must be nearly still.
            Place(motor, new Vector3(0f, Sky + 3f, 0f));
            Frames(5);
            Assert.False(motor.Grounded);
            Frames(90);
            Assert.True(motor.Grounded);
            Assert.InRange(motor.transform.position.y, Sky - 0.02f, Sky + 0.02f);
            Assert.InRange(motor.Velocity.magnitude, 0f, 0.05f);
        }

        [Fact]
        public void AFloorOnALayerHisGroundMaskLeavesOutIsNotStoodOn()
        {
            var motor = Play();
            // Layer 2 must be outside his environment mask for the test to mean anything. The bit
            // is checked as 1 << 2 = 4.
            Assert.Equal(0, motor.environmentMask.value & (1 << 2));
            // The same box on layer 2, with him a metre over it, still leaves him ungrounded after
            // 90 frames.
            Box(new Vector3(0f, Sky - 0.5f, 0f), new Vector3(4f, 1f, 4f), 2);
            Place(motor, new Vector3(0f, Sky + 1f, 0f));
            Frames(90);
            Assert.False(motor.Grounded);
        }

        [Fact]
        public void TheKeysWalkHimTheWayTheCameraFaces()
        {
            var motor = OnFloor();
            // W is held from the next frame. After 90 frames he must be past z 5, within 0.1 m of
            // x 0, and at 80 to 101 % of runSpeed.
            At(1, "key down W");
            Frames(90);
            Vector3 p = motor.transform.position;
            Assert.True(p.z > 5f, "ran forward: " + p);
            Assert.InRange(p.x, -0.1f, 0.1f);
            Assert.InRange(motor.Velocity.magnitude, motor.runSpeed * 0.8f, motor.runSpeed * 1.01f);
            // Turned a quarter, the camera turns the walk with it.
            Object.FindFirstObjectByType<SwingCameraRig>().SnapLook(90f, 0f);
            Frames(60);
            Assert.True(motor.Velocity.x > motor.runSpeed * 0.8f, "ran along +x: " + motor.Velocity);
            At(1, "key up W");
            Frames(60);
            // Sixty frames after W is released he must be under 0.1 m/s.
            Assert.InRange(motor.Velocity.magnitude, 0f, 0.1f);
        }

        [Fact]
        public void ThePadsLeftStickWalksHimToo()
        {
            var motor = OnFloor();
            // The stick is pushed fully right (x 1, y 0). With the camera at yaw 0 that is +x, and
            // 60 frames must carry him past 2 m.
            At(1, "pad stick left 1 0");
            Frames(60);
            Assert.True(motor.transform.position.x > 2f, "went right: " + motor.transform.position);
        }

        [Fact]
        public void PlayInputIsHeldWhileThePauseMenuIsOpen()
        {
            var motor = OnFloor();
            var input = motor.input;
            // P opens the pause menu, and W goes down two frames later while the menu is open, so
            // Move reads zero.
            At(1, "key press P");
            At(3, "key down W");
            Frames(40);
            Assert.True(input.MenuOpen);
            Assert.Equal(Vector2.zero, input.Move);
            At(1, "key press P");
            Frames(20);
            Assert.False(input.MenuOpen);
            // W was never released, so once the menu closes Move reads it as (0, 1).
            Assert.Equal(new Vector2(0f, 1f), input.Move);
        }

        [Fact]
        public void AJumpRisesAndLandsAndAPressJustBeforeLandingIsKept()
        {
            var motor = OnFloor();
            At(1, "key press Space");
            Frames(10);
            Assert.False(motor.Grounded);
            float top = 0f;
            // The peak height over Sky is tracked until he lands or 80 frames pass, and it must
            // lie between 1.5 and 2.5 m.
            for (int i = 0; i < 80 && !motor.Grounded; i++) { Frames(1); top = Mathf.Max(top, motor.transform.position.y - Sky); }
            Assert.InRange(top, 1.5f, 2.5f);
            Assert.True(motor.Grounded);
            // Dropped from a metre and a half, a press a few frames before the feet touch still jumps.
            Place(motor, new Vector3(0f, Sky + 1.5f, 0f));
            // Thirteen frames into the 1.5 m drop he must still be airborne, so the press queued
            // next arrives before the landing. Being over half a metre up 25 frames later shows
            // the press became a jump.
            Frames(13);
            Assert.False(motor.Grounded);
            At(1, "key press Space");
            Frames(25);
            Assert.True(motor.transform.position.y > Sky + 0.5f, "jumped off the landing: " + motor.transform.position.y);
        }

        [Fact]
        public void APressJustAfterRunningOffAnEdgeStillJumps()
        {
            // He starts at z 29, a metre from the floor's edge at z 30. He runs until the ground
            // is lost (at most 120 frames), and 3 frames after Space he must be rising faster than
            // 5 m/s.
            var motor = OnFloor(0f, 29f);
            At(1, "key down W");
            for (int i = 0; i < 120 && motor.Grounded; i++) Frames(1);
            Assert.False(motor.Grounded);
            At(1, "key press Space");
            Frames(3);
            Assert.True(motor.Velocity.y > 5f, "coyote jump: " + motor.Velocity);
        }

        [Fact]
        public void HeClimbsAWallAndTopsOutOntoItsRoof()
        {
            var motor = OnFloor();
            // The wall is 6 m high and 2 m deep, with its near face at z 2 and its top at Sky + 6.
            // Running into it must start a climb within 120 frames.
            Box(new Vector3(0f, Sky + 3f, 3f), new Vector3(6f, 6f, 2f));
            At(1, "key down W");
            for (int i = 0; i < 120 && !motor.Climbing; i++) Frames(1);
            Assert.True(motor.Climbing);
            // Standing above Sky + 5 can only mean standing on the roof, so the loop waits up to
            // 400 frames for that.
            for (int i = 0; i < 400 && !(motor.Grounded && motor.transform.position.y > Sky + 5f); i++) Frames(1);
            Assert.True(motor.Grounded);
            Assert.InRange(motor.transform.position.y, Sky + 5.98f, Sky + 6.02f);
        }

        [Fact]
        public void HeVaultsALowRailAndLandsBeyondIt()
        {
            var motor = OnFloor();
            // The rail is 0.9 m high and 0.3 m deep across his path, with faces at z 5.85 and
            // 6.15. E is held with W, as in the other free-run tests.
            Box(new Vector3(0f, Sky + 0.45f, 6f), new Vector3(4f, 0.9f, 0.3f));
            At(1, "key down W");
            At(1, "key down E");
            bool vaulted = false;
            // Vaulting is only true while the vault lasts, so it is ORed in every frame. The loop
            // ends once he is past z 7, or after 150 frames.
            for (int i = 0; i < 150 && motor.transform.position.z < 7f; i++) { Frames(1); vaulted |= motor.Vaulting; }
            Assert.True(vaulted);
            Assert.True(motor.transform.position.z > 7f, "past the rail: " + motor.transform.position);
            Frames(5);
            Assert.True(motor.Grounded);
        }

        [Fact]
        public void AJumpPressedShortOfALowRailIsHeldForTheVault()
        {
            var motor = OnFloor();
            Box(new Vector3(0f, Sky + 0.45f, 6f), new Vector3(4f, 0.9f, 0.3f));
            At(1, "key down W");
            // Space 2.6 m short of the rail at a run: the vault reaches it only after the jump
            // buffer's 0.12 s, within the hold's 0.2 s.
            for (int i = 0; i < 150 && motor.transform.position.z < 3.2f; i++) Frames(1);
            At(1, "key press Space");
            bool vaulted = false;
            // Vaulting is sampled every frame, since the vault is over before the loop ends.
            for (int i = 0; i < 150 && motor.transform.position.z < 7f; i++) { Frames(1); vaulted |= motor.Vaulting; }
            Assert.True(vaulted);
            Assert.True(motor.transform.position.z > 7f, "past the rail: " + motor.transform.position);
        }

        [Fact]
        public void AJumpAtADeepBoxMantlesOntoItsTop()
        {
            var motor = OnFloor();
            // The box is 1.2 m high and spans z 1 to 4, so its top is at Sky + 1.2. Space comes
            // four frames after W.
            Box(new Vector3(0f, Sky + 0.6f, 2.5f), new Vector3(4f, 1.2f, 3f));
            At(1, "key down W");
            At(5, "key press Space");
            bool pulled = false;
            // ArcClimbT above zero on any of the 90 frames shows the pull-up happened. He must end
            // grounded within a few centimetres of the box's top.
            for (int i = 0; i < 90; i++) { Frames(1); pulled |= motor.ArcClimbT > 0f; }
            Assert.True(pulled);
            Assert.True(motor.Grounded);
            Assert.InRange(motor.transform.position.y, Sky + 1.18f, Sky + 1.25f);
        }

        [Fact]
        public void HeSitsOnASeatWhenAskedAndStandsWithAJump()
        {
            var motor = OnFloor();
            // The seat box is 0.6 m across, with its top at Sky + 0.5, 1.2 m ahead of him.
            var chair = Box(new Vector3(0f, Sky + 0.25f, 1.2f), new Vector3(0.6f, 0.5f, 0.6f));
            // Configure is given Vector3.back, the direction from the seat toward where he stands.
            chair.AddComponent<SwingSeat>().Configure(Vector3.back);
            // Ten frames after T he must be seated on this very seat.
            At(1, "key press T");
            Frames(10);
            Assert.True(motor.Seated);
            Assert.Same(chair.GetComponent<SwingSeat>(), motor.SeatedOn);
            At(30, "key press Space");
            Frames(40);
            Assert.False(motor.Seated);
            // After Space stands him up, his body must not be left kinematic.
            Assert.False(motor.GetComponent<Rigidbody>().isKinematic);
        }

        [Fact]
        public void ReversingAtARunSkidsAndBrakesFirst()
        {
            // Starting at z -20 keeps 80 frames of running on the floor. W is swapped for S on the
            // same frame; two frames later the drift must be engaged, and three after that he must
            // still be moving along +z.
            var motor = OnFloor(0f, -20f);
            At(1, "key down W");
            At(80, "key up W");
            At(80, "key down S");
            Frames(82);
            Assert.True(motor.DriftEngaged);
            Frames(3);
            Assert.True(motor.Velocity.z > 0f, "still sliding forward: " + motor.Velocity);
        }

        [Fact]
        public void TheMouseOrbitsTheCameraWhichFollowsHimBehind()
        {
            var motor = OnFloor();
            var rig = Object.FindFirstObjectByType<SwingCameraRig>();
            // A click at screen centre is followed by a move 100 px right, and six frames later
            // the yaw must lie between 5 and 30.
            At(1, "mouse click 640 360");
            At(3, "mouse move 740 360");
            Frames(6);
            Assert.InRange(rig.LookYaw, 5f, 30f);
            // The camera must sit exactly distance from a pivot pivotHeight above his feet. The
            // pivot-to-camera vector must point against the camera's forward, so the camera looks
            // back at him.
            Vector3 toCam = Camera.main.transform.position - (motor.transform.position + Vector3.up * rig.pivotHeight);
            Assert.InRange(toCam.magnitude, rig.distance - 0.01f, rig.distance + 0.01f);
            Assert.True(Vector3.Dot(toCam, Camera.main.transform.forward) < 0f, "behind him");
        }

        [Fact]
        public void OverlappingAWallHeIsPushedOutOfIt()
        {
            var motor = OnFloor();
            // The wall's face is 0.25 m inside his capsule; his own push-out moves him before physics does.
            Box(new Vector3(0f, Sky + 1.5f, 0.4f), new Vector3(4f, 3f, 0.6f));
            Frames(2);
            // LastPenetrationPush is how far the motor's own push-out moved him, 0.2 to 0.25 m.
            // Two frames on, his centre must be behind z -0.2.
            Assert.InRange(motor.LastPenetrationPush, 0.2f, 0.25f);
            Assert.True(motor.transform.position.z < -0.2f, "out of the wall: " + motor.transform.position);
        }

        [Fact]
        public void InTheSeaHeFloatsSwimsAndJumpsOut()
        {
            var motor = Play();
            // The x is the city's half-width plus the quay, turned from source units into metres,
            // and then 30 m further out.
            float x = (SwingTraffic.CityHalfX + SwingOcean.Quay) / SwingPlayerMotor.SourceUnitsPerMetre + 30f;
            Place(motor, new Vector3(x, SwingOcean.RestY, -150f));
            // He is put at the sea's rest height. Forty frames later the swim must be holding him,
            // no more than 4 m below it.
            Frames(40);
            Assert.True(SwingSwim.Holding);
            Assert.InRange(motor.transform.position.y, SwingOcean.RestY - 4f, SwingOcean.RestY);
            At(1, "key down W");
            Frames(60);
            // Sixty frames of W move him only 1 to 4 m along +z from -150.
            Assert.InRange(motor.transform.position.z, -149f, -146f);
            At(1, "key press Space");
            Frames(3);
            Assert.False(SwingSwim.Holding);
            Assert.True(motor.Velocity.y > 0f);
        }

        [Fact]
        public void AFreeRunnerLandingHardAtARunRollsAndKeepsHisSpeed()
        {
            // E and W are held before he is lifted 6 m over the floor at z -20 and given 8 m/s
            // forward, so he lands hard at a run.
            var motor = OnFloor();
            At(1, "key down W");
            At(1, "key down E");
            Frames(3);
            Place(motor, new Vector3(0f, Sky + 6f, -20f));
            motor.GetComponent<Rigidbody>().linearVelocity = new Vector3(0f, 0f, 8f);
            bool rolled = false;
            // Rolling is ORed every frame. On landing he must keep more than 5 m/s along z.
            for (int i = 0; i < 60; i++) { Frames(1); rolled |= motor.Rolling; }
            Assert.True(rolled);
            Assert.True(motor.Grounded);
            Assert.True(motor.Velocity.z > 5f, "kept his run: " + motor.Velocity);
        }

        [Fact]
        public void AJumpAlongAWallWithTheFreeRunButtonRunsOnIt()
        {
            // He starts at x 0.2, 0.6 m from the face of a 0.4 m thick wall at x 0.8 that spans z
            // 5 to 25 and rises 8 m. Space comes 70 frames into the run along it.
            var motor = OnFloor(0.2f, -5f);
            Box(new Vector3(1f, Sky + 4f, 15f), new Vector3(0.4f, 8f, 20f));
            At(1, "key down W");
            At(1, "key down E");
            At(70, "key press Space");
            bool ran = false;
            // The loop stops on the first frame of wall running. Twenty frames later he must still
            // be on the wall, above Sky + 1.
            for (int i = 0; i < 130 && !ran; i++) { Frames(1); ran = motor.FreeWallRunning; }
            Assert.True(ran);
            Frames(20);
            Assert.True(motor.FreeWallRunning);
            Assert.True(motor.transform.position.y > Sky + 1f, "held up on the wall: " + motor.transform.position);
        }

        [Fact]
        public void OnAPerchPolesTopHeStandsAndIsDrawnToItsMiddle()
        {
            var motor = Play();
            // The first perch pole in the city's box list is used, with its top taken from source
            // units into metres.
            var pole = SwingCityBoxes.Boxes.Find(SwingCityBoxes.IsPerchPole);
            Vector3 top = new Vector3(pole.x, pole.top, pole.z) / SwingPlayerMotor.SourceUnitsPerMetre;
            // He is put 0.15 m off its centre in x and half a metre up. After 60 frames he must
            // stand within 2 cm of its middle.
            Place(motor, top + new Vector3(0.15f, 0.5f, 0f));
            Frames(60);
            Assert.True(motor.Grounded);
            Assert.True(motor.AntennaPerch);
            Assert.InRange(motor.transform.position.x - top.x, -0.02f, 0.02f);
        }

        [Fact]
        public void InTheTowersLobbyHisRunIsHeldToTheIndoorPace()
        {
            var motor = Play();
            float u = SwingPlayerMotor.SourceUnitsPerMetre;
            // The point (8, 0.25, -19) must be inside the tower. IsInsideTower is asked about the
            // same spot in source units, at a height of 0.3.
            Place(motor, new Vector3(8f, 0.25f, -19f));
            Frames(5);
            Assert.True(SwingApartment.IsInsideTower(8f * u, 0.3f * u, -19f * u));
            At(1, "key down W");
            float top = 0f;
            // The fastest speed is taken while he runs toward z 19, for at most 180 frames, and it
            // must be 85 to 100 % of IndoorPace.
            for (int i = 0; i < 180 && motor.transform.position.z < 19f; i++) { Frames(1); top = Mathf.Max(top, motor.Velocity.magnitude); }
            // Flat out he would pass it (his sprint asks for 12.6 m/s); the ground step settles a
            // little under what is asked.
            Assert.InRange(top, SwingPlayerMotor.IndoorPace * 0.85f, SwingPlayerMotor.IndoorPace);
        }
    }
}
