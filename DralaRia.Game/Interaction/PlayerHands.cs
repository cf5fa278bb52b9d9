/*
 * Turns the player's per-frame grab buttons into prop carrying and wall hanging, one independent
 * state per hand. Update reads the input snapshot: a released button frees a busy hand, a held
 * button on a free hand marks it reaching, and the hover prompt and arm poses are refreshed.
 * FixedUpdate first clears state left behind by snapped or destroyed joints, then lets each
 * reaching hand try a grab. A prop is held by a joint on the prop, connected to the motor's body,
 * and two hands on one prop share that single joint. A wall grip puts a joint on the player itself
 * and switches the motor into hanging. Nothing runs until Init has supplied the input source.
 */
using System.Collections;
using System.Collections.Generic;
using DralaRia.Game.Bootstrap;
using DralaRia.Game.Controls;
using DralaRia.Game.PhysicsTools;
using UnityEngine;

namespace DralaRia.Game.Interaction
{
    /// <summary>
    /// The player's two arms. Each side is its own hand, placed at its own
    /// anchor, and they act independently: the right can pick up and hold a prop
    /// while the left still hangs off a wall.
    ///
    /// Each hand works in one of three ways:
    ///   - carrying a prop: one ConfigurableJoint locks it at the hand (up to
    ///     MaxLiftMass; heavy props keep their vertical axis free);
    ///   - gripping the world: a second joint keeps the hand fixed on terrain,
    ///     a building edge or a heavy moving body; it lets the player hang,
    ///     climb by hand and swing;
    ///   - reaching: arm up, waiting for either of the above.
    /// </summary>
    public sealed class PlayerHands : MonoBehaviour
    {
        /// <summary>
        /// Grabbed fires for both prop grabs and wall grips. LetGo fires only when Release drops a
        /// prop, with true when it was thrown.
        /// </summary>
        public event System.Action Grabbed;
        public event System.Action<bool> LetGo;

        /// <summary>Prop the crosshair is over — for the interaction prompt.</summary>
        public Grabbable HoverTarget { get; private set; }
        /// <summary>
        /// This is the threshold passed to IsHeavyFor. It scales with Strength, so a Strength of
        /// 1.5 turns the default 12 into 18.
        /// </summary>
        public float MaxLiftMass => maxLiftMass * Strength;

        /// <summary>
        /// Compared squared in FindPromptedProp, so the limit there is 1.6 × 1.6 = 2.56.
        /// </summary>
        private const float AssistReach = 1.6f;

        [Tooltip("Moving bodies at least this heavy (cars) can be gripped and climbed like walls.")]
        [SerializeField] private float hangableMass = 300f;
        [Tooltip("Hand position in the player's local space while reaching forward.")]
        [SerializeField] private Vector3 leftAnchor = new Vector3(-0.27f, 0.96f, 0.46f);
        [SerializeField] private Vector3 rightAnchor = new Vector3(0.27f, 0.96f, 0.46f);
        /// <summary>
        /// Radius of the overlap sphere at the hand anchor and at the floor reach point.
        /// </summary>
        [SerializeField] private float grabRadius = 0.42f;
        [Tooltip("When nothing is at hand height, a grounded hand also reaches down to this height (props on the floor).")]
        [SerializeField] private float floorReachHeight = 0.22f;
        /// <summary>
        /// The hover probe sits half of this ahead with a radius of 0.6 of it. With the default
        /// that is 0.85 ahead and a radius of 1.02.
        /// </summary>
        [SerializeField] private float hintRange = 1.7f;
        [SerializeField] private float maxLiftMass = 12f;
        [SerializeField] private float throwSpeed = 10f;
        [Tooltip("Upward tilt of a throw while moving (0 = flat, 1 = 45 degrees). Standing still throws straight up.")]
        [SerializeField] private float throwLift = 0.3f;
        [Tooltip("Horizontal speed at which a jump-throw goes fully forward instead of up.")]
        [SerializeField] private float throwFullMoveSpeed = 3f;
        /// <summary>
        /// Used as both break force and break torque for prop joints. Wall grips use it only as
        /// break force.
        /// </summary>
        [SerializeField] private float jointBreakForce = 9000f;
        [Header("Hanging and climbing")]
        [Tooltip("After letting go of a wall, the player can still jump for this long (release, jump, grab = climb).")]
        [SerializeField] private float climbJumpWindow = 0.45f;
        [Tooltip("A hand that just let go of a wall waits this long before gripping again, so a jump can carry it higher.")]
        [SerializeField] private float regripDelay = 0.2f;

