// Stand-in for the Unity engine: rigidbodies, colliders, materials, joints and collisions. There is
// no solver: bodies move only when code sets their velocity, and the host part delivers contacts
// with SendMessage("OnCollisionEnter" / "OnCollisionStay" / "OnTriggerEnter", ...).
namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's physics types as plain data holders: properties keep what is set, a body's
    /// point velocity comes from its linear and angular velocity about its origin, and contacts are
    /// built by the caller through the Collision constructor.
    /// </summary>
    public enum RigidbodyInterpolation
    {
        None,
        Interpolate,
        Extrapolate
    }

    public enum CollisionDetectionMode
    {
        Discrete,
        Continuous,
        ContinuousDynamic,
        ContinuousSpeculative
    }

    public enum PhysicsMaterialCombine
    {
        Average,
        Minimum,
        Multiply,
        Maximum
    }

    public enum ConfigurableJointMotion
    {
        Locked,
        Limited,
        Free
    }

    public enum JointProjectionMode
    {
        None,
        PositionAndRotation
    }

    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        public float maxAngularVelocity { get; set; } = 7f;
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        /// <summary>
        /// The centre of mass is taken at the body's origin.
        /// </summary>
        public Vector3 worldCenterOfMass => transform.position;

        public Vector3 GetPointVelocity(Vector3 worldPoint)
        {
            return linearVelocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass);
        }
    }

    public class PhysicsMaterial : Object
    {
        public PhysicsMaterial(string name)
        {
            this.name = name;
        }

        public float bounciness { get; set; }
        public float staticFriction { get; set; } = 0.6f;
        public float dynamicFriction { get; set; } = 0.6f;
        public PhysicsMaterialCombine bounceCombine { get; set; }
        public PhysicsMaterialCombine frictionCombine { get; set; }
    }

    public abstract class Collider : Component
    {
        public bool isTrigger { get; set; }
        public PhysicsMaterial sharedMaterial { get; set; }

        /// <summary>
        /// The same material as sharedMaterial: the stand-in makes no per-collider copy.
        /// </summary>
        public PhysicsMaterial material
        {
            get => sharedMaterial;
            set => sharedMaterial = value;
        }

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>
        /// The world-space box around the collider.
        /// </summary>
        public abstract Bounds bounds { get; }

        /// <summary>
        /// Clamping to the world-space bounds gives the closest point on an axis-aligned box,
        /// whereas Unity measures against the collider's own shape, so for a rotated box this stub
        /// can return a point outside the box but inside its bounds.
        /// </summary>
        public Vector3 ClosestPoint(Vector3 position)
        {
            Bounds b = bounds;
            return new Vector3(
                Mathf.Clamp(position.x, b.min.x, b.max.x),
                Mathf.Clamp(position.y, b.min.y, b.max.y),
                Mathf.Clamp(position.z, b.min.z, b.max.z));
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Quaternion r = transform.rotation;
                Vector3 ax = r * new Vector3(size.x / 2, 0, 0);
                Vector3 ay = r * new Vector3(0, size.y / 2, 0);
                Vector3 az = r * new Vector3(0, 0, size.z / 2);
                var extents = new Vector3(
                    Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
                    Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y),
                    Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
                // The bounds ignore the transform's scale, unlike Unity, whose bounds grow with
                // lossyScale; size and center are used as if unscaled.
                return new Bounds(transform.position + r * center, extents * 2);
            }
        }
    }

    public struct JointDrive
    {
        public float positionSpring;
        public float positionDamper;
        public float maximumForce;
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
        public Vector3 anchor { get; set; }
        public bool enableCollision { get; set; }
    }

    public class FixedJoint : Joint
    {
    }

    public class ConfigurableJoint : Joint
    {
        public ConfigurableJointMotion xMotion { get; set; }
        public ConfigurableJointMotion yMotion { get; set; }
        public ConfigurableJointMotion zMotion { get; set; }
        public ConfigurableJointMotion angularXMotion { get; set; }
        public ConfigurableJointMotion angularYMotion { get; set; }
        public ConfigurableJointMotion angularZMotion { get; set; }
        public JointDrive xDrive { get; set; }
        public JointDrive yDrive { get; set; }
        public JointDrive zDrive { get; set; }
        public JointDrive angularXDrive { get; set; }
        public JointDrive angularYZDrive { get; set; }
        public JointProjectionMode projectionMode { get; set; }
        public float projectionAngle { get; set; }
        public float projectionDistance { get; set; }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
    }

    public class Collision
    {
        /// <summary>
        /// The host part makes a contact with the collider that was struck, the impulse and the
        /// contact points.
        /// </summary>
        public Collision(Collider collider, Vector3 impulse, params Vector3[] points)
        {
            this.collider = collider;
            this.impulse = impulse;
            contacts = new ContactPoint[points.Length];
            for (int i = 0; i < points.Length; i++)
                contacts[i].point = points[i];
        }

        public Collider collider { get; }
        public Rigidbody rigidbody => collider.attachedRigidbody;

        /// <summary>
        /// The struck body's object, or the collider's when it has no body.
        /// </summary>
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;

        public ContactPoint[] contacts { get; }
        public Vector3 impulse { get; }
    }
}
