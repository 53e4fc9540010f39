// Stand-in for the Unity engine (Rigidbody, joints, CharacterController, Collision, ContactPoint, ControllerColliderHit):
// bodies hold their velocity and settings and never move by themselves (forces change the held velocity only);
// a CharacterController moves by what its caller asks, landing on the colliders found below it.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Add-force calls change the held velocity at once, with Force and Acceleration scaled by
    /// fixedDeltaTime, whereas Unity applies those two modes on the next physics step.
    /// </summary>
    public class Rigidbody : Component
    {
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public bool detectCollisions { get; set; } = true;
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public Vector3 centerOfMass { get; set; }
        public float maxAngularVelocity { get; set; } = 7f;
        public float maxLinearVelocity { get; set; } = 1e16f;
        public float sleepThreshold { get; set; } = 0.005f;
        public int solverIterations { get; set; } = 6;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            linearVelocity += Change(force, mode);
        }
        /// <summary>
        /// The position is dropped, so no torque arises from its offset from the centre of mass as
        /// it would in Unity.
        /// </summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode) => AddForce(force, mode);
        public void AddRelativeForce(Vector3 force, ForceMode mode) => AddForce(rotation * force, mode);
        public void AddRelativeTorque(Vector3 torque, ForceMode mode)
        {
            if (!isKinematic) angularVelocity += Change(rotation * torque, mode);
        }

        private Vector3 Change(Vector3 v, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: return v * (Time.fixedDeltaTime / mass);
                case ForceMode.Acceleration: return v * Time.fixedDeltaTime;
                case ForceMode.Impulse: return v / mass;
                default: return v;
            }
        }
    }

    public struct SoftJointLimit
    {
        public float limit { get; set; }
        public float bounciness { get; set; }
        public float contactDistance { get; set; }
    }

    public struct SoftJointLimitSpring
    {
        public float spring { get; set; }
        public float damper { get; set; }
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
        public Vector3 anchor { get; set; }
        public Vector3 connectedAnchor { get; set; }
        public Vector3 axis { get; set; } = Vector3.right;
        public bool autoConfigureConnectedAnchor { get; set; } = true;
        public float breakForce { get; set; } = float.PositiveInfinity;
        public float breakTorque { get; set; } = float.PositiveInfinity;
        public bool enableCollision { get; set; }
        public bool enablePreprocessing { get; set; } = true;
        public float massScale { get; set; } = 1f;
        public float connectedMassScale { get; set; } = 1f;
    }

    public class CharacterJoint : Joint
    {
        public Vector3 swingAxis { get; set; } = Vector3.up;
        public SoftJointLimit lowTwistLimit { get; set; }
        public SoftJointLimit highTwistLimit { get; set; }
        public SoftJointLimit swing1Limit { get; set; }
        public SoftJointLimit swing2Limit { get; set; }
        public SoftJointLimitSpring twistLimitSpring { get; set; }
        public SoftJointLimitSpring swingLimitSpring { get; set; }
        public bool enableProjection { get; set; }
        public float projectionDistance { get; set; } = 0.1f;
        public float projectionAngle { get; set; } = 180f;
    }

    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public float skinWidth { get; set; } = 0.08f;
        public float slopeLimit { get; set; } = 45f;
        public float stepOffset { get; set; } = 0.3f;
        public bool enableOverlapRecovery { get; set; } = true;
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }

        internal override Bounds LocalBounds => new Bounds(center, new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f));

        /// <summary>
        /// Only the vertical probe below the target point is tested, so horizontal motion passes
        /// through walls and never yields the Sides or Above flags. No OnControllerColliderHit
        /// message is sent either, unlike Unity's Move, which slides along colliders and reports
        /// those hits.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled) return CollisionFlags.None;
            Vector3 from = transform.position, to = from + new Vector3(motion.x, 0f, motion.z);
            CollisionFlags flags = CollisionFlags.None;
            float probe = Mathf.Max(stepOffset, skinWidth), bottom = bounds.min.y - from.y;
            int mask = 0;
            for (int i = 0; i < 32; i++)
                if (!Physics.GetIgnoreLayerCollision(gameObject.layer, i)) mask |= 1 << i;
            if (motion.y <= 0f && Physics.Raycast(new Vector3(to.x, from.y + bottom + probe, to.z), Vector3.down, out var hit, probe - motion.y + skinWidth, mask, QueryTriggerInteraction.Ignore))
            {
                to.y = hit.point.y - bottom;
                flags |= CollisionFlags.Below;
            }
            else to.y += motion.y;
            transform.position = to;
            velocity = Time.deltaTime > 0f ? (to - from) / Time.deltaTime : Vector3.zero;
            isGrounded = (flags & CollisionFlags.Below) != 0;
            return flags;
        }
    }

    public class ControllerColliderHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public class Collision
    {
        internal readonly List<ContactPoint> m_contacts = new List<ContactPoint>();
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public int contactCount => m_contacts.Count;
        public ContactPoint GetContact(int index) => m_contacts[index];
    }
}
