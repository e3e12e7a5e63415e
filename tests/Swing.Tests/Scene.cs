using System;
using System.IO;
using UnityEngine.Headless;

namespace Swing.Tests
{
    /// <summary>A fresh scene and clocks for each test, with the game's saves in a temp folder.</summary>
    public abstract class Scene : IDisposable
    {
        static Scene()
        {
            var data = Path.Combine(Path.GetTempPath(), "swing-tests-" + Environment.ProcessId);
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("SWING_DATA", data);
        }

        protected Scene() { Host.Reset(); }

        /// <summary>Runs n frames of the player loop.</summary>
        protected static void Frames(int n) { for (int i = 0; i < n; i++) Host.Step(); }

        public void Dispose() => Host.Reset();
    }
}
