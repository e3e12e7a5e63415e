// Stand-in for the Unity engine (headless): the UI event system and the Input System's UI module.

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }

    /// <summary>Keeps which UI object is selected; the newest enabled one is current.</summary>
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        public bool sendNavigationEvents { get; set; } = true;
        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        internal override void EngineAdded() { if (current == null) current = this; }
        internal override void EngineActiveChanged() { if (isActiveAndEnabled) current = this; else if (current == this) current = null; }
        internal override void EngineRemoved() { if (current == this) current = null; }
    }

    public abstract class BaseInputModule : UIBehaviour { }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : EventSystems.BaseInputModule { }
}
