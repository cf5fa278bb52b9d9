using System;
using DralaRia.Core.Motion;
using DralaRia.Game.Interaction;
using DralaRia.Game.Vehicles;
using DralaRia.Game.World;
using UnityEngine;

namespace DralaRia.Game.Player
{
    /// <summary>
    /// The Hungarian Noodle body feel, entirely cosmetic.
    ///
    /// It only reads the motor and never touches it, so the controller can be swapped
    /// for a humanoid one later without changing a line here. Everything is a spring the
    /// body adds on top of its own pose: leaning into acceleration, squashing on a
    /// landing, and swinging arms and legs while walking. None of it
    /// changes where the capsule is or what collides.
    /// </summary>
    public sealed class PlayerWobble : MonoBehaviour
    {
        [Header("Lean")]
        [SerializeField] float leanPerAcceleration = 0.9f;
        [SerializeField] float leanPerSpeed = 1.6f;
        [SerializeField] float maxLean = 20f;
        [SerializeField] float leanStiffness = 140f;
        [SerializeField] float leanDamping = 9f;

        [Header("Squash")]
        [SerializeField] float squashStiffness = 220f;
        [SerializeField] float squashDamping = 11f;
        [SerializeField] float jumpStretch = 2.2f;
        [SerializeField] float landSquashPerSpeed = 0.35f;

        [Header("Walk")]
        [SerializeField] float stepsPerMeter = 1.6f;
        [SerializeField] float bobHeight = 0.07f;
        [SerializeField] float armSwing = 40f;

        [Header("Legs")]
        [SerializeField, Tooltip("Thigh swing (degrees) at full stride.")] float legSwing = 38f;
        [SerializeField, Tooltip("Extra knee bend (degrees) while a leg swings forward to take the next step.")] float kneeLift = 55f;
        [SerializeField, Tooltip("Speed (m/s) at which the stride reaches its full size.")] float fullStrideSpeed = 4.5f;
        [SerializeField] float airThigh = -28f;
        [SerializeField] float airKnee = 48f;
        [SerializeField] float legBlendSpeed = 12f;

        [Header("Hands")]
        [SerializeField, Tooltip("Arm pitch (degrees) when a hand reaches or holds: -90 points straight forward.")]
        float reachPitch = -88f;
        [SerializeField, Tooltip("Arm pitch while hanging from a wall or tree: arms up above the head.")]
        float hangPitch = -160f;
        [SerializeField] float armRaiseSpeed = 12f;

        [Header("Riding")]
        [SerializeField] float sitThigh = -82f;
        [SerializeField] float sitKnee = 84f;

        [Header("Crouch")]
        [SerializeField] float crouchBend = 60f;

        [SerializeField, Tooltip("Knees apart when crouching, so they show out from under the round body.")]
        float crouchSplay = 22f;

        [SerializeField] float crouchSquash = 0.88f;

        [SerializeField, Tooltip("Arm pitch on a swing: hands up on the ropes.")]
        float ropePitch = -150f;

        [SerializeField, Tooltip("Arm pitch on a scooter: hands forward and a little down, on the handlebar.")]
        float handlebarPitch = -58f;

        [SerializeField, Tooltip("How far the hanging arms open out from the body (degrees), so they clear the round belly.")]
        float armSplay = 20f;

        [Header("Swimming")]
        [SerializeField, Tooltip("How far the body tips forward to lie on the water (degrees).")] float swimPitch = 80f;
        [SerializeField, Tooltip("Where the feet go while lying on the water, from the motor's feet: up near the surface and back.")]
        Vector3 swimOffset = new Vector3(0f, 1f, -0.75f);
        [SerializeField, Tooltip("Arm strokes per second when treading water, and how many more per m/s of speed.")]
        float strokesIdle = 0.35f, strokesPerSpeed = 0.3f;
        [SerializeField] float kickSwing = 22f;
        [SerializeField] float swimRoll = 14f;
        Quaternion _headRotation = Quaternion.identity;

        /// <summary>
        /// 1 is the full body feel. 0 calms it: no walk bob or sway, no crouch squash,
        /// and only part of the lean and of the landing squash, so walking still shows
        /// where the player is going while little moves about it.
        /// </summary>
        public float BodyWobble { get; set; } = 1f;

