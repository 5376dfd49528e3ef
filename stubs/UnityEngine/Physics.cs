// Stand-in for the Unity engine's colliders and Rigidbody (UnityEngine); no engine on this machine.
namespace UnityEngine
{
    public enum CollisionDetectionMode
    {
        Discrete = 0,
        Continuous = 1
    }

    public enum RigidbodyInterpolation
    {
        None = 0,
        Interpolate = 1
    }

    // Holds its shape; the frame loop finds trigger contacts from the world boxes (EngineLoop.UpdateTriggers).
    public class Collider : Component
    {
        bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        public bool isTrigger { get; set; }

        // The world-space box around the shape.
        public Bounds bounds
        {
            // The box is reported even when the collider is disabled. Unity gives an empty
            // bounding box for a disabled collider or one on an inactive GameObject.
            get { return WorldBounds(); }
        }

        internal virtual Bounds WorldBounds()
        {
            return new Bounds(transform.position, Vector3.zero);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; }

        public BoxCollider()
        {
            size = Vector3.one;
        }

        internal override Bounds WorldBounds()
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3 e = size * 0.5f;
            Bounds b = new Bounds(m.MultiplyPoint3x4(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(m.MultiplyPoint3x4(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            return b;
        }
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; }

        public SphereCollider()
        {
            radius = 0.5f;
        }

        internal override Bounds WorldBounds()
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)), Mathf.Abs(s.z));
            return new Bounds(transform.position, Vector3.one * (r * 2f));
        }
    }

    // Holds its settings; nothing moves it.
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; }
        public bool freezeRotation { get; set; }
        public float angularDrag { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        public Rigidbody()
        {
            useGravity = true;
            angularDrag = 0.05f;
        }

        public void Sleep()
        {
            velocity = Vector3.zero;
        }
    }
}
