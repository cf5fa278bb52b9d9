using System;
using System.Collections.Generic;
using DralaRia.Game.PhysicsTools;
using UnityEngine;

namespace DralaRia.Game.Interaction
{
    /// <summary>
    /// Marks a world prop that can be picked up and thrown. Several players
    /// can hold one at once, so holding is a count.
    ///
    /// A light, free prop struck by something much heavier has its speed and
    /// spin capped for a moment, so it rolls away rather than being fired off.
    /// </summary>
    [RequireComponent(typeof(Rigidbody))]
    public sealed class Grabbable : MonoBehaviour
    {
        private const float LightMass = 5f;
        private const float KickSpeed = 2.5f;
        private const float KickLift = 1.2f;
        private const float KickSpin = 8f;
        private const float ThrowGrace = 1.5f;
        private const float KickSettle = 0.12f;

        private static readonly List<Grabbable> AllProps = new List<Grabbable>();

        /// <summary>Every enabled prop.</summary>
        public static IReadOnlyList<Grabbable> All => AllProps;

        /// <summary>Where the prop stood when it started.</summary>
        public Vector3 Home { get; private set; }

        [Tooltip("Carried regardless of mass (players).")]
        [SerializeField] private bool alwaysLiftable;
        /// <summary>True for the players themselves.</summary>
        public bool IsPlayer => alwaysLiftable;

        [SerializeField] private string interactableId = "prop";
        public string InteractableId => interactableId;

        private Rigidbody _body;
        public Rigidbody Body => _body;

        private readonly List<Collider> _colliders = new List<Collider>();
        public IReadOnlyList<Collider> Colliders => _colliders;

        public int Holders { get; private set; }
        public bool IsHeld => Holders > 0;
        private float _releasedAt = -10f;
        private float _softenUntil = -10f;

        /// <summary>Raised by <see cref="BreakFree"/> to ask the holders to let go.</summary>
        public event Action<Grabbable> BreakFreeRequested;

        /// <summary>Factory-time setup.</summary>
        public void Init(string id, bool liftable = false)
        {
            interactableId = id;
            alwaysLiftable = liftable;
        }

        private void Awake()
        {
            _body = GetComponent<Rigidbody>();
            GetComponentsInChildren(_colliders);
        }

        private void Start()
        {
            Home = transform.position;
        }

        /// <summary>
        /// All lists enabled props only; a disabled prop drops out until it is enabled again.
        /// </summary>
        private void OnEnable() { AllProps.Add(this); }
        private void OnDisable() { AllProps.Remove(this); }

        /// <summary>
        /// A light prop hit by a much heavier body is slowed, so it rolls
        /// rather than being fired off.
        /// </summary>
        private void OnCollisionEnter(Collision collision) { SoftenKick(collision); }
        private void OnCollisionStay(Collision collision) { SoftenKick(collision); }

        private void FixedUpdate()
        {
            // Keeps clamping for KickSettle, 0.12 seconds, after a kick, but stops as soon as the
            // prop is picked up or otherwise no longer kickable.
            if (Time.fixedTime < _softenUntil && Kickable) Clamp();
        }

        /// <summary>
        /// A thrown prop is left alone for ThrowGrace, 1.5 seconds, after release so a throw is not
        /// slowed as a kick.
        /// </summary>
        private bool Kickable => !alwaysLiftable && _body != null && !_body.isKinematic && _body.mass <= LightMass && !IsHeld && Time.time - _releasedAt > ThrowGrace;

        private void SoftenKick(Collision collision)
        {
            Rigidbody other = collision.rigidbody;
            // Only a much heavier body counts as a kick.
            if (other == null || other.mass < _body.mass * 3f || !Kickable) return;
            // Uses the speed relative to the striker, so a prop rolling along beside a moving
            // player is not clamped.
            if (!TooFast(PhysicsCompat.GetVelocity(_body) - PhysicsCompat.GetVelocity(other))) return;
            Clamp();
            // The hit is still arriving when the collision fires; soften the rest of it.
            _softenUntil = Time.fixedTime + KickSettle;
        }

        private static bool TooFast(Vector3 velocity)
        {
            // Horizontal speed above 2.5 or upward speed above 1.2 counts as too fast; falling
            // speed never does.
            return velocity.x * velocity.x + velocity.z * velocity.z > KickSpeed * KickSpeed
                   || velocity.y > KickLift;
        }

        private void Clamp()
        {
            Vector3 velocity = PhysicsCompat.GetVelocity(_body);
            if (TooFast(velocity))
            {
                Vector3 flat = Vector3.ClampMagnitude(new Vector3(velocity.x, 0f, velocity.z), KickSpeed);
                // The vertical part is only capped upward, so gravity and falls keep their full
                // speed.
                PhysicsCompat.SetVelocity(_body, new Vector3(flat.x, Mathf.Min(velocity.y, KickLift), flat.z));
            }
            if (_body.angularVelocity.sqrMagnitude > KickSpin * KickSpin)
            {
                _body.angularVelocity = _body.angularVelocity.normalized * KickSpin;
            }
        }

        /// <summary>Whether the prop is too heavy for a player who can lift the given mass.</summary>
        public bool IsHeavyFor(float maxLiftMass)
        {
            // Players can always be lifted whatever their mass.
            return !alwaysLiftable && _body.mass > maxLiftMass;
        }

        public void BreakFree() => BreakFreeRequested?.Invoke(this);

        internal void AddHolder() { Holders++; }

        internal void RemoveHolder()
        {
            // Never drops below zero, so an extra release cannot leave the count negative.
            Holders = Mathf.Max(0, Holders - 1);
            // The release time starts the throw grace that keeps kick softening off.
            if (Holders == 0) _releasedAt = Time.time;
        }
    }
}
