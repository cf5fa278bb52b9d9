/*
 * Rigidbody-based character controller: Update samples input and buffers jump presses, and
 * FixedUpdate runs exactly one movement mode per physics step (seated riding, being carried,
 * swimming, hanging or held, or normal ground and air movement). A downward sphere cast decides
 * grounding, the slope normal and the rigidbody underfoot, and that body's motion between steps
 * becomes carry velocity and yaw, so the player rides moving platforms. The height the player last
 * stood at, held in _fallFrom, turns a drop of 3 m or more into a faint on landing. Sit, Stand,
 * Teleport, KnockOut, Swim and CarryTo switch the state that the next FixedUpdate acts on.
 */
using System;
using DralaRia.Game.Characters;
using DralaRia.Game.PhysicsTools;
using DralaRia.Game.World;
using DralaRia.Game.Controls;
using DralaRia.Game.Interaction;
using DralaRia.Game.Vehicles;
using UnityEngine;

namespace DralaRia.Game.Player
{
    [RequireComponent(typeof(Rigidbody), typeof(CapsuleCollider))]
    public sealed class PlayerMotor : MonoBehaviour, IBodyMotion
    {
        [Header("Speeds (m/s)")]
        [SerializeField] private float walkSpeed = 4.6f;
        [SerializeField] private float swimSpeed = 2.4f;
        [SerializeField] private float sprintSpeed = 7.4f;
        [SerializeField] private float crouchSpeed = 2.2f;

        [Header("Acceleration (m/s²)")]
        [SerializeField] private float groundAcceleration = 55f;
        [SerializeField] private float groundDeceleration = 60f;
        [SerializeField] private float airAcceleration = 18f;
        [SerializeField] private float airDeceleration = 3f;

        [Header("Jump")]
        [SerializeField] private float jumpHeight = 1.35f;
        /// <summary>
        /// Scales the jump height inside the square root, so a boost of 2 raises the launch speed
        /// by about 1.41, not by 2.
        /// </summary>
        public float JumpBoost { get; set; } = 1f;
        /// <summary>
        /// Feeds the extra falling-gravity formula in FixedUpdate; at 1 the full
        /// fallGravityMultiplier applies.
        /// </summary>
        public float FallGravityScale { get; set; } = 1f;
        public event Action Jumped;
        public event Action AirJumped;
        /// <summary>
        /// Extra jumps allowed once coyote time has run out; the count used resets on every
        /// grounded step.
        /// </summary>
        public int AirJumps { get; set; }
        /// <summary>Max fall speed while gliding; null when not allowed.</summary>
        public float? GlideSpeed { get; set; }
        public bool IsGliding { get; private set; }
        /// <summary>
        /// Seconds after leaving the ground during which a normal jump is still accepted.
        /// </summary>
        [SerializeField] private float coyoteTime = 0.12f;
        /// <summary>
        /// Seconds a jump press stays buffered, so a press shortly before landing still jumps.
        /// </summary>
        [SerializeField] private float jumpBufferTime = 0.15f;
        [SerializeField] private float fallGravityMultiplier = 2.1f;
        [SerializeField] private float shortJumpGravityMultiplier = 2.6f;

        [Header("Body")]
        [SerializeField] private float standingHeight = 1.6f;
        [SerializeField] private float crouchHeight = 1f;
        [SerializeField] private float radius = 0.35f;
        [SerializeField] private float turnSpeed = 720f;

        [Header("Ground")]
        [SerializeField] private float groundProbe = 0.2f;
        [SerializeField] private float maxSlope = 50f;
        /// <summary>
        /// Replaces gravity while grounded, pressing the body into the ground normal so it keeps
        /// contact on slopes.
        /// </summary>
        [SerializeField] private float groundStickAcceleration = 25f;
        /// <summary>
        /// Receives the downward speed from the last airborne step.
        /// </summary>
        public event Action<float> Landed;

        [Header("Pushing")]
        [SerializeField] private float pushForce = 220f;