        /// <summary>What the player is looking at; the head turns towards it.</summary>
        public Vector3? LookTarget { get; set; }

        /// <summary>The gesture playing right now, or none.</summary>
        public Emote CurrentEmote => _emote;

        /// <summary>Raised each time a foot comes down while walking, with the walking speed.</summary>
        public event Action<float> Footstep;

        /// <summary>
        /// Play a gesture over the walking and resting body.
        ///
        /// Every emote is a short, fixed thing for the body to do.
        ///
        /// It is refused while the body is in the water, riding or hanging, where the
        /// arms are already doing something that means something.
        /// </summary>
        public void PlayEmote(Emote emote, float seconds = 2f)
        {
            // Refused for the same states that end a playing gesture in EmoteWeight, so a gesture
            // is never started only to be dropped on the next frame.
            if (_motor == null || _motor.IsSwimming || _motor.IsHanging || _motor.Pose != SeatPose.None)
                return;

            _emote = emote;
            _emoteTime = 0f;
            // At least 0.3 s, the length of the ease out, so a very short gesture still eases
            // rather than snapping.
            _emoteLength = Mathf.Max(0.3f, seconds);

            // A cheer stretches the body up the way a jump does.
            if (emote == Emote.Cheer) _squashVelocity += jumpStretch * 0.6f;
        }

        /// <summary>Raise an arm towards something the hand is reaching for, or let it down again.</summary>
        public void SetArmRaised(HandSide side, bool raised)
        {
            if (side == HandSide.Left) _leftRaised = raised;
            else _rightRaised = raised;
        }

        bool _leftRaised, _rightRaised;
        float _leftRaise, _rightRaise;

        /// <summary>
        /// Hands the body its parts and the motor to read, and listens for the motor's
        /// jumps and landings to stretch and squash the body.
        /// </summary>
        public void Init(IBodyMotion motor, Transform visual, Transform headPart, Transform left, Transform right,
                         LegRig leftLeg, LegRig rightLeg)
        {
            _leftLeg = leftLeg;
            _rightLeg = rightLeg;
            _motor = motor;
            visualRoot = visual;
            head = headPart;
            leftArm = left;
            rightArm = right;
            // Adds to the spring's velocity rather than setting its position, so a jump on top of
            // a landing combines with it instead of replacing it.
            _motor.Jumped += () => _squashVelocity += jumpStretch;
            // Capped at 3.5 so a fall from a great height does not squash any harder than a fall
            // at 10 m/s: 10 * 0.35 = 3.5.
            _motor.Landed += speed => _squashVelocity -= Mathf.Min(speed * landSquashPerSpeed, 3.5f);
        }

        void LateUpdate()
        {
            if (_motor == null || visualRoot == null) return;

            // Kept above zero because the acceleration below divides by dt, and a zero frame would
            // give an infinity that the springs would carry.
            var dt = Mathf.Max(Time.deltaTime, 0.0001f);

            // The body feel is sways, tilts and a leg cycle, and from 45 metres away
            // they are a fraction of a pixel, so there is no need to run them every
            // frame there. It cannot simply stop while the body is off screen: the
            // little players drive their body colliders kinematically, and leaving
            // one frozen while it rides to the other side of the street is what makes
            // it vanish. So from far away the pose updates every third frame instead,
            // and the time it missed is added onto dt, capped so a long gap does not
            // throw the springs.
            if (ViewPoints.SqrDistance(visualRoot.position) > FarSqr)
            {
                // The skipped frames' time piles up here, and only on the third far frame does the
                // pose run; at 60 fps that is about 0.05 s, which is also the cap, so an ordinary
                // skip loses nothing and only a real stall is cut short.
                _owed += dt;
                if (++_skipped < FarEvery) return;
                dt = Mathf.Min(_owed, 0.05f);
            }
            // Reached on every frame that runs the pose, near or far, so coming into view never
            // inherits a count or a debt of time from a stretch spent far away.
            _skipped = 0;
            _owed = 0f;
            // Every source of velocity below divides a difference by dt, and a
            // difference that ever turned into an infinity would be carried by the
            // springs for good. Anything already broken is put back to rest before
            // anything reads it.
            ForgetBrokenMotion();

            var velocity = _motor.Velocity;
            if (!Finite(velocity)) velocity = Vector3.zero;
            // Clamped to 50 m/s² so a teleport or a velocity jump in one frame (a difference of 10
            // m/s over 0.02 s is 500) cannot throw the lean spring; the vertical part is then
            // dropped, so jumps and landings move the squash, not the lean.
            var acceleration = Vector3.ClampMagnitude((velocity - _lastVelocity) / dt, MaxAcceleration);
            _lastVelocity = velocity;
            acceleration.y = 0f;
            // Frame-rate independent easing: the factor 1 - e^(-12 dt) gives about 0.18 at 60 fps
            // and about 0.33 at 30 fps, so the smoothed acceleration reaches the same point after
            // the same time either way.
            _smoothedAccel = Vector3.Lerp(_smoothedAccel, acceleration, 1f - Mathf.Exp(-12f * dt));

            UpdatePose(dt);
            UpdateLean(velocity, dt);
            UpdateSquash(dt);
            UpdateWalk(velocity, dt);
        }

