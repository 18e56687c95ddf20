using UnityEngine;

/// <summary>
/// Mossmir flying enemy - hovers near player and dives on player.
/// </summary>
[RequireComponent(typeof(EnemyHealth))]
[RequireComponent(typeof(Rigidbody2D))]
public class MossmirEnemy : MonoBehaviour, IAttackable
{
    [Header("Idle Behavior")]
    [Tooltip("How much the enemy bobs up and down while idle")]
    public float idleBobAmount = 0.5f;
    [Tooltip("Speed of bobbing motion")]
    public float idleBobSpeed = 2f;

    [Header("Detection")]
    [Tooltip("Detection range for spotting player")]
    public float detectionRange = 8f;
    [Tooltip("Layer mask for player detection")]
    public LayerMask playerLayer;
    [Tooltip("Layers to avoid (walls, ground, etc)")]
    public LayerMask obstacleLayer;

    [Header("Chase Behavior")]
    [Tooltip("Maximum speed when chasing player")]
    public float maxSpeed = 5f;
    [Tooltip("How quickly enemy accelerates")]
    public float acceleration = 10f;
    [Tooltip("How far above player to position before diving")]
    public float diveHeightAbovePlayer = 2f;
    [Tooltip("How close horizontally to be above player")]
    public float horizontalAlignThreshold = 0.5f;

    [Header("Attack Behavior")]
    [Tooltip("Telegraph duration before diving")]
    public float telegraphDuration = 0.3f;
    [Tooltip("Dive attack speed")]
    public float diveSpeed = 12f;
    [Tooltip("Maximum distance to dive downward (0 = unlimited)")]
    public float maxDiveDistance = 5f;
    [Tooltip("Stop diving when this close to ground")]
    public float minHeightAboveGround = 1f;
    [Tooltip("Distance to check for ground below")]
    public float groundCheckDistance = 5f;
    [Tooltip("Recovery time after diving")]
    public float recoveryDuration = 0.3f;

    [Header("Obstacle Avoidance")]
    [Tooltip("Number of rays to cast for obstacle detection")]
    public int rayCount = 8;
    [Tooltip("Distance to check for obstacles")]
    public float obstacleCheckDistance = 3f;
    [Tooltip("Distance to maintain from walls")]
    public float wallAvoidDistance = 1.5f;
    [Tooltip("How strongly to avoid walls")]
    public float wallAvoidStrength = 10f;

    [Header("Damage")]
    [Tooltip("Damage dealt to player on contact")]
    public int contactDamage = 1;

    [Header("Animation")]
    [Tooltip("Animator component for animations")]
    public Animator animator;
    [Tooltip("Animator parameter name for idle bool")]
    public string idleAnimParam = "Idle";
    [Tooltip("Animator parameter name for chase bool")]
    public string chaseAnimParam = "Chase";
    [Tooltip("Animator parameter name for attack trigger")]
    public string attackAnimParam = "Attack";

    [Header("Direction Change")]
    [Tooltip("Minimum time between direction changes")]
    public float directionChangeCooldown = 0.3f;

    // Mossmir-specific state
    private enum MossmirState
    {
        Idle,
        Chasing,      // Positioning above player
        Telegraphing, // Warning before dive
        Diving,       // Actively diving at player
        Recovering    // Small pause after dive
    }

    // References
    private EnemyHealth enemyHealth;
    private Rigidbody2D rb;
    private SpriteRenderer spriteRenderer;
    private Transform player;

    // State
    private MossmirState currentState = MossmirState.Idle;
    private Vector2 spawnPosition;
    private Vector2 currentVelocity = Vector2.zero;
    private float idleBobTimer = 0f;
    private float stateTimer = 0f;
    /// <summary>
    /// This starts far in the past so the first facing change is never held back by the cooldown.
    /// </summary>
    private float lastDirectionChangeTime = -999f;
    private bool wasKnockedBack = false;
    private float diveStartY = 0f; // Track Y position when dive started

