/*
 * Exercises the sandbox's gun range: the range and its rings, the lesson from its ring to the
 * results, a replayed stage, rounds against a board and a crook, the gun wheel, the wanted level
 * after harm, and the cover drill. Sandbox boots and clicks SANDBOX, then waits 200 frames for the
 * range to stand; LessonBegun clears the kept best score and presses T on the lesson ring. Input
 * is queued against Time.frameCount or Host.Frame ahead of the Frames call meant to see it. The
 * lesson and cover drill PlayerPrefs keys are deleted first, so what is read back comes from this
 * run.
 */
using System.Linq;
using Swing.UnityPort;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Swing.Tests
{
    public class RangeTests : Scene
    {
        [Fact]
        public void TheRangeStandsWithItsRingsAndTheHouseRingIsHis()
        {
            Host.Boot(typeof(SwingWorldSession).Assembly);
            // The click at (100, 255) on frame 10 picks SANDBOX, and 200 frames let it finish
            // coming up.
            ScriptedInput.Add(10, "mouse click 100 255");   // SANDBOX
            Frames(200);
            Assert.False(SwingHomeScreen.HudSuppressed);
            Assert.True(SwingGunRange.Built);
            var rb = Object.FindAnyObjectByType<SwingPlayerMotor>().GetComponent<Rigidbody>();
            // Standing on the house ring must give AtStartRing 2 within 20 frames, and 6 m to the
            // side it must give 0.
            rb.position = SwingGunRange.HouseRing + Vector3.up * 0.1f;
            Frames(20);
            Assert.Equal(2, SwingRangeMission.AtStartRing);
            Assert.True(SwingOwnsY.Any);
            rb.position = SwingGunRange.HouseRing + Vector3.right * 6f;
            Frames(5);
            Assert.Equal(0, SwingRangeMission.AtStartRing);
        }

        [Fact]
        public void TheRangeHoldsWhatIsInsideAndOpensAtItsDoor()
        {
            // The range is built at x 1000, turned by 90. Clear runs in finally, so the range is
            // removed even when an assert fails.
            SwingGunRange.Build(new Vector3(1000f, 0f, 0f), 90f);
            try
            {
                Assert.True(SwingGunRange.Holds(SwingGunRange.LessonRing));
                // A point 10 m short of the build origin is outside the range.
                Assert.False(SwingGunRange.Holds(new Vector3(990f, 1f, 0f)));
                // FrontOpenNear reads 1 at the door and 0 at the house finish.
                Assert.Equal(1f, SwingGunRange.FrontOpenNear(SwingGunRange.Door), 3);
                Assert.Equal(0f, SwingGunRange.FrontOpenNear(SwingGunRange.HouseFinish));
                Assert.Equal(4, SwingGunRange.Stages.Count);
                SwingGunRange.DrillCratesBreak();
                // Breaking the drill crates deactivates crate A's object.
                Assert.False(SwingGunRange.Drill.crateA.gameObject.activeSelf);
            }
            finally { SwingGunRange.Clear(); }
        }

        /// <summary>Into the sandbox with the range built; his body.</summary>
        static Rigidbody Sandbox()
        {
            Host.Boot(typeof(SwingWorldSession).Assembly);
            ScriptedInput.Add(10, "mouse click 100 255");   // SANDBOX
            Frames(200);
            return Object.FindAnyObjectByType<SwingPlayerMotor>().GetComponent<Rigidbody>();
        }

        /// <summary>In the sandbox, the lesson begun from its ring with no best score kept.</summary>
        static SwingGunner LessonBegun()
        {
            var rb = Sandbox();
            var gun = rb.GetComponent<SwingGunner>();
            // The best score is deleted, so the value read back at the end is this run's.
            PlayerPrefs.DeleteKey("swing.range.lesson.bestScore");
            rb.position = SwingGunRange.LessonRing + Vector3.up * 0.1f;
            // T ten frames later, with him on the lesson ring, begins the lesson.
            ScriptedInput.Add(Time.frameCount + 10, "key press T");
            Frames(20);
            return gun;
        }

        [Fact]
        public void TheLessonRunsFromItsRingThroughItsStagesToTheResults()
        {
            var gun = LessonBegun();
            Assert.True(SwingRangeMission.MenuLesson);
            Assert.True(SwingAbilityWheel.GunnerEnabled);
            int shots = gun.ShotCount;
            // Each stage waits for its gun in his hands; each board that stands is struck.
            for (int f = 0; f < 3000 && !SwingRangeMission.ResultsUp; f++)
            {
                // Boards that are up and not yet hit are struck at their centre with the current
                // gun. When none stand and no swap is under way, the weapon is (f / 20) % 4, so
                // the four guns cycle every 20 frames (f = 45 gives weapon 2) until a stage takes
                // one.
                var up = SwingRangeTarget.All.Where(t => t.Up && !t.Hit).ToList();
                if (up.Count == 0 && !gun.IsSwapping) gun.MissionWeapon((SwingGunner.Weapon)(f / 20 % 4), 0);
                foreach (var t in up) t.Strike(t.Centre, gun.Current);
                Frames(1);
            }
            Assert.True(SwingRangeMission.ResultsUp);
            Assert.True(SwingCard.Up);
            // Strike is called directly, so no round is fired and ShotCount is unchanged.
            Assert.Equal(gun.ShotCount, shots);
            // Every board struck dead centre with no round spent: full marks.
            Assert.Equal(10000f, PlayerPrefs.GetFloat("swing.range.lesson.bestScore"));
        }

        [Fact]
        public void AStageReplayedWithYDropsTheHitsOfTheAttemptItDiscards()
        {
            var gun = LessonBegun();
            bool replayed = false;
            for (int f = 0; f < 3000 && !SwingRangeMission.ResultsUp; f++)
            {
                var up = SwingRangeTarget.All.Where(t => t.Up && !t.Hit).ToList();
                if (up.Count == 0 && !gun.IsSwapping) gun.MissionWeapon((SwingGunner.Weapon)(f / 20 % 4), 0);
                // The first time any board stands, one is struck and T replays the stage. Ten
                // frames pass, and continue skips striking the rest of that attempt.
                if (!replayed && up.Count > 0)
                {
                    // One board of the first stage struck, then a tap of Y plays the stage again.
                    up[0].Strike(up[0].Centre, gun.Current);
                    replayed = true;
                    ScriptedInput.Add(Time.frameCount + 1, "key press T");
                    Frames(10);
                    continue;
                }
                foreach (var t in up) t.Strike(t.Centre, gun.Current);
                Frames(1);
            }
            Assert.True(replayed);
            Assert.True(SwingRangeMission.ResultsUp);
            // Every board of the kept attempts struck dead centre: full marks, no more.
            Assert.Equal(10000f, PlayerPrefs.GetFloat("swing.range.lesson.bestScore"));
        }

        [Fact]
        public void HisRoundStrikesTheBoardInHisSightsAndPassesOneThatIsDown()
        {
            var rb = Sandbox();
            var gun = rb.GetComponent<SwingGunner>();
            SwingAbilityWheel.Reselect("GUNNER");
            ScriptedInput.Add(Time.frameCount + 1, "mouse move 640 360");
            ScriptedInput.Add(Time.frameCount + 2, "mouse down 640 360 right");   // aimed, the spread is small
            Frames(20);
            // A board six metres ahead of the view, its middle on the line through his head.
            Transform cam = Camera.main.transform;
            // The head is taken as 1.6 m above the body's position. The board is 6 m along the
            // camera's forward, turned to face back along it, and is 0.6 by 1.8 m.
            Vector3 head = rb.position + Vector3.up * 1.6f, look = cam.forward;
            var go = new GameObject("Board");
            go.transform.position = head + look * 6f;
            go.transform.rotation = Quaternion.LookRotation(-look);
            go.AddComponent<BoxCollider>().size = new Vector3(0.6f, 1.8f, 0.05f);
            var board = go.AddComponent<SwingRangeTarget>();
            float score = -1f;
            // Struck records the score, and -1 stays only if nothing struck the board.
            board.Struck = (t, s, at, w) => score = s;
            Frames(1);
            ScriptedInput.Add(Time.frameCount + 1, "mouse click 640 360");
            Frames(20);
            Assert.Equal(1, gun.ShotCount);
            Assert.Equal(-1f, score);                        // down, it lets the round by
            // Once raised, the board takes the next round: it ends hit and down with a score of
            // 0.85 to 1. The two rounds fired leave 10 in the gun.
            board.Raise();
            ScriptedInput.Add(Time.frameCount + 1, "mouse click 640 360");
            Frames(5);
            Assert.Equal(2, gun.ShotCount);
            Assert.True(board.Hit && !board.Up);
            Assert.InRange(score, 0.85f, 1f);                // near its middle, within the aimed spread
            Assert.Equal(10, gun.CurrentAmmo);
            // R fills the gun again after the reload's time.
            ScriptedInput.Add(Time.frameCount + 1, "key press R");
            Frames(3);
            // Three frames after R the reload is running, and 90 frames later the gun holds 12.
            Assert.True(gun.Reloading);
            Frames(90);
            Assert.Equal(12, gun.CurrentAmmo);
            // A crook standing in his sights takes the round.
            var o = SwingOpponentDirector.Live.Opponents.First(q => !SwingOpponentDirector.Off(q));
            Vector3 spot = (head + look * 5f) * 6.76f;
            o.anchor = new Vector3(spot.x, rb.position.y * 6.76f, spot.z);
            o.sx = spot.x; o.sz = spot.z;
            SwingOpponentPose.PrepareStanding(o, "idle");
            // After PrepareStanding puts the crook in the idle stance, its health must drop after
            // one shot.
            float health = o.health;
            ScriptedInput.Add(Time.frameCount + 1, "mouse click 640 360");
            Frames(3);
            Assert.True(o.health < health);
        }

        [Fact]
        public void TheGunWheelTakesTheGunHePointsAt()
        {
            var rb = Sandbox();
            var gun = rb.GetComponent<SwingGunner>();
            SwingAbilityWheel.Reselect("GUNNER");
            int f = Time.frameCount;
            // Alt is held, and the mouse goes to centre and then 120 px left, which lights the
            // sniper. Releasing Alt takes it, loaded with 5 rounds.
            ScriptedInput.Add(f + 2, "key down LeftAlt");
            ScriptedInput.Add(f + 4, "mouse move 640 360");
            ScriptedInput.Add(f + 6, "mouse move 520 360");          // to the left: the sniper
            Frames(8);
            Assert.True(SwingGunner.WheelUp);
            ScriptedInput.Add(Time.frameCount + 1, "key up LeftAlt");
            Frames(40);
            Assert.False(gun.WheelOpen);
            Assert.Equal(SwingGunner.Weapon.Sniper, gun.Current);
            Assert.Equal(5, gun.CurrentAmmo);
            // Let go with nothing lit, he keeps the gun he has.
            ScriptedInput.Add(Time.frameCount + 1, "key down LeftAlt");
            ScriptedInput.Add(Time.frameCount + 4, "key up LeftAlt");
            Frames(40);
            Assert.Equal(SwingGunner.Weapon.Sniper, gun.Current);
        }

        [Fact]
        public void HarmAPasserBySeesIsCalledInAsAStar()
        {
            var rb = Sandbox();
            // The first standing, living bystander with a root is chosen, and he is put 3 m to its
            // side, with its position divided by 6.76.
            var civ = SwingBystanders.Instance.Civs.First(c => c.root != null && c.state == "stand" && !c.isDead);
            rb.position = civ.pos / 6.76f + Vector3.right * 3f;
            Frames(2);
            float reach = SwingWitness.Reach;
            // Reach is zeroed only around the first Harm and then restored, so that harm goes
            // unseen and 200 frames bring no stars.
            SwingWitness.Reach = 0f;                          // nobody sees it
            SwingMorality.Harm(SwingMorality.Who.Defenceless, 1f, "test", rb.position);
            SwingWitness.Reach = reach;
            Frames(200);
            Assert.Equal(0, SwingWanted.Stars);
            SwingMorality.Harm(SwingMorality.Who.Defenceless, 1f, "test", rb.position);
            // CallInAfter seconds at 60 frames each, less 30 frames, is still too early. Sixty
            // more frames pass the call-in and give one star, with the police turned on him.
            Frames((int)(SwingWanted.CallInAfter * 60f) - 30);
            Assert.Equal(0, SwingWanted.Stars);               // not yet called in
            Frames(60);
            Assert.Equal(1, SwingWanted.Stars);
            Assert.True(SwingOpponentAI.PolicePlayerAggro);
            // Forget clears the stars at once.
            SwingWanted.Forget();
            Assert.Equal(0, SwingWanted.Stars);
        }

        [Fact]
        public void TheCoverDrillTakesHimFromCrateToCrateBeforeTheClock()
        {
            var rb = Sandbox();
            PlayerPrefs.DeleteKey("swing.range.coverdrill");
            Object.FindAnyObjectByType<SwingCameraRig>().SnapLook(90f, 0f);   // into the range
            rb.position = SwingGunRange.HouseRing + Vector3.up * 0.1f;
            ScriptedInput.Add(Time.frameCount + 10, "key press T");
            Frames(20);
            Assert.True(SwingRangeMission.InCoverDrill);
            var d = SwingGunRange.Drill;
            // SHIFT: in behind the first crate; the red stands for him to lean out to.
            ScriptedInput.Add(Time.frameCount + 1, "key press LeftShift");
            for (int i = 0; i < 120 && !d.red1.Up; i++) Frames(1);
            Assert.True(SwingCover.Holding);
            // The board is struck directly with a rifle and needs no round.
            d.red1.Strike(d.red1.Centre, SwingGunner.Weapon.Rifle);
            Frames(2);
            // Blind fire: three rounds from behind the crate, not leaning out.
            ScriptedInput.Add(Time.frameCount + 1, "mouse down 640 360 left");
            ScriptedInput.Add(Time.frameCount + 40, "mouse up 640 360 left");
            Frames(45);
            Assert.False(d.red1.Up);                          // the drill moved on to the next cover
            // SPACE with the stick toward the second crate, the first still before him the way
            // it faces: he runs on and holds the second.
            Object.FindAnyObjectByType<SwingCameraRig>().SnapLook(70f, 0f);
            // With the camera at yaw 70, the stick is pushed mostly forward for five frames, with
            // Space on the third. The loop then waits up to 180 frames for red2 to rise.
            ScriptedInput.Add(Time.frameCount + 1, "pad stick left 0.95 0.3");
            ScriptedInput.Add(Time.frameCount + 3, "key press Space");
            ScriptedInput.Add(Time.frameCount + 6, "pad stick left 0 0");
            for (int i = 0; i < 180 && !d.red2.Up; i++) Frames(1);
            Assert.True(SwingCover.Holding);
            Assert.True(d.blue.Up);
            // He must end within 2.8 m of crate B, measured flat.
            Vector3 b = d.crateB.position - rb.position;
            Assert.True(new Vector2(b.x, b.z).magnitude < 2.8f);
            d.red2.Strike(d.red2.Centre, SwingGunner.Weapon.Rifle);
            Frames(2);
            // After red2 is struck, a last Shift ends the drill. He must then be in the house,
            // with crate A's object inactive.
            ScriptedInput.Add(Time.frameCount + 1, "key press LeftShift");
            Frames(10);
            Assert.False(SwingRangeMission.InCoverDrill);
            Assert.True(SwingRangeMission.InHouse);
            Assert.False(d.crateA.gameObject.activeSelf);
        }
    }
}
