/*
 * Floats a rigidbody craft at a fixed water height and drives it from seat input. Init switches
 * gravity off and freezes pitch and roll on the body, and FixedUpdate does nothing until Init has
 * run. Drive stores throttle and steer. FixedUpdate rebuilds the whole velocity from them each
 * step, with a vertical term that pulls the hull toward the surface and downward raycasts that
 * stop the craft at shallows. Update drives only looks and sound: the engine loop, a spinning prop
 * and a swinging paddle.
 */
using DralaRia.Game.Controls;
using DralaRia.Game.PhysicsTools;
using DralaRia.Game.Sounds;
using UnityEngine;

namespace DralaRia.Game.Vehicles
{
    /// <summary>The floating craft: the oasis boat, the mine wagon. No doors, no
    /// wheels, no suspension — the hull rides at water level with steering
    /// stronger at speed instead, which is exactly how a rowboat behaves.</summary>
    [RequireComponent(typeof(Rigidbody))]
    public sealed class BoatPhysics : MonoBehaviour, ISeatControl
    {
        const float Shallow = 0.45f;

        /// <summary>
        /// Forward component of velocity, negative when going astern.
        /// </summary>
        public float Speed => _body == null ? 0f : Vector3.Dot(_body.GetVelocity(), transform.forward);
        public bool HasDriver => _hasDriver;

        Rigidbody _body;
        BoatTuning _tuning;
        float _surface;
        float _throttle;
        float _steer;
        bool _hasDriver;
        float _stroke;
        Transform _paddle;
        Quaternion _paddleRest;
        Transform _prop;
        SoundLibrary _sounds;
        LoopingSound _engine;

        public void Init(
            BoatTuning tuning,
            float surface,
            SoundLibrary sounds,
            Transform paddle = null,
            Transform prop = null)
        {
            _tuning = tuning;
            _surface = surface;
            _sounds = sounds;
            _body = GetComponent<Rigidbody>();
            _body.useGravity = false;
            // Only yaw stays free; FixedUpdate sets heading directly through MoveRotation.
            _body.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
            _body.interpolation = RigidbodyInterpolation.Interpolate;
            _body.SetDamping(0.4f, 3f);
            _paddle = paddle;
            if (paddle != null)
            {
                _paddleRest = paddle.localRotation;
            }
            _prop = prop;
            // Only craft that are neither paddled nor sailed get an engine loop, which starts
            // silent.
            if (!tuning.Paddled && !tuning.Sailed && sounds != null)
            {
                _engine = sounds.Attach("vehicle.engine.truck", gameObject);
                _engine?.Set(0f, 1f);
            }
        }

        public void Enter() => _hasDriver = true;

        public void Exit()
        {
            _hasDriver = false;
            _throttle = 0f;
            _steer = 0f;
            _engine?.Set(0f, 1f);
        }

        public void Drive(PlayerInputFrame frame, float dt)
        {
            _throttle = Mathf.Clamp(frame.MoveRaw.y, -1f, 1f);
            _steer = Mathf.Clamp(frame.MoveRaw.x, -1f, 1f);
        }

        public bool Jump() => false;

        // The surface is a still mirror of the sea, so bobbing is a slow sine
        // rather than a wind-driven noise — no storm, no ocean state.
        void FixedUpdate()
        {
            if (_body == null)
            {
                return;
            }
            float dt = Time.fixedDeltaTime;
            Vector3 velocity = _body.GetVelocity();
            Vector3 forward = transform.forward;
            float along = Vector3.Dot(velocity, forward);
            float across = Vector3.Dot(velocity, transform.right);

            // A 0.05 m sine bob whose phase shifts with world x, so craft at different x bob out
            // of step.
            float bob = Mathf.Sin(Time.time * 1.3f + transform.position.x * 0.2f) * 0.05f;
            // Vertical velocity is six times the height error. Example: a hull 0.1 m below its
            // resting height gets 0.6 m/s upward.
            float rise = (_surface - _tuning.Draft + bob - _body.position.y) * 6f;

            float driving = _hasDriver ? _throttle : 0f;
            // Reverse tops out at 35% of TopSpeed. Example: TopSpeed 5 at full reverse gives a
            // target of -1.75 m/s.
            float target = driving >= 0f ? driving * _tuning.TopSpeed : driving * _tuning.TopSpeed * 0.35f;
            along = Mathf.MoveTowards(
                along,
                target,
                (_hasDriver && Mathf.Abs(driving) > 0.05f ? _tuning.Acceleration : 1.2f) * dt);
            // Sideways drift bleeds off at 6 m/s² whatever the input.
            across = Mathf.MoveTowards(across, 0f, 6f * dt);

            // Run it aground and it stops on the spot instead of grinding.
            if (Aground(forward, along))
            {
                along = Mathf.Min(along, 0f);
            }
            // The astern probe gets the negated speed, so it only fires when moving backward.
            if (Aground(-forward, -along))
            {
                along = Mathf.Max(along, 0f);
            }
            _body.SetVelocity(forward * along + transform.right * across + Vector3.up * rise);

            float authority = _tuning.Paddled
                ? 1f
                : Mathf.Max(0.3f, Mathf.Clamp01(Mathf.Abs(along) / 3f));
            float yaw = (_hasDriver ? _steer : 0f)
                * _tuning.TurnRate
                * authority
                * (along < -0.1f ? -1f : 1f);
            _body.MoveRotation(Quaternion.Euler(0f, _body.rotation.eulerAngles.y + yaw * dt, 0f));

            float roll = -yaw * 0.08f;
            // The bow tilts up to 6 degrees at top speed when not paddled; going astern gives no
            // tilt.
            float pitch = -Mathf.Clamp(along / Mathf.Max(1f, _tuning.TopSpeed), 0f, 1f) * (_tuning.Paddled ? 0f : 6f);
            if (transform.childCount > 0)
            {
                // The first child is taken as the visual hull, so it leans without tilting the
                // body.
                Transform visual = transform.GetChild(0);
                visual.localRotation = Quaternion.Slerp(
                    visual.localRotation,
                    Quaternion.Euler(pitch, 0f, roll),
                    4f * dt);
            }
        }

