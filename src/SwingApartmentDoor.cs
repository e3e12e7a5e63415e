using System.Collections.Generic;
using UnityEngine;

namespace Swing.UnityPort
{
    /// <summary>
    /// A hinged door in the apartment tower. It swings open away from him when he uses it.
    /// </summary>
    public sealed class SwingApartmentDoor : MonoBehaviour, ISwingInteractable
    {
        /// <summary>Source units a metre.</summary>
        const float U = 6.76f;

        float _yaw, _reach, _side;
        bool _open;

        /// <summary>Sets the door up, shut: its closed yaw, its reach in source units and the hinge side (±1).</summary>
        public void ConfigureAuto(float yaw, float reach, float side)
        {
            _yaw = yaw; _reach = reach; _side = side;
            transform.localRotation = Quaternion.Euler(0f, _yaw, 0f);
        }

        void OnEnable() => SwingInteract.Register(this);
        void OnDisable() => SwingInteract.Unregister(this);

        public bool CanInteract => isActiveAndEnabled;
        public Bounds InteractBounds
        {
            get
            {
                var rs = GetComponentsInChildren<Renderer>();
                if (rs.Length == 0) return new Bounds(transform.position, Vector3.zero);
                var b = rs[0].bounds;
                for (int i = 1; i < rs.Length; i++) b.Encapsulate(rs[i].bounds);
                return b;
            }
        }
        public float InteractReach => _reach / U;
        public Transform InteractRoot => transform;
        public string InteractVerb => _open ? "CLOSE" : "OPEN";
        public void InteractRenderers(List<Renderer> into) => SwingInteract.RenderersUnder(transform, into);

        /// <summary>Swings the door open or shut about its hinge.</summary>
        public void Interact()
        {
            _open = !_open;
            transform.localRotation = Quaternion.Euler(0f, _yaw + (_open ? 90f * _side : 0f), 0f);
        }
    }
}
