using System.Linq;
using Swing.UnityPort;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Swing.Tests
{
    public class ApartmentTests : Scene
    {
        const float U = 6.76f;

        [Fact]
        public void TheTowerStandsFromItsPlanWithHisSpawnOnHisFloor()
        {
            Host.Boot(typeof(SwingWorldSession).Assembly);
            Frames(1);
            Assert.True(SwingApartment.Ready);
            Vector3 spawn = SwingApartment.SpawnSource;
            Assert.True(SwingApartment.IsInsideTower(spawn.x, spawn.y, spawn.z));
            Assert.False(SwingApartment.IsInsideTower(spawn.x, spawn.y + 2000f, spawn.z));
            // He stands on his storey's floor, clear of the plan's walls and furniture.
            Assert.True(Physics.Raycast(spawn / U, Vector3.down, out var floor, 2f));
            Assert.InRange(spawn.y / U - floor.point.y, 0.5f, 0.9f);
            Assert.Equal(0, Physics.OverlapSphereNonAlloc(spawn / U + Vector3.up * 0.3f, 0.3f, new Collider[4]));
            // The tower's roof is a roof of the city.
            Assert.True(SwingCityBoxes.RoofBoxAt(spawn.x, spawn.z, 5000f, out var roof) && roof.top > spawn.y);
            // His flat: a seat, a TV, a lamp and a switch; the lift's buttons name its stops.
            Assert.NotEmpty(SwingSeat.All);
            Assert.NotNull(SwingScreen.Nearest(spawn / U, 25f));
            Assert.NotNull(Object.FindAnyObjectByType<SwingLamp>());
            Assert.NotNull(Object.FindAnyObjectByType<SwingLightSwitch>());
            var labels = Object.FindObjectsByType<SwingLiftButton>(FindObjectsSortMode.None).Select(b => b.Label).ToList();
            Assert.Contains("G", labels);
            Assert.Contains("24", labels);
            // A round from his room through a window pane breaks it open, a way out he can find.
            var pane = Object.FindObjectsByType<SwingApartmentGlass>(FindObjectsSortMode.None).First();
            Vector3 c = pane.transform.position, from = new Vector3(spawn.x / U, c.y, spawn.z / U);
            Vector3 way = (c - from).normalized;
            Assert.False(SwingApartmentGlass.TryFindOpening(c - way, way, 1.5f, out _, out _, out _));
            SwingApartmentGlass.ShootOpenAlong(from, c + way, SwingGlassCracks.Round.Rifle);
            Assert.True(SwingApartmentGlass.OpeningNear(c, 3f) > 0f);
            Assert.True(SwingApartmentGlass.TryFindOpening(c - way, way, 1.5f, out var opening, out var outward, out float sill));
            Assert.True(Vector3.Dot(outward, way) > 0.7f && sill < c.y && (opening - c).magnitude < 0.01f);
            Assert.False(Physics.Raycast(from, way, (c - from).magnitude + 0.5f));
        }

        /// <summary>Play begun in the sandbox, no crooks about: him, in the lobby.</summary>
        static SwingPlayerMotor Sandbox()
        {
            Host.Boot(typeof(SwingWorldSession).Assembly);
            ScriptedInput.Add(10, "mouse click 100 255");   // SANDBOX
            Frames(200);
            SwingOpponentDirector.Live.enabled = false;
            return Object.FindAnyObjectByType<SwingPlayerMotor>();
        }

        /// <summary>Stands him at a spot facing yaw, the camera looking that way, pitched.</summary>
        static void Stand(SwingPlayerMotor m, Vector3 at, float yaw, float pitch)
        {
            Assert.True(SwingFastTravel.ToSpot(m, at, out _));
            m.FaceYaw(yaw);
            Object.FindAnyObjectByType<SwingCameraRig>().SnapLook(yaw, pitch);
            Frames(30);
        }

        /// <summary>Holds a key for some frames, then lets him come to a stop.</summary>
        static void Hold(string key, int frames)
        {
            ScriptedInput.Add(Host.Frame + 1, "key down " + key);
            ScriptedInput.Add(Host.Frame + frames, "key up " + key);
            Frames(frames + 30);
        }

        /// <summary>Presses T on what he has in focus.</summary>
        static void Use(object thing)
        {
            Assert.Same(thing, SwingInteract.Focus);
            ScriptedInput.Add(Host.Frame + 1, "key press T");
            Frames(2);
        }

        [Fact]
        public void HisFlatsDoorStandsShutTillHeOpensItThenHeWalksOut()
        {
            var m = Sandbox();
            // His flat's door, on his storey; the flat lies on its -z side.
            var door = Object.FindObjectsByType<SwingApartmentDoor>(FindObjectsSortMode.None).Single(d => d.transform.position.y > 50f);
            Vector3 shut = door.InteractBounds.center;
            Stand(m, new Vector3(shut.x, shut.y - 0.5f, shut.z - 1.2f), 0f, 5f);
            Hold("W", 60);
            Assert.InRange(m.transform.position.z, shut.z - 0.5f, shut.z - 0.3f);
            Assert.Equal("OPEN", door.InteractVerb);
            Use(door);
            Assert.Equal("CLOSE", door.InteractVerb);
            Hold("W", 40);
            Assert.True(m.transform.position.z > shut.z + 0.5f && m.Grounded);
        }

        [Fact]
        public void HeCallsTheLiftRidesItUpToHisStoreyAndStepsOut()
        {
            var m = Sandbox();
            var lift = Object.FindAnyObjectByType<SwingApartmentLift>();
            var buttons = Object.FindObjectsByType<SwingLiftButton>(FindObjectsSortMode.None);
            var callButton = buttons.Single(b => string.IsNullOrEmpty(b.Label) && b.transform.position.y < 5f);
            Vector3 call = callButton.transform.position;
            Vector3 car = lift.transform.position;
            float lobby = m.transform.position.y;
            // On the ground floor, in front of the landing (it faces +x), its call button in sight.
            Stand(m, new Vector3(call.x + 0.6f, lobby + 0.05f, call.z + 0.18f), 270f, -30f);
            Use(callButton);
            Frames(90);
            Assert.Equal(1f, lift.Open);
            Stand(m, new Vector3(call.x + 0.6f, lobby + 0.05f, car.z), 270f, 0f);
            Hold("W", 60);
            Assert.True(Mathf.Abs(m.transform.position.x - car.x) < 0.8f && Mathf.Abs(m.transform.position.z - car.z) < 0.8f);
            // In the car: the 24 button, and up it rides with him.
            Object.FindAnyObjectByType<SwingCameraRig>().SnapLook(132f, 12f);
            Frames(2);
            Use(buttons.Single(b => b.Label == "24"));
            for (int i = 0; i < 1500 && !(lift.Stop == 1 && lift.Open == 1f); i++) Frames(1);
            Assert.True(lift.Stop == 1 && lift.Open == 1f);
            Assert.InRange(m.transform.position.y - lift.transform.position.y, -0.05f, 0.05f);
            Assert.True(m.transform.position.y > lobby + 80f);
            // Out on his storey's landing.
            float up = m.transform.position.y;
            Stand(m, m.transform.position, 90f, 0f);
            Hold("W", 60);
            Assert.True(m.transform.position.x > car.x + 1.5f && m.Grounded);
            Assert.InRange(m.transform.position.y, up - 0.05f, up + 0.05f);
        }

        [Fact]
        public void ACalledLiftShutsRidesAndOpensAtItsStop()
        {
            var car = new GameObject("Car");
            var lift = car.AddComponent<SwingApartmentLift>();
            lift.ConfigureStops(Vector3.zero, Vector2.zero, 10f, 10f, new[] { 0f, 60f });
            var left = new GameObject("L").transform;
            var right = new GameObject("R").transform;
            right.localPosition = new Vector3(1f, 0f, 0f);
            car.AddComponent<SwingApartmentLiftDoor>().Configure(lift, 60f, left, right, 6.76f);
            var button = new GameObject("Button").AddComponent<SwingLiftButton>();
            button.Configure(lift, 1);
            button.Interact();
            Frames(30);
            Assert.True(lift.Moving && lift.CarY > 0f && lift.CarY < 60f);
            Assert.Equal(0f, left.localPosition.x);
            Frames(120);
            Assert.Equal(1, lift.Stop);
            Assert.Equal(60f / U, car.transform.localPosition.y, 3);
            // Its landing doors at that stop part, the left leaf one way, the right the other.
            Assert.True(left.localPosition.x < -0.5f && right.localPosition.x > 1.5f);
            // Calling it to where it stands holds its doors open again.
            Frames(400);
            Assert.Equal(0f, lift.Open);
            button.Interact();
            Frames(90);
            Assert.Equal(1f, lift.Open);
        }
    }
}
