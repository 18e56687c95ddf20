/*
 * Runs the boss's behaviour as a per-frame state machine: it sleeps until the player is near, then
 * plays an alert and shows the title card, then walks toward the player and picks a club slam or a
 * shockwave by distance and cooldown. Starting an attack only sets an animator trigger. The attack
 * clips then call the AnimEvent_ methods, which apply damage, effects, camera shake and shockwave
 * spawns. AnimEvent_AttackEnd hands control back to movement. Every offset is mirrored by
 * facingDirection, so hitboxes and effects follow the side the boss faces.
 */
using UnityEngine;

[RequireComponent(typeof(EnemyHealth))]
[RequireComponent(typeof(Rigidbody2D))]
public class BossEnemyNew : MonoBehaviour, IAttackable
{
    [Header("Detection & Activation")]
    [Tooltip("Distance at which boss detects player and plays alert")]
    public float detectionRange = 10f;
    [Tooltip("How long the alert animation takes")]
    public float alertDuration = 1.5f;
    
    [Header("Movement")]
    [Tooltip("Speed when walking towards player")]
    public float walkSpeed = 3f;
    [Tooltip("Distance to maintain from player (stops moving if closer)")]
    public float stopDistance = 3f;
    [Tooltip("Distance at which boss starts walking towards player")]
    public float maxDistance = 8f;
    
    [Header("Club Slam Attack")]
    [Tooltip("Range for club slam attack")]
    public float clubAttackRange = 4f;
    [Tooltip("Damage dealt by club slam")]
    public int clubDamage = 2;
    [Tooltip("Cooldown between club attacks")]
    public float clubCooldown = 2.5f;
    [Tooltip("Club attack hitbox offset from boss position")]
    public Vector2 clubHitboxOffset = new Vector2(2.5f, 0f);
    [Tooltip("Club attack hitbox size")]
    public Vector2 clubHitboxSize = new Vector2(3f, 2f);
    
    [Tooltip("Shockwave prefab to spawn")]
    public GameObject shockwavePrefab;
    [Header("Shockwave Attack")]
    [Tooltip("Range for shockwave attack")]
    public float shockwaveAttackRange = 8f;
    [Tooltip("Minimum range for shockwave (won't use if too close)")]
    public float shockwaveMinRange = 4.5f;
    [Tooltip("Cooldown between shockwave attacks")]
    public float shockwaveCooldown = 5f;
    [Tooltip("Extra cooldown added after performing a shockwave attack")]
    public float shockwaveExtraCooldown = 2f;
    [Tooltip("Offset for shockwave spawn position (from boss position, usually matches weapon impact point)")]
    public Vector2 shockwaveSpawnOffset = new Vector2(2f, -1.5f);
    
    [Header("Visual Effects")]
    [Tooltip("VFX spawned when boss swings weapon")]
    public GameObject weaponSwingVFX;
    [Tooltip("Offset for weapon swing VFX")]
    public Vector2 swingVFXOffset = new Vector2(2f, 1f);
    [Tooltip("VFX spawned when weapon hits ground")]
    public GameObject groundImpactVFX;
    [Tooltip("Offset for ground impact VFX")]
    public Vector2 impactVFXOffset = new Vector2(2f, -1.5f);
    [Tooltip("Lifetime for ground impact VFX before destroying")]
    public float groundImpactVFXLifetime = 1.5f;
    
    [Header("Camera Shake")]
    [Tooltip("Shake intensity when club/shockwave hits ground")]
    public float groundSlamShake = 0.6f;
    [Tooltip("Shake intensity when boss dies")]
    public float deathShake = 0.9f;
    [Tooltip("Shake intensity per footstep while walking")]
    public float footstepShake = 0.12f;
    [Tooltip("How many footsteps per second")]
    public float footstepFrequency = 2f;
    
