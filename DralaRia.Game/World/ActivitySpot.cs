/*
 * Builds and drives an interactable activity marker. Create assembles a pulsing ground ring, a
 * floating icon, a trigger sphere and a hidden heart, and Init wires in the shared game context.
 * Optional setup calls (SetPanel, SetLockVisuals, PlaceHeart, PlaceStars) add a reach box, open
 * and locked parts, and a star row. Update animates the ring, icon and heart each frame, and every
 * half second ShowLock works out what all local players together should see. Prompts and
 * interaction are judged only by the seat of the interacting player.
 */
using System;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Interaction;
using DralaRia.Game.Player;
using UnityEngine;

namespace DralaRia.Game.World
{
    public sealed class ActivitySpot : MonoBehaviour, IInteractable
    {
        [SerializeField] private string activityId = "activity";
        [SerializeField] private string placeNameKey = "place";
        [SerializeField] private Transform ring;
        [SerializeField] private Transform icon;

        /// <summary>
        /// Not serialized: Create overwrites it, while a spot set up through Init alone keeps this
        /// default.
        /// </summary>
        private string _promptKey = "prompt.activity";
        private GameContext _context;
        /// <summary>
        /// Null means nothing has been applied yet, so the first ShowLock always sets the open and
        /// locked parts, whichever way the answer falls.
        /// </summary>
        private bool? _shownOpen;

        /// <summary>
        /// The parts sit at fixed local values that Update animates around: the ring is 2.2 across
        /// and the icon is 1.6 up.
        /// </summary>
        public static ActivitySpot Create(GameContext context, Transform parent, string activityId,
            string nameKey, Vector3 localPosition, Color color,
            string promptKey = "prompt.activity")
        {
            var palette = context.Palette;
            var group = Shapes.Group("ActivitySpot_" + activityId, parent, localPosition);
            var root = group.transform;

            // Ground ring the player can see from the street.
            var ring = Shapes.Visual(PrimitiveType.Cylinder, "Ring", root, new Vector3(0f, 0.05f, 0f),
                new Vector3(2.2f, 0.04f, 2.2f), palette.Get(color, true)).transform;

            var icon = Shapes.Bevel("Icon", root, new Vector3(0f, 1.6f, 0f), Vector3.one * 0.55f,
                0.14f, palette.Get(color, true), false).transform;

            // Trigger sphere around the spot.
            var trigger = group.AddComponent<SphereCollider>();
            trigger.isTrigger = true;
            // A radius of 1.4, centred 1 m up, reaches a little past the ring's 1.1 m edge.
            trigger.radius = 1.4f;
            trigger.center = new Vector3(0f, 1f, 0f);

            var spot = group.AddComponent<ActivitySpot>();
            spot.Init(context, activityId, nameKey, ring, icon);
            spot._promptKey = promptKey;
            // The heart is built at size 0.6, the base that PlaceHeart divides by. It stays hidden
            // until ShowHeart finds a player who liked the spot, and _heartAt keeps its rest point
            // for the bob.
            spot._heart = Heart(palette, root, new Vector3(0f, 2.55f, 0f), 0.6f).transform;
            spot._heartAt = spot._heart.localPosition;
            spot._heart.gameObject.SetActive(false);
            return spot;
        }

