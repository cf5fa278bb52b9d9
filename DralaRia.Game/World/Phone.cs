/*
 * Lets players open the wardrobe menu from a phone booth and tells players which named places they
 * stand in. The booth hands the player's wardrobe menu its own transform as the anchor, and each
 * frame scans every player for a menu anchored to it, easing the door open while any is and shut
 * when none is. Init must run first, since Update does nothing until a context is set. Each place
 * is a trigger box that reports entering and leaving to the LocalPlayer on the colliding
 * rigidbody.
 */
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Interaction;
using DralaRia.Game.Player;
using DralaRia.Game.Story;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>A small phone booth with a real door that opens the wardrobe
    /// menu. The door swings open while the wardrobe menu is up and closes
    /// behind it.</summary>
    public sealed class PhoneBooth : MonoBehaviour, IInteractable
    {
        Transform _door;
        Transform _front;
        GameContext _context;

        public string InteractableId => "object.phone_booth";
        public string Verb => "interact";
        /// <summary>
        /// Without a front marker the booth's own position serves as the point to interact at.
        /// </summary>
        public Vector3 InteractionPoint => _front != null ? _front.position : transform.position;

        public void Init(GameContext context, Transform door, Transform front)
        {
            _context = context;
            _door = door;
            _front = front;
        }

        /// <summary>
        /// This looks only at the interacting player's menu, so it refuses while that menu is open,
        /// whichever booth opened it.
        /// </summary>
        public bool CanInteract(Interactor interactor) => !interactor.Player.WardrobeMenu.IsOpen;

        public InteractionPrompt GetPrompt(Interactor interactor) => new InteractionPrompt("prompt.booth");

        public void Interact(Interactor interactor)
        {
            var p = _context.Story.Progress;
            // Passing the booth's transform as the anchor is what the Update scan matches on to
            // swing the door.
            interactor.Player.WardrobeMenu.Open(p.Wardrobe, p.Looks, interactor.Player.Index, transform);
        }

        float _open;

        void Update()
        {
            if (_context == null) return;
            var someone = false;
            foreach (var p in _context.Players.All)
                if (p != null && p.WardrobeMenu.Anchor == transform) someone = true;

            // _open moves 3 units per second, so a full swing takes about a third of a second
            // (0.05 per frame at 60 frames per second).
            _open = Mathf.MoveTowards(_open, someone ? 1 : 0, Time.deltaTime * 3);
            if (_door != null)
                // It swings about its hinge, into the booth.
                _door.localRotation = Quaternion.Euler(0, -Mathf.SmoothStep(0, 100, _open), 0);
        }
    }

    /// <summary>Entering a place announces it: the trigger carries the name,
    /// and the player keeps the set of places it stands in.</summary>
    [RequireComponent(typeof(BoxCollider))]
    public sealed class PlaceArea : MonoBehaviour
    {
        string _place;

        public string Place => _place;

        public static PlaceArea Create(Transform parent, string place, Vector3 at, Vector3 size)
        {
            var area = Shapes.Group("Place_" + place, parent, at);
            var col = area.AddComponent<BoxCollider>();
            col.isTrigger = true;
            col.size = size;
            // The box's bottom sits 2 below the area's origin: a height of 6 gives a center at 1,
            // spanning -2 to 4.
            col.center = new Vector3(0, size.y * 0.5f - 2, 0);
            var a = area.AddComponent<PlaceArea>();
            a._place = place;
            return a;
        }

        void OnTriggerEnter(Collider other)
        {
            var player = PlayerOf(other);
            if (player != null) player.EnterPlace(_place);
        }

        void OnTriggerExit(Collider other)
        {
            var player = PlayerOf(other);
            if (player != null) player.LeavePlace(_place);
        }

        /// <summary>
        /// Colliders without an attached rigidbody, or whose rigidbody has no LocalPlayer, are
        /// ignored.
        /// </summary>
        static LocalPlayer PlayerOf(Collider other) =>
            other.attachedRigidbody != null ? other.attachedRigidbody.GetComponent<LocalPlayer>() : null;
    }
}