        float _knocked, _tumble;

        /// <summary>
        /// Lays the whole body on its back, for a knockout, and gets it back up.
        ///
        /// It happens on the visual root on top of its own pose, so the body is exactly
        /// where the motor put it and every other effect keeps running: only how the
        /// body reads on the ground changes. Collisions and being stood on are
        /// unaffected, because none of that looks at this.
        /// </summary>
        void Knocked(float dt)
        {
            // It eases onto its back rather than stiffening on the spot: a player who
            // misses a gap should watch the body go over, not blink from walking to lying.
            var target = _motor.IsKnockedOut ? 1f : 0f;
            // Goes over in about a sixth of a second and takes about 0.4 s to get back up.
            _knocked = Mathf.MoveTowards(_knocked, target, dt * (target > 0f ? 6f : 2.5f));

            // Knocked out in the air, out of the water, the body tumbles head over
            // heels. Otherwise any turn it was mid-way through is carried on to the
            // nearest whole one, so it ends up the right way round.
            if (_motor.IsKnockedOut && !_motor.IsGrounded && !_motor.IsSwimming)
                _tumble += 600f * dt;
            else
                _tumble = Mathf.MoveTowards(_tumble, Mathf.Round(_tumble / 360f) * 360f, 900f * dt);

            if (_knocked <= 0f)
            {
                // Up and standing, nothing left to carry.
                _tumble = 0f;
                return;
            }

            // Pitched back rather than rolled sideways, so the face stays the way the
            // player was facing and nothing has to turn to be told apart.
            var lie = Quaternion.Euler(-90f * _knocked - _tumble, 0f, 0f);
            // Multiplied on the left, so the lying down is about the parent's axis and the walk
            // lean and sway stay on top of it.
            visualRoot.localRotation = lie * visualRoot.localRotation;

            // Lying on its back the body would sink into the ground, so it is lifted
            // by a fixed amount; in the water it already floats and needs none.
            visualRoot.localPosition += Vector3.up * (LyingLift * _knocked * (1f - _swim));
        }

        /// <summary>
        /// Everything that remembers a velocity between frames, wiped back to rest if
        /// one frame's arithmetic went somewhere it shouldn't (see LateUpdate).
        /// </summary>
        void ForgetBrokenMotion()
        {
            if (!Finite(_lastVelocity)) _lastVelocity = Vector3.zero;
            if (!Finite(_smoothedAccel)) _smoothedAccel = Vector3.zero;
            if (!Spring.IsFinite(_lean.x) || !Spring.IsFinite(_lean.y)
                || !Spring.IsFinite(_leanVelocity.x) || !Spring.IsFinite(_leanVelocity.y))
            {
                _lean = Vector2.zero;
                _leanVelocity = Vector2.zero;
            }
            if (!Spring.IsFinite(_squash) || !Spring.IsFinite(_squashVelocity)) _squash = _squashVelocity = 0f;
            if (!Spring.IsFinite(_phase)) _phase = 0f;
            if (!Spring.IsFinite(_stroke)) _stroke = 0f;
            if (!Spring.IsFinite(_lookYaw) || !Spring.IsFinite(_lookPitch)) _lookYaw = _lookPitch = 0f;
            if (!Spring.IsFinite(_headRotation.x) || !Spring.IsFinite(_headRotation.y)
                || !Spring.IsFinite(_headRotation.z) || !Spring.IsFinite(_headRotation.w))
                _headRotation = Quaternion.identity;
        }

