using System.Linq;
using System.Reflection;
using Swing.UnityPort;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.Video;
using Xunit;

namespace Swing.Tests
{
    /// <summary>The files the jobs load (the clips, the controls pages, NEWS 6's programmes), as
    /// the game reaches them from its start.</summary>
    public class AssetTests : Scene
    {
        const float U = 6.76f;

        /// <summary>Boots the game and leaves the title screen for the sandbox, until its swoop ends.</summary>
        static void Sandbox()
        {
            Host.Boot(typeof(SwingWorldSession).Assembly);
            ScriptedInput.Add(Host.Frame + 2, "key press Enter");
            Frames(3);
            for (int i = 0; i < 600 && SwingHomeScreen.HudSuppressed; i++) Frames(1);
        }

        static T Field<T>(object on, string name) =>
            (T)on.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(on);

        [Fact]
        public void HisStepsTakeAVoiceAndTheRoomBedFadesInIndoors()
        {
            Sandbox();
            // He walks right across the lobby.
            ScriptedInput.Add(Host.Frame + 1, "key down D");
            Frames(60);
            var sources = Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None);
            // A step on a one-shot voice, at the steps' low priority; the indoor bed on its own loop.
            var step = sources.Single(s => s.name.StartsWith("one-shot") && s.isPlaying && s.clip.name == "footstep_indoor");
            Assert.Equal(180, step.priority);
            var room = sources.Single(s => s.name == "loop room_tone");
            Assert.True(room.isPlaying && room.loop && room.volume > 0f);
        }

        [Fact]
        public void TheControlsTabListsItsPanelsAndOneOpensWithItsPages()
        {
            Host.Boot(typeof(SwingWorldSession).Assembly);
            Frames(2);
            int f = Host.Frame + 1;
            // Settings, down to CONTROLS, into its rows, down past its five settings to the first panel, View.
            foreach (var k in new[] { "Escape", "DownArrow", "Enter", "DownArrow", "DownArrow", "DownArrow", "DownArrow", "DownArrow", "Enter" })
                ScriptedInput.Add(f += 2, "key press " + k);
            Frames(22);
            var menu = Object.FindAnyObjectByType<SwingSettingsMenu>();
            Assert.True(Field<bool>(menu, "_pOpen"));
            Assert.Contains(Host.Drawn, d => d.text == "DRIVING");
            Assert.Contains(Host.Drawn, d => d.text == "PAGE");
            var page = Field<Texture2D>(menu, "_pTex");
            Assert.Equal("keys_0_0", page.name);
            Assert.Equal(1552, page.width);
            // Right turns to its second page.
            ScriptedInput.Add(Host.Frame + 1, "key press RightArrow");
            Frames(3);
            Assert.Equal("keys_0_1", Field<Texture2D>(menu, "_pTex").name);
        }

        [Fact]
        public void NewsSixAirsOnTheTimesSquareScreens()
        {
            Sandbox();
            var motor = Object.FindAnyObjectByType<SwingPlayerMotor>();
            Assert.True(SwingFastTravel.To(motor, 0f, -950f, out _));
            float frame = Host.FrameSeconds;
            Host.FrameSeconds = 1f / 4f;   // the first broadcast comes 25 to 50 s after he arrives
            try
            {
                VideoPlayer video = null;
                for (int i = 0; i < 400 && (video == null || !video.isPlaying); i++)
                {
                    Frames(1);
                    video = Object.FindAnyObjectByType<VideoPlayer>();
                }
                Assert.True(video != null && video.isPlaying);
                Assert.EndsWith("/TV/news_storm.mp4", video.url);
                Assert.Equal(60.0, video.length, 1);
                Assert.True(GameObject.Find("Times Square News").GetComponent<MeshRenderer>().enabled);
            }
            finally { Host.FrameSeconds = frame; }
        }

        [Fact]
        public void ACrimeVictimPleadsWithASubtitleAsLongAsHisLine()
        {
            Sandbox();
            Frames(4 * 90);   // a scene with victims waits for the four looks, one warmed every 90 frames
            typeof(SwingCrime).GetField("NextKind", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "MUGGING");
            Assert.True(SwingCrime.CallIn(300f, 900f));
            var motor = Object.FindAnyObjectByType<SwingPlayerMotor>();
            Vector3 site = SwingCrime.Site;
            Assert.True(SwingFastTravel.To(motor, site.x * U, site.z * U, out _));
            Frames(3);
            Assert.Equal("Take it! Just take it, please, it's all I have!", SwingSubtitle.Now);
            Frames(330);   // the 5 s line and its 0.3 s tail
            Assert.Null(SwingSubtitle.Now);
        }
    }
}
