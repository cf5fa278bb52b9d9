/*
 * Places the camera every LateUpdate around a pivot above the follow target. Look input turns yaw
 * and pitch, and three steps may then steer the yaw: easing behind a driven vehicle, swinging
 * behind a steady walk, and turning toward a dialogue anchor. Apply then either switches to a
 * first-person window view for seats that have one, or smooths the pivot, picks a distance, rises
 * over the player when the space behind is too tight, and sphere-casts so the camera stops short
 * of walls. After placing the camera it forces off the renderers of characters and small bodies
 * that block the shot, and the player's own renderers when the camera is inside them. Init must
 * run first, because LateUpdate does nothing until a target is set.
 */
using System.Collections.Generic;
using DralaRia.Game.Controls;
using DralaRia.Game.Interaction;
using DralaRia.Game.Player;
using DralaRia.Game.Characters;
using DralaRia.Game.Vehicles;
using UnityEngine;

namespace DralaRia.Game.Cameras
{
    /// <summary>
    /// Orbit camera behind the player, with stick or mouse look, scroll/pinch zoom, and smooth follow
    /// with collision so it never clips through terrain.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public sealed class ThirdPersonCamera : MonoBehaviour
    {
        /// <summary>
        /// Set by Init. Every placement step reads it, and nothing runs while it is null.
        /// </summary>
        [SerializeField] private Transform target;
        /// <summary>
        /// Added to the target position to get the orbit pivot, so the camera orbits about 1.45
        /// above the target's origin rather than its feet.
        /// </summary>
        [SerializeField] private Vector3 pivotOffset = new Vector3(0f, 1.45f, 0f);
        /// <summary>
        /// The zoomed distance, clamped each frame between minDistance and maxDistance; one unit of
        /// Zoom moves it 0.8, so 6.5 becomes 5.7.
        /// </summary>
        [SerializeField] private float distance = 6.5f;

        [SerializeField] private float minDistance = 2.5f;
        [SerializeField] private float maxDistance = 11f;
        [Tooltip("Lowest look angle (negative = looking up at the sky).")]
        [SerializeField] private float minPitch = -75f;
        private IPlayerInputSource _input;
        private PlayerMotor _motor;
        private LocalPlayer _player;
        [Tooltip("Below this angle the camera stops orbiting under the player and just tilts up from where it is.")]
        [SerializeField] private float minOrbitPitch = -12f;
        [SerializeField] private float maxPitch = 70f;
        [SerializeField] private float lookSpeed = 2f;
        [SerializeField] private float followSharpness = 14f;
        [SerializeField] private float collisionRadius = 0.3f;
        [Tooltip("Closer than this behind the player (a seat back, a wall, a carriage) the camera rises over their head instead.")]
        [SerializeField] private float nearClear = 1.6f;
        /// <summary>
        /// Shared sphere-cast buffer for ClearDistance and HideBodiesInFront; the non-allocating
        /// casts report at most 16 hits.
        /// </summary>
        private readonly RaycastHit[] _hits = new RaycastHit[16];

        /// <summary>
        /// Unbounded degrees: look input keeps adding to it, and LerpAngle and DeltaAngle handle
        /// the wrap.
        /// </summary>
        private float _yaw;
        private const float DefaultPitch = 15f;

        /// <summary>
        /// Runs from 0 to 1 at 2.5 per second, so a conversation framing fully blends in over 0.4
        /// s.
        /// </summary>
        private float _talkBlend;

        /// <summary>
        /// The motor's last teleport time already handled; any change triggers the reset in
        /// LateUpdate.
        /// </summary>
        private float _seenTeleport;
        /// <summary>
        /// Also serves as the length the body ray stops short of the pivot, and as the smallest
        /// distance ClearDistance returns. As a look threshold, a Look of 0.4 at lookSpeed 2 gives
        /// 0.8, which counts as looking.
        /// </summary>
        private const float LookCounts = 0.6f;
        private float _currentDistance;
        private float _lift;
        private Vector3 _pivot;

        /// <summary>
        /// Starts well in the past, so the driving ease and the walk swing are not held back on the
        /// first frames.
        /// </summary>
        private float _lastLookTime = -10f;
        private float _stillFor = 10f;
        private float _pitch = 18f;

        /// <summary>
        /// Walking steadily in one direction swings the orbit round behind the player, so the camera
        /// shows where they are going.
        /// </summary>
        private bool _wasPushing;
        /// <summary>
        /// Stick angle captured when a swing starts; a turn of more than 30° from it ends the lock.
        /// </summary>
        private float _stickAngle;
        /// <summary>
        /// World yaw the current swing heads for.
        /// </summary>
        private float _swingTo;
        /// <summary>
        /// Seconds left for the current swing (up to 2); zero means no swing is running.
        /// </summary>
        private float _swingLeft;
        private bool _controlLocked;
        /// <summary>
        /// Yaw frozen when a swing starts, reported by ControlYaw while _controlLocked is set.
        /// </summary>
        private float _controlYaw;
        private const float SwingAfter = 0.5f;
        /// <summary>
        /// World heading the player is holding, with _steadyFor counting how long it has stayed
        /// within 20°.
        /// </summary>
        private float _steadyHeading;
        private float _steadyFor;

        /// <summary>
        /// Starts in the past, so the first HidePlayerWhenInside call fetches the renderer list.
        /// </summary>
        private float _playerPiecesAt = -10f;
        private readonly List<Renderer> _hiddenBodies = new List<Renderer>();
        private readonly List<Renderer> _bodiesNow = new List<Renderer>();
        /// <summary>
        /// Renderers per hidden owner, cleared wholesale once it holds more than 64 entries.
        /// </summary>
        private readonly Dictionary<Transform, Renderer[]> _bodyRenderers = new Dictionary<Transform, Renderer[]>();
        private readonly Collider[] _nearby = new Collider[16];
        private readonly Dictionary<Rigidbody, bool> _bigBodies = new Dictionary<Rigidbody, bool>();
        /// <summary>
        /// Radius around the camera in which characters are hidden even when not between camera and
        /// pivot.
        /// </summary>
        private const float PersonNear = 2f;

        /// <summary>
        /// While a swing behind is under way, the yaw the stick is read against, so the walked heading
        /// stays put as the view turns. Null when no swing holds it.
        /// </summary>
        public float? ControlYaw => _controlLocked ? _controlYaw : (float?)null;

        /// <summary>
        /// Tracks heading = base yaw + stick angle. Once it has been held within 20° for SwingAfter
        /// and the camera yaw is more than 15° off, a swing of up to 2 s starts. Example: yaw 0 and
        /// stick full right give heading 90; after 0.5 s _yaw eases to 90, while ControlYaw stays
        /// 0, so the stick still walks toward 90.
        /// </summary>
        private void SwingBehindOnWalk(bool driving)
        {
            // A null input source reads as a centred stick, so it takes the not-pushing branch
            // below.
            Vector2 move = _input != null ? _input.Current.MoveRaw : Vector2.zero;
            bool canSwing = !driving
                && (_motor == null || !_motor.IsSeated)
                && _talkBlend <= 0f
                && (_player == null || !_player.WardrobeMenu.IsOpen);

            // A squared magnitude of 0.04 is a 0.2 stick deadzone; below it, or whenever swinging
            // is barred, all walk tracking resets.
            if (!canSwing || move.sqrMagnitude <= 0.04f)
            {
                _stillFor += Time.deltaTime;
                _wasPushing = false;
                _controlLocked = false;
                _swingLeft = 0f;
                _steadyFor = 0f;
                return;
            }

            // Atan2(x, y) gives 0° for stick up and 90° for stick right, measured clockwise like
            // Unity yaw.
            float stickAngle = Mathf.Atan2(move.x, move.y) * Mathf.Rad2Deg;
            // A clear change of stick direction hands control back to the live view.
            if (_controlLocked && Mathf.Abs(Mathf.DeltaAngle(stickAngle, _stickAngle)) > 30f)
            {
                _controlLocked = false;
                _swingLeft = 0f;
            }

            // Looking around cancels the swing.
            if (Time.time - _lastLookTime < 0.05f)
            {
                _controlLocked = false;
                _swingLeft = 0f;
                _steadyFor = 0f;
            }

            // While locked, heading is measured against the frozen yaw, so it does not drift as
            // _yaw turns and _steadyFor keeps running.
            float baseYaw = _controlLocked ? _controlYaw : _yaw;
            float heading = baseYaw + stickAngle;
            if (!_wasPushing || Mathf.Abs(Mathf.DeltaAngle(heading, _steadyHeading)) > 20f)
            {
                _steadyHeading = heading;
                _steadyFor = 0f;
            }
            else
            {
                _steadyFor += Time.deltaTime;
            }

            _wasPushing = true;
            _stillFor = 0f;

            // A new swing starts only when none is running.
            if (_swingLeft <= 0f && _steadyFor >= SwingAfter && Mathf.Abs(Mathf.DeltaAngle(_yaw, heading)) > 15f)
            {
                _controlYaw = baseYaw;
                _controlLocked = true;
                _stickAngle = stickAngle;
                _swingTo = heading;
                _swingLeft = 2f;
            }

            if (_swingLeft <= 0f)
            {
                return;
            }

            _swingLeft -= Time.deltaTime;
            // A frame-rate independent ease at 3 per second (w ≈ 0.049 at 60 fps); pitch follows
            // toward DefaultPitch at half that weight.
            float w = 1f - Mathf.Exp(-3f * Time.deltaTime);
            _yaw = Mathf.LerpAngle(_yaw, _swingTo, w);
            _pitch = Mathf.Lerp(_pitch, DefaultPitch, w * 0.5f);
            // The swing ends within 1° of its goal; the lock stays until the stick turns, a look
            // happens, or the stick is released.
            if (Mathf.Abs(Mathf.DeltaAngle(_yaw, _swingTo)) < 1f)
            {
                _swingLeft = 0f;
            }
        }

        /// <summary>
        /// Returns 0 for an aspect of 1 or wider and 1 for 0.5 or narrower; a 0.75 portrait screen
        /// gives 0.5. The Screen fallback clamps height to 1 so the division cannot be by zero.
        /// </summary>
        private float Narrowness()
        {
            if (_view == null)
            {
                _view = GetComponent<Camera>();
            }

            float aspect = _view != null ? _view.aspect : Screen.width / (float)Mathf.Max(1, Screen.height);
            return Mathf.Clamp01((1f - aspect) / 0.5f);
        }

        /// <summary>
        /// The first-person window view while the player is in a seat that has one: the camera sits at
        /// the driver's head, looking out. False when the player isn't in a window seat, so the normal
        /// third-person framing is used instead.
        /// </summary>
        private Seat _windowSeat;
        /// <summary>Eye height above the vehicle in the window view.</summary>
        private const float WindowEyeHeight = 1.25f;
        /// <summary>
        /// How far ahead of the target, along the yaw, the window eye sits.
        /// </summary>
        private const float WindowEyeForward = 0.45f;
        private Camera _view;

        /// <summary>
        /// A seat change is detected by comparing against _windowSeat; on entry the view faces the
        /// target's heading at pitch 4. Each frame in the seat it also resets pivot, distance (half
        /// of minDistance) and lift, so leaving the seat eases the orbit out from near the player.
        /// </summary>
        private bool ApplyWindowView()
        {
            Seat seat = _motor != null && _motor.IsSeated && _motor.Seat != null && _motor.Seat.WindowView
                ? _motor.Seat : null;
            if (seat != _windowSeat)
            {
                _windowSeat = seat;
                if (seat != null)
                {
                    _yaw = target.eulerAngles.y;
                    _pitch = 4f;
                }
            }

            if (seat == null)
            {
                return false;
            }

            // The window view allows a narrower pitch range than minPitch and maxPitch.
            _pitch = Mathf.Clamp(_pitch, -40f, 50f);
            var orientation = Quaternion.Euler(0f, _yaw, 0f);
            Vector3 eye = target.position + Vector3.up * WindowEyeHeight + orientation * (Vector3.forward * WindowEyeForward);
            transform.SetPositionAndRotation(eye, Quaternion.Euler(_pitch, _yaw, 0f));
            _pivot = target.position + pivotOffset;
            _currentDistance = minDistance * 0.5f;
            _lift = 0f;
            return true;
        }

        /// <summary>
        /// Hides the player's own renderers while the camera is tucked inside them, and shows them again
        /// once it backs away.
        /// </summary>
        private Renderer[] _playerPieces;
        /// <summary>
        /// True while this camera holds forceRenderingOff on _playerPieces.
        /// </summary>
        private bool _playerHidden;

        /// <summary>
        /// Returns early only when showing is asked and the player is already shown. A hide request
        /// continues even when already hidden, so the once-a-second refresh still catches renderers
        /// added since.
        /// </summary>
        private void HidePlayerWhenInside(bool inside)
        {
            if (target == null || inside == _playerHidden && !inside)
            {
                return;
            }

            // The renderer list is re-found at most once a second, so an outfit change is picked up
            // without walking the player's children every frame.
            if (_playerPieces == null || Time.time - _playerPiecesAt > 1f)
            {
                // Old pieces are shown before the list is replaced, so a renderer missing from the
                // new list is not left hidden; resetting _playerHidden lets the code below hide
                // the new list.
                if (_playerHidden && _playerPieces != null)
                {
                    foreach (var previous in _playerPieces)
                    {
                        if (previous != null)
                        {
                            previous.forceRenderingOff = false;
                        }
                    }
                }
                _playerPieces = target.GetComponentsInChildren<Renderer>();
                _playerPiecesAt = Time.time;
                _playerHidden = false;
            }

            if (inside == _playerHidden)
            {
                return;
            }

            _playerHidden = inside;
            foreach (var piece in _playerPieces)
            {
                if (piece != null)
                {
                    piece.forceRenderingOff = inside;
                }
            }
        }

        /// <summary>
        /// Besides wiring input and components, this hands the camera transform to the target's
        /// Interactor. It records the current teleport time so an earlier teleport does not trigger
        /// a reset, then snaps into place.
        /// </summary>
        public void Init(Transform followTarget, IPlayerInputSource input)
        {
            target = followTarget;
            _input = input;
            _motor = followTarget.GetComponent<PlayerMotor>();
            _player = followTarget.GetComponent<LocalPlayer>();

            var interactor = followTarget.GetComponent<Interactor>();
            if (interactor != null)
            {
                interactor.UseView(transform);
            }

            if (_motor != null)
            {
                _seenTeleport = _motor.LastTeleportTime;
            }
            _yaw = followTarget.eulerAngles.y;
            _pivot = followTarget.position + pivotOffset;
            _currentDistance = distance;
            Apply(0f, snap: true);
        }

        private void LateUpdate()
        {
            if (target == null)
            {
                return;
            }

            // After a teleport, the view faces the target's heading at DefaultPitch, clears swing
            // state, turns to a clear side, and snaps; returning skips this frame's input.
            if (_motor != null && _motor.LastTeleportTime != _seenTeleport)
            {
                _seenTeleport = _motor.LastTeleportTime;
                _yaw = target.eulerAngles.y;
                _pitch = DefaultPitch;
                _controlLocked = false;
                _swingLeft = 0f;
                _steadyFor = 0f;
                _wasPushing = false;
                FaceClearSide();
                Apply(0f, snap: true);
                return;
            }

            if (_input != null)
            {
                // While the wardrobe is open the stick doesn't turn the view.
                if (_player == null || !_player.WardrobeMenu.IsOpen)
                {
                    PlayerInputFrame frame = _input.Current;
                    // Look y is subtracted, so the sign of Look.y decides whether the view tilts
                    // up or down; pitch is clamped to minPitch..maxPitch.
                    _yaw += frame.Look.x * lookSpeed;
                    _pitch = Mathf.Clamp(_pitch - frame.Look.y * lookSpeed, minPitch, maxPitch);
                    distance = Mathf.Clamp(distance - frame.Zoom * 0.8f, minDistance, maxDistance);
                    if (frame.Look.magnitude * lookSpeed > LookCounts)
                    {
                        _lastLookTime = Time.time;
                    }
                }
            }

            // Driving means seated in a pose other than Sitting, or sitting in a seat whose
            // Control is BoatPhysics.
            bool driving = _motor != null && _motor.IsSeated
                && (_motor.Pose != Vehicles.SeatPose.Sitting
                    || _motor.Seat?.Control is Vehicles.BoatPhysics);
            // While driving, the view eases round behind the vehicle once the player stops looking around.
            if (driving && Time.time - _lastLookTime > 0.8f)
            {
                _yaw = Mathf.LerpAngle(_yaw, target.eulerAngles.y,
                    1f - Mathf.Exp(-2.5f * Time.deltaTime));
            }
            SwingBehindOnWalk(driving);

            // Needs an open dialogue with an anchor, a closed wardrobe and an unseated player.
            bool talking = (_player == null || !_player.WardrobeMenu.IsOpen)
                && _player != null && _player.Dialogue.IsOpen && _player.Dialogue.Anchor != null
                && (_motor == null || !_motor.IsSeated);
            _talkBlend = Mathf.MoveTowards(_talkBlend, talking ? 1f : 0f, Time.deltaTime * 2.5f);

            if (talking)
            {
                Vector3 toNpc = _player.Dialogue.Anchor.position - target.position;
                toNpc.y = 0f;
                // Skipped when the speaker is within 0.2 m horizontally, where the direction to
                // them is not defined.
                if (toNpc.sqrMagnitude > 0.04f)
                {
                    float w = 1f - Mathf.Exp(-5f * Time.deltaTime);
                    // The view eases round toward the person, turned a little past them (more on narrow
                    // screens), and lowers.
                    float past = Mathf.Lerp(18f, 28f, Narrowness());
                    // The extra turn past the speaker goes from 18° on wide screens to 28° at full
                    // narrowness.
                    _yaw = Mathf.LerpAngle(_yaw, Quaternion.LookRotation(toNpc).eulerAngles.y + past, w);
                    // Target pitch is 14 on touch screens and 4 otherwise.
                    _pitch = Mathf.Lerp(_pitch, TouchControls.OnTouchScreen ? 14f : 4f, w);
                }
            }

            Apply(Time.deltaTime, snap: false);
        }

        /// <summary>
        /// The snap flag is needed because a dt of 0 gives the eases a weight of exactly 0, so
        /// nothing would move.
        /// </summary>
        private void Apply(float dt, bool snap)
        {
            if (ApplyWindowView())
            {
                NearCameraHide.UpdateAll(transform.position, target == null ? (Vector3?)null : _pivot);
                HideBodiesInFront();
                return;
            }

            Vector3 wantedPivot = target.position + pivotOffset;
            // A pivot jump of over 30 m snaps instead of sliding; comparing squared lengths avoids
            // a square root.
            if ((wantedPivot - _pivot).sqrMagnitude > 30f * 30f)
            {
                snap = true;
            }

            float nar = Narrowness();
            if (_talkBlend > 0f)
            {
                // Sideways shoulder offset of 0.95 on wide screens down to 0.1 at full narrowness,
                // dropped 0.7 on touch screens; it is turned by yaw and scaled by _talkBlend.
                Vector3 shoulder = new Vector3(Mathf.Lerp(0.95f, 0.1f, nar),
                    TouchControls.OnTouchScreen ? -0.7f : 0.1f, 0f);
                wantedPivot += Quaternion.Euler(0f, _yaw, 0f) * shoulder * _talkBlend;
            }

            _pivot = snap ? wantedPivot : Vector3.Lerp(_pivot, wantedPivot, 1f - Mathf.Exp(-followSharpness * dt));

            float orbitPitch = Mathf.Max(_pitch, minOrbitPitch);
            // A seat's CameraDistance sets the smallest distance used. While talking, the distance
            // blends toward 3.3–4.4 by narrowness: distance 6.5, nar 0 and blend 0.5 give 4.9.
            float standoff = _motor != null && _motor.Seat != null ? _motor.Seat.CameraDistance : 0f;
            float wantedDistance = Mathf.Lerp(Mathf.Max(distance, standoff), Mathf.Lerp(3.3f, 4.4f, nar), _talkBlend);

            // Too close for an orbit means "rise over their head".
            float wantedLift = LiftFor(orbitPitch, wantedDistance);
            // LiftFor returns an absolute pitch, turned here into extra degrees above orbitPitch:
            // orbit 15 with LiftFor 30 gives a tilt of 15.
            float wantedTilt = wantedLift > 0f && wantedLift > orbitPitch ? wantedLift - orbitPitch : 0f;
            _lift = snap ? wantedTilt : Mathf.Lerp(_lift, wantedTilt, 1f - Mathf.Exp(-6f * dt));

            Quaternion aim = Quaternion.Euler(orbitPitch + _lift, _yaw, 0f);
            // With no lift the view uses the player's pitch, even below minOrbitPitch; as the lift
            // reaches 10° the view blends fully into the raised orbit angle.
            Quaternion lookDir = Quaternion.Euler(
                Mathf.Lerp(_pitch, orbitPitch + _lift, Mathf.Clamp01(_lift / 10f)), _yaw, 0f);
            Vector3 direction = aim * Vector3.back;
            // ClearDistance never returns less than LookCounts, so the camera keeps at least 0.6
            // from the pivot.
            float clear = Mathf.Min(wantedDistance, ClearDistance(_pivot, direction, wantedDistance));

            // Pull in immediately for an obstacle; give back smoothly over ~0.25s.
            _currentDistance = snap || clear < _currentDistance
                ? clear : Mathf.Lerp(_currentDistance, clear, 1f - Mathf.Exp(-4f * dt));

            transform.SetPositionAndRotation(_pivot + direction * _currentDistance, lookDir);

            NearCameraHide.UpdateAll(transform.position, target == null ? (Vector3?)null : _pivot);
            HideBodiesInFront();

            // The player's own body is hidden while the camera is tucked inside it.
            HidePlayerWhenInside(_currentDistance < 0.95f && _lift < 20f);
        }

        /// <summary>
        /// Bodies between the camera and the player, and people right beside the camera, are hidden
        /// instead of blocking the shot. The renderer lists per body are cached
        /// (<see cref="_bodyRenderers"/>) so this stays cheap while run every frame.
        /// </summary>
        private void HideBodiesInFront()
        {
            // _bodiesNow is rebuilt each call, and the renderers in it are the only ones hidden
            // this frame.
            _bodiesNow.Clear();

            Vector3 from = transform.position;
            Vector3 toPivot = _pivot - from;
            // The cast stops LookCounts short of the pivot and skips very short gaps.
            float rayLength = toPivot.magnitude - LookCounts;
            if (target != null && rayLength > 0.1f)
            {
                // Seated, the cast would only find the vehicle the player is riding.
                if (_motor == null || !_motor.IsSeated)
                {
                    var hits = Physics.SphereCastNonAlloc(from, 0.25f, toPivot.normalized, _hits, rayLength,
                        -1, QueryTriggerInteraction.Ignore);
                    for (int i = 0; i < hits; i++)
                    {
                        Collect(_hits[i].collider, inTheWay: true);
                    }
                }
            }

            if (target != null)
            {
                // With inTheWay false, Collect takes only characters, so this hides people within
                // PersonNear of the camera.
                int near = Physics.OverlapSphereNonAlloc(from, PersonNear, _nearby, -1, QueryTriggerInteraction.Ignore);
                for (int i = 0; i < near; i++)
                {
                    Collect(_nearby[i], inTheWay: false);
                }
            }

            // Renderers hidden last frame and no longer wanted are shown first; those still wanted
            // are never turned back on between frames.
            foreach (var body in _hiddenBodies)
            {
                if (body != null && !_bodiesNow.Contains(body))
                {
                    body.forceRenderingOff = false;
                }
            }

            foreach (var body in _bodiesNow)
            {
                if (body != null)
                {
                    body.forceRenderingOff = true;
                }
            }

            _hiddenBodies.Clear();
            _hiddenBodies.AddRange(_bodiesNow);

            // The cache is simply rebuilt when it grows too large.
            if (_bodyRenderers.Count > 64)
            {
                _bodyRenderers.Clear();
            }
        }

        /// <summary>
        /// Finds the body that owns a hit: the character root for characters, or a non-big
        /// rigidbody when in the way. Bodies inside or above the target's hierarchy are skipped,
        /// such as a vehicle carrying the player. While talking, a character in the way stays
        /// visible.
        /// </summary>
        private void Collect(Collider hit, bool inTheWay)
        {
            if (hit == null)
            {
                return;
            }

            Transform owner = null;
            var npc = hit.GetComponentInParent<Characters.NpcCharacter>();
            if (npc != null && inTheWay && _talkBlend > 0f)
            {
                return;
            }

            if (npc != null)
            {
                owner = npc.transform;
            }
            else if (inTheWay && hit.attachedRigidbody != null && !IsBig(hit.attachedRigidbody))
            {
                owner = hit.attachedRigidbody.transform;
            }

            if (owner == null || owner.IsChildOf(target) || target.IsChildOf(owner))
            {
                return;
            }

            if (!_bodyRenderers.TryGetValue(owner, out var renderers))
            {
                renderers = owner.GetComponentsInChildren<Renderer>();
                _bodyRenderers[owner] = renderers;
            }

            foreach (var renderer in renderers)
            {
                // Several colliders of one owner can be hit, so duplicates are filtered before
                // adding.
                if (!_bodiesNow.Contains(renderer))
                {
                    _bodiesNow.Add(renderer);
                }
            }
        }

        /// <summary>
        /// Undoes every hide this camera applied: the player, near-camera objects and blocking
        /// bodies.
        /// </summary>
        private void OnDisable()
        {
            HidePlayerWhenInside(false);
            // Anything this camera hid shouldn't stay invisible once the camera stops.
            NearCameraHide.ShowAll();

            foreach (var body in _hiddenBodies)
            {
                if (body != null)
                {
                    body.forceRenderingOff = false;
                }
            }

            _hiddenBodies.Clear();
        }

        /// <summary>
        /// Ranges from nearClear on wide screens to nearClear + 2 at full narrowness.
        /// </summary>
        private float NearClear => Mathf.Lerp(nearClear, nearClear + 2f, Narrowness());

        /// <summary>
        /// Returns 0 when the wanted distance is already short or the given pitch leaves at least
        /// NearClear of room. Otherwise it tries pitches 15° apart until one is clear: from pitch
        /// 15 it tests 30, 45, 60 and 75, then gives up at maxPitch + 10 (80).
        /// </summary>
        private float LiftFor(float pitch, float wanted)
        {
            if (wanted <= NearClear
                || ClearDistance(_pivot, Quaternion.Euler(pitch, _yaw, 0f) * Vector3.back, wanted) >= NearClear)
            {
                return 0f;
            }

            for (float up = pitch + DefaultPitch; up < maxPitch + 10f; up += DefaultPitch)
            {
                if (ClearDistance(_pivot, Quaternion.Euler(up, _yaw, 0f) * Vector3.back, wanted) >= NearClear)
                {
                    return up;
                }
            }

            return maxPitch + 10f;
        }

        /// <summary>
        /// Turns the orbit to the first side that is clear enough not to need rising over the player;
        /// keeps the heading if none is.
        /// </summary>
        private void FaceClearSide()
        {
            // The pivot is reset to the target first, since after a teleport the smoothed one is
            // stale; sides are tested at the zoomed distance.
            if (target == null)
            {
                return;
            }

            _pivot = target.position + pivotOffset;
            float heading = _yaw;
            float pitch = Mathf.Max(_pitch, minOrbitPitch);
            foreach (float turn in ClearSideTurns)
            {
                _yaw = heading + turn;
                if (LiftFor(pitch, distance) <= 0f)
                {
                    return;
                }
            }

            _yaw = heading;
        }

        /// <summary>
        /// Ordered nearest first, alternating sides, ending with the opposite heading.
        /// </summary>
        private static readonly float[] ClearSideTurns = { 0f, 45f, -45f, 90f, -90f, 135f, -135f, 180f };

        /// <summary>
        /// A big body counts as a wall unless the player, or the player's seat, is inside its
        /// hierarchy, so the vehicle being ridden never pulls the camera in.
        /// </summary>
        private bool IsWall(Rigidbody body)
        {
            if (!IsBig(body) || target == null)
            {
                return false;
            }

            if (target.IsChildOf(body.transform))
            {
                return false;
            }

            var seat = _motor != null && _motor.IsSeated ? _motor.Seat : null;
            return seat == null || !seat.transform.IsChildOf(body.transform);
        }

        /// <summary>
        /// A body larger than <see cref="BigSize"/> on any side counts as a wall to the camera.
        /// Measured once from the renderer bounds, cached per body.
        /// </summary>
        private const float BigSize = 2.2f;
        /// <summary>
        /// A body without renderers keeps the default false and is not big.
        /// </summary>
        private bool IsBig(Rigidbody body)
        {
            if (_bigBodies.TryGetValue(body, out bool big))
            {
                return big;
            }

            var renderers = body.GetComponentsInChildren<Renderer>();
            if (renderers.Length > 0)
            {
                // The union of all child renderer bounds; a body counts as big when its largest
                // side exceeds BigSize.
                Bounds bounds = renderers[0].bounds;
                for (int i = 1; i < renderers.Length; i++)
                {
                    bounds.Encapsulate(renderers[i].bounds);
                }

                big = Mathf.Max(bounds.size.x, Mathf.Max(bounds.size.y, bounds.size.z)) > BigSize;
            }

            // The cache is cleared before adding once it holds over 256 bodies.
            if (_bigBodies.Count > 256)
            {
                _bigBodies.Clear();
            }

            _bigBodies[body] = big;
            return big;
        }

        /// <summary>
        /// Returns the nearest blocking hit distance along the cast, capped at maxDist and at least
        /// LookCounts.
        /// </summary>
        private float ClearDistance(Vector3 origin, Vector3 direction, float maxDist)
        {
            int hits = Physics.SphereCastNonAlloc(origin, collisionRadius, direction, _hits, maxDist,
                -1, QueryTriggerInteraction.Ignore);
            float clear = maxDist;
            for (int i = 0; i < hits; i++)
            {
                RaycastHit hit = _hits[i];
                Rigidbody body = hit.collider.attachedRigidbody;
                // Movable bodies don't pull the camera in, except other bodies while talking.
                if (body != null && !IsWall(body) && (_talkBlend < 0.5f || target == null || hit.transform.IsChildOf(target)))
                {
                    continue;
                }

                // Unity reports a distance of 0 for colliders already overlapping the start
                // sphere; these are skipped and do not collapse the distance.
                if (hit.distance > 0f)
                {
                    clear = Mathf.Min(clear, hit.distance);
                }
            }
            return Mathf.Max(clear, LookCounts);
        }
    }
}
