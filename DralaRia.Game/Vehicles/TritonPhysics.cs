using DralaRia.Game.Controls;
using DralaRia.Game.PhysicsTools;
using DralaRia.Game.Sounds;
using DralaRia.Game.World;
using UnityEngine;

namespace DralaRia.Game.Vehicles
{
    /// <summary>
    /// How the player drives her, picked from what she is doing rather than a menu (road, air, afloat, diving).
    /// </summary>
    [RequireComponent(typeof(Rigidbody))]
    public sealed class TritonPhysics : MonoBehaviour, ISeatControl
    {
        /// <summary>Her current drive. Wheels on the road, wings in the air, a keel on or under water.</summary>
        public enum Mode { Road, Air, Afloat, Diving }

        private const float DriveSpeed = 12f;
        private const float DriveFast = 20f;
        private const float DriveAcceleration = 9f;
        private const float TurnRate = 90f;

        private const float FlySpeed = 15f;
        private const float FlyFast = 26f;
        private const float FlyAcceleration = 9f;
        private const float ClimbSpeed = 6f;
        private const float DescendSpeed = 5f;
        private const float MaxHeight = 60f;

        private const float SailSpeed = 9f;
        private const float SailFast = 14f;
        private const float DiveSpeed = 3.5f;
        private const float Draft = 0.45f;          // how deep she sits below the surface

        private const float FloatDepth = 0.9f;
        private const float LeaveAbove = 1.2f;
        private const float LeaveBelow = 0.8f;

        private readonly RaycastHit[] _hits = new RaycastHit[8];
        private Rigidbody _body;
        private Sea _sea;
        private Seat _seat;
        private Transform _lean;
        private Transform[] _wheels;
        private Transform _wings;
        private Transform _prop;
        private Transform _lamps;
        private Light _beam;
        private SoundLibrary _sounds;
        private LoopingSound _engine;
        // How far she may go from the middle before being turned back. Unknown until the map is known, so it
        // starts with no limit.
        private float _range = float.MaxValue;

        private Mode _mode = Mode.Road;
        private bool _hasDriver;

        // What the driver is asking for this frame.
        private Vector2 _stick;
        private bool _up, _down, _fast;
        private bool _lightsOn;

        private float _yaw;
        private float _yawRate;
        private float _ground;       // how far she is from anything below her
        private float _fold;          // 0 wheels down, 1 swung over
        private readonly float[] _spin = new float[4];
        private float _wingsOut;
        // Coming up out of a dive with jump held, she waits for it to be let go before it can lift her off.
        private bool _waitForJump;

        /// <summary>Which way she is currently being driven.</summary>
        public Mode Current => _mode;

        /// <summary>Whether someone is actually at the wheel.</summary>
        public bool HasDriver => _hasDriver;

        /// <summary>
        /// Sets her up with the sea, how far she may fly, her sounds and the part of her that leans.
        /// </summary>
        public void Init(Sea sea, float range, SoundLibrary sounds, Transform lean)
        {
            _sea = sea;
            _range = range;
            _sounds = sounds;
            _lean = lean;
            _body = GetComponent<Rigidbody>();
            // Rotation is driven only through the yaw kept in _yaw, so physics must never tip her
            // over; MoveRotation in Turn is the one thing that turns her.
            _body.freezeRotation = true;
            _body.interpolation = RigidbodyInterpolation.Interpolate;
            // Yaw starts from however she was placed in the scene, so the first Turn does not snap
            // her to zero.
            _yaw = transform.eulerAngles.y;
            // The engine loop starts silent.
            _engine = sounds != null && sounds.Has("vehicle.engine.truck") ? sounds.Attach("vehicle.engine.truck", gameObject) : null;
            _engine?.Set(0f, 1f);
        }

        /// <summary>
        /// The tyres, the wings that fold out when she flies, the propeller behind her and her lights.
        /// </summary>
        public void Parts(Transform[] wheels, Transform wings, Transform prop, Transform lamps, Light beam)
        {
            _wheels = wheels;
            _wings = wings;
            _prop = prop;
            _lamps = lamps;
            _beam = beam;
            // Folded until she goes up.
            if (_wings != null) { _wings.localScale = new Vector3(0.05f, 1f, 1f); }
            // Lamps and beam start off, which matches _lightsOn starting false.
            ShowLights(false);
        }