    [Tooltip("Alert animation trigger name")]
    public string alertTrigger = "Alert";
    [Tooltip("Walk animation bool name")]
    public string walkBool = "Walk";
    [Tooltip("Club attack trigger name")]
    public string clubAttackTrigger = "Attack";
    [Tooltip("Shockwave attack trigger name")]
    public string shockwaveAttackTrigger = "ShockwaveAttack";
    [Header("Animation")]
    [Tooltip("Animator component (auto-found if not set)")]
    public Animator animator;
    
    [Tooltip("Audio controller reference")]
    public BossAudioController audioController;
    
    [Tooltip("Title card UI for boss intro")]
    public BossTitleCard titleCard;
    
    [Header("Damage")]
    [Tooltip("Damage dealt on contact with player")]
    public int contactDamage = 1;
    
    [Header("Direction Change")]
    [Tooltip("Minimum time between direction changes")]
    public float directionChangeCooldown = 0.3f;
    /// <summary>
    /// Set far in the past so the first club slam and shockwave are ready the moment the boss
    /// becomes active.
    /// </summary>
    private float lastClubAttackTime = -999f;
    private float lastShockwaveAttackTime = -999f;
    
    /// <summary>
    /// The boss moves forward through these states and never returns to Sleeping, so the alert and
    /// title card play only once per boss instance.
    /// </summary>
    private enum BossState
    {
        Sleeping,   
        Alerting,    
        Active,      
        Attacking    
    }
    
    private BossState currentState = BossState.Sleeping;
    /// <summary>
    /// Always 1 or -1. It multiplies the x of every offset, so facing left mirrors hitboxes,
    /// effects and shockwave spawns across the boss's x position.
    /// </summary>
    private int facingDirection = 1;
    
    public int FacingDirection => facingDirection;
    private Transform player;
    private Rigidbody2D rb;
    private SpriteRenderer spriteRenderer;
    private EnemyHealth enemyHealth;
    
    /// <summary>
    /// Counts down the remaining alert time and is only read in the Alerting state.
    /// </summary>
    private float stateTimer;
    private float footstepTimer;
    /// <summary>
    /// Set when an attack starts and cleared only by AnimEvent_AttackEnd. Attack animations must
    /// raise that event, or the boss stays in Attacking.
    /// </summary>
    private bool isInAttackAnimation;
    private float lastDirectionChangeTime;
    private float lastDistanceToPlayer;
    /// <summary>
    /// True when the player moved more than 0.1 units farther away since the last active frame. It
    /// lets the shockwave fire beyond shockwaveAttackRange.
    /// </summary>
    private bool isPlayerRetreating;
    
    void Start()
    {
        GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
        if (playerObj != null)
        {
            player = playerObj.transform;
        }
        
        rb = GetComponent<Rigidbody2D>();
        enemyHealth = GetComponent<EnemyHealth>();
        
        if (animator == null)
        {
            animator = GetComponentInChildren<Animator>();
        }
        
        if (audioController == null)
        {
            audioController = GetComponent<BossAudioController>();
        }
        
        spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        
        if (rb != null)
        {
            // Rotation is frozen so collisions cannot tip the boss over. The heavier gravity keeps
            // it grounded while it is moved by setting its transform.
            rb.constraints = RigidbodyConstraints2D.FreezeRotation;
            rb.gravityScale = 3f;
        }
        
        if (enemyHealth != null)
        {
            // Adds the death camera shake. OnDestroy removes the listener again.
            enemyHealth.OnDeath.AddListener(OnBossDeath);
        }
    }
    
    void OnDestroy()
    {
        if (enemyHealth != null)
        {
            enemyHealth.OnDeath.RemoveListener(OnBossDeath);
        }
    }
    
