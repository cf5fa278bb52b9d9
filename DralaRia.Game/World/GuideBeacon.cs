/*
 * Lights a beam over one place on request and turns it off again. Init hides the light and
 * subscribes to guide requests. A request naming this place lights the beam and sets a deadline
 * LastsFor seconds away. Update then checks the beam each frame while it is lit, and puts it out
 * once the deadline passes or a player comes close.
 */
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Player;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// A thin beam that lights a place when a guide to it is requested, and keeps shining until a
    /// player is there or it times out.
    /// </summary>
    public sealed class GuideBeacon : MonoBehaviour
    {
        private const float LastsFor = 120f;
        private const float ArrivedWithin = 12f;

        private GameContext _context;
        private string _placeId;
        private GameObject _light;
        private System.IDisposable _subscription;
        private float _until;

        public bool IsLit => _light != null && _light.activeSelf;

        public void Init(GameContext context, string placeId, GameObject light)
        {
            _context = context;
            _placeId = placeId;
            _light = light;
            _light.SetActive(false);

            _subscription = context.Events.Subscribe<GuideRequestedEvent>(e =>
            {
                // A request for any other place switches this beam off, so a new guide replaces
                // the old one.
                var lit = e.PlaceId == _placeId;
                _light.SetActive(lit);
                _until = lit ? Time.time + LastsFor : 0f;
            });
        }

        private void Update()
        {
            if (_light == null || !_light.activeSelf)
            {
                return;
            }

            // Each event resets the deadline, so a repeated request restarts the full 120 seconds.
            if (Time.time > _until || SomeoneArrived())
            {
                _light.SetActive(false);
            }
        }

        private bool SomeoneArrived()
        {
            // Distance is measured on the ground plane and ignores height, so a player standing
            // above or below the spot still counts.
            var here = new Vector2(transform.position.x, transform.position.z);
            foreach (var player in _context.Players.All)
            {
                if (player == null)
                {
                    continue;
                }

                var p = player.transform.position;
                if (Vector2.Distance(here, new Vector2(p.x, p.z)) < ArrivedWithin)
                {
                    return true;
                }
            }

            return false;
        }

        private void OnDestroy()
        {
            _subscription?.Dispose();
        }
    }
}
