using System;
using DralaRia.Game.Player;
using DralaRia.Game.Vehicles;
using UnityEngine;

namespace DralaRia.Game.Characters
{
    /// <summary>
    /// Body-motion adapter for NPCs - implements the same IBodyMotion surface as PlayerController
    /// so one shared PlayerWobble drives ambient characters too. Velocity is measured from how the
    /// position changes each frame and smoothed. IsGrounded is constant true, so NPCs never
    /// squash on landing; IsCrouching is constant false; NPCs never push, hang, swim or get
    /// knocked out.
    /// </summary>
    public sealed class NpcMotion : MonoBehaviour, IBodyMotion
    {
        private Vector3 _lastPosition;
        private Vector3 _velocity;

        // Measured from the position delta each frame, smoothed.
        public Vector3 Velocity => _velocity;
        public bool IsGrounded => true;                 // constant: NPCs never squash on the walk
        public bool IsCrouching => false;               // constant
        public bool IsPushing => false;                 // constant
        public bool IsHanging => false;                 // constant
        public bool IsSwimming => false;                // constant
        public bool IsKnockedOut => false;              // constant
        public SeatPose Pose => SeatPose.None;
        public event Action Jumped;                     // never fires - NPCs never jump
        public event Action<float> Landed;              // never fires (grounded is constant)

        /// <summary>
        /// Resetting on enable stops a teleport while disabled from reading as one huge velocity
        /// spike.
        /// </summary>
        private void OnEnable() => _lastPosition = transform.position;

        /// <summary>
        /// Velocity from the motion over the displayed frame, eased towards the new measurement.
        /// </summary>
        private void Update()
        {
            float dt = Time.deltaTime;
            // A paused frame (zero deltaTime) would divide by zero. _lastPosition is left alone,
            // so movement during the pause counts in the next frame.
            if (dt <= 0f) return;

            Vector3 delta = transform.position - _lastPosition;
            _lastPosition = transform.position;

            Vector3 raw = delta / dt;
            // The exponential factor makes the easing independent of frame rate. At 60 fps, 1 -
            // e^(-15/60) ≈ 0.22 of the gap closes each frame.
            _velocity = Vector3.Lerp(_velocity, raw, 1f - Mathf.Exp(-15f * dt));
        }
    }
}
