/*
 * Drives a boss enemy frame by frame from Update: it stays still until the player comes within
 * activationRange, plays a one-time alert (with the title card), then each frame picks a jump
 * slam, club slam, shockwave or a walk toward the player. Timed attacks set isAttacking or
 * isJumping, and Update does nothing else until attackEndTime passes or a landing is detected.
 * Hits, effects and sounds run later through Invoke callbacks that read the shared facingDirection
 * at the moment they run. Damage comes from OverlapBoxAll boxes, filtered to colliders tagged
 * Player that have a non-invincible PlayerHealth.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(EnemyHealth))]
[RequireComponent(typeof(Rigidbody2D))]
public class BossEnemy : MonoBehaviour, IAttackable
{
    [Header("Movement")]
    [Tooltip("Speed when moving towards player")]
    public float moveSpeed = 3f;
    [Tooltip("Minimum distance to maintain from player")]
    public float minimumDistance = 3f;
    [Tooltip("Maximum distance before moving closer")]
    public float maximumDistance = 7f;
    
    [Header("Idle/Detection")]
    [Tooltip("Starts stationary and only activates when player is in range")]
    public bool startsIdle = true;
    [Tooltip("Activation range to start engaging player")]
    public float activationRange = 10f;
    [Tooltip("Duration of alert animation (boss waits this long before moving)")]
    public float alertAnimationDuration = 1.5f;
    
    [Header("Club Slam Attack")]
    [Tooltip("Club overhead slam damage")]
    public int clubDamage = 2;
    [Tooltip("Range of club slam attack")]
    public float clubRange = 6f;
    [Tooltip("Time between club attacks")]
    public float clubCooldown = 2.5f;
    [Tooltip("Club attack animation duration")]
    public float clubAttackDuration = 1.0f;
    [Tooltip("Telegraph time before slam")]
    public float clubTelegraphTime = 0.3f;
    [Tooltip("When in animation to actually deal damage")]
    public float clubDamageDelay = 0.5f;
    [Tooltip("Offset for club attack hitbox")]
    public Vector2 clubHitboxOffset = new Vector2(3f, -1f);
    [Tooltip("Size of club attack hitbox")]
    public Vector2 clubHitboxSize = new Vector2(4f, 3f);
    
    [Tooltip("Time between shockwave attacks")]
    public float shockwaveCooldown = 5f;
    [Tooltip("Hop backwards distance before shockwave")]
    public float hopBackDistance = 2f;
    [Tooltip("Hop backwards duration")]
    public float hopBackDuration = 0.3f;
    [Header("Shockwave Attack")]
    [Tooltip("Shockwave prefab to spawn")]
    public GameObject shockwavePrefab;
    [Tooltip("Shockwave spawn position offset")]
    public Vector2 shockwaveSpawnOffset = new Vector2(0f, -1f);
    [Tooltip("Ground layer mask")]
    public LayerMask groundLayer;
    
    [Header("Jump Slam Attack")]
    [Tooltip("Jump attack damage")]
    public int jumpDamage = 2;
    [Tooltip("Time between jump attacks")]
    public float jumpCooldown = 6f;
    [Tooltip("Jump force upward")]
    public float jumpForce = 15f;
    [Tooltip("Jump horizontal speed towards player")]
    public float jumpSpeed = 5f;
    [Tooltip("Jump attack animation duration")]
    public float jumpAttackDuration = 1.5f;
    [Tooltip("Jump attack hitbox size on landing")]
    public Vector2 jumpHitboxSize = new Vector2(5f, 2f);
    [Tooltip("Jump attack hitbox offset")]
    public Vector2 jumpHitboxOffset = new Vector2(0f, -1f);
    
    [Header("Ground Check")]
    [Tooltip("Ground check distance for jump landing")]
    public float groundCheckDistance = 0.5f;
    
    [Header("Damage")]
    [Tooltip("Damage dealt to player on contact")]
    public int contactDamage = 1;
    
    [Header("Animator")]
    [Tooltip("Animator for boss animations")]
    public Animator bossAnimator;
    [Tooltip("Parameter name for alert trigger")]
    public string alertParam = "Alert";
    [Tooltip("Parameter name for walking bool")]
    public string walkParam = "Walk";
    [Tooltip("Parameter name for club slam attack trigger")]
    public string clubAttackParam = "Attack";
    [Tooltip("Parameter name for shockwave attack trigger")]
    public string shockwaveAttackParam = "ShockwaveAttack";
    
    [Header("Visual Effects")]
    [Tooltip("VFX prefab for weapon swing")]
    public GameObject weaponSwingVFX;
    [Tooltip("Offset for weapon swing VFX spawn")]
    public Vector2 weaponSwingOffset = new Vector2(2f, 1f);
    [Tooltip("VFX prefab for ground impact")]
    public GameObject groundImpactVFX;
    [Tooltip("Offset for ground impact VFX spawn")]
    public Vector2 groundImpactOffset = new Vector2(0f, -1.5f);
    
    [Header("Boss Reference")]
    [Tooltip("Reference to BossAudioController")]
    public BossAudioController bossAudio;
    
    [Tooltip("Reference to BossTitleCard UI")]
    public BossTitleCard titleCard;
    
    [Header("Camera Shake")]
    [Tooltip("Camera shake intensity for ground slam")]
    public float slamShakeAmount = 0.6f;
    [Tooltip("Camera shake intensity for death")]
    public float deathShakeAmount = 0.9f;
    [Tooltip("Camera shake intensity for walking (subtle)")]
    public float walkShakeAmount = 0.15f;
    [Tooltip("Walking shake frequency (steps per second)")]
    public float walkShakeFrequency = 2f;
    /// <summary>
    /// Only advances while walking and is not reset when walking stops, so the next step can come
    /// early.
    /// </summary>
    private float walkShakeTimer = 0f;
    
    [Header("Direction Change")]
    [Tooltip("Minimum time between direction changes")]
    public float directionChangeCooldown = 0.3f;
    private float lastDirectionChangeTime;
    
    private EnemyHealth enemyHealth;
    private Rigidbody2D rb;
    private Transform player;
    private SpriteRenderer spriteRenderer;

    /// <summary>
    /// +1 faces right and -1 faces left; it mirrors hitbox and VFX offsets, and only
    /// UpdateFacingDirection changes it.
    /// </summary>
    private int facingDirection = 1;
    /// <summary>
    /// Starting far in the past makes every attack available as soon as the boss can act.
    /// </summary>
    private float lastClubAttackTime = -999f;
    private float lastShockwaveAttackTime = -999f;
    private float lastJumpAttackTime = -999f;
    private bool isAttacking;
    private float attackEndTime;
    private bool isActivated;
    private bool hasPlayedAlert;
    private bool isPlayingAlert;
    private float alertEndTime;
    private bool isJumping;
    private bool hasLanded;
    /// <summary>
    /// Only the Moving value is read, by UpdateAnimation, to drive the walk bool.
    /// </summary>
    private BossState currentState;

    private enum BossState
    {
        Idle,
        Moving,
        Attacking,
        Jumping
    }

    void Start()
    {
        // RequireComponent guarantees EnemyHealth and Rigidbody2D exist, which Update and
        // OnCollisionEnter2D rely on without null checks.
        enemyHealth = GetComponent<EnemyHealth>();
        rb = GetComponent<Rigidbody2D>();
        spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        
        // Auto-find audio controller if not assigned
        if (bossAudio == null)
        {
            bossAudio = GetComponent<BossAudioController>();
        }

        // The player is looked up once; if no object is tagged Player here, Update returns early
        // on every frame.
        GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
        if (playerObj != null)
        {
            player = playerObj.transform;
        }
        
        if (bossAnimator == null)
        {
            bossAnimator = GetComponentInChildren<Animator>();
        }

        if (rb != null)
        {
            // Overrides the inspector rigidbody settings; the gravity scale affects how high and
            // long the jump lasts.
            rb.constraints = RigidbodyConstraints2D.FreezeRotation;
            rb.gravityScale = 3f;
        }
        
        // Set initial activation state
        if (startsIdle)
        {
            isActivated = false;
            // Don't set idle color here - wait for Animator or detection
        }
        else
        {
            isActivated = true;
            // Don't set normal color here - wait for Animator
        }

        if (enemyHealth != null)
        {
            // Registers the death camera shake; the boss stops acting because Update checks
            // IsDead.
            enemyHealth.OnDeath.AddListener(OnBossDeath);
        }
    }

    void Update()
    {
        if (enemyHealth.IsDead || player == null) return;

        float distanceToPlayer = Vector2.Distance(transform.position, player.position);

        // Check activation state
        if (!isActivated && startsIdle)
        {
            if (distanceToPlayer <= activationRange)
            {
                isActivated = true;
                
                // Trigger alert animation (title card shows during alert)
                if (!hasPlayedAlert && bossAnimator != null)
                {
                    bossAnimator.SetTrigger(alertParam);
                    hasPlayedAlert = true;
                    isPlayingAlert = true;
                    alertEndTime = Time.time + alertAnimationDuration;
                    
                    // Display title card during alert
                    if (titleCard != null)
                    {
                        titleCard.ShowTitle();
                    }
                }
                
                // Don't set normal color here - let Animator control it
            }
            else
            {
                // Stay idle until player is in range
                // Don't set idle color here - let Animator control it
                return;
            }
        }
        
        // Wait for alert animation to finish before starting any actions
        if (isPlayingAlert)
        {
            // The boss keeps turning toward the player during the alert even though nothing else
            // runs.
            UpdateFacingDirection();
            
            // Check if alert animation is complete
            if (Time.time >= alertEndTime)
            {
                isPlayingAlert = false;
                // Now boss can act
            }
            
            return; // Block all actions during alert
        }

        // Handle jump state
        if (isJumping)
        {
            // While airborne, only the landing check runs, so facing and attack choice are frozen
            // until touchdown.
            CheckJumpLanding();
            return;
        }

        // Handle attack state
        if (isAttacking)
        {
            // This return comes before UpdateFacingDirection, so facing stays fixed for the whole
            // attack and the delayed callbacks use the facing from the start.
            if (Time.time >= attackEndTime)
            {
                isAttacking = false;
                currentState = BossState.Idle;
                // Don't set normal color here - let Animator control it
            }
            return;
        }

        // Update facing direction with cooldown - always face player
        UpdateFacingDirection();
        
        // Check for jump attack - prefer at mid-range
        if (CanUseJumpAttack() && distanceToPlayer > clubRange && distanceToPlayer <= maximumDistance)
        {
            PerformJumpAttack();
            return;
        }
        
        // Check for club slam attack at close range
        if (CanUseClubAttack() && distanceToPlayer <= clubRange)
        {
            PerformClubAttack();
            return;
        }
        
        // Check for shockwave attack
        if (CanUseShockwaveAttack())
        {
            PerformShockwaveAttack();
            return;
        }

        // Movement logic
        if (distanceToPlayer > maximumDistance)
        {
            MoveTowardsPlayer();
        }
        else if (distanceToPlayer < minimumDistance)
        {
            currentState = BossState.Idle;
            UpdateAnimation();
        }
        else
        {
            currentState = BossState.Idle;
            UpdateAnimation();
        }
    }

    private bool CanUseClubAttack()
    {
        return Time.time >= lastClubAttackTime + clubCooldown && !isAttacking && !isJumping;
    }

    private bool CanUseShockwaveAttack()
    {
        return Time.time >= lastShockwaveAttackTime + shockwaveCooldown && !isAttacking && !isJumping && shockwavePrefab != null;
    }

    private bool CanUseJumpAttack()
    {
        // The grounded check stops a second jump from starting while the boss is still falling.
        return Time.time >= lastJumpAttackTime + jumpCooldown && !isAttacking && !isJumping && IsGrounded();
    }

    private void PerformClubAttack()
    {
        currentState = BossState.Attacking;
        isAttacking = true;
        lastClubAttackTime = Time.time;
        attackEndTime = Time.time + clubAttackDuration;
        
        // Don't set attacking color here - let Animator control it

        if (bossAnimator != null)
        {
            bossAnimator.SetTrigger(clubAttackParam);
        }

        // Spawn weapon swing VFX (sync with windup)
        Invoke(nameof(SpawnWeaponSwingVFX), 0.2f);
        
        // Deal damage after the configured delay
        Invoke(nameof(DealClubDamage), clubDamageDelay);
    }

    private void SpawnWeaponSwingVFX()
    {
        // Play club swing SFX
        if (bossAudio != null)
        {
            bossAudio.PlayClubSwing();
        }
        
        if (weaponSwingVFX != null)
        {
            Vector2 spawnPos = (Vector2)transform.position + new Vector2(weaponSwingOffset.x * facingDirection, weaponSwingOffset.y);
            GameObject vfx = Instantiate(weaponSwingVFX, spawnPos, Quaternion.identity);
            
            SpriteRenderer vfxSprite = vfx.GetComponent<SpriteRenderer>();
            if (vfxSprite != null)
            {
                // The effect is flipped when facing left, the opposite of the boss sprite, which
                // is flipped when facing right.
                vfxSprite.flipX = facingDirection < 0;
            }
        }
    }

    private void DealClubDamage()
    {
        // Play club impact SFX
        if (bossAudio != null)
        {
            bossAudio.PlayClubImpact();
        }
        
        // Box angle is 0; the center is mirrored by facing, but the size is not.
        Collider2D[] hitTargets = Physics2D.OverlapBoxAll(
            (Vector2)transform.position + new Vector2(clubHitboxOffset.x * facingDirection, clubHitboxOffset.y),
            clubHitboxSize,
            0f
        );

        // Spawn ground impact VFX
        if (groundImpactVFX != null)
        {
            Vector2 impactPos = (Vector2)transform.position + new Vector2(groundImpactOffset.x * facingDirection, groundImpactOffset.y);
            Instantiate(groundImpactVFX, impactPos, Quaternion.identity);
        }
        
        // Camera shake on ground impact
        if (CameraShake.Instance != null)
        {
            CameraShake.Instance.AddTrauma(slamShakeAmount);
        }

        foreach (var hit in hitTargets)
        {
            if (hit.CompareTag("Player"))
            {
                PlayerHealth playerHealth = hit.GetComponent<PlayerHealth>();
                if (playerHealth != null && !playerHealth.IsInvincible)
                {
                    // The boss position is passed as the damage source, then invincibility is
                    // started right after the hit.
                    playerHealth.TakeDamage(clubDamage, transform.position);
                    playerHealth.StartInvincibility();
                }
            }
        }
    }

    private void PerformShockwaveAttack()
    {
        currentState = BossState.Attacking;
        isAttacking = true;
        lastShockwaveAttackTime = Time.time;
        // Fixed 1.5 s lock; the hop lands at 0.3 s and the waves spawn 0.2 s later, at 0.5 s.
        attackEndTime = Time.time + 1.5f; // Hop + shockwave duration
        
        // Don't set attacking color here - let Animator control it

        if (bossAnimator != null)
        {
            bossAnimator.SetTrigger(shockwaveAttackParam);
        }

        // Hop backwards then spawn shockwaves
        Invoke(nameof(HopBackAndSpawnShockwave), 0.3f);
    }

    private void HopBackAndSpawnShockwave()
    {
        // Hop backwards
        Vector2 hopDir = new Vector2(-facingDirection * hopBackDistance, 0);
        // Moves the transform directly, so no physics sweep takes place during the hop.
        transform.position += (Vector3)hopDir;

        Invoke(nameof(SpawnShockwaves), 0.2f);
    }

    private void SpawnShockwaves()
    {
        if (shockwavePrefab == null) return;

        // Play shockwave impact SFX
        if (bossAudio != null)
        {
            bossAudio.PlayShockwaveImpact();
        }

        // Taken after the hop, so the waves start from the boss's new position.
        Vector2 spawnPos = (Vector2)transform.position + shockwaveSpawnOffset;

        // Spawn ground impact VFX
        if (groundImpactVFX != null)
        {
            Vector2 impactPos = (Vector2)transform.position + new Vector2(groundImpactOffset.x * facingDirection, groundImpactOffset.y);
            Instantiate(groundImpactVFX, impactPos, Quaternion.identity);
        }
        
        // Camera shake on shockwave
        if (CameraShake.Instance != null)
        {
            CameraShake.Instance.AddTrauma(slamShakeAmount);
        }

        // Spawn left shockwave
        GameObject leftShockwave = Instantiate(shockwavePrefab, spawnPos, Quaternion.identity);
        BossShockwave leftScript = leftShockwave.GetComponent<BossShockwave>();
        if (leftScript != null)
        {
            leftScript.Initialize(-1);
        }

        // Spawn right shockwave
        GameObject rightShockwave = Instantiate(shockwavePrefab, spawnPos, Quaternion.identity);
        BossShockwave rightScript = rightShockwave.GetComponent<BossShockwave>();
        if (rightScript != null)
        {
            rightScript.Initialize(1);
        }
    }

    private void PerformJumpAttack()
    {
        currentState = BossState.Jumping;
        isJumping = true;
        hasLanded = false;
        lastJumpAttackTime = Time.time;
        
        // Don't set jumping color here - let Animator control it

        if (bossAnimator != null)
        {
            bossAnimator.SetTrigger(clubAttackParam);
        }

        // Jump towards player
        if (rb != null)
        {
            // Mathf.Sign returns 1 for 0, so a player at the same x makes the boss jump to the
            // right.
            float direction = Mathf.Sign(player.position.x - transform.position.x);
            rb.linearVelocity = new Vector2(direction * jumpSpeed, jumpForce);
        }
    }

    private void CheckJumpLanding()
    {
        if (hasLanded) return;

        // Check if grounded
        if (IsGrounded() && rb.linearVelocity.y <= 0)
        {
            hasLanded = true;
            isJumping = false;
            
            if (rb != null)
            {
                // Only horizontal drift is cleared; gravity keeps control of the vertical speed.
                rb.linearVelocity = new Vector2(0, rb.linearVelocity.y);
            }

            // Deal jump damage on landing
            DealJumpDamage();
            
            // Don't set normal color here - let Animator control it
            currentState = BossState.Idle;
        }
    }

    /// <summary>
    /// Runs once per jump, on the frame the landing is detected; no attackEndTime is set, so the
    /// boss can choose a new action on the next frame.
    /// </summary>
    private void DealJumpDamage()
    {
        // Play jump landing SFX
        if (bossAudio != null)
        {
            bossAudio.PlayClubImpact();
        }
        
        Collider2D[] hitTargets = Physics2D.OverlapBoxAll(
            (Vector2)transform.position + jumpHitboxOffset,
            jumpHitboxSize,
            0f
        );

        // Spawn ground impact VFX
        if (groundImpactVFX != null)
        {
            Vector2 impactPos = (Vector2)transform.position + groundImpactOffset;
            Instantiate(groundImpactVFX, impactPos, Quaternion.identity);
        }
        
        // Camera shake on jump landing
        if (CameraShake.Instance != null)
        {
            CameraShake.Instance.AddTrauma(slamShakeAmount);
        }

        foreach (var hit in hitTargets)
        {
            if (hit.CompareTag("Player"))
            {
                PlayerHealth playerHealth = hit.GetComponent<PlayerHealth>();
                if (playerHealth != null && !playerHealth.IsInvincible)
                {
                    playerHealth.TakeDamage(jumpDamage, transform.position);
                    playerHealth.StartInvincibility();
                }
            }
        }
    }

    private bool IsGrounded()
    {
        // Cast from the pivot; it reports any collider on groundLayer within groundCheckDistance
        // below.
        RaycastHit2D hit = Physics2D.Raycast(transform.position, Vector2.down, groundCheckDistance, groundLayer);
        return hit.collider != null;
    }

    private void MoveTowardsPlayer()
    {
        currentState = BossState.Moving;
        
        // If the player is straight above, the flattened vector is zero and normalized stays zero,
        // so the boss does not move.
        Vector2 direction = player.position - transform.position;
        // y is zeroed before the direction is normalized, so the vertical gap does not slow the walk.
        direction.y = 0;
        direction = direction.normalized;
        
        transform.position += (Vector3)(direction * moveSpeed * Time.deltaTime);
        
        // Facing direction is now handled in Update() for consistency across all actions
        
        // Camera shake when walking (subtle)
        walkShakeTimer += Time.deltaTime;
        if (walkShakeTimer >= (1f / walkShakeFrequency))
        {
            walkShakeTimer = 0f;
            if (CameraShake.Instance != null)
            {
                CameraShake.Instance.AddTrauma(walkShakeAmount);
            }
            
            // Play footstep SFX when walking animation plays
            if (bossAudio != null)
            {
                // Footsteps can also come from OnFootstepAnimationEvent, so both sources can sound
                // if the clip has that event.
                bossAudio.PlayFootstep();
            }
        }
        
        UpdateAnimation();
    }
    
    // Animation Event method - call this from Animation clip
    public void OnFootstepAnimationEvent()
    {
        if (bossAudio != null)
        {
            bossAudio.PlayFootstep();
        }
    }

    private void UpdateFacingDirection()
    {
        if (player == null) return;
        
        // An equal x counts as left.
        int targetDirection = player.position.x > transform.position.x ? 1 : -1;
        
        // Only change direction if cooldown has passed and direction is different
        if (Time.time - lastDirectionChangeTime >= directionChangeCooldown && targetDirection != facingDirection)
        {
            facingDirection = targetDirection;
            lastDirectionChangeTime = Time.time;
        }
        
        if (spriteRenderer != null)
        {
            // flipX is set when facing right.
            spriteRenderer.flipX = facingDirection > 0;
        }
    }

    private void UpdateAnimation()
    {
        // Only the walk bool is driven here; attack and alert triggers are set at the points where
        // those actions start.
        if (bossAnimator == null) return;

        bool isMoving = currentState == BossState.Moving;
        
        bossAnimator.SetBool(walkParam, isMoving);
        
        // Don't set sprite colors here - let the Animator handle it
    }

    private void OnBossDeath()
    {
        // Big camera shake on boss death
        if (CameraShake.Instance != null)
        {
            CameraShake.Instance.AddTrauma(deathShakeAmount);
        }
    }

    /// <summary>
    /// Damage is always 1 here, whatever the attack. Without an attack direction, knockback points
    /// from the hit point toward the boss: a hit at (2,0) on a boss at (0,0) gives (-1,0), scaled
    /// to (-0.5,0).
    /// </summary>
    public void OnAttacked(Vector2 hitPoint, Vector2 attackDirection)
    {
        if (enemyHealth == null) return;
        
        Vector2 knockbackDir = attackDirection;
        if (knockbackDir == Vector2.zero)
        {
            knockbackDir = (transform.position - (Vector3)hitPoint).normalized;
        }
        enemyHealth.TakeDamage(1, knockbackDir * 0.5f);
    }

    /// <summary>
    /// Fires only on first contact, so a player that stays pressed against the boss takes no
    /// further contact damage until contact is made again.
    /// </summary>
    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (enemyHealth.IsDead) return;
        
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

    private void OnDrawGizmosSelected()
    {
        // Detection range
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(transform.position, activationRange);
        
        // Combat ranges
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, clubRange);
        
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, minimumDistance);
        
        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(transform.position, maximumDistance);

        // Club attack hitbox
        Gizmos.color = Color.magenta;
        // Uses the current facingDirection, so in the editor the box shows whichever side the boss
        // last faced.
        Vector2 clubOffset = new Vector2(clubHitboxOffset.x * facingDirection, clubHitboxOffset.y);
        Gizmos.DrawWireCube((Vector2)transform.position + clubOffset, clubHitboxSize);

        // Jump attack hitbox
        Gizmos.color = Color.green;
        Gizmos.DrawWireCube((Vector2)transform.position + jumpHitboxOffset, jumpHitboxSize);

        // Ground check
        Gizmos.color = Color.white;
        Gizmos.DrawLine(transform.position, (Vector2)transform.position + Vector2.down * groundCheckDistance);
    }
}
