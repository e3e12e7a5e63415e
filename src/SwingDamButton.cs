using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// A button in the dam. A loose one (knocked off its panel) is aimed at from his chest and
    /// needs no aim cone.
    /// </summary>
    public sealed class SwingDamButton : MonoBehaviour, ISwingInteractable
    {
        /// <summary>True once it has come off its panel.</summary>
        public bool loose;
        /// <summary>The word on its prompt.</summary>
        public string verb = "PRESS";
        /// <summary>How far it can be reached, in metres.</summary>
        public float reach = 2f;

        void OnEnable() => SwingInteract.Register(this);
        void OnDisable() => SwingInteract.Unregister(this);

        public bool CanInteract => isActiveAndEnabled;
        public Bounds InteractBounds => ISwingInteractable.BoundsOf(GetComponentInChildren<Renderer>(), transform);
        public float InteractReach => reach;
        public Transform InteractRoot => transform;
        public string InteractVerb => verb;
        public void InteractRenderers(List<Renderer> into) => SwingInteract.RenderersUnder(transform, into);

        /// <summary>Presses it.</summary>
        public void Interact()
        {
            Pressed = true;
            SwingSfx.Ui("lamp_click");
            Debug.Log("[SWING] dam · the button pressed: " + name);
            onPress?.Invoke();
        }

        /// <summary>What pressing it does.</summary>
        public System.Action onPress;
        /// <summary>True once it has been pressed.</summary>
        public bool Pressed { get; private set; }
    }
}
