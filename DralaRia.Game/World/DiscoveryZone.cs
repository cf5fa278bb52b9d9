using System.Collections;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Player;
using DralaRia.Game.Story;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// The first time a player enters a named place, farm or patch of nature, it
    /// is announced and marked discovered. Places with a postcard get their
    /// picture taken a moment later; island places shoot it from up in the sky
    /// over their own middle.
    /// </summary>
    [RequireComponent(typeof(BoxCollider))]
    public sealed class DiscoveryZone : MonoBehaviour
    {
        private const float PostcardAfter = 1.5f;

        [SerializeField] private string locationId = "location";
        [SerializeField] private string nameKey = "place";
        private GameContext _context;
        private bool _postcardSoon;

        public string LocationId => locationId;
        public string NameKey => nameKey;

        public void Init(GameContext context, string id, string placeNameKey, Vector3 size)
        {
            _context = context;
            locationId = id;
            nameKey = placeNameKey;
            var box = GetComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = size;
            // The box stands on the object's origin rather than being centred on it.
            box.center = new Vector3(0f, size.y * 0.5f, 0f);
        }

        private void OnTriggerEnter(Collider other)
        {
            // Only colliders with a rigidbody that carries a LocalPlayer count.
            if (_context == null || other.attachedRigidbody == null) return;
            var player = other.attachedRigidbody.GetComponent<LocalPlayer>();
            if (player == null) return;
            // EnterPlace runs on every entry, before the first-visit check below.
            player.EnterPlace(locationId);
            // a place with a postcard not yet taken gets its picture a short
            // beat after entering
            string postcard = PlayerCollections.HasPostcard(locationId) ? PhotoStore.PlaceKey(locationId) : null;
            // The flag allows one pending postcard per zone, whoever enters.
            if (postcard != null && !_postcardSoon && !_context.Photos.Has(postcard))
                StartCoroutine(PostcardSoon(player, postcard));
            // Per player: later entries by the same player stop here.
            if (!player.DiscoveredLocations.Add(locationId)) return;
            player.Toasts.Push(_context.Text.Format("discovery.new_place", _context.Text.Get(nameKey)), "pin");
            // The event goes out only the first time anyone in the world discovers the place.
            if (_context.DiscoveredLocations.Add(locationId))
                _context.Events.Publish(new LocationDiscoveredEvent(locationId, nameKey));
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.attachedRigidbody == null) return;
            var player = other.attachedRigidbody.GetComponent<LocalPlayer>();
            if (player != null) player.LeavePlace(locationId);
        }

        private IEnumerator PostcardSoon(LocalPlayer player, string key)
        {
            _postcardSoon = true;
            yield return new WaitForSeconds(PostcardAfter);
            _postcardSoon = false;
            // The player or photo may have changed during the wait, so both are checked again.
            if (player == null || _context.Photos.Has(key) || !player.TryGetComponent(out PhotoSnapper snap)) yield break;
            if (locationId.StartsWith("location.island."))
            {
                // island places take their shot from up in the sky over their
                // own middle, with a radius taken off the box
                var box = GetComponent<BoxCollider>();
                // Two metres above the box's ground-level middle in world space.
                var center = transform.TransformPoint(new Vector3(box.center.x, 0f, box.center.z)) + Vector3.up * 2f;
                snap.AerialPostcard(key, center,
                    Mathf.Max(box.size.x * transform.lossyScale.x, box.size.z * transform.lossyScale.z) * 0.5f);
            }
            else snap.Postcard(key);
        }
    }
}