    private void Start()
    {
        enemyHealth = GetComponent<EnemyHealth>();
        rb = GetComponent<Rigidbody2D>();
        spriteRenderer = GetComponentInChildren<SpriteRenderer>();

        // Get animator if not assigned
        if (animator == null)
        {
            animator = GetComponentInChildren<Animator>();
        }

        spawnPosition = transform.position;
        // A random phase keeps several of these enemies from bobbing in step.
        idleBobTimer = Random.Range(0f, Mathf.PI * 2f); // Random starting phase

        // Find player
        GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
        if (playerObj != null)
        {
            player = playerObj.transform;
        }

        // Configure Rigidbody2D as kinematic for flying
        rb.bodyType = RigidbodyType2D.Kinematic;
        rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
    }

    private void Update()
    {
        // Once dead, nothing here moves the body or changes state.
        if (enemyHealth == null || enemyHealth.IsDead)
            return;

        // Handle knockback - during knockback, Rigidbody is controlled by EnemyHealth
        // Switch to dynamic physics with gravity and continuous collision detection
        // to properly detect collisions with static objects like walls
        if (enemyHealth.IsBeingKnockedBack)
        {
            // Body settings change only on the first knockback frame. After that, velocity is left
            // to EnemyHealth, and the state machine and facing update are skipped.
            if (!wasKnockedBack)
            {
                // Just started knockback - configure Rigidbody for dynamic mode
                rb.bodyType = RigidbodyType2D.Dynamic;
                rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
                rb.gravityScale = 1f;
                wasKnockedBack = true;
            }
            // Rigidbody velocity is already set by EnemyHealth, don't override it
            return;
        }
        else if (wasKnockedBack)
        {
            // Just ended knockback - restore kinematic mode for flying enemy
            rb.bodyType = RigidbodyType2D.Kinematic;
            rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
            // Gravity stays at 1 from the knockback setup unless it is cleared here.
            rb.gravityScale = 0f; // Keep flying
            // Without this reset, MoveTowards would resume from the velocity held before the
            // knockback and carry the enemy in that old direction.
            currentVelocity = Vector2.zero; // Reset our velocity tracking
            wasKnockedBack = false;
        }
        
        // Handle detection
        if (currentState == MossmirState.Idle)
        {
            DetectPlayer();
        }
        
        // Check if we should stop diving (before processing diving state)
        if (currentState == MossmirState.Diving)
        {
            CheckDiveStopCondition();
        }

        // State machine
        switch (currentState)
        {
            case MossmirState.Idle:
                IdleBob();
                break;

            case MossmirState.Chasing:
                ChasePlayer();
                break;

            case MossmirState.Telegraphing:
                Telegraph();
                break;

            case MossmirState.Diving:
                Dive();
                break;

            case MossmirState.Recovering:
                Recover();
                break;
        }

        // Update facing direction
        UpdateFacingDirection();

        // Update animator
        UpdateAnimator();
    }

    /// <summary>
    /// Detects if player is in range.
    /// </summary>
    private void DetectPlayer()
    {
        // Without a tagged player found in Start, the enemy never leaves Idle.
        if (player == null)
            return;

        float distanceToPlayer = Vector2.Distance(transform.position, player.position);

        if (distanceToPlayer <= detectionRange)
        {
            currentState = MossmirState.Chasing;
        }
    }

    /// <summary>
    /// Idle bobbing motion.
    /// </summary>
    private void IdleBob()
    {
        idleBobTimer += Time.deltaTime * idleBobSpeed;

        // Sine wave bobbing
        float bobOffset = Mathf.Sin(idleBobTimer) * idleBobAmount;

        // Move towards spawn point with vertical bob
        Vector2 targetPos = spawnPosition + Vector2.up * bobOffset;
        Vector2 toTarget = targetPos - (Vector2)transform.position;

        // Proportional pull toward the bob point: being 0.5 units off gives a desired speed of 1
        // unit/s. This keeps the idle motion soft and lets the enemy drift back to spawn after a
        // push.
        Vector2 desiredVelocity = toTarget * 2f;
        currentVelocity = Vector2.MoveTowards(currentVelocity, desiredVelocity, acceleration * Time.deltaTime);

        rb.linearVelocity = currentVelocity;
    }

