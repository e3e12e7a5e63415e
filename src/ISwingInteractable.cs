using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// Something the player can use with the interact button: a door, a lift button, a switch, a
    /// seat, a screen. It registers itself with SwingInteract, which picks the one he aims at.
    /// </summary>
    public interface ISwingInteractable
    {
        /// <summary>False while it can't be used right now; SwingInteract skips it.</summary>
        bool CanInteract { get; }
        /// <summary>The box the aim ray is tested against. Zero size means nothing to aim at.</summary>
        Bounds InteractBounds { get; }
        /// <summary>How far from his chest to the nearest point of the bounds it can be used, in metres.</summary>
        float InteractReach { get; }
        /// <summary>The hierarchy whose own colliders don't block the aim.</summary>
        Transform InteractRoot { get; }
        /// <summary>The word on the prompt: OPEN, CALL, SIT...</summary>
        string InteractVerb { get; }
        /// <summary>Adds the renderers that get the outline while it is focused.</summary>
        void InteractRenderers(List<Renderer> into);
        /// <summary>Uses it.</summary>
        void Interact();

        /// <summary>The bounds of a renderer, or a point at root's position when it has none.</summary>
        static Bounds BoundsOf(Renderer r, Transform root) => r != null ? r.bounds : new Bounds(root.position, Vector3.zero);
    }
}
