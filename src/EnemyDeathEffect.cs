/*
 * Spawns short-lived visual effects at an enemy's position. On hit it spawns an optional particle
 * prefab and an optional animated sprite prefab. On death it spawns the same pair, then schedules
 * two optional orange effects with Invoke, each after its own delay. The spawn point is the sprite
 * renderer's world position when one is assigned or found in Awake, otherwise this object's
 * position, and each animation prefab adds its own Y offset. Every effect is instantiated with no
 * parent and no rotation, then destroyed on a timer (fixed for particles, configurable for
 * animations), so callers only need to call PlayHitEffect or PlayDeathEffect.
 */
using UnityEngine;

/// <summary>
/// Handles 2D sprite animation effects when enemies are hit or destroyed.
/// Supports both legacy particle prefabs and new sprite animation prefabs.
/// </summary>
public class EnemyDeathEffect : MonoBehaviour
{
    [Header("Particle Prefabs (Legacy)")]
    [Tooltip("Leaf particle prefab to spawn on hit")]
    public GameObject hitLeafParticlePrefab;
    
    [Tooltip("Leaf particle prefab to spawn on death")]
    public GameObject deathLeafParticlePrefab;
    
    [Tooltip("Orange soul particle prefab (optional)")]
    public GameObject orangeSoulParticlePrefab;
    
    [Header("Sprite Animation Prefabs")]
    [Tooltip("Animated sprite effect to spawn on hit (plays at enemy position)")]
    public GameObject hitAnimationPrefab;
    
    [Tooltip("Animated sprite effect to spawn on death (plays at enemy position)")]
    public GameObject deathAnimationPrefab;
    
    [Tooltip("Orange death animation (EnemyDeathOrange) to spawn after delay")]
    public GameObject orangeDeathAnimationPrefab;
    
    [Header("Sprite Animation Offsets")]
    [Tooltip("Y-axis offset for hit animation prefab")]
    public float hitAnimationOffsetY = 0f;
    
    [Tooltip("Y-axis offset for death animation prefab")]
    public float deathAnimationOffsetY = 0f;
    
    [Tooltip("Y-axis offset for orange death animation prefab")]
    public float orangeDeathAnimationOffsetY = 0f;
    
    [Tooltip("Optional sprite renderer for positioning (if null, uses transform position)")]
    public SpriteRenderer enemySpriteRenderer;
    
    [Header("Effect Settings")]
    [Tooltip("Delay before orange particles appear")]
    public float orangeParticleDelay = 0.5f;
    
    [Tooltip("Delay before orange death animation appears")]
    public float orangeDeathAnimationDelay = 0.3f;
    
    [Tooltip("Lifetime for hit animation effect")]
    public float hitAnimationLifetime = 1f;
    
    [Tooltip("Lifetime for death animation effect")]
    public float deathAnimationLifetime = 2f;
    
    [Tooltip("Lifetime for orange death animation effect")]
    public float orangeDeathAnimationLifetime = 2f;

    private void Awake()
    {
        // Auto-find sprite renderer if not assigned
        if (enemySpriteRenderer == null)
        {
            // Searches this object and then its children, so a renderer on the root also counts.
            // If none is found the field stays null and every spawn falls back to
            // transform.position.
            enemySpriteRenderer = GetComponentInChildren<SpriteRenderer>();
        }
    }

    /// <summary>
    /// Called when enemy takes damage
    /// </summary>
    public void PlayHitEffect()
    {
        // The position is read on each call, so effects follow an enemy that has moved since the
        // last hit.
        Vector3 spawnPos = enemySpriteRenderer != null 
            ? enemySpriteRenderer.transform.position 
            : transform.position;
        
        // Spawn leaf particle effect
        if (hitLeafParticlePrefab != null)
        {
            GameObject particleEffect = Instantiate(hitLeafParticlePrefab, spawnPos, Quaternion.identity);
            ParticleSystem ps = particleEffect.GetComponent<ParticleSystem>();
            if (ps != null)
            {
                // Play is called explicitly, so the effect still starts if the prefab's system is
                // not set to play on awake.
                ps.Play();
            }
            // The particle object is destroyed after a fixed 3 seconds, whatever the system's own
            // duration, and unlike the animations this is not configurable.
            Destroy(particleEffect, 3f);
        }
        
        // Spawn sprite animation prefab for hit (plays at enemy position)
        if (hitAnimationPrefab != null)
        {
            // Only Y is offset: a sprite at (2, 1, 0) with hitAnimationOffsetY 0.5 spawns the
            // animation at (2, 1.5, 0).
            Vector3 animationPos = spawnPos + new Vector3(0, hitAnimationOffsetY, 0);
            GameObject animationEffect = Instantiate(hitAnimationPrefab, animationPos, Quaternion.identity);
            Animator animator = animationEffect.GetComponent<Animator>();
            if (animator != null)
            {
                // Enabling the Animator lets a prefab saved with it disabled still play. Without
                // an Animator the object is still spawned and later destroyed.
                animator.enabled = true;
            }
            // Destroy based on configured lifetime
            Destroy(animationEffect, hitAnimationLifetime);
        }
    }

