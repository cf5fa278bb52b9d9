/*
 * A generic pressable button whose effect is handed in through Init as a callback and invoked on
 * every Interact, which is always allowed. Each press also restarts a short animation in which
 * Update pushes the cap down and lets it come back up.
 */
using UnityEngine;

namespace DralaRia.Game.Interaction
{
    /// <summary>
    /// A world button. What it triggers is passed in through Init, so one
    /// component serves any button.
    /// </summary>
    public sealed class PressButton : MonoBehaviour, IInteractable
    {
        [SerializeField] private string interactableId = "button";
        [SerializeField] private Transform cap;

        private System.Action<Interactor> _onPressed;
        private float _pressAnim;

        public string InteractableId => interactableId;
        public string Verb => "interact";
        public Vector3 InteractionPoint => transform.position;

        public void Init(string id, Transform buttonCap, System.Action<Interactor> onPressed)
        {
            interactableId = id;
            cap = buttonCap;
            _onPressed = onPressed;
        }

        public bool CanInteract(Interactor interactor) => true;
        public InteractionPrompt GetPrompt(Interactor interactor) => new InteractionPrompt("prompt.button");

        public void Interact(Interactor interactor)
        {
            // Restarting at 1 while an animation is running begins the dip again from the top.
            _pressAnim = 1f;
            _onPressed?.Invoke(interactor);
        }

        private void Update()
        {
            if (cap == null || _pressAnim <= 0f) return;
            // Decays at 4 per second, so a press lasts 0.25 s. Sin(π·t) is 0 at both ends and 1
            // midway, so the cap's local y goes 0.5 → 0.25 → 0.5.
            _pressAnim = Mathf.Max(0f, _pressAnim - Time.deltaTime * 4f);
            var local = cap.localPosition;
            local.y = 0.5f - Mathf.Sin(_pressAnim * Mathf.PI) * 0.25f;
            cap.localPosition = local;
        }
    }
}
