/*
 * Builds and drives a challenge marker. Create assembles the floor ring, a five-pointed crown, a
 * name label and a trigger sphere, and keeps the renderers and three materials it later swaps.
 * Every half second Update works out one state from all players, and the crown bobs every frame
 * but turns only once someone can start or has won. Prompts and interaction are answered per
 * player through the context's Activities, and a toast is shown when StartChallenge refuses.
 */
using DralaRia.Game.Interaction;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Player;
using System.Collections.Generic;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// A challenge spot: a ring on the floor with a crown floating above it. Grey
    /// while nobody can start the challenge, gold once someone can, and the ring
    /// turns green once it has been won.
    /// </summary>
    public sealed class ChallengeSpot : MonoBehaviour, IInteractable
    {
        /// <summary>
        /// Text key for the challenge's name, used in both prompts and the floating label.
        /// </summary>
        private const string NameKey = "challenge.title";

        private GameContext _context;
        private string _place;
        private List<string> _spots;
        private Transform _crown;
        private Renderer _ring;
        private Renderer[] _gold;
        private Material _ready, _grey, _won;
        /// <summary>
        /// Last state painted (0 grey, 1 ready, 2 won); -1 matches none, so the first Show always
        /// paints.
        /// </summary>
        private int _shown = -1;
        /// <summary>
        /// Time of the next state check; starting at 0 makes the first Update check at once.
        /// </summary>
        private float _nextCheck;

        public string InteractableId => "challenge." + _place;
        public string Verb => "interact";
        public Vector3 InteractionPoint => transform.position;

        public static ChallengeSpot Create(
            GameContext context, Transform parent, string place, List<string> spots, Vector3 localPosition)
        {
            var g = context.Palette;
            var group = Shapes.Group("ChallengeSpot_" + place, parent, localPosition).transform;
            var spot = group.gameObject.AddComponent<ChallengeSpot>();
            spot._context = context;
            spot._place = place;
            // This spot list is what ChallengeOpen is asked about, for prompts and colouring
            // alike.
            spot._spots = spots;
            spot._ready = g.Get(new Color(1f, 0.8f, 0.2f), glow: true);      // gold
            spot._grey = g.Get(new Color(0.62f, 0.62f, 0.66f));                  // locked
            spot._won = g.Get(new Color(0.3f, 0.8f, 0.45f), glow: true);     // won
            // the floor mat under it
            spot._ring = Shapes.Visual(PrimitiveType.Cylinder, "Ring", group, new Vector3(0, 0.05f, 0), new Vector3(1.9f, 0.04f, 1.9f),
                spot._grey).GetComponent<Renderer>();
            // the crown above it, turning slowly
            var crown = Shapes.Group("Crown", group, new Vector3(0, 1.7f, 0)).transform;
            var bits = new List<Renderer>();
            bits.Add(Shapes.Visual(PrimitiveType.Cylinder, "Band", crown, Vector3.zero, new Vector3(0.9f, 0.12f, 0.9f), spot._grey).GetComponent<Renderer>());
            for (int i = 0; i < 5; i++)
            {
                // Points sit every 72 degrees on a 0.4 circle; for i = 1 the offset is about
                // (0.12, 0, 0.38).
                float a = i * 72f * Mathf.Deg2Rad;
                var offset = new Vector3(Mathf.Cos(a) * 0.4f, 0f, Mathf.Sin(a) * 0.4f);
                // A yaw of 90 minus the angle turns each point's thin z side to face straight out
                // from the crown's centre.
                bits.Add(Shapes.Visual(PrimitiveType.Cube, "Point" + i, crown, offset + new Vector3(0, 0.22f, 0),
                    new Vector3(0.2f, 0.34f, 0.08f), spot._grey, Quaternion.Euler(0, 90f - i * 72f, 0)).GetComponent<Renderer>());
                bits.Add(Shapes.Visual(PrimitiveType.Sphere, "Ball" + i, crown, offset + new Vector3(0, 0.45f, 0),
                    Vector3.one * 0.16f, spot._grey).GetComponent<Renderer>());
            }
            spot._crown = crown;
            // Band, five points and five balls: eleven renderers recoloured together by Show.
            spot._gold = bits.ToArray();
            // over everyone's heads, so the players know the spot
            Shapes.Label(context.Text.Get(NameKey), group, new Vector3(0f, 2.75f, 0f), 0.3f,
                new Color(0.35f, 0.25f, 0.05f), font: context.Fonts.Heavy);
            var collider = group.gameObject.AddComponent<SphereCollider>();
            collider.isTrigger = true;
            collider.radius = 1.3f;
            collider.center = new Vector3(0, 1f, 0);
            return spot;
        }

        /// <summary>
        /// Always true so that a locked player still sees a prompt, the lock one from GetPrompt.
        /// </summary>
        public bool CanInteract(Interactor interactor) => true;

        public InteractionPrompt GetPrompt(Interactor interactor)
        {
            if (!_context.Activities.ChallengeOpen(_spots, interactor.Player.Index))
                return new InteractionPrompt("prompt.activity_locked", NameKey, true, "lock");
            return new InteractionPrompt("prompt.play_activity", NameKey, true, "star");
        }

        public void Interact(Interactor interactor)
        {
            var p = interactor.Player;
            // A true result means the challenge started; otherwise only this player gets the
            // locked toast.
            if (_context.Activities.StartChallenge(_place, _spots, p)) return;
            p.Toasts.Push(_context.Text.Get("challenge.locked"), "lock");
        }

        private void Update()
        {
            if (_context == null) return;
            if (Time.time >= _nextCheck)
            {
                _nextCheck = Time.time + 0.5f;
                Show();
            }
            if (_crown == null) return;
            _crown.localPosition = new Vector3(0f, 1.7f + Mathf.Sin(Time.time * 1.6f) * 0.12f, 0f);
            // Only ready or won crowns turn, at 50 degrees per second; grey ones just bob.
            if (_shown > 0) _crown.Rotate(0f, 50f * Time.deltaTime, 0f, Space.Self);
        }

        private void Show()
        {
            // won by anyone: won, for everyone (the prize is public); otherwise
            // ready (gold + lit) if anyone could start it, else grey
            int state = 0;
            foreach (var p in _context.Players.All)
            {
                if (p == null) continue;
                // A win by any player makes the state won for everyone, so the loop stops; ready
                // needs just one player who can start it.
                if (_context.Activities.ChallengeWon(_place, p.Index)) { state = 2; break; }
                if (state < 1 && _context.Activities.ChallengeOpen(_spots, p.Index)) state = 1;
            }
            // Materials are reassigned only when the state changes, not on every half-second
            // check.
            if (state == _shown) return;
            _shown = state;
            if (_ring != null) _ring.sharedMaterial = state == 2 ? _won : (state == 1 ? _ready : _grey);
            // The crown stays gold when won; only the ring goes green.
            foreach (var r in _gold)
                if (r != null) r.sharedMaterial = state == 0 ? _grey : _ready;
        }
    }
}
