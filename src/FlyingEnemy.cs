/*
 * Drives a gravity-free 2D flying enemy by setting its Rigidbody2D velocity directly. Each Update
 * bails out while EnemyHealth reports death or knockback, ticks the dive cooldown and rechecks
 * player distance. It then does one of five things: runs the dive state machine, waits out a
 * patrol pause, starts a dive, chases the player, or flies to a random point in a rectangle around
 * the spawn point. Patrol, chase and dive steering all blend in a raycast avoidance vector.
 * LateUpdate clamps height and can cut a dive short, and the collision callbacks bounce off
 * obstacle layers and hurt the player.
 */
using UnityEngine;

/// <summary>
/// Flying enemy AI with patrol, chase, and dive attack behavior.
/// Takes damage when attacked and deals contact damage to the player.
/// </summary>
[RequireComponent(typeof(EnemyHealth))]
[RequireComponent(typeof(Rigidbody2D))]
public class FlyingEnemy : MonoBehaviour, IAttackable
{
    /// <summary>
    /// Patrol targets are random offsets from spawnPosition plus patrolCenter, drawn within half
    /// the width and height each way; width 6 and height 4 give x in -3..3 and y in -2..2.
    /// </summary>
    [Header("Patrol Settings")]
    [Tooltip("Center of patrol area (local offset from spawn)")]
    public Vector2 patrolCenter = Vector2.zero;
    [Tooltip("Patrol area width")]
    public float patrolWidth = 6f;
    [Tooltip("Patrol area height")]
    public float patrolHeight = 4f;
    [Tooltip("Normal patrol speed")]
    public float patrolSpeed = 2f;
    [Tooltip("Time to wait at each patrol point")]
    public float pauseDuration = 1f;

    [Header("Chase Settings")]
    [Tooltip("Speed when chasing player")]
    public float chaseSpeed = 5f;
    [Tooltip("How quickly enemy accelerates towards player")]
    public float chaseAcceleration = 10f;
    /// <summary>
    /// Distance is measured in both axes and re-tested every frame, and the same threshold both
    /// starts and ends chasing.
    /// </summary>
    [Tooltip("Detection range for spotting player")]
    public float detectionRange = 10f;

    [Header("Dive Attack Settings")]
    [Tooltip("Enable dive attack behavior")]
    public bool canDiveAttack = true;
    /// <summary>
    /// Compared with the enemy's y minus the player's y, so the enemy must be at least this far
    /// above the player to start a dive.
    /// </summary>
    [Tooltip("Minimum height above player to perform dive")]
    public float minDiveHeight = 2f;
    /// <summary>
    /// CanStartDiveAttack only applies this test when the value is positive, which is why 0 removes
    /// the limit.
    /// </summary>
    [Tooltip("Maximum horizontal distance from player to dive (0 = unlimited)")]
    public float maxDiveHorizontalDistance = 3f;
    [Tooltip("Dive attack speed")]
    public float diveSpeed = 12f;
    /// <summary>
    /// Measured as the drop in y from diveStartPosition, not as the length of the path flown.
    /// </summary>
    [Tooltip("Maximum distance to dive downward (0 = unlimited)")]
    public float maxDiveDistance = 5f;
    [Tooltip("Time to charge before diving")]
    public float diveChargeTime = 0.5f;
    /// <summary>
    /// Set only when a pull-up has climbed back to the start height; Update keeps subtracting from
    /// it even after it goes below zero.
    /// </summary>
    [Tooltip("Cooldown between dive attacks")]
    public float diveCooldown = 3f;
    /// <summary>
    /// Used as the fixed upward velocity while pulling up, and as the bounce speed when a dive or
    /// pull-up hits an obstacle.
    /// </summary>
    [Tooltip("Pull up speed after dive")]
    public float pullUpSpeed = 8f;