        static bool Finite(Vector3 v) => Spring.IsFinite(v.x) && Spring.IsFinite(v.y) && Spring.IsFinite(v.z);

        void UpdatePose(float dt)
        {
            var pose = _motor.Pose;
            if (pose != _pose)
            {
                // A hidden pose switches the whole body off, and leaving it switches
                // the body back on.
                if (pose == SeatPose.Hidden || _pose == SeatPose.Hidden)
                    visualRoot.gameObject.SetActive(pose != SeatPose.Hidden);
                _pose = pose;
            }

            var blend = 1f - Mathf.Exp(-legBlendSpeed * dt);
            _sit = Mathf.Lerp(_sit, pose == SeatPose.Sitting ? 1f : 0f, blend);

            // Sitting or standing on something lifts the arms to hold on to it.
            _ride = Mathf.Lerp(_ride, pose == SeatPose.Sitting || pose == SeatPose.Standing ? 1f : 0f, blend);
            // The swim blend eases at 6 per second, slower than the legs at 12, so lying down onto
            // the water takes a little longer than sitting down.
            _swim = Mathf.Lerp(_swim, _motor.IsSwimming ? 1f : 0f, 1f - Mathf.Exp(-6f * dt));
        }

        /// <summary>
        /// Tip the body into the direction it is accelerating, judder included.
        ///
        /// Using the measured acceleration rather than the stick is what makes the
        /// body respond to trampolines, conveyor belts and waypoints as well as walking.
        /// </summary>
        void UpdateLean(Vector3 velocity, float dt)
        {
            // Into the body's own space, so the lean is independent of which way the
            // camera is currently pointing.
            var local = transform.InverseTransformDirection(_smoothedAccel * leanPerAcceleration
                                                            + new Vector3(velocity.x, 0f, velocity.z) * leanPerSpeed);
            // Braces back when the capsule has been stopped whilst a direction is
            // held, which is what pushing against a wall feels like otherwise.
            if (_motor.IsPushing) local.z += 12f;

            // The target is clamped to maxLean, but the spring is allowed to overshoot it by half
            // again before the result is clamped, so a hard stop still judders past the limit.
            var target = Vector2.ClampMagnitude(new Vector2(local.x, local.z), maxLean);
            Spring.Step(ref _lean.x, ref _leanVelocity.x, target.x, leanStiffness, leanDamping, dt);
            Spring.Step(ref _lean.y, ref _leanVelocity.y, target.y, leanStiffness, leanDamping, dt);
            _lean = Vector2.ClampMagnitude(_lean, maxLean * 1.5f);
        }

        void UpdateSquash(float dt)
        {
            Spring.Step(ref _squash, ref _squashVelocity, 0f, squashStiffness, squashDamping, dt);
            // Clamped to 0.45 either way so the height scale stays between 0.55 and 1.45 and the
            // width sum stays finite.
            _squash = Mathf.Clamp(_squash, -0.45f, 0.45f);

            _crouch = Mathf.Lerp(_crouch, _motor.IsCrouching ? 1f : 0f, 1f - Mathf.Exp(-14f * dt));
        }

