using System;
using UnityEngine;

namespace DralaRia.Game.Interaction
{
    /// <summary>
    /// A trigger pad that reports every prop inside it. A prop lying there
    /// counts as delivered; a held prop counts only if the pad wants it and
    /// it could be pulled free from its holders.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public sealed class DeliverySlot : MonoBehaviour
    {
        private Action<Grabbable> _onDelivered;
        private Func<Grabbable, bool> _wants;

        /// <param name="wants">Optional: whether a held prop may be pulled free and delivered.</param>
        public void Init(Func<Grabbable, bool> wants, Action<Grabbable> onDelivered)
        {
            _wants = wants;
            _onDelivered = onDelivered;
            GetComponent<Collider>().isTrigger = true;
        }

        private void OnTriggerStay(Collider other)
        {
            // Only bodies are looked at; a static collider never counts as a prop.
            if (other.attachedRigidbody == null) return;
            Grabbable grabbable = other.attachedRigidbody.GetComponent<Grabbable>();
            if (grabbable == null) return;
            if (grabbable.IsHeld)
            {
                if (_wants == null || !_wants(grabbable)) return;
                grabbable.BreakFree();
                // Delivery depends on the holders actually letting go; if any still hold the prop,
                // it is skipped and tried again on the next stay.
                if (grabbable.IsHeld) return;
            }
            // Runs every physics step while the prop stays inside, so the callback may fire many
            // times for one prop.
            _onDelivered?.Invoke(grabbable);
        }
    }
}