    [Tooltip("Layer mask for player detection")]
    public LayerMask playerLayer;
    /// <summary>
    /// The same mask feeds the avoidance raycasts, IsHittingObstacle and the layer bit test in
    /// CheckObstacleCollision.
    /// </summary>
    [Tooltip("Layers to avoid (walls, ground, etc)")]
    public LayerMask obstacleLayer;
    [Header("Obstacle Avoidance")]
    [Tooltip("Distance to check for obstacles ahead")]
    public float obstacleCheckDistance = 2f;
    /// <summary>
    /// When any avoidance ray hits, the avoidance vector is scaled to this length and added to a
    /// unit heading, so values above 1 outweigh the heading.
    /// </summary>
    [Tooltip("How strongly to avoid obstacles")]
    public float avoidanceStrength = 5f;
    /// <summary>
    /// Enforced in LateUpdate by moving the transform, not through physics.
    /// </summary>
    [Tooltip("Minimum Y position (prevents going through ground)")]
    public float minYPosition = -10f;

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
    /// <summary>
    /// Holds the Time.time of the last actual sprite flip, so rapid sign changes of x velocity
    /// cannot flicker the sprite.
    /// </summary>
    private float lastDirectionChangeTime = 0f;

    // Component references
    private EnemyHealth enemyHealth;

    // State
    private Rigidbody2D rb;
    private SpriteRenderer spriteRenderer;
    private Transform player;

    /// <summary>
    /// Captured once in Start, so the patrol area stays anchored where the enemy spawned even after
    /// it has chased far away.
    /// </summary>
    private Vector2 spawnPosition;
    private Vector2 currentPatrolTarget;
    private float pauseTimer;
    private bool isPaused;
    private bool isChasingPlayer;

    /// <summary>
    /// A dive runs None, Charging, Diving, PullingUp, then back to None; while it is not None,
    /// Update skips patrol, chase and pause handling.
    /// </summary>
    private enum DiveState { None, Charging, Diving, PullingUp }
    private DiveState currentDiveState = DiveState.None;
    private float diveTimer;
    private float diveCooldownTimer;
    /// <summary>
    /// Its y is the reference both for maxDiveDistance and for the height at which a pull-up ends.
    /// </summary>
    private Vector2 diveStartPosition;

    private void Start()
    {
        enemyHealth = GetComponent<EnemyHealth>();
        rb = GetComponent<Rigidbody2D>();
        spriteRenderer = GetComponentInChildren<SpriteRenderer>();

        if (animator == null)
        {
            animator = GetComponentInChildren<Animator>();
        }

        spawnPosition = transform.position;
        // The player is looked up by tag only once; if none is found, player stays null and the
        // enemy only patrols.
        player = GameObject.FindGameObjectWithTag("Player")?.transform;

        // Configure rigidbody for flying
        rb.constraints = RigidbodyConstraints2D.FreezeRotation;
        // With gravity off, a velocity assigned here persists between frames, so the enemy holds
        // altitude whenever velocity is zeroed. Continuous detection helps at dive speed.
        rb.gravityScale = 0f;
        rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
        rb.interpolation = RigidbodyInterpolation2D.Interpolate;

        // Ensure collider is enabled
        Collider2D col = GetComponent<Collider2D>();
        if (col != null)
        {
            col.enabled = true;
        }

        // Gives Patrol a valid target before the first Update.
        PickNewPatrolTarget();
    }

