/*
 * An interactable that opens the time dial and sends every local player to the landing for the
 * chosen year. Init supplies the context, id, optional unlock and optional show, and SetWorlds
 * supplies trips and landings; without worlds Interact does nothing. Dial resolves a year to a
 * trip and refuses unknown years. It then travels straight away, or after the show finishes when a
 * show is set. Travel closes each player's menus, drops what they carry, and sets the players down
 * side by side at the landing.
 */
using System.Collections.Generic;
using DralaRia.Content;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Interaction;
using DralaRia.Game.Player;
using UnityEngine;

namespace DralaRia.Game.World
{
    public sealed class TimeMachine : MonoBehaviour, IInteractable
    {
        /// <summary>
        /// How long the arrival card stays up, passed to Arrival.Show.
        /// </summary>
        private const float CardSeconds = 14f;

        private GameContext _context;
        private string _id;
        private string _unlockId;
        private int _homeYear;
        private TimeTravelShow _show;
        private TimeWorlds _worlds;

        public string InteractableId => _id;
        public string Verb => "interact";
        public Vector3 InteractionPoint => transform.position + Vector3.up;
        /// <summary>
        /// With no unlock id the machine is always on.
        /// </summary>
        private bool IsOn => _unlockId == null || _context.Story.Progress.HasUnlock(_unlockId);

        public void Init(GameContext context, string id, string unlockId, int homeYear, TimeTravelShow show = null)
        {
            _show = show;
            _context = context;
            _id = id;
            _unlockId = unlockId;
            _homeYear = homeYear;
        }

        public void SetWorlds(TimeWorlds worlds)
        {
            _worlds = worlds;
        }

        /// <summary>
        /// Locked or charging machines can still be used, so the prompt and toast can explain why
        /// nothing happens.
        /// </summary>
        public bool CanInteract(Interactor interactor)
        {
            return !interactor.Player.TimeDial.IsOpen;
        }

        public InteractionPrompt GetPrompt(Interactor interactor)
        {
            if (!IsOn) return new InteractionPrompt("prompt.time_machine_off");
            if (_show != null && _show.IsPlaying) return new InteractionPrompt("prompt.time_machine_charging");
            return new InteractionPrompt("prompt.time_travel", null, true, null);
        }

        public void Interact(Interactor interactor)
        {
            LocalPlayer player = interactor.Player;
            if (!IsOn)
            {
                player.Toasts.Push(_context.Text.Get("time_machine.off"), "clock");
                return;
            }

            if (_worlds == null || (_show != null && _show.IsPlaying)) return;

            player.Dialogue.Close();
            // The number pairing callback yields null when the worlds have no Numbers.
            player.TimeDial.Open(transform, _worlds.Trips.Trips, pair => _worlds.Numbers?.Pair(pair), _homeYear, year => Dial(player, year));
        }

        private void Dial(LocalPlayer player, int year)
        {
            TimeTrip trip = _worlds.Trips.ForYear(year);
            // An unknown year, or a trip whose world has no landing, keeps the dial open with a
            // refusal and a toast.
            if (trip == null || !_worlds.TryGet(trip.World, out TimeWorlds.Landing landing))
            {
                player.TimeDial.Refuse();
                player.Toasts.Push(_context.Text.Format("time.no_trip", year.ToString()), "clock");
                return;
            }

            player.TimeDial.Close();
            if (_show == null)
            {
                Travel(trip, landing);
            }
            else if (!_show.IsPlaying)
            {
                // If the show is already playing, this choice is dropped after the dial closes.
                _show.Play(() => Travel(trip, landing));
            }
        }

        private void Travel(TimeTrip trip, TimeWorlds.Landing landing)
        {
            IReadOnlyList<LocalPlayer> players = _context.Players.All;
            string[] words = _worlds.WordsFor(trip);

            for (int i = 0; i < players.Count; i++)
            {
                LocalPlayer player = players[i];
                if (player == null) continue;

                player.Dialogue.Close();
                player.WardrobeMenu.Close();
                player.Activity.Close();
                player.TimeDial.Close();

                PlayerMotor motor = player.GetComponent<PlayerMotor>();
                if (motor == null) continue;

                if (motor.IsSeated) motor.Stand(false);

                // Carried items are released before the teleport and put down at the player's new
                // spot.
                List<Grabbable> carried = MissionCarry.LetGo(_context, player.GetComponent<PlayerHands>());

                // Two shoulder to shoulder, so the second is not stood inside the first.
                float side = (i % 2 == 0 ? 1f : -1f) * ((i + 1) / 2) * 1.4f;
                // Offsets along the landing's right axis: i = 0 stays at 0, i = 1 goes to -1.4, i
                // = 2 to 1.4 and i = 3 to -2.8.
                Vector3 spot = landing.Position + landing.Rotation * new Vector3(side, 0f, 0f);
                motor.Teleport(spot, landing.Rotation);
                MissionCarry.PutDown(carried, spot, landing.Rotation);
                player.Arrival.Show(trip, words, Time.time, CardSeconds);
            }

            // The machine at the destination plays its arrival unless it is the same show that
            // just played here.
            if (landing.Machine != null && landing.Machine != _show) landing.Machine.Arrive();
        }
    }
}
