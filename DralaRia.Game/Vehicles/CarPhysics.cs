using DralaRia.Game.Controls;
using DralaRia.Game.Interaction;
using DralaRia.Game.PhysicsTools;
using UnityEngine;

namespace DralaRia.Game.Vehicles
{
    /// <summary>How a land vehicle drives — the one part every kind shares.</summary>
    public struct CarTuning
    {
        public float TopSpeed;      // m/s
        public float BoostSpeed;
        public float ReverseSpeed;
        public float Acceleration;
        public float Braking;
        public float Wheelbase;
        public float RearAxle;
        public float MaxSteerDegrees;
        public float Grip;
        public float HopSpeed;

        public static CarTuning Car(float length) => new CarTuning
        {
            TopSpeed = 16f,
            BoostSpeed = 26f,
            ReverseSpeed = 6f,
            Acceleration = 10f,
            Braking = 16f,
            Wheelbase = length * 0.6f,
            RearAxle = length * 0.3f,
            MaxSteerDegrees = 34f,
            Grip = 13f
        };

        /// <summary>Slower than a car, but it turns tighter and it can hop.</summary>
        public static CarTuning Horse => new CarTuning
        {
            TopSpeed = 7f,
            BoostSpeed = 13f,
            ReverseSpeed = 2f,
            Acceleration = 8f,
            Braking = 12f,
            Wheelbase = 1.3f,
            RearAxle = 0.45f,
            MaxSteerDegrees = 50f,
            Grip = 12f,
            HopSpeed = 5.5f
        };

        /// <summary>A light motorised ride: nimble, and it can hop.</summary>
        public static CarTuning Scooter => new CarTuning
        {
            TopSpeed = 10f,
            BoostSpeed = 15f,
            ReverseSpeed = 2.5f,
            Acceleration = 9f,
            Braking = 12f,
            Wheelbase = 1.2f,
            RearAxle = 0.6f,
            MaxSteerDegrees = 38f,
            Grip = 11f,
            HopSpeed = 5.2f
        };

        /// <summary>Slow for anywhere, agile for its weight: the desert ride.</summary>
        public static CarTuning Camel => new CarTuning
        {
            TopSpeed = 4.5f,
            BoostSpeed = 10f,
            ReverseSpeed = 1.5f,
            Acceleration = 5f,
            Braking = 10f,
            Wheelbase = 1.05f,
            RearAxle = 0.55f,
            MaxSteerDegrees = 45f,
            Grip = 10f
        };

        /// <summary>Drawn by an animal: the long wheelbase makes it turn wide.</summary>
        public static CarTuning Chariot => new CarTuning
        {
            TopSpeed = 8f,
            BoostSpeed = 15f,
            ReverseSpeed = 2f,
            Acceleration = 7f,
            Braking = 11f,
            Wheelbase = 2.4f,
            RearAxle = 1.4f,
            MaxSteerDegrees = 36f,
            Grip = 11f
        };
    }

    /// <summary>
    /// Every land vehicle's body: drives a rigidbody on the ground, steers it,
    /// hops, and never lets it go upside down.
    /// </summary>
    [RequireComponent(typeof(Rigidbody))]
    public sealed class CarPhysics : MonoBehaviour, ISeatControl
    {
        bool _grounded = true;

        public Rigidbody Body => _body;
        public CarTuning Tuning => _tuning;
        public float ForwardSpeed => Vector3.Dot(_body.GetVelocity(), Forward);
        public Vector3 Forward =>
            Vector3.ProjectOnPlane(_body.rotation * Vector3.forward, Vector3.up).normalized;
        public Vector3 RearAxlePosition => _body.position - Forward * _tuning.RearAxle;

        public void Configure(CarTuning tuning) => _tuning = tuning;

        public event System.Action HornPressed;
        public bool HasDriver => _hasDriver;
        public float Throttle => _throttle;
        public bool Boosting => _boost && _hasDriver;

        /// <summary>True while the vehicle is carried by something beneath it.</summary>
        public bool IsGrounded => _grounded;
        public float SteerAngle => _steer;

        /// <summary>How much the vehicle is skidding sideways right now, in m/s,
        /// for the audio to hang a squeal off.</summary>
        public float SideSlip
        {
            get
            {
                if (_body == null)
                {
                    return 0f;
                }
                return Mathf.Abs(Vector3.Dot(_body.GetVelocity(), Vector3.Cross(Vector3.up, Forward)));
            }
        }