        /// <summary>Takes the seat her driver sits in.</summary>
        public void UseSeat(Seat seat)
        {
            _seat = seat;
            // Her whole body is a sealed hull.
            _seat.Watertight = true;
        }

        /// <summary>Someone has climbed in; she can now be moved.</summary>
        public void Enter() => _hasDriver = true;

        /// <summary>The driver's controls for this frame.</summary>
        public void Drive(PlayerInputFrame frame, float dt)
        {
            _stick = frame.MoveRaw;
            _up = frame.JumpHeld;
            _down = frame.Crouch;
            _fast = frame.Sprint;
            // One press of the gadget toggles the lights; holding it does not keep flipping them,
            // as long as GadgetPressed is true for one frame only.
            if (frame.GadgetPressed)
            {
                _lightsOn = !_lightsOn;
            }
        }

        /// <summary>The last driver has climbed out.</summary>
        public void Exit()
        {
            _hasDriver = false;
            // Input is cleared on exit, so the last stick and buttons do not go on driving her
            // with nobody in.
            _stick = Vector2.zero;
            _up = _down = _fast = false;
        }

        /// <summary>She always takes the jump.</summary>
        public bool Jump() => true;

        // ------------------------------------------------------------------
        // Which mode she is in follows her height, the water and what is
        // below her.
        // ------------------------------------------------------------------

        private void FixedUpdate()
        {
            if (_body == null) return;
            float dt = Time.fixedDeltaTime;

            // Ground is measured first each step, because both ChooseMode and the seat rule read
            // it.
            _ground = MeasureGround();
            Vector3 position = _body.position;
            // Despite its name, below is her height minus her distance to the ground, which is
            // roughly the ground's height. Out at sea this is the sea floor, so deepEnough means
            // the floor lies more than FloatDepth under the surface.
            float below = position.y - _ground;
            bool sea = _sea != null && _sea.Contains(position);
            // Off the sea the surface is negative infinity, so every comparison against it fails
            // and no water mode can be chosen.
            float surface = sea ? _sea.SurfaceY : float.NegativeInfinity;
            bool deepEnough = sea && below < surface - FloatDepth;

            ChooseMode(position, surface, deepEnough, sea);

            // The driver cannot climb out high in the air or deep under water.
            if (_seat != null)
            {
                // Held at more than LeaveBelow, 0.8 m, under the surface. In the air the limit is
                // LeaveAbove, 1.2 m above the ground. The prompt key names whichever of the two
                // applies.
                bool drownedDriver = _mode == Mode.Diving && surface - position.y > LeaveBelow;
                _seat.Held = _hasDriver && (_mode == Mode.Air && _ground > LeaveAbove || drownedDriver);
                _seat.HeldPromptKey = drownedDriver ? "prompt.surface_to_leave" : "prompt.land_to_leave";
            }

            switch (_mode)
            {
                case Mode.Road: Road(dt); break;
                case Mode.Air: Fly(dt); break;
                case Mode.Afloat: Float(dt, surface); break;
                default: Dive(dt, surface); break;
            }
            // Turning runs in every mode after the mode's own movement, so steering works on land,
            // in the air and in water alike.
            Turn(dt);
        }

