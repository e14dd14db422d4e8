// Stand-in for the Unity engine's Rigidbody2D and ForceMode2D (engine API used by src/; not the engine's code).
// The body integrates forces, gravity and drag each fixed step and writes its pose to the transform.
using System;

namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force,
        Impulse
    }

    public class Rigidbody2D : Component
    {
        const float Deg2Rad = MathF.PI / 180f;
        const float Rad2Deg = 180f / MathF.PI;

        Vector2 m_centerOfMass;
        bool m_centerOfMassSet;
        float m_inertia;
        bool m_inertiaSet;
        Vector2 m_force;
        float m_torque;

        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public float gravityScale { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public bool simulated { get; set; } = true;

        public Vector2 position
        {
            get { return transform.position; }
            // Unlike Unity, where a position set on the body reaches the Transform only after the
            // next physics step, SetPose writes the transform at once.
            set { SetPose(value, rotation); }
        }

        public float rotation
        {
            // Read back through the transform's Euler angles, the angle always lies in [0, 360).
            // Unity's Rigidbody2D.rotation is not wrapped and keeps counting past a full turn.
            get { return transform.eulerAngles.z; }
            // Like the position setter, this writes the transform at once rather than at the next
            // physics step as Unity does.
            set { SetPose(position, value); }
        }

        public Vector2 centerOfMass
        {
            get
            {
                if (m_centerOfMassSet)
                {
                    return m_centerOfMass;
                }
                Vector2 center;
                float inertia;
                ComputeMassProperties(out center, out inertia);
                return center;
            }
            set
            {
                m_centerOfMass = value;
                m_centerOfMassSet = true;
            }
        }

        public float inertia
        {
            get
            {
                if (m_inertiaSet)
                {
                    return m_inertia;
                }
                Vector2 center;
                float inertia;
                ComputeMassProperties(out center, out inertia);
                return inertia;
            }
            set
            {
                m_inertia = value;
                m_inertiaSet = true;
            }
        }

        // Bodies never sleep in the stand-in.
        public void WakeUp()
        {
        }

        // Contacts are not tracked: the host sends the collision messages.
        public bool IsTouching(Collider2D collider)
        {
            return false;
        }

        public Vector2 GetRelativePoint(Vector2 relativePoint)
        {
            return position + Rotate(relativePoint, rotation);
        }

        public Vector2 GetPointVelocity(Vector2 point)
        {
            Vector2 r = point - WorldCenter();
            return velocity + new Vector2(-r.y, r.x) * (angularVelocity * Deg2Rad);
        }

        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            Apply(Vector2.zero, torque, mode);
        }

        public void AddRelativeForce(Vector2 relativeForce, ForceMode2D mode = ForceMode2D.Force)
        {
            Apply(Rotate(relativeForce, rotation), 0f, mode);
        }

        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force)
        {
            Vector2 r = position - WorldCenter();
            Apply(force, r.x * force.y - r.y * force.x, mode);
        }

        void Apply(Vector2 force, float torque, ForceMode2D mode)
        {
            if (isKinematic)
            {
                return;
            }
            if (mode == ForceMode2D.Force)
            {
                m_force += force;
                m_torque += torque;
            }
            else
            {
                velocity += force * InverseOf(mass);
                angularVelocity += torque * InverseOf(inertia) * Rad2Deg;
            }
        }

        internal override void InternalFixedUpdate()
        {
            Vector2 force = m_force;
            float torque = m_torque;
            m_force = Vector2.zero;
            m_torque = 0f;
            if (!simulated)
            {
                return;
            }

            float dt = Time.deltaTime;
            if (!isKinematic)
            {
                velocity += (Physics2D.gravity * gravityScale + force * InverseOf(mass)) * dt;
                angularVelocity += torque * InverseOf(inertia) * Rad2Deg * dt;
                velocity = velocity * (1f / (1f + dt * drag));
                angularVelocity = angularVelocity * (1f / (1f + dt * angularDrag));
            }
            if (velocity.x == 0f && velocity.y == 0f && angularVelocity == 0f)
            {
                return;
            }

            // The centre of mass moves with the velocity; the origin follows from the new angle.
            Vector2 localCenter = centerOfMass;
            float angle = rotation;
            Vector2 center = position + Rotate(localCenter, angle) + velocity * dt;
            angle += angularVelocity * dt;
            SetPose(center - Rotate(localCenter, angle), angle);
        }

        // Writes the pose to the transform; simulated dynamic bodies below keep their world pose,
        // as each body moves on its own.
        void SetPose(Vector2 origin, float angle)
        {
            Rigidbody2D[] bodies = GetComponentsInChildren<Rigidbody2D>();
            Vector3[] positions = new Vector3[bodies.Length];
            Quaternion[] rotations = new Quaternion[bodies.Length];
            for (int i = 0; i < bodies.Length; i++)
            {
                positions[i] = bodies[i].transform.position;
                rotations[i] = bodies[i].transform.rotation;
            }

            Vector3 euler = transform.eulerAngles;
            transform.position = new Vector3(origin.x, origin.y, transform.position.z);
            transform.rotation = Quaternion.Euler(euler.x, euler.y, angle);

            for (int i = 0; i < bodies.Length; i++)
            {
                if (bodies[i] != this && bodies[i].simulated && !bodies[i].isKinematic)
                {
                    bodies[i].transform.position = positions[i];
                    bodies[i].transform.rotation = rotations[i];
                }
            }
        }

        Vector2 WorldCenter()
        {
            return position + Rotate(centerOfMass, rotation);
        }

        // Centre of mass (body space) and rotational inertia about it, from the enabled colliders
        // attached to this body, the mass spread over their areas.
        void ComputeMassProperties(out Vector2 localCenter, out float inertia)
        {
            float totalArea = 0f;
            Vector2 weighted = Vector2.zero;
            Collider2D[] colliders = GetComponentsInChildren<Collider2D>();
            foreach (Collider2D collider in colliders)
            {
                if (collider.enabled && collider.AttachedBody == this)
                {
                    Vector2 centroid;
                    float unitInertia;
                    float area = collider.GetMassShape(out centroid, out unitInertia);
                    totalArea += area;
                    weighted += centroid * area;
                }
            }
            if (totalArea <= 0f)
            {
                localCenter = m_centerOfMassSet ? m_centerOfMass : Vector2.zero;
                inertia = 0f;
                return;
            }

            Vector2 origin = position;
            float angle = rotation;
            localCenter = m_centerOfMassSet ? m_centerOfMass : Rotate(weighted * (1f / totalArea) - origin, -angle);
            Vector2 worldCenter = origin + Rotate(localCenter, angle);
            float sum = 0f;
            foreach (Collider2D collider in colliders)
            {
                if (collider.enabled && collider.AttachedBody == this)
                {
                    Vector2 centroid;
                    float unitInertia;
                    float area = collider.GetMassShape(out centroid, out unitInertia);
                    Vector2 d = centroid - worldCenter;
                    sum += area * (unitInertia + Vector2.Dot(d, d));
                }
            }
            inertia = mass * sum / totalArea;
        }

        static float InverseOf(float value)
        {
            return value > 0f ? 1f / value : 0f;
        }

        static Vector2 Rotate(Vector2 v, float degrees)
        {
            float c = MathF.Cos(degrees * Deg2Rad);
            float s = MathF.Sin(degrees * Deg2Rad);
            return new Vector2(v.x * c - v.y * s, v.x * s + v.y * c);
        }
    }
}