        /// <summary>Throttle and steer, both in [-1, 1].</summary>
        public void SetControls(float throttle, float steer, bool boost)
        {
            _throttle = Mathf.Clamp(throttle, -1f, 1f);
            _steerInput = Mathf.Clamp(steer, -1f, 1f);
            _boost = boost;
        }

        public void Enter() => _hasDriver = true;

        public void Exit()
        {
            _hasDriver = false;
            SetControls(0f, 0f, false);
        }

        bool _hornHeld;

        public void Drive(PlayerInputFrame frame, float dt)
        {
            SetControls(frame.MoveRaw.y, frame.MoveRaw.x, frame.Sprint);
            if (frame.Crouch && !_hornHeld)
            {
                HornPressed?.Invoke();
            }
            _hornHeld = frame.Crouch;
        }

        /// <summary>A small push off the ground. A vehicle that can't hop
        /// refuses.</summary>
        public bool Jump()
        {
            if (_tuning.HopSpeed <= 0f)
            {
                return false;
            }
            // Already in the air: the press is taken, but does nothing.
            if (!_grounded)
            {
                return true;
            }
            Vector3 velocity = _body.GetVelocity();
            // Downward speed is dropped before the hop is added, so a hop from a dip still lifts
            // by the full HopSpeed.
            velocity.y = Mathf.Max(velocity.y, 0f) + _tuning.HopSpeed;
            _body.SetVelocity(velocity);
            _grounded = false;
            // Air time starts at the grace limit so the vehicle reads as airborne at once.
            _airTime = AirGrace;
            _hopTimer = HopAirTime;
            return true;
        }

        Rigidbody _body;
        Interaction.Grabbable _handle;
        CarTuning _tuning;
        float _throttle;
        float _steerInput;
        bool _boost;
        float _steer;
        bool _hasDriver;

        // "Grounded" has to mean "carried by the world just now", not "touching at
        // this exact instant": a wheel rolling over a seam or a corner can lose
        // contact for a frame.
        const float AirGrace = 0.25f;

        readonly RaycastHit[] _groundHits = new RaycastHit[8];
        bool _touching;
        float _airTime;

        // Right after a hop the ground check is ignored for this long, so the
        // floor still under the wheels doesn't cancel it.
        const float HopAirTime = 0.2f;

        float _hopTimer;

        const float MaxYawAcceleration = 9f;
        const float RollingResistance = 1.2f;
        const float ParkingBrake = 7f;
        /// <summary>
        /// A tilt with the up axis below 0.996 (about 5 degrees) gets levelled.
        /// </summary>
        const float UprightLimit = 0.996f;
        const float KeepUprightTurnRate = 90f;
        /// <summary>
        /// Surfaces steeper than about 60 degrees (normal y under 0.5) are not ground.
        /// </summary>
        const float GroundedNormal = 0.5f;
        const float StuckSeconds = 1.5f;

        void Awake()
        {
            _body = GetComponent<Rigidbody>();
            _handle = GetComponent<Interaction.Grabbable>();
            // Only yaw is free; pitch and roll are locked so it cannot tip over.
            _body.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
            _body.interpolation = RigidbodyInterpolation.Interpolate;
            _body.SetDamping(0.05f, 0.5f);
            _tuning = CarTuning.Car(4f);
            foreach (Collider collider in GetComponents<Collider>())
            {
                // Zero friction on every collider: all grip comes from the side force in
                // FixedUpdate.
                collider.SetSurface(0f, 0.15f, true, false);
            }
        }

