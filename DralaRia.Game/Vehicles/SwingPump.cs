using UnityEngine;
using DralaRia.Game.Controls;

namespace DralaRia.Game.Vehicles
{
    /// <summary>
    /// Pumping a swing: input adds torque about the seat's axis, the way it is already swinging, and the
    /// rider's weight is added to the seat's mass while seated. No torque is added past the pump angle, so
    /// the chains never slam.
    /// </summary>
    public sealed class SwingPump : ISeatControl
    {
        private const float PumpAcceleration = 2.4f; // rad/s²
        private const float MaxPumpAngle = 62f;      // degrees either way
        private const float RiderMass = 30f;

        private readonly Rigidbody _seat;
        private readonly HingeJoint _hinge;
        private readonly float _emptyMass;

        public SwingPump(Rigidbody seat, HingeJoint hinge)
        {
            _seat = seat;
            _hinge = hinge;
            _emptyMass = seat.mass;
        }

        /// <summary>
        /// Mass is set from the empty mass captured at construction, never added, so repeated Enter
        /// calls do not pile up weight.
        /// </summary>
        public void Enter() => _seat.mass = _emptyMass + RiderMass;

        public void Exit() => _seat.mass = _emptyMass;

        public bool Jump() => false;

        public void Drive(PlayerInputFrame frame, float dt)
        {
            Vector3 move = Vector3.ClampMagnitude(frame.MoveWorld, 1f);
            // Stick input under 0.2 in magnitude is ignored as dead zone (0.04 is 0.2 squared).
            if (move.sqrMagnitude < 0.04f) return;
            // Past 62 degrees no torque is added, but gravity and existing motion still act.
            if (Mathf.Abs(_hinge.angle) > MaxPumpAngle) return;

            Vector3 axis = _seat.transform.right;    // the axis the swing turns about
            float spin = Vector3.Dot(_seat.angularVelocity, axis);
            float sign;
            // Above 0.25 rad/s the push follows the current swing, which grows each arc.
            if (Mathf.Abs(spin) > 0.25f)
            {
                sign = Mathf.Sign(spin);             // push the way it is already going
            }
            else
            {
                // Nearly still: push against the stick's lean along the seat's facing.
                Vector3 forward = Vector3.ProjectOnPlane(_seat.transform.forward, Vector3.up).normalized;
                sign = Vector3.Dot(move, forward) >= 0f ? -1f : 1f;
            }

            _seat.WakeUp();
            // Acceleration mode makes the push independent of mass, so the added rider mass does
            // not weaken it.
            _seat.AddTorque(axis * (sign * PumpAcceleration * move.magnitude), ForceMode.Acceleration);
        }
    }
}
