using System.Collections.Generic;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Interaction;
using DralaRia.Game.Player;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>
    /// A door: stand near it and it swings open (two leaves, when it has a second
    /// hinge), walk through and you are moved to where it leads. Opening is
    /// checked by each player's distance to the door.
    /// </summary>
    public sealed class Doorway : MonoBehaviour, IInteractable
    {
        private const float OpenDistance = 4.5f;
        private const float OpenSpeed = 3f;
        private const float ArrivalGrace = 1.5f;

        public string InteractableId => _id;
        public string Verb => "interact";
        public Vector3 InteractionPoint => transform.position + Vector3.up;

        private GameContext _context;
        private string _id;
        private string _promptKey;
        private string _nameKey;
        private Transform _destination;
        private readonly List<(Transform hinge, float openAngle)> _leaves = new List<(Transform, float)>();
        private float _open;
        private Light _glow;
        private float _glowIntensity;

        public void Init(GameContext context, string id, string promptKey, string nameKey, Transform destination)
        {
            _context = context;
            _id = id;
            _promptKey = promptKey;
            _nameKey = nameKey;
            _destination = destination;
        }

        /// <summary>Registers a swinging leaf and the angle it opens to.</summary>
        public void AddLeaf(Transform hinge, float openAngle) => _leaves.Add((hinge, openAngle));

        public void SetGlow(Light light, float intensity)
        {
            _glow = light;
            _glowIntensity = intensity;
        }

        public bool CanInteract(Interactor interactor) => _destination != null;

        public InteractionPrompt GetPrompt(Interactor interactor)
            => new InteractionPrompt(_promptKey, _nameKey);

        public void Interact(Interactor interactor) => Go(interactor.GetComponent<PlayerMotor>());

        private void Update()
        {
            if (_context == null) return;
            bool near = false;
            foreach (var p in _context.Players.All)
            {
                if (p == null) continue;
                var d = p.transform.position - transform.position;
                d.y = 0f;
                // Horizontal distance only, so height differences do not stop the door opening.
                if (d.sqrMagnitude < OpenDistance * OpenDistance) near = true;
            }
            float was = _open;
            _open = Mathf.MoveTowards(_open, near ? 1f : 0f, Time.deltaTime * OpenSpeed);
            // Sounds play only on the frames the door leaves or reaches fully shut.
            if (was <= 0f && _open > 0f) _context.Sound.Play("world.door_open", transform.position);
            else if (was > 0f && _open <= 0f) _context.Sound.Play("world.door_close", transform.position);
            float s = Mathf.SmoothStep(0f, 1f, _open);          // ease the glide
            foreach (var (hinge, openAngle) in _leaves)
                if (hinge != null)
                    hinge.localRotation = Quaternion.Euler(0f, openAngle * s, 0f);
            // the door's glow follows its opening
            if (_glow != null)
            {
                _glow.intensity = _glowIntensity * s;
                // The light is turned off when nearly closed rather than left on at near zero.
                _glow.enabled = s > 0.01f;
            }
        }

        // Fires while a player stands in the doorway and walks out through it.
        private void OnTriggerStay(Collider other)
        {
            // The door must be at least 60% open before it moves anyone.
            if (_destination == null || _open < 0.6f) return;
            var rb = other.attachedRigidbody;
            if (rb == null) return;
            var motor = rb.GetComponent<PlayerMotor>();
            // Seated players and players held by another are never moved by walking.
            if (motor == null || motor.IsSeated || motor.IsHeldByOther) return;
            // straight out of a teleport, you're standing on the far platform and
            // walking the direction you came in — without this the door fired back each time
            if (Time.time - motor.LastTeleportTime < ArrivalGrace) return;
            // walking out through the platform, not just standing on it
            if (Vector3.Dot(motor.MoveIntent, -transform.forward) > 0.3f) Go(motor);
        }

        private void Go(PlayerMotor motor)
        {
            if (motor == null || _destination == null) return;
            var player = motor.GetComponent<LocalPlayer>();
            if (player != null)
            {
                player.Dialogue.Close();        // close any open dialogue
                player.WardrobeMenu.Close();    // nor dress there
                player.Activity.Close();        // nor take a challenge there
            }
            // anything carried is let go on this side of the door
            var hands = motor.GetComponent<PlayerHands>();
            // Carried items stay on this side.
            if (hands != null) hands.ReleaseAll();
            if (motor.IsSeated) motor.Stand(false);
            motor.Teleport(_destination.position, _destination.rotation);
        }
    }
}
