using UnityEngine;
using DralaRia.Game.Characters;
using DralaRia.Game.Sounds;

namespace DralaRia.Game.Vehicles
{
    /// <summary>
    /// Keeps a car on its course around a loop. It aims ahead of itself along the loop rather than at a
    /// waypoint, slows for corners, and slows to a stop when a vehicle or a character is in the way ahead,
    /// honking when it stays blocked. A still car waits rather than backs off.
    /// </summary>
    [RequireComponent(typeof(CarPhysics))]
    public sealed class TrafficDriver : MonoBehaviour
    {
        private const float LookAhead = 9f;
        private const float StopDistance = 2.5f;

        private CarPhysics _car;
        private LoopPath _path;
        private float _distance;
        private float _cruise;
        private float _halfLength;
        private float _probeHeight;
        private float _probeRadius;
        private float _blocked;
        private VehicleSounds _sounds;

        public void Init(LoopPath path, float startDistance, float cruiseSpeed, Vector3 size)
        {
            _path = path;
            _distance = startDistance;
            _cruise = cruiseSpeed;
            _halfLength = size.z * 0.5f;
            _probeHeight = Mathf.Min(0.9f, size.y * 0.5f);
            _probeRadius = Mathf.Max(0.5f, size.x * 0.4f);
            _car = GetComponent<CarPhysics>();

            // Place both the transform and the body at the start.
            var body = _car.Body;
            Vector3 origin = path.PointAt(startDistance);
            Quaternion rotation = Quaternion.LookRotation(path.DirectionAt(startDistance));
            transform.SetPositionAndRotation(origin, rotation);
            body.position = origin;
            body.rotation = rotation;

            _car.Enter();
            _sounds = GetComponent<VehicleSounds>();
        }

        private void FixedUpdate()
        {
            if (_path == null) return;

            Vector3 position = _car.Body.position;
            // Progress is re-found near the last value every step, so a car knocked off line
            // resumes from where it actually is.
            _distance = Nearest(position, _distance);

            float speed = Mathf.Max(0f, _car.ForwardSpeed);
            // The aim point moves further ahead with speed. At 10 m/s it is 11 m down the loop.
            float lead = 5f + speed * 0.6f;
            Vector3 target = _path.PointAt(_distance + lead);

            // Steer for the target from the rear axle - that axle is what actually follows the circle.
            Vector3 rearAxle = _car.RearAxlePosition;
            Vector3 toTarget = target - rearAxle;
            toTarget.y = 0f;
            float bearing = Vector3.SignedAngle(_car.Forward, toTarget, Vector3.up) * Mathf.Deg2Rad;
            // Pure-pursuit wheel angle: atan(2 * wheelbase * sin(bearing) / distance). The
            // distance is floored at 1 m so a very close target does not saturate the steering.
            float wheelAngle = Mathf.Atan2(2f * _car.Tuning.Wheelbase * Mathf.Sin(bearing), Mathf.Max(1f, toTarget.magnitude));
            float steering = (wheelAngle * Mathf.Rad2Deg) / _car.Tuning.MaxSteerDegrees;

            float free = FreeDistanceAhead(position);
            float desired = _cruise * Mathf.Lerp(1f, 0.55f, Mathf.Clamp01(Mathf.Abs(bearing) / 0.8f)); // slow for corners
            // Within 9 m of an obstacle, speed drops linearly to zero at 2.5 m. At 5.75 m that is
            // half cruise.
            if (free < LookAhead) desired = Mathf.Min(desired, _cruise * Mathf.Clamp01((free - StopDistance) / (LookAhead - StopDistance)));

            float throttle = Mathf.Clamp((desired - _car.ForwardSpeed) * 0.6f, -1f, 1f);
            // Near standstill, negative throttle is dropped so the car waits rather than
            // reversing.
            if (_car.ForwardSpeed < 0.5f) throttle = Mathf.Max(0f, throttle);

            _car.SetControls(throttle, steering, false);

            // Blocked time builds only while the obstacle stays within 3.5 m, and it resets as
            // soon as the road clears.
            _blocked = free < StopDistance + 1f ? _blocked + Time.fixedDeltaTime : 0f;
            // A honk comes after 2.5 s of blockage. Setting the timer to -6 gives an 8.5 s gap
            // before the next honk.
            if (_blocked > StopDistance) { if (_sounds != null) _sounds.Honk(); _blocked = -6f; }
        }

        private float Nearest(Vector3 position, float around)
        {
            float best = around;
            float bestDistance = float.MaxValue;
            // The search covers 4 m back to 12 m ahead in 0.5 m steps, so a car can gain at most
            // 12 m per step before losing track.
            for (float d = -4f; d <= 12f; d += 0.5f)
            {
                float here = (_path.PointAt(around + d) - position).sqrMagnitude;
                if (here < bestDistance) { bestDistance = here; best = around + d; }
            }
            return Mathf.Repeat(best, _path.Length);
        }

        private readonly RaycastHit[] _hits = new RaycastHit[12];

        /// Sweep a sphere ahead along the course for vehicles and characters in the way.
        private float FreeDistanceAhead(Vector3 position)
        {
            Vector3 start = position + Vector3.up * _probeHeight;
            // The sweep follows the loop's direction a little ahead of the nose rather than the
            // car's facing, so it looks round curves.
            Vector3 forwardHere = _path.PointAt(_distance + _halfLength + 5.4f) - position;
            forwardHere.y = 0f;
            if (forwardHere.sqrMagnitude < 0.01f) return LookAhead;
            forwardHere.Normalize();

            float free = LookAhead;
            int count = Physics.SphereCastNonAlloc(start, _probeRadius, forwardHere, _hits,
                _halfLength + LookAhead, ~0, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < count; i++)
            {
                var hit = _hits[i];
                // Hits on the car's own body are skipped so the probe does not stop for itself.
                if (hit.collider == null || hit.rigidbody == _car.Body) continue;
                // Any hit with a rigidbody counts as a vehicle. Static scenery is ignored unless
                // it belongs to an NPC.
                bool vehicle = hit.rigidbody != null;
                bool character = hit.collider.GetComponentInParent<NpcCharacter>() != null;
                if (!vehicle && !character) continue;
                // A zero distance means the sphere started overlapping something, so the way
                // counts as fully blocked. The distance is measured from the nose, not the centre.
                float distance = hit.distance <= 0f ? 0f : Mathf.Max(0f, hit.distance - _halfLength);
                free = Mathf.Min(free, distance);
            }
            return free;
        }
    }
}
