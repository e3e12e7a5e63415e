/*
 * Steps scripted mouse input a frame at a time and calls SwingPointer.Update by hand after each
 * step. With a scale of 2, the pixel (400, 300) becomes (200, 150); the press clicks a rect around
 * that point, and Pressed is false again a frame later even though the button is never released.
 */
using Swing.UnityPort;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Swing.Tests
{
    public class PointerTests : Scene
    {
        [Fact]
        public void FollowsTheMouseInUiUnitsAndClicksOnce()
        {
            ScriptedInput.Add(1, "mouse move 400 300");
            ScriptedInput.Add(2, "mouse down 400 300");
            Frames(1);
            SwingPointer.Update(2f, 640f, 360f);
            Assert.Equal(new Vector2(200f, 150f), SwingPointer.Position);
            Assert.False(SwingPointer.Pressed);
            Frames(1);
            SwingPointer.Update(2f, 640f, 360f);
            Assert.True(SwingPointer.Click(new Rect(190f, 140f, 20f, 20f)));
            Frames(1);
            SwingPointer.Update(2f, 640f, 360f);
            Assert.False(SwingPointer.Pressed);
        }
    }
}
