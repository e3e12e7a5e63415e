using System.Collections;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>Puts a look on a rig, and keeps the player's own look.</summary>
    public static class SwingCharacterSkin
    {
        /// <summary>What ApplySlowly yields while it waits for a record to load.</summary>
        public static readonly object Waiting = new object();

        /// <summary>The player's look as last loaded, or null before the first load.</summary>
        public static SwingCharacterSkinData PlayerLook { get; private set; }

        /// <summary>A fresh default look.</summary>
        public static SwingCharacterSkinData Default() => new SwingCharacterSkinData();

        /// <summary>The player's saved look.</summary>
        public static SwingCharacterSkinData Load() => throw new System.NotImplementedException("gap");

        /// <summary>Saves the player's look.</summary>
        public static void Save(SwingCharacterSkinData look) => throw new System.NotImplementedException("gap");

        /// <summary>Puts a look on a rig at once.</summary>
        public static void Apply(SwingProceduralRig rig, SwingCharacterSkinData look) => throw new System.NotImplementedException("gap");

        /// <summary>Puts a look on a rig a step a frame; yields Waiting while a record loads.</summary>
        public static IEnumerator ApplySlowly(SwingProceduralRig rig, SwingCharacterSkinData look) => throw new System.NotImplementedException("gap");

        /// <summary>Loads a look's records ahead of use.</summary>
        public static void Warm(SwingCharacterSkinData look) => throw new System.NotImplementedException("gap");
    }
}
