/*
 * Damages Player-tagged colliders that enter this trigger, through their PlayerHealth. Entry deals
 * an immediate hit. After that, Update either hits every damageInterval while the player is not
 * invincible, or, in one-shot mode, hits again on the frame invincibility ends. A player standing
 * in the zone is therefore hit again after each invincibility window. Exit clears the tracked
 * player and resets the timers.
 */
using UnityEngine;

public class DamageZone : MonoBehaviour
{
    [Header("Damage Settings")]
    [Tooltip("Amount of damage to deal")]
    public int damageAmount = 1;
    
    [Tooltip("Time between damage ticks (for continuous damage)")]
    public float damageInterval = 1f;
    
    [Tooltip("If true, damages continuously while player is in zone")]
    public bool continuousDamage = false;
    
    [Tooltip("If true, destroys this object after dealing damage once")]
    public bool destroyAfterDamage = false;
    
    /// <summary>
    /// Far in the past, so Time.time - lastDamageTime is at least 999 and the first interval check
    /// always passes.
    /// </summary>
    private float lastDamageTime = -999f;
    private GameObject currentPlayer;
    /// <summary>
    /// Holds the previous frame's invincibility, so a true-to-false change can be detected.
    /// </summary>
    private bool wasInvincibleLastFrame = false;

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            currentPlayer = other.gameObject;
            DealDamage(other.gameObject);
        }
    }

    void Update()
    {
        if (currentPlayer != null)
        {
            PlayerHealth health = currentPlayer.GetComponent<PlayerHealth>();
            if (health != null)
            {
                bool isInvincible = health.IsInvincible;
                
                if (continuousDamage)
                {
                    // With a 1-second interval and the last hit at 10.0, the next hit comes on the
                    // first frame at or after 11.0.
                    if (!isInvincible && Time.time - lastDamageTime >= damageInterval)
                    {
                        DealDamage(currentPlayer);
                    }
                }
                else
                {
                    // If just stopped being invincible, deal damage immediately
                    if (wasInvincibleLastFrame && !isInvincible)
                    {
                        DealDamage(currentPlayer);
                    }
                }
                
                wasInvincibleLastFrame = isInvincible;
            }
        }
    }

    void OnTriggerStay2D(Collider2D other)
    {
        // Continuously update reference to player (fixes case where player is destroyed and recreated)
        if (other.CompareTag("Player") && currentPlayer == null)
        {
            // Picks the player up again when the stored reference has gone null, for example after
            // the player object was destroyed.
            currentPlayer = other.gameObject;
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (other.CompareTag("Player") && currentPlayer == other.gameObject)
        {
            currentPlayer = null;
            lastDamageTime = -999f; // Reset damage timer so next entry takes immediate damage
            wasInvincibleLastFrame = false;
        }
    }

    void DealDamage(GameObject player)
    {
        PlayerHealth health = player.GetComponent<PlayerHealth>();
        // An invincible player takes no damage and lastDamageTime is left unchanged, so continuous
        // mode tries again on the next frame.
        if (health != null && !health.IsInvincible)
        {
            health.TakeDamage(damageAmount, transform.position);
            lastDamageTime = Time.time;
            
            if (destroyAfterDamage)
            {
                // Removes the zone after its first hit that actually lands.
                Destroy(gameObject);
            }
        }
    }
}
