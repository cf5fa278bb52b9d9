using System;
using UnityEngine;

namespace DralaRia.Game.World
{
    /// <summary>Moves its rigidbody back and forth along a short track, pausing at each end and turning its wheels.</summary>
    [RequireComponent(typeof(Rigidbody))]
    public sealed class TrackShuttle : MonoBehaviour
    {
        public Transform[] Wheels { get; set; } = Array.Empty<Transform>();
        Vector3 _from, _to; float _speed, _wait, _wheelRadius; Rigidbody _body; int _direction = 1; float _t, _waitUntil;

        public void Init(Vector3 from, Vector3 to, float speed, float wait, float wheelRadius)
        {
            // Wheel radius has a floor of 0.1 because the spin below divides by it.
            _from = from; _to = to; _speed = speed; _wait = wait; _wheelRadius = Mathf.Max(0.1f, wheelRadius);
            _body = GetComponent<Rigidbody>(); _body.isKinematic = true; _body.interpolation = RigidbodyInterpolation.Interpolate;
            transform.position = from;
        }

        void FixedUpdate()
        {
            if (_body == null || Time.time < _waitUntil) return;
            var length = Vector3.Distance(_from, _to);
            // Tracks shorter than 0.1 stay still, which also keeps the division by length safe.
            if (length < 0.1f) return;
            // An old locomotive crawls away from the platform and sets off smoothly, instead of jumping straight to full speed.
            var distance = _t * length;
            // The distance to the nearer end. Speed rises from 25% there to full 15 units out: at
            // speed 4, 7.5 units from an end gives 2.5.
            var edge = Mathf.Min(distance, length - distance);
            var speed = _speed * Mathf.Lerp(0.25f, 1, Mathf.Clamp01(edge / 15));
            var step = speed * Time.fixedDeltaTime;
            _t += _direction * step / length;
            // Overshooting an end clamps to it, turns round and holds there for the wait time
            // before the next step.
            if (_t >= 1 || _t <= 0)
            {
                _t = Mathf.Clamp01(_t); _direction = -_direction; _waitUntil = Time.time + _wait;
            }
            _body.MovePosition(Vector3.Lerp(_from, _to, _t));
            // Driving wheels revolve with the actual ground travel, turning round each time the shuttle reverses.
            var spin = -_direction * step / _wheelRadius * Mathf.Rad2Deg;
            foreach (var wheel in Wheels) if (wheel != null) wheel.Rotate(0, 0, spin, Space.Self);
        }
    }
}
