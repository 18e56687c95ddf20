using UnityEngine;

/// <summary>
/// Ground-based patrol enemy that patrols a range of motion.
/// Can remain idle and hidden until player detected, then emerge and chase.
/// </summary>
[RequireComponent(typeof(EnemyHealth), typeof(Rigidbody2D))]
public class GroundPatrolEnemy : MonoBehaviour, IAttackable
{
    /// <summary>
    /// Enemy that walks between two x bounds around its spawn point, optionally waits hidden until
    /// the player is within detectionRange, then chases. Facing is held as +1/-1 and every movement
    /// step writes only the x velocity, so gravity keeps acting on y.
    /// </summary>
    [Header("Behavior Mode")]
    [Tooltip("If true, stays idle (hidden) until player detected, then emerges and chases")]
    public bool idleUntilDetected = false;

    [Header("Patrol Settings")]
    [Tooltip("Left boundary of patrol area (local offset from spawn)")]
    public float patrolRangeLeft = 5f;
    [Tooltip("Right boundary of patrol area (local offset from spawn)")]
    public float patrolRangeRight = 5f;
    [Tooltip("Normal patrol speed")]
    public float patrolSpeed = 2f;
    
    [Header("Chase Settings")]
    [Tooltip("Speed when chasing player")]
    public float chaseSpeed = 4f;
    [Tooltip("Detection range for spotting player")]
    public float detectionRange = 8f;
    [Tooltip("Distance beyond detection range before returning to idle")]
    public float returnToIdleRange = 12f;
    [Tooltip("Layer mask for player detection")]
    public LayerMask playerLayer;
    [Tooltip("Once player is detected, keep chasing until death")]
    public bool persistentChase = false;
    
    [Header("Emerge Animation")]
    [Tooltip("Animator component for emerge animation")]
    public Animator animator;
    [Tooltip("Animator parameter name for emerge trigger")]
    public string emergeAnimParam = "Emerge";
    [Tooltip("Animator parameter name for return to idle trigger")]
    public string returnToIdleAnimParam = "ReturnToIdle";
    [Tooltip("Animator parameter name for idle bool")]
    public string idleAnimParam = "Idle";
    [Tooltip("Animator parameter name for chase bool")]
    public string chaseAnimParam = "Chase";
    
    [Header("Ground Check")]
    [Tooltip("Check for ground/walls to avoid falling off edges")]
    public bool avoidEdges = true;
    [Tooltip("Distance to check for ground ahead")]
    public float groundCheckDistance = 1f;
    [Tooltip("Layer mask for ground")]
    public LayerMask groundLayer;
    [Tooltip("Minimum movement speed to detect being stuck against wall")]
    public float stuckThreshold = 0.001f;
    
    [Header("Damage")]
    [Tooltip("Damage dealt to player on contact")]
    public int contactDamage = 1;
    
    [Header("Direction Change")]
    [Tooltip("Minimum time between direction changes (prevents rapid flipping)")]
    public float directionChangeCooldown = 0.3f;
    
    [Tooltip("If true, flips sprite direction (for enemies facing wrong way)")]
    public bool flipSpriteDirection = false;
    
    /// <summary>
    /// Always +1 or -1; Patrol multiplies it by -1 and HasGroundAhead and the velocity writes scale
    /// by it, so any other value would break turning and the edge probe.
    /// </summary>
    private int facingDirection = 1; // 1 = right, -1 = left
    
    private EnemyHealth enemyHealth;
    private Rigidbody2D rb;
    private SpriteRenderer spriteRenderer;
    private Transform player;
    /// <summary>
    /// Fixed at Start, so the patrol bounds stay anchored to where the enemy first stood and do not
    /// drift as it moves.
    /// </summary>
    private Vector2 spawnPosition;
    private bool isChasingPlayer = false;
    private bool isAgainstWall = false;
    private bool hasEmerged = false;
    /// <summary>
    /// Compared against Time.time in ChasePlayer; 0 lets the first flip happen at once.
    /// </summary>
    private float lastDirectionChangeTime = 0f;
    
    /// <summary>
    /// Gets the current facing direction (1 = right, -1 = left).
    /// </summary>
    public int FacingDirection => facingDirection;
    
    /// <summary>
    /// Gets whether the enemy is currently chasing the player.
    /// </summary>
    public bool IsChasingPlayer => isChasingPlayer;
    
