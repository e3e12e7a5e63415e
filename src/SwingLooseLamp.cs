using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>A street lamp knocked loose, lying or falling.</summary>
    public sealed class SwingLooseLamp : MonoBehaviour
    {
        /// <summary>Every loose lamp.</summary>
        public static readonly List<SwingLooseLamp> All = new List<SwingLooseLamp>();

        void OnEnable() { if (!All.Contains(this)) All.Add(this); }
        void OnDisable() { All.Remove(this); }
    }
}
