using UnityEngine;
using UnityEngine.Events;
using System.Collections;

/// <summary>
/// Shared health component for enemies.
/// Handles damage, knockback feedback, and death.
/// </summary>
[RequireComponent(typeof(KnockbackUp))]
public class EnemyHealth : MonoBehaviour
{
    [Header("Health")]
    public int maxHealth = 3;
    public int currentHealth;
    
    [Header("Damage Feedback")]
    [Tooltip("Horizontal force of knockback")]
    public float knockbackForceX = 8f;
    
    [Tooltip("Upward force of knockback arc")]
    public float knockbackForceY = 15f;
    
    [Tooltip("Downward force when hit from above")]
    public float knockbackDownForce = 20f;
    
    [Tooltip("Drag applied during knockback for smoother arc")]
    public float knockbackDrag = 0.1f;
    
    [Tooltip("Gravity scale during knockback for smoother arc")]
    public float knockbackGravityScale = 1.2f;
    
    [Tooltip("If true, grounded enemies ignore downward attacks")]
    public bool ignoreDownwardKnockbackWhenGrounded = true;
    
    [Tooltip("Duration of white flash")]
    public float flashDuration = 0.1f;
    
    [Tooltip("Material to use for white flash (leave empty to use default)")]
    public Material flashMaterial;
    
    [Tooltip("Optional death VFX")]
    public GameObject deathVFX;
    [Header("Death")]
    [Tooltip("Horizontal force of knockback on death (separate from damage knockback)")]
    public float deathKnockbackForceX = 12f;
    
    [Tooltip("Upward force of knockback arc on death")]
    public float deathKnockbackForceY = 20f;
    
    [Tooltip("Delay before destroying object after death")]
    public float deathDestroyDelay = 2.5f;
    
    [Tooltip("Flash white before death animation")]
    public bool flashOnDeath = true;
    
    [Tooltip("Duration of death flash")]
    public float deathFlashDuration = 0.2f;
    
    [Tooltip("Offset for death VFX spawn position")]
    public Vector2 deathVFXOffset = Vector2.zero;
    
    [Tooltip("Particle system for death particles")]
    public ParticleSystem deathParticles;
    
    [Tooltip("Color for death particles")]
    public Color deathParticleColor = new Color(1f, 0.5f, 0f, 1f);
    
    [Tooltip("Duration of fade out animation")]
    public float deathFadeDuration = 1.5f;
    
    [Tooltip("Delay before death animation starts")]
    public float deathAnimationDelay = 0f;
    
    [Header("Death Animation")]
    [Tooltip("Name of death trigger parameter in Animator (leave empty to skip)")]
    public string deathAnimationTrigger = "Death";
    
    [Tooltip("Wait for death animation to finish before fading")]
    public bool waitForDeathAnimation = true;
    
    [Tooltip("Wait for death animation to finish before falling to ground (allows animation to reposition enemy first)")]
    public bool fallAfterDeathAnimation = false;
    
    [Header("Boss Death Cinematic")]
    [Tooltip("Enable dramatic death sequence (time slowdown, heavy shake, freeze frame)")]
    public bool enableBossDeath = false;
    
    [Tooltip("Time scale at start of death (0.1 = very slow)")]
    public float bossDeathTimeScale = 0.1f;
    
    [Tooltip("Time scale at end of death animation (speeds up gradually)")]
    public float bossDeathEndTimeScale = 0.7f;
    
    [Tooltip("Duration of final transition to normal speed")]
    public float bossDeathSlowdownDuration = 0.3f;
    
    [Tooltip("Camera shake intensity for boss death")]
    public float bossDeathShakeIntensity = 2.5f;
    
    [Tooltip("Duration boss stays frozen in white flash")]
    public float bossDeathFreezeDuration = 0.8f;
    
    [Tooltip("Offset for boss death VFX")]
    public Vector2 bossDeathVFXOffset = Vector2.zero;
    
    [Tooltip("VFX to spawn during boss death freeze (radiate from boss)")]
    public GameObject bossDeathFreezeVFX;
    
    [Tooltip("Play death animation during slow-mo (before time returns to normal)")]
    public bool playDeathAnimInSlowMo = true;
    
    [Header("Particle Effects")]
    [Tooltip("Optional enemy death effect component")]
    public EnemyDeathEffect deathEffect;
    
    [Tooltip("Offset for death effect spawn position")]
    public Vector2 deathEffectOffset = Vector2.zero;
    
    [Tooltip("Fall to ground on death instead of locking position (for flying enemies)")]
    public bool fallToGroundOnDeath = false;
    