        /// <summary>A red stylised heart from a turned cube and two spheres.</summary>
        public static GameObject Heart(GreyboxPalette palette, Transform parent, Vector3 localPosition, float size)
        {
            var material = palette.Get(new Color(0.94f, 0.22f, 0.30f), true);
            var heart = Shapes.Group("LikedHeart", parent, localPosition);
            float lobe = size * 0.6f;
            // off is half a lobe along a 45° diagonal. For size 0.6, lobe = 0.36 and off ≈ 0.127,
            // so the lobes sit 0.127 either side and the turned cube's point hangs about 0.076
            // below centre.
            float off = lobe / (2f * Mathf.Sqrt(2f));
            Shapes.Visual(PrimitiveType.Cube, "Point", heart.transform,
                new Vector3(0f, -off * 0.6f, 0f), new Vector3(lobe, lobe, size * 0.3f), material,
                Quaternion.Euler(0f, 0f, 45f));
            Shapes.Visual(PrimitiveType.Sphere, "LobeL", heart.transform,
                new Vector3(-off, off * 0.4f, 0f), new Vector3(lobe, lobe, size * 0.3f), material);
            Shapes.Visual(PrimitiveType.Sphere, "LobeR", heart.transform,
                new Vector3(off, off * 0.4f, 0f), new Vector3(lobe, lobe, size * 0.3f), material);
            return heart;
        }

        /// <summary>Anchors the heart to a part, at a local position and size.</summary>
        public void PlaceHeart(Vector3 localPosition, float size)
        {
            if (_heart == null) return;
            // Scale is relative to the 0.6 that Create built at, so size 1.2 gives scale 2. Update
            // multiplies its beat into this value, so the chosen size survives the animation.
            _heartScale = size / 0.6f;
            _heart.localPosition = _heartAt = localPosition;
            _heart.localScale = Vector3.one * _heartScale;
        }

        private Transform _focus;
        private BoxCollider _reach;
        private Transform _heart;
        private Vector3 _heartAt;
        private bool? _shownLiked;
        private GameObject[] _starsWon;
        private Vector3 _starsAt;
        private float _starSize;
        private int _shownStars;

        /// <summary>True when this player is standing in the spot they reach from.</summary>
        public bool StandsAt(Vector3 position)
        {
            // Without SetPanel there is no reach box, so no position counts as standing at the
            // spot.
            if (_reach == null) return false;
            // ClosestPoint returns the point itself when the point lies inside the collider. A
            // near-zero distance therefore means the point, lifted 1 m off the feet, is inside the
            // reach box.
            Vector3 point = position + Vector3.up;
            return ((_reach.ClosestPoint(point) - point).sqrMagnitude < 0.0001f);
        }

        /// <summary>Builds the focus point and reach for a stand, on its front.</summary>
        public void SetPanel(Vector3 localPanelFront)
        {
            // The focus sits 1 m above the panel front and becomes InteractionPoint.
            _focus = Shapes.Group("Focus", transform, localPanelFront + Vector3.up).transform;
            // Reach: a box over the whole square and out to the panel.
            var reach = gameObject.AddComponent<BoxCollider>();
            reach.isTrigger = true;
            // The box runs from behind the spot's centre to past the panel. For a front at z = -3
            // the centre is at z = -1.5 and the depth is 5.4, so it spans z = -4.2 to 1.2 and
            // covers 0 to 2 m in height.
            reach.center = new Vector3(0f, 1f, localPanelFront.z / 2f);
            reach.size = new Vector3(3f, 2f, Mathf.Abs(localPanelFront.z) + 2.4f);
            _reach = reach;
        }

        public void Init(GameContext context, string id, string nameKey, Transform pulseRing,
            Transform floatingIcon)
        {
            _context = context;
            activityId = id;
            placeNameKey = nameKey;
            ring = pulseRing;
            icon = floatingIcon;
        }

        /// <summary>Lit while the activity is open, grey padlock while it is not.</summary>
        public void SetLockVisuals(GameObject[] openParts, GameObject[] lockedParts)
        {
            // Nulls become empty arrays, so ShowLock can loop over them without checks. Clearing
            // _shownOpen forces the new parts to be set on the next check.
            _openParts = openParts ?? new GameObject[0];
            _lockedParts = lockedParts ?? new GameObject[0];
            _shownOpen = null;
        }

        public string ActivityId => activityId;
        public string InteractableId => activityId;
        public string Verb => "interact";
        public Vector3 InteractionPoint => _focus != null ? _focus.position : transform.position;

