// Stand-in for the Unity engine's Collider2D, BoxCollider2D and CircleCollider2D (engine API used by src/; not the engine's code).
// Colliders keep their shape; the queries of Physics2D and the mass of Rigidbody2D read it in world space.
using System;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public PhysicsMaterial2D sharedMaterial { get; set; }

        internal Rigidbody2D AttachedBody
        {
            get { return GetComponentInParent<Rigidbody2D>(); }
        }

        // World-space convex points with a rounding radius around them.
        internal abstract Vector2[] GetWorldShape(out float radius);

        // World centroid and inertia per unit mass about it; returns the area.
        internal abstract float GetMassShape(out Vector2 centroid, out float unitInertia);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 offset { get; set; }
        public Vector2 size { get; set; } = new Vector2(1f, 1f);

        internal override Vector2[] GetWorldShape(out float radius)
        {
            radius = 0f;
            float hx = size.x * 0.5f;
            float hy = size.y * 0.5f;
            return new Vector2[]
            {
                transform.TransformPoint(new Vector3(offset.x - hx, offset.y - hy, 0f)),
                transform.TransformPoint(new Vector3(offset.x + hx, offset.y - hy, 0f)),
                transform.TransformPoint(new Vector3(offset.x + hx, offset.y + hy, 0f)),
                transform.TransformPoint(new Vector3(offset.x - hx, offset.y + hy, 0f))
            };
        }

        internal override float GetMassShape(out Vector2 centroid, out float unitInertia)
        {
            float radius;
            Vector2[] corners = GetWorldShape(out radius);
            float w = (corners[1] - corners[0]).magnitude;
            float h = (corners[3] - corners[0]).magnitude;
            centroid = transform.TransformPoint(new Vector3(offset.x, offset.y, 0f));
            unitInertia = (w * w + h * h) / 12f;
            return w * h;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public Vector2 offset { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override Vector2[] GetWorldShape(out float worldRadius)
        {
            Vector2 center = transform.TransformPoint(new Vector3(offset.x, offset.y, 0f));
            Vector2 unitX = transform.TransformPoint(new Vector3(offset.x + 1f, offset.y, 0f));
            Vector2 unitY = transform.TransformPoint(new Vector3(offset.x, offset.y + 1f, 0f));
            worldRadius = radius * MathF.Max((unitX - center).magnitude, (unitY - center).magnitude);
            return new Vector2[] { center };
        }

        internal override float GetMassShape(out Vector2 centroid, out float unitInertia)
        {
            float r;
            centroid = GetWorldShape(out r)[0];
            unitInertia = r * r * 0.5f;
            return MathF.PI * r * r;
        }
    }
}
