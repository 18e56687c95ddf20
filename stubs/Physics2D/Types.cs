// Stand-in for the Unity engine (not the engine): 2D physics enums, RaycastHit2D, ContactPoint2D, Collision2D, ContactFilter2D.
using System;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
    [Flags] public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4, FreezePosition = 3, FreezeAll = 7 }
    public enum ForceMode2D { Force = 0, Impulse = 1 }
    public enum CollisionDetectionMode2D { Discrete = 0, Continuous = 1 }
    public enum RigidbodyInterpolation2D { None = 0, Interpolate = 1, Extrapolate = 2 }

    public partial struct RaycastHit2D
    {
        public Vector2 point, normal;
        public float distance, fraction;
        public Collider2D collider;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public partial struct ContactPoint2D
    {
        public Vector2 point, normal, relativeVelocity;
        public float separation;
        public Collider2D collider, otherCollider;
    }

    // What one side of a contact receives: collider and rigidbody are the other side's.
    public partial class Collision2D
    {
        internal ContactPoint2D[] m_Contacts = new ContactPoint2D[0];
        public Collider2D collider { get; internal set; }
        public Rigidbody2D rigidbody { get; internal set; }
        public Transform transform => rigidbody is not null ? rigidbody.transform : collider?.transform;
        public GameObject gameObject => rigidbody is not null ? rigidbody.gameObject : collider?.gameObject;
        public ContactPoint2D[] contacts => (ContactPoint2D[])m_Contacts.Clone();
    }

    public partial struct ContactFilter2D
    {
        /// <summary>
        /// Only trigger and layer filtering exist in this stub; Unity's filter can also limit
        /// contacts by depth and by normal angle.
        /// </summary>
        public bool useTriggers, useLayerMask;
        public LayerMask layerMask;
        public void SetLayerMask(LayerMask mask) { layerMask = mask; useLayerMask = true; }
        internal bool Accepts(Collider2D c) => (useTriggers || !c.isTrigger) && (!useLayerMask || (layerMask.value & (1 << c.gameObject.layer)) != 0);
    }
}
