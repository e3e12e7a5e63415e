using Swing.UnityPort;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Swing.Tests
{
    public class RangeTests : Scene
    {
        [Fact]
        public void TheRangeStandsWithItsRingsAndTheHouseRingIsHis()
        {
            Host.Boot(typeof(SwingWorldSession).Assembly);
            ScriptedInput.Add(10, "mouse click 100 255");   // SANDBOX
            Frames(200);
            Assert.False(SwingHomeScreen.HudSuppressed);
            Assert.True(SwingGunRange.Built);
            var rb = Object.FindAnyObjectByType<SwingPlayerMotor>().GetComponent<Rigidbody>();
            rb.position = SwingGunRange.HouseRing + Vector3.up * 0.1f;
            Frames(20);
            Assert.Equal(2, SwingRangeMission.AtStartRing);
            Assert.True(SwingOwnsY.Any);
            rb.position = SwingGunRange.HouseRing + Vector3.right * 6f;
            Frames(5);
            Assert.Equal(0, SwingRangeMission.AtStartRing);
        }

        [Fact]
        public void TheRangeHoldsWhatIsInsideAndOpensAtItsDoor()
        {
            SwingGunRange.Build(new Vector3(1000f, 0f, 0f), 90f);
            try
            {
                Assert.True(SwingGunRange.Holds(SwingGunRange.LessonRing));
                Assert.False(SwingGunRange.Holds(new Vector3(990f, 1f, 0f)));
                Assert.Equal(1f, SwingGunRange.FrontOpenNear(SwingGunRange.Door), 3);
                Assert.Equal(0f, SwingGunRange.FrontOpenNear(SwingGunRange.HouseFinish));
                Assert.Equal(4, SwingGunRange.Stages.Count);
                SwingGunRange.DrillCratesBreak();
                Assert.False(SwingGunRange.Drill.crateA.gameObject.activeSelf);
            }
            finally { SwingGunRange.Clear(); }
        }
    }
}