    private void Update()
    {
        // While dead or knocked back, this script leaves the rigidbody's velocity untouched.
        if (enemyHealth.IsDead || enemyHealth.IsBeingKnockedBack)
        {
            return;
        }

        diveCooldownTimer -= Time.deltaTime;

        DetectPlayer();

        // An active dive takes priority over everything else and returns before UpdateAnimator, so
        // animator bools keep their last values for the whole dive.
        if (currentDiveState != DiveState.None)
        {
            HandleDiveAttack();
            UpdateFacingDirection();
            return;
        }

        // A pause is not interrupted by detecting the player, and it also skips facing and
        // animator updates until it ends.
        if (isPaused)
        {
            pauseTimer -= Time.deltaTime;
            if (pauseTimer <= 0f)
            {
                isPaused = false;
                PickNewPatrolTarget();
            }
            return;
        }

        if (isChasingPlayer && player != null)
        {
            if (CanStartDiveAttack())
            {
                StartDiveAttack();
            }
            else
            {
                ChasePlayer();
            }
        }
        else
        {
            Patrol();
        }

        UpdateFacingDirection();
        UpdateAnimator();
    }

    private void LateUpdate()
    {
        // Enforce minimum Y position constraint
        if (transform.position.y < minYPosition)
        {
            Vector3 pos = transform.position;
            pos.y = minYPosition;
            transform.position = pos;
            
            // Stop downward velocity
            if (rb.linearVelocity.y < 0)
            {
                rb.linearVelocity = new Vector2(rb.linearVelocity.x, 0);
            }
            
            // Force pull up if diving below limit
            if (currentDiveState == DiveState.Diving)
            {
                // The pull-up then climbs until it is back at diveStartPosition.y before the dive
                // ends.
                currentDiveState = DiveState.PullingUp;
            }
        }
    }

    private void DetectPlayer()
    {
        if (player == null)
        {
            return;
        }

        float distance = Vector2.Distance(transform.position, player.position);
        // For example, a player 6 units across and 8 units up is 10 away, which counts as chasing
        // when detectionRange is 10, because the test uses <=.
        isChasingPlayer = distance <= detectionRange;
    }

    /* Patrol around local area */
    private void Patrol()
    {
        Vector2 targetPos = spawnPosition + patrolCenter + currentPatrolTarget;
        Vector2 direction = (targetPos - (Vector2)transform.position).normalized;

        // Check if reached patrol point
        if (Vector2.Distance(transform.position, targetPos) < 0.5f)
        {
            isPaused = true;
            pauseTimer = pauseDuration;
            rb.linearVelocity = Vector2.zero;
            return;
        }

        // Apply obstacle avoidance
        Vector2 obstacleAvoidance = GetObstacleAvoidanceDirection(direction);
        // Normalizing after adding the avoidance keeps the speed at patrolSpeed; if the two
        // vectors cancel exactly, the result is zero and the enemy stops.
        Vector2 finalDirection = (direction + obstacleAvoidance).normalized;

        rb.linearVelocity = finalDirection * patrolSpeed;
    }

    /* Chase player */
    private void ChasePlayer()
    {
        if (player == null)
        {
            return;
        }

        Vector2 toPlayer = ((Vector2)(player.position - transform.position)).normalized;
        
        // Apply obstacle avoidance
        Vector2 obstacleAvoidance = GetObstacleAvoidanceDirection(toPlayer);
        Vector2 desiredVelocity = (toPlayer + obstacleAvoidance).normalized * chaseSpeed;

        // Smooth acceleration towards player
        rb.linearVelocity = Vector2.Lerp(rb.linearVelocity, desiredVelocity, chaseAcceleration * Time.deltaTime);
    }

    private void PickNewPatrolTarget()
    {
        float x = Random.Range(-patrolWidth / 2f, patrolWidth / 2f);
        float y = Random.Range(-patrolHeight / 2f, patrolHeight / 2f);
        currentPatrolTarget = new Vector2(x, y);
    }

    /* Check if can initiate dive attack */
    private bool CanStartDiveAttack()
    {
        if (!canDiveAttack || diveCooldownTimer > 0 || player == null)
        {
            return false;
        }

        // Check if player is below and within attack range
        float heightDiff = transform.position.y - player.position.y;
        if (heightDiff < minDiveHeight)
        {
            return false;
        }

        // Check horizontal distance from player
        if (maxDiveHorizontalDistance > 0)
        {
            float horizontalDist = Mathf.Abs(transform.position.x - player.position.x);
            if (horizontalDist > maxDiveHorizontalDistance)
            {
                return false;
            }
        }

        // Dive anywhere along the way, just needs proper height and cooldown
        return true;
    }