        /// <summary>
        /// Bob and sway, and swing the arms.
        ///
        /// The stride is tied to how far the body has actually travelled, so a step forwards,
        /// a step back, or gliding along with the platform underneath all give the same
        /// number of steps for the same distance, rather than depending on which way the
        /// player happens to be going.
        /// </summary>
        void UpdateWalk(Vector3 velocity, float dt)
        {
            var horizontal = new Vector3(velocity.x, 0f, velocity.z).magnitude;
            // Walking only on the ground, moving, and not knocked out; otherwise the
            // stride stops where it is.
            var walking = _motor.IsGrounded && horizontal > 0.3f && !_motor.IsKnockedOut;

            if (walking)
            {
                // Two steps per radian of pi: one metre at 1.6 steps per metre advances the phase
                // by 1.6 pi, so a step lands every pi, and the stride depends only on distance,
                // whatever the frame rate.
                _phase += horizontal * stepsPerMeter * Mathf.PI * dt;
            }
            else
            {
                // Settle to a step boundary when standing still, so the body and the legs
                // never start mid-stride after resting.
                _phase = Mathf.Lerp(_phase, Mathf.Round(_phase / Mathf.PI) * Mathf.PI, 1f - Mathf.Exp(-10f * dt));
            }

            // A foot lands each time this changes.
            var steps = Mathf.FloorToInt((_phase - Mathf.PI / 2f) / Mathf.PI);
            // Only raised while walking, and the count is still stored when not walking, so
            // settling to a step boundary at rest never fires a footstep nor a burst of them on
            // the next move.
            if (walking && steps != _stepCount)
                Footstep?.Invoke(horizontal);
            _stepCount = steps;

            var bob = walking ? Mathf.Abs(Mathf.Sin(_phase)) * bobHeight * Mathf.Clamp01(horizontal / 4f) * BodyWobble : 0f;
            var swayTwist = walking ? Mathf.Sin(_phase) * 4f * BodyWobble : 0f;

            // Squash and the crouch on top of the walk bob, keeping the body's volume
            // roughly the same as it stretches and flattens.
            var scaleY = 1f + _squash * Mathf.Lerp(PlayerWobble.LegLength, 1f, BodyWobble);
            var scaleXZ = Mathf.Lerp(1f, crouchSquash, _crouch * BodyWobble);
            // How far the hips drop when the legs bend by crouchBend and open by crouchSplay: at
            // 60 and 22 degrees, 1 - cos60 * cos22 is about 0.54, so at full crouch with a squash
            // of 0.88 the body drops about 0.3 * 0.88 * 0.54, near 0.14.
            var drop = BodyWobble * _crouch * scaleXZ * PlayerWobble.LegLength
                       * (1f - Mathf.Cos(crouchBend * Mathf.Deg2Rad) * Mathf.Cos(crouchSplay * Mathf.Deg2Rad));
            // Width and depth shrink by the square root of the height scale, so height times width
            // times depth stays about the same: a height of 1.21 gives sides of 1 / 1.1.
            var scale = new Vector3(1f / Mathf.Sqrt(scaleY), scaleY * scaleXZ, 1f / Mathf.Sqrt(scaleY));

            // One stroke per arm, the two half a turn apart. It only advances while the
            // body is in the water at all, and is never reset, so stopping and starting
            // again carries on from the same point in the stroke.
            _stroke += (strokesIdle + horizontal * strokesPerSpeed) * 2f * Mathf.PI * dt * Mathf.Ceil(_swim);
            // The body rolls a little with the stroke.
            var stroke = Mathf.Sin(_stroke) * swimRoll;

            // The swim blend overrides the walking scale and position, so a body in the water does
            // not bob, squash or crouch.
            visualRoot.localScale = Vector3.Lerp(scale, Vector3.one, _swim);
            visualRoot.localPosition = Vector3.Lerp(new Vector3(0f, bob - drop, 0f), swimOffset, _swim);
            var lean = _lean * Mathf.Lerp(0.25f, 1f, BodyWobble);
            visualRoot.localRotation = Quaternion.Slerp(
                Quaternion.Euler(lean.y, 0f, -lean.x + swayTwist),
                Quaternion.Euler(swimPitch, 0f, stroke), _swim);

            // Run after the root's pose has been written for this frame, because it multiplies
            // onto that rotation and adds onto that position; called earlier, the walk pose would
            // overwrite it.
            Knocked(dt);

            // The head leans the other way, and turns towards whatever the player is
            // looking at. Otherwise the body reads as stiff, and nobody can tell where a
            // third-person camera is pointing.
            if (head != null)
            {
                UpdateLook(dt);

                // Uses the unscaled lean, so the head still leans against the body even when
                // BodyWobble tones down the body's own lean.
                var bobing = Quaternion.Euler(_lookPitch, _lookYaw, 0f)
                             * Quaternion.Euler(-_lean.y * 0.6f, 0f, _lean.x * 0.6f - swayTwist * 0.5f);

                // Lying on the water the head looks up out of it and turns with the
                // stroke.
                var water = Quaternion.Euler(-55f, Mathf.Sin(_stroke) * 30f, 0f);
                var facing = Quaternion.Slerp(bobing, water, _swim);

                // Eased every frame rather than snapped, because the look target moves
                // every frame and chasing it directly showed up as jitter.
                _headRotation = Quaternion.Slerp(_headRotation, facing, 1f - Mathf.Exp(-8f * dt));
                head.localRotation = _headRotation;
            }

            // Arms swing the opposite way to the legs while walking, lift while a hand
            // reaches for or holds something, and go up while hanging off something.
            var walkSwing = walking ? Mathf.Sin(_phase) * armSwing * Mathf.Clamp01(horizontal / 3f) : 0f;

            var rate = 1f - Mathf.Exp(-armRaiseSpeed * dt);
            _leftRaise = Mathf.Lerp(_leftRaise, _leftRaised ? 1f : 0f, rate);
            _rightRaise = Mathf.Lerp(_rightRaise, _rightRaised ? 1f : 0f, rate);

            // Hanging, the body is below whatever it reached for, so its hands go up
            // to it; straight down does not reach a rope held at arm's length.
            var reach = _motor.IsHanging ? hangPitch
                : _pose == SeatPose.Sitting ? ropePitch
                : _pose == SeatPose.Standing ? handlebarPitch
                : reachPitch;

            // Riding holds both hands on the handlebar or the ropes, whichever is larger, the
            // raise or the ride.
            var leftHeld = Mathf.Max(_leftRaise, _ride);
            var rightHeld = Mathf.Max(_rightRaise, _ride);

            // Held arms come almost to the sides, splayed only by 2 degrees, rather than opening
            // out by armSplay, which is for arms that hang.
            var left = Quaternion.Euler(Mathf.Lerp(walkSwing, reach, leftHeld), 0f, -Mathf.Lerp(armSplay, 2f, leftHeld));
            var right = Quaternion.Euler(Mathf.Lerp(-walkSwing, reach, rightHeld), 0f, Mathf.Lerp(armSplay, 2f, rightHeld));

            // A gesture is played on top of the arms' own pose, except on a hand that
            // is reaching for something.
            var emoting = EmoteWeight(dt);
            if (emoting > 0f)
            {
                EmoteArms(out var emoteLeft, out var emoteRight);
                // The raised hand keeps its reach; the gesture only shows on it as far as it has
                // come down.
                left = Quaternion.Slerp(left, emoteLeft, emoting * (1f - _leftRaise));
                right = Quaternion.Slerp(right, emoteRight, emoting * (1f - _rightRaise));
            }

            // In the water the arms pull instead, half a turn apart, which is what a
            // crawl stroke is.
            if (leftArm != null) leftArm.localRotation = Quaternion.Slerp(left,
                CrawlArm(_stroke, side: -1f), _swim);
            if (rightArm != null) rightArm.localRotation = Quaternion.Slerp(right,
                CrawlArm(_stroke + Mathf.PI, side: 1f), _swim);

            UpdateLegs(horizontal, dt);
        }