        /// <summary>
        /// Always true: locked spots still accept interaction, so Interact can explain the lock.
        /// </summary>
        public bool CanInteract(Interactor interactor) => true;

        public InteractionPrompt GetPrompt(Interactor interactor)
        {
            // A locked prompt uses a fixed key and is flagged false. An open prompt uses the
            // spot's own key and carries a heart icon for a seat that liked it.
            bool open = Unlocked(interactor.Player.Index);
            if (!open)
                return new InteractionPrompt("prompt.activity_locked", placeNameKey, false, null);
            return new InteractionPrompt(_promptKey, placeNameKey, true,
                Liked(interactor.Player.Index) ? "heart" : null);
        }

        private GameObject[] _openParts = new GameObject[0];
        private GameObject[] _lockedParts = new GameObject[0];

        public void Interact(Interactor interactor)
        {
            LocalPlayer player = interactor.Player;
            if (!Unlocked(player.Index))
            {
                // Names the activity that unlocks this one, or uses the spot's own place name when
                // none comes back.
                string prereqKey = _context.Activities.UnlockAfterTitleKey(activityId);
                string prereq = _context.Text.Get(prereqKey ?? placeNameKey);
                player.Toasts.Push(_context.Text.Format("activity.locked", prereq), "lock");
                return;
            }
            // Start gets every local player, and a false return falls through to the coming-soon
            // toast.
            if (_context.Activities.Start(activityId, player, _context.Players.All))
                return;
            player.Toasts.Push(_context.Text.Format("activity.coming_soon", _context.Text.Get(placeNameKey)),
                "puzzle");
        }

        /// <summary>Called per seat, so two players side by side never share a lock.</summary>
        private bool Unlocked(int seat)
        {
            // With no context every seat counts as unlocked, while Liked below counts every seat
            // as not liking.
            return _context == null || _context.Activities.IsUnlocked(activityId, seat);
        }

        private bool Liked(int seat)
        {
            return _context != null && _context.Activities.Likes(activityId, seat);
        }

        private float _nextLockCheck;

        private void Update()
        {
            if (_context == null)
                return;
            // Lock, heart and star checks run at most every half second, while the animation below
            // runs every frame.
            if (Time.time >= _nextLockCheck)
            {
                _nextLockCheck = Time.time + 0.5f;
                ShowLock();
            }

            float t = Time.time;
            if (ring != null)
            {
                // The ring diameter swings between 2.2 × 0.92 ≈ 2.02 and 2.2 × 1.08 ≈ 2.38 and
                // keeps its flat 0.04 height.
                float scale = 1f + Mathf.Sin(t * 2.5f) * 0.08f;
                ring.localScale = new Vector3(2.2f * scale, 0.04f, 2.2f * scale);
            }

            if (icon != null)
            {
                // The icon bobs between 1.45 and 1.75 m around the height Create gave it, while
                // turning 25° and 70° per second on two axes.
                icon.localPosition = new Vector3(0f,
                    1.6f + Mathf.Sin(t * 1.8f) * 0.15f, 0f);
                icon.Rotate(25f * Time.deltaTime, 70f * Time.deltaTime, 0f, Space.Self);
            }

            // Only ShowHeart sets _shownLiked, so the heart animates only while it is shown.
            if (_heart != null && _shownLiked == true)
            {
                // A heart beat, and a slow wobble so it reads as hand-drawn.
                float beat = 1f + Mathf.Max(0f, Mathf.Sin(t * 5f)) * 0.08f;
                _heart.localPosition = _heartAt + Vector3.up * (Mathf.Sin(t * 1.4f) * 0.06f);
                _heart.localRotation = Quaternion.Euler(0f, Mathf.Sin(t * 0.9f) * 12f, 0f);
                // Max(0, sin) keeps only the positive half of the wave. The heart swells by up to
                // 8% on top of the PlaceHeart scale, then rests at that scale for the other half.
                _heart.localScale = Vector3.one * (_heartScale * beat);
            }
        }

        private float _heartScale = 1f;

