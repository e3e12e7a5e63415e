/*
 * Builds a small switch cube wired to a new Light and checks that the interaction system focuses
 * it only in reach and with nothing in the way, and that T flips the lamp and the verb it offers.
 * Start has to run its steps in order: set up the hero through WebTests, run SwingInteract's
 * non-public static Boot by reflection, get past the title, then aim straight ahead.
 */
using System.Reflection;
using Swing.UnityPort;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Swing.Tests
{
    /// <summary>The interaction system over a light switch on a wall in front of the player.</summary>
    public class InteractTests : Scene
    {
        /// <summary>
        /// The switch is a 0.2 m cube whose lights list holds only the lamp, which is handed back
        /// through out.
        /// </summary>
        static SwingLightSwitch Switch(Vector3 at, out Light lamp)
        {
            var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.name = "Switch";
            go.transform.position = at;
            go.transform.localScale = Vector3.one * 0.2f;
            lamp = new GameObject("Lamp").AddComponent<Light>();
            var s = go.AddComponent<SwingLightSwitch>();
            s.lights.Add(lamp);
            return s;
        }

        static void Start()
        {
            WebTests.Hero(0f);
            // Boot is non-public, so it is found by name and invoked with no instance and no
            // arguments.
            typeof(SwingInteract).GetMethod("Boot", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            WebTests.PastTheTitle();
            WebTests.Aim(0f);
        }

        [Fact]
        public void TheSwitchAimedAtInReachIsFocusedAndTheKeyUsesIt()
        {
            Start();
            // At 0.9 m ahead the switch is in reach; the 4 m switch in the next test is not.
            var s = Switch(new Vector3(0f, 2.2f, 0.9f), out var lamp);
            Frames(2);
            Assert.Same(s, SwingInteract.Focus);
            Assert.Equal("LIGHTS OFF", SwingInteract.Focus.InteractVerb);
            ScriptedInput.Add(Host.Frame + 1, "key press T");
            Frames(1);
            // The press turns the lamp off within the frame, and the verb shown changes a frame
            // later.
            Assert.False(lamp.enabled);
            Frames(1);
            Assert.Equal("LIGHTS ON", SwingInteract.Focus.InteractVerb);
        }

        [Fact]
        public void OutOfReachOrBehindAWallNothingIsFocused()
        {
            Start();
            var far = Switch(new Vector3(0f, 2.2f, 4f), out var lamp);
            Frames(2);
            Assert.Null(SwingInteract.Focus);
            ScriptedInput.Add(Host.Frame + 1, "key press T");
            Frames(2);
            // A press with nothing focused leaves the lamp on.
            Assert.True(lamp.enabled);

            Object.Destroy(far.gameObject);
            Switch(new Vector3(0f, 2.2f, 0.9f), out _);
            // A thin pane at z 0.5 stands between him and the switch at 0.9, and that alone must
            // clear the focus.
            var pane = GameObject.CreatePrimitive(PrimitiveType.Cube);
            pane.transform.position = new Vector3(0f, 2.2f, 0.5f);
            pane.transform.localScale = new Vector3(2f, 2f, 0.05f);
            Frames(2);
            Assert.Null(SwingInteract.Focus);
        }
    }
}