    /// <summary>
    /// Called when enemy is destroyed
    /// </summary>
    public void PlayDeathEffect()
    {
        Vector3 spawnPos = enemySpriteRenderer != null 
            ? enemySpriteRenderer.transform.position 
            : transform.position;
        
        // Spawn death leaf particle effect
        if (deathLeafParticlePrefab != null)
        {
            GameObject particleEffect = Instantiate(deathLeafParticlePrefab, spawnPos, Quaternion.identity);
            ParticleSystem ps = particleEffect.GetComponent<ParticleSystem>();
            if (ps != null)
            {
                ps.Play();
            }
            // Death particles live for a fixed 4 seconds, one second longer than hit particles.
            Destroy(particleEffect, 4f);
        }
        
        // Spawn sprite animation prefab for death (plays at enemy position)
        if (deathAnimationPrefab != null)
        {
            Vector3 animationPos = spawnPos + new Vector3(0, deathAnimationOffsetY, 0);
            GameObject animationEffect = Instantiate(deathAnimationPrefab, animationPos, Quaternion.identity);
            Animator animator = animationEffect.GetComponent<Animator>();
            if (animator != null)
            {
                animator.enabled = true;
            }
            // Destroy based on configured lifetime
            Destroy(animationEffect, deathAnimationLifetime);
        }
        
        // Optional: Spawn orange particles after delay
        if (orangeSoulParticlePrefab != null)
        {
            // The delayed spawns run only if this component still exists when the delay ends,
            // because a destroyed MonoBehaviour's pending Invoke calls do not fire. Destroying the
            // enemy at once after calling this drops both orange effects.
            Invoke(nameof(SpawnOrangeParticles), orangeParticleDelay);
        }
        
        // Spawn orange death animation after delay
        if (orangeDeathAnimationPrefab != null)
        {
            // This delay is independent of orangeParticleDelay, so with the defaults the animation
            // (0.3 s) appears before the particles (0.5 s).
            Invoke(nameof(SpawnOrangeDeathAnimation), orangeDeathAnimationDelay);
        }
    }
    
    private void SpawnOrangeParticles()
    {
        // The position is taken when the delayed call fires, not at death, so the effect appears
        // where the enemy is after the delay.
        Vector3 spawnPos = enemySpriteRenderer != null 
            ? enemySpriteRenderer.transform.position 
            : transform.position;
            
        // The prefab is checked again because the field may have been cleared during the delay.
        if (orangeSoulParticlePrefab != null)
        {
            GameObject orangeEffect = Instantiate(orangeSoulParticlePrefab, spawnPos, Quaternion.identity);
            ParticleSystem ps = orangeEffect.GetComponent<ParticleSystem>();
            if (ps != null)
            {
                ps.Play();
            }
            Destroy(orangeEffect, 3f);
        }
    }
    
    private void SpawnOrangeDeathAnimation()
    {
        Vector3 spawnPos = enemySpriteRenderer != null 
            ? enemySpriteRenderer.transform.position 
            : transform.position;
            
        if (orangeDeathAnimationPrefab != null)
        {
            // The orange animation has its own Y offset, separate from the death animation's
            // offset.
            Vector3 animationPos = spawnPos + new Vector3(0, orangeDeathAnimationOffsetY, 0);
            GameObject orangeAnimationEffect = Instantiate(orangeDeathAnimationPrefab, animationPos, Quaternion.identity);
            Animator animator = orangeAnimationEffect.GetComponent<Animator>();
            if (animator != null)
            {
                animator.enabled = true;
            }
            // Destroy based on configured lifetime
            Destroy(orangeAnimationEffect, orangeDeathAnimationLifetime);
        }
    }
}
