/*
 * A one-time dig spot. Init ties it to the game context, puts it on the search layer and hides the
 * popped item. Nearest picks the closest undug spot around a point, and Dig records the id, pays
 * out and runs the pop-up. Found is read from the context's DiscoveredLocations under this id,
 * which also decides whether the heap shows.
 */
using System.Collections;
using DralaRia.Game.Interaction;
using DralaRia.Game.Bootstrap;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// A patch of dug earth that might hide something nice. Digging it up pops the
    /// find out of the ground with a little spin, and pays a few work marks.
    /// </summary>
    [RequireComponent(typeof(SphereCollider))]
    public sealed class BuriedFind : MonoBehaviour
    {
        /// <summary>The reward, in work marks.</summary>
        public const int Coins = 4;
        private const int FindLayer = 2;
        private const float ShowSeconds = 2.6f;
        /// <summary>
        /// Shared buffer for Nearest; any overlaps beyond 64 in one query are never looked at.
        /// </summary>
        private static readonly Collider[] Near = new Collider[64];

        private GameContext _context;
        private string _id;
        private string _itemKey;
        private GameObject _heap;
        private GameObject _thing;

        public string Id => _id;
        public bool Found => _context != null && _context.DiscoveredLocations.Contains(_id);

        public void Init(GameContext context, string id, string itemKey, GameObject heap, GameObject thing)
        {
            _context = context;
            _id = id;
            _itemKey = itemKey;
            _heap = heap;
            _thing = thing;
            // Puts the find on the layer that Nearest's mask 1 << FindLayer searches; without this
            // Nearest would not see it.
            gameObject.layer = FindLayer;
            var sphere = GetComponent<SphereCollider>();
            sphere.isTrigger = true;
            sphere.radius = 0.4f;
            _thing.SetActive(false);
            Refresh();
        }

        private void OnEnable() => Refresh();

        private void Refresh()
        {
            if (_heap != null) _heap.SetActive(Found);
        }

        /// <summary>The nearest undug find within <paramref name="range"/> of <paramref name="at"/>.</summary>
        public static BuriedFind Nearest(Vector3 at, float range)
        {
            int n = Physics.OverlapSphereNonAlloc(at, range, Near, 1 << FindLayer, QueryTriggerInteraction.Collide);
            BuriedFind best = null;
            float bestSq = float.MaxValue;
            for (int i = 0; i < n; i++)
            {
                var find = Near[i].GetComponent<BuriedFind>();
                // Finds already dug are skipped, so a null result means nothing undug is in range;
                // squared distance is enough to compare.
                if (find == null || find.Found) continue;
                float d = (find.transform.position - at).sqrMagnitude;
                if (d < bestSq)
                {
                    best = find;
                    bestSq = d;
                }
            }
            return best;
        }

        public void Dig()
        {
            // Add returning false means the id was already recorded, so a second dig pays nothing
            // and the reward runs once.
            if (_context == null || !_context.DiscoveredLocations.Add(_id)) return;
            Refresh();
            _context.Story.Progress.Work.Earn(Coins);
            _context.Sound?.Play("ui.reward", transform.position, 1f, 1f);
            _context.Players.ToastAll(
                _context.Text.Format("toast.buried_found", _context.Text.Get(_itemKey), Coins.ToString()), "sparkle");
            StartCoroutine(Show());
        }

        private IEnumerator Show()
        {
            _thing.SetActive(true);
            float start = Time.time;
            while (Time.time - start < ShowSeconds)
            {
                float t = (Time.time - start) / ShowSeconds;
                // With ShowSeconds 2.6, the item rises from 0.3 to 1.4 over the first quarter (t
                // reaches 0.25 at 0.65 s), then holds; at t = 0.1 it sits at 0.74.
                _thing.transform.localPosition = new Vector3(0f, 0.3f + Mathf.Min(1f, t * 4f) * 1.1f, 0f);
                _thing.transform.localRotation = Quaternion.Euler(0f, t * 540f, 0f);
                // Scale stays 1 until t passes 5/6, about 2.17 s, then shrinks to 0 by the end.
                _thing.transform.localScale = Vector3.one * Mathf.Min(1f, (1f - t) * 6f);
                yield return null;
            }
            _thing.SetActive(false);
        }
    }
}