    /// <summary>
    /// Chases player by positioning above them.
    /// </summary>
    private void ChasePlayer()
    {
        if (player == null)
            return;

        Vector2 enemyPos = transform.position;

        // Target position: above player at configured height
        Vector2 targetPos = new Vector2(
            player.position.x,
            player.position.y + diveHeightAbovePlayer
        );

        // Calculate distances
        float horizontalDistance = Mathf.Abs(enemyPos.x - player.position.x);
        float verticalDistance = enemyPos.y - player.position.y; // Positive if above player
        
        // Check if enemy is already positioned above player (ready to dive)
        bool isAbovePlayer = verticalDistance >= diveHeightAbovePlayer - 1f;
        bool isHorizontallyAligned = horizontalDistance < horizontalAlignThreshold * 2f;
        
        // Move towards target
        Vector2 toTarget = (targetPos - enemyPos).normalized;
        
        // Slow down when already in position to allow dive to proceed
        float speedMultiplier = (isAbovePlayer && isHorizontallyAligned) ? 0.3f : 1f;
        Vector2 desiredVelocity = toTarget * maxSpeed * speedMultiplier;
        
        // Smoothly accelerate
        currentVelocity = Vector2.MoveTowards(currentVelocity, desiredVelocity, acceleration * Time.deltaTime);
        rb.linearVelocity = currentVelocity;

        // Check if above player and close enough to dive
        if (horizontalDistance < horizontalAlignThreshold && 
            verticalDistance >= diveHeightAbovePlayer - 0.8f && 
            verticalDistance <= diveHeightAbovePlayer + 1f)
        {
            currentState = MossmirState.Telegraphing;
            // stateTimer is shared by Telegraphing and Recovering. Each entry sets it again.
            stateTimer = telegraphDuration;
        }
    }

    /// <summary>
    /// Telegraph before diving.
    /// </summary>
    private void Telegraph()
    {
        // Stop movement during telegraph
        rb.linearVelocity = Vector2.zero;

        stateTimer -= Time.deltaTime;
        if (stateTimer <= 0f)
        {
            // diveStartY is taken at the moment the dive starts, so the distance limit counts from
            // the telegraph position.
            currentState = MossmirState.Diving;
            // Store starting Y position for max dive distance check
            diveStartY = transform.position.y;
            
            // Switch to dynamic physics without gravity, Dive() will apply downward velocity
            rb.bodyType = RigidbodyType2D.Dynamic;
            rb.gravityScale = 0f;
            
            if (animator != null)
            {
                animator.SetTrigger(attackAnimParam);
            }
        }
    }

    /// <summary>
    /// Dives vertically downward at player.
    /// </summary>
    private void Dive()
    {
        // Ensure Rigidbody is Dynamic during dive (should already be set in Telegraph, but ensure it)
        if (rb.bodyType != RigidbodyType2D.Dynamic)
        {
            // This repeats the settings from Telegraph in case the body type was changed between
            // frames, for example after a knockback ended.
            rb.bodyType = RigidbodyType2D.Dynamic;
            rb.gravityScale = 0f;
            rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
        }
        
        // Force wake up the Rigidbody
        rb.WakeUp();
        
        // Dive vertically downward at constant speed (no horizontal movement)
        rb.linearVelocity = Vector2.down * diveSpeed;
        
        // Collision handling stops the dive when enemy hits ground
    }
    