        /// <summary>
        /// One buffer shared by all three overlap queries. Each query overwrites it, and hits
        /// beyond 24 are not returned.
        /// </summary>
        private readonly Collider[] _overlaps = new Collider[24];
        /// <summary>
        /// The player's own colliders. They are skipped in every query and are the set whose
        /// collisions with a held prop are switched off.
        /// </summary>
        private readonly List<Collider> _ownColliders = new List<Collider>();

        private Hand _left;
        private Hand _right;

        /// <summary>Held-prop strength multiplier.</summary>
        public float Strength { get; set; } = 1f;

        public Grabbable Held(HandSide side) => Get(side).Held;
        public bool IsReaching(HandSide side) => Get(side).Reaching;
        public bool IsHoldingAnything => _left.Held != null || _right.Held != null;
        public bool IsHanging => _left.IsGripping || _right.IsGripping;

        /// <summary>Tool in the right hand — it cannot carry a prop while true.</summary>
        public bool ToolInRightHand { get; set; }

        /// <summary>Tool raised: the player's arm stays up even with an empty right hand.</summary>
        public bool ToolRaised { get; set; }
        private GameContext _context;
        private Controls.IPlayerInputSource _input;
        private DralaRia.Game.Player.PlayerMotor _motor;
        private DralaRia.Game.Player.PlayerWobble _wobble;

        public void Init(GameContext context, Controls.IPlayerInputSource input,
            DralaRia.Game.Player.PlayerMotor motor, DralaRia.Game.Player.PlayerWobble wobble)
        {
            _context = context;
            _input = input;
            _motor = motor;
            _wobble = wobble;
            _left = new Hand(HandSide.Left, leftAnchor);
            _right = new Hand(HandSide.Right, rightAnchor);
            GetComponentsInChildren(_ownColliders);
            // Unsubscribed in OnDestroy.
            _motor.Jumped += OnJumped;
        }

        private Hand Get(HandSide side) => side == HandSide.Left ? _left : _right;

        /// <summary>Client request to drop whatever both hands hold or grip.</summary>
        public void ReleaseAll()
        {
            if (_left.IsBusy) Release(_left);
            if (_right.IsBusy) Release(_right);
        }

        /// <summary>
        /// Compared by reference, because the two hands are distinct instances of the same class.
        /// </summary>
        private Hand Other(Hand hand) => ReferenceEquals(hand, _left) ? _right : _left;

        private void Update()
        {
            if (_input == null) return;
            var frame = _input.Current;

            // No grabbing while seated.
            bool canGrab = _motor == null || !_motor.IsSeated;
            UpdateHand(_left, frame.GrabLeft && canGrab);
            // With a tool in the right hand, the right button reads as released, so anything the
            // right hand holds is let go.
            UpdateHand(_right, frame.GrabRight && canGrab && !ToolInRightHand);

            // The prompt is hidden while any prop is held.
            HoverTarget = IsHoldingAnything || !canGrab ? null : FindHoverTarget();

            if (_wobble != null)
            {
                _wobble.SetArmRaised(HandSide.Left, _left.Reaching || _left.IsBusy);
                _wobble.SetArmRaised(HandSide.Right, _right.Reaching || _right.IsBusy || (ToolInRightHand && ToolRaised));
            }
        }

        private void UpdateHand(Hand hand, bool buttonHeld)
        {
            // Releasing the button lets go of whatever the hand holds or grips.
            if (hand.IsBusy && !buttonHeld)
                Release(hand);
            // A busy hand never reaches. A hand that has just grabbed stops reaching until the
            // button is released and pressed again.
            hand.Reaching = buttonHeld && !hand.IsBusy;
        }