        private void ChooseMode(Vector3 position, float surface, bool deepEnough, bool sea)
        {
            Mode before = _mode;
            // The surfacing lock is lifted as soon as jump is let go, even on the same step it was
            // set.
            if (!_up) _waitForJump = false;
            // Holding jump takes her up, unless it is still held from coming out of a dive.
            bool flying = _hasDriver && _up && !_waitForJump;
            bool diving = _hasDriver && _down;

            switch (_mode)
            {
                case Mode.Road:
                    if (flying) _mode = Mode.Air;
                    else if (deepEnough && position.y < surface - 0.225f) _mode = Mode.Afloat;
                    break;
                case Mode.Air:
                    // From the air she lands on water once she is within 0.1 m of her floating
                    // height, surface − 0.45. For example, with the surface at 0 she goes afloat
                    // at y ≤ −0.35.
                    if (deepEnough && position.y <= surface - Draft + 0.1f && !flying) _mode = Mode.Afloat;
                    else if (_ground < 0.15f && !flying) _mode = Mode.Road;
                    break;
                case Mode.Afloat:
                    if (flying) _mode = Mode.Air;
                    else if (!deepEnough) _mode = Mode.Road;
                    else if (diving) _mode = Mode.Diving;
                    break;
                default:
                    // A dive ends straight on the road if she leaves the sea's area.
                    if (!sea) _mode = Mode.Road;
                    else if (!diving && position.y >= surface - Draft - 0.05f) _mode = Mode.Afloat;
                    break;
            }

            if (_mode == before) return;
            // Surfacing with jump still held must not lift her straight off the water.
            if (before == Mode.Diving && _up) _waitForJump = true;
            // Down below there is nothing to see without them.
            if (_mode == Mode.Diving) _lightsOn = true;
            if (_mode == Mode.Afloat || _mode == Mode.Diving) _sounds?.Play("player.swim", position, 0.8f, 1f);
        }

        // On her wheels she is a car, with her own weight.
        private void Road(float dt)
        {
            _body.useGravity = true;
            Vector3 velocity = PhysicsCompat.GetVelocity(_body);
            Vector3 forward = Heading;
            Vector3 side = Quaternion.Euler(0f, _yaw, 0f) * Vector3.right;

            float along = Vector3.Dot(velocity, forward);
            float across = Vector3.Dot(velocity, side);

            float stick = _hasDriver ? _stick.y : 0f;
            // Reversing is capped at 40% of DriveSpeed, 4.8 m/s; sprint only speeds her forward.
            float wanted = stick >= 0 ? stick * (_fast ? DriveFast : DriveSpeed) : stick * DriveSpeed * 0.4f;
            // With the stick idle she coasts down at 6 m/s² instead of the 9 m/s² she has under
            // throttle.
            along = Mathf.MoveTowards(along, wanted, (Mathf.Abs(stick) > 0.05f ? DriveAcceleration : 6f) * dt);
            // Grips as she would, so a slide does not take her away.
            across = Mathf.MoveTowards(across, 0f, 10f * dt);

            // Vertical speed is left to gravity unless a step pushes her up.
            float fall = velocity.y;
            // Driving into a low step she can clear: lift her up it.
            if (Mathf.Abs(stick) > 0.1f && _ground < 0.3f && Blocked(forward * Mathf.Sign(along + stick * 0.1f)))
            {
                fall = Mathf.Max(fall, 2.5f);
            }

            // Velocity is rebuilt from her own axes each step, so any sideways slide in world
            // space is lost to the grip above.
            PhysicsCompat.SetVelocity(_body, forward * along + side * across + Vector3.up * fall);
        }

        private void Fly(float dt)
        {
            _body.useGravity = false;
            float climb = _hasDriver
                ? (_up ? ClimbSpeed : _down ? -DescendSpeed : 0f)
                : -2.5f;
            // No climbing above the ceiling.
            if (_ground > MaxHeight && climb > 0f) climb = 0f;

            float speed = _fast ? FlyFast : FlySpeed;
            Vector3 wanted = Heading * ((_hasDriver ? _stick.y : 0f) * speed);
            wanted.y = climb;

            Vector3 position = _body.position;
            // Past the range on an axis while still heading outward, that axis is set to 3 m/s
            // back toward the middle. Heading inward is left alone.
            if (Mathf.Abs(position.x) > _range && wanted.x * position.x >= 0f) wanted.x = -Mathf.Sign(position.x) * 3f;
            if (Mathf.Abs(position.z) > _range && wanted.z * position.z >= 0f) wanted.z = -Mathf.Sign(position.z) * 3f;

            Steer(wanted, FlyAcceleration, dt);
        }

        private void Float(float dt, float surface)
        {
            _body.useGravity = false;
            // Nobody sails on a perfectly still pond.
            float swell = Mathf.Sin(Time.time * 1.3f + _body.position.x * 0.2f) * 0.05f;

            Vector3 wanted = Heading * ((_hasDriver ? _stick.y : 0f) * (_fast ? SailFast : SailSpeed));
            // A spring toward her floating height: being 0.1 m too low asks for 0.4 m/s upward.
            wanted.y = (surface - Draft + swell - _body.position.y) * 4f;
            Steer(wanted, 6f, dt);
        }