        void Update()
        {
            float pitch = Mathf.Abs(Speed);
            if (_engine != null)
            {
                // The first value rises with throttle. The second is 0.9 at rest and 1.8 at
                // TopSpeed.
                _engine.Set(
                    _hasDriver ? 0.35f + 0.5f * Mathf.Abs(_throttle) : 0f,
                    0.9f + pitch / Mathf.Max(1f, _tuning.TopSpeed) * 0.9f);
            }

            if (_prop != null && _hasDriver)
            {
                _prop.Rotate(transform.forward, 1200f * _throttle * Time.deltaTime, Space.World);
            }

            if (_paddle == null)
            {
                return;
            }
            // One full stroke per throttle pull, the feather back while coasting,
            // so a paddle that never moves can never read as a paddled boat.
            bool driving = _hasDriver && (Mathf.Abs(_throttle) > 0.05f || Mathf.Abs(_steer) > 0.05f);
            if (driving)
            {
                float previous = Mathf.Sin(_stroke);
                _stroke += Time.deltaTime * 5f;
                // The sine changes sign twice per cycle, so a splash plays about every 0.63 s at 5
                // rad/s.
                if (Mathf.Sign(previous) != Mathf.Sign(Mathf.Sin(_stroke)))
                {
                    _sounds?.Play("player.swim", transform.position, 0.6f, 1f);
                }
            }
            // When idle the target angle is zero and the paddle eases back to rest. The phase is
            // kept, so strokes resume where they stopped.
            float angle = Mathf.Sin(_stroke) * (driving ? 35f : 0f);
            _paddle.localRotation = Quaternion.Slerp(
                _paddle.localRotation,
                _paddleRest * Quaternion.Euler(0f, angle * 0.4f, angle),
                8f * Time.deltaTime);
        }

        bool Aground(Vector3 direction, float speed)
        {
            // Near-still craft are never checked, so a grounded boat can still start off.
            if (speed <= 0.05f)
            {
                return false;
            }
            float ahead = FloorAt(_body.position + direction * 2.2f);
            // Water at least Shallow deep 2.2 m ahead counts as open, and so does no hit at all
            // (negative infinity).
            if (ahead <= _surface - Shallow)
            {
                return false;
            }
            // Aground only if the floor ahead is higher than under the hull. Example: surface 0,
            // floor -0.3 ahead and -1 below stops the craft, while flat shallows let it keep
            // moving.
            return ahead > FloorAt(_body.position) + 0.05f;
        }

        readonly RaycastHit[] _hits = new RaycastHit[8];

        float FloorAt(Vector3 at)
        {
            // The ray starts 2 m above the surface and reaches 4 m below it; at most 8 hits are
            // read.
            int count = Physics.RaycastNonAlloc(
                new Vector3(at.x, _surface + 2f, at.z),
                Vector3.down,
                _hits,
                6f,
                ~0,
                QueryTriggerInteraction.Ignore);
            float floor = float.NegativeInfinity;
            for (int i = 0; i < count; i++)
            {
                // Hits on bodies with a rigidbody are skipped, so only static geometry counts as
                // floor. The highest remaining hit wins.
                if (_hits[i].rigidbody == null)
                {
                    floor = Mathf.Max(floor, _hits[i].point.y);
                }
            }
            return floor;
        }
    }
}
