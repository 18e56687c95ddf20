/*
 * Holds a horizontal-only knockback force and a grounded flag as data. The class applies nothing
 * itself.
 */
using UnityEngine;

public class KnockbackSideways : MonoBehaviour
{
    [Header("Horizontal Knockback Settings")]
    [Tooltip("Horizontal knockback force applied to player (X axis only)")]
    public float knockbackForce = 12f;
    
    [Tooltip("Allow knockback even when player is grounded")]
    public bool allowKnockbackWhenGrounded = false;
}