        private void Dive(float dt, float surface)
        {
            _body.useGravity = false;
            Vector3 wanted = Heading * ((_hasDriver ? _stick.y : 0f) * (_fast ? SailFast : SailSpeed));
            // An empty vehicle drifts up at 1.5 m/s, which in the end surfaces her.
            wanted.y = _hasDriver ? (_up ? DiveSpeed : _down ? -DiveSpeed : 0f) : 1.5f;
            // Nose to the surface as far as she can reach without quite breaking it.
            if (wanted.y > 0f && _body.position.y > surface - Draft - 0.3f && !_up) wanted.y = 0.4f;
            Steer(wanted, 5f, dt);
        }

        private void Steer(Vector3 target, float acceleration, float dt)
        {
            // The change is capped at acceleration·dt each step, horizontally by length and
            // vertically on its own. For example, at 9 m/s² and a 0.02 s step that is 0.18 m/s per
            // step.
            Vector3 delta = target - PhysicsCompat.GetVelocity(_body);
            Vector3 accel = Vector3.ClampMagnitude(new Vector3(delta.x, 0f, delta.z), acceleration * dt);
            float vertical = Mathf.Clamp(delta.y, -acceleration * dt, acceleration * dt);
            _body.AddForce(new Vector3(accel.x, vertical, accel.z), ForceMode.VelocityChange);
        }

        private void Turn(float dt)
        {
            float wanted = (_hasDriver ? _stick.x : 0f) * TurnRate;
            // On the road she turns less when slow, and the other way when reversing.
            if (_mode == Mode.Road)
            {
                float speed = Vector3.Dot(PhysicsCompat.GetVelocity(_body), Heading);
                // On the road, turning scales with speed / 4, kept between 0.35 and 1, so full
                // turning comes at 4 m/s. The sign flips once she is reversing faster than 0.2
                // m/s.
                wanted *= Mathf.Clamp(Mathf.Abs(speed) / 4f, 0.35f, 1f) * (speed < -0.2f ? -1f : 1f);
            }
            // The turn rate moves toward its target by at most 240°/s², so turning eases in and
            // out.
            _yawRate = Mathf.MoveTowards(_yawRate, wanted, 240f * dt);
            _yaw += _yawRate * dt;
            _body.MoveRotation(Quaternion.Euler(0f, _yaw, 0f));
        }

        /// <summary>Which way she is pointed, which is not always where she is travelling.</summary>
        private Vector3 Heading => Quaternion.Euler(0f, _yaw, 0f) * Vector3.forward;