    /* Start dive attack sequence */
    private void StartDiveAttack()
    {
        // Velocity is zeroed and not set again while Charging, so the enemy hangs in place for
        // diveChargeTime unless a collision moves it.
        currentDiveState = DiveState.Charging;
        diveTimer = diveChargeTime;
        diveStartPosition = transform.position;
        rb.linearVelocity = Vector2.zero;

        // Play attack animation
        if (animator != null)
        {
            animator.SetTrigger(attackAnimParam);
        }
    }

    /* Handle dive attack states */
    private void HandleDiveAttack()
    {
        switch (currentDiveState)
        {
            case DiveState.Charging:
                // Pause before diving
                diveTimer -= Time.deltaTime;
                if (diveTimer <= 0)
                {
                    currentDiveState = DiveState.Diving;
                }
                break;

            case DiveState.Diving:
                // Dive towards player with obstacle avoidance
                Vector2 diveDirection = player != null ? ((Vector2)(player.position - transform.position).normalized) : Vector2.down;
                
                Vector2 obstacleAvoidance = GetObstacleAvoidanceDirection(diveDirection);
                // Avoidance gets half weight here so the dive mostly keeps its heading.
                Vector2 finalDiveDirection = (diveDirection + obstacleAvoidance * 0.5f).normalized;
                
                rb.linearVelocity = finalDiveDirection * diveSpeed;
                
                // Check if should pull up
                bool shouldPullUp = false;
                
                // Pull up if reached max dive distance
                if (maxDiveDistance > 0)
                {
                    // For example, starting at y 8 with maxDiveDistance 5, the dive turns to a
                    // pull-up once y reaches 3 or lower.
                    float diveDistance = diveStartPosition.y - transform.position.y;
                    if (diveDistance >= maxDiveDistance)
                    {
                        shouldPullUp = true;
                    }
                }
                
                // If below player (Y position lower than player)
                if (player != null && transform.position.y <= player.position.y - 0.5f)
                {
                    shouldPullUp = true;
                }
                
                // If hit obstacle
                if (IsHittingObstacle())
                {
                    shouldPullUp = true;
                }
                
                if (shouldPullUp)
                {
                    currentDiveState = DiveState.PullingUp;
                }
                break;

            case DiveState.PullingUp:
                // Pull up after dive
                rb.linearVelocity = new Vector2(rb.linearVelocity.x * 0.5f, pullUpSpeed);
                
                // Check if returned to start height
                if (transform.position.y >= diveStartPosition.y)
                {
                    currentDiveState = DiveState.None;
                    diveCooldownTimer = diveCooldown;
                }
                break;
        }
    }

    /* Check if hitting obstacle during dive using raycast */
    private bool IsHittingObstacle()
    {
        float checkDistance = currentDiveState == DiveState.Diving ? 1.5f : 0.5f;
        // The cast direction is the normalized velocity, so a zero velocity gives a zero
        // direction.
        RaycastHit2D hit = Physics2D.Raycast(
            transform.position, 
            rb.linearVelocity.normalized, 
            checkDistance, 
            obstacleLayer
        );
        return hit.collider != null;
    }

