// Stand-in for the Unity engine: Rigidbody and joints. PhysicsWorld moves the bodies each fixed
// step: gravity, forces, velocity, MovePosition/MoveRotation, resting on and pushed out of
// colliders; a locked joint holds its pose to the connected body.
using System;
using UnityStandIn;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }
    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2, ContinuousSpeculative = 3 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126,
    }

    public sealed class Rigidbody : Component
    {
        internal Vector3 m_Velocity, m_AngularVelocity;
        internal Vector3 m_Force, m_Torque;
        internal Vector3? m_MovePosition;
        internal Quaternion? m_MoveRotation;
        internal bool m_Sleeping;
        float m_Mass = 1f;

        public float mass { get => m_Mass; set => m_Mass = Math.Max(1e-7f, value); }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public bool freezeRotation { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public Vector3 centerOfMass { get; set; }
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        public float maxAngularVelocity { get; set; } = 7f;

        public Vector3 linearVelocity { get => m_Velocity; set { m_Velocity = value; m_Sleeping = false; } }
        public Vector3 angularVelocity { get => m_AngularVelocity; set { m_AngularVelocity = value; m_Sleeping = false; } }

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        /// <summary>Moves a kinematic body to the position at the next physics step (a dynamic one at once).</summary>
        public void MovePosition(Vector3 position) => m_MovePosition = position;
        public void MoveRotation(Quaternion rot) => m_MoveRotation = rot;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            m_Sleeping = false;
            switch (mode)
            {
                case ForceMode.Force: m_Force += force; break;
                case ForceMode.Acceleration: m_Force += force * m_Mass; break;
                case ForceMode.Impulse: m_Velocity += force / m_Mass; break;
                case ForceMode.VelocityChange: m_Velocity += force; break;
            }
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            m_Sleeping = false;
            switch (mode)
            {
                case ForceMode.Force: m_Torque += torque; break;
                // Acceleration and Impulse scale the torque by the scalar mass in this stub, while
                // Unity scales it by the body's inertia tensor, so the spin this produces depends
                // here only on mass, not on the body's shape or size.
                case ForceMode.Acceleration: m_Torque += torque * m_Mass; break;
                case ForceMode.Impulse: m_AngularVelocity += torque / m_Mass; break;
                case ForceMode.VelocityChange: m_AngularVelocity += torque; break;
            }
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            Vector3 arm = position - WorldCenterOfMass;
            AddTorque(Vector3.Cross(arm, force), mode);
        }

        internal Vector3 WorldCenterOfMass => transform.TransformPoint(centerOfMass);

        public Vector3 GetPointVelocity(Vector3 worldPoint) =>
            m_Velocity + Vector3.Cross(m_AngularVelocity, worldPoint - WorldCenterOfMass);

        public bool IsSleeping() => m_Sleeping;
        public void Sleep() { m_Sleeping = true; m_Velocity = Vector3.zero; m_AngularVelocity = Vector3.zero; }
        public void WakeUp() => m_Sleeping = false;

        internal override void OnAttached() => PhysicsWorld.Add(this);
        internal override void OnDestroyed() => PhysicsWorld.Remove(this);
    }

    public struct JointLimits
    {
        public float min { get; set; }
        public float max { get; set; }
        public float bounciness { get; set; }
    }

    [RequireComponent(typeof(Rigidbody))]
    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
        public Vector3 anchor { get; set; }
        public Vector3 axis { get; set; } = Vector3.right;
        public Vector3 connectedAnchor { get; set; }
        public bool autoConfigureConnectedAnchor { get; set; } = true;
        public float breakForce { get; set; } = float.PositiveInfinity;
        public float breakTorque { get; set; } = float.PositiveInfinity;
        public bool enableCollision { get; set; }

        // The turn of the joint's body against the connected body, taken at the first step.
        internal bool m_HasPose;
        internal Rigidbody m_PoseBody;
        internal Quaternion m_LocalRotation;
        internal int m_Steps;

        internal override void OnAttached() => PhysicsWorld.Add(this);
        internal override void OnDestroyed() => PhysicsWorld.Remove(this);

        internal override void OnCopied()
        {
            m_HasPose = false;
            PhysicsWorld.Add(this);
        }
    }

    public sealed class HingeJoint : Joint
    {
        public JointLimits limits { get; set; }
        public bool useLimits { get; set; }

        /// <summary>The turn, in degrees, of the body around the hinge axis since the joint was made.</summary>
        public float angle
        {
            get
            {
                Quaternion now = connectedBody != null ? Quaternion.Inverse(connectedBody.rotation) * transform.rotation : transform.rotation;
                Quaternion turn = Quaternion.Inverse(m_StartRotation) * now;
                Vector3 ax = axis.normalized;
                float dot = turn.x * ax.x + turn.y * ax.y + turn.z * ax.z;
                return Mathf.DeltaAngle(0f, 2f * Mathf.Atan2(dot, turn.w) * Mathf.Rad2Deg);
            }
        }

        internal Quaternion m_StartRotation = Quaternion.identity;

        internal override void OnAttached()
        {
            m_StartRotation = transform.rotation;
            base.OnAttached();
        }
    }

    public enum ConfigurableJointMotion { Locked = 0, Limited = 1, Free = 2 }

    public sealed class ConfigurableJoint : Joint
    {
        public ConfigurableJointMotion xMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion yMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion zMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularXMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularYMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularZMotion { get; set; } = ConfigurableJointMotion.Free;
        public Vector3 secondaryAxis { get; set; } = Vector3.up;

        internal bool RotationLocked => angularXMotion == ConfigurableJointMotion.Locked && angularYMotion == ConfigurableJointMotion.Locked && angularZMotion == ConfigurableJointMotion.Locked;
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        internal Vector3 m_Point, m_Normal;
        internal float m_Distance;

        public Collider collider => m_Collider;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
        public Vector3 point { get => m_Point; set => m_Point = value; }
        public Vector3 normal { get => m_Normal; set => m_Normal = value; }
        public float distance { get => m_Distance; set => m_Distance = value; }
    }

    public struct ContactPoint
    {
        /// <summary>
        /// Only a point and a normal are kept in this stub, while Unity's ContactPoint also reports
        /// the two colliders, the separation and the impulse.
        /// </summary>
        internal Vector3 m_Point, m_Normal;
        public Vector3 point => m_Point;
        public Vector3 normal => m_Normal;
    }

    public class Collision
    {
        internal Collider m_Collider;
        internal Rigidbody m_Rigidbody;
        internal Vector3 m_RelativeVelocity;
        internal ContactPoint[] m_Contacts = new ContactPoint[0];

        public Collider collider => m_Collider;
        public Rigidbody rigidbody => m_Rigidbody;
        public Vector3 relativeVelocity => m_RelativeVelocity;
        public int contactCount => m_Contacts.Length;
        public ContactPoint GetContact(int index) => m_Contacts[index];
    }
}