        private void FixedUpdate()
        {
            if (_input == null) return;
            // Broken-joint checks run before TryGrab so this step's grabs see the hand state with
            // the snapped joints already cleared.
            CheckBrokenJoint(_left);
            CheckBrokenJoint(_right);
            CheckBrokenGrip(_left);
            CheckBrokenGrip(_right);
            if (_left.Reaching) TryGrab(_left);
            if (_right.Reaching) TryGrab(_right);
        }

        /// <summary>
        /// Unity destroys a joint when it breaks. A hand with a Held prop but no Joint therefore
        /// means the joint broke, unless the other hand owns the shared joint on that prop.
        /// </summary>
        private void CheckBrokenJoint(Hand hand)
        {
            if (hand.Held == null) return;
            if (hand.Held.Body == null)
            {
                Forget(hand);
                return;
            }
            var other = Other(hand);
            // When both hands hold one prop, only the hand that grabbed first owns the joint; the
            // other hand's Joint stays null.
            if (hand.Joint != null || (other.Held == hand.Held && other.Joint != null)) return;

            // The joint snapped (hard impact): the prop is free again.
            var broken = hand.Held;
            Forget(hand);
            if (other.Held == broken) Forget(other);
            StartCoroutine(RestoreCollisions(broken));
        }

        private void CheckBrokenGrip(Hand hand)
        {
            // NextWorldGripTime is -1 only while gripping (set in GripWall). A null WorldGrip with
            // -1 means the grip joint broke, and LetGoOfWall resets the timer and hanging state.
            if (hand.WorldGrip == null && hand.NextWorldGripTime < 0f)
                LetGoOfWall(hand);
        }

        private void TryGrab(Hand hand)
        {
            // The anchor is in the player's local space, so the hand moves and turns with the
            // player.
            Vector3 point = transform.TransformPoint(hand.Anchor);
            int count = Physics.OverlapSphereNonAlloc(point, grabRadius, _overlaps,
                ~0, QueryTriggerInteraction.Ignore);

            // A prop in reach wins over a wall; walls are only gripped while
            // airborne and once the regrip delay has passed.
            bool gripping = !_motor.IsGrounded && Time.time >= hand.NextWorldGripTime;
            Grabbable prop = null;
            Vector3 propPoint = Vector3.zero;
            float propDist = float.MaxValue;
            Collider wall = null;
            Vector3 wallPoint = Vector3.zero;
            float wallDist = float.MaxValue;
            for (int i = 0; i < count; i++)
            {
                Collider col = _overlaps[i];
                // Linear search through the player's own colliders for every hit.
                if (_ownColliders.Contains(col)) continue;
                Vector3 close = col.ClosestPoint(point);
                float d = (close - point).sqrMagnitude;

                var grabbable = col.GetComponentInParent<Grabbable>();
                if (grabbable != null)
                {
                    // Any grabbable collider is excluded from wall candidates, even when its prop
                    // is rejected for being kinematic. The nearest valid prop wins regardless of
                    // how close a wall is.
                    if (grabbable.Body == null || grabbable.Body.isKinematic || d >= propDist) continue;
                    propDist = d;
                    prop = grabbable;
                    propPoint = close;
                }
                else if (gripping && d < wallDist)
                {
                    // Moving bodies must be at least hangableMass (cars);
                    // anything marked NoGrip is skipped.
                    var body = col.attachedRigidbody;
                    // With the default 300, a 200 kg moving body is skipped, while a 400 kg car
                    // can be gripped.
                    if (body != null && !body.isKinematic && body.mass < hangableMass) continue;
                    if (col.GetComponentInParent<NoGrip>() != null) continue;
                    wallDist = d;
                    wall = col;
                    wallPoint = close;
                }
            }

            // Fallback order is hand-height prop, then wall, then floor prop (grounded only), then
            // hover target.
            if (prop == null && wall == null && _motor.IsGrounded)
            {
                prop = FindFloorProp(hand, out propPoint);
            }

            // Last resort: the hover target, pulled to the hand if it is close enough.
            if (prop == null && wall == null)
            {
                prop = FindPromptedProp(point, out propPoint);
            }

            if (prop != null)
            {
                Attach(hand, prop, propPoint);
            }
            else if (wall != null)
            {
                GripWall(hand, wall, wallPoint);
            }
        }

