/*
 * Checks the sea run from boot onward. The player's body is placed just above the water's rest
 * height, well out past the quay, with speed along x. Running and holding on the surface must
 * start within a frame. Switching the ability to NONE must turn running into sinking, and after a
 * minute of frames he must no longer be held up.
 */
using Swing.UnityPort;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Swing.Tests
{
    public class WaterRunTests : Scene
    {
        [Fact]
        public void AtSpeedHeRunsOnTheSeaAndSinksWhenSpeedGoes()
        {
            Host.Boot(typeof(SwingWorldSession).Assembly);
            Frames(2);
            // The boot may leave no wheel; one is built here with the slots this test reselects,
            // so Reselect can find both SPEED and NONE.
            if (SwingAbilityWheel.Instance == null)
            {
                var w = new GameObject("Wheel").AddComponent<SwingAbilityWheel>();
                w.slots = new[] { new SwingAbilityWheel.Slot { name = "SWING" }, new SwingAbilityWheel.Slot { name = "SPEED" }, new SwingAbilityWheel.Slot { name = "NONE" } };
            }
            SwingAbilityWheel.Reselect("SPEED");
            var rb = Object.FindAnyObjectByType<SwingPlayerMotor>().GetComponent<Rigidbody>();
            // Out at sea, past the quay.
            var sea = new Vector3(SwingTraffic.CityHalfX / 6.76f + 80f, SwingOcean.RestY + 0.3f, 0f);
            rb.position = sea;
            // Twenty along x is the speed given; after a single frame both Running and Holding
            // must already hold.
            rb.linearVelocity = new Vector3(20f, 0f, 0f);
            Frames(1);
            Assert.True(SwingWaterRun.Running);
            Assert.True(SwingWaterRun.Holding);
            SwingAbilityWheel.Reselect("NONE");
            Frames(3);
            Assert.False(SwingWaterRun.Running);
            Assert.True(SwingWaterRun.Sinking);
            // Sixty more frames give the sink time to finish before Holding is checked false.
            Frames(60);
            Assert.False(SwingWaterRun.Holding);
        }
    }
}