    void Update()
    {
        // A dead boss stops deciding anything, including turning to face the player.
        if (enemyHealth != null && enemyHealth.IsDead)
        {
            return;
        }
        
        if (player == null)
        {
            return;
        }
        
        // Measured in 2D including the vertical gap, so a player far above the boss counts as out
        // of range even when directly overhead.
        float distanceToPlayer = Vector2.Distance(transform.position, player.position);
        
        switch (currentState)
        {
            case BossState.Sleeping:
                HandleSleepingState(distanceToPlayer);
                break;
                
            case BossState.Alerting:
                HandleAlertingState();
                break;
                
            case BossState.Active:
                HandleActiveState(distanceToPlayer);
                break;
                
            case BossState.Attacking:
                HandleAttackingState();
                break;
        }
        
        // Only update facing direction while the boss is alive
        if (!enemyHealth.IsDead)
        {
            UpdateFacingDirection();
        }
    }
    
    void HandleSleepingState(float distanceToPlayer)
    {
        // Entering Alerting starts the alert timer, animation, sound and title card together, and
        // all of this happens once.
        if (distanceToPlayer <= detectionRange)
        {
            Debug.Log("BossEnemyNew: Player detected! Becoming alerted");
            currentState = BossState.Alerting;
            stateTimer = alertDuration;
            
            if (animator != null)
            {
                animator.SetTrigger(alertTrigger);
            }
            
            if (audioController != null)
            {
                audioController.PlayAlertSound();
            }
            
            // Play title card animation
            if (titleCard != null)
            {
                Debug.Log("BossEnemyNew: Showing title card");
                titleCard.ShowTitle();
            }
            else
            {
                Debug.LogWarning("BossEnemyNew: Title card reference is NULL!");
            }
        }
    }
    
    void HandleAlertingState()
    {
        stateTimer -= Time.deltaTime;
        
        if (stateTimer <= 0f)
        {
            // The state changes only when the timer runs out. With alertDuration 1.5 the boss
            // becomes active about 1.5 seconds after detection.
            currentState = BossState.Active;
        }
    }
    
    void HandleActiveState(float distanceToPlayer)
    {
        // Runs before the attack choice, so the retreat flag compares this frame's distance with
        // the previous active frame's.
        DetectPlayerRetreat(distanceToPlayer);
        
        // The club takes priority at close range. With defaults, a player at 3.5 units gets the
        // club slam if it is off cooldown. If it is on cooldown, the boss walks, because 3.5 is
        // more than stopDistance 3. Beyond 4 units the shockwave is considered, but only within 8
        // units unless the player is retreating. Otherwise the boss walks until within
        // stopDistance.
        if (distanceToPlayer <= clubAttackRange && CanUseClubAttack())
        {
            StartClubAttack();
        }
        else if (distanceToPlayer > clubAttackRange && 
                 CanUseShockwaveAttack() && 
                 (isPlayerRetreating || distanceToPlayer <= shockwaveAttackRange))
        {
            StartShockwaveAttack();
        }
        else if (distanceToPlayer > stopDistance)
        {
            WalkTowardsPlayer();
        }
        else
        {
            StopWalking();
        }
    }
    
    void DetectPlayerRetreat(float currentDistance)
    {
        // The first call finds lastDistanceToPlayer at 0 and only records a baseline, so the flag
        // cannot be set from an empty previous value.
        if (lastDistanceToPlayer > 0f)
        {
            float distanceChange = currentDistance - lastDistanceToPlayer;
            // Example: the distance goes from 5.0 to 5.2, a change of 0.2, so the player counts as
            // retreating. A change of 0.05 does not.
            isPlayerRetreating = distanceChange > 0.1f;
        }
        lastDistanceToPlayer = currentDistance;
    }
    
    void HandleAttackingState()
    {
        if (!isInAttackAnimation)
        {
            currentState = BossState.Active;
        }
    }
    
