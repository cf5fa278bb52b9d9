/*
 * Drives the local player's face expressions, emotes and head-look target from activity cues,
 * landing speed, mission-completion events and how long the body has stood still. Init wires the
 * cue, landing and event-bus subscriptions and must run before the first Update, because Update
 * reads the motor and player without null checks. Each frame, Update tracks stillness and picks a
 * look target, with an open dialogue taking precedence over glancing at the nearest other player.
 * OnDestroy undoes every subscription that Init made.
 */
using System;
using System.Collections.Generic;
using DralaRia.Core.Events;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Characters;
using DralaRia.Game.UI;
using DralaRia.Missions.Runtime;
using UnityEngine;

namespace DralaRia.Game.Player
{
    public sealed class PlayerMoods : MonoBehaviour
    {
        private const float HardLandingSpeed = 9f;
        private const float GlanceDistance = 6f;
        private const float HeadHeight = 1.4f;

        private LocalPlayer _local;
        private LocalPlayerRegistry _players;
        private PlayerWobble _wobble;
        private FaceAnimator _face;
        private IBodyMotion _motor;
        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();
        /// <summary>
        /// Seconds the player has been horizontally near-motionless; it resets to zero on any frame
        /// whose horizontal speed squared reaches 0.2.
        /// </summary>
        private float _still;

        public void Init(LocalPlayer local, LocalPlayerRegistry players, IEventBus events, IBodyMotion motor, PlayerWobble wobble, FaceAnimator face)
        {
            _local = local;
            _players = players;
            _motor = motor;
            _wobble = wobble;
            _face = face;
            _local.Activity.Cue += OnCue;
            _motor.Landed += OnLanded;
            if (events != null)
            {
                // The token is kept so that OnDestroy can dispose it; each completed mission
                // cheers for 2.4 seconds.
                _subscriptions.Add(events.Subscribe<MissionCompletedEvent>(_ => Celebrate(2.4f)));
            }
        }

        private void Celebrate(float seconds)
        {
            _wobble.PlayEmote(Emote.Cheer, seconds);
            _face?.Express("happy", seconds);
        }

        /// <summary>
        /// Cues other than the three below are ignored.
        /// </summary>
        private void OnCue(string cue)
        {
            switch (cue)
            {
                case "won":
                    Celebrate(2.2f);
                    break;
                case "lost":
                    _wobble.PlayEmote(Emote.Shrug, 1.8f);
                    _face?.Express("sad", 2f);
                    break;
                case "error":
                    _face?.Express("sad", 0.7f);
                    break;
            }
        }

        private void OnLanded(float fallSpeed)
        {
            if (fallSpeed >= HardLandingSpeed)
            {
                _face?.Express("surprised", 0.9f);
            }
        }

        private void Update()
        {
            var velocity = _motor.Velocity;
            var horizontal = new Vector2(velocity.x, velocity.z);
            // At 60 frames per second, about 90 consecutive still frames pass the 1.5 second
            // threshold used below.
            _still = horizontal.sqrMagnitude < 0.2f ? _still + Time.deltaTime : 0f;

            var dialogue = _local.Dialogue;
            // The return skips the friend glance, so a dialogue anchor wins over the stillness
            // rule.
            if (dialogue.IsOpen && dialogue.Anchor != null)
            {
                _wobble.LookTarget = dialogue.Anchor.position + Vector3.up * HeadHeight;
                return;
            }

            // A null target clears the glance as soon as the player moves.
            _wobble.LookTarget = _still > 1.5f ? NearestFriend() : null;
        }

        private Vector3? NearestFriend()
        {
            Vector3? nearest = null;
            // Starting at the squared cap means only players within 6 m qualify, and squared
            // distances avoid a square root; for example, a player 4 m away gives 16, which is
            // below 36.
            var bestSqr = GlanceDistance * GlanceDistance;
            foreach (var other in _players.All)
            {
                // The registry may hold destroyed entries and includes this player, so both are
                // skipped.
                if (other == null || other == _local)
                {
                    continue;
                }
                var delta = other.transform.position - transform.position;
                var sqr = delta.sqrMagnitude;
                if (sqr < bestSqr)
                {
                    bestSqr = sqr;
                    nearest = other.transform.position + Vector3.up * HeadHeight;
                }
            }
            return nearest;
        }

        private void OnDestroy()
        {
            // These null checks let OnDestroy run even if Init never did.
            if (_local != null)
            {
                _local.Activity.Cue -= OnCue;
            }
            if (_motor != null)
            {
                _motor.Landed -= OnLanded;
            }
            foreach (var subscription in _subscriptions)
            {
                subscription.Dispose();
            }
            _subscriptions.Clear();
        }
    }
}
