/*
 * A door component that blocks until a named unlock arrives. Init subscribes to UnlockGrantedEvent
 * and opens the door at once if story progress already holds the unlock. While locked, interacting
 * shakes the panel and shows the locked message to that player. Unlock clears the lock once and
 * notifies all players. Update eases the panel down toward open each frame. Init must run before
 * Interact or Unlock, which use the stored context.
 */
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Interaction;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// A door that refuses until an unlock is granted, then opens and stays
    /// open. No animation system - it slides open and that is enough.
    /// </summary>
    public sealed class LockedDoor : MonoBehaviour, IInteractable
    {
        [SerializeField]
        private string doorId = "door";

        [SerializeField]
        private string unlockId = "unlock";

        [SerializeField]
        private string lockedMessageKey = "door.locked";

        [SerializeField]
        private Transform panel;

        public bool IsLocked { get; private set; } = true;

        public string InteractableId => doorId;

        public string Verb => "interact";

        public Vector3 InteractionPoint => panel != null ? panel.position : transform.position;

        private GameContext _context;
        private System.IDisposable _subscription;
        private Vector3 _closedPosition;
        private float _shake;
        private float _open;

        public void Init(
            GameContext context, string id, string requiredUnlockId, string messageKey, Transform doorPanel)
        {
            _context = context;
            doorId = id;
            unlockId = requiredUnlockId;
            lockedMessageKey = messageKey;
            panel = doorPanel;
            // Init reads panel.localPosition here, so it needs a non-null doorPanel. Update
            // measures all movement from this closed position.
            _closedPosition = panel.localPosition;
            _subscription = context.Events.Subscribe<UnlockGrantedEvent>(e =>
            {
                if (e.UnlockId == unlockId)
                {
                    Unlock();
                }
            });
            // An unlock already held sets _open to 1 so the panel starts fully down. Unlock is
            // skipped, so no toast is shown on load.
            if (context.Story.Progress.HasUnlock(unlockId))
            {
                IsLocked = false;
                _open = 1f;
            }
        }

        /// <summary>
        /// Only a locked door offers interaction; once it opens, nothing can be done with it.
        /// </summary>
        public bool CanInteract(Interactor interactor) => IsLocked;

        public InteractionPrompt GetPrompt(Interactor interactor)
        {
            return new InteractionPrompt("prompt.locked_door");
        }

        public void Interact(Interactor interactor)
        {
            // Starts a 0.5 s shake that Update counts down.
            _shake = 0.5f;
            interactor.Player.Toasts.Push(_context.Text.Get(lockedMessageKey), "lock");
        }

        public void Unlock()
        {
            // Repeated unlocks return early, so the "opened" toast appears only once.
            if (!IsLocked)
            {
                return;
            }
            IsLocked = false;
            _context.Players.ToastAll(_context.Text.Get("door.opened"), "door");
        }

        private void Update()
        {
            if (panel == null)
            {
                return;
            }
            var delta = Time.deltaTime;
            _shake = Mathf.Max(0f, _shake - delta);
            if (!IsLocked)
            {
                // At 0.6 per second, a full open takes about 1.7 s.
                _open = Mathf.MoveTowards(_open, 1f, delta * 0.6f);
            }
            // The shake swings 0.04 along X and fades linearly as _shake runs from 0.5 to 0.
            var shakeOffset = new Vector3(
                Mathf.Sin(Time.time * 60f) * 0.04f * (_shake / 0.5f), 0f, 0f);
            // Opening slides the panel its own height down from its closed position, so no sill
            // is left standing in the way.
            var raised = -_open * panel.localScale.y;
            panel.localPosition = _closedPosition + shakeOffset + new Vector3(0f, raised, 0f);
        }

        private void OnDestroy()
        {
            // The null check covers a door destroyed before Init ever subscribed.
            _subscription?.Dispose();
        }
    }
}
