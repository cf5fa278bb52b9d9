/*
 * Handles fishing catches: when a registered fishing spot's activity is passed, a species and
 * length are drawn from the catalog loaded in Init, recorded in the story's fish book, and
 * announced with toasts and a sound. A model of that fish is then built, leaps to the top of an
 * arc beside the spot, and is pulled shrinking to the catcher before being destroyed. The backpack
 * gets two callbacks: one yields one prize per species caught so far, and one gives a catch note.
 * A static lookup lets other code read species without an instance, falling back to loading the
 * shipped catalog itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DralaRia.Content;
using DralaRia.Game.Activities;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Player;
using DralaRia.Game.World;
using DralaRia.Missions.Definitions;
using DralaRia.Progression.Fishing;

namespace DralaRia.Game.Fishing
{
    /// <summary>What the lagoon gives back. Every caught fish is recorded and announced, leaps clear of the
    /// water beside its spot and is carried to whoever caught it, and the backpack shows one prize per species
    /// ever caught.</summary>
    public sealed class FishingDirector : MonoBehaviour
    {
        private const string FishResource = "ZenvovanContent/fish";
        private const float LeapTime = 1.3f;
        private const float StowTime = 0.6f;

        /// <summary>
        /// Set by Init so the static Species lookup shares the instance's catalog; otherwise filled
        /// by LoadShipped on its first successful load.
        /// </summary>
        private static FishCatalog _shared;

        private GameContext _context;
        private FishCatalog _catalog = FishCatalog.Empty;
        private IDisposable _subscription;

        /// <summary>
        /// Maps an activity id to its spot and unit seaward direction; an id that is not here
        /// produces no catch.
        /// </summary>
        private readonly Dictionary<string, (Transform spot, Vector3 seaward)> _spots =
            new Dictionary<string, (Transform spot, Vector3 seaward)>(StringComparer.Ordinal);
        /// <summary>
        /// One prize object per species id, reused so the backpack sees the same instance each time
        /// it enumerates.
        /// </summary>
        private readonly Dictionary<string, PrizeDefinition> _kept =
            new Dictionary<string, PrizeDefinition>(StringComparer.Ordinal);

        private float _surface;
        /// <summary>
        /// The only fish in flight; a new catch destroys it before building the next.
        /// </summary>
        private Transform _fish;
        private Vector3 _from;
        private Vector3 _to;
        private Transform _catcher;
        /// <summary>
        /// Starting at 1 with no fish makes Update idle until Leap resets both timers to 0.
        /// </summary>
        private float _leap = 1f;
        private float _stow = 1f;
        private Vector3 _fishScale;

        public void Init(GameContext context, float surface)
        {
            _context = context;
            _surface = surface;
            _catalog = LoadCatalog(context);
            // Publishing the catalog here means Species never reads the resource once Init has
            // run.
            _shared = _catalog;

            _subscription = context.Events.Subscribe<ActivityPassedEvent>(OnPassed);

            Missions.Runtime.Backpack backpack = context.Story.Backpack;
            // Both hooks read _context, so the backpack must not call them before Init.
            backpack.CaughtSource = Caught;
            backpack.NoteSource = Note;
        }

        /// <summary>The species by id — null for an id the catalog does not carry.</summary>
        public static FishSpecies Species(string id)
        {
            // If the resource is missing or fails to parse, nothing is cached and the next call
            // tries to load again.
            FishCatalog catalog = _shared ?? LoadShipped();
            return catalog?.Find(id);
        }

        /// <summary>
        /// A lazy iterator in catalog order that skips species with a zero count, so each
        /// enumeration reflects the book at that moment.
        /// </summary>
        private IEnumerable<PrizeDefinition> Caught()
        {
            FishBook book = _context.Story.Progress.Fish;
            foreach (FishSpecies species in _catalog.Species)
            {
                if (book.Count(species.Id) == 0) continue;

                if (!_kept.TryGetValue(species.Id, out PrizeDefinition prize))
                    _kept[species.Id] = prize = new PrizeDefinition { Kind = "fish", Id = species.Id, NameKey = species.NameKey };
                yield return prize;
            }
        }

        private string Note(string id)
        {
            FishBook book = _context.Story.Progress.Fish;
            int caught = book.Count(id);
            // Null for a species never caught; otherwise the count and largest length go into the
            // localized note.
            return caught == 0 ? null : _context.Text.Format("hud.backpack.fish_note", caught.ToString(), book.Biggest(id).ToString());
        }

        public void AddSpot(string activityId, Transform spot, Vector3 seaward)
        {
            _spots[activityId] = (spot, seaward.normalized);
        }

        private void OnPassed(ActivityPassedEvent e)
        {
            // A null activity id is looked up as an empty string, so the dictionary never receives
            // a null key.
            if (!_spots.TryGetValue(e.ActivityId ?? "", out (Transform spot, Vector3 seaward) water)) return;

            (FishSpecies species, int cm) = _catalog.Pick(UnityEngine.Random.value, UnityEngine.Random.value);
            if (species == null) return;

            FishBook book = _context.Story.Progress.Fish;
            // Whether this is a first catch and the previous record are read before Record, so the
            // toasts compare against the book as it was.
            bool first = book.Count(species.Id) == 0;
            int biggest = book.Biggest(species.Id);
            book.Record(species.Id, cm);

            LocalizationTable text = _context.Text;
            string name = text.Get(species.NameKey);
            _context.Players.ToastAll(text.Format("toast.fish_kept", name, cm.ToString(), text.Get(species.FactKey)), "fish");
            if (first) _context.Players.ToastAll(text.Format("toast.fish_first", name), "fish");
            else if (cm > biggest) _context.Players.ToastAll(text.Format("toast.fish_record", name), "trophy");
            // Sound and any record toast share one test: a first catch or a new record plays the
            // reward sound.
            _context.Sound?.Play2D(first || cm > biggest ? "ui.reward" : "ui.correct");

            Leap(species, cm, water.spot.position, water.seaward, Catcher(e.Seat));
        }

        /// <summary>
        /// Prefers the player whose Index matches the seat, falls back to the first non-null
        /// player, and returns null when there are none.
        /// </summary>
        private Transform Catcher(int seat)
        {
            Transform first = null;
            foreach (LocalPlayer player in _context.Players.All)
            {
                if (player == null) continue;
                if (player.Index == seat) return player.transform;
                if (first == null) first = player.transform;
            }
            return first;
        }

        private void Leap(FishSpecies species, int centimetres, Vector3 at, Vector3 seaward, Transform catcher)
        {
            if (_fish != null) Destroy(_fish.gameObject);

            // Horizontal axis across the seaward direction; the leap runs along it.
            Vector3 side = Vector3.Cross(Vector3.up, seaward);
            // The arc's midpoint is 4 units out to sea from the spot, at water level rather than
            // the spot's height.
            Vector3 near = new Vector3(at.x, _surface, at.z) + seaward * 4f;
            _from = near - side * 1.8f;
            // Start and end sit 1.8 units either side of that midpoint, 3.6 apart.
            _to = near + side * 1.8f;

            // Size follows length at 40 cm per unit: 20 cm gives 0.5, 60 cm gives 1.5, and 200 cm
            // is clamped to 3.5.
            _fish = BuildModel(_context.Palette, species, transform, Mathf.Clamp(centimetres / 40f, 0.35f, 3.5f));
            _fish.position = _from;
            // The starting scale is kept so the shrink during stowing is relative to it.
            _fishScale = _fish.localScale;
            _catcher = catcher;
            _leap = 0f;
            _stow = 0f;
            _context.Sound?.Play("player.splash", _from, 0.8f);
        }

        /// <summary>Built from primitives in the species' colour: an octopus gets a head and eight arms, every
        /// other fish a body, belly, tail and fin; all get two eyes.</summary>
        public static Transform BuildModel(GreyboxPalette palette, FishSpecies species, Transform parent, float scale)
        {
            Color raw = Colour(species.Colour);
            Transform root = Shapes.Group("CaughtFish", parent).transform;
            root.localScale = Vector3.one * scale;

            Material body = palette.Get(raw);
            Material dark = palette.Get(GreyboxPalette.Dark);

            // Chosen by exact id; every other species gets the fish body.
            if (species.Id == "fish.octopus")
            {
                // A mantle blob and a ring of arms.
                Shapes.Visual(PrimitiveType.Sphere, "Head", root, new Vector3(0f, 0.12f, -0.05f), new Vector3(0.36f, 0.4f, 0.42f), body, null, true);
                // Eight arms 45 degrees apart, each tilted 70 degrees from its outward direction
                // so it points down and out.
                for (int arm = 0; arm < 8; arm++)
                {
                    float angle = arm * 45f;
                    Vector3 direction = Quaternion.Euler(0f, angle, 0f) * Vector3.forward;
                    Shapes.Visual(PrimitiveType.Capsule, "Arm", root,
                        direction * 0.18f - Vector3.up * 0.05f, new Vector3(0.07f, 0.16f, 0.07f), body,
                        Quaternion.LookRotation(direction) * Quaternion.Euler(70f, 0f, 0f), true);
                }
            }
            else
            {
                Shapes.Visual(PrimitiveType.Sphere, "Body", root, Vector3.zero, new Vector3(0.14f, 0.2f, 0.5f), body, null, true);
                // The belly is the body colour moved 60% toward white.
                Shapes.Visual(PrimitiveType.Sphere, "Belly", root, new Vector3(0f, -0.04f, 0.02f), new Vector3(0.12f, 0.12f, 0.4f), palette.Get(Color.Lerp(raw, Color.white, 0.6f)), null, true);
                // A tail fin behind it and one fin on the back.
                Shapes.Visual(PrimitiveType.Cube, "Tail", root, new Vector3(0f, 0f, -0.28f), new Vector3(0.02f, 0.22f, 0.14f), body, Quaternion.Euler(45f, 0f, 0f));
                Shapes.Visual(PrimitiveType.Cube, "Fin", root, new Vector3(0f, 0.11f, 0f), new Vector3(0.02f, 0.08f, 0.16f), body, Quaternion.Euler(-20f, 0f, 0f));
            }

            // Eyes sit 0.06 to each side of centre, toward the front.
            foreach (float side in new[] { -1f, 1f })
                Shapes.Visual(PrimitiveType.Sphere, "Eye", root, new Vector3(side * 0.06f, 0.05f, 0.17f), Vector3.one * 0.04f, dark);
            return root;
        }

        private void Update()
        {
            // After Destroy, Unity compares the object equal to null, which ends the animation.
            if (_fish == null) return;

            if (_leap < 1f)
            {
                // Progress is capped at 0.5, so the leap covers half the path in 0.65 seconds and
                // ends at the peak.
                _leap = Mathf.Min(0.5f, _leap + Time.deltaTime / LeapTime);
                // An arc that peaks clear of the water, growing a little with the size of the fish.
                float arc = 1.6f + _fish.localScale.y * 0.4f;
                // The height term 4·arc·t·(1−t) is zero at t=0 and equals arc at t=0.5.
                Vector3 position = Vector3.Lerp(_from, _to, _leap) + Vector3.up * (4f * arc * _leap * (1f - _leap));
                // The derivative of the position, used only to face the fish along its motion; a
                // roll of up to 10 degrees is added as a wiggle.
                Vector3 velocity = (_to - _from) / LeapTime + Vector3.up * (4f * arc * (1f - 2f * _leap) / LeapTime);
                _fish.SetPositionAndRotation(position, Quaternion.LookRotation(velocity.normalized)
                    * Quaternion.Euler(0f, 0f, Mathf.Sin(_leap * 30f) * 10f));
                // The leap stops at its peak; from there the fish is carried to the hand.
                if (_leap >= 0.5f)
                {
                    _leap = 1f;
                    // The peak becomes the starting point of the carry toward the catcher.
                    _from = _fish.position;
                }
                return;
            }

            // The carry takes 0.6 seconds.
            _stow = Mathf.Min(1f, _stow + Time.deltaTime / StowTime);
            // If the catcher is gone, the fish is carried to the far end of the leap instead.
            Vector3 hand = _catcher != null ? _catcher.position + Vector3.up * LeapTime : _to;
            // Squaring the timer makes the carry start slowly and speed up.
            float t = _stow * _stow;
            // A sine hop up to 0.8 units at the halfway point rides on top of the straight path.
            _fish.position = Vector3.Lerp(_from, hand, t) + Vector3.up * (Mathf.Sin(_stow * Mathf.PI) * 0.8f);
            // Shrinks to 15% of its starting scale by arrival.
            _fish.localScale = _fishScale * Mathf.Lerp(1f, 0.15f, t);
            if (_stow < 1f) return;

            // Reached only on the frame the carry completes.
            _context.Sound?.Play("ui.click", hand);
            Destroy(_fish.gameObject);
        }

        private static Color Colour(string hex)
        {
            // Unparseable colour text gives grey.
            return ColorUtility.TryParseHtmlString(hex, out Color colour) ? colour : Color.grey;
        }

        private static FishCatalog LoadShipped()
        {
            TextAsset asset = Resources.Load<TextAsset>(FishResource);
            if (asset == null) return null;
            // The assignment caches the catalog only when parsing succeeds.
            try { return _shared = FishLoader.Load(asset.text); }
            catch (FormatException) { return null; }
        }

        private static FishCatalog LoadCatalog(GameContext context)
        {
            TextAsset asset = Resources.Load<TextAsset>(FishResource);
            // A missing resource gives an empty catalog, so Pick finds nothing and no catch
            // follows.
            if (asset == null) return FishCatalog.Empty;
            try { return FishLoader.Load(asset.text); }
            catch (FormatException exception)
            {
                // A parse failure is logged and yields an empty catalog instead of throwing out of
                // Init.
                context.Log.Error($"fish.json: {exception.Message}");
                return FishCatalog.Empty;
            }
        }

        private void OnDestroy()
        {
            // Stops catch events from reaching a destroyed director.
            _subscription?.Dispose();
        }
    }
}