    /* Calculate direction to avoid obstacles */
    private Vector2 GetObstacleAvoidanceDirection(Vector2 desiredDirection)
    {
        // Sums the pushes from five rays (ahead, two diagonals, up, down) and rescales the total
        // to avoidanceStrength; it returns zero when nothing is hit.
        Vector2 avoidanceDir = Vector2.zero;
        int hitCount = 0;

        // Straight ahead: repel away from the hit point
        RaycastHit2D hit = Physics2D.Raycast(
            transform.position, 
            desiredDirection, 
            obstacleCheckDistance, 
            obstacleLayer
        );
        if (hit.collider != null)
        {
            // This push points from the hit point back to the enemy and is longer the farther away
            // the hit is; the final normalize removes that length when it is the only hit.
            avoidanceDir += (Vector2)transform.position - hit.point;
            hitCount++;
        }

        // Diagonal at +45 degrees: steer at -90 degrees, away from it
        Vector2 positiveDiagonal = Quaternion.Euler(0, 0, 45) * desiredDirection;
        RaycastHit2D positiveHit = Physics2D.Raycast(
            transform.position, 
            positiveDiagonal, 
            obstacleCheckDistance, 
            obstacleLayer
        );
        if (positiveHit.collider != null)
        {
            avoidanceDir += (Vector2)(Quaternion.Euler(0, 0, -90) * desiredDirection);
            hitCount++;
        }

        // Diagonal at -45 degrees: steer at +90 degrees, away from it
        Vector2 negativeDiagonal = Quaternion.Euler(0, 0, -45) * desiredDirection;
        RaycastHit2D negativeHit = Physics2D.Raycast(
            transform.position, 
            negativeDiagonal, 
            obstacleCheckDistance, 
            obstacleLayer
        );
        if (negativeHit.collider != null)
        {
            avoidanceDir += (Vector2)(Quaternion.Euler(0, 0, 90) * desiredDirection);
            hitCount++;
        }

        // Obstacle above: push down
        RaycastHit2D upHit = Physics2D.Raycast(
            transform.position, 
            Vector2.up, 
            obstacleCheckDistance, 
            obstacleLayer
        );
        if (upHit.collider != null)
        {
            avoidanceDir += Vector2.down;
            hitCount++;
        }

        // Obstacle below: push up
        RaycastHit2D downHit = Physics2D.Raycast(
            transform.position, 
            Vector2.down, 
            obstacleCheckDistance, 
            obstacleLayer
        );
        if (downHit.collider != null)
        {
            avoidanceDir += Vector2.up;
            hitCount++;
        }

        // Opposite pushes can cancel, for example ceiling and floor both hit, and normalizing the
        // zero sum leaves zero.
        if (hitCount > 0)
        {
            avoidanceDir = avoidanceDir.normalized * avoidanceStrength;
        }

        return avoidanceDir;
    }

    private void UpdateFacingDirection()
    {
        // The timestamp is updated only when flipX really changes, so steady motion never restarts
        // the cooldown.
        if (spriteRenderer != null 
            && Mathf.Abs(rb.linearVelocity.x) > 0.1f 
            && !enemyHealth.IsFlipLocked
            && Time.time - lastDirectionChangeTime >= directionChangeCooldown)
        {
            // Check if actually changing direction
            bool shouldFlip = rb.linearVelocity.x < 0f;
            
            if (spriteRenderer.flipX != shouldFlip)
            {
                spriteRenderer.flipX = shouldFlip;
                lastDirectionChangeTime = Time.time;
            }
        }
    }

    private void UpdateAnimator()
    {
        if (animator == null)
        {
            return;
        }

        // The two bools are always opposite; since this is reached only outside pauses and dives,
        // in practice Idle tracks patrolling and Chase tracks chasing.
        bool idle = !isChasingPlayer && currentDiveState == DiveState.None;
        animator.SetBool(idleAnimParam, idle);

        bool chase = isChasingPlayer || currentDiveState != DiveState.None;
        animator.SetBool(chaseAnimParam, chase);
    }

    /* IAttackable interface implementation */
    public void OnAttacked(Vector2 hitPoint, Vector2 attackDirection)
    {
        if (enemyHealth == null)
        {
            return;
        }

        // A zero attack direction falls back to pushing from the hit point toward the enemy; the
        // damage is always 1.
        Vector2 knockAwayDir = attackDirection;
        if (knockAwayDir == Vector2.zero)
        {
            knockAwayDir = (transform.position - (Vector3)hitPoint).normalized;
        }
        enemyHealth.TakeDamage(1, knockAwayDir);
    }