        /// <summary>
        /// Pulls the hover target so its nearest solid collider point lands exactly on the hand.
        /// Players, props already held, and props too heavy to lift are refused. Example: a nearest
        /// point 1.2 away gives 1.44 &lt; 2.56 and is accepted, while 1.7 away gives 2.89 and is
        /// refused. With no usable collider, best stays at MaxValue and the result is null.
        /// </summary>
        private Grabbable FindPromptedProp(Vector3 handPoint, out Vector3 grabPoint)
        {
            grabPoint = Vector3.zero;
            var candidate = FindHoverTarget();
            if (candidate == null || candidate.IsPlayer || candidate.IsHeld ||
                candidate.Body == null || candidate.IsHeavyFor(MaxLiftMass)) return null;

            Vector3 handle = handPoint;
            float best = float.MaxValue;
            foreach (var col in candidate.Colliders)
            {
                if (col == null || !col.enabled || col.isTrigger) continue;
                Vector3 close = col.ClosestPoint(handPoint);
                float d = (close - handPoint).sqrMagnitude;
                if (d >= best) continue;
                best = d;
                handle = close;
            }

            if (best > AssistReach * AssistReach) return null;

            Vector3 offset = handPoint - handle;
            // Both the body and the transform are moved so they agree before the joint is created
            // this step.
            candidate.Body.position += offset;
            candidate.transform.position += offset;
            grabPoint = handPoint;
            return candidate;
        }

        /// <summary>Floor-level props below the hand, for a grounded player.</summary>
        private Grabbable FindFloorProp(Hand hand, out Vector3 grabPoint)
        {
            grabPoint = Vector3.zero;
            // The point keeps the anchor's x, drops to floorReachHeight and moves 0.1 further
            // forward. With the defaults, the left hand probes at (-0.27, 0.22, 0.56).
            Vector3 floorPoint = transform.TransformPoint(
                new Vector3(hand.Anchor.x, floorReachHeight, hand.Anchor.z + 0.1f));
            int count = Physics.OverlapSphereNonAlloc(floorPoint, grabRadius, _overlaps,
                ~0, QueryTriggerInteraction.Ignore);
            Grabbable best = null;
            float bestDist = float.MaxValue;
            for (int i = 0; i < count; i++)
            {
                Collider col = _overlaps[i];
                if (_ownColliders.Contains(col)) continue;
                var grabbable = col.GetComponentInParent<Grabbable>();
                if (grabbable == null || grabbable.Body == null || grabbable.Body.isKinematic) continue;
                Vector3 close = col.ClosestPoint(floorPoint);
                float d = (close - floorPoint).sqrMagnitude;
                if (d >= bestDist) continue;
                bestDist = d;
                best = grabbable;
                grabPoint = close;
            }
            return best;
        }

        /// <summary>
        /// The second hand on an already held prop registers as a holder and stores its grab point,
        /// but adds no joint.
        /// </summary>
        private void Attach(Hand hand, Grabbable prop, Vector3 grabPoint)
        {
            var other = Other(hand);
            hand.Held = prop;
            hand.Reaching = false;
            // Stored in prop space so Release can rebuild the joint at this hand's point when the
            // other hand lets go.
            hand.GrabPointLocal = prop.transform.InverseTransformPoint(grabPoint);
            // One AddHolder and one subscription per hand; Forget undoes both.
            prop.AddHolder();
            prop.BreakFreeRequested += OnBreakFree;
            Grabbed?.Invoke();

            // Grabbed props get impact sounds; nothing is removed on release,
            // so a dropped crate still makes noise when it lands hard.
            if (prop.Body != null && prop.GetComponent<DralaRia.Game.Player.PlayerMotor>() == null)
                DralaRia.Game.Sounds.ImpactSounds.Ensure(prop.gameObject, _context.Sound);

            // A prop already in the other hand needs no new joint.
            if (other.Held == prop) return;

            hand.Joint = CreateJoint(hand, prop, grabPoint);
            SetIgnoreCollisions(prop, true);
            _context.Events.Publish(new World.InteractedEvent(prop.InteractableId, "grab"));
        }

