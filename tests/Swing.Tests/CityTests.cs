using System.Linq;
using Swing.UnityPort;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Swing.Tests
{
    public class CityTests : Scene
    {
        const float U = 6.76f;

        static void Boot()
        {
            Host.Boot(typeof(SwingWorldSession).Assembly);
            Frames(1);
        }

        [Fact]
        public void TheStartBuildsTheCityWhoseBoxesStandAsColliders()
        {
            Boot();
            Assert.NotNull(SwingCityGenerator.Instance);
            var boxes = SwingCityBoxes.Boxes;
            Assert.True(boxes.Count > 300 && SwingCityGenerator.Instance.Colliders < 3000);
            var roof = boxes.First(b => b.baseY == 0f && b.w > 60f);
            // A ray from above the roof lands on its top; the roof query finds the same box.
            Assert.True(Physics.Raycast(new Vector3(roof.x, roof.top + 50f, roof.z) / U, Vector3.down, out var hit, 100f));
            Assert.Equal(roof.top / U, hit.point.y, 2);
            Assert.True(SwingCityBoxes.RoofBoxAt(roof.x, roof.z, roof.top + 1f, out var found));
            Assert.Equal(roof.top, found.top);
            Assert.Equal(roof.top, SwingCityBoxes.GroundHeightAt(roof.x, roof.z, roof.top + 5f));
            // Below the roof the ground is the sidewalk; the street between blocks is lower.
            Assert.Equal(SwingCityBoxes.SidewalkTop, SwingCityBoxes.GroundHeightAt(roof.x, roof.z, roof.top - 5f));
            Assert.Equal(0f, SwingCityBoxes.StreetSurfaceHeightAt(SwingCityBoxes.CellX * 2.5f, SwingCityBoxes.CellZ * -3f));
            // A roof is a platform; a mast on one is a pole to perch on.
            Assert.False(SwingCityBoxes.IsPerchPole(roof));
            Assert.True(SwingCityBoxes.IsPerchPole(new SwingCityBoxes.Box { w = 4f, d = 4f, top = 900f, baseY = 800f }));
            // The park and the square stand where their cells are, not built over.
            float parkZ = SwingCityBoxes.CellZ * 3f;
            Assert.True(SwingCentralPark.IsParkWorld(0f, parkZ));
            Assert.DoesNotContain(boxes, b => SwingCentralPark.IsParkWorld(b.x, b.z));
            Assert.True(SwingCityBoxes.StreetSurfaceHeightAt(0f, parkZ) >= SwingCentralPark.SurfaceTop);
            Assert.True(SwingTimeOfDay.LampNight >= 0f && Object.FindAnyObjectByType<SwingWeather>() != null);
        }

        [Fact]
        public void OnlyABodyFastEnoughFellsAParkLampWhichStandsAgain()
        {
            Boot();
            var foot = SwingCentralPark.LampPositions[0];
            int bulb = SwingStreetLamps.ParkBulb(0);
            float y = SwingCentralPark.SurfaceTop;
            var from = new Vector3(foot.x, y, foot.y - 30f);
            var pos = new Vector3(foot.x, y, foot.y - 5f);
            var vel = new Vector3(0f, 0f, 10f);
            // Too slow: it stops where it came from and the lamp stays lit.
            Assert.True(SwingLampImpacts.ResolveBody(from, ref pos, ref vel, 0f, 1f, 8f, 20f, 7f));
            Assert.Equal(from, pos);
            Assert.Equal(0f, vel.z);
            Assert.True(SwingStreetLamps.Lit(bulb));
            pos = new Vector3(foot.x, y, foot.y - 5f);
            vel = new Vector3(0f, 0f, 120f);
            Assert.True(SwingLampImpacts.ResolveBody(from, ref pos, ref vel, 0f, 1f, 8f, 20f, 7f));
            Assert.Equal(96f, vel.z, 3);
            Assert.False(SwingStreetLamps.Lit(bulb));
            Assert.Contains(SwingLooseLamp.All, l => l.GetComponent<Rigidbody>().linearVelocity.z > 0f);
            // Down, it is no longer met; stood up, it is lit again.
            Assert.False(SwingLampImpacts.ResolveBody(from, ref pos, ref vel, 0f, 1f, 8f, 20f, 7f));
            Assert.Equal(1, SwingCentralPark.StandLamps());
            Assert.True(SwingStreetLamps.Lit(bulb));
        }

        [Fact]
        public void TimesSquareHangsScreensThatTheNewsPicks()
        {
            Boot();
            int screens = Enumerable.Range(0, SwingSignage.BoardCount)
                .Count(i => SwingSignage.TimesScreen(i, out var c, out _, out var n, out float w, out float h)
                            && SwingSignage.BoardWhole(i) && w >= 7f && Mathf.Abs(h - w * 9f / 16f) < 0.01f
                            && Vector3.Dot(new Vector3(0f, 0f, -950f) / U - c, n) > 0f);
            Assert.True(screens >= 3);
            Assert.NotNull(Object.FindAnyObjectByType<SwingTimesNews>());
        }

        [Fact]
        public void LanesKeepRightAndStopAtWaterParkAndYard()
        {
            float road = SwingCityBoxes.CellX * 1.5f;
            // Northbound keeps to +x of the avenue's centre, eastbound to -z of the street's.
            Assert.True(SwingRoads.LaneAt(true, road, 1f, 0) > road);
            Assert.True(SwingRoads.LaneAt(false, 0f, 1f, 0) < 0f);
            Assert.True(SwingRoads.HalfWidth(true) > SwingRoads.LaneCentre(true, SwingRoads.LaneCount(true) - 1));
            float z = SwingCityBoxes.CellZ * -3f;
            var lane = SwingRoads.NearestLane(SwingRoads.LaneAt(true, road, -1f, 1), z);
            Assert.True(lane.valid && lane.alongZ);
            Assert.Equal(-1f, lane.dir);
            Assert.Equal(SwingRoads.LaneAt(true, road, -1f, 1), lane.lane, 3);
            Assert.True(SwingRoads.Dry(road, z) && SwingRoads.RoadAllowed(road, z, 9f));
            // Not on a block, not out at sea, not through the park or the warehouse yard.
            Assert.False(SwingRoads.Dry(0f, z));
            Assert.False(SwingOcean.IsLand(SwingTraffic.CityHalfX + 400f, 0f));
            Assert.False(SwingRoads.LaneDry(true, road, 0f, SwingTraffic.CityHalfZ + 400f));
            Assert.False(SwingRoads.Dry(SwingCityBoxes.CellX * 0.5f, SwingCityBoxes.CellZ * 3f));
            var yard = SwingWarehouseDistrict.Location;
            Assert.True(SwingWarehouseDistrict.IsWarehouseWorld(yard.x, yard.z));
            Assert.False(SwingRoads.LaneDry(true, SwingCityBoxes.CellX * 4.5f, yard.z - 600f, yard.z + 600f));
        }

        [Fact]
        public void TheClockRunsAndNightLightsTheLamps()
        {
            Boot();
            var tod = Object.FindAnyObjectByType<SwingTimeOfDay>();
            tod.SetTOD(8f);
            Assert.Equal(1f, SwingTimeOfDay.LampNight);
            tod.SetTOD(44f);
            Assert.Equal(0f, SwingTimeOfDay.LampNight);
            Assert.True(SwingTimeOfDay.SkyAt(0.44f).b > SwingTimeOfDay.SkyAt(0.08f).b);
            // The title screen holds the clock while it is up.
            Object.FindAnyObjectByType<SwingHomeScreen>().enabled = false;
            SwingWeather.DayMinutes = 1f;
            float before = tod.GetTOD();
            Frames(60);
            // A whole day a minute: a second is a sixtieth of it.
            Assert.InRange(tod.GetTOD() - before, 1.4f, 1.9f);
            Assert.Equal(tod.GetTOD(), SwingWeather.Time);
            SwingWeather.DayMinutes = 52f;
        }

        [Fact]
        public void AHeldWeatherOutlastsTheModeUntilItsTimeIsUp()
        {
            Boot();
            SwingWeather.Mode = 2;
            SwingWeather.Hold(3, 1f);
            Frames(30);
            Assert.Equal(3, SwingWeather.State);
            Assert.True(SwingWeather.Wetness > 0f);
            Frames(40);
            Assert.Equal(1, SwingWeather.State);
            SwingWeather.Mode = 0;
        }
    }
}
