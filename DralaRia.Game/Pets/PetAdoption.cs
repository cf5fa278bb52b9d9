/*
 * Lets a player adopt one kind of pet. Init binds it to a shelter and a kind, and must run first.
 * While the shelter has no pet, the prompt offers adoption and Interact hands this object and the
 * interactor to the shelter's Adopt.
 */
using UnityEngine;
using DralaRia.Content;
using DralaRia.Game.Interaction;

namespace DralaRia.Game.Pets
{
    /// <summary>One kind of pet the shelter has to give away.</summary>
    public sealed class PetAdoption : MonoBehaviour, IInteractable
    {
        PetShelter _shelter;

        public PetKind Kind { get; private set; }

        public void Init(PetShelter shelter, PetKind kind)
        {
            _shelter = shelter;
            Kind     = kind;
        }

        public string InteractableId => "pet.adopt." + Kind.Id;
        public string Verb => "interact";
        public Vector3 InteractionPoint => transform.position + Vector3.up * 0.4f;

        /// <summary>
        /// True only after Init supplies a shelter, which GetPrompt and Interact read without
        /// checking.
        /// </summary>
        public bool CanInteract(Interactor interactor) => _shelter != null;

        public InteractionPrompt GetPrompt(Interactor interactor)
        {
            if (!_shelter.HasPet)
                return new InteractionPrompt("prompt.pet_adopt", Kind.NameKey, actionable: true);

            return new InteractionPrompt("prompt.pet_have");
        }

        public void Interact(Interactor interactor)
        {
            if (!_shelter.HasPet)
                _shelter.Adopt(this, interactor);
        }
    }
}