        /// <summary>
        /// The joint lives on the prop, and its anchor is the grab point in prop space. The
        /// connected anchor is the hand anchor in the motor body's space. The primary axis is the
        /// player's right and the secondary axis is world up, so yMotion is the vertical axis at
        /// grab time. Every rotation is locked, so the prop keeps its orientation relative to the
        /// player.
        /// </summary>
        private ConfigurableJoint CreateJoint(Hand hand, Grabbable prop, Vector3 grabPoint)
        {
            var joint = prop.gameObject.AddComponent<ConfigurableJoint>();
            joint.connectedBody = _motor.Body;
            joint.autoConfigureConnectedAnchor = false;
            joint.anchor = prop.transform.InverseTransformPoint(grabPoint);
            joint.connectedAnchor = hand.Anchor;
            joint.axis = prop.transform.InverseTransformDirection(transform.right);
            joint.secondaryAxis = prop.transform.InverseTransformDirection(Vector3.up);

            bool heavy = prop.IsHeavyFor(MaxLiftMass);
            joint.xMotion = ConfigurableJointMotion.Locked;
            joint.zMotion = ConfigurableJointMotion.Locked;
            // Heavy props keep the vertical axis free, so they are not lifted.
            joint.yMotion = heavy ? ConfigurableJointMotion.Free : ConfigurableJointMotion.Locked;
            joint.angularXMotion = ConfigurableJointMotion.Locked;
            joint.angularYMotion = ConfigurableJointMotion.Locked;
            joint.angularZMotion = ConfigurableJointMotion.Locked;
            // This covers only the prop against the motor body. The player's other colliders are
            // handled by SetIgnoreCollisions.
            joint.enableCollision = false;
            joint.breakForce = jointBreakForce;
            joint.breakTorque = jointBreakForce;
            return joint;
        }

        /// <summary>Grip a standing/moving body by hand: the stored point moves with its owner.</summary>
        private void GripWall(Hand hand, Collider wall, Vector3 point)
        {
            var joint = gameObject.AddComponent<ConfigurableJoint>();
            var body = wall.attachedRigidbody;
            joint.connectedBody = body;
            joint.autoConfigureConnectedAnchor = false;
            joint.anchor = hand.Anchor;
            joint.connectedAnchor = body != null
                ? body.transform.InverseTransformPoint(point)
                : point;
            joint.xMotion = ConfigurableJointMotion.Locked;
            joint.yMotion = ConfigurableJointMotion.Locked;
            joint.zMotion = ConfigurableJointMotion.Locked;
            joint.breakForce = jointBreakForce;
            // Infinite torque means only a pull past jointBreakForce can break a grip.
            joint.breakTorque = float.PositiveInfinity;

            hand.WorldGrip = joint;
            Grabbed?.Invoke();
            hand.Reaching = false;
            // -1 marks the gripping state that CheckBrokenGrip and LetGoOfWall rely on.
            hand.NextWorldGripTime = -1f;
            _motor.SetHanging(true);
            _context.Events.Publish(new World.InteractedEvent("world.grip", "hang"));
        }

        /// <summary>
        /// A jump from a hang drops every grip and starts each hand's regrip delay, so the jump can
        /// carry the hands higher before they grip again.
        /// </summary>
        private void OnJumped()
        {
            if (!IsHanging) return;
            LetGoOfWall(_left);
            LetGoOfWall(_right);
        }

