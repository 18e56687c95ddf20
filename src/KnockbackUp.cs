/*
 * Holds an upward-only knockback force as data, with knockback allowed while grounded by default.
 */
using UnityEngine;

public class KnockbackUp : MonoBehaviour
{
    [Header("Vertical Knockback Settings")]
    [Tooltip("Upward knockback force applied to player (Y axis only)")]
    public float knockbackUpForce = 15f;
    
    [Tooltip("Allow knockback even when player is grounded")]
    public bool allowKnockbackWhenGrounded = true;
}