        /// <summary>How strongly the active gesture shows this frame, 0 none to 1 full.</summary>
        float EmoteWeight(float dt)
        {
            if (_emote == Emote.None) return 0f;

            // Abandoned the moment something else takes the body over, rather than
            // holding a frozen gesture on screen for the rest of it.
            if (_swim > 0.1f || _ride > 0.1f || _motor.IsHanging)
            {
                _emote = Emote.None;
                return 0f;
            }

            _emoteTime += dt;
            if (_emoteTime >= _emoteLength)
            {
                _emote = Emote.None;
                return 0f;
            }

            // Eased in and out, so it starts and ends at rest rather than snapping.
            var inx = Mathf.Clamp01(_emoteTime / 0.18f);
            var outx = Mathf.Clamp01((_emoteLength - _emoteTime) / 0.3f);
            return Mathf.SmoothStep(0f, 1f, Mathf.Min(inx, outx));
        }

        /// <summary>What each arm does while a gesture is playing.</summary>
        void EmoteArms(out Quaternion left, out Quaternion right)
        {
            var t = _emoteTime;
            switch (_emote)
            {
                case Emote.Wave:
                    // One arm up and waving from the elbow.
                    left = Quaternion.Euler(4f, 0f, -armSplay);
                    right = Quaternion.Euler(-150f, 0f, 28f + Mathf.Sin(t * 13f) * 26f);
                    break;
                case Emote.Cheer:
                    var lift = Mathf.Sin(t * 11f) * 14f;
                    left = Quaternion.Euler(-158f + lift, 0f, -30f);
                    right = Quaternion.Euler(-158f - lift, 0f, 30f);
                    break;
                case Emote.Clap:
                    var spread = 6f + Mathf.Abs(Mathf.Sin(t * 9f)) * 22f;
                    left = Quaternion.Euler(-78f, spread, 0f);
                    right = Quaternion.Euler(-78f, -spread, 0f);
                    break;
                case Emote.Photo:
                    left = Quaternion.Euler(-118f, 24f, 0f);
                    right = Quaternion.Euler(-118f, -24f, 0f);
                    break;
                case Emote.Shrug:
                    left = Quaternion.Euler(-35f, 0f, -55f);
                    right = Quaternion.Euler(-35f, 0f, 55f);
                    break;
                default:
                    left = Quaternion.identity;
                    right = Quaternion.identity;
                    break;
            }
        }

