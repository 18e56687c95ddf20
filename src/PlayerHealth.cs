using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

/// <summary>
/// Holds health, soul and heal state. Every change to health or soul raises an event with the
/// current and maximum values so listeners can redraw.
/// </summary>
public class PlayerHealth : MonoBehaviour
{
    [Header("Health Settings")]
    [Tooltip("Maximum health (each heart represents 1 health)")]
    public int maxHealth = 5;
    [Tooltip("Current health")]
    public int currentHealth;

    [Header("Soul Settings")]
    [Tooltip("Maximum soul capacity")]
    public int maxSoul = 99;
    /// <summary>
    /// Because this field is private and never serialized, it starts at 0 and the Start check below
    /// rarely matters.
    /// </summary>
    [Tooltip("Current soul amount")]
    private int currentSoul;
    [Tooltip("Soul gained per enemy hit")]
    public int soulPerHit = 11;
    [Tooltip("Soul cost to heal one health")]
    public int soulCostPerHeal = 33;
    [Tooltip("Time between heal ticks (in seconds)")]
    public float healCooldown = 1.5f;

    [Header("Invincibility")]
    [Tooltip("Invincibility duration after taking damage (in seconds)")]
    public float invincibilityDuration = 1.5f;

    [Header("Events")]
    public UnityEvent<int, int> OnHealthChanged;
    public UnityEvent<int, int> OnSoulChanged;
    public UnityEvent<bool> OnDeath; // bool indicates if death was from environment
    public UnityEvent OnHealStart;
    public UnityEvent OnHealComplete;
    public UnityEvent OnHealCancel;
    public UnityEvent OnHeartGained;
    public UnityEvent<Vector2> OnDamageTaken; // passes the damage source position
    public UnityEvent<Vector2> OnEnvironmentalDamage; // passes the hazard position for knockback

    private float invincibilityEndTime;
    private bool isHealing = false;
    private float lastHealTime = -999f; // Track last heal end time
    private bool wasInvincible = false; // Track invincibility state for collision changes

    [Header("Respawn")]
    public UnityEvent OnRespawn;
    private Vector3 spawnPosition;
    private PlayerAudioController playerAudio;

    public int CurrentHealth => currentHealth;
    public int CurrentSoul => currentSoul;
    public bool IsInvincible => Time.time < invincibilityEndTime;
    public bool IsHealing => isHealing;
    /// <summary>
    /// A new heal needs a full cycle's cost up front, even though the soul is taken gradually
    /// during the cycle.
    /// </summary>
    public bool CanHeal => currentSoul >= soulCostPerHeal && currentHealth < maxHealth && !isHealing && !IsOnHealCooldown;
    /// <summary>
    /// The lastHealTime &gt; 0 check treats the initial -999 as "never healed", so no cooldown
    /// applies before the first heal ends.
    /// </summary>
    public bool IsOnHealCooldown => Time.time - lastHealTime < healCooldown && lastHealTime > 0f;

    void Start()
    {
        // Only reset health if it's not already set (e.g., when changing rooms and reapplying save data)
        if (currentHealth <= 0)
        {
            currentHealth = maxHealth;
        }
        // Only reset soul if it's not already set (e.g., when changing rooms and reapplying save data)
        if (currentSoul < 0)
        {
            currentSoul = 0;
        }
        spawnPosition = transform.position;
        playerAudio = GetComponent<PlayerAudioController>();
        OnHealthChanged?.Invoke(currentHealth, maxHealth);
        OnSoulChanged?.Invoke(currentSoul, maxSoul);
    }

    void Update()
    {
        // Check if invincibility state changed and update collision immediately
        bool currentlyInvincible = IsInvincible;
        // Enemy-layer collisions are toggled only on edges of the invincibility window, not every
        // frame. This relies on Update running to see each transition.
        if (currentlyInvincible && !wasInvincible)
        {
            // Just became invincible - disable enemy collisions
            Physics2D.IgnoreLayerCollision(gameObject.layer, LayerMask.NameToLayer("Enemy"), true);
        }
        else if (!currentlyInvincible && wasInvincible)
        {
            // Just became vulnerable - re-enable enemy collisions
            Physics2D.IgnoreLayerCollision(gameObject.layer, LayerMask.NameToLayer("Enemy"), false);
        }
        wasInvincible = currentlyInvincible;
    }

    public void TakeDamage(int damage, Vector2 damageSourcePosition)
    {
        // Dead or invincible players ignore hits. Taking damage never starts invincibility by
        // itself; callers must call StartInvincibility separately.
        if (IsInvincible || currentHealth <= 0)
        {
            return;
        }

        // Health is clamped at 0, so a damage of 10 on 3 health gives 0 rather than -7.
        currentHealth = Mathf.Max(0, currentHealth - damage);
        OnHealthChanged?.Invoke(currentHealth, maxHealth);

        if (currentHealth <= 0)
        {
            Die();
        }
        else
        {
            // Play player hurt sound when damage is not fatal (regular enemy damage)
            if (playerAudio != null)
            {
                playerAudio.PlayHurt();
            }
            OnDamageTaken?.Invoke(damageSourcePosition);
        }
    }

    public void StartInvincibility()
    {
        invincibilityEndTime = Time.time + invincibilityDuration;
    }

    // Overload for when we don't know the damage source (backwards compatibility)
    public void TakeDamage(int damage)
    {
        // Vector2.zero is passed on as the source position, so knockback listeners receive the
        // world origin.
        TakeDamage(damage, Vector2.zero);
    }