    void WalkTowardsPlayer()
    {
        // y is dropped before normalizing, so a player above or below does not slow the walk.
        Vector2 direction = player.position - transform.position;
        direction.y = 0;
        direction = direction.normalized;
        
        // Movement is applied straight to the transform rather than through the Rigidbody
        // velocity, at walkSpeed units per second along x only.
        transform.position += (Vector3)(direction * walkSpeed * Time.deltaTime);
        
        if (animator != null)
        {
            animator.SetBool(walkBool, true);
        }
        
        footstepTimer += Time.deltaTime;
        // With footstepFrequency 2 a shake fires every 0.5 seconds of walking. The timer resets to
        // 0, so any time past the threshold is dropped rather than carried over.
        if (footstepTimer >= 1f / footstepFrequency)
        {
            footstepTimer = 0f;
            if (CameraShake.Instance != null)
            {
                CameraShake.Instance.AddTrauma(footstepShake);
            }
        }
    }
    
    void StopWalking()
    {
        if (animator != null)
        {
            animator.SetBool(walkBool, false);
        }
    }
    
    bool CanUseClubAttack()
    {
        // Example: with a 2.5 second cooldown, a slam at 10.0 s allows the next one from 12.5 s.
        return Time.time >= lastClubAttackTime + clubCooldown;
    }
    
    bool CanUseShockwaveAttack()
    {
        // Also false when no shockwave prefab is assigned, so a boss without one only walks and
        // slams.
        return Time.time >= lastShockwaveAttackTime + shockwaveCooldown && shockwavePrefab != null;
    }
    
    void StartClubAttack()
    {
        currentState = BossState.Attacking;
        lastClubAttackTime = Time.time;
        isInAttackAnimation = true;
        StopWalking();
        
        if (animator != null)
        {
            animator.SetTrigger(clubAttackTrigger);
        }
    }
    
    void StartShockwaveAttack()
    {
        currentState = BossState.Attacking;
        // The stored time is pushed into the future, so the real wait is shockwaveCooldown plus
        // shockwaveExtraCooldown: 5 + 2 = 7 seconds with defaults.
        lastShockwaveAttackTime = Time.time + shockwaveExtraCooldown;
        isInAttackAnimation = true;
        StopWalking();
        
        if (animator != null)
        {
            animator.SetTrigger(shockwaveAttackTrigger);
        }
    }
    
    /// <summary>
    /// Animation event raised during the club swing. It plays sound and spawns a swing effect
    /// mirrored to the facing side, and does no damage.
    /// </summary>
    public void AnimEvent_ClubSwing()
    {
        if (audioController != null)
        {
            audioController.PlayClubSwing();
        }
        
        if (weaponSwingVFX != null)
        {
            Vector2 vfxPos = (Vector2)transform.position + new Vector2(swingVFXOffset.x * facingDirection, swingVFXOffset.y);
            GameObject vfxInstance = Instantiate(weaponSwingVFX, vfxPos, Quaternion.identity);
            
            SpriteRenderer vfxRenderer = vfxInstance.GetComponent<SpriteRenderer>();
            if (vfxRenderer != null)
            {
                // Set when facing right, the same rule UpdateFacingDirection uses for the boss
                // sprite, so the effect matches the boss.
                vfxRenderer.flipX = facingDirection > 0;
            }
        }
    }
    