        /// <summary>
        /// Drops the prop from every hand that holds it. Collisions are restored after the usual
        /// delay.
        /// </summary>
        private void OnBreakFree(Grabbable prop)
        {
            foreach (var hand in new[] { _left, _right })
            {
                if (hand.Held != prop) continue;
                DisposeJoint(hand.Joint);
                Forget(hand);
            }
            if (prop != null && prop.Body != null)
                StartCoroutine(RestoreCollisions(prop));
        }

        /// <summary>
        /// Releasing one grip while the other hand still grips keeps the player hanging and opens
        /// no jump window.
        /// </summary>
        private void Release(Hand hand)
        {
            if (hand.IsGripping)
            {
                LetGoOfWall(hand);
                if (!IsHanging) _motor.AllowJumpFor(climbJumpWindow);
                return;
            }

            var prop = hand.Held;
            var other = Other(hand);
            // Only the hand that owned the shared joint needs the joint rebuilt for the remaining
            // hand.
            bool wasAttached = hand.Joint != null;
            DisposeJoint(hand.Joint);
            Forget(hand);
            if (prop == null || prop.Body == null) return;

            // The other hand still holds it: rebuild the joint at the other
            // hand's own grab point.
            if (other.Held == prop)
            {
                if (wasAttached)
                    other.Joint = CreateJoint(other, prop,
                        prop.transform.TransformPoint(other.GrabPointLocal));
                return;
            }

            // Letting go of a light prop in mid-air throws it.
            bool thrown = !_motor.IsGrounded && !prop.IsHeavyFor(MaxLiftMass);
            if (thrown)
            {
                // Heavier props fly weaker. With Strength 1, a 5 kg prop gives 3/5 = 0.6; a 2 kg
                // prop gives 1.5, clamped to 1; a 10 kg prop gives 0.3, raised to 0.45.
                float waver = Mathf.Clamp(3f * Strength / Mathf.Max(prop.Body.mass, 0.1f), 0.45f, 1f);
                // Moving throws follow the walk direction; standing still, the
                // throw goes straight up.
                Vector3 moveFlat = Vector3.ProjectOnPlane(_motor.Velocity, Vector3.up);
                // At 1.5 horizontal speed, moveT = 0.5 and the up weight is Lerp(1, 0.3, 0.5) =
                // 0.65, so the direction is normalize(flat × 0.5 + up × 0.65). Standing still
                // gives straight up, and full speed gives flat plus 0.3 up.
                float moveT = Mathf.Clamp01(moveFlat.magnitude / throwFullMoveSpeed);
                Vector3 dir = ((moveFlat.sqrMagnitude > 0.0001f
                    ? moveFlat.normalized : transform.forward) * moveT
                    + Vector3.up * Mathf.Lerp(1f, throwLift, moveT)).normalized;
                // Adds the player's horizontal velocity. Strength counts a quarter: Strength 2
                // multiplies the throw by 1.25.
                prop.Body.SetVelocity(moveFlat + dir * throwSpeed * waver
                    * Mathf.Lerp(1f, Strength, 0.25f));
            }
            StartCoroutine(RestoreCollisions(prop));
            LetGo?.Invoke(thrown);
            _context.Events.Publish(
                new World.InteractedEvent(prop.InteractableId, thrown ? "throw" : "drop"));
        }

        /// <summary>
        /// Returns early when no grip exists and the timer is already set, so repeated calls don't
        /// push the regrip time back. A broken grip still has -1 here and goes through. A fresh
        /// hand starts at 0 and also returns.
        /// </summary>
        private void LetGoOfWall(Hand hand)
        {
            if (hand.NextWorldGripTime >= 0f && hand.WorldGrip == null) return;
            DisposeJoint(hand.WorldGrip);
            hand.WorldGrip = null;
            hand.NextWorldGripTime = Time.time + regripDelay;
            // Hanging ends only once neither hand grips.
            if (!IsHanging)
            {
                _motor.SetHanging(false);
            }
        }

