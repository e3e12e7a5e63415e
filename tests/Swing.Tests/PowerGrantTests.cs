/*
 * Boots, makes sure an ability wheel with SWING and ELECTRIC slots exists, writes a new game to
 * save slot 1 and enters it through the title screen's STORY list. It then grants ELECTRIC: the
 * surge shows its line and the power's verb, and runs the after callback when it ends, but
 * reloading the save mid-surge drops that callback.
 */
using Swing.UnityPort;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Swing.Tests
{
    public class PowerGrantTests : Scene
    {
        /// <summary>Boots, and plays slot 1's story from the title screen's saved games.</summary>
        static void InStory()
        {
            Host.Boot(typeof(SwingWorldSession).Assembly);
            // The wheel is only made when the boot left none.
            if (SwingAbilityWheel.Instance == null)
            {
                var w = new GameObject("Wheel").AddComponent<SwingAbilityWheel>();
                w.slots = new[] { new SwingAbilityWheel.Slot { name = "SWING" }, new SwingAbilityWheel.Slot { name = "ELECTRIC" } };
            }
            // Slots 2 and 3 are deleted, so slot 1, freshly written by NewGame, is the only save
            // left.
            for (int slot = 2; slot <= 3; slot++) PlayerPrefs.DeleteKey("swing.save.slot" + slot);
            SwingSaveGame.NewGame(1);
            ScriptedInput.Add(10, "mouse click 220 255");   // STORY
            Frames(40);
            // The row is found by its drawn text and clicked at its centre. Enumerable.First
            // throws if no drawn item reads SLOT 1.
            var row = System.Linq.Enumerable.First(Host.Drawn, d => d.text == "SLOT 1").rect;
            ScriptedInput.Add(Host.Frame + 1, $"mouse click {(int)row.center.x} {(int)row.center.y}");
            Frames(20);
            Assert.False(SwingHomeScreen.Active);
        }

        [Fact]
        public void GrantShowsItsLineThenRunsWhatComesAfter()
        {
            InStory();
            bool after = false;
            SwingPowerGrant.Grant("ELECTRIC", after: () => after = true);
            Frames(30);
            Assert.True(SwingPowerGrant.Surging);
            Assert.Contains(Host.Drawn, d => d.text == SwingPowerGrant.Dna);
            // The reveal wheel is up, at the new power: its verb under its name in the hub.
            Assert.Contains(Host.Drawn, d => d.text == "SHOCK");
            // The callback must still be pending 30 frames in and must have run by 180, when the
            // surge is over.
            Assert.False(after);
            Frames(150);
            Assert.True(after);
            Assert.False(SwingPowerGrant.Surging);
        }

        [Fact]
        public void ReloadingTheSaveDropsAPictureWithoutWhatComesAfter()
        {
            InStory();
            bool after = false;
            SwingPowerGrant.Grant("ELECTRIC", after: () => after = true);
            Frames(10);
            // Loading slot 1 ten frames into the surge ends it at once. The after callback then
            // never runs in the next 200 frames.
            SwingSaveGame.Load(1, null, true);
            Assert.False(SwingPowerGrant.Surging);
            Frames(200);
            Assert.False(after);
        }
    }
}