    void Start()
    {
        enemyHealth = GetComponent<EnemyHealth>();
        rb = GetComponent<Rigidbody2D>();
        // Searches children too, so the sprite may sit on a child object; null is tolerated and
        // only disables flipping.
        spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }
        
        spawnPosition = transform.position;
        // Looked up once; a player spawned later is never found, and a null player disables
        // detection and chase entirely.
        player = GameObject.FindGameObjectWithTag("Player")?.transform;
        
        // Prevent the body from rotating
        rb.constraints = RigidbodyConstraints2D.FreezeRotation;
        // Overwrites whatever gravity scale was set on the Rigidbody2D in the inspector.
        rb.gravityScale = 3f;
        
        // Start in idle state if idleUntilDetected is enabled
        if (idleUntilDetected && animator != null)
        {
            animator.SetBool(idleAnimParam, true);
        }
    }
    
    void Update()
    {
        // Knockback owns the velocity while active, so no state or movement update runs until it
        // ends.
        if (enemyHealth.IsDead || enemyHealth.IsBeingKnockedBack)
        {
            return;
        }
        
        // Runs before the hidden check so a hidden enemy can still notice the player and emerge on
        // this frame.
        DetectPlayer();
        
        // If in idle mode and not emerged yet, stay still
        if (idleUntilDetected && !hasEmerged)
        {
            // Keeps the hidden enemy from sliding while preserving y so it still falls and lands.
            rb.linearVelocity = new Vector2(0, rb.linearVelocity.y);
            return;
        }
        
        // If chasing player, move towards them
        if (isChasingPlayer && player != null)
        {
            ChasePlayer();
        }
        else
        {
            // Otherwise, patrol back and forth
            Patrol();
        }
        
        UpdateFacingDirection();
        UpdateAnimator();
    }
    
    void FixedUpdate()
    {
        // Cleared before each physics step, whose wall contacts set it again, so a floor contact
        // in the same step cannot clear it before Patrol reads it.
        isAgainstWall = false;
    }
    
    /// <summary>
    /// Detects the player and updates chase state.
    /// </summary>
    void DetectPlayer()
    {
        // Detection uses full 2D distance, while chasing steers on x only; a player high above can
        // start a chase.
        if (player == null) return;
        
        float distanceToPlayer = Vector2.Distance(transform.position, player.position);
        
        // If already chasing and persistent chase is enabled and idleUntilDetected is disabled, never disengage
        if (isChasingPlayer)
        {
            // With idleUntilDetected set, persistentChase is ignored here and the enemy can still
            // return to idle.
            if (persistentChase && !idleUntilDetected)
            {
                return; // Stay in chase mode forever
            }
            
            // If in idle mode, only disengage if player moves far away
            float threshold = idleUntilDetected ? returnToIdleRange : detectionRange;
            
            // In hidden mode the larger returnToIdleRange acts as hysteresis, e.g. detect at 8,
            // hide again only beyond 12, so the enemy does not toggle at the edge.
            if (distanceToPlayer > threshold)
            {
                if (idleUntilDetected)
                {
                    ReturnToIdle();
                }
                else
                {
                    isChasingPlayer = false;
                }
            }
        }
        else
        {
            // Check if player is within detection range
            if (distanceToPlayer <= detectionRange)
            {
                isChasingPlayer = true;
                
                // If in idle mode, trigger emerge animation
                if (idleUntilDetected && !hasEmerged)
                {
                    // Set before the trigger so the emerge animation fires once per detection, not
                    // every frame the player stays in range.
                    hasEmerged = true;
                    TriggerEmerge();
                }
            }
        }
    }
    
    /// <summary>
    /// Returns enemy to idle state.
    /// </summary>
    void ReturnToIdle()
    {
        isChasingPlayer = false;
        // Clearing this puts the enemy back under the hidden freeze in Update and lets the next
        // detection emerge it again.
        hasEmerged = false;
        
        if (animator != null)
        {
            animator.SetTrigger(returnToIdleAnimParam);
            animator.SetBool(chaseAnimParam, false);
            animator.SetBool(idleAnimParam, true);
        }
        
        // Stop moving
        rb.linearVelocity = new Vector2(0, rb.linearVelocity.y);
    }
    
    /// <summary>
    /// Triggers the emerge animation.
    /// </summary>
    void TriggerEmerge()
    {
        if (animator != null)
        {
            // Idle must be cleared alongside the trigger, otherwise the controller may stay in the
            // idle state after emerging.
            animator.SetBool(idleAnimParam, false);
            animator.SetTrigger(emergeAnimParam);
        }
    }
    
    /// <summary>
    /// Updates animator parameters for walking animation.
    /// </summary>
    void UpdateAnimator()
    {
        if (animator == null) return;
        
        // Don't update walking state if in idle mode and hasn't emerged
        if (idleUntilDetected && !hasEmerged) return;
        
        // Check if moving horizontally
        bool isMoving = Mathf.Abs(rb.linearVelocity.x) > 0.1f;
        // The chase bool doubles as the walk flag; the 0.1 deadzone keeps small physics drift from
        // toggling it.
        animator.SetBool(chaseAnimParam, isMoving);
    }
    
    /// <summary>
    /// Patrols back and forth within defined range.
    /// </summary>
    void Patrol()
    {
        // Bounds are asymmetric offsets: spawn x 10 with left 5 and right 3 gives 5 to 13.
        float leftBound = spawnPosition.x - patrolRangeLeft;
        float rightBound = spawnPosition.x + patrolRangeRight;
        
        // If stuck against wall and not chasing, turn around
        if (isAgainstWall && !isChasingPlayer)
        {
            // The flag is consumed here so one wall contact causes one turn; collision callbacks
            // set it again if still pressing.
            facingDirection *= -1;
            isAgainstWall = false;
        }
        else if (transform.position.x <= leftBound && facingDirection == -1)
        {
            // Bounds only turn the enemy when it is heading outward, so standing past a bound
            // while facing inward does not make it flip back and forth.
            facingDirection = 1;
        }
        else if (transform.position.x >= rightBound && facingDirection == 1)
        {
            facingDirection = -1;
        }
        
        // Check for edges if enabled
        if (avoidEdges && !HasGroundAhead())
        {
            // Runs after the bound/wall turns, so a ledge can undo a turn made in the same frame.
            facingDirection *= -1;
        }
        
        rb.linearVelocity = new Vector2(facingDirection * patrolSpeed, rb.linearVelocity.y);
    }
    
    /// <summary>
    /// Chases towards the player.
    /// Respects patrol boundaries unless persistent chase is enabled.
    /// Includes direction change cooldown to prevent rapid flipping.
    /// </summary>
    void ChasePlayer()
    {
        if (player == null) return;
        
        // Calculate desired direction based on horizontal distance only
        float dx = player.position.x - transform.position.x;
        // Sign returns 1 for dx of 0, so a player directly above counts as to the right.
        float desiredDirection = Mathf.Sign(dx);
        
        // Apply cooldown only to actual direction changes (flips)
        if (Time.time - lastDirectionChangeTime >= directionChangeCooldown)
        {
            // Within the cooldown the enemy keeps moving the old way even if the player crossed
            // over.
            int newDirection = (int)desiredDirection;
            if (newDirection != facingDirection)
            {
                facingDirection = newDirection;
                lastDirectionChangeTime = Time.time;
            }
        }
        
        // If persistent chase is disabled, respect patrol boundaries
        if (!persistentChase)
        {
            float leftBound = spawnPosition.x - patrolRangeLeft;
            float rightBound = spawnPosition.x + patrolRangeRight;
            
            // Stop chasing if outside patrol range
            if (transform.position.x < leftBound || transform.position.x > rightBound)
            {
                // Leaving the range halts the enemy and drops to patrol; DetectPlayer may restart
                // the chase next frame if the player is still near.
                isChasingPlayer = false;
                rb.linearVelocity = new Vector2(0, rb.linearVelocity.y);
                return;
            }
        }
        
        // Still check for edges when chasing
        if (avoidEdges && !HasGroundAhead())
        {
            // During a chase the enemy halts at a ledge instead of turning, so it waits facing the
            // player.
            rb.linearVelocity = new Vector2(0, rb.linearVelocity.y);
            return;
        }
        
        rb.linearVelocity = new Vector2(facingDirection * chaseSpeed, rb.linearVelocity.y);
    }
    
    /// <summary>
    /// Checks if there's ground ahead to avoid falling off edges.
    /// </summary>
    bool HasGroundAhead()
    {
        // Probe starts groundCheckDistance ahead and casts 2 units down; the same 2 is drawn in
        // the gizmo and must match.
        Vector2 checkPosition = (Vector2)transform.position + Vector2.right * facingDirection * groundCheckDistance;
        RaycastHit2D hit = Physics2D.Raycast(checkPosition, Vector2.down, 2f, groundLayer);
        return hit.collider != null;
    }
    
    /// <summary>
    /// Updates sprite facing direction based on movement.
    /// </summary>
    void UpdateFacingDirection()
    {
        if (spriteRenderer != null && !enemyHealth.IsFlipLocked)
        {
            // Positive facing sets flipX, meaning the art is assumed to face left by default;
            // flipSpriteDirection inverts this.
            bool flip = facingDirection > 0;
            if (flipSpriteDirection) flip = !flip;
            spriteRenderer.flipX = flip;
        }
    }
    
    /// <summary>
    /// Called when player attacks this enemy.
    /// </summary>
    public void OnAttacked(Vector2 hitPoint, Vector2 attackDirection)
    {
        if (enemyHealth == null) return;
        
        Vector2 knockbackDir = attackDirection;
        // A zero direction falls back to pushing away from the hit point; if the hit point equals
        // the position, the result is zero.
        if (knockbackDir == Vector2.zero)
        {
            knockbackDir = (transform.position - (Vector3)hitPoint).normalized;
        }
        
        enemyHealth.TakeDamage(1, knockbackDir);
    }
    
    /// <summary>
    /// Called when colliding with another collider.
    /// </summary>
    void OnCollisionEnter2D(Collision2D collision)
    {
        CheckWallCollision(collision);
        DealContactDamage(collision);
    }
    
    /// <summary>
    /// Called while colliding with another rigidbody.
    /// </summary>
    void OnCollisionStay2D(Collision2D collision)
    {
        CheckWallCollision(collision);
        DealContactDamage(collision);
    }
    
    private void CheckWallCollision(Collision2D collision)
    {
        // Don't change state when dead or being knocked back
        if (enemyHealth.IsDead || enemyHealth.IsBeingKnockedBack) return;
        
        // Check if collided with ground layer
        if (((1 << collision.gameObject.layer) & groundLayer) != 0)
        {
            // Check if hitting a vertical wall (not the ground)
            foreach (ContactPoint2D contact in collision.contacts)
            {
                // If normal is horizontal, it's a wall
                if (Mathf.Abs(contact.normal.x) > 0.7f)
                {
                    // If colliding with wall on the side we're moving towards
                    if ((contact.normal.x > 0 && facingDirection < 0) || 
                        (contact.normal.x < 0 && facingDirection > 0))
                    {
                        isAgainstWall = true;
                        return;
                    }
                }
            }
        }
    }
    
    private void DealContactDamage(Collision2D collision)
    {
        // Don't deal contact damage when dead
        if (enemyHealth.IsDead) return;
        
        if (collision.gameObject.CompareTag("Player"))
        {
            PlayerHealth playerHealth = collision.gameObject.GetComponent<PlayerHealth>();
            if (playerHealth != null && !playerHealth.IsInvincible)
            {
                // Invincibility is started here after damage, so the stay callback hurts at most
                // once until it ends.
                playerHealth.TakeDamage(contactDamage, transform.position);
                playerHealth.StartInvincibility();
            }
        }
    }
    
    void OnDrawGizmosSelected()
    {
        // In play mode the range is drawn from the stored spawn, not the moving enemy.
        Vector2 spawnPos = Application.isPlaying ? spawnPosition : (Vector2)transform.position;
        
        // Draw patrol range
        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(
            new Vector2(spawnPos.x - patrolRangeLeft, spawnPos.y),
            new Vector2(spawnPos.x + patrolRangeRight, spawnPos.y)
        );
        
        // Draw detection range
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, detectionRange);
        
        // Draw ground check
        if (avoidEdges)
        {
            Gizmos.color = Color.cyan;
            Vector2 checkPos = (Vector2)transform.position + Vector2.right * facingDirection * groundCheckDistance;
            Gizmos.DrawLine(checkPos, checkPos + Vector2.down * 2f);
        }
    }
}
