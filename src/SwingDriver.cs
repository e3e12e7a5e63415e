using System;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Him at the wheel of a car: the car, getting in and out, and what the car is doing (speed,
    /// pedals, gear, slides), read by the sound, the cameras and the HUD.
    /// </summary>
    public sealed class SwingDriver : MonoBehaviour
    {
        /// <summary>The driver, or null.</summary>
        public static SwingDriver Instance { get; private set; }

        /// <summary>True while he drives.</summary>
        public static bool Active { get; private set; }
        /// <summary>True while he gets in or out.</summary>
        public static bool Transitioning { get; private set; }
        /// <summary>True while he gets out.</summary>
        public static bool Exiting { get; private set; }

        public static float Mph { get; private set; }
        /// <summary>The car's top speed, in mph.</summary>
        public static float TopMph { get; private set; }
        /// <summary>The pedals and the hand brake, 0 to 1.</summary>
        public static float Throttle { get; private set; }
        public static float BrakePedal { get; private set; }
        public static float HandBrake { get; private set; }
        /// <summary>The gear as the dash shows it: "R", "N", "1"...</summary>
        public static string Gear { get; private set; } = "N";
        /// <summary>True while the body scrapes along something.</summary>
        public static bool Scraping { get; private set; }
        /// <summary>The slip angle of the tyres, in degrees, and how hot a drift runs, 0 to 1.</summary>
        public static float Slip { get; private set; }
        public static float DriftHeat { get; private set; }

        /// <summary>Raised when the car he drives crashes: the car and the impact.</summary>
        public static event Action<SwingTraffic.Car, float> Crash;

        /// <summary>The car he drives.</summary>
        public SwingTraffic.Car Car { get; private set; }

        void Awake() { Instance = this; }
        void OnDestroy() { if (Instance == this) Instance = null; }

        /// <summary>He gets out, as he would at a press of the button.</summary>
        public void Exit() => throw new System.NotImplementedException("gap");

        /// <summary>He is out at once, with no animation.</summary>
        public void ExitNow() => throw new System.NotImplementedException("gap");
    }
}