    /// <summary>
    /// Animation event where the club lands. Damage is applied here, not when the attack starts, so
    /// the hit lines up with the animation frame.
    /// </summary>
    public void AnimEvent_ClubImpact()
    {
        if (audioController != null)
        {
            audioController.PlayClubImpact();
        }
        
        if (groundImpactVFX != null)
        {
            Vector2 impactPos = (Vector2)transform.position + new Vector2(impactVFXOffset.x * facingDirection, impactVFXOffset.y);
            GameObject impactVFX = Instantiate(groundImpactVFX, impactPos, Quaternion.identity);
            // Impact effects are destroyed after groundImpactVFXLifetime seconds. Swing effects
            // spawned elsewhere have no timed destroy here.
            Destroy(impactVFX, groundImpactVFXLifetime);
        }
        
        if (CameraShake.Instance != null)
        {
            CameraShake.Instance.AddTrauma(groundSlamShake);
        }
        
        if (CeilingDebris.Instance != null)
        {
            CeilingDebris.Instance.SpawnDebris();
        }
        
        Vector2 hitboxCenter = (Vector2)transform.position + 
                               new Vector2(clubHitboxOffset.x * facingDirection, clubHitboxOffset.y);
        
        // Example: with offset (2.5, 0), size (3, 2) and the boss facing left at x = 10, the box
        // is centred at x = 7.5 and spans x 6 to 9. No layer mask is passed, so all colliders are
        // returned and filtered by tag below.
        Collider2D[] hitTargets = Physics2D.OverlapBoxAll(hitboxCenter, clubHitboxSize, 0f);
        
        foreach (Collider2D hit in hitTargets)
        {
            if (hit.CompareTag("Player"))
            {
                PlayerHealth playerHealth = hit.GetComponent<PlayerHealth>();
                if (playerHealth != null && !playerHealth.IsInvincible)
                {
                    // Damage is skipped while the player is invincible. Starting invincibility
                    // right after damage keeps the next hit from landing until it ends.
                    playerHealth.TakeDamage(clubDamage, transform.position);
                    playerHealth.StartInvincibility();
                }
            }
        }
    }
    
    /// <summary>
    /// Animation event for the shockwave attack's ground hit. It shares the impact effects with the
    /// club, then spawns a shockwave that travels in the facing direction instead of checking a
    /// hitbox.
    /// </summary>
    public void AnimEvent_ShockwaveImpact()
    {
        if (audioController != null)
        {
            audioController.PlayShockwaveImpact();
        }
        
        if (groundImpactVFX != null)
        {
            Vector2 impactPos = (Vector2)transform.position + new Vector2(impactVFXOffset.x * facingDirection, impactVFXOffset.y);
            GameObject impactVFX = Instantiate(groundImpactVFX, impactPos, Quaternion.identity);
            Destroy(impactVFX, groundImpactVFXLifetime);
        }
        
        if (CameraShake.Instance != null)
        {
            CameraShake.Instance.AddTrauma(groundSlamShake);
        }
        
        if (CeilingDebris.Instance != null)
        {
            CeilingDebris.Instance.SpawnDebris();
        }
        
        if (shockwavePrefab != null)
        {
            Vector2 spawnPos = (Vector2)transform.position + new Vector2(shockwaveSpawnOffset.x * facingDirection, shockwaveSpawnOffset.y);
            GameObject shockwaveObj = Instantiate(shockwavePrefab, spawnPos, Quaternion.identity);
            
            BossShockwave shockwave = shockwaveObj.GetComponent<BossShockwave>();
            if (shockwave != null)
            {
                // Passing the facing direction mirrors the shockwave so it travels away from the
                // boss on the side it faces.
                shockwave.Initialize(facingDirection);
            }
            
            if (audioController != null)
            {
                audioController.PlayShockwaveProjectile();
            }
        }
    }
    
    void UpdateFacingDirection()
    {
        if (player == null || spriteRenderer == null)
        {
            return;
        }
        
        // While the health component reports a flip lock, the boss keeps its current facing.
        if (enemyHealth != null && enemyHealth.IsFlipLocked)
        {
            return;
        }
        
        float directionToPlayer = player.position.x - transform.position.x;
        // A player exactly level in x gives -1, so the boss faces left in that case.
        int newDirection = directionToPlayer > 0 ? 1 : -1;
        
        // A turn is allowed only if directionChangeCooldown has passed since the last turn. With
        // 0.3 this stops the boss flickering when the player crosses back and forth under it.
        if (Time.time - lastDirectionChangeTime >= directionChangeCooldown)
        {
            if (newDirection != facingDirection)
            {
                facingDirection = newDirection;
                
                spriteRenderer.flipX = facingDirection > 0;
                
                lastDirectionChangeTime = Time.time;
            }
        }
    }
    
