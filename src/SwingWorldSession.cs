using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// The world session: the start of the game. Unity would build the world from a scene; here it is
    /// built in code, once, after the scene would have loaded. It creates what the scene held (the
    /// main camera first), and each part of the world joins it as it comes into the build.
    /// </summary>
    public sealed class SwingWorldSession : MonoBehaviour
    {
        static SwingWorldSession _instance;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Boot()
        {
            if (_instance) return;
            var go = new GameObject("~SwingWorldSession");
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<SwingWorldSession>();
            Debug.Log("[SWING] world session started");
        }

        void Awake()
        {
            var cam = new GameObject("Main Camera") { tag = "MainCamera" };
            cam.AddComponent<Camera>();
            cam.AddComponent<AudioListener>();
        }

        /// <summary>Builds the city a room's code names, so every player in the room has the same one.</summary>
        public void ApplyRoomCode(string code) => throw new System.NotImplementedException("gap");

        /// <summary>Puts back the city the game started in, after a room's.</summary>
        public void RestoreLaunchCity() => throw new System.NotImplementedException("gap");
    }
}