    /// <summary>
    /// Checks if dive should stop due to max distance or being close to ground.
    /// </summary>
    private void CheckDiveStopCondition()
    {
        // Check max dive distance from start position
        bool shouldStopDive = false;
        
        if (maxDiveDistance > 0f)
        {
            // Example: a dive started at y 10 and now at y 5 has dived 5, which meets the default
            // maxDiveDistance of 5. A value of 0 or less turns this limit off.
            float distanceDived = diveStartY - transform.position.y; // Positive when diving down
            if (distanceDived >= maxDiveDistance)
            {
                shouldStopDive = true;
            }
        }
        
        // Check raycast down to see if close to ground
        Vector2 rayStart = transform.position;
        RaycastHit2D groundHit = Physics2D.Raycast(
            rayStart,
            Vector2.down,
            groundCheckDistance,
            obstacleLayer
        );
        
        if (groundHit.collider != null)
        {
            // Ground detected - check if we're close enough to stop
            float distanceToGround = groundHit.distance;
            // The ray starts at the transform position, so this height is measured from the pivot,
            // not from the bottom of the collider.
            if (distanceToGround <= minHeightAboveGround)
            {
                shouldStopDive = true;
            }
        }
        
        if (shouldStopDive)
        {
            // Stop diving early - enemy reached safe height above ground or max dive distance
            rb.linearVelocity = Vector2.zero;
            // Back to Kinematic so the Recovering and Chasing states move the body only through
            // set velocities.
            rb.bodyType = RigidbodyType2D.Kinematic;
            rb.gravityScale = 0f;
            currentState = MossmirState.Recovering;
            stateTimer = recoveryDuration;
        }
    }

    /// <summary>
    /// Recovers after diving.
    /// </summary>
    private void Recover()
    {
        rb.linearVelocity = Vector2.zero;

        stateTimer -= Time.deltaTime;
        if (stateTimer <= 0f)
        {
            // After recovery the enemy goes straight back to positioning above the player. It
            // never returns to Idle.
            currentState = MossmirState.Chasing;
        }
    }

    /// <summary>
    /// Calculates wall avoidance vector using multiple rays.
    /// </summary>
    /// <param name="ignoreGround">If true, ignores ground collisions (useful for idle bobbing)</param>
    private Vector2 CalculateWallAvoidance(Vector2 position, Vector2 movementDirection, bool ignoreGround = false)
    {
        Vector2 avoidance = Vector2.zero;
        // With 8 rays the step is 45 degrees, starting along +x and going counter-clockwise.
        float angleStep = 360f / rayCount;

        // Cast rays in all directions
        for (int i = 0; i < rayCount; i++)
        {
            float angle = i * angleStep;
            Vector2 direction = Quaternion.Euler(0f, 0f, angle) * Vector2.right;
            
            // Skip downward-facing rays if ignoring ground
            if (ignoreGround && direction.y < -0.3f)
            {
                continue;
            }

            RaycastHit2D hit = Physics2D.Raycast(
                position,
                direction,
                wallAvoidDistance,
                obstacleLayer
            );

            if (hit.collider != null && !IsPlayerOrEnemy(hit.collider.gameObject))
            {
                // Repulsion force inversely proportional to distance
                float strength = 1f - (hit.distance / wallAvoidDistance);
                Vector2 repulsion = (position - hit.point).normalized;
                avoidance += repulsion * strength * wallAvoidStrength;
            }
        }

        // Raycast along movement direction to steer around obstacles
        Vector2 forwardPoint = position + movementDirection * obstacleCheckDistance;
        RaycastHit2D forwardHit = Physics2D.Linecast(position, forwardPoint, obstacleLayer);

        if (forwardHit.collider != null && !IsPlayerOrEnemy(forwardHit.collider.gameObject))
        {
            // Calculate perpendicular direction to steer around
            Vector2 normal = forwardHit.normal;
            Vector2 perpendicular = Vector2.Perpendicular(normal);

            // Choose perpendicular direction that follows the movement
            if (Vector2.Dot(perpendicular, movementDirection) < 0f)
            {
                perpendicular = -perpendicular;
            }

            avoidance += perpendicular * wallAvoidStrength * 0.5f;
            avoidance += normal * wallAvoidStrength; // Direct repulsion
        }

        // Clamp avoidance to reasonable magnitude
        return avoidance.normalized * Mathf.Min(avoidance.magnitude, wallAvoidStrength);
    }

