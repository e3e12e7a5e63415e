using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Swing.UnityPort;
using UnityEngine;
using UnityEngine.Headless;

namespace Swing.Tests
{
    /// <summary>A fresh scene and clocks for each test, with the game's saves in a temp folder.</summary>
    public abstract class Scene : IDisposable
    {
        /// <summary>The game's SubsystemRegistration methods: the statics it clears when a play session starts.</summary>
        static readonly MethodInfo[] Registrations = typeof(SwingWorldSession).Assembly.GetTypes()
            .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            .Where(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType == RuntimeInitializeLoadType.SubsystemRegistration)
            .ToArray();

        static Scene()
        {
            var data = Path.Combine(Path.GetTempPath(), "swing-tests-" + Environment.ProcessId);
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("SWING_DATA", data);
        }

        /// <summary>Each test is a play session of its own: an empty scene, the same dice each time,
        /// and the game's statics cleared as Unity clears them when play starts, whether or not the
        /// test boots the game.</summary>
        protected Scene()
        {
            Host.Reset();
            UnityEngine.Random.InitState(1);
            foreach (var m in Registrations) m.Invoke(null, null);
        }

        /// <summary>Runs n frames of the player loop.</summary>
        protected static void Frames(int n) { for (int i = 0; i < n; i++) Host.Step(); }

        public void Dispose() => Host.Reset();
    }
}
