// Stand-in for the Unity engine (not the engine): Rigidbody2D (state the fixed-step simulation in Physics2D moves).
using System;

namespace UnityEngine
{
    public partial class Rigidbody2D : Component
    {
        Vector2 m_Velocity;
        RigidbodyType2D m_BodyType = RigidbodyType2D.Dynamic;
        public float angularVelocity;
        public float gravityScale = 1f;
        public float mass = 1f;
        public float linearDamping;
        public float angularDamping = 0.05f;
        public bool simulated = true;
        public RigidbodyConstraints2D constraints;
        public RigidbodyInterpolation2D interpolation;
        public CollisionDetectionMode2D collisionDetectionMode;
        [NonSerialized] internal Vector2 m_Force;
        [NonSerialized] internal float m_Torque;
        [NonSerialized] internal Vector2 m_Step, m_PreVelocity;
        [NonSerialized] internal System.Collections.Generic.List<Physics2D.Shape> m_Shapes;

        public Vector2 linearVelocity { get => m_Velocity; set => m_Velocity = m_BodyType == RigidbodyType2D.Static ? Vector2.zero : value; }

        public RigidbodyType2D bodyType
        {
            get => m_BodyType;
            set { m_BodyType = value; if (value == RigidbodyType2D.Static) { m_Velocity = Vector2.zero; angularVelocity = 0f; } }
        }


        // The body is its Transform: reading or writing position/rotation reads or moves the object at once.
        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public float rotation
        {
            get => transform.eulerAngles.z;
            set { Vector3 e = transform.eulerAngles; transform.rotation = Quaternion.Euler(e.x, e.y, value); }
        }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (m_BodyType != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) m_Velocity += force / Mass; else m_Force += force;
        }

        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            if (m_BodyType != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) angularVelocity += torque / Inertia() * Mathf.Rad2Deg; else m_Torque += torque;
        }

        /// <summary>
        /// Does nothing in this stub, which has no sleeping bodies; Unity wakes a sleeping body so
        /// the simulation moves it again.
        /// </summary>
        public void WakeUp() { }

        internal float Mass => mass > 0.0001f ? mass : 0.0001f;

        // Rotational inertia of a box the size of the body's colliders (a unit box without colliders).
        internal float Inertia()
        {
            float w = 1f, h = 1f;
            bool any = false;
            foreach (var c in GetComponentsInChildren<Collider2D>())
            {
                if (c.attachedRigidbody != this) continue;
                Bounds b = c.bounds;
                if (!any) { w = b.size.x; h = b.size.y; any = true; }
                else { w = Mathf.Max(w, b.size.x); h = Mathf.Max(h, b.size.y); }
            }
            // Unity derives inertia from the collider shapes themselves; here the widest and
            // tallest bounds among the body's colliders make one box.
            return Mathf.Max(Mass * (w * w + h * h) / 12f, 0.0001f);
        }
    }
}