    /// <summary>
    /// Checks if a GameObject is the player or another enemy.
    /// </summary>
    private bool IsPlayerOrEnemy(GameObject obj)
    {
        return obj.CompareTag("Player") || obj.CompareTag("Enemy");
    }

    /// <summary>
    /// Updates sprite facing direction with cooldown to prevent too-frequent changes.
    /// </summary>
    private void UpdateFacingDirection()
    {
        // Facing is left alone while idle, so the sprite keeps its last direction.
        if (spriteRenderer == null || player == null || currentState == MossmirState.Idle)
            return;

        // Check if enemy is locked from changing direction (during hit reaction)
        if (enemyHealth != null && enemyHealth.IsFlipLocked)
            return;

        // Check cooldown
        if (Time.time - lastDirectionChangeTime < directionChangeCooldown)
            return;

        // Determine desired direction
        bool shouldFaceLeft = player.position.x < transform.position.x;
        
        // Only change if different from current
        if (spriteRenderer.flipX != shouldFaceLeft)
        {
            spriteRenderer.flipX = shouldFaceLeft;
            lastDirectionChangeTime = Time.time;
        }
    }

    /// <summary>
    /// Updates animator parameters based on current state.
    /// </summary>
    private void UpdateAnimator()
    {
        if (animator == null)
            return;

        // Idle state: play idle animation
        bool isIdle = currentState == MossmirState.Idle;
        animator.SetBool(idleAnimParam, isIdle);

        // Chase state: play chase animation (includes chasing, telegraphing, diving, recovering)
        bool isChasing = currentState == MossmirState.Chasing || 
                        currentState == MossmirState.Telegraphing || 
                        currentState == MossmirState.Diving || 
                        currentState == MossmirState.Recovering;
        animator.SetBool(chaseAnimParam, isChasing);

        // Attack animation is triggered once in Telegraph when transitioning to Diving
    }

    #region IAttackable Implementation

    public void OnAttacked(Vector2 hitPoint, Vector2 attackDirection)
    {
        // Delegate to EnemyHealth
        if (enemyHealth == null)
            return;

        Vector2 knockbackDir = attackDirection;
        if (knockbackDir == Vector2.zero)
        {
            // This is the fallback when the attack gives no direction: push away from the hit
            // point. If the hit point equals the position, this stays zero.
            knockbackDir = (transform.position - (Vector3)hitPoint).normalized;
        }

        enemyHealth.TakeDamage(1, knockbackDir);
    }

    #endregion

    #region Collision Damage

    private void OnCollisionEnter2D(Collision2D collision)
    {
        HandleCollision(collision);
    }

    private void OnCollisionStay2D(Collision2D collision)
    {
        HandleCollision(collision);
    }

