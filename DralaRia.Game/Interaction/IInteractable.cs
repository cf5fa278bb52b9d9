/*
 * Declares what an interactable exposes to an Interactor: an id, a verb, a world point, a
 * permission check, a prompt and the action itself. It also holds verb strings and a left/right
 * hand choice.
 */
using UnityEngine;

namespace DralaRia.Game.Interaction
{
    public interface IInteractable
    {
        string InteractableId { get; }
        string Verb { get; }
        Vector3 InteractionPoint { get; }
        bool CanInteract(Interactor interactor);
        InteractionPrompt GetPrompt(Interactor interactor);
        void Interact(Interactor interactor);
    }

    public static class InteractionVerbs
    {
        public const string Talk = "talk";
        /// <summary>
        /// The stored value is "interact", not "use".
        /// </summary>
        public const string Use = "interact";
        public const string Grab = "grab";
        public const string Throw = "throw";
        public const string Drop = "drop";
        public const string Hang = "hang";
        public const string Deliver = "deliver";
    }

    public enum HandSide
    {
        Left = 0,
        Right = 1
    }
}
