/*
 * Checks two story helpers on their own: the stop-and-show hold, which pauses with a prompt and
 * sets a spider sense override until released or run out, and the rule for rounds crossing the
 * sea.
 */
using Swing.UnityPort;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Swing.Tests
{
    public class StoryPartsTests : Scene
    {
        [Fact]
        public void StopAndShowHoldsTheWorldUntilReleasedOrItRunsOut()
        {
            SwingStopShow.Hold("LS", "TARGET THE HELICOPTER", "CLICK", null);
            Frames(1);
            Assert.True(SwingStopShow.Holding);
            Assert.True(SwingSpiderSense.Override >= 0f);
            Assert.Contains(Host.Drawn, d => d.text == "TARGET THE HELICOPTER");
            SwingStopShow.Release("done");
            Assert.False(SwingStopShow.Holding);
            Assert.True(SwingSpiderSense.Override < 0f);
            SwingStopShow.Hold("RT", "BRING IT DOWN", "HOLD", null);
            // Left alone, a hold ends by itself; 8 × 60 + 10 = 490 frames outlast it.
            Frames(8 * 60 + 10);
            Assert.False(SwingStopShow.Holding);
        }

        [Fact]
        public void TheSeaTakesRoundsGoingDownIntoItOnly()
        {
            // 80 units past the city's half width (in world units) is open sea; above is 2 over it
            // and under 6 below it.
            var sea = new Vector3(SwingTraffic.CityHalfX / 6.76f + 80f, 0f, 0f);
            var above = sea + Vector3.up * 2f;
            var under = sea + Vector3.down * 6f;
            Assert.True(SwingWaterRounds.OverWater(sea));
            // Only a downward round from above into the water counts; the reverse direction, or
            // true as the last argument, does not.
            Assert.True(SwingWaterRounds.Crossfire(above, under, Vector3.down * 300f, false));
            Assert.False(SwingWaterRounds.Crossfire(under, above, Vector3.up * 300f, false));
            Assert.False(SwingWaterRounds.Crossfire(above + Vector3.up, above, Vector3.down * 300f, true));
            Assert.False(SwingWaterRounds.OverWater(Vector3.zero));
        }
    }
}
