/*
 * Tests the cutscene player and the scripted actor on the headless host. Each cutscene test builds
 * shots (a camera eye and look over a span of seconds), cues that run callbacks at set times and
 * spoken lines. It hands them to SwingCutscene.Play, steps frames, then checks the main camera,
 * the drawn text, the lens material and which callbacks have fired. The first two tests boot the
 * world first; the last two step frames without calling Host.Boot. The actor test walks an extra
 * to a mark, replays a recorded take relative to that mark and knocks him into a ragdoll.
 */
using System.Collections.Generic;
using Swing.UnityPort;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Swing.Tests
{
    public class CutsceneTests : Scene
    {
        /// <summary>
        /// The eye's x equals the start time, so a shot at 0 sees from (0, 5, -10) and one at 1
        /// from (1, 5, -10); both get Vector3.up as their look.
        /// </summary>
        static SwingCutscene.Shot Shot(float at, float len) => new SwingCutscene.Shot
        { at = at, len = len, eye = new Vector3(at, 5f, -10f), look = Vector3.up };

        [Fact]
        public void ShotsCuesAndLinesPlayThenHandTheCameraBack()
        {
            Host.Boot(typeof(SwingWorldSession).Assembly);
            Frames(2);
            bool cued = false, ended = false;
            var shots = new List<SwingCutscene.Shot> { Shot(0f, 1f), Shot(1f, 1f) };
            var cues = new List<SwingCutscene.Cue> { new SwingCutscene.Cue { at = 0.5f, act = () => cued = true } };
            var lines = new List<SwingCutscene.Line> { new SwingCutscene.Line { at = 0.2f, len = 1f, who = "BLUE", text = "Took you long enough." } };
            SwingCutscene.Play("test", shots, cues, lines, () => Vector3.zero, () => ended = true);
            // Forty frames stay inside the first shot, so the camera must sit within 0.2 of that
            // shot's eye, the line starting at 0.2 must be drawn and the cue at 0.5 must have run.
            Frames(40);
            Assert.True(SwingCutscene.Playing);
            Assert.True(SwingHomeScreen.HudSuppressed);
            Assert.True((Camera.main.transform.position - new Vector3(0f, 5f, -10f)).magnitude < 0.2f);
            // Host.Drawn holds the text entries drawn on screen; the spoken line is found by a
            // substring match.
            Assert.Contains(Host.Drawn, d => d.text.Contains("Took you long enough."));
            Assert.True(cued);
            // Ninety more frames run past the second shot's end at time 2. By then the end
            // callback has fired and Playing is false again.
            Frames(90);
            Assert.True(ended);
            Assert.False(SwingCutscene.Playing);
        }

        [Fact]
        public void TheEngineHandsEachFrameToTheLensWhichFocusesAsTheShotSays()
        {
            Host.Boot(typeof(SwingWorldSession).Assembly);
            Frames(2);
            var shots = new List<SwingCutscene.Shot> { Shot(0f, 1f), Shot(1f, 1f) };
            // Shot is a reference type, since its fields are set through the list indexer, so
            // these focus and aperture values reach the shots that Play receives.
            shots[0].focus = 3f; shots[0].aperture = 5f;
            shots[1].focus = 12f; shots[1].aperture = 2f;
            SwingCutscene.Play("lens", shots, new List<SwingCutscene.Cue>(), null, null, null);
            var lens = Camera.main.GetComponent<SwingCutsceneLens>();
            // Reflection reads the lens's private _mat field, the material whose shader floats
            // carry the focus and aperture.
            var mat = (Material)typeof(SwingCutsceneLens).GetField("_mat", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(lens);
            int focus = Shader.PropertyToID("_Focus"), aperture = Shader.PropertyToID("_Aperture");
            // The aperture is tuned at 1080 rows and scales with the rows the camera draws.
            float k = (int)(Camera.main.rect.height * Screen.height) / 1080f;
            // Twenty frames fall inside the first shot, so the material carries focus 3 and
            // aperture 5·k.
            Frames(20);
            Assert.Equal(3f, mat.GetFloat(focus));
            Assert.Equal(5f * k, mat.GetFloat(aperture), 4);
            // Sixty frames more put the clock inside the second shot, and its focus 12 and
            // aperture 2·k replace the first shot's values.
            Frames(60);
            Assert.Equal(12f, mat.GetFloat(focus));
            Assert.Equal(2f * k, mat.GetFloat(aperture), 4);
        }

        [Fact]
        public void AGapBetweenShotsIsJumpedRunningItsCuesButNotItsSounds()
        {
            bool act = false, sound = false;
            var cues = new List<SwingCutscene.Cue>
            {
                new SwingCutscene.Cue { at = 3f, act = () => act = true },
                new SwingCutscene.Cue { at = 4f, act = () => sound = true, sound = true },
            };
            // Play returns the running cutscene; its Now is the cutscene clock checked below.
            var cut = SwingCutscene.Play("gap", new List<SwingCutscene.Shot> { Shot(0f, 1f), Shot(10f, 1f) }, cues, null, null, null);
            Frames(70);
            // After seventy frames the clock has reached the second shot at 10, so the empty span
            // from 1 to 10 was jumped.
            Assert.True(cut.Now >= 10f);
            // The plain cue at 3 lies in the jumped span and still ran; the cue at 4 is flagged as
            // a sound and did not.
            Assert.True(act);
            Assert.False(sound);
        }

        [Fact]
        public void AnExtraWalksToHisMarkPlaysATakeAndGoesDownIntoARagdoll()
        {
            // The extra is placed at (500, 0, 500).
            var actor = SwingActor.Create("Extra", SwingCharacterSkin.Default(), new Vector3(500f, 0f, 500f), 0f);
            // The path has one mark, three units ahead along z.
            actor.Walk(new[] { new Vector3(500f, 0f, 503f) });
            Frames(240);
            Assert.True(actor.Arrived);
            Assert.True((actor.Feet - new Vector3(500f, 0f, 503f)).magnitude < 0.5f);
            bool out_ = false;
            var take = new SwingTake();
            take.frames.Add(new SwingTake.Frame { t = 0f, p = Vector3.zero, g = true });
            take.frames.Add(new SwingTake.Frame { t = 1f, p = new Vector3(0f, 0f, 2f), g = true });
            // Take positions are offsets from the mark given here. The last frame's p of (0, 0, 2)
            // at t = 1 puts the feet at (500, 0, 503) + (0, 0, 2) = (500, 0, 505), the point
            // checked after the end callback.
            actor.PlayTake(take, new Vector3(500f, 0f, 503f), end: () => out_ = true);
            Frames(70);
            Assert.True(out_);
            Assert.True((actor.Feet - new Vector3(500f, 0f, 505f)).magnitude < 0.05f);
            // The knock vector points mostly along +x with some lift; ten frames later the actor
            // must be down.
            actor.Knock(new Vector3(3f, 1f, 0f));
            Frames(10);
            Assert.True(actor.Down);
        }
    }
}