        public bool IsGrounded { get; private set; }
        public bool IsCrouching { get; private set; }
        public bool IsSprinting { get; private set; }
        public bool IsSliding { get; private set; }
        /// <summary>
        /// Stays true for 0.15 seconds after OnCollisionStay last pushed something.
        /// </summary>
        public bool IsPushing => Time.time - _lastPushTime < 0.15f;
        /// <summary>
        /// World velocity including any platform motion; while seated it reports the seat's
        /// velocity.
        /// </summary>
        public Vector3 Velocity => _seat != null ? _seat.Velocity : PhysicsCompat.GetVelocity(_body);
        /// <summary>
        /// Velocity relative to the platform underfoot, so riding a moving body does not read as
        /// walking; it is zero while seated.
        /// </summary>
        Vector3 IBodyMotion.Velocity => _seat != null ? Vector3.zero : PhysicsCompat.GetVelocity(_body) - (IsGrounded ? _carry : Vector3.zero);
        public Seat Seat => _seat;
        public bool IsSeated => _seat != null;
        public SeatPose Pose => _seat != null ? _seat.Pose : SeatPose.None;
        public Vector3 MoveIntent => _frame.MoveWorld;
        public Rigidbody Body => _body;
        public float StandingHeight => standingHeight;
        public bool IsHanging { get; private set; }
        public bool IsHeldByOther => _grabbable != null && _grabbable.IsHeld;
        public bool IsKnockedOut => Time.time < _knockedOutUntil;

        /// <summary>
        /// Starts in the past, so the player is not knocked out at spawn.
        /// </summary>
        private float _knockedOutUntil = -1f;

        /// <summary>
        /// Clears the current input and any buffered jump, dismounts without jumping and overrides
        /// the velocity; Update keeps input at default until the time runs out.
        /// </summary>
        public void KnockOut(float seconds, Vector3 velocity)
        {
            _knockedOutUntil = Time.time + seconds;
            _frame = default;
            _jumpBufferTimer = 0f;
            if (_seat != null)
            {
                Stand(false);
            }
            IsCrouching = false;
            PhysicsCompat.SetVelocity(_body, velocity);
        }

        public void Init(IPlayerInputSource input, Grabbable grabbable)
        {
            _input = input;
            _grabbable = grabbable;
        }
        public void SetHanging(bool hanging) => IsHanging = hanging;

        public bool IsSwimming => _swimSurface.HasValue;
        private const float SwimFloatDepth = 1.25f;
        /// <summary>
        /// Null means not swimming; FixedUpdate uses the swim branch while it has a value.
        /// </summary>
        private float? _swimSurface;
        private bool _sinking;

        /// <summary>Float on water: reads the water surface height and paddles along the move input.</summary>
        public void Swim(float surfaceY, bool sinking)
        {
            _swimSurface = surfaceY;
            _sinking = sinking;
        }

        public void StopSwimming()
        {
            _swimSurface = null;
            _sinking = false;
        }

        private Vector3? _carriedTo;

        /// <summary>Another character is carrying this one — follow the given position.</summary>
        public void CarryTo(Vector3 position) => _carriedTo = position;
        public void StopBeingCarried()
        {
            _carriedTo = null;
            if (_body != null)
            {
                // Zeroing prevents the last carry velocity from flinging the player once released.
                PhysicsCompat.SetVelocity(_body, Vector3.zero);
            }
        }

        /// <summary>Keeps a jump available for at least the given seconds.</summary>
        public void AllowJumpFor(float seconds) => _coyoteTimer = Mathf.Max(_coyoteTimer, seconds);

        /// <summary>
        /// Ignores a null seat or a second seat while one is already in use. Making the body
        /// kinematic with the capsule disabled lets Ride move it through MovePosition without
        /// colliding with the seat.
        /// </summary>
        public void Sit(Seat seat)
        {
            if (_seat != null || seat == null)
            {
                return;
            }
            _seat = seat;
            IsCrouching = false;
            // Uncrouches to full height so that standing up later restores the normal capsule.
            SetCapsuleHeight(standingHeight);
            _body.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
            _body.isKinematic = true;
            _capsule.enabled = false;
            transform.SetPositionAndRotation(seat.RiderPosition, seat.RiderRotation);
            _body.position = seat.RiderPosition;
            _body.rotation = seat.RiderRotation;
        }

