using Swing.UnityPort;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Swing.Tests
{
    public class StoryDamTests : Scene
    {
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
            foreach (var c in choppers) Object.Destroy(c.gameObject);
            Frames(30);
            Assert.Contains(Host.Drawn, d => d.text == "MISSION PASSED");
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
            rb.position = his.Position + Vector3.down * 10f;
            Frames(3);
            Assert.Contains(Host.Drawn, d => d.text == "TEAM UP");
            ScriptedInput.Add(Host.Frame + 1, "key press Enter");
            Frames(120);
            Assert.DoesNotContain(Host.Drawn, d => d.text == "TEAM UP");
            Assert.Equal(SwingStoryDamChopper.Plan.Escape, his.plan);
            SwingStoryDam.End();
            Assert.False(SwingStoryDam.Running);
        }
    }
}
