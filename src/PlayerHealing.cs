using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Turns a held key into heal cycles on PlayerHealth, draining soul in step with the hold time so
/// that releasing early keeps whatever was already spent.
/// </summary>
public class PlayerHealing : MonoBehaviour
{
    [Header("Healing Settings")]
    [Tooltip("Key to hold for healing")]
    public Key healKey = Key.Q;
    
    [Tooltip("Time required to hold heal key to complete healing")]
    public float healDuration = 1.5f;

    [Header("References")]
    [SerializeField] private PlayerHealth playerHealth;
    [SerializeField] private Movement movement;

    private bool isHealingPressed = false;
    private float healTimer = 0f;
    private int soulSpentThisHeal = 0; // Track how much soul we've spent during this heal
    private int startingSoul = 0; // Track starting soul for transaction

    void Start()
    {
        if (playerHealth == null)
        {
            playerHealth = GetComponent<PlayerHealth>();
        }

        if (movement == null)
        {
            movement = GetComponent<Movement>();
        }
    }

    void Update()
    {
        // Check if healing key is pressed
        isHealingPressed = Keyboard.current != null && 
                          Keyboard.current[healKey].isPressed;
        
        // Check if we're already healing and should continue
        if (isHealingPressed && playerHealth != null && playerHealth.IsHealing)
        {
            // A heal already in progress continues even when airborne; grounding is checked only
            // when a heal starts.
            PerformHealing();
        }
        else if (isHealingPressed && CanStartHealing())
        {
            PerformHealing();
        }
        else if (!isHealingPressed)
        {
            // Stop healing if key is released
            if (playerHealth != null && playerHealth.IsHealing)
            {
                // No refund here: soul drained so far in this cycle is lost, and CancelHealing
                // starts the heal cooldown.
                playerHealth.CancelHealing(false); // Don't refund - continuous drain handled internally
                soulSpentThisHeal = 0;
                startingSoul = 0;
            }
            healTimer = 0f;
        }
    }

    bool CanStartHealing()
    {
        if (playerHealth == null || movement == null)
        {
            return false;
        }

        // Must be grounded
        if (!movement.IsGrounded)
        {
            return false;
        }

        // Must be able to heal according to PlayerHealth
        if (!playerHealth.CanHeal)
        {
            return false;
        }

        return true;
    }
    
    /// <summary>
    /// Unlike CanHeal, this ignores isHealing and the cooldown, because it runs while the current
    /// cycle is still marked as healing.
    /// </summary>
    bool CanContinueHealing()
    {
        if (playerHealth == null)
        {
            return false;
        }

        // Check if we have enough soul to continue healing
        return playerHealth.CurrentSoul >= playerHealth.soulCostPerHeal && 
               playerHealth.CurrentHealth < playerHealth.maxHealth;
    }

    void PerformHealing()
    {
        // Start healing if this is the first frame
        if (!playerHealth.IsHealing)
        {
            startingSoul = playerHealth.CurrentSoul; // Track starting soul amount
            soulSpentThisHeal = 0; // Reset soul spent counter
            playerHealth.StartHealing();
            healTimer = 0f;
        }

        // Update timer while healing
        healTimer += Time.deltaTime;
        
        // Continuously drain soul over the healDuration
        // Calculate how much soul should have been spent by now
        float healProgress = Mathf.Clamp01(healTimer / healDuration);
        // Rounding means the cumulative drain reaches the full cost only at progress 1. Example:
        // cost 33 at progress 0.5 gives RoundToInt(16.5) = 16, and the remaining 17 drains later.
        int soulThatShouldBeSpent = Mathf.RoundToInt(playerHealth.soulCostPerHeal * healProgress);
        
        // Drain soul to match progress (but don't exceed total cost)
        int soulToDrain = soulThatShouldBeSpent - soulSpentThisHeal;
        // soulSpentThisHeal never exceeds the cost, because progress is clamped to 1, so the drain
        // stops at exactly soulCostPerHeal for each cycle.
        if (soulToDrain > 0)
        {
            playerHealth.DrainSoul(soulToDrain);
            soulSpentThisHeal += soulToDrain;
        }

        // Complete healing if duration is reached
        if (healTimer >= healDuration)
        {
            // Check if we can continue healing (more soul available and key still pressed)
            bool shouldContinue = CanContinueHealing() && isHealingPressed;
            
            // A continuous completion skips setting lastHealTime, so the StartHealing call below
            // is not blocked by the cooldown.
            playerHealth.CompleteHealing(shouldContinue);
            
            // Reset for next heal cycle
            soulSpentThisHeal = 0;
            startingSoul = 0;
            healTimer = 0f;
            
            // If continuing, start a new healing cycle immediately
            if (shouldContinue)
            {
                startingSoul = playerHealth.CurrentSoul; // Update starting soul for next cycle
                // StartHealing checks CanHeal again, so if soul or missing health has run out in
                // the meantime, no new cycle begins.
                playerHealth.StartHealing();
            }
        }
    }

    public bool IsHealing()
    {
        return playerHealth != null && playerHealth.IsHealing;
    }
}