        public void Stand(bool jump)
        {
            var seat = _seat;
            if (seat == null)
            {
                return;
            }
            // Seat velocity and exit point are read before the seat is released, and the dismount
            // keeps that momentum.
            var inherited = seat.Velocity;
            var exit = seat.ExitPosition;
            _seat = null;
            seat.Leave();

            // Leave the seat's lean behind: stand up, facing where it was looking.
            var restored = Quaternion.Euler(0f, seat.RiderRotation.eulerAngles.y, 0f);
            _body.isKinematic = false;
            _body.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            _capsule.enabled = true;
            Place(exit, restored);
            // Place clears _fallFrom, so it is set again here and a drop from the exit point can
            // still count as a fall.
            _fallFrom = exit.y;
            _trackedGround = null;

            // The 0.2 s lock skips the ground probe, so the player is not re-grounded inside the
            // seat's exit space right away.
            _jumpLockTimer = 0.2f;
            IsGrounded = false;
            if (jump)
            {
                // Downward seat motion is clamped to zero before the jump speed is added; with
                // standard gravity of 9.81 and a height of 1.35, sqrt(26.49) gives about 5.15, so
                // a seat rising at 1 m/s yields 6.15 m/s.
                inherited.y = Mathf.Max(inherited.y, 0f) + Mathf.Sqrt(2f * -Physics.gravity.y * jumpHeight);
            }
            PhysicsCompat.SetVelocity(_body, inherited);
            if (jump)
            {
                Jumped?.Invoke();
            }
        }

        /// <summary>
        /// Static, so it fires for a teleport of any instance.
        /// </summary>
        public static event Action Teleported;

        public float LastTeleportTime { get; private set; } = -100f;

        /// <summary>Hard cut to a position.</summary>
        public void Teleport(Vector3 position, Quaternion rotation)
        {
            LastTeleportTime = Time.time;
            Place(position, rotation);
            Teleported?.Invoke();
        }

        /// <summary>
        /// Clears velocity and the fall reference so a hard cut is never measured as a fall.
        /// </summary>
        private void Place(Vector3 position, Quaternion rotation)
        {
            _body.position = position;
            _body.rotation = rotation;
            transform.SetPositionAndRotation(position, rotation);
            PhysicsCompat.SetVelocity(_body, Vector3.zero);
            _body.angularVelocity = Vector3.zero;
            _fallFrom = null;
        }

        private Rigidbody _body;
        private CapsuleCollider _capsule;
        private IPlayerInputSource _input;
        private Grabbable _grabbable;
        private PlayerInputFrame _frame;
        private readonly RaycastHit[] _hits = new RaycastHit[8];
        private float _coyoteTimer;
        private float _jumpBufferTimer;
        private float _jumpLockTimer;
        private float _lastFallSpeed;
        private Vector3 _groundNormal = Vector3.up;
        private Rigidbody _ground;
        private Rigidbody _trackedGround;
        private Vector3 _groundLastPosition;
        private Quaternion _groundLastRotation;
        private float _lastPushTime = -1f;
        private Vector3 _carry;
        private float _carryYaw;
        private Seat _seat;

        private void Awake()
        {
            _body = GetComponent<Rigidbody>();
            _capsule = GetComponent<CapsuleCollider>();
            _body.mass = 50f;
            // Frozen rotation leaves turning to Turn alone, and zero damping leaves all slowing to
            // the motor's own deceleration.
            _body.freezeRotation = true;
            _body.interpolation = RigidbodyInterpolation.Interpolate;
            _body.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            PhysicsCompat.SetDamping(_body, 0f, 0f);
            _capsule.radius = radius;
            SetCapsuleHeight(standingHeight);
            PhysicsCompat.SetSurface(_capsule, 0f, 0f, true, false);
        }

        private void Update()
        {
            if (_input == null)
            {
                return;
            }
            // While knocked out, a default frame means no movement, jump or crouch input reaches
            // FixedUpdate.
            _frame = IsKnockedOut ? default : _input.Current;
            if (_frame.JumpPressed)
            {
                // Presses are buffered here because a single frame's press can fall between
                // physics steps; FixedUpdate counts the timer down.
                _jumpBufferTimer = jumpBufferTime;
            }
        }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            // Both timers run down in every mode and may go negative; checks treat any value at or
            // below zero as expired.
            _jumpBufferTimer -= dt;
            _jumpLockTimer -= dt;
            // Mode priority: seat, then being carried, then swimming (unless hanging or held),
            // then normal movement.
            if (_seat != null)
            {
                Ride(dt);
                return;
            }
            if (_carriedTo.HasValue)
            {
                IsGrounded = false;
                _fallFrom = null;
                _body.useGravity = false;
                // For example, a target 0.1 m away with dt 0.02 gives 5 m/s, which lands the body
                // on the target in one step.
                PhysicsCompat.SetVelocity(_body, (_carriedTo.Value - _body.position) / dt);
                return;
            }
            if (_swimSurface.HasValue && !IsHanging && !IsHeldByOther)
            {
                _fallFrom = null;
                Paddle(dt);
                Turn(dt);
                return;
            }
            // Ground is probed first so carry and crouch use this step's grounding.
            UpdateGround();
            UpdateCarry(dt);
            UpdateCrouch();

