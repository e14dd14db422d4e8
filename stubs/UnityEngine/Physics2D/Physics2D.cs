// Stand-in for the Unity engine's Physics2D and RaycastHit2D (engine API used by src/; not the engine's code).
// Gravity, the layer collision matrix, and casts and overlaps tested against the shapes of the
// enabled colliders of active objects (triggers included; a cast that starts inside a collider
// hits it at distance 0).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps only collider and distance, while Unity's RaycastHit2D also reports point, normal,
    /// fraction and centroid and converts to bool; none of these exist in this stub.
    /// </summary>
    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        static uint[] s_ignoredLayers = new uint[32];

        static Physics2D()
        {
            Player.OnReset += () =>
            {
                gravity = new Vector2(0f, -9.81f);
                s_ignoredLayers = new uint[32];
            };
        }

        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore)
            {
                s_ignoredLayers[layer1] |= 1u << layer2;
                s_ignoredLayers[layer2] |= 1u << layer1;
            }
            else
            {
                s_ignoredLayers[layer1] &= ~(1u << layer2);
                s_ignoredLayers[layer2] &= ~(1u << layer1);
            }
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            return (s_ignoredLayers[layer1] & (1u << layer2)) != 0;
        }

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit2D> hits = Cast(origin, new Vector2[] { Vector2.zero }, radius, direction, distance, layerMask);
            return hits.Count > 0 ? hits[0] : new RaycastHit2D();
        }

        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Fill(Cast(origin, new Vector2[] { Vector2.zero }, radius, direction, distance, layerMask), results);
        }

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Fill(Cast(origin, new Vector2[] { Vector2.zero }, 0f, direction, distance, layerMask), results);
        }

        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            float c = MathF.Cos(angle * MathF.PI / 180f);
            float s = MathF.Sin(angle * MathF.PI / 180f);
            float hx = size.x * 0.5f;
            float hy = size.y * 0.5f;
            Vector2[] corners = new Vector2[]
            {
                new Vector2(-hx * c + hy * s, -hx * s - hy * c),
                new Vector2(hx * c + hy * s, hx * s - hy * c),
                new Vector2(hx * c - hy * s, hx * s + hy * c),
                new Vector2(-hx * c - hy * s, -hx * s + hy * c)
            };
            List<RaycastHit2D> hits = Cast(origin, corners, 0f, direction, distance, layerMask);
            return hits.Count > 0 ? hits[0] : new RaycastHit2D();
        }

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers)
        {
            int count = 0;
            foreach (Collider2D collider in Candidates(layerMask))
            {
                if (count == results.Length)
                {
                    break;
                }
                float shapeRadius;
                List<Vector2> hull = Hull(collider.GetWorldShape(out shapeRadius));
                if (DistanceToHull(point, hull) <= shapeRadius + radius)
                {
                    results[count++] = collider;
                }
            }
            return count;
        }

        static List<Collider2D> Candidates(int layerMask)
        {
            List<Collider2D> candidates = new List<Collider2D>();
            foreach (Collider2D collider in Object.FindObjectsOfType<Collider2D>())
            {
                if (!collider.isActiveAndEnabled || (layerMask & (1 << collider.gameObject.layer)) == 0)
                {
                    continue;
                }
                Rigidbody2D body = collider.AttachedBody;
                if (body == null || body.simulated)
                {
                    candidates.Add(collider);
                }
            }
            return candidates;
        }

        // Sweeps the shape (points around origin, rounded by castRadius) along direction: a hit is
        // where the origin's ray enters the Minkowski difference of a collider and the shape.
        static List<RaycastHit2D> Cast(Vector2 origin, Vector2[] shape, float castRadius, Vector2 direction, float distance, int layerMask)
        {
            Vector2 d = direction.magnitude > 0f ? direction * (1f / direction.magnitude) : Vector2.zero;
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            foreach (Collider2D collider in Candidates(layerMask))
            {
                float shapeRadius;
                Vector2[] points = collider.GetWorldShape(out shapeRadius);
                List<Vector2> difference = new List<Vector2>();
                foreach (Vector2 p in points)
                {
                    foreach (Vector2 q in shape)
                    {
                        difference.Add(p - q);
                    }
                }
                float t = RayToRoundedHull(origin, d, Hull(difference), shapeRadius + castRadius);
                if (t >= 0f && t <= distance)
                {
                    hits.Add(new RaycastHit2D { collider = collider, distance = t });
                }
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        static int Fill(List<RaycastHit2D> hits, RaycastHit2D[] results)
        {
            int count = Math.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, count);
            return count;
        }

        // Distance along the unit ray to where it enters the hull grown by radius; 0 when it starts
        // inside, -1 when it misses.
        static float RayToRoundedHull(Vector2 o, Vector2 d, List<Vector2> hull, float radius)
        {
            if (DistanceToHull(o, hull) <= radius)
            {
                return 0f;
            }
            float best = float.PositiveInfinity;
            int n = hull.Count;
            for (int i = 0; n >= 2 && i < n; i++)
            {
                Vector2 a = hull[i];
                Vector2 e = hull[(i + 1) % n] - a;
                Vector2 normal = new Vector2(e.y, -e.x) * (1f / e.magnitude);
                float denom = Vector2.Dot(d, normal);
                if (denom >= 0f)
                {
                    continue;
                }
                Vector2 start = a + normal * radius;
                float t = Vector2.Dot(start - o, normal) / denom;
                float s = Vector2.Dot(o + d * t - start, e) / Vector2.Dot(e, e);
                if (t >= 0f && t < best && s >= 0f && s <= 1f)
                {
                    best = t;
                }
            }
            for (int i = 0; radius > 0f && i < n; i++)
            {
                Vector2 m = o - hull[i];
                float b = Vector2.Dot(m, d);
                float disc = b * b - (Vector2.Dot(m, m) - radius * radius);
                if (disc >= 0f)
                {
                    float t = -b - MathF.Sqrt(disc);
                    if (t >= 0f && t < best)
                    {
                        best = t;
                    }
                }
            }
            return float.IsPositiveInfinity(best) ? -1f : best;
        }

        static float DistanceToHull(Vector2 p, List<Vector2> hull)
        {
            int n = hull.Count;
            if (n == 1)
            {
                return (p - hull[0]).magnitude;
            }
            bool inside = n >= 3;
            float best = float.PositiveInfinity;
            for (int i = 0; i < n; i++)
            {
                Vector2 a = hull[i];
                Vector2 e = hull[(i + 1) % n] - a;
                if (Cross(e, p - a) < 0f)
                {
                    inside = false;
                }
                float s = Math.Clamp(Vector2.Dot(p - a, e) / Vector2.Dot(e, e), 0f, 1f);
                best = MathF.Min(best, (p - (a + e * s)).magnitude);
            }
            return inside ? 0f : best;
        }

        // Convex hull, counter-clockwise, without repeated or collinear points.
        static List<Vector2> Hull(IEnumerable<Vector2> input)
        {
            List<Vector2> points = new List<Vector2>(input);
            points.Sort((a, b) => a.x != b.x ? a.x.CompareTo(b.x) : a.y.CompareTo(b.y));
            List<Vector2> hull = new List<Vector2>();
            for (int pass = 0; pass < 2; pass++)
            {
                int start = hull.Count;
                foreach (Vector2 p in points)
                {
                    while (hull.Count >= start + 2 && Cross(hull[hull.Count - 1] - hull[hull.Count - 2], p - hull[hull.Count - 2]) <= 0f)
                    {
                        hull.RemoveAt(hull.Count - 1);
                    }
                    if (hull.Count == start || hull[hull.Count - 1].x != p.x || hull[hull.Count - 1].y != p.y)
                    {
                        hull.Add(p);
                    }
                }
                hull.RemoveAt(hull.Count - 1);
                points.Reverse();
            }
            if (hull.Count == 0)
            {
                hull.Add(points[0]);
            }
            return hull;
        }

        static float Cross(Vector2 a, Vector2 b)
        {
            return a.x * b.y - a.y * b.x;
        }
    }
}
