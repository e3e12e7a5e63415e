/*
 * Drives a headless Unity host frame by frame, scheduling scripted key presses at frame numbers
 * counted from Host.Frame. Taped builds the shared start: the player, with the replay tape and the
 * path recorder, already past the title. The tests record a walk and have the director film it
 * back, check that the tape's particle ring grows and plays back through pooled systems, and read
 * and export take files. They also check where falling debris is heard and at what trim, how the
 * carcass wounds, tears and stains, and that a landing panel splinters. Tests that change HOME,
 * Resources.Root, a trim, gore or the time scale put them back in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using Swing.UnityPort;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Swing.Tests
{
    /// <summary>The path recorder and the tape, the director that films a take, sound, debris and the shark's carcass.</summary>
    public class ReplayTests : Scene
    {
        /// <summary>The start's player on a floor, past the title, with the recorder and the tape beside him.</summary>
        static SwingPlayerMotor Taped()
        {
            var webs = WebTests.Hero(10f);
            // Both objects are added before PastTheTitle, so they are in the scene when play
            // starts.
            new GameObject("~SwingReplay").AddComponent<SwingReplay>();
            new GameObject("~SwingPathRecorder").AddComponent<SwingPathRecorder>();
            WebTests.PastTheTitle();
            return webs.GetComponent<SwingPlayerMotor>();
        }

        [Fact]
        public void KRecordsHisWalkLSavesItAndTheDirectorFilmsItWithTheWorld()
        {
            var him = Taped();
            // K on the next frame starts recording, W is held from frame +10 to +200, and L at
            // +220 stops recording and saves the take.
            ScriptedInput.Add(Host.Frame + 1, "key press K");
            ScriptedInput.Add(Host.Frame + 10, "key down W");
            ScriptedInput.Add(Host.Frame + 200, "key up W");
            ScriptedInput.Add(Host.Frame + 220, "key press L");
            // 225 frames run a few frames past the L press, so the save has already happened when
            // the asserts run.
            Frames(225);
            Assert.False(SwingPathRecorder.Recording);
            Assert.False(SwingReplay.Taping);
            Assert.True(SwingReplay.Ready);
            string take = SwingPathRecorder.LastFile;
            Assert.StartsWith(SwingPathRecorder.Folder, take);
            var shots = SwingDirector.Read(take);
            // The recording ran for about 219 frames, so more than 200 points means roughly one
            // point a frame.
            Assert.True(shots.Count > 200);
            Assert.True((shots[shots.Count - 1].him - shots[0].him).magnitude > 1f, "he walked");

            // Filmed from the settings row: the world is posed from the tape, the camera is the take's.
            SwingDirector.OpenTake(take, fromMenu: true);
            Assert.True(SwingDirector.On);
            Assert.True(SwingReplay.Replaying);
            Frames(2);
            // His root stays live; his body is posed from the tape.
            var body = him.transform.Find("Body");
            // The 0.3 m tolerance allows the pose to be a frame off the take's first point.
            Assert.True((body.position - shots[0].him).magnitude < 0.3f, "his body stands where the take began");
            Assert.True((Camera.main.transform.position - shots[0].cp).magnitude < 0.3f);
            // A point's t is in seconds, so at 60 frames a second t × 60 frames plus ten spare
            // frames runs past the take's end.
            Frames((int)(shots[shots.Count - 1].t * 60f) + 10);
            Assert.False(SwingDirector.On);
            Assert.False(SwingReplay.Replaying);
            Assert.True((body.position - him.transform.position).magnitude < 0.01f, "his body is back on him");

            // J saves the rolling minute to a new file and opens it; Escape closes it.
            ScriptedInput.Add(Host.Frame + 70, "key press J");
            // J is pressed at +70, and 72 frames run to that press and two frames past it.
            Frames(72);
            Assert.True(SwingDirector.On);
            Assert.Equal(SwingPathRecorder.LastFile, SwingDirector.Open);
            // The rolling minute was still recording after the take was saved, so it is longer
            // than the take.
            Assert.True(SwingPathRecorder.LastSeconds > shots[shots.Count - 1].t, "the rolling minute holds the take and what came after");
            ScriptedInput.Add(Host.Frame + 1, "key press Escape");
            Frames(2);
            Assert.False(SwingDirector.On);
        }

        [Fact]
        public void TheTapeKeepsASmokeOfThousandsGrowingItsParticleRingAndPlaysItBackPooled()
        {
            Taped();
            // The 20-second lifetime and the cap of 5000 keep the emitted particles alive for the
            // whole loop.
            var smoke = new GameObject("Smoke").AddComponent<ParticleSystem>();
            smoke.transform.position = new Vector3(3f, 2f, 3f);
            var main = smoke.main;
            main.startLifetime = 20f;
            main.maxParticles = 5000;
            SwingReplay.StartTaping();
            // Taken every frame, as after a blast.
            SwingReplay.Dense(5f);
            // 150 frames at 20 particles each gives 3000 particles, of which at least 2500 must
            // still be alive.
            for (int i = 0; i < 150; i++) { smoke.Emit(20); Frames(1); }
            Assert.True(smoke.particleCount >= 2500);
            // The ring is a private field, so it is read by reflection from the one SwingReplay in
            // the scene.
            var ring = (Array)typeof(SwingReplay).GetField("_cp", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(UnityEngine.Object.FindFirstObjectByType<SwingReplay>());
            // It began at 16384 and doubles as the taped particles pass it.
            Assert.True(ring.Length > 16384, "ring " + ring.Length);
            SwingReplay.StopTaping();

            Assert.True(SwingReplay.Begin());
            // Poses the tape one second in, while the smoke was still growing, so fewer particles
            // are shown than are alive now.
            SwingReplay.Pose(SwingReplay.From + 1f);
            Frames(2);
            // While the replay runs, the live system is hidden and its taped particles are drawn
            // by the pool.
            Assert.False(smoke.GetComponent<ParticleSystemRenderer>().enabled);
            var pooled = GameObject.Find("~SwingReplayPool").GetComponentsInChildren<ParticleSystem>();
            int shown = pooled.Sum(p => p.particleCount);
            // Between 1 and count − 1 means the pool showed some of the taped particles but not
            // all those alive at the end.
            Assert.InRange(shown, 1, smoke.particleCount - 1);
            SwingReplay.End();
            Assert.True(smoke.GetComponent<ParticleSystemRenderer>().enabled);
        }

        [Fact]
        public void ATakeIsExportedAndNoTakeOpensNothing()
        {
            string home = Environment.GetEnvironmentVariable("HOME");
            // A fresh folder under temp stands in as HOME, so the export lands somewhere the
            // finally block can delete.
            string tmp = Path.Combine(Path.GetTempPath(), "swing-home-" + Guid.NewGuid().ToString("N"));
            try
            {
                Environment.SetEnvironmentVariable("HOME", tmp);
                string take = Path.Combine(tmp, "path_1.json");
                Directory.CreateDirectory(tmp);
                // The first point carries a camera (cp, cr, cf) and the second does not, which is
                // what cam reports for each shot.
                File.WriteAllText(take, "{\n  \"points\": [\n    {\"t\":0,\"p\":[1,2,3],\"cp\":[0,1,2],\"cr\":[0,0,0,1],\"cf\":[55]},\n    {\"t\":1.5,\"p\":[1,2,4]}\n  ]\n}\n");
                var shots = SwingDirector.Read(take);
                Assert.Equal(2, shots.Count);
                Assert.Equal(new Vector3(1, 2, 3), shots[0].him);
                Assert.True(shots[0].cam);
                Assert.Equal(55f, shots[0].cf);
                Assert.False(shots[1].cam);
                string to = SwingDirector.Export(take);
                // An export copies the take, unchanged, into HOME/Movies/SWING under its own file
                // name.
                Assert.Equal(Path.Combine(tmp, "Movies", "SWING", "path_1.json"), to);
                Assert.Equal(File.ReadAllText(take), File.ReadAllText(to));

                // A take that does not exist gives a null export, and opening it leaves the
                // director off.
                Assert.Null(SwingDirector.Export(Path.Combine(tmp, "gone.json")));
                SwingDirector.OpenTake(Path.Combine(tmp, "gone.json"), fromMenu: true);
                Assert.False(SwingDirector.On);
            }
            finally
            {
                // The finally block restores HOME and deletes the folder, even if an assert fails.
                Environment.SetEnvironmentVariable("HOME", home);
                if (Directory.Exists(tmp)) Directory.Delete(tmp, true);
            }
        }

        /// <summary>A floor of 60 m square, its top at y 0.</summary>
        static void Floor()
        {
            var floor = GameObject.CreatePrimitive(PrimitiveType.Cube);
            floor.transform.position = new Vector3(0f, -0.5f, 0f);
            floor.transform.localScale = new Vector3(60f, 1f, 60f);
        }

        [Fact]
        public void FallingWreckageSoundsWhereItLandsAtItsGroupsTrim()
        {
            string root = Resources.Root;
            string tmp = Path.Combine(Path.GetTempPath(), "swing-sfx-" + Guid.NewGuid().ToString("N"));
            try
            {
                // The plainest clip: a tenth of a second of silence, the fallback of every impact.
                Directory.CreateDirectory(Path.Combine(tmp, "SFX"));
                var wav = new MemoryStream();
                var w = new BinaryWriter(wav);
                // A RIFF size of 36 + 8820 covers the header fields after it plus the data chunk.
                w.Write("RIFF".ToCharArray()); w.Write(36 + 8820); w.Write("WAVEfmt ".ToCharArray());
                // Mono, 16-bit, 44100 Hz gives 88200 bytes a second, so 8820 bytes of zeros lasts
                // 0.1 s.
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(44100); w.Write(88200); w.Write((short)2); w.Write((short)16);
                w.Write("data".ToCharArray()); w.Write(8820); w.Write(new byte[8820]);
                File.WriteAllBytes(Path.Combine(tmp, "SFX", "impact_concrete.wav"), wav.ToArray());
                // The tower's plan is read once a run, from whatever folder the first boot saw: it
                // goes here too, or every later test would have no tower.
                Directory.CreateDirectory(Path.Combine(tmp, "Apartment"));
                File.Copy(Path.Combine(root, "Apartment", "plan.json"), Path.Combine(tmp, "Apartment", "plan.json"));
                // The game is booted only after Root points at the temp folder, so its sounds load
                // from there.
                Resources.Root = tmp;
                Host.Boot(typeof(SwingWorldSession).Assembly);
                Frames(2);
                Floor();
                // The trim is set before the piece falls, so its impact plays at −6 dB.
                SwingSfx.TrimWeapons = -6f;
                var piece = GameObject.CreatePrimitive(PrimitiveType.Cube);
                piece.transform.position = new Vector3(5f, 3f, 5f);
                piece.transform.localScale = Vector3.one * 0.2f;
                piece.AddComponent<Rigidbody>();
                // The piece is metal, but impact_concrete is the only clip in the folder, so that
                // is the clip it is heard with.
                piece.AddComponent<SwingDebris>().stuff = SwingBreakable.Stuff.Metal;
                Frames(60);
                // Of every source playing the impact clip, the one nearest the piece is taken as
                // its landing.
                var heard = UnityEngine.Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None)
                    .Where(s => s.clip != null && s.clip.name == "impact_concrete")
                    .OrderBy(s => (s.transform.position - piece.transform.position).sqrMagnitude).First();
                Assert.True((heard.transform.position - piece.transform.position).magnitude < 0.5f);
                Assert.Equal(8f, heard.minDistance);
                Assert.Equal(200f, heard.maxDistance);
                Assert.Equal(0.15f, heard.reverbZoneMix, 3);
                // -6 dB on the guns' group: half the level it has at no trim.
                SwingSfx.TrimWeapons = 0f;
                // The volume was fixed when the sound started at −6 dB, so resetting the trim
                // first does not change it; 10^(−6/20) ≈ 0.501.
                Assert.Equal(SwingSfx.LevelOf("impact_concrete") * 0.35f * 0.501f, heard.volume, 3);

                // In slow motion at half speed the mix is pitched down to three quarters (give or take its wander).
                Time.timeScale = 0.5f;
                var far = new Vector3(-20f, 1f, -20f);
                SwingSfx.BulletImpact(far, SwingSfx.Surface.Wood, 1f);
                var slow = UnityEngine.Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None)
                    .First(s => s.clip != null && s.transform.position == far);
                Assert.InRange(slow.pitch, 0.75f * 0.92f, 0.75f * 1.08f);
            }
            finally
            {
                SwingSfx.TrimWeapons = 0f;
                Time.timeScale = 1f;
                Resources.Root = root;
                // Host.Reset runs after Root is restored, so later tests boot from the real
                // folder.
                Host.Reset();
                Directory.Delete(tmp, true);
            }
        }

        [Fact]
        public void TheCarcassWoundsOpensAndTearsAtItsTailAndItsBloodDriesIntoStains()
        {
            Floor();
            var carcass = SwingSharkCarcass.Spawn(new Vector3(0f, 1f, 0f), Quaternion.identity, Vector3.zero, 10f);
            Frames(2);
            var tail = carcass.transform.Find("Rear/Tail");
            var breakable = carcass.GetComponent<SwingBreakable>();
            var skin = tail.GetComponentsInChildren<MeshCollider>().First();
            // A point in the carcass's local space near the tail end, hit sideways along its −x
            // axis.
            Vector3 at = carcass.transform.TransformPoint(new Vector3(0.1f, 0f, -2.45f));
            Vector3 dir = -carcass.transform.right;

            // A light hit only wounds it; a hard one opens the wound and tears the tail off.
            breakable.Redirect(skin, at, dir, 1f);
            // After the force-1 hit the tail still hangs under Rear.
            Assert.Equal(carcass.transform.Find("Rear"), tail.parent);
            breakable.Redirect(skin, at, dir, 3f);
            // After the force-3 hit at the same point the tail is reparented to the carcass root,
            // which means it was torn off.
            Assert.Equal(carcass.transform, tail.parent);

            var drops = UnityEngine.Object.FindObjectsByType<SwingDrop>(FindObjectsSortMode.None);
            // The hits spawn at least 24 blood drops, which are held in this array to follow
            // through the frames.
            Assert.True(drops.Length >= 24);
            Frames(180);
            // Landed drops are flat stains, still and out of the physics.
            var stains = drops.Where(d => d != null && !d.enabled).ToList();
            Assert.NotEmpty(stains);
            Assert.All(stains, d => Assert.Equal(0.0012f, d.transform.localScale.y, 4));

            // With gore off a hit leaves no wound and no blood.
            SwingBreakable.GoreOn = false;
            try
            {
                int before = UnityEngine.Object.FindObjectsByType<SwingDrop>(FindObjectsSortMode.None).Length;
                // A second spot, forward on the body, so this hit cannot land on the wound the
                // earlier hits opened.
                breakable.Redirect(skin, carcass.transform.TransformPoint(new Vector3(0.1f, 0f, 1.6f)), dir, 3f);
                Assert.Equal(before, UnityEngine.Object.FindObjectsByType<SwingDrop>(FindObjectsSortMode.None).Length);
            }
            finally { SwingBreakable.GoreOn = true; }
        }

        [Fact]
        public void AHardPanelLandingSplintersItOnceIntoTwoHalves()
        {
            Floor();
            var panel = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // The panel starts 8 m above the floor's top, and 90 frames give it time to fall and
            // land.
            panel.transform.position = new Vector3(0f, 8f, 0f);
            panel.transform.localScale = new Vector3(0.8f, 0.05f, 0.4f);
            panel.AddComponent<Rigidbody>();
            var d = panel.AddComponent<SwingDebris>();
            d.lands = SwingDebris.Lands.Panel;
            d.stuff = SwingBreakable.Stuff.Wood;
            Frames(90);
            var halves = UnityEngine.Object.FindObjectsByType<SwingDebris>(FindObjectsSortMode.None);
            Assert.Equal(2, halves.Length);
            // Each half is 0.4 wide in x, half of the panel's 0.8.
            Assert.All(halves, h => Assert.Equal(0.4f, h.transform.localScale.x, 3));
            // The halves land as Plain, so they do not splinter again and the panel breaks only
            // once.
            Assert.All(halves, h => Assert.Equal(SwingDebris.Lands.Plain, h.lands));
        }
    }
}