            if (IsGrounded)
            {
                _coyoteTimer = coyoteTime;
                _airJumpsUsed = 0;
            }
            else
            {
                _coyoteTimer -= dt;
            }

            IsGliding = false;
            // Hanging or held skips walking entirely; gravity stays on, and jumping is limited to
            // breaking free or TryJump's own checks.
            if (IsHanging || IsHeldByOther)
            {
                _body.useGravity = true;
                // Hanging doesn't count as jumping off the edge.
                _coyoteTimer = coyoteTime;
                // Held aloft falls from wherever they are now — being lifted isn't a fall.
                _fallFrom = _body.position.y;

                if (_jumpBufferTimer > 0f && IsHeldByOther)
                {
                    _grabbable.BreakFree();
                }
                TryJump();
                return;
            }

            var vel = PhysicsCompat.GetVelocity(_body);
            IsSprinting = _frame.Sprint && !IsCrouching && IsGrounded && _frame.MoveWorld.sqrMagnitude > 0.01f;
            // Sprint speed applies in the air too, while IsSprinting reports only grounded
            // sprinting.
            float targetSpeed = IsCrouching ? crouchSpeed : (_frame.Sprint && !IsCrouching ? sprintSpeed : walkSpeed);
            // Clamping stops full diagonal or over-length input from exceeding the target speed.
            Vector3 desired = Vector3.ClampMagnitude(_frame.MoveWorld, 1f) * targetSpeed;
            bool hasInput = desired.sqrMagnitude > 0.0001f;

            if (IsGrounded)
            {
                // Velocities are compared relative to the platform: ground motion is removed,
                // eased toward the target and added back. From rest with acceleration 55 and dt
                // 0.02, speed gains 1.1 m/s per step and reaches 4.6 m/s in about 5 steps.
                Vector3 planarVelocity = Vector3.ProjectOnPlane(vel, _groundNormal);
                Vector3 groundMotion = Vector3.ProjectOnPlane(_carry, _groundNormal);
                // Projecting onto the slope and restoring the magnitude keeps uphill and downhill
                // speed the same as on flat ground.
                Vector3 target = hasInput
                    ? Vector3.ProjectOnPlane(desired, _groundNormal).normalized * desired.magnitude
                    : Vector3.zero;
                float rate = hasInput ? groundAcceleration : groundDeceleration;
                Vector3 adjusted = Vector3.MoveTowards(planarVelocity - groundMotion, target, rate * dt) + groundMotion;
                _body.AddForce(adjusted - planarVelocity, ForceMode.VelocityChange);
                _body.useGravity = false;
                _body.AddForce(-_groundNormal * groundStickAcceleration, ForceMode.Acceleration);
            }
            else
            {
                _body.useGravity = true;
                // Air control changes only horizontal velocity; vertical motion is left to gravity
                // and the cases below.
                Vector3 planar = new Vector3(vel.x, 0f, vel.z);
                float rate = hasInput ? airAcceleration : airDeceleration;
                Vector3 adjusted = Vector3.MoveTowards(planar, desired, rate * dt);
                _body.AddForce(adjusted - planar, ForceMode.VelocityChange);

                vel = PhysicsCompat.GetVelocity(_body);
                if (GlideSpeed.HasValue && vel.y < -GlideSpeed.Value && _frame.JumpHeld && !IsHanging)
                {
                    // Falling while holding jump and wings allow it: arrest the descent to the glide cap.
                    IsGliding = true;
                    _fallFrom = _body.position.y;
                    // Example: glide cap 2 while falling at 5 m/s adds 3 m/s upward, leaving a 2
                    // m/s descent.
                    _body.AddForce(Vector3.up * (-GlideSpeed.Value - vel.y), ForceMode.VelocityChange);
                }
                else if (vel.y < 0f)
                {
                    // Extra gravity factor is (m - 1) * s - (1 - s) * 0.5; with m 2.1 and s 1 the
                    // total is 2.1 times gravity, with s 0.5 it is 1.3 times, and with s 0 it is
                    // 0.5 times.
                    _body.AddForce(Physics.gravity * ((fallGravityMultiplier - 1f) * FallGravityScale - (1f - FallGravityScale) * 0.5f), ForceMode.Acceleration);
                }
                else if (vel.y > 0f && !_frame.JumpHeld)
                {
                    // Releasing jump while rising applies 2.6 times gravity in total, cutting the
                    // jump short.
                    _body.AddForce(Physics.gravity * (shortJumpGravityMultiplier - 1f), ForceMode.Acceleration);
                }
                // Kept for the Landed event on the next grounded transition.
                _lastFallSpeed = Mathf.Max(0f, -vel.y);
            }