    /// <summary>
    /// Clearing the flag lets HandleAttackingState return the boss to Active on the next frame.
    /// </summary>
    public void AnimEvent_AttackEnd()
    {
        isInAttackAnimation = false;
    }
    
    public void AnimEvent_ShockwaveSwing()
    {
        if (audioController != null)
        {
            audioController.PlayShockwaveSwing();
        }
        
        if (weaponSwingVFX != null)
        {
            Vector2 vfxPos = (Vector2)transform.position + new Vector2(swingVFXOffset.x * facingDirection, swingVFXOffset.y);
            GameObject vfxInstance = Instantiate(weaponSwingVFX, vfxPos, Quaternion.identity);
            
            SpriteRenderer vfxRenderer = vfxInstance.GetComponent<SpriteRenderer>();
            if (vfxRenderer != null)
            {
                vfxRenderer.flipX = facingDirection > 0;
            }
        }
    }
    
    public void AnimEvent_AttackCharge()
    {
        if (audioController != null)
        {
            audioController.PlayAttackCharge();
        }
    }
    
    /// <summary>
    /// Animation-driven footstep. It adds the same shake as the timed footsteps in
    /// WalkTowardsPlayer, so both can fire while walking.
    /// </summary>
    public void AnimEvent_Footstep()
    {
        if (audioController != null)
        {
            audioController.PlayFootstep();
        }
        
        if (CameraShake.Instance != null)
        {
            CameraShake.Instance.AddTrauma(footstepShake);
        }
    }
    
    void OnBossDeath()
    {
        if (CameraShake.Instance != null)
        {
            CameraShake.Instance.AddTrauma(deathShake);
        }
    }
    
    /// <summary>
    /// Each player hit deals exactly 1 damage. Knockback uses the given attack direction at half
    /// strength. A zero direction is replaced by the unit vector from the hit point toward the
    /// boss.
    /// </summary>
    public void OnAttacked(Vector2 hitPoint, Vector2 attackDirection)
    {
        if (enemyHealth == null)
        {
            return;
        }
        
        // Calculate knockback direction from hit point to boss if attackDirection is not provided
        Vector2 knockbackDirection = attackDirection;
        if (knockbackDirection == Vector2.zero)
        {
            knockbackDirection = (transform.position - (Vector3)hitPoint).normalized;
        }
        
        // Boss takes damage from player attacks
        enemyHealth.TakeDamage(1, knockbackDirection * 0.5f);
    }
    
    /// <summary>
    /// Fires only when contact begins, so a player resting against the boss is not damaged again
    /// until the contact ends and starts again.
    /// </summary>
    void OnCollisionEnter2D(Collision2D collision)
    {
        if (enemyHealth != null && enemyHealth.IsDead)
        {
            return;
        }
        
        if (collision.gameObject.CompareTag("Player"))
        {
            PlayerHealth playerHealth = collision.gameObject.GetComponent<PlayerHealth>();
            if (playerHealth != null && !playerHealth.IsInvincible)
            {
                playerHealth.TakeDamage(contactDamage, transform.position);
                playerHealth.StartInvincibility();
            }
        }
    }
    
    /// <summary>
    /// Draws the ranges around the boss and the club hitbox on its current facing side, using the
    /// same formula as AnimEvent_ClubImpact.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(transform.position, detectionRange);
        
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, stopDistance);
        
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, clubAttackRange);
        
        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(transform.position, shockwaveAttackRange);
        
        Gizmos.color = Color.magenta;
        Vector2 hitboxCenter = (Vector2)transform.position + 
                               new Vector2(clubHitboxOffset.x * facingDirection, clubHitboxOffset.y);
        Gizmos.DrawWireCube(hitboxCenter, clubHitboxSize);
    }
}
