// Stand-in for the Unity engine's Collision2D and ContactPoint2D (engine API used by src/; not the engine's code).
// Collisions are not detected: the host builds these and sends OnCollisionEnter2D/OnCollisionExit2D itself.
namespace UnityEngine
{
    public struct ContactPoint2D
    {
        public ContactPoint2D(Vector2 point, Vector2 normal)
        {
            this.point = point;
            this.normal = normal;
        }

        public Vector2 point { get; }
        public Vector2 normal { get; }
    }

    public class Collision2D
    {
        // collider is the incoming collider, the one the receiving object hit.
        public Collision2D(Collider2D collider, Vector2 relativeVelocity, params ContactPoint2D[] contacts)
        {
            this.collider = collider;
            this.relativeVelocity = relativeVelocity;
            this.contacts = contacts;
            rigidbody = collider.AttachedBody;
        }

        public Collider2D collider { get; }
        public Rigidbody2D rigidbody { get; }
        public Vector2 relativeVelocity { get; }
        public ContactPoint2D[] contacts { get; }

        public GameObject gameObject
        {
            get { return collider.gameObject; }
        }

        public Transform transform
        {
            get { return collider.transform; }
        }
    }
}