            TryJump();
            Turn(dt);
        }

        /// <summary>Floating at the surface: buoyancy eases toward the waterline, stick direction paddles horizontally.</summary>
        private void Paddle(float dt)
        {
            IsGrounded = false;
            IsSprinting = false;
            _body.useGravity = false;
            var vel = PhysicsCompat.GetVelocity(_body);

            float verticalVelocity;
            if (_sinking)
            {
                // Sinking eases toward a steady 1.4 m/s descent at 4 m/s².
                verticalVelocity = Mathf.MoveTowards(vel.y, -1.4f, 4f * dt);
            }
            else
            {
                // Lift toward the float depth below the surface, eased to rest there.
                var targetHeight = _swimSurface.Value - SwimFloatDepth + Mathf.Sin(Time.time * 2.4f) * 0.06f;
                // Spring-damper with stiffness 14 and damping 6 around a point 1.25 m under the
                // surface, bobbing by 0.06 m; at rest 0.5 m below the target it accelerates upward
                // at 7 m/s².
                verticalVelocity = vel.y + ((targetHeight - _body.position.y) * 14f - vel.y * 6f) * dt;
                if (_jumpBufferTimer > 0f)
                {
                    _jumpBufferTimer = 0f;
                    // A buffered jump in water is a fixed 2.2 m/s hop, not a full jump.
                    verticalVelocity = 2.2f;
                }
            }

            var targetSpeed = _sinking ? swimSpeed * 0.3f : _frame.Sprint ? swimSpeed * 1.35f : swimSpeed;
            var desired = Vector3.ClampMagnitude(_frame.MoveWorld, 1f) * targetSpeed;
            desired.y = 0f;
            var horizontal = Vector3.MoveTowards(new Vector3(vel.x, 0f, vel.z), desired, 5f * dt);
            PhysicsCompat.SetVelocity(_body, new Vector3(horizontal.x, verticalVelocity, horizontal.z));
        }

        private int _airJumpsUsed;

        /// <summary>
        /// The air-jump branch is checked first and only applies once coyote time is over;
        /// otherwise a normal jump needs a buffered press, coyote time left and no lock.
        /// </summary>
        private void TryJump()
        {
            if (_jumpBufferTimer > 0f && _coyoteTimer <= 0f && _jumpLockTimer <= 0f
                && _airJumpsUsed < AirJumps && !IsHanging && !IsHeldByOther)
            {
                _jumpBufferTimer = 0f;
                _jumpLockTimer = 0.2f;
                _airJumpsUsed++;
                var vel = PhysicsCompat.GetVelocity(_body);
                // Air jumps reach 80% of jumpHeight; with standard gravity and 1.35 m this is
                // about 4.6 m/s.
                vel.y = Mathf.Sqrt(2f * -Physics.gravity.y * jumpHeight * 0.8f);
                PhysicsCompat.SetVelocity(_body, vel);
                AirJumped?.Invoke();
                return;
            }
            if (_jumpBufferTimer <= 0f || _coyoteTimer <= 0f || _jumpLockTimer > 0f)
            {
                return;
            }
            _jumpBufferTimer = 0f;
            // Zeroing the coyote timer stops a second ground jump in the same window, and the lock
            // keeps UpdateGround from re-grounding for 0.2 s.
            _coyoteTimer = 0f;
            _jumpLockTimer = 0.2f;
            IsGrounded = false;
            _body.useGravity = true;
            var velocity = PhysicsCompat.GetVelocity(_body);
            velocity.y = Mathf.Sqrt(2f * -Physics.gravity.y * jumpHeight * JumpBoost);
            PhysicsCompat.SetVelocity(_body, velocity);
            Jumped?.Invoke();
        }