        private void Update()
        {
            float dt = Time.deltaTime;
            // Her velocity in her own frame: z is forward, x is sideways.
            Vector3 velocity = Quaternion.Inverse(Quaternion.Euler(0f, _yaw, 0f)) * PhysicsCompat.GetVelocity(_body);

            // The fold takes about 0.67 s. Even-numbered wheels fold to −90° and odd ones to +90°,
            // the value of TurnRate.
            _fold = Mathf.MoveTowards(_fold, _mode == Mode.Road ? 0f : 1f, dt * 1.5f);
            if (_wheels != null)
            {
                for (int i = 0; i < _wheels.Length; i++)
                {
                    if (_wheels[i] == null) continue;
                    _wheels[i].localRotation = Quaternion.Euler(
                        _mode == Mode.Road ? WheelSpin(i, velocity.z, dt) : 0f,
                        0f,
                        (i % 2 == 0 ? -90f : TurnRate) * _fold);
                }
            }

            _wingsOut = Mathf.MoveTowards(_wingsOut, _mode == Mode.Air ? 1f : 0f, dt * 1.8f);
            if (_wings != null) _wings.localScale = new Vector3(Mathf.Lerp(0.05f, 1f, _wingsOut), 1f, 1f);

            bool onWater = _mode == Mode.Afloat || _mode == Mode.Diving;
            // The propeller idles at 200°/s on or under water, up to 1100°/s at full stick.
            if (_prop != null && onWater) _prop.Rotate(0f, 0f, (200f + 900f * Mathf.Abs(_hasDriver ? _stick.y : 0f)) * dt, Space.Self);

            // A dive keeps the lights on even without a driver.
            ShowLights(_lightsOn && (_hasDriver || _mode == Mode.Diving));

            // The whole body rolls and pitches the way she is being driven, so it reads as
            // movement rather than a part sliding around.
            if (_lean != null)
            {
                float pitch = 0f, roll = 0f;
                if (_mode == Mode.Air)
                {
                    // Leans less close to the ground.
                    float lift = Mathf.Min(1f, _ground);
                    pitch = Mathf.Clamp(velocity.z * 0.7f, -10f, SailFast) * lift;
                    roll = Mathf.Clamp(-_yawRate * 0.15f - velocity.x * 0.8f, -18f, 18f) * lift;
                }
                else if (_mode == Mode.Afloat)
                {
                    pitch = -Mathf.Clamp01(velocity.z / SailFast) * 5f;
                    roll = -_yawRate * 0.05f;
                }
                else if (_mode == Mode.Diving)
                {
                    pitch = Mathf.Clamp(-velocity.y * 6f, -20f, DriveFast);
                    roll = -_yawRate * 0.08f;
                }
                _lean.localRotation = Quaternion.Slerp(_lean.localRotation, Quaternion.Euler(pitch, 0f, roll), 1f - Mathf.Exp(-3f * dt));
            }

            // Louder with the throttle, higher with the speed.
            float speed = PhysicsCompat.GetVelocity(_body).magnitude;
            // Pitch is 0.85 on the surface and 0.6 under water, plus 0.8 at FlyFast, 26 m/s.
            _engine?.Set(_hasDriver ? 0.3f + 0.4f * Mathf.Abs(_stick.y) : 0f, (_mode == Mode.Diving ? 0.6f : 0.85f) + speed / FlyFast * 0.8f);
        }

        /// <summary>
        /// Rolls one wheel on by how far she has moved.
        /// </summary>
        private float WheelSpin(int i, float speed, float dt)
        {
            if (i >= _spin.Length) return 0f;
            // The wheel radius is taken as 0.32 m. Degrees rolled = distance / radius in radians.
            _spin[i] = (_spin[i] + speed / 0.32f * Mathf.Rad2Deg * dt) % 360f;
            return _spin[i];
        }

        private void ShowLights(bool on)
        {
            if (_lamps != null && _lamps.gameObject.activeSelf != on) _lamps.gameObject.SetActive(on);
            if (_beam != null) _beam.enabled = on;
        }

        /// <summary>How far the ground is from her, which is what decides whether she is still driving like a car.</summary>
        private float MeasureGround()
        {
            // The ray starts 0.5 m up so it does not begin inside the ground; the 0.5 is taken off
            // again on return. It reaches 300 m, and nothing hit means 299.5.
            int hits = Physics.RaycastNonAlloc(_body.position + Vector3.up * 0.5f, Vector3.down, _hits, 300f, ~0, QueryTriggerInteraction.Ignore);
            float nearest = 300f;
            for (int i = 0; i < hits; i++)
            {
                if (_hits[i].rigidbody == _body) continue;
                nearest = Mathf.Min(nearest, _hits[i].distance);
            }
            return nearest - 0.5f;
        }

        /// <summary>Something ahead at her wheels but clear at her bonnet: a step she can climb.</summary>
        private bool Blocked(Vector3 direction)
        {
            Vector3 wheels = _body.position + Vector3.up * 0.15f;
            Vector3 bonnet = _body.position + Vector3.up * 0.6f;
            // Both rays reach 2.4 m. A step counts if it is hit at 0.15 m but not at 0.6 m.
            return Hit(wheels, direction, 2.4f) && !Hit(bonnet, direction, 2.4f);
        }

        private bool Hit(Vector3 from, Vector3 direction, float distance)
        {
            int count = Physics.RaycastNonAlloc(from, direction, _hits, distance, ~0, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < count; i++)
            {
                // Only static colliders count, so other rigidbodies such as props or vehicles are
                // never climbed.
                if (_hits[i].rigidbody == _body || _hits[i].rigidbody != null) continue;
                return true;
            }
            return false;
        }
    }
}
