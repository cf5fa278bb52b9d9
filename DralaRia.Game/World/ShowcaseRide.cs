using System;
using DralaRia.Game.Interaction;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// A showcase piece: interacting with it shows one toast while the showpiece is locked
    /// and another once it is owned. A locked ride also shakes for a moment.
    /// </summary>
    public sealed class ShowcaseRide : MonoBehaviour, IInteractable
    {
        string _id;
        string _lockedText;
        string _ownedText;
        Func<bool> _owned;
        Transform _ride;
        Quaternion _rest;
        float _shake;

        public string InteractableId => _id;
        public string Verb => "interact";
        public Vector3 InteractionPoint => transform.position + Vector3.up;

        public void Init(string id, string lockedText, string ownedText, Func<bool> owned, Transform ride)
        {
            _id = id; _lockedText = lockedText; _ownedText = ownedText;
            _owned = owned; _ride = ride;
            if (_ride != null) _rest = _ride.localRotation;
        }

        /// <summary>
        /// Without an ownership check there is nothing to decide between the toasts, so the ride is
        /// not offered.
        /// </summary>
        public bool CanInteract(Interactor interactor) => _owned != null;
        public InteractionPrompt GetPrompt(Interactor interactor) => new InteractionPrompt("prompt.showcase");

        public void Interact(Interactor interactor)
        {
            bool owned = _owned();
            if (!owned) _shake = 0.6f;
            interactor.Player.Toasts.Push(owned ? _ownedText : _lockedText, owned ? "gift" : "lock");
        }

        void Update()
        {
            // A locked ride rocks for a moment and settles back to its rest pose.
            if (_ride == null || _shake <= 0f) return;
            _shake = Mathf.Max(0f, _shake - Time.deltaTime);
            // The swing dies out linearly from 2.5 degrees as the 0.6 s shake runs out.
            float roll = Mathf.Sin(Time.time * 40f) * 2.5f * (_shake / 0.6f);
            // Applied on top of the rest pose caught at Init, so it ends exactly back at rest.
            _ride.localRotation = _rest * Quaternion.Euler(0f, 0f, roll);
        }
    }
}