        private void Turn(float dt)
        {
            // Grounded on a rotating body, the platform's yaw from this step is added first so the
            // player turns with it.
            Quaternion target = IsGrounded && Mathf.Abs(_carryYaw) > 0.001f
                ? Quaternion.AngleAxis(_carryYaw, Vector3.up) * _body.rotation
                : _body.rotation;
            Vector3 horizontal = _frame.MoveWorld;
            horizontal.y = 0f;
            if (horizontal.sqrMagnitude >= 0.01f)
            {
                // turnSpeed is in degrees per second; 720 with dt 0.02 allows 14.4 degrees per
                // step.
                target = Quaternion.RotateTowards(target, Quaternion.LookRotation(horizontal.normalized, Vector3.up), turnSpeed * dt);
            }
            if (target != _body.rotation)
            {
                _body.MoveRotation(target);
            }
        }

        /// <summary>
        /// Maps the player's position into the ground's frame as it was last step, then through its
        /// current pose; the difference over dt is the carry velocity. The first step on a new body
        /// only records its pose, so carry is zero there.
        /// </summary>
        private void UpdateCarry(float dt)
        {
            _carry = Vector3.zero;
            _carryYaw = 0f;
            if (!IsGrounded || _ground == null)
            {
                _trackedGround = null;
                return;
            }
            if (_trackedGround == _ground)
            {
                var localPoint = Quaternion.Inverse(_groundLastRotation) * (_body.position - _groundLastPosition);
                var movedPoint = _ground.position + _ground.rotation * localPoint;
                _carry = (movedPoint - _body.position) / dt;
                var deltaRotation = _ground.rotation * Quaternion.Inverse(_groundLastRotation);
                _carryYaw = Mathf.DeltaAngle(0f, deltaRotation.eulerAngles.y);
                // Above 30 m/s the ground is treated as having jumped, and the carry is dropped.
                if (_carry.sqrMagnitude > 900f)
                {
                    _carry = Vector3.zero;
                    _carryYaw = 0f;
                }
            }
            _trackedGround = _ground;
            _groundLastPosition = _ground.position;
            _groundLastRotation = _ground.rotation;
        }

        /// <summary>
        /// Zeroing the coyote timer keeps TryJump out of seated play; a buffered jump goes to the
        /// seat, and if the seat does not use it the player dismounts with a jump.
        /// </summary>
        private void Ride(float dt)
        {
            IsGrounded = true;
            _coyoteTimer = 0f;
            _carry = Vector3.zero;
            if (_jumpBufferTimer > 0f)
            {
                _jumpBufferTimer = 0f;
                if (_seat.Jump())
                {
                    Jumped?.Invoke();
                }
                else
                {
                    Stand(true);
                    return;
                }
            }
            _seat.Drive(_frame, dt);
            // The kinematic body follows the seat's rider pose every step after the seat has been
            // driven.
            _body.MovePosition(_seat.RiderPosition);
            _body.MoveRotation(_seat.RiderRotation);
        }

