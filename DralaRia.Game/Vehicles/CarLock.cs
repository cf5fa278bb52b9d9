/*
 * Gates a vehicle behind a key identified by a string id, and starts out locked. A key counts only
 * while held in either hand of the interactor's PlayerHands. TryUnlock uses the key up, while Open
 * unlocks without one and removes the key beacon.
 */
using DralaRia.Game.Interaction;
using DralaRia.Game.World;
using UnityEngine;

namespace DralaRia.Game.Vehicles
{
    /// <summary>The door's lock, kept separate from <see cref="CarPhysics"/> so
    /// the car itself stays the thing every kind of vehicle shares.</summary>
    public sealed class CarLock
    {
        readonly string _keyId;

        public bool IsLocked { get; private set; } = true;
        public KeyBeacon Beacon { get; set; }

        public CarLock(string keyId) => _keyId = keyId;

        public bool HasKey(Interactor interactor) => HeldKey(interactor) != null;

        public bool TryUnlock(Interactor interactor)
        {
            Grabbable key = HeldKey(interactor);
            if (key == null)
            {
                // Without a matching key the lock state is left untouched.
                return false;
            }
            // Freed from the hand before it is destroyed.
            key.BreakFree();
            Object.Destroy(key.gameObject);
            IsLocked = false;
            return true;
        }

        public void Open()
        {
            IsLocked = false;
            if (Beacon != null)
            {
                // Calling Open again finds Beacon null and only re-clears the lock.
                Object.Destroy(Beacon.gameObject);
            }
            Beacon = null;
        }

        Grabbable HeldKey(Interactor interactor)
        {
            // A null interactor or one without PlayerHands holds no key.
            PlayerHands hands = interactor == null ? null : interactor.GetComponent<PlayerHands>();
            if (hands == null)
            {
                return null;
            }
            // The left hand is checked first, so its key is used when both match.
            foreach (HandSide side in new[] { HandSide.Left, HandSide.Right })
            {
                Grabbable held = hands.Held(side);
                if (held != null && held.InteractableId == _keyId)
                {
                    return held;
                }
            }
            return null;
        }
    }
}
