using System.Linq;
using Swing.UnityPort;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Swing.Tests
{
    /// <summary>From play back to the title cards the way a player gets there: the photo pause, the pause menu, QUIT TO HOME.</summary>
    public class BackToCardsTests : Scene
    {
        public BackToCardsTests()
        {
            // No sign-in service or room server (nothing listens on port 1).
            PlayerPrefs.SetString(SwingOnline.ServerKey, "localhost:1");
            PlayerPrefs.SetString(SwingNet.ServerKey, "localhost:1");
        }

        static void Key(string key, int frames = 3)
        {
            ScriptedInput.Add(Host.Frame + 1, "key press " + key);
            Frames(frames);
        }

        [Fact]
        public void EscapeOverThePhotoPauseOpensThePauseMenuAndQuitToHomeBringsTheCardsBack()
        {
            Host.Boot(typeof(SwingWorldSession).Assembly);
            Frames(10);
            Key("Enter", 150);                                   // SANDBOX, and the swoop into play
            Assert.False(SwingHomeScreen.HudSuppressed);
            var input = Object.FindAnyObjectByType<SwingInput>();
            Key("P");
            Assert.True(input.MenuOpen);
            Key("Escape");
            Assert.True(SwingPauseMenu.Up);
            Assert.False(input.MenuOpen);                        // the menu took the stopped game over
            Assert.False(SwingSettingsMenu.IsOpen);
            Key("UpArrow");                                      // wraps to the last item, QUIT TO HOME
            Key("Enter", 5);
            Assert.True(SwingHomeScreen.Active);
            Assert.Equal(SwingHomeScreen.Mode.None, SwingHomeScreen.Chosen);   // the press didn't pick a card too
            Assert.False(SwingPauseMenu.Up);
            Assert.Equal(1f, Time.timeScale);
            Assert.Contains(Host.Drawn, d => d.text == "WELCOME TO SWING");
        }
    }
}
