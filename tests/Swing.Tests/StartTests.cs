/*
 * Boots the game headless from the assembly holding the world session, then checks two frames on
 * that the session object exists and the main camera carries the MainCamera tag.
 */
using Swing.UnityPort;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Swing.Tests
{
    public class StartTests : Scene
    {
        [Fact]
        public void BootCreatesTheSessionAndItsMainCamera()
        {
            Host.Boot(typeof(SwingWorldSession).Assembly);
            Frames(2);
            Assert.NotNull(Object.FindAnyObjectByType<SwingWorldSession>());
            Assert.NotNull(Camera.main);
            Assert.Equal("MainCamera", Camera.main.tag);
        }
    }
}
