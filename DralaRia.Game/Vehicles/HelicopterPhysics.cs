using DralaRia.Game.Controls;
using DralaRia.Game.PhysicsTools;
using DralaRia.Game.Sounds;
using UnityEngine;

namespace DralaRia.Game.Vehicles;

/// <summary>
/// The helicopter's own flight: spool-up, lift, climbing, steering, and the rotors, lights and
/// sound that go with it.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public sealed class HelicopterPhysics : MonoBehaviour, ISeatControl
{
    /// <summary>
    /// Lift, gadgets and crashes all switch on at this rpm, so changing it here alone would split
    /// those thresholds apart.
    /// </summary>
    private const float LiftAt = 0.85f;
    private const float AutolandSpeed = 2.5f;
    private const float RotorDegreesPerSecond = 1300f;
    /// <summary>
    /// Above this altitude the seat is held, so the rider cannot get out in midair.
    /// </summary>
    private const float LeaveBelow = 1.2f;
    public bool Jump() => true;

    private FlightTuning _tuning = new();
    private float _range = float.MaxValue;
    private Rigidbody _body;
    private Transform _lean;
    private Transform _rotor;
    private Transform _tailRotor;
    private Renderer[] _beacons;
    private Material _beaconOn;
    private Material _beaconOff;
    private Light _searchlight;
    private Renderer[] _searchLens;
    private Material _lensOn;
    private Material _lensOff;
    private SoundLibrary _sounds;
    private LoopingSound _rotorSound;
    private float _lowestY;
    private Seat _seat;
    private bool _hasPilot;
    private Vector2 _stick;
    private bool _up;
    private bool _down;
    private bool _fast;
    private float _rpm;
    private float _yaw;
    private float _yawRate;
    private float _altitude;
    private float _rotorAngle;
    private float _tailAngle;
    private bool _lensLit = true;
    private bool _beaconLit;
    private readonly RaycastHit[] _hits = new RaycastHit[8];

    public float Rpm => _rpm;
    public bool HasPilot => _hasPilot;
    public float Altitude => _altitude;
    public Rigidbody Body => _body;

    /// <summary>
    /// A multiplier on how fast the aircraft goes, set by its gadgets, such as the backpack's
    /// burst. 1 is plain.
    /// </summary>
    public float SpeedBoost { get; set; } = 1f;

    /// <summary>Raised when the rider presses the gadget button.</summary>
    public event System.Action Gadget;

    /// <summary>Visibly flying, for the parts that fold down then.</summary>
    public bool Working => _hasPilot && _rpm >= LiftAt && (_up || _stick.sqrMagnitude > 0.04f);

    public void Tune(FlightTuning tuning)
    {
        _tuning = tuning ?? new FlightTuning();
    }

    /// <summary>
    /// <paramref name="range"/> is how far from the world's centre, along each axis, it may go
    /// before it is turned back.
    /// </summary>
    public void Init(SoundLibrary sounds, Transform lean, Transform rotor, Transform tailRotor,
        Renderer[] beacons, Material beaconOn, Material beaconOff,
        Light searchlight, Renderer[] searchLens, Material lensOn, Material lensOff, float lowestY, float range)
    {
        _range = range;
        _body = GetComponent<Rigidbody>();
        // Rotation is frozen because yaw is driven only through MoveRotation and the visible tilt
        // only through _lean.
        _body.freezeRotation = true;
        _body.interpolation = RigidbodyInterpolation.Interpolate;
        _sounds = sounds;
        _lean = lean;
        _rotor = rotor;
        _tailRotor = tailRotor;
        _beacons = beacons;
        _beaconOn = beaconOn;
        _beaconOff = beaconOff;
        _searchlight = searchlight;
        _searchLens = searchLens;
        _lensOn = lensOn;
        _lensOff = lensOff;
        _lowestY = lowestY;
        _yaw = transform.eulerAngles.y;
        // No looping sound when the key is missing or null, and Update tolerates that.
        _rotorSound = sounds != null && _tuning.LoopSound != null && sounds.Has(_tuning.LoopSound)
            ? sounds.Attach(_tuning.LoopSound, gameObject)
            : null;
        // Paint only acts when the state changes. _lensLit starts true so that this first call
        // really paints the lenses off.
        Paint(_beacons, false, ref _beaconLit, _beaconOn, _beaconOff);
        Paint(_searchLens, false, ref _lensLit, _lensOn, _lensOff);
    }

    public void UseSeat(Seat seat)
    {
        _seat = seat;
    }

    public void Enter()
    {
        _hasPilot = true;
        if (_rpm < 0.5f && _tuning.StartSound != null)
        {
            _sounds?.Play(_tuning.StartSound, transform.position, 1f, 1f);
        }
    }

    public void Drive(PlayerInputFrame frame, float dt)
    {
        _stick = frame.MoveRaw;
        _up = frame.JumpHeld;
        _down = frame.Crouch;
        _fast = frame.Sprint;
        if (frame.GadgetPressed)
        {
            Gadget?.Invoke();
        }
    }

    public void Exit()
    {
        _hasPilot = false;
        _stick = Vector2.zero;
        _up = _down = _fast = false;
    }

    /// <summary>
    /// The grounded reset: put it where it is asked to be, sitting still, engine off, level.
    /// </summary>
    public void Park(Vector3 position, Quaternion rotation)
    {
        _rpm = 0f;
        _yaw = rotation.eulerAngles.y;
        _yawRate = 0f;
        _stick = Vector2.zero;
        _up = _down = _fast = false;
        // Back to plain speed.
        SpeedBoost = 1f;
        transform.SetPositionAndRotation(position, rotation);
        _body.position = position;
        _body.rotation = rotation;
        if (!_body.isKinematic)
        {
            _body.SetVelocity(Vector3.zero);
            _body.angularVelocity = Vector3.zero;
        }

        if (_lean != null)
        {
            _lean.localRotation = Quaternion.identity;
        }
    }

    private void FixedUpdate()
    {
        var dt = Time.fixedDeltaTime;
        _altitude = MeasureAltitude();
        var onPad = _altitude < 0.2f;
        if (_seat != null)
        {
            _seat.Held = _hasPilot && _altitude > LeaveBelow;
        }

        // An unpiloted craft in the air keeps its engine up so it can autoland, and spools down
        // only once it is on the pad.
        var target = _hasPilot || !onPad ? 1f : 0f;
        _rpm = Mathf.MoveTowards(_rpm, target, dt / (target > _rpm ? _tuning.SpoolUpSeconds : _tuning.SpoolDownSeconds));

        var lifted = _rpm >= LiftAt;
        // Below lift rpm, gravity and the physics engine move it alone. Above it, gravity is off
        // and velocity is steered directly.
        _body.useGravity = !lifted;
        if (!lifted)
        {
            _yawRate = 0f;
            return;
        }

        // With nobody aboard it comes back down on its own.
        var climb = _hasPilot ? (_up ? _tuning.ClimbSpeed : _down ? -_tuning.DescendSpeed : 0f) : -AutolandSpeed;
        // The ceiling.
        if (_altitude > _tuning.MaxHeight && climb > 0f)
        {
            climb = 0f;
        }
        // Never below the lowest height.
        if (transform.position.y < _lowestY && climb < 0f)
        {
            // Below _lowestY, a descent is turned into a slow climb.
            climb = 0.5f;
        }

        if (onPad && climb < 0f)
        {
            // On the pad, any descent is capped at a gentle -0.5.
            climb = -0.5f;
        }

        // Pushing forward close to the ground lifts it off.
        if (_hasPilot && climb == 0f && _altitude < 2f && _stick.y > 0.3f)
        {
            climb = _tuning.ClimbSpeed * 0.6f;
        }

        var level = Quaternion.Euler(0f, _yaw, 0f) * Vector3.forward;
        var maximum = (_fast ? _tuning.FastSpeed : _tuning.CruiseSpeed) * SpeedBoost;
        var flying = _altitude > 0.4f;
        // Below 0.4 altitude there is no forward drive; only the ground lift-off rule above gets
        // it moving.
        var desired = flying ? level * (_stick.y * maximum) : Vector3.zero;
        desired.y = climb;

        // Past the range on an axis it is turned back. Heading back in still works.
        var roaming = _body.position;
        // The speed is only reversed when it points outwards or is zero, so speed heading back
        // inside is left alone.
        if (Mathf.Abs(roaming.x) > _range && desired.x * roaming.x >= 0f)
        {
            desired.x = -Mathf.Sign(roaming.x) * 3f;
        }

        if (Mathf.Abs(roaming.z) > _range && desired.z * roaming.z >= 0f)
        {
            desired.z = -Mathf.Sign(roaming.z) * 3f;
        }
        var current = _body.GetVelocity();
        var delta = desired - current;
        // This is velocity change per step capped at Acceleration·dt: with 8 and 0.02 s, 0.16 per
        // step. The horizontal and vertical caps are separate.
        var horizontal = Vector3.ClampMagnitude(new Vector3(delta.x, 0f, delta.z), _tuning.Acceleration * dt);
        var vertical = Mathf.Clamp(delta.y, -_tuning.Acceleration * dt, _tuning.Acceleration * dt);
        _body.AddForce(new Vector3(horizontal.x, vertical, horizontal.z), ForceMode.VelocityChange);

        // Turning is half as fast close to the ground.
        var turn = (flying ? 1f : 0.5f) * _stick.x * _tuning.TurnSpeed;
        // Yaw rate changes by at most 240 deg/s², so turns ease in and out.
        _yawRate = Mathf.MoveTowards(_yawRate, turn, 240f * dt);
        _yaw += _yawRate * dt;
        _body.MoveRotation(Quaternion.Euler(0f, _yaw, 0f));
    }

    private void Update()
    {
        var dt = Time.deltaTime;
        _rotorAngle = (_rotorAngle + _rpm * RotorDegreesPerSecond * dt) % 360f;
        _tailAngle = (_tailAngle + _rpm * RotorDegreesPerSecond * 2.3f * dt) % 360f;
        if (_rotor != null)
        {
            _rotor.localRotation = Quaternion.Euler(0f, _rotorAngle, 0f);
        }

        if (_tailRotor != null)
        {
            _tailRotor.localRotation = Quaternion.Euler(_tailAngle, 0f, 0f);
        }

        if (_lean != null)
        {
            var local = Quaternion.Inverse(Quaternion.Euler(0f, _yaw, 0f)) * _body.GetVelocity();
            // Nose down when going forward, banked into a turn.
            var pitch = Mathf.Clamp(local.z * 0.9f, -12f, 16f);
            var roll = Mathf.Clamp(-_yawRate * 0.15f - local.x * 0.8f, -18f, 18f);
            // The tilt fades in over the first unit of altitude, so it sits flat on the ground.
            var wanted = Quaternion.Euler(pitch * Mathf.Min(1f, _altitude), 0f, roll * Mathf.Min(1f, _altitude));
            _lean.localRotation = Quaternion.Slerp(_lean.localRotation, wanted, 1f - Mathf.Exp(-3f * dt));
        }

        var speed = Mathf.Clamp01(_body.GetVelocity().magnitude / _tuning.FastSpeed);
        _rotorSound?.Set(
            Mathf.Clamp01(_rpm * 1.2f),
            0.55f + _rpm * 0.45f + speed * 0.15f + (_up ? 0.08f : 0f));

        // The beacons flash while the engine turns.
        var flashing = _rpm > 0.05f && Time.time % 1.1f < 0.12f;
        Paint(_beacons, flashing, ref _beaconLit, _beaconOn, _beaconOff);

        var lit = _hasPilot && _altitude > 2f;
        if (_searchlight != null)
        {
            _searchlight.enabled = lit;
        }

        Paint(_searchLens, lit, ref _lensLit, _lensOn, _lensOff);
    }

    /// <summary>Straight down, so it knows when it has come in to land. Ignores itself.</summary>
    private float MeasureAltitude()
    {
        // The ray starts 0.5 above the body so it is not already inside the ground, and that 0.5
        // is taken back off at the end. If nothing is hit, the result is 299.5.
        var count = Physics.RaycastNonAlloc(_body.position + Vector3.up * 0.5f, Vector3.down, _hits, 300f, ~0, QueryTriggerInteraction.Ignore);
        var closest = 300f;
        for (var i = 0; i < count; i++)
        {
            if (_hits[i].rigidbody != _body)
            {
                closest = Mathf.Min(closest, _hits[i].distance);
            }
        }

        return closest - 0.5f;
    }

    /// <summary>
    /// Puts the lit or unlit material into every slot of each renderer's shared materials, only
    /// when the state changes.
    /// </summary>
    private static void Paint(Renderer[] group, bool lit, ref bool current, Material on, Material off)
    {
        if (lit == current)
        {
            return;
        }

        current = lit;
        if (group == null) return;
        foreach (var lamp in group)
        {
            if (lamp == null) continue;
            var slots = lamp.sharedMaterials;
            for (var i = 0; i < slots.Length; i++)
            {
                slots[i] = lit ? on : off;
            }
            // The array has to be assigned back; changing the copy alone does not touch the
            // renderer.
            lamp.sharedMaterials = slots;
        }
    }
}