        /// <summary>Turn the head towards the target, and tip it for a shrug.</summary>
        void UpdateLook(float dt)
        {
            var yaw = 0f;
            var pitch = 0f;

            // Above half the swim blend the target is let go and the look eases back to dead
            // ahead, since the water head pose takes over.
            if (LookTarget != null && head != null && _swim < 0.5f)
            {
                // Work out where it is in the body's own terms, so "straight at the
                // camera" means dead ahead whatever the body or camera is doing.
                var local = visualRoot.InverseTransformDirection(LookTarget.Value - head.position);
                // A target within 0.1 m of the head leaves the look at zero, because its direction
                // is too unstable to follow.
                if (local.sqrMagnitude > 0.01f)
                {
                    yaw = Mathf.Clamp(Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg, -70f, 70f);
                    // Looking down is allowed a little further than looking up: 30 degrees down,
                    // 25 up.
                    pitch = Mathf.Clamp(-Mathf.Atan2(local.y, new Vector2(local.x, local.z).magnitude) * Mathf.Rad2Deg, -25f, 30f);

                    // Something behind is only partly turned to, rather than twisting the neck round.
                    if (local.z < 0f) yaw *= 0.6f;
                }
            }

            // A shrug tips the head a little.
            if (_emote == Emote.Shrug) pitch += 8f;

            var k = 1f - Mathf.Exp(-5f * dt);
            _lookYaw = Mathf.Lerp(_lookYaw, yaw, k);
            _lookPitch = Mathf.Lerp(_lookPitch, pitch, k);
        }

        /// <summary>
        /// One arm's pitch while treading water: each revolution of the phase brings it
        /// forward over the head and back down to its side, and the two arms are given
        /// phases half a turn apart by whoever calls this, which is what a crawl stroke is.
        /// </summary>
        Quaternion CrawlArm(float phase, float side)
        {
            // A full revolution per turn of the phase, opening out from the body on
            // the half of the turn that goes over the top.
            var wrapped = Mathf.Repeat(phase * Mathf.Rad2Deg, 360f);
            // The arm opens to 28 degrees only while sin of the phase is positive; on the other
            // half of the turn it stays at 6 degrees close to the body.
            var sweep = Mathf.Lerp(6f, 28f, Mathf.Clamp01(Mathf.Sin(phase)));

            return Quaternion.AngleAxis(wrapped, Vector3.right)
                   * Quaternion.Euler(0f, 0f, side * sweep);
        }

        void UpdateLegs(float horizontalSpeed, float dt)
        {
            // In the air the legs are pulled up by the blend; on the ground the stride opens up
            // from nothing below 0 m/s to full at fullStrideSpeed.
            _air = Mathf.Lerp(_air, _motor.IsGrounded ? 0f : 1f, 1f - Mathf.Exp(-legBlendSpeed * dt));

            // The stride opens up with speed, and only on the ground; the two legs are
            // half a step apart.
            var stride = _motor.IsGrounded ? Mathf.Clamp01(horizontalSpeed / fullStrideSpeed) : 0f;

            PoseLeg(_leftLeg, _phase, stride, airSide: 1f);
            // Half a turn of phase apart, so one thigh is in front while the other is behind.
            PoseLeg(_rightLeg, _phase + Mathf.PI, stride, airSide: -1f);
        }

