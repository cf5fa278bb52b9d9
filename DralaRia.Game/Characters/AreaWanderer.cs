using UnityEngine;

namespace DralaRia.Game.Characters
{
    /// <summary>
    /// Stands a while, then ambles to a random point inside its area, and waits again.
    /// Kinematic and rigidbody-moved (MoveRotation + MovePosition). While its NPC is
    /// talking or someone is close it stops until they leave.
    /// </summary>
    [RequireComponent(typeof(Rigidbody))]
    public sealed class AreaWanderer : MonoBehaviour
    {
        Rigidbody _body;
        NpcCharacter _npc;
        Transform _hopper;
        Vector3 _centre;
        Vector2 _halfSize;
        Quaternion _areaRotation;
        float _speed;
        float _hopHeight;
        Vector3 _target;
        float _waitUntil;
        // The walking hop's phase; reset to zero whenever the body stands still.
        float _hopPhase;
        Vector3 _hopOrigin;
        System.Func<float, float, float> _ground;
        float _lift;

        /// <summary>
        /// The terrain height under a point. When set, the body keeps its current height
        /// above the terrain while it walks.
        /// </summary>
        public System.Func<float, float, float> Ground
        {
            get => _ground;
            set
            {
                _ground = value;
                // The height offset is captured at the moment `Ground` is set, from where the body
                // stands then; later moves keep that gap above the terrain.
                _lift = value != null ? transform.position.y - value(transform.position.x, transform.position.z) : 0f;
            }
        }

        public void Init(NpcCharacter npc, Vector3 centre, Vector2 halfSize, float yaw, float speed,
            Transform hopper = null, float hopHeight = 0.12f)
        {
            _npc = npc;
            _centre = centre;
            _halfSize = halfSize;
            _areaRotation = Quaternion.Euler(0f, yaw, 0f);
            _speed = speed;
            _hopper = hopper;
            _hopHeight = hopHeight;
            if (_hopper != null) _hopOrigin = _hopper.localPosition;
            _body = GetComponent<Rigidbody>();
            // Kinematic, so the body follows MovePosition and MoveRotation only and never gets
            // pushed by physics; interpolation smooths it between fixed steps.
            _body.isKinematic = true;
            _body.interpolation = RigidbodyInterpolation.Interpolate;
            _target = transform.position;
            // A random first wait of 0.5 to 4 s keeps a crowd from starting off in step. The
            // target begins at the current spot, so the first move only picks a new one.
            _waitUntil = Time.time + Random.Range(0.5f, 4f);
        }

        void FixedUpdate()
        {
            if (_body == null) return;
            // While talking or with someone near, it stops but keeps its target, and walks on
            // toward it once they leave.
            if ((_npc != null && (_npc.IsTalking || _npc.SomeoneClose())) || Time.time < _waitUntil)
            {
                Moving(false);
                return;
            }
            var to = _target - _body.position;
            to.y = 0f;
            // Arrival radius of 15 cm, measured flat (y removed), so a height difference never
            // blocks arriving.
            if (to.magnitude < 0.15f)
            {
                _waitUntil = Time.time + Random.Range(1.5f, 6f); // look around before moving on
                PickNextTarget();
                Moving(false);
                return;
            }
            Moving(true);
            var step = Time.fixedDeltaTime;
            _body.MoveRotation(Quaternion.RotateTowards(_body.rotation,
                Quaternion.LookRotation(to.normalized), 280f * step));
            // The step is capped at the remaining distance so it never overshoots the target.
            var move = _body.position + to.normalized * Mathf.Min(_speed * step, to.magnitude);
            if (_ground != null) move.y = _ground(move.x, move.z) + _lift;
            _body.MovePosition(move);
        }

        void Moving(bool moving)
        {
            if (_npc != null) _npc.SetMoving(moving);
            if (_hopper == null) return;
            // Hops only while walking; standing still drops back to the origin.
            _hopPhase = moving ? _hopPhase + Time.fixedDeltaTime * _speed * 7f : 0f;
            _hopper.localPosition = _hopOrigin + Vector3.up * (Mathf.Abs(Mathf.Sin(_hopPhase)) * _hopHeight);
        }

        void PickNextTarget()
        {
            // A random point over the whole area, turned with it.
            var local = new Vector3(Random.Range(-_halfSize.x, _halfSize.x), 0f,
                Random.Range(-_halfSize.y, _halfSize.y));
            _target = _centre + _areaRotation * local;
            // The target keeps the current height; only horizontal distance counts toward
            // arriving.
            _target.y = transform.position.y;
        }
    }
}