        void FixedUpdate()
        {
            // A kinematic body, or one carried by hand with nobody driving, is left alone.
            if (_body.isKinematic || (!_hasDriver && _handle != null && _handle.IsHeld))
            {
                return;
            }

            // A velocity gone NaN or infinite would fling the body out of the
            // world; stop it dead instead.
            if (!IsFinite(_body.GetVelocity()) || !IsFinite(_body.angularVelocity))
            {
                _body.SetVelocity(Vector3.zero);
                _body.angularVelocity = Vector3.zero;
                return;
            }

            KeepUpright();

            float dt = Time.fixedDeltaTime;
            Vector3 velocity = _body.GetVelocity();
            // A parked vehicle at rest is held still against gravity, so it
            // neither creeps nor slides down a slope.
            if (!_hasDriver && velocity.sqrMagnitude < 0.01f && Mathf.Abs(_body.angularVelocity.y) < 0.01f)
            {
                if (_touching)
                {
                    _body.SetVelocity(Vector3.zero);
                    // Gravity is cancelled only while a collision reports support; in mid-air it
                    // still falls.
                    _body.AddForce(-Physics.gravity, ForceMode.Acceleration);
                }
                // Cleared every step; OnCollisionStay sets it again before the next FixedUpdate.
                _touching = false;
                return;
            }

            _hopTimer -= dt;
            // During the hop window neither contact nor the ground probe can re-ground the
            // vehicle.
            bool holdingUp = _hopTimer <= 0f && (_touching || IsOnGround());
            _touching = false;

            _airTime = holdingUp ? 0f : _airTime + dt;
            _grounded = _airTime < AirGrace;
            ReportIfStuck(Mathf.Abs(Vector3.Dot(velocity, Forward)), dt);
            if (!_grounded)
            {
                // Extra pull downward, so a hop comes back down quickly.
                _body.AddForce(Physics.gravity * 0.8f, ForceMode.Acceleration);
                return;
            }

            Vector3 forward = Forward;
            Vector3 right = Vector3.Cross(Vector3.up, forward);
            float along = Vector3.Dot(velocity, forward);
            float across = Vector3.Dot(velocity, right);

            _body.AddForce(forward * Longitudinal(along, dt), ForceMode.Acceleration);

            // Less steering lock at speed, so a turn never asks for more
            // sideways grip than the tyres have.
            float speed = Mathf.Abs(along);
            float maxSteer = _tuning.MaxSteerDegrees;
            if (speed > 1f)
            {
                maxSteer = Mathf.Min(
                    maxSteer,
                    Mathf.Atan(_tuning.Grip * 0.8f * _tuning.Wheelbase / (speed * speed)) * Mathf.Rad2Deg);
            }
            // The wheels swing at up to 160 degrees per second rather than snapping.
            _steer = Mathf.MoveTowards(_steer, _steerInput * maxSteer, 160f * dt);
            // Bicycle model: yaw rate = speed / wheelbase * tan(steer), so it doesn't turn at a
            // standstill.
            float targetYaw = along / _tuning.Wheelbase * Mathf.Tan(_steer * Mathf.Deg2Rad);
            float yaw = _body.angularVelocity.y;
            // The yaw change is capped at 9 rad/s² so a sharp input can't spin the body.
            float yawAcceleration = Mathf.Clamp((targetYaw - yaw) / dt, -MaxYawAcceleration, MaxYawAcceleration);
            if (float.IsNaN(yawAcceleration))
            {
                yawAcceleration = 0f;
            }
            _body.AddTorque(Vector3.up * yawAcceleration, ForceMode.Acceleration);

            // Side speed the rear axle needs for the current yaw; the grip force pulls the actual
            // side speed toward it.
            float sideSlip = yaw * _tuning.RearAxle;
            // With no driver the grip is raised by 20%, so a parked vehicle slides less.
            float grip = _hasDriver ? _tuning.Grip : _tuning.Grip * RollingResistance;
            float sideAcceleration = Mathf.Clamp((sideSlip - across) / dt, -grip, grip);
            _body.AddForce(right * sideAcceleration, ForceMode.Acceleration);
        }

        /// <summary>Cancels any pitch or roll spin and turns a tilted body back
        /// to level.</summary>
        void KeepUpright()
        {
            Vector3 angular = _body.angularVelocity;
            // Pitch and roll are frozen, yet spin can still build up through contacts; it is
            // zeroed here.
            if (angular.x != 0f || angular.z != 0f)
            {
                _body.angularVelocity = new Vector3(0f, angular.y, 0f);
            }

            Quaternion rotation = _body.rotation;
            if ((rotation * Vector3.up).y > UprightLimit)
            {
                return;
            }
            Vector3 flat = Vector3.ProjectOnPlane(rotation * Vector3.forward, Vector3.up);
            // A body pointing straight up or down has no heading to level toward, so it is left as
            // it is.
            if (flat.sqrMagnitude < 0.0001f)
            {
                return;
            }
            _body.MoveRotation(Quaternion.RotateTowards(
                rotation,
                Quaternion.LookRotation(flat.normalized, Vector3.up),
                KeepUprightTurnRate * Time.fixedDeltaTime));
        }

