using System;
using System.Collections.Generic;
using UnityEngine;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Interaction;
using DralaRia.Game.Player;
using DralaRia.Missions.Definitions;
using DralaRia.Missions.Runtime;

namespace DralaRia.Game.World
{
    /// <summary>
    /// The things a mission is fetched with, as gameobjects in the world. The
    /// tracker decides how many should be there; this decides nothing - it only
    /// keeps the world in step with it.
    /// </summary>
    public sealed class MissionItems : MonoBehaviour, ISlowCheck
    {
        GameContext _context;
        string _missionId, _objectiveId;
        bool _onlyOnItsStep;
        Transform _parent;
        Vector3[] _spots;
        Func<int, Vector3, GameObject> _make;
        readonly List<GameObject> _items = new List<GameObject>();

        /// <param name="onlyOnItsStep">True: the item exists while THIS step is the current one.</param>
        public static MissionItems Create(GameContext context, string missionId, string objectiveId, Transform parent, Vector3[] spots,
                                          Func<int, Vector3, GameObject> make, bool onlyOnItsStep = false)
        {
            GameObject host = new GameObject("MissionItems." + objectiveId);
            host.transform.SetParent(parent, false);
            MissionItems items = host.AddComponent<MissionItems>();
            items._context = context;
            items._missionId = missionId;
            items._objectiveId = objectiveId;
            items._parent = parent;
            items._spots = spots;
            items._make = make;
            items._onlyOnItsStep = onlyOnItsStep;
            // Synced at once so the items exist before the first slow check runs.
            items.Sync();
            return items;
        }

        MissionTracker Missions { get { return _context.Story.Progress.Missions; } }

        /// <summary>
        /// The same items back, in their places: asked for, picked up, then left
        /// on the ground and walked away. Items still held stay where they are.
        /// False when there are no items.
        /// </summary>
        public bool PutBack()
        {
            Sync();
            if (_items.Count == 0) return false;
            // In the spot it was given from, so the player can find it again.
            for (int i = 0; i < _items.Count; i++)
            {
                Grabbable thing = _items[i].GetComponent<Grabbable>();
                if (thing == null || thing.IsHeld) continue;
                // Items past the last spot share the last spot.
                thing.Body.position = _parent.TransformPoint(_spots[Mathf.Min(i, _spots.Length - 1)]);
                thing.Body.rotation = _parent.rotation;
                DralaRia.Game.PhysicsTools.PhysicsCompat.SetVelocity(thing.Body, Vector3.zero);
            }
            return true;
        }

        void OnEnable() { WorldTicks.Add(this); }
        void OnDisable() { WorldTicks.Remove(this); }
        public void Check() { Sync(); }

        void Sync()
        {
            if (_context == null) return;
            Prune();
            // Capped by the spot count, so never more items than places for them.
            int wanted = Mathf.Min(Missions.ItemsToPlace(_missionId, _objectiveId, _onlyOnItsStep), _spots.Length);
            if (wanted == 0)
            {
                bool completed = Missions.GetStatus(_missionId) == MissionStatus.Completed;
                foreach (GameObject item in _items)
                {
                    Grabbable thing = item.GetComponent<Grabbable>();
                    if (thing != null && thing.IsHeld)
                    {
                        // Still carried when the mission completed - kept in
                        // store, to be given back later.
                        if (completed) Missions.StoreItem(_missionId, _objectiveId);
                        thing.BreakFree();
                    }
                    // Held items are released before removal so no hand keeps a destroyed object.
                    Remove(item);
                }
                _items.Clear();
                return;
            }
            // Too many: the ones lying around go first, held ones stay.
            for (int i = _items.Count - 1; i >= 0 && _items.Count > wanted; i--)
            {
                Grabbable thing = _items[i].GetComponent<Grabbable>();
                if (thing != null && thing.IsHeld) continue;
                Remove(_items[i]);
                _items.RemoveAt(i);
            }
            // Held items may keep the count above wanted; nothing more happens then.
            if (_items.Count >= wanted) return;
            // Stored ones come back in front of the player in dialogue, before
            // any are made at their usual spots.
            int wearBack = Missions.TakeBackStoredItems(_missionId, _objectiveId);
            // Without an open dialogue the stored items are still taken back, but made at their
            // usual spots.
            Transform wearer = wearBack > 0 ? Talker() : null;
            int worn = 0;
            while (_items.Count < wanted)
            {
                int slot = _items.Count;
                Vector3 spot;
                if (worn < wearBack && wearer != null)
                {
                    Vector3 onPerson = Vector3.ProjectOnPlane(wearer.forward, Vector3.up).normalized;
                    // Looking straight up or down leaves no flat forward; world forward stands in.
                    if (onPerson == Vector3.zero) onPerson = Vector3.forward;
                    Vector3 handyLook = Vector3.Cross(Vector3.up, onPerson);
                    // Side by side in a row, centred in front of the player.
                    spot = _parent.InverseTransformPoint(wearer.position + onPerson * 1.3f
                           + handyLook * ((worn - (wearBack - 1) / 2f) * 0.7f) + Vector3.up * 0.6f);
                    worn++;
                }
                else spot = _spots[slot];
                GameObject item = _make(slot, spot);
                // A null from the factory stops filling, which would otherwise loop forever.
                if (item == null) break;
                _items.Add(item);
            }
            if (worn > 0 && Missions.TryGetDefinition(_missionId, out MissionDefinition mission))
            {
                _context.Players.ToastAll(_context.Text.Format("toast.items_given_back", _context.Text.Get(mission.TitleKey)), "hand");
            }
        }

        Transform Talker()
        {
            foreach (LocalPlayer player in _context.Players.All)
            {
                if (player != null && player.Dialogue.IsOpen) return player.transform;
            }
            return null;
        }

        void Prune()
        {
            // Deactivated items count as gone, matching Remove, which hides before destroying.
            _items.RemoveAll(item => item == null || !item.activeSelf);
        }

        static void Remove(GameObject item)
        {
            // Hidden at once; Object.Destroy only takes effect at the end of the frame.
            item.SetActive(false);
            UnityEngine.Object.Destroy(item);
        }
    }
}
