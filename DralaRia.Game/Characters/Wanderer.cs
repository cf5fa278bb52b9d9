using UnityEngine;

namespace DralaRia.Game.Characters
{
    /// <summary>
    /// Walks an NPC around a ring centred on a point, in small steps that turn either way,
    /// resting between targets and stopping while it talks or someone is close.
    /// </summary>
    [RequireComponent(typeof(Rigidbody))]
    public sealed class Wanderer : MonoBehaviour
    {
        [SerializeField] private Vector3 centre;
        [SerializeField] private float minRadius = 9f;
        [SerializeField] private float maxRadius = 10f;
        [Tooltip("Largest step around the ring, in degrees. Small steps keep the straight walk outside the inner radius.")]
        [SerializeField] private float maxStepDegrees = 40f;
        [SerializeField] private float speed = 1.3f;
        [SerializeField] private float turnSpeed = 300f;

        private Rigidbody _body;
        private NpcCharacter _npc;
        private float _direction = 1f;
        private Vector3 _target;
        private float _waitUntil;

        public void Init(NpcCharacter npc, Vector3 ringCentre, float innerRadius, float outerRadius)
        {
            _npc = npc;
            centre = ringCentre;
            minRadius = innerRadius;
            maxRadius = outerRadius;
            _body = GetComponent<Rigidbody>();
            _body.isKinematic = true;
            // The body is kinematic and only moved through MovePosition and MoveRotation.
            // Interpolation smooths those fixed-step moves between frames.
            _body.interpolation = RigidbodyInterpolation.Interpolate;
            _direction = UnityEngine.Random.value < 0.5f ? -1f : 1f;
            _target = transform.position;
            _waitUntil = Time.time + UnityEngine.Random.Range(0.5f, 3f);
        }

        private void FixedUpdate()
        {
            // Until Init runs there is no body, and the component does nothing.
            if (_body == null) return;
            // Being talked to or close to a player: stop rather than drift away.
            bool engaged = _npc != null && (_npc.IsTalking || _npc.SomeoneClose());
            bool waiting = Time.time < _waitUntil;
            if (engaged || waiting)
            {
                if (_npc != null) _npc.SetMoving(false);
                return;
            }

            Vector3 toTarget = _target - _body.position;
            toTarget.y = 0f;
            // Within 0.15 units counts as arrived. This rest is the only place a new target is
            // picked.
            if (toTarget.magnitude < 0.15f)
            {
                _waitUntil = Time.time + UnityEngine.Random.Range(1.5f, 5f);
                PickNextTarget();
                if (_npc != null) _npc.SetMoving(false);
                return;
            }

            if (_npc != null) _npc.SetMoving(true);

            float dt = Time.fixedDeltaTime;
            Quaternion want = Quaternion.LookRotation(toTarget.normalized);
            _body.MoveRotation(Quaternion.RotateTowards(_body.rotation, want, turnSpeed * dt));
            // Capping the step at the remaining distance means the NPC never overshoots and
            // jitters around the target.
            _body.MovePosition(_body.position + toTarget.normalized * Mathf.Min(speed * dt, toTarget.magnitude));
        }

        /// <summary>
        /// The next point on the ring: a step of 15 degrees up to maxStepDegrees around the centre,
        /// now and then turning back the other way, at a radius between the two ring edges.
        /// </summary>
        private void PickNextTarget()
        {
            // One pick in five reverses the walking direction.
            if (UnityEngine.Random.value < 0.2f)
                _direction = -_direction;
            Vector3 from = transform.position - centre;
            // Atan2(z, x) pairs with Cos for x and Sin for z below, so the angle is measured in
            // the ground plane around the centre.
            float angle = Mathf.Atan2(from.z, from.x)
                + _direction * UnityEngine.Random.Range(15f, maxStepDegrees) * Mathf.Deg2Rad;
            float radius = UnityEngine.Random.Range(minRadius, maxRadius);
            _target = centre + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * radius;
            // The target keeps the NPC's current height, so the walk stays level.
            _target.y = transform.position.y;
        }
    }
}