    /* Handle collision with obstacles and contact damage */
    private void OnCollisionEnter2D(Collision2D collision)
    {
        CheckObstacleCollision(collision);
        DealContactDamage(collision);
    }

    /// <summary>
    /// Running on Stay as well as Enter retries contact damage and bounces every physics step while
    /// touching; player invincibility limits the damage.
    /// </summary>
    private void OnCollisionStay2D(Collision2D collision)
    {
        CheckObstacleCollision(collision);
        DealContactDamage(collision);
    }

    private void CheckObstacleCollision(Collision2D collision)
    {
        if (enemyHealth.IsDead || enemyHealth.IsBeingKnockedBack)
        {
            return;
        }

        // Check if collision is with obstacle
        if (((1 << collision.gameObject.layer) & obstacleLayer) != 0)
        {
            // Get collision normal to determine bounce direction
            Vector2 collisionNormal = Vector2.zero;
            // Contact normals are summed and normalized so that several contacts give one bounce
            // direction.
            foreach (ContactPoint2D contact in collision.contacts)
            {
                collisionNormal += contact.normal;
            }

            if (collisionNormal != Vector2.zero)
            {
                collisionNormal = collisionNormal.normalized;

                // Determine bounce speed based on state
                float bounceSpeed = patrolSpeed;
                
                if (currentDiveState == DiveState.Diving)
                {
                    // Hit obstacle while diving - pull up immediately
                    currentDiveState = DiveState.PullingUp;
                    bounceSpeed = pullUpSpeed;
                }
                else if (currentDiveState == DiveState.PullingUp)
                {
                    // Already pulling up, maintain pull up speed
                    bounceSpeed = pullUpSpeed;
                }

                // Bounce away from obstacle
                rb.linearVelocity = collisionNormal * bounceSpeed * 1.5f;
            }
        }
    }

    private void DealContactDamage(Collision2D collision)
    {
        if (enemyHealth.IsDead)
        {
            return;
        }

        // Unlike the obstacle check, this one does not skip while the enemy is being knocked back.
        if (collision.gameObject.CompareTag("Player"))
        {
            PlayerHealth playerHealth = collision.gameObject.GetComponent<PlayerHealth>();
            if (playerHealth != null && !playerHealth.IsInvincible)
            {
                playerHealth.TakeDamage(contactDamage, transform.position);
                // Invincibility is started right after the hit, so the IsInvincible test blocks
                // repeats from OnCollisionStay2D.
                playerHealth.StartInvincibility();
            }
        }
    }

    /* Debug visualization */
    private void OnDrawGizmosSelected()
    {
        // Before play, spawnPosition is unset, so the patrol area is drawn around the current
        // transform instead.
        Vector2 patrolCenterPos = Application.isPlaying ? (spawnPosition + patrolCenter) : ((Vector2)transform.position + patrolCenter);

        // Patrol area
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube(patrolCenterPos, new Vector3(patrolWidth, patrolHeight, 0));

        // Detection range
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, detectionRange);

        if (Application.isPlaying)
        {
            // Current patrol target
            Gizmos.color = Color.green;
            Gizmos.DrawLine(transform.position, spawnPosition + patrolCenter + currentPatrolTarget);

            // Obstacle check ray along movement direction
            if (canDiveAttack)
            {
                Gizmos.color = Color.cyan;
                Vector2 diveDir = rb.linearVelocity.normalized;
                // Draws the ray along the current velocity, falling back to straight down when the
                // enemy is still.
                if (diveDir == Vector2.zero) diveDir = Vector2.down;
                Gizmos.DrawRay(transform.position, diveDir * obstacleCheckDistance);
            }
        }
    }
}
