using DralaRia.Game.Interaction;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Player;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// The boat bell: ring it and, after a short ride with the screen flashing
    /// bright, everyone standing near the bell is brought back to the dock,
    /// setting down whatever they were carrying beside them.
    /// </summary>
    public sealed class DockBell : MonoBehaviour, IInteractable
    {
        private const float Along = 16f;
        private const float RideSeconds = 1.4f;
        private GameContext _context;
        private string _id;
        private Transform _swing;
        private Pose _home;
        private float _energy;
        private float _phase;
        private float _leaveAt = -1f;

        public string InteractableId => _id;
        public string Verb => "interact";
        public Vector3 InteractionPoint => transform.position;

        public void Init(GameContext context, string id, Transform swing, Pose home)
        {
            _context = context;
            _id = id;
            _swing = swing;
            _home = home;
        }

        /// <summary>
        /// Refused while a ride is pending; -1 means none.
        /// </summary>
        public bool CanInteract(Interactor interactor) => _leaveAt < 0f;
        public InteractionPrompt GetPrompt(Interactor interactor) => new InteractionPrompt("prompt.dock_bell");

        public void Interact(Interactor interactor)
        {
            if (_leaveAt >= 0f) return;
            _energy = 1f;
            _context.Sound?.Play("world.bell", transform.position, 1f, 1f);
            interactor.Player.Toasts.Push(_context.Text.Get("island.boat_coming"), "bell");
            _leaveAt = Time.time + RideSeconds;
        }

        private void Update()
        {
            if (_energy > 0f && _swing != null)
            {
                _phase += Time.deltaTime * 7f;
                // Swing energy drains over 2.5 s at 0.4 per second.
                _energy = Mathf.Max(0f, _energy - Time.deltaTime * 0.4f);
                _swing.localRotation = Quaternion.Euler(Mathf.Sin(_phase) * 35f * _energy, 0f, 0f);
            }
            // Sail runs once, on the first frame after the ride time passes.
            if (_leaveAt < 0f || Time.time < _leaveAt) return;
            _leaveAt = -1f;
            Sail();
        }

        private void Sail()
        {
            ScreenFlash.Show(new Color(0.75f, 0.9f, 1f), 0.25f, 0.8f);
            var players = _context.Players.All;
            int n = 0;
            for (int i = 0; i < players.Count; i++)
            {
                var p = players[i];
                if (p == null) continue;
                var motor = p.GetComponent<PlayerMotor>();
                // only those standing near the bell board the boat
                if (motor == null || (motor.transform.position - transform.position).sqrMagnitude > 16f * 16f) continue;
                p.Dialogue.Close();                         // no dialogue left open across the ride
                if (motor.IsSeated) motor.Stand(false);
                // whatever they carry is let go and set down again beside them at the dock
                var set = MissionCarry.LetGo(_context, p.GetComponent<PlayerHands>());
                var target = _home.position + _home.rotation * new Vector3(
                    (n % 2 == 0 ? 1f : -1f) * ((n + 1) / 2) * RideSeconds, 0f, 0f);
                motor.Teleport(target, _home.rotation);
                MissionCarry.PutDown(set, target, _home.rotation);
                p.Toasts.Push(_context.Text.Get("island.boat_home"), "pin");
                n++;
            }
        }
    }
}