        private void UpdateGround()
        {
            bool wasGrounded = IsGrounded;
            IsGrounded = false;
            IsSliding = false;
            _groundNormal = Vector3.up;
            _ground = null;
            // While the jump lock runs, the probe is skipped so the player stays airborne right
            // after a jump or dismount.
            if (_jumpLockTimer <= 0f)
            {
                float castRadius = radius * 0.9f;
                // The sphere starts with its bottom 0.05 m above the feet and sweeps down
                // groundProbe plus 0.05 m, with a slightly narrower radius than the capsule to
                // ignore walls.
                int hitCount = Physics.SphereCastNonAlloc(
                    _body.position + Vector3.up * (castRadius + 0.05f),
                    castRadius,
                    Vector3.down,
                    _hits,
                    groundProbe + 0.05f,
                    ~0,
                    QueryTriggerInteraction.Ignore);
                float nearest = float.MaxValue;
                for (int i = 0; i < hitCount; i++)
                {
                    var hit = _hits[i];
                    // Hits with zero distance and a zero point come from shapes already
                    // overlapping at the cast start and carry no usable normal.
                    if (hit.collider == null || hit.rigidbody == _body || (hit.distance <= 0f && hit.point == Vector3.zero))
                    {
                        continue;
                    }
                    if (Vector3.Angle(hit.normal, Vector3.up) > maxSlope)
                    {
                        continue;
                    }
                    // A slide surface marks sliding but never grounds the player, so walking
                    // control and jumps stay off there.
                    if (hit.collider.TryGetComponent<SlideSurface>(out _))
                    {
                        IsSliding = true;
                    }
                    else if (hit.distance < nearest)
                    {
                        nearest = hit.distance;
                        _groundNormal = hit.normal;
                        _ground = hit.rigidbody;
                        IsGrounded = true;
                    }
                }
            }
            // Example: last stood at 10 m and lands at 6.5 m, a 3.5 m drop at or above 3, so the
            // player faints.
            if (IsGrounded && !wasGrounded)
            {
                Landed?.Invoke(_lastFallSpeed);
                _lastFallSpeed = 0f;
                if (_fallFrom.HasValue && _fallFrom.Value - _body.position.y >= FaintFallHeight && !IsKnockedOut)
                {
                    Faint();
                }
            }
            // Resetting the reference every grounded or sliding step measures falls only from the
            // last place stood on.
            if (IsGrounded || IsSliding)
            {
                _fallFrom = _body.position.y;
            }
        }

        private const float FaintFallHeight = 3f;
        private const float FaintSeconds = 3f;
        private float? _fallFrom;

        private void Faint()
        {
            KnockOut(FaintSeconds, Vector3.zero);
            GetComponent<FaceAnimator>()?.Express("dazed", FaintSeconds);
        }

        private void UpdateCrouch()
        {
            // Leaving the ground also ends a crouch, subject to headroom.
            bool wantsCrouch = _frame.Crouch && IsGrounded;
            if (wantsCrouch == IsCrouching)
            {
                return;
            }
            // Without headroom the player stays crouched, and the check repeats every step until
            // there is room.
            if (!wantsCrouch && !HasHeadroom())
            {
                return;
            }
            IsCrouching = wantsCrouch;
            SetCapsuleHeight(IsCrouching ? crouchHeight : standingHeight);
        }

        private bool HasHeadroom()
        {
            Vector3 origin = _body.position + Vector3.up * (radius + 0.05f);
            Vector3 top = _body.position + Vector3.up * (standingHeight - radius);
            // Sweeps upward from just above the bottom sphere to where the standing capsule's top
            // sphere would sit.
            int hitCount = Physics.SphereCastNonAlloc(origin, radius * 0.95f, Vector3.up, _hits, top.y - origin.y, ~0, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < hitCount; i++)
            {
                if (_hits[i].rigidbody != _body)
                {
                    return false;
                }
            }
            return true;
        }

        private void SetCapsuleHeight(float height)
        {
            _capsule.height = height;
            // Centering at half height keeps the capsule's bottom at the transform's origin at the
            // feet for any height.
            _capsule.center = new Vector3(0f, height * 0.5f, 0f);
        }

        /// <summary>
        /// Pushes only loose, non-kinematic bodies other than the ground while grounded, needs
        /// input of at least 0.2 magnitude, and needs the contact to lie roughly ahead (dot of 0.3
        /// or more). Force is capped at 20 per kilogram, so a 5 kg box gets 100 N, not 220.
        /// </summary>
        private void OnCollisionStay(Collision collision)
        {
            var other = collision.rigidbody;
            if (other == null || other.isKinematic || !IsGrounded || other == _ground)
            {
                return;
            }
            var wish = _frame.MoveWorld;
            wish.y = 0f;
            if (wish.sqrMagnitude < 0.04f)
            {
                return;
            }
            var contact = collision.GetContact(0);
            var fromUs = contact.point - _body.position;
            fromUs.y = 0f;
            if (Vector3.Dot(fromUs.normalized, wish.normalized) < 0.3f)
            {
                return;
            }
            _lastPushTime = Time.time;
            other.AddForceAtPosition(wish.normalized * Mathf.Min(pushForce, other.mass * 20f), contact.point, ForceMode.Force);
        }
    }
}