    [Tooltip("Lock position to ground during death animation to prevent falling through")]
    public bool lockToGroundOnDeath = true;
    
    [Tooltip("Maximum distance to fall when dying (0 = fall all the way to ground)")]
    public float maxFallDistance = 0f;
    
    [Tooltip("Gravity scale when falling to ground on death")]
    public float fallGravityScale = 1f;
    
    [Tooltip("Distance to raycast down to find ground")]
    public float groundDetectionDistance = 10f;
    
    [Tooltip("How high above the ground to keep the enemy during death animation")]
    public float groundOffsetOnDeath = 0.5f;
    
    [Tooltip("Layers considered as ground")]
    public LayerMask groundLayer = -1;
    
    [Header("Events")]
    public UnityEvent<int> OnDamageTaken;
    public UnityEvent OnDeath;
    
    private Rigidbody2D rb;
    private SpriteRenderer spriteRenderer;
    private Animator animator;
    private Material originalMaterial;
    private Color originalColor;
    private bool isDead = false;
    private bool deathFlipState = false; // Lock flip state during death
    private Transform spriteTransform; // Track sprite transform for flipping
    private float originalDrag;
    /// <summary>
    /// Overwritten in Awake from the Rigidbody2D if one is present.
    /// </summary>
    private float originalGravityScale = 1f; // Always start with gravity 1
    private float knockbackEndTime; // When knockback should end
    private bool isLockedToGround = false; // Track if enemy has landed and locked
    private bool isFlashing = false; // Track if enemy is currently flashing
    private bool lockedFlipState = false; // Actively lock flip during flash
    private bool currentLockedFlip = false; // The flip value to lock to
    private bool flashDisabledAnimator = false; // A flash has turned the animator off and not yet back on
    private bool bossDeathHoldsTimeScale = false; // The boss death sequence has slowed time and not yet restored it
    
    /// <summary>
    /// Public property to check if enemy is dead.
    /// </summary>
    public bool IsDead => isDead;
    
    /// <summary>
    /// Public property to check if enemy is being knocked back.
    /// </summary>
    public bool IsBeingKnockedBack => Time.time < knockbackEndTime;
    
    /// <summary>
    /// Public property to check if enemy is currently flashing.
    /// Used by movement scripts to avoid interfering with flash.
    /// </summary>
    public bool IsFlashing => isFlashing;
    
    /// <summary>
    /// Public property to check if enemy has landed and flip is locked.
    /// </summary>
    public bool IsFlipLocked => lockedFlipState;
    
    /// <summary>
    /// Get the locked flip value if currently locked.
    /// </summary>
    public bool LockedFlipValue => currentLockedFlip;
    
    /// <summary>
    /// Check if enemy has landed and locked to the ground.
    /// </summary>
    public bool IsLockedToGround => isLockedToGround;

    void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        animator = GetComponentInChildren<Animator>();
        
        // Cache sprite transform for flip overrides
        if (spriteRenderer != null)
        {
            spriteTransform = spriteRenderer.transform;
        }
        
        // Auto-setup death effect if not assigned
        if (deathEffect == null)
        {
            deathEffect = GetComponent<EnemyDeathEffect>();
        }
        
        if (spriteRenderer != null)
        {
            // Use .material to create instance so we don't modify shared material
            originalMaterial = spriteRenderer.material;
            originalColor = spriteRenderer.color;
        }
        
        if (rb != null)
        {
            originalDrag = rb.linearDamping;
            originalGravityScale = rb.gravityScale;
        }
        