        /// <summary>
        /// Unity defers Destroy to the end of the frame. Freeing every axis first stops the joint
        /// from constraining anything in the meantime.
        /// </summary>
        private static void DisposeJoint(ConfigurableJoint joint)
        {
            if (joint == null) return;
            joint.xMotion = ConfigurableJointMotion.Free;
            joint.yMotion = ConfigurableJointMotion.Free;
            joint.zMotion = ConfigurableJointMotion.Free;
            joint.angularXMotion = ConfigurableJointMotion.Free;
            joint.angularYMotion = ConfigurableJointMotion.Free;
            joint.angularZMotion = ConfigurableJointMotion.Free;
            Destroy(joint);
        }

        /// <summary>
        /// Does not destroy the joint; callers dispose of it first or it is already gone.
        /// </summary>
        private void Forget(Hand hand)
        {
            if (hand.Held != null)
            {
                hand.Held.RemoveHolder();
                hand.Held.BreakFreeRequested -= OnBreakFree;
            }
            hand.Held = null;
            hand.Joint = null;
        }

        /// <summary>
        /// The 0.3 s wait lets a dropped or thrown prop clear the player's colliders. If a hand has
        /// taken the prop again in the meantime, collisions stay off.
        /// </summary>
        private IEnumerator RestoreCollisions(Grabbable prop)
        {
            yield return new WaitForSeconds(0.3f);
            if (prop != null && _left.Held != prop && _right.Held != prop)
                SetIgnoreCollisions(prop, false);
        }

        private void SetIgnoreCollisions(Grabbable prop, bool ignore)
        {
            // The player's own colliders do not collide with a held prop.
            foreach (var own in _ownColliders)
            {
                foreach (var col in prop.Colliders)
                {
                    if (own != null && col != null)
                        Physics.IgnoreCollision(own, col, ignore);
                }
            }
        }

        /// <summary>
        /// The probe sits 0.8 up and half of hintRange ahead. Held props and players are not
        /// filtered here; FindPromptedProp rejects them.
        /// </summary>
        private Grabbable FindHoverTarget()
        {
            Vector3 probe = transform.position + Vector3.up * 0.8f + transform.forward * (hintRange * 0.5f);
            int count = Physics.OverlapSphereNonAlloc(probe, hintRange * 0.6f, _overlaps,
                ~0, QueryTriggerInteraction.Ignore);
            Grabbable best = null;
            float bestDist = float.MaxValue;
            for (int i = 0; i < count; i++)
            {
                if (_ownColliders.Contains(_overlaps[i])) continue;
                var grabbable = _overlaps[i].GetComponentInParent<Grabbable>();
                if (grabbable == null || grabbable.Body == null || grabbable.Body.isKinematic) continue;
                float d = (_overlaps[i].ClosestPoint(probe) - probe).sqrMagnitude;
                if (d < bestDist)
                {
                    bestDist = d;
                    best = grabbable;
                }
            }
            return best;
        }

        private void OnDisable()
        {
            // A null hand means Init never ran.
            if (_left == null) return;
            foreach (var hand in new[] { _left, _right })
            {
                var prop = hand.Held;
                DisposeJoint(hand.Joint);
                Forget(hand);
                LetGoOfWall(hand);
                hand.Reaching = false;
                // Collisions are restored at once instead of after the delay, unless another
                // holder still has the prop.
                if (prop != null && prop.Body != null && !prop.IsHeld)
                    SetIgnoreCollisions(prop, false);
            }
        }

        private void OnDestroy()
        {
            if (_motor != null) _motor.Jumped -= OnJumped;
        }

        /// <summary>State of one hand.</summary>
        private sealed class Hand
        {
            public readonly HandSide Side;
            public Vector3 Anchor;
            public bool Reaching;
            public Grabbable Held;
            public Vector3 GrabPointLocal;
            public ConfigurableJoint Joint;
            public ConfigurableJoint WorldGrip;
            public float NextWorldGripTime;

            public Hand(HandSide side, Vector3 anchor)
            {
                Side = side;
                Anchor = anchor;
            }

            public bool IsGripping => WorldGrip != null;
            public bool IsBusy => Held != null || WorldGrip != null;
        }
    }
}
