/*
 * Runs the story from the title through the opening's question to the first chapter, checks that
 * the map's dam mission waits on the opening's choice, and tabulates which hero or villain
 * outcomes are offered a way back. Input is scheduled at frames, and results are read from drawn
 * text and static state.
 */
using System.Linq;
using Swing.UnityPort;
using UnityEngine.Headless;
using Xunit;

namespace Swing.Tests
{
    public class StoryTests : Scene
    {
        static bool Shows(string text) => Host.Drawn.Any(d => d.text == text);

        [Fact]
        public void StoryFromTheTitleRunsTheOpeningToTheFirstJob()
        {
            // No saved games yet, so NEW GAME is the first row.
            for (int slot = 1; slot <= 3; slot++) UnityEngine.PlayerPrefs.DeleteKey("swing.save.slot" + slot);
            Host.Boot(typeof(SwingWorldSession).Assembly);
            ScriptedInput.Add(10, "mouse click 220 255");   // STORY
            Frames(40);
            // The NEW GAME row's rectangle is read from what was drawn, so the click follows the
            // layout rather than fixed coordinates.
            var row = Host.Drawn.First(d => d.text == "NEW GAME").rect;
            ScriptedInput.Add(Host.Frame + 1, $"mouse click {(int)row.center.x} {(int)row.center.y}");
            Frames(290);
            Assert.True(SwingStoryOpening.Choosing);
            Assert.True(Shows("We like to think we're finished."));
            ScriptedInput.Add(Host.Frame + 1, "key press Enter");       // on to the question
            Frames(150);
            Assert.True(Shows("THE HERO") && Shows("THE VILLAIN"));
            // RightArrow moves from THE HERO to THE VILLAIN and Enter picks it; the opening and
            // SwingStoryAsk both record the pick.
            ScriptedInput.Add(Host.Frame + 1, "key press RightArrow");
            ScriptedInput.Add(Host.Frame + 3, "key press Enter");
            Frames(5);
            Assert.Equal(SwingStoryOpening.Villain, SwingStoryOpening.Path);
            Assert.Equal(SwingStoryOpening.Villain, SwingStoryAsk.Side);
            Frames(200);
            Assert.False(SwingHomeScreen.Active);
            Assert.True(Shows("CHAPTER 1"));
            // He wakes on his sofa, facing the set; SPACE gets him up.
            Frames(540);
            var motor = UnityEngine.Object.FindAnyObjectByType<SwingPlayerMotor>();
            Assert.True(Shows("GET UP") && motor.Seated);
            // His height less the apartment spawn's height converted to world units (÷ 6.76) must
            // lie in [-1, 0].
            Assert.InRange(motor.transform.position.y - SwingApartment.SpawnSource.y / 6.76f, -1f, 0f);   // on his storey
            ScriptedInput.Add(Host.Frame + 1, "key press Space");
            Frames(80);
            Assert.False(motor.Seated);
            Assert.True(Shows("HEAD TO WORK"));
            // Up is set once he stands, and clears again within 300 frames.
            Assert.True(SwingStoryOpening.Up);
            Frames(300);
            Assert.False(SwingStoryOpening.Up);
        }

        [Fact]
        public void TheMapsMissionsPlayTheDamOnceASideIsChosen()
        {
            try
            {
                UnityEngine.PlayerPrefs.DeleteKey(SwingStoryOpening.PathKey);
                Host.Boot(typeof(SwingWorldSession).Assembly);
                ScriptedInput.Add(10, "mouse click 100 255");   // SANDBOX
                Frames(200);
                // The map's MISSIONS, then the dam: refused, with why, until the opening's side is chosen.
                int f = Host.Frame + 1;
                // M opens the map, the click at y 40 opens MISSIONS, and the one at y 190 picks
                // the dam.
                ScriptedInput.Add(f, "key press M");
                ScriptedInput.Add(f + 2, "mouse move 900 40");
                ScriptedInput.Add(f + 3, "mouse click 900 40");
                ScriptedInput.Add(f + 5, "mouse move 900 190");
                ScriptedInput.Add(f + 6, "mouse click 900 190");
                Frames(10);
                Assert.True(Shows("NEW GAME ON THE TITLE SCREEN PLAYS IT"));
                Assert.True(Shows("CAN'T PLAY FROM THE DAM: THE OPENING'S CHOICE COMES FIRST"));
                Assert.False(SwingStoryDam.Running);
                // Chosen: the second pick plays it, the map shut.
                UnityEngine.PlayerPrefs.SetInt(SwingStoryOpening.PathKey, SwingStoryOpening.Villain);
                // The side is written straight to prefs without replaying the opening; the map is
                // still up, so the same row is clicked twice.
                ScriptedInput.Add(Host.Frame + 1, "mouse click 900 190");
                ScriptedInput.Add(Host.Frame + 3, "mouse click 900 190");
                Frames(5);
                Assert.True(SwingStoryDam.Running);
                // Starting the dam from the map sets the chapter guide to 1 and shuts the map.
                Assert.Equal(1, SwingStoryGuide.ChapterNow);
                Assert.False(SwingSettingsMenu.MapShowing);
            }
            finally { SwingStoryDam.End(); UnityEngine.PlayerPrefs.DeleteKey(SwingStoryOpening.PathKey); }
        }

        /// <summary>
        /// With the hero, kinds 1 and 2 are offered a way back and kind 3 is not; the villain on
        /// kind 1 is not.
        /// </summary>
        [Theory]
        [InlineData(1, SwingStoryOpening.Hero, true)]
        [InlineData(2, SwingStoryOpening.Hero, true)]
        [InlineData(3, SwingStoryOpening.Hero, false)]
        [InlineData(1, SwingStoryOpening.Villain, false)]
        public void OnlyTheHeroWhoKilledOrHurtIsOfferedAWayBack(int kind, int side, bool offered)
            => Assert.Equal(offered, SwingStoryAsk.OffersWayBack(kind, side));
    }
}