    public void GainSoul(int amount)
    {
        if (currentHealth <= 0)
        {
            return;
        }
        int oldSoul = currentSoul;
        // Soul is capped at maxSoul. The event fires only on an actual change, so gains while
        // already full stay silent.
        currentSoul = Mathf.Min(maxSoul, currentSoul + amount);
        if (currentSoul != oldSoul)
        {
            OnSoulChanged?.Invoke(currentSoul, maxSoul);
        }
    }

    public void DrainSoul(int amount)
    {
        if (amount <= 0)
        {
            return;
        }

        currentSoul = Mathf.Max(0, currentSoul - amount);
        OnSoulChanged?.Invoke(currentSoul, maxSoul);
    }

    void Die(bool isEnvironmentalDeath = false)
    {
        // Play player death sound
        if (playerAudio != null)
        {
            playerAudio.PlayDeath();
        }
        
        // Drain soul to 0 on death (only for non-environmental deaths)
        if (!isEnvironmentalDeath)
        {
            // Soul is cleared only for enemy deaths. An environmental death keeps the soul the
            // player had.
            currentSoul = 0;
            OnSoulChanged?.Invoke(currentSoul, maxSoul);
        }

        // A heal cycle in progress ends with the death, so it cannot complete on a dead player
        CancelHealing();
        OnDeath?.Invoke(isEnvironmentalDeath);
    }

    public void TakeDamageFromEnvironment(Vector2 hazardPosition)
    {
        if (IsInvincible || currentHealth <= 0)
        {
            return;
        }

        // Only deal 1 damage from environmental hazards
        currentHealth = Mathf.Max(0, currentHealth - 1);
        OnHealthChanged?.Invoke(currentHealth, maxHealth);

        if (currentHealth <= 0)
        {
            Die(true); // Environmental death - don't drain soul
        }
        else
        {
            // Play player hurt sound for environmental damage when player survives
            if (playerAudio != null)
            {
                playerAudio.PlayHurt();
            }
            OnEnvironmentalDamage?.Invoke(hazardPosition);
        }
    }

    public void Respawn()
    {
        // This overload always restores full health and clears soul.
        Respawn(true); // Default to restoring full health for backwards compatibility
    }
    
    public void Respawn(bool restoreFullHealth)
    {
        // Disable depth of field on all volumes before reloading (skip Intro_0)
        DisableDepthOfField();
        
        // Reset health and soul only if requested (false for summit to keep bench values)
        if (restoreFullHealth)
        {
            currentHealth = maxHealth;
            // Soul is set to 0 together with full health. When restoreFullHealth is false, both
            // values stay as they are.
            currentSoul = 0;
        }
        // Events fire even when nothing was reset, so the UI is refreshed after respawn either
        // way.
        OnHealthChanged?.Invoke(currentHealth, maxHealth);
        OnSoulChanged?.Invoke(currentSoul, maxSoul);

        // Reset position
        transform.position = spawnPosition;

        // Reset velocity
        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
        }

        // Reset facing direction
        Movement movement = GetComponent<Movement>();
        if (movement != null)
        {
            movement.facingDirection = 1;
        }

        // Reset invincibility
        invincibilityEndTime = 0f;

        OnRespawn?.Invoke();
    }

    public void SetSpawnPosition(Vector3 newSpawnPosition)
    {
        spawnPosition = newSpawnPosition;
    }

    public Vector3 GetSpawnPosition()
    {
        return spawnPosition;
    }

    public void Heal(int amount)
    {
        if (currentHealth <= 0)
        {
            return;
        }
        // Heal ignores dead players and clamps health to maxHealth.
        currentHealth = Mathf.Min(maxHealth, currentHealth + amount);
        OnHealthChanged?.Invoke(currentHealth, maxHealth);
    }

    public void StartHealing()
    {
        if (!CanHeal)
        {
            return;
        }
        isHealing = true;
        OnHealStart?.Invoke();
    }

    public void CompleteHealing(bool isContinuous = false)
    {
        if (!isHealing)
        {
            return;
        }

        // Add health (soul is now consumed continuously during healing)
        if (currentHealth < maxHealth)
        {
            Heal(1);
            OnHeartGained?.Invoke();
            OnHealComplete?.Invoke();
        }

        isHealing = false;
        
        // Only set cooldown if not continuous healing (continuous healing handles its own timing)
        if (!isContinuous)
        {
            lastHealTime = Time.time;
        }
    }

    public void CancelHealing(bool refundSoul = false)
    {
        if (!isHealing)
        {
            return;
        }

        isHealing = false;
        // Cooldown applies even on cancellation - always start cooldown when healing ends
        lastHealTime = Time.time;
        OnHealCancel?.Invoke();
    }

    public void AddMaxHealth(int amount)
    {
        // Raising the maximum raises current health by the same amount. A negative amount is not
        // clamped.
        maxHealth += amount;
        currentHealth += amount;
        OnHealthChanged?.Invoke(currentHealth, maxHealth);
    }

    private void DisableDepthOfField()
    {
        // Skip disabling depth of field on Intro_0 scene
        if (SceneManager.GetActiveScene().name == "Intro_0")
        {
            return;
        }

        // Find all volumes in the scene
        Volume[] volumes = FindObjectsByType<Volume>(FindObjectsSortMode.None);
        foreach (Volume volume in volumes)
        {
            // Use the volume's own profile, falling back to the shared one
            VolumeProfile profile = volume.profile != null ? volume.profile : volume.sharedProfile;
            
            if (profile != null && profile.TryGet(out DepthOfField dof))
            {
                dof.active = false;
                Debug.Log($"PlayerHealth.Respawn: Disabled Depth of Field in {volume.name}");
            }
        }
    }

}