        // Health starts full when Awake runs, whatever value currentHealth was given in the
        // Inspector.
        currentHealth = maxHealth;
    }
    
    void Update()
    {
        // Reset drag and gravity after knockback ends
        if (Time.time >= knockbackEndTime && rb != null && !isDead)
        {
            if (rb.linearDamping != originalDrag)
            {
                rb.linearDamping = originalDrag;
            }
            // Always reset to original gravity
            if (rb.gravityScale != originalGravityScale)
            {
                rb.gravityScale = originalGravityScale;
            }
        }
        
        // Check for ground landing when dying
        if (isDead && fallToGroundOnDeath && rb != null && !isLockedToGround)
        {
            CheckGroundLanding();
        }
    }
    
    void FixedUpdate()
    {
        // Check for ground landing more frequently during death fall
        if (isDead && fallToGroundOnDeath && rb != null && !isLockedToGround)
        {
            CheckGroundLanding();
        }
    }
    
    void CheckGroundLanding()
    {
        // Check if still moving upward significantly - don't lock until falling down
        if (rb.linearVelocity.y > 0.5f)
        {
            // Stays unlocked while the body still rises faster than 0.5 units per second, so a
            // death knockback arc is never frozen on its way up.
            return;
        }
        
        // Raycast from the bottom of the collider downward to detect ground
        Collider2D ownCollider = GetComponent<Collider2D>();
        Vector2 rayOrigin = transform.position;
        // The ray length is fixed at 1.5. groundDetectionDistance and maxFallDistance are not read
        // here.
        float rayDistance = 1.5f;
        if (ownCollider != null)
        {
            rayOrigin = new Vector2(ownCollider.bounds.center.x, ownCollider.bounds.min.y);
        }
        
        RaycastHit2D groundHit = Physics2D.Raycast(
            rayOrigin, 
            Vector2.down, 
            rayDistance, 
            groundLayer
        );
        
        if (groundHit.collider != null)
        {
            // Check if we're close to the ground (within a reasonable distance)
            // AND we're falling down (velocity.y < 0 or very small positive)
            if (groundHit.distance < 0.5f && Mathf.Abs(rb.linearVelocity.y) < 5f)
            {
                // Position slightly above ground to prevent falling through
                Vector2 groundPosition = transform.position;
                float colliderHeight = ownCollider != null ? ownCollider.bounds.extents.y : 0.5f;
                // Rests the collider center half its height above the hit point, plus
                // groundOffsetOnDeath. For example, hit at y=2, extents.y 0.6 and offset 0.5 gives
                // y=3.1.
                groundPosition.y = groundHit.point.y + colliderHeight + groundOffsetOnDeath;
                transform.position = groundPosition;
                
                // Stop falling and lock to ground
                rb.bodyType = RigidbodyType2D.Kinematic;
                rb.linearVelocity = Vector2.zero;
                isLockedToGround = true;
                DisableComponentsOnDeath();
            }
        }
    }
    
    void LateUpdate()
    {
        // ALWAYS enforce flip lock if active (overrides animations 100%)
        if (lockedFlipState && spriteRenderer != null)
        {
            if (isDead)
            {
                // Force flipX to false and control via transform scale
                spriteRenderer.flipX = false;
                
                // Apply flip to transform scale
                if (spriteTransform != null)
                {
                    Vector3 spriteScale = spriteTransform.localScale;
                    spriteScale.x = Mathf.Abs(spriteScale.x);
                    spriteTransform.localScale = spriteScale;
                }
                
                // Also apply to root transform if needed
                Vector3 rootScale = transform.localScale;
                // While dead, direction lives in the root scale sign and the sprite stays
                // unflipped. A locked flip of true gives a positive root x, false gives a negative
                // one.
                float targetRootScaleX = currentLockedFlip ? Mathf.Abs(rootScale.x) : -Mathf.Abs(rootScale.x);
                if (!Mathf.Approximately(rootScale.x, targetRootScaleX))
                {
                    rootScale.x = targetRootScaleX;
                    transform.localScale = rootScale;
                }
            }
            else
            {
                // Normal enforcement: force sprite flipX to match locked direction
                spriteRenderer.flipX = currentLockedFlip;
                
                // Ensure root scale is positive (transform scale controls direction for flipped enemies)
                Vector3 rootScale = transform.localScale;
                // While alive and flashing, direction comes from flipX, so a negative root scale
                // would invert it a second time.
                if (rootScale.x < 0)
                {
                    rootScale.x = Mathf.Abs(rootScale.x);
                    transform.localScale = rootScale;
                }
            }
        }
    }
    
    void OnAnimatorMove()
    {
        // During death, enforce locked flip AFTER animator applies root motion
        if (isDead)
        {
            if (lockedFlipState && spriteRenderer != null)
            {
                // Re-enforce the locked flip after animator has moved
                // This prevents animator from overwriting our flip lock
                if (spriteRenderer.flipX != currentLockedFlip)
                {
                    spriteRenderer.flipX = currentLockedFlip;
                }
            }
            
            // If falling on death and not locked, force rigidbody to follow animator's X position but stay at ground level
            if (fallToGroundOnDeath && rb != null)
            {
                Vector3 pos = transform.position;
                // Restore X position (keep flip at ground level but allow healthy X movement)
                pos.x = transform.position.x;
                
                // Only keep Y fixed at ground position (allow Y adjustment before ground lock)
                if (isLockedToGround)
                {
                    pos.y = transform.position.y; // Lock Y at ground level
                }
                
                transform.position = pos;
            }
        }
    }

    /// <summary>
    /// Apply damage and knockback to this enemy.
    /// </summary>
    public void TakeDamage(int damage, Vector2 knockbackDirection)
    {
        if (isDead)
        {
            return;
        }
        
        currentHealth -= damage;
        // Clamped at zero, so overkill damage still reads as 0 health. A negative damage value
        // raises health without the maxHealth cap in Heal.
        currentHealth = Mathf.Max(0, currentHealth);
        
        OnDamageTaken?.Invoke(damage);
        
        // Play hit effect on every hit
        if (deathEffect != null)
        {
            deathEffect.PlayHitEffect();
        }
        
        // If this hit kills the enemy, lock sprite to face opposite of player
        if (currentHealth <= 0)
        {
            if (spriteRenderer != null)
            {
                // On a killing hit the sprite is set to face away from the player. Die then locks
                // this flipX value as currentLockedFlip.
                GameObject playerGO = GameObject.FindGameObjectWithTag("Player");
                Transform playerTransform = playerGO?.transform;
                if (playerTransform != null)
                {
                    // Face opposite direction of player
                    bool playerIsLeft = playerTransform.position.x < transform.position.x;
                    spriteRenderer.flipX = playerIsLeft; // Face away from player
                }
                else
                {
                    // Fallback: use knockback direction if no player found
                    if (knockbackDirection.x != 0f)
                    {
                        spriteRenderer.flipX = knockbackDirection.x > 0;
                    }
                }
            }
            
            Die(knockbackDirection);
            return; // Skip normal knockback and flash when dying
        }
        
        // Apply knockback
        ApplyKnockback(knockbackDirection);
        
        // Flash white (only if not dying)
        StartFlash();
    }
    
    void ApplyKnockback(Vector2 direction)
    {
        if (rb == null)
        {
            return;
        }
        
        Vector2 knockbackVelocity = Vector2.zero;
        bool isGrounded = IsGrounded();
        
        // Check if this is a downward knockback
        if (direction == Vector2.down)
        {
            // Ignore downward knockback for grounded enemies
            if (ignoreDownwardKnockbackWhenGrounded && isGrounded)
            {
                return;
            }
            // Apply downward knockback for airborne enemies
            knockbackVelocity = new Vector2(0f, -knockbackDownForce);
        }
        else if (direction == Vector2.up)
        {
            // Upward knockback (from bounce/pogo)
            knockbackVelocity = new Vector2(0f, knockbackForceY * 1.5f);
        }
        else
        {
            // Horizontal + upward knockback for arc
            knockbackVelocity = new Vector2(
                direction.normalized.x * knockbackForceX, 
                knockbackForceY
            );
        }
        
        // Temporarily increase drag and gravity for smoother arc
        rb.linearDamping = knockbackDrag;
        rb.gravityScale = knockbackGravityScale;
        rb.linearVelocity = knockbackVelocity;
        // Update restores drag and gravity once this time has passed. This applies only while
        // alive.
        knockbackEndTime = Time.time + 0.5f; // Knockback lasts for 0.5 seconds
    }
    
    bool IsGrounded()
    {
        if (rb == null)
        {
            return false;
        }
        
        // Raycast downward to check if enemy is touching ground
        RaycastHit2D hit = Physics2D.Raycast(
            transform.position, 
            Vector2.down, 
            0.2f, // ground check distance
            LayerMask.GetMask("Ground", "Platform")
        );
        
        return hit.collider != null;
    }
    
    void StartFlash()
    {
        if (spriteRenderer == null)
        {
            return;
        }
        
        isFlashing = true;
        lockedFlipState = true;
        currentLockedFlip = spriteRenderer.flipX; // Capture current flip when flash starts
        
        // Stop any existing flash coroutine to prevent stacking; one cut short gives the animator back first
        if (flashDisabledAnimator) animator.enabled = true;
        StopAllCoroutines();
        StartCoroutine(FlashRoutine());
    }
    
    System.Collections.IEnumerator FlashRoutine()
    {
        // Disable animator so flip lock in LateUpdate() is not overridden
        bool wasAnimatorEnabled = false;
        if (animator != null)
        {
            wasAnimatorEnabled = animator.enabled;
            flashDisabledAnimator = wasAnimatorEnabled;
            animator.enabled = false;
        }
        
        // Apply flash material to change sprite color
        if (flashMaterial != null)
        {
            spriteRenderer.flipX = false;
            Vector3 flashScale = spriteTransform.localScale;
            // With a flash material, direction is carried by the child sprite scale sign instead
            // of flipX. It is reset to positive when the flash ends.
            if (currentLockedFlip)
            {
                flashScale.x = -Mathf.Abs(flashScale.x);
            }
            else
            {
                flashScale.x = Mathf.Abs(flashScale.x);
            }
            spriteTransform.localScale = flashScale;
            
            spriteRenderer.material = flashMaterial;
        }
        
        // Wait for flash duration
        yield return new WaitForSeconds(flashDuration);
        
        // Revert to original material and restore flip state (even if dead, for proper locked flip)
        // Only restore material if we're not in death flash
        if (!isDead)
        {
            if (flashMaterial != null)
            {
                spriteRenderer.material = originalMaterial;
                Vector3 flashScale = spriteTransform.localScale;
                flashScale.x = Mathf.Abs(flashScale.x);
                spriteTransform.localScale = flashScale;
                
                // Restore flip state after flash ends
                spriteRenderer.flipX = currentLockedFlip;
            }
            else
            {
                // Fallback: revert color
                spriteRenderer.color = originalColor;
            }
        }
        
        // Flash ended - allow animations to control flip again
        isFlashing = false;
        lockedFlipState = false;
        
        // Wait one more frame before restoring animator to ensure lock is released
        yield return null;
        
        // Restore animator
        if (animator != null && wasAnimatorEnabled) animator.enabled = true;
        flashDisabledAnimator = false;
    }

    void Die(Vector2 knockbackDirection)
    {
        if (isDead)
        {
            return;
        }
        
        isDead = true;
        
        // Lock flip state immediately based on current sprite flip
        if (spriteRenderer != null)
        {
            currentLockedFlip = spriteRenderer.flipX;
            lockedFlipState = true;
        }
        
        // Apply death knockback (stronger than damage knockback)
        if (rb != null)
        {
            // Calculate death knockback velocity from direction
            Vector2 deathKnockbackVelocity = new Vector2(
                knockbackDirection.normalized.x * deathKnockbackForceX,
                deathKnockbackForceY
            );
            
            rb.linearDamping = knockbackDrag;
            // Set gravity scale higher if falling to ground, otherwise use knockback gravity
            rb.gravityScale = fallToGroundOnDeath ? fallGravityScale : knockbackGravityScale;
            rb.linearVelocity = deathKnockbackVelocity;
        }
        
        // Let falling enemies drop under physics without tunneling or spinning
        if (rb != null && fallToGroundOnDeath)
        {
            rb.bodyType = RigidbodyType2D.Dynamic;
            rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
            rb.constraints = RigidbodyConstraints2D.FreezeRotation;
        }
        
        // Notify other systems
        OnDeath?.Invoke();
        
        // Handle flashing if enabled
        if (flashOnDeath && spriteRenderer != null)
        {
            StartCoroutine(DeathSequence());
        }
        else
        {
            // No flash, just play effects and animation
            PlayDeathEffects();
            TriggerDeathAnimation();
        }
        
        // Destroy the enemy after delay (only if not falling to ground and not in boss death mode)
        // Boss death mode handles its own destroy timing in its death sequence
        if (!fallToGroundOnDeath && !enableBossDeath)
        {
            DisableComponentsOnDeath();
            
            if (deathDestroyDelay > 0)
            {
                // This timer can destroy the object before FadeOutAndDestroy finishes. With the
                // defaults that is 2.5 s.
                Destroy(gameObject, deathDestroyDelay);
            }
        }
    }
    
    IEnumerator DeathSequence()
    {
        if (enableBossDeath)
        {
            // Boss death cinematic - full dramatic sequence
            yield return StartCoroutine(BossDeathSequence());
        }
        else
        {
            // Regular death flash
            // Apply death flash material to change sprite color
            if (flashMaterial != null)
            {
                spriteRenderer.flipX = false;
                Vector3 flashScale = spriteTransform.localScale;
                // Same sprite-scale flip carrying as in FlashRoutine, used for the death flash.
                if (currentLockedFlip)
                {
                    flashScale.x = -Mathf.Abs(flashScale.x);
                }
                else
                {
                    flashScale.x = Mathf.Abs(flashScale.x);
                }
                spriteTransform.localScale = flashScale;
                
                spriteRenderer.material = flashMaterial;
            }
            
            // Wait for death flash duration
            yield return new WaitForSeconds(deathFlashDuration);
            
            // Revert to original material
            if (flashMaterial != null)
            {
                spriteRenderer.material = originalMaterial;
                spriteRenderer.flipX = false;
                Vector3 flashScale = spriteTransform.localScale;
                flashScale.x = Mathf.Abs(flashScale.x);
                spriteTransform.localScale = flashScale;
                
                Vector3 rootScale = transform.localScale;
                // After the flash, direction moves to the root scale, matching the dead branch of
                // LateUpdate.
                if (currentLockedFlip)
                {
                    rootScale.x = Mathf.Abs(rootScale.x);
                }
                else
                {
                    rootScale.x = -Mathf.Abs(rootScale.x);
                }
                transform.localScale = rootScale;
            }
            
            // Play death effects (particles, animation)
            PlayDeathEffects();
            TriggerDeathAnimation();
        }
    }
    
    /// <summary>
    /// Dramatic boss death sequence:
    /// 1. Camera shake
    /// 2. Time scale down (very slow)
    /// 3. Freeze frame with white flash
    /// 4. Death animation in slow motion
    /// 5. Gradual speed up to normal
    /// 6. Final death effects
    /// </summary>
    IEnumerator BossDeathSequence()
    {
        // Store original time scale
        float originalTimeScale = Time.timeScale;
        
        // 1. Trigger heavy screen shake
        if (CameraShake.Instance != null)
        {
            CameraShake.Instance.AddTrauma(bossDeathShakeIntensity);
        }
        
        // 2. Slow down time
        Time.timeScale = bossDeathTimeScale;
        bossDeathHoldsTimeScale = true;
        
        // 3. Freeze frame with white flash
        if (flashMaterial != null)
        {
            spriteRenderer.flipX = false;
            Vector3 flashScale = spriteTransform.localScale;
            if (currentLockedFlip)
            {
                flashScale.x = -Mathf.Abs(flashScale.x);
            }
            else
            {
                flashScale.x = Mathf.Abs(flashScale.x);
            }
            spriteTransform.localScale = flashScale;
            spriteRenderer.material = flashMaterial;
        }
        
        // Spawn boss death freeze VFX (radiates from boss center)
        if (bossDeathFreezeVFX != null)
        {
            Vector2 vfxPosition = (Vector2)transform.position + bossDeathVFXOffset;
            GameObject freezeVFX = Instantiate(bossDeathFreezeVFX, vfxPosition, Quaternion.identity);
            freezeVFX.transform.SetParent(transform);
        }
        
        // Realtime wait, because Time.timeScale was just lowered. A scaled 0.8 s wait at scale 0.1
        // would take 8 real seconds.
        yield return new WaitForSecondsRealtime(bossDeathFreezeDuration);
        
        // 4. Revert material and play death animation
        if (flashMaterial != null)
        {
            spriteRenderer.material = originalMaterial;
            spriteRenderer.flipX = false;
            Vector3 flashScale = spriteTransform.localScale;
            flashScale.x = Mathf.Abs(flashScale.x);
            spriteTransform.localScale = flashScale;
            
            Vector3 rootScale = transform.localScale;
            if (currentLockedFlip)
            {
                rootScale.x = Mathf.Abs(rootScale.x);
            }
            else
            {
                rootScale.x = -Mathf.Abs(rootScale.x);
            }
            transform.localScale = rootScale;
        }
        
        // Play death effects BEFORE animation slows down (spawn at normal time)
        PlayDeathEffects();
        
        // If playing death anim in slow-mo, trigger it and let it play during slow
        if (playDeathAnimInSlowMo)
        {
            TriggerDeathAnimation();
            
            // Wait for animation to finish during slow-mo
            if (animator != null && !string.IsNullOrEmpty(deathAnimationTrigger))
            {
                // Give the animator a moment to process the trigger
                yield return new WaitForSecondsRealtime(0.1f);
                
                // Let animation play during full slow-mo
                AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
                
                // normalizedTime is read after each frame. If the death state loops or never
                // becomes the current state, this loop keeps waiting and time stays slowed.
                while (stateInfo.normalizedTime < 1f)
                {
                    // Gradually speed up death animation from bossDeathTimeScale to bossDeathEndTimeScale
                    float animProgress = stateInfo.normalizedTime;
                    // Time scale follows animation progress. With 0.1 start, 0.7 end and the clip
                    // at 0.5, the scale is 0.4.
                    Time.timeScale = Mathf.Lerp(bossDeathTimeScale, bossDeathEndTimeScale, animProgress);
                    
                    yield return null;
                    stateInfo = animator.GetCurrentAnimatorStateInfo(0);
                }
            }
        }
        
        // 5. Gradually speed up time back to normal
        float elapsedTime = 0f;
        while (elapsedTime < bossDeathSlowdownDuration)
        {
            // Unscaled delta is used because the time scale is what is being changed here. Scaled
            // time would stretch this ramp.
            elapsedTime += Time.unscaledDeltaTime;
            // A zero duration skips the loop, and timeScale is then set straight to the original
            // value below.
            float progress = elapsedTime / bossDeathSlowdownDuration;
            
            // Smooth easing from bossEndTimeScale to normal
            progress = Mathf.SmoothStep(0f, 1f, progress);
            Time.timeScale = Mathf.Lerp(bossDeathEndTimeScale, originalTimeScale, progress);
            
            yield return null;
        }
        
        // 6. Back to normal time
        Time.timeScale = originalTimeScale;
        bossDeathHoldsTimeScale = false;
        
        // If we didn't play death anim during slow-mo, trigger it now at normal speed
        if (!playDeathAnimInSlowMo)
        {
            TriggerDeathAnimation();
        }
    }
    
    void TriggerDeathAnimation()
    {
        // ALWAYS enable animator for death animation (even if normally disabled)
        if (animator != null)
        {
            animator.enabled = true;
        }
        
        if (deathAnimationDelay > 0)
        {
            StartCoroutine(DelayedDeathAnimation());
        }
        else
        {
            // Trigger death animation immediately
            if (animator != null && !string.IsNullOrEmpty(deathAnimationTrigger))
            {
                animator.SetTrigger(deathAnimationTrigger);
            }
        }
    }
    
    System.Collections.IEnumerator DelayedDeathAnimation()
    {
        yield return new WaitForSeconds(deathAnimationDelay);
        
        if (animator != null && !string.IsNullOrEmpty(deathAnimationTrigger))
        {
            animator.SetTrigger(deathAnimationTrigger);
        }
    }
    
    void PlayDeathEffects()
    {
        // Play death sprite flip effect (using .flipX only, no transform scale)
        if (spriteRenderer != null)
        {
            // Store flip state before death sequence
            deathFlipState = currentLockedFlip;
            spriteRenderer.flipX = currentLockedFlip;
        }
        
        // Spawn death VFX with offset
        if (deathVFX != null)
        {
            Vector2 vfxPosition = (Vector2)transform.position + deathVFXOffset;
            GameObject.Instantiate(deathVFX, vfxPosition, Quaternion.identity);
        }
        
        // Spawn particles (will spawn mid-air)
        SpawnDeathParticles();
        
        // Disable components and colliders (unless falling to ground)
        if (!fallToGroundOnDeath)
        {
            DisableComponentsOnDeath();
        }
        
        // handled in OnAnimatorMove when falling
        if (lockToGroundOnDeath && !fallToGroundOnDeath)
        {
            // Non-falling deaths count as grounded at once, since no landing check runs for them.
            isLockedToGround = true;
        }
        
        // If falling to ground, wait before spawning effect/destroying
        if (fallToGroundOnDeath)
        {
            // Wait for ground landing in CheckGroundLanding/FixedUpdate, then spawn effect
            StartCoroutine(WaitForGroundThenFade());
        }
        else
        {
            // Normal death - spawn effect immediately at current position
            PlayGroundedDeathEffect();
            StartCoroutine(FadeOutAndDestroy());
        }
    }
    
    void PlayGroundedDeathEffect()
    {
        // Play enemy death effect on ground if available
        if (deathEffect != null)
        {
            // Spawn death effect with offset applied to enemy position
            Vector2 effectPosition = (Vector2)transform.position + deathEffectOffset;
            
            // Temporarily move to effect position
            transform.position = effectPosition;
            deathEffect.PlayDeathEffect();
            
            // Move back by the offset
            transform.position = (Vector2)transform.position - deathEffectOffset;
        }
    }
    
    void DisableComponentsOnDeath()
    {
        // Without colliders a dynamic body falls through the floor, so it is held where it is
        if (rb != null)
        {
            rb.bodyType = RigidbodyType2D.Kinematic;
            rb.linearVelocity = Vector2.zero;
        }
        
        // Disable all colliders first
        Collider2D[] allColliders = GetComponents<Collider2D>();
        foreach (var collider in allColliders)
        {
            collider.enabled = false;
        }
        
        // Disable all scripts except this one (EnemyHealth)
        MonoBehaviour[] allScripts = GetComponents<MonoBehaviour>();
        foreach (var script in allScripts)
        {
            // Don't disable EnemyHealth or essential components
            if (script != this && script != animator && 
                !(script is BushEnemyAudioController || 
                  script is FlyingEnemyAudioController || 
                  script is EnemyAudioController || 
                  script is BossAudioController))
            {
                script.enabled = false;
            }
        }
    }
    
    IEnumerator WaitForGroundThenFade()
    {
        // Rigidbody might be missing or already disabled
        if (rb == null)
        {
            // Fallback: just fade in place
            yield return StartCoroutine(FadeOutAndDestroy());
            yield break;
        }
        
        // Wait until enemy lands and is locked to ground
        float maxWaitTime = 10f; // Safety timeout
        float elapsedTime = 0f;
        
        // Gives up after about 10 s of physics steps, so an enemy that never lands still fades and
        // is destroyed.
        while (!isLockedToGround && elapsedTime < maxWaitTime)
        {
            yield return new WaitForFixedUpdate();
            elapsedTime += Time.fixedDeltaTime;
        }
        
        // Add a small delay after landing
        yield return new WaitForSeconds(0.2f);
        
        // Enemy has landed - spawn death effect at ground level
        PlayGroundedDeathEffect();
        
        // Now play fade out and destroy (will wait for death animation if enabled)
        yield return StartCoroutine(FadeOutAndDestroy());
    }
    
    IEnumerator FadeOutAndDestroy()
    {
        // Wait for death animation to finish if enabled
        if (waitForDeathAnimation && animator != null)
        {
            // Wait for animation to be in Death state
            yield return new WaitForEndOfFrame();
            
            // Wait for animation to complete (max 5 seconds as fallback)
            float maxWaitTime = 5f;
            float elapsedWaitTime = 0f;
            
            while (elapsedWaitTime < maxWaitTime)
            {
                AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
                
                // Check if current state is the death state
                if (stateInfo.IsName("flydeath") || stateInfo.IsName("death") || stateInfo.IsName("Death"))
                {
                    // Wait for the animation to finish (normalized time reaches 1 or animation completes)
                    float animLength = stateInfo.length;
                    // Scaled wait for the full clip length from the moment the state is seen,
                    // regardless of how far the clip has already played.
                    yield return new WaitForSeconds(animLength);
                    break;
                }
                
                yield return new WaitForFixedUpdate();
                elapsedWaitTime += Time.fixedDeltaTime;
            }
            
            // Remove animator after death animation finishes
            if (animator != null)
            {
                // Removing the Animator stops it from overriding position, flip or color during
                // the fade.
                Destroy(animator);
            }
        }
        
        // Lock rigidbody to prevent falling through when collider is disabled
        if (rb != null)
        {
            // Kinematic with zero gravity, so the body does not drop once the colliders below are
            // disabled.
            rb.bodyType = RigidbodyType2D.Kinematic;
            rb.gravityScale = 0f;
        }
        
        // Disable all colliders
        Collider2D[] allColliders = GetComponents<Collider2D>();
        foreach (var collider in allColliders)
        {
            collider.enabled = false;
        }
        
        // Fade out
        float elapsedTime = 0f;
        Color startColor = spriteRenderer != null ? spriteRenderer.color : Color.white;
        
        while (elapsedTime < deathFadeDuration)
        {
            elapsedTime += Time.deltaTime;
            // Alpha falls linearly. Halfway through a 1.5 s fade, at 0.75 s, alpha is 0.5. A zero
            // duration skips the fade.
            float alpha = Mathf.Lerp(1f, 0f, elapsedTime / deathFadeDuration);
            
            if (spriteRenderer != null)
            {
                Color newColor = startColor;
                newColor.a = alpha;
                spriteRenderer.color = newColor;
            }
            
            yield return null;
        }
        
        // Destroy enemy after fade, once a boss death sequence has given time its scale back
        while (bossDeathHoldsTimeScale) yield return null;
        Destroy(gameObject);
    }
    
    void SpawnDeathParticles()
    {
        if (deathParticles != null)
        {
            ParticleSystem particles = Instantiate(deathParticles, transform.position, Quaternion.identity);
            
            // Set particle color
            var main = particles.main;
            main.startColor = deathParticleColor;
            
            particles.Play();
            
            // Destroy after particles finish
            Destroy(particles.gameObject, main.startLifetime.constantMax + 1f);
        }
    }
    
    /// <summary>
    /// Heal this enemy by a specific amount.
    /// </summary>
    public void Heal(int amount)
    {
        if (isDead)
        {
            return;
        }
        
        // Capped at maxHealth. Dead enemies cannot be healed.
        currentHealth = Mathf.Min(maxHealth, currentHealth + amount);
    }
}