        /// <summary>One leg, from the hip down, pointed by the walking phase.</summary>
        void PoseLeg(LegRig leg, float phase, float stride, float airSide)
        {
            // A leg with no hip is skipped; knee and ankle are each optional on their own.
            if (leg.Hip == null) return;

            // The thigh sweeps one way and then the other: in front at the start of the
            // stride, behind at the end, which is what walking is.
            var thigh = -Mathf.Sin(phase) * legSwing * stride;
            // The knee is always a little bent, and bends further while the leg swings
            // forward, which is what clears the ground.
            var knee = (6f + Mathf.Max(0f, Mathf.Cos(phase)) * kneeLift) * stride;

            // With no ground under them the legs are pulled up, one more than the
            // other, whatever they were about to do.
            thigh = Mathf.Lerp(thigh, airSide > 0f ? airThigh : airThigh * 0.3f, _air);
            knee = Mathf.Lerp(knee, airSide > 0f ? airKnee : airKnee * 0.6f, _air);

            // Sitting, the legs stop walking and go out in front instead. In the
            // crouch they bend and open, so they show out from under the round body.
            // And in the water they kick, the two legs in turn.
            thigh = Mathf.Lerp(thigh, sitThigh, _sit);
            knee = Mathf.Lerp(knee, sitKnee, _sit);
            // Keeps 40 percent of the walking swing on top of the crouch bend, so a crouching body
            // still moves its legs as it walks.
            thigh = Mathf.Lerp(thigh, -crouchBend + thigh * 0.4f, _crouch);
            knee = Mathf.Lerp(knee, crouchBend * 2f + knee * 0.4f, _crouch);
            // Kicks three times per arm stroke, the two legs half a kick apart.
            var kicking = Mathf.Sin(_stroke * 3f + (airSide > 0f ? 0f : Mathf.PI));
            thigh = Mathf.Lerp(thigh, kicking * kickSwing, _swim);
            knee = Mathf.Lerp(knee, 8f + Mathf.Max(0f, kicking) * 18f, _swim);

            leg.Hip.localRotation = Quaternion.Euler(thigh, 0f, -airSide * crouchSplay * _crouch);

            // The knee bends the shin from where the thigh ended up, and the ankle
            // counter-bends by both so the foot stays flat on the ground.
            if (leg.Knee != null) leg.Knee.localRotation = Quaternion.Euler(knee, 0f, 0f);
            // In a crouch the ankle makes up the whole of the thigh and knee so the foot lies
            // flat; standing it makes up three quarters, leaving the foot tipped a little with the
            // stride.
            if (leg.Ankle != null) leg.Ankle.localRotation = Quaternion.Euler(-(thigh + knee) * Mathf.Lerp(0.75f, 1f, _crouch), 0f,
                airSide * crouchSplay * _crouch);
        }

        [SerializeField] Transform visualRoot, head, leftArm, rightArm;
        IBodyMotion _motor;
        LegRig _leftLeg, _rightLeg;

        SeatPose _pose;
        float _air, _sit, _ride, _swim;
        float _stroke;

        // The step the walk cycle is on, so each footstep is raised once.
        int _stepCount;

        // What is being done with the body right now, and how far through it.
        Emote _emote = Emote.None;
        float _emoteTime, _emoteLength;

        // How far the head has turned towards whatever the player is looking at, eased
        // a little so it does not jump from one thing to the next.
        float _lookYaw, _lookPitch;

        const float FarSqr = 45f * 45f;
        const int FarEvery = 3;
        int _skipped;
        float _owed;

        // Kept from the last frame so acceleration can be measured rather than read
        // off the input, which is what makes bad ground and jumps feel the same.
        Vector3 _lastVelocity;
        Vector3 _smoothedAccel;

        // Each axis is the player's lean into and out of / left and right, in degrees.
        Vector2 _lean, _leanVelocity;

        float _squash, _squashVelocity, _crouch;
        float _phase;

        const float MaxAcceleration = 50f;

        /// <summary>How far lying on its back lifts the body's position, in metres of the first person body.</summary>
        const float LyingLift = 0.32f;

        /// <summary>How far the feet are from the hips, in metres of the first person body, used to work out how far the body drops in a crouch.</summary>
        const float LegLength = 0.3f;
    }
}
