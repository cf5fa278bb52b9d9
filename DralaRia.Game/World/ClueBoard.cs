/*
 * Ties a clue id to a story dialogue. When the story has that dialogue and the player has none
 * open, interacting begins it for that player and opens it anchored to this board.
 */
using DralaRia.Game.Interaction;
using DralaRia.Game.Bootstrap;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// A found clue: a noticeboard, set up at the spot and left there. Step up and
    /// read it, which opens its dialogue.
    /// </summary>
    public sealed class ClueBoard : MonoBehaviour, IInteractable
    {
        private GameContext _context;
        private string _clueId;
        private string _dialogueId;
        /// <summary>
        /// Text key for the board's name in the read prompt.
        /// </summary>
        private string _nameKey;

        public string InteractableId => _clueId;
        public string Verb => "interact";
        /// <summary>
        /// Aimed 1.1 m above the board's pivot rather than at its base.
        /// </summary>
        public Vector3 InteractionPoint => transform.position + Vector3.up * 1.1f;

        public void Init(GameContext context, string clueId, string dialogueId, string nameKey)
        {
            _context = context;
            _clueId = clueId;
            _dialogueId = dialogueId;
            _nameKey = nameKey;
        }

        public bool CanInteract(Interactor interactor)
            => _context != null && _context.Story.HasDialogue(_dialogueId) && !interactor.Player.Dialogue.IsOpen;

        public InteractionPrompt GetPrompt(Interactor interactor)
            => new InteractionPrompt("prompt.read_clue", _nameKey, true);

        public void Interact(Interactor interactor)
        {
            // The session is begun under the player's index; a null session opens nothing.
            var session = _context.Story.Begin(_dialogueId, interactor.Player.Index);
            if (session != null) interactor.Player.Dialogue.Open(session, transform);
        }
    }
}
