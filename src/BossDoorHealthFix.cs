using UnityEngine;

/// <summary>
/// Quick fix for boss doors that spawn open or never close.
/// This script manually sets the boss door's initial state using direct Animator access.
/// </summary>
public class BossDoorHealthFix : MonoBehaviour
{
    [Header("References")]
    [Tooltip("The boss enemy to fix health for")]
    public EnemyHealth bossHealth;

    [Tooltip("The boss door to configure")]
    public AnimatedDoor bossDoor;

    [Header("Settings")]
    [Tooltip("Reset boss health to max on Start (fixes currentHealth=0 issue)")]
    public bool resetBossHealth = true;

    [Tooltip("Ensure door is closed and not spawned open")]
    public bool ensureDoorClosed = true;

    private void Start()
    {
        // Fix boss health first
        if (resetBossHealth && bossHealth != null)
        {
            // Only restores health at zero or below; partial health is left unchanged.
            if (bossHealth.currentHealth <= 0)
            {
                bossHealth.currentHealth = bossHealth.maxHealth;
                Debug.Log($"BossDoorHealthFix: Reset boss health from 0 to {bossHealth.maxHealth}");
            }
        }

        // Fix door state
        if (ensureDoorClosed && bossDoor != null && bossDoor.isBossDoor)
        {
            EnsureDoorClosedOnStart(bossDoor);
        }
    }

    /// <summary>
    /// Forces the closed state on the Animator, colliders and renderer in place of the door's own
    /// start-up handling.
    /// </summary>
    private void EnsureDoorClosedOnStart(AnimatedDoor door)
    {
        // Force GameObject to be active so Start() processes correctly
        door.gameObject.SetActive(true);

        // Get Animator and force boss door to close state
        Animator animator = door.doorAnimator;
        if (animator != null)
        {
            // Force parameter to false (close state)
            animator.SetBool(door.isOpenBool, false);

            // Reset any trigger
            animator.ResetTrigger(door.openTrigger);
        }

        // Ensure colliders are active
        if (door.doorColliders != null)
        {
            foreach (var col in door.doorColliders)
            {
                if (col != null)
                {
                    col.enabled = true;
                }
            }
        }

        // Ensure sprite renderer is enabled
        SpriteRenderer sr = door.GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            sr.enabled = true;
        }

        Debug.Log($"BossDoorHealthFix: Ensured door '{door.gameObject.name}' is closed and visible on scene start");
    }
}
