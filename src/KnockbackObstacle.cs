/*
 * Holds knockback data for an obstacle: a horizontal force, an upward force and a grounded flag.
 * It applies no force itself.
 */
using UnityEngine;

public class KnockbackObstacle : MonoBehaviour
{
    [Header("Knockback Settings")]
    [Tooltip("Horizontal knockback force applied to player")]
    public float knockbackForce = 10f;
    
    [Tooltip("Vertical knockback force (bounce up)")]
    public float knockbackUpForce = 8f;
    
    [Tooltip("Allow knockback even when player is grounded")]
    public bool allowKnockbackWhenGrounded = false;
}