        /// <summary>Open while anyone at the screen can use it, so one player's progress never
        /// changes what another sees.</summary>
        private void ShowLock()
        {
            // The spot shows as open if any local player's seat has it unlocked.
            bool open = false;
            foreach (LocalPlayer candidate in _context.Players.All)
            {
                if (candidate != null && Unlocked(candidate.Index))
                    open = true;
            }
            // With no players yet, seat 0 decides.
            if (_context.Players.All.Count == 0)
                open = Unlocked(0);

            // These run before the early return below because they keep their own change checks
            // and can change while the lock state stays the same.
            ShowHeart(open);
            ShowStars();

            if (_shownOpen == open)
                return;
            _shownOpen = open;
            // Ring and icon are hidden while locked, and Update keeps moving their transforms
            // either way.
            if (ring != null) ring.gameObject.SetActive(open);
            if (icon != null) icon.gameObject.SetActive(open);
            foreach (GameObject part in _openParts)
                if (part != null) part.SetActive(open);
            foreach (GameObject part in _lockedParts)
                if (part != null) part.SetActive(!open);
        }

        /// <summary>Three stars earned on the rows, laid out from a point on a part, best kept.</summary>
        public void PlaceStars(Vector3 localPosition, float size)
        {
            // Three empty slots, which ShowStars fills the first time a count needs them.
            _starsWon = new GameObject[3];
            _starsAt = localPosition;
            _starSize = size;
        }

        private void ShowStars()
        {
            if (_starsWon == null)
                return;
            // Takes the best score among local players, capped at the slot count. _shownStars
            // starts at 0, so nothing is built until someone has a star.
            int stars = 0;
            foreach (LocalPlayer candidate in _context.Players.All)
                if (candidate != null)
                    stars = Mathf.Max(stars, _context.Activities.Stars(activityId, candidate.Index));
            stars = Mathf.Min(stars, _starsWon.Length);
            if (stars == _shownStars)
                return;
            _shownStars = stars;
            for (int i = 0; i < _starsWon.Length; i++)
            {
                // Each star is created once and afterwards only toggled, so a falling count hides
                // stars rather than destroying them.
                if (i < stars && _starsWon[i] == null)
                {
                    var gold = _context.Palette.Get(new Color(1f, 0.80f, 0.20f), true);
                    // Slots 0, 1 and 2 sit at x = -1.35, 0 and +1.35 star sizes from _starsAt, and
                    // the middle one is raised by 0.18 of a size.
                    var star = Shapes.Group("StarWon", transform,
                        _starsAt + new Vector3((i - 1) * _starSize * 1.35f,
                            i == 1 ? _starSize * 0.18f : 0f, 0f));
                    Shapes.Visual(PrimitiveType.Cube, "A", star.transform, Vector3.zero,
                        new Vector3(_starSize * 0.72f, _starSize * 0.72f, 0.08f), gold);
                    // A second square turned 45° over the first gives an eight-pointed star.
                    Shapes.Visual(PrimitiveType.Cube, "B", star.transform, Vector3.zero,
                        new Vector3(_starSize * 0.72f, _starSize * 0.72f, 0.08f), gold,
                        Quaternion.Euler(0f, 0f, 45f));
                    _starsWon[i] = star;
                }
                if (_starsWon[i] != null)
                    _starsWon[i].SetActive(i < stars);
            }
        }

        /// <summary>The heart shows while the spot is open and a player at the screen has liked
        /// this one.</summary>
        private void ShowHeart(bool open)
        {
            if (_heart == null) return;
            bool liked = false;
            // A locked spot never shows the heart, even when a player has liked it.
            if (open)
                foreach (LocalPlayer candidate in _context.Players.All)
                    if (candidate != null && Liked(candidate.Index))
                        liked = true;
            if (_shownLiked == liked)
                return;
            _shownLiked = liked;
            _heart.gameObject.SetActive(liked);
        }
    }
}