    private void HandleCollision(Collision2D collision)
    {
        if (enemyHealth != null && enemyHealth.IsDead)
            return;

        // Check if hit player
        if (collision.gameObject.CompareTag("Player"))
        {
            PlayerHealth playerHealth = collision.gameObject.GetComponent<PlayerHealth>();
            // Starting invincibility right after the damage stops OnCollisionStay2D from dealing
            // damage again on every physics step while the two stay in contact.
            if (playerHealth != null && !playerHealth.IsInvincible)
            {
                playerHealth.TakeDamage(contactDamage, transform.position);
                playerHealth.StartInvincibility();
            }
        }
        
        // Check if hit ground during dive - stop and recover
        if (currentState == MossmirState.Diving)
        {
            // Check if collision is with a surface below
            bool hitObstacle = false;
            foreach (ContactPoint2D contact in collision.contacts)
            {
                // Check if it's a ground surface (normal pointing upward)
                if (contact.normal.y > 0.5f)
                {
                    hitObstacle = true;
                    break;
                }
            }
            
            if (hitObstacle)
            {
                // Stop all movement and enter recovery state
                rb.linearVelocity = Vector2.zero;
                rb.bodyType = RigidbodyType2D.Kinematic;
                rb.gravityScale = 0f;
                currentState = MossmirState.Recovering;
                stateTimer = recoveryDuration;
            }
        }
        
        // Handle obstacle collision by redirecting movement
        int collisionMask = 1 << collision.gameObject.layer;
        if ((collisionMask & obstacleLayer) != 0)
        {
            // Hit obstacle - push away from surface
            if (currentState == MossmirState.Chasing)
            {
                // Calculate averaged direction of the surface normals
                Vector2 collisionNormal = Vector2.zero;
                
                foreach (ContactPoint2D contact in collision.contacts)
                {
                    collisionNormal += contact.normal;
                }
                
                // Opposing contact normals can cancel to zero. Normalizing then gives no push
                // direction, so this case is skipped.
                if (collisionNormal != Vector2.zero)
                {
                    collisionNormal = collisionNormal.normalized;
                    
                    // Move away from collision surface
                    rb.linearVelocity += collisionNormal * maxSpeed * 0.5f;
                }
            }
        }
    }

    #endregion

    #region Gizmos

    private void OnDrawGizmosSelected()
    {
        // Detection range (red)
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, detectionRange);

        // Wall avoidance range (cyan)
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(transform.position, wallAvoidDistance);

        // spawnPosition is set only in Start, so before play it would show the origin.
        if (Application.isPlaying)
        {
            // Idle spawn position (yellow)
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(spawnPosition, 0.3f);

            // Target position above player while chasing or telegraphing (green)
            if (player != null)
            {
                if (currentState == MossmirState.Chasing || currentState == MossmirState.Telegraphing)
                {
                    Gizmos.color = Color.green;
                    Vector2 targetPos = new Vector2(player.position.x, player.position.y + diveHeightAbovePlayer);
                    Gizmos.DrawLine(transform.position, targetPos);
                    Gizmos.DrawWireSphere(targetPos, 0.3f);
                    
                    // Draw wall avoidance rays
                    if (rayCount > 0 && wallAvoidDistance > 0f)
                    {
                        float angleStep = 360f / rayCount;
                        Gizmos.color = Color.blue;
                        for (int i = 0; i < rayCount; i++)
                        {
                            float angle = i * angleStep;
                            Vector2 direction = Quaternion.Euler(0f, 0f, angle) * Vector2.right;
                            Gizmos.DrawRay(transform.position, direction * wallAvoidDistance);
                        }
                    }
                    
                    // Draw forward obstacle check ray
                    Vector2 toPlayer = (targetPos - (Vector2)transform.position).normalized;
                    Vector2 forwardPoint = (Vector2)transform.position + toPlayer * obstacleCheckDistance;
                    Gizmos.color = Color.magenta;
                    Gizmos.DrawLine(transform.position, forwardPoint);
                }
            }
            
            // Draw ground check ray during dive
            if (currentState == MossmirState.Diving)
            {
                Gizmos.color = Color.green;
                Gizmos.DrawLine(transform.position, (Vector2)transform.position + Vector2.down * groundCheckDistance);
                
                // Draw ground hit point if ground detected
                Vector2 rayStart = transform.position;
                RaycastHit2D groundHit = Physics2D.Raycast(
                    rayStart,
                    Vector2.down,
                    groundCheckDistance,
                    obstacleLayer
                );
                
                if (groundHit.collider != null)
                {
                    Gizmos.color = Color.red;
                    Gizmos.DrawWireSphere(groundHit.point, 0.2f);
                    Gizmos.DrawLine(transform.position, groundHit.point);
                    
                    // Show min height above ground
                    Vector2 safeDivePos = (Vector2)transform.position + Vector2.down * (groundHit.distance - minHeightAboveGround);
                    Gizmos.color = Color.magenta;
                    Gizmos.DrawWireSphere(safeDivePos, 0.3f);
                }
            }
        }
    }

    #endregion
}