        static bool IsFinite(Vector3 v) =>
            !float.IsNaN(v.x + v.y + v.z) && !float.IsInfinity(v.x + v.y + v.z);

        bool IsOnGround()
        {
            // Anything holding the hull up that is not the vehicle itself — the
            // ground, a pad, the mine floor. A kinematic player body does not
            // count, so a vehicle cannot stand on the walker.
            int count = Physics.SphereCastNonAlloc(
                _body.position + Vector3.up * 0.5f,
                0.15f,
                Vector3.down,
                _groundHits,
                0.7f,
                ~0,
                QueryTriggerInteraction.Ignore);
            for (int i = 0; i < count; i++)
            {
                RaycastHit hit = _groundHits[i];
                if (hit.rigidbody == _body || hit.normal.y < GroundedNormal)
                {
                    continue;
                }
                if (hit.rigidbody != null && hit.rigidbody.isKinematic
                    && hit.rigidbody.GetComponent<Player.PlayerMotor>() != null)
                {
                    continue;
                }
                return true;
            }
            return false;
        }

        void OnCollisionStay(Collision collision)
        {
            for (int i = 0; i < collision.contactCount; i++)
            {
                if (collision.GetContact(i).normal.y > 0.5f)
                {
                    _touching = true;
                    return;
                }
            }
        }

        void ReportIfStuck(float speed, float dt)
        {
            if (!_hasDriver || Mathf.Abs(_throttle) < 0.5f || speed > 0.3f)
            {
                _stuckTime = 0f;
                return;
            }
            _stuckTime += dt;
            if (_stuckTime < StuckSeconds)
            {
                return;
            }
            _stuckTime = 0f;
            if (Debug.isDebugBuild)
            {
                Debug.LogWarning(
                    $"[CarPhysics] {name}: throttle {_throttle:0.00} but speed {speed:0.00} "
                    + $"(air {_airTime:0.00}s, kinematic {_body.isKinematic}, "
                    + $"joints {GetComponents<Joint>().Length})",
                    this);
            }
        }

        float _stuckTime;

        float Longitudinal(float along, float dt)
        {
            // An unattended vehicle rolls to a stop instead of gliding forever.
            if (!_hasDriver)
            {
                // Cancels at most 7 m/s² of the current speed, so it stops within about one step
                // once slow.
                return -Mathf.Clamp(along / dt, -ParkingBrake, ParkingBrake);
            }

            float cruise = _boost ? _tuning.BoostSpeed : _tuning.TopSpeed;
            if (_throttle > 0.05f)
            {
                // Still moving the other way: brake rather than reverse.
                if (along < -0.5f)
                {
                    // Positive throttle while reversing pushes forward at braking strength, scaled
                    // by the throttle.
                    return _tuning.Braking * _throttle;
                }
                float drive = _tuning.Acceleration
                    * (_boost ? 1.8f : 1f)
                    * _throttle
                    * Mathf.Clamp01(1f - Square(along / (cruise * _throttle)));
                if (along > cruise)
                {
                    // Above cruise, such as after a boost ends, it slows at no more than 30% of
                    // braking.
                    return -Mathf.Min(_tuning.Braking * 0.3f, (along - cruise) / dt);
                }
                return drive;
            }

            if (_throttle < -0.05f)
            {
                if (along > 0.5f)
                {
                    return _tuning.Braking * _throttle;
                }
                // Reverse power is cut once ReverseSpeed is reached.
                if (along <= -_tuning.ReverseSpeed)
                {
                    return 0f;
                }
                return _tuning.Acceleration * 0.6f * _throttle;
            }

            // Letting go of the throttle rolls it gently to a stop.
            return -Mathf.Clamp(along / dt, -RollingResistance, RollingResistance);
        }

        /// <summary>
        /// Keeps the sign, so a negative ratio makes the fade factor greater than 1 and the clamp
        /// limits it to 1.
        /// </summary>
        static float Square(float value) => value * Mathf.Abs(value);
    }
}
