/*
 * Checks the ability wheel by scripted input, on the hero scene from WebTests with play already
 * started past the title. Tab is held to open it, a wedge is aimed by moving the mouse or pressing
 * a digit, and letting go of Tab commits the choice. Assertions read the wheel's static state and,
 * in the last test, the web system, which must drop its line and stay silent once another power is
 * chosen.
 */
using System.Linq;
using Swing.UnityPort;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Swing.Tests
{
    /// <summary>The ability wheel: held open on TAB, aimed by mouse or number key, chosen on letting go.</summary>
    public class WheelTests : Scene
    {
        /// <summary>
        /// The player is built first, then the title is left, so play and its HUD have begun before
        /// the wheel is used.
        /// </summary>
        static void Start()
        {
            WebTests.Hero();
            WebTests.PastTheTitle();
        }

        [Fact]
        public void HeldOpenItIsDrawnAndTheMouseChoosesTheWedgeItPointsAt()
        {
            Start();
            int f = Host.Frame;
            ScriptedInput.Add(f + 1, "key down Tab");
            // The mouse starts at one point and moves 140 to the right, and the wedge that way is
            // FLIGHT.
            ScriptedInput.Add(f + 2, "mouse move 640 360");
            ScriptedInput.Add(f + 3, "mouse move 780 360");
            Frames(4);
            Assert.True(SwingAbilityWheel.Open);
            Assert.Contains(Host.Drawn, d => d.text.Contains("LET GO TO CHOOSE"));
            ScriptedInput.Add(Host.Frame + 1, "key up Tab");
            Frames(2);
            Assert.False(SwingAbilityWheel.Open);
            Assert.Equal("FLIGHT", SwingAbilityWheel.SelectedName);
            Assert.False(SwingAbilityWheel.WebsEnabled);
        }

        [Fact]
        public void ANumberKeyTakesItsWedgeButOneNotLaidOutIsRefused()
        {
            Start();
            // Slot 1 is marked not ready, so Digit2 is refused and SWING stays chosen.
            SwingAbilityWheel.Instance.slots[1].ready = false;
            ScriptedInput.Add(Host.Frame + 1, "key down Tab");
            ScriptedInput.Add(Host.Frame + 2, "key press Digit2");
            ScriptedInput.Add(Host.Frame + 4, "key up Tab");
            Frames(5);
            Assert.Equal("SWING", SwingAbilityWheel.SelectedName);
            ScriptedInput.Add(Host.Frame + 1, "key down Tab");
            // Both digits land on the same frame, and the wheel ends on FIRE.
            ScriptedInput.Add(Host.Frame + 2, "key press Digit7");
            ScriptedInput.Add(Host.Frame + 2, "key press Digit6");
            ScriptedInput.Add(Host.Frame + 4, "key up Tab");
            Frames(5);
            Assert.Equal("FIRE", SwingAbilityWheel.SelectedName);
        }
        [Fact]
        public void TakingAnotherPowerLetsGoOfTheWebsAndKeepsThemOff()
        {
            var webs = WebTests.Hero();
            WebTests.PastTheTitle();
            WebTests.Aim(-30f);
            ScriptedInput.Add(Host.Frame + 1, "key down E");
            Frames(40);
            Assert.True(webs.rightHand.attached);
            ScriptedInput.Add(Host.Frame + 1, "key down Tab");
            // Digit3 takes FLIGHT while the right-hand web is still attached.
            ScriptedInput.Add(Host.Frame + 2, "key press Digit3");
            ScriptedInput.Add(Host.Frame + 4, "key up Tab");
            Frames(6);
            Assert.Equal("FLIGHT", SwingAbilityWheel.SelectedName);
            Assert.False(webs.HasAnyWeb);
            ScriptedInput.Add(Host.Frame + 1, "key up E");
            // E is released and pressed again and V is struck after the switch, yet neither a web
            // nor a shot may appear.
            ScriptedInput.Add(Host.Frame + 2, "key down E");
            ScriptedInput.Add(Host.Frame + 2, "key press V");
            Frames(10);
            Assert.False(webs.HasAnyWeb);
            Assert.Equal(0, SwingWebShot.Instance.Count);
        }
    }
}
