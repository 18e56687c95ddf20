/*
 * Drives a flying enemy through a five-state cycle, one step per frame: it bobs around its spawn
 * point until the player comes within range, chases a point above the player, pauses, dives
 * straight down, recovers and then chases again. Before any state logic runs, Update lets
 * EnemyHealth's death and knockback flags take over gravity and skip movement. During a chase,
 * raycasts choose a clear direction around obstacles. Contact damage and an extra end to the dive
 * come from physics collisions. The state, the shared countdown timer and the flip cooldown are
 * private fields that only these methods change.
 */
using UnityEngine;

[RequireComponent(typeof(EnemyHealth))]
[RequireComponent(typeof(Rigidbody2D))]
public class SimpleFlyingEnemy : MonoBehaviour, IAttackable
{
    [Header("Movement")]
    public float idleBobAmount = 0.5f;
    public float idleBobSpeed = 2f;
    public float chaseSpeed = 6f;
    public float diveSpeed = 15f;

    [Header("Detection")]
    public float detectionRange = 10f;
    public LayerMask playerLayer;

    [Header("Attack")]
    public float heightAbovePlayer = 3f;
    public float telegraphTime = 0.4f;
    public float recoveryTime = 0.5f;
    public int contactDamage = 1;

    [Header("Stopping")]
    public float stopDistanceAboveGround = 1f;
    public LayerMask groundLayer;

    [Header("Obstacle Avoidance")]
    public LayerMask obstacleLayer;
    public float obstacleCheckDistance = 2f;

    [Header("Animation")]
    public Animator animator;
    public string idleAnimParam = "Idle";
    public string chaseAnimParam = "Chase";
    public string attackAnimParam = "Attack";

    private enum State { Idle, Chase, Telegraph, Dive, Recovery }
    /// <summary>
    /// Starts in Idle. Chase falls back to Idle only when no player is known, and Recovery returns
    /// to Chase, so once a player is detected the enemy keeps cycling through the attack states.
    /// </summary>
    private State currentState = State.Idle;

    private Rigidbody2D rb;
    private EnemyHealth enemyHealth;
    private SpriteRenderer spriteRenderer;
    /// <summary>
    /// Looked up once in Start by the "Player" tag. If nothing is found it stays null, and the
    /// enemy bobs in Idle forever because detection needs it.
    /// </summary>
    private Transform player;

    /// <summary>
    /// Fixed centre of the idle bob, captured once in Start.
    /// </summary>
    private Vector2 spawnPos;
    /// <summary>
    /// Countdown shared by Telegraph and Recovery. Each transition into those states reloads it
    /// from telegraphTime or recoveryTime.
    /// </summary>
    private float stateTimer = 0f;
    private float idleBobTimer = 0f;
    /// <summary>
    /// Time of the last sprite flip, used by UpdateFlip to enforce a 0.3 second gap between flips.
    /// </summary>
    private float lastFlipTime = 0f;

    private void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        enemyHealth = GetComponent<EnemyHealth>();
        spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        
        // Auto-find animator if not assigned
        if (animator == null)
            animator = GetComponentInChildren<Animator>();

        GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
        if (playerObj != null) 
            player = playerObj.transform;

        spawnPos = transform.position;
        // A random starting phase in radians, so enemies spawned together do not bob in step.
        idleBobTimer = Random.Range(0f, Mathf.PI * 2f);

        // Reset health only if it's 0 (never initialized)
        if (enemyHealth != null && enemyHealth.currentHealth <= 0)
        {
            enemyHealth.currentHealth = enemyHealth.maxHealth;
        }

        // Zero gravity keeps it hovering. Frozen rotation stops collisions from spinning it.
        // Continuous detection keeps the fast dive from passing through thin colliders.
        rb.bodyType = RigidbodyType2D.Dynamic;
        rb.gravityScale = 0f; // Gravity off for flying
        rb.constraints = RigidbodyConstraints2D.FreezeRotation;
        rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
        rb.interpolation = RigidbodyInterpolation2D.Interpolate;
    }

    private void Update()
    {
        // Check if enemy is dead
        if (enemyHealth.IsDead)
        {
            // Fall to the ground on death only if configured to
            rb.gravityScale = enemyHealth.fallToGroundOnDeath ? enemyHealth.fallGravityScale : 0f;
            // Returning here also skips the flip and animator updates, so a dead enemy keeps its
            // last facing and animation flags.
            return;
        }

        // Handle knockback
        if (enemyHealth.IsBeingKnockedBack)
        {
            // Knockback uses its own gravity scale. The return leaves the current state untouched,
            // so the state carries on once knockback ends.
            rb.gravityScale = enemyHealth.knockbackGravityScale;
            return; // Skip normal movement logic during knockback
        }

        // Flying enemies are gravity-free during normal operation
        rb.gravityScale = 0f;

        // Every branch writes the velocity itself, and some also change currentState. A changed
        // state takes effect on the next frame.
        switch (currentState)
        {
            case State.Idle:
                UpdateIdle();
                break;
            case State.Chase:
                UpdateChase();
                break;
            case State.Telegraph:
                UpdateTelegraph();
                break;
            case State.Dive:
                UpdateDive();
                break;
            case State.Recovery:
                UpdateRecovery();
                break;
        }

        UpdateFlip();
        UpdateAnimator();
    }

    private void UpdateIdle()
    {
        // Idle bobbing animation
        idleBobTimer += Time.deltaTime * idleBobSpeed;
        // Sine of the advancing timer gives an offset in [-idleBobAmount, idleBobAmount]. With 0.5
        // and a phase of π/2 the target is 0.5 above spawnPos.
        float bobOffset = Mathf.Sin(idleBobTimer) * idleBobAmount;
        Vector2 targetPos = spawnPos + Vector2.up * bobOffset;
        
        Vector2 toTarget = targetPos - (Vector2)transform.position;
        // Velocity is twice the remaining gap, so the enemy eases toward the moving bob point. A
        // gap of 0.3 units gives 0.6 units per second.
        rb.linearVelocity = toTarget * 2f;

        // Check for player detection
        if (player != null)
        {
            float dist = Vector2.Distance(transform.position, player.position);
            // A pure distance test with a strict less-than and no line-of-sight check, so walls do
            // not block detection.
            if (dist < detectionRange)
            {
                currentState = State.Chase;
            }
        }
    }

    private void UpdateChase()
    {
        if (player == null)
        {
            currentState = State.Idle;
            return;
        }

        // The hover point sits heightAbovePlayer straight above the player. The enemy steers there
        // and dives from it.
        Vector2 targetPos = new Vector2(player.position.x, player.position.y + heightAbovePlayer);
        Vector2 directionToTarget = targetPos - (Vector2)transform.position;
        
        // Check for obstacles between enemy and target
        Vector2 directDirection = directionToTarget.normalized;
        // Every direction the helper can return has unit length, so the speed is always
        // chaseSpeed. When already at the target the direction normalizes to zero and the enemy
        // stops.
        Vector2 actualDirection = GetSmartNavigationDirection(directDirection, targetPos);
        rb.linearVelocity = actualDirection * chaseSpeed;

        // Check if in position to attack
        float yDiff = transform.position.y - player.position.y;
        float xDiff = Mathf.Abs(transform.position.x - player.position.x);
        
        // Attack only if directly above player (tight horizontal tolerance)
        if (yDiff >= (heightAbovePlayer - 0.5f) && yDiff <= (heightAbovePlayer + 1.0f) && xDiff < 1.0f)
        {
            currentState = State.Telegraph;
            // Loads the pause length and stops at once. The attack trigger fires only on this
            // entry into Telegraph.
            stateTimer = telegraphTime;
            rb.linearVelocity = Vector2.zero;
            
            // Trigger attack animation
            if (animator != null)
                animator.SetTrigger(attackAnimParam);
        }
    }

    /// <summary>
    /// Returns a unit direction. It tries the direct ray first. If that is blocked, it prefers the
    /// diagonal and then the straight vertical on the side the target lies. After that it tries the
    /// remaining diagonals and verticals in a fixed order, and last the two perpendiculars. A hit
    /// on this object or on anything tagged Player or Enemy counts as a clear path.
    /// </summary>
    private Vector2 GetSmartNavigationDirection(Vector2 directDir, Vector2 targetPos)
    {
        // First, check the direct path
        RaycastHit2D directHit = Physics2D.Raycast(
            transform.position,
            directDir,
            obstacleCheckDistance,
            obstacleLayer
        );

        // If no obstacle, just go direct
        if (directHit.collider == null || IsPlayerSelfOrEnemy(directHit.collider.gameObject))
        {
            // Also taken when the ray reports this object's own collider, which can happen because
            // the ray starts inside it.
            return directDir;
        }

        // Obstacle detected! Check if we need to go up or down to get around
        Vector2 toTarget = targetPos - (Vector2)transform.position;
        // When toTarget.y is exactly 0 neither flag is set, and the search goes straight to the
        // generic order below.
        bool targetIsBelow = toTarget.y < 0;
        bool targetIsAbove = toTarget.y > 0;
        
        // Check vertical paths
        Vector2 downDirection = Vector2.down;
        Vector2 upDirection = Vector2.up;
        
        RaycastHit2D downHit = Physics2D.Raycast(
            transform.position,
            downDirection,
            obstacleCheckDistance,
            obstacleLayer
        );
        
        RaycastHit2D upHit = Physics2D.Raycast(
            transform.position,
            upDirection,
            obstacleCheckDistance,
            obstacleLayer
        );

        // Check diagonal paths
        Vector2 diagonalDown = (directDir + downDirection).normalized;
        Vector2 diagonalUp = (directDir + upDirection).normalized;
        
        RaycastHit2D diagDownHit = Physics2D.Raycast(
            transform.position,
            diagonalDown,
            obstacleCheckDistance * 0.8f,
            obstacleLayer
        );
        
        RaycastHit2D diagUpHit = Physics2D.Raycast(
            transform.position,
            diagonalUp,
            obstacleCheckDistance * 0.8f,
            obstacleLayer
        );

        // Smart pathing: prioritize paths that continue toward the target
        if (targetIsBelow)
        {
            // Target is below, prefer downward paths
            if (diagDownHit.collider == null || IsPlayerSelfOrEnemy(diagDownHit.collider.gameObject))
                return diagonalDown;
            if (downHit.collider == null || IsPlayerSelfOrEnemy(downHit.collider.gameObject))
                return downDirection;
        }
        else if (targetIsAbove)
        {
            // Target is above, prefer upward paths
            if (diagUpHit.collider == null || IsPlayerSelfOrEnemy(diagUpHit.collider.gameObject))
                return diagonalUp;
            if (upHit.collider == null || IsPlayerSelfOrEnemy(upHit.collider.gameObject))
                return upDirection;
        }

        // Try any other clear path
        if (diagDownHit.collider == null || IsPlayerSelfOrEnemy(diagDownHit.collider.gameObject))
            return diagonalDown;
        if (diagUpHit.collider == null || IsPlayerSelfOrEnemy(diagUpHit.collider.gameObject))
            return diagonalUp;
        if (downHit.collider == null || IsPlayerSelfOrEnemy(downHit.collider.gameObject))
            return downDirection;
        if (upHit.collider == null || IsPlayerSelfOrEnemy(upHit.collider.gameObject))
            return upDirection;

        // All paths blocked - try perpendicular directions
        Vector2 perpendicular = new Vector2(-directDir.y, directDir.x);
        RaycastHit2D leftHit = Physics2D.Raycast(transform.position, perpendicular, obstacleCheckDistance, obstacleLayer);
        RaycastHit2D rightHit = Physics2D.Raycast(transform.position, -perpendicular, obstacleCheckDistance, obstacleLayer);

        // Goes clockwise if that side is clear, or if both sides are blocked and the clockwise
        // obstacle is farther. In every other case it goes counter-clockwise, including when both
        // sides are clear.
        if (rightHit.collider == null || (leftHit.collider != null && rightHit.distance > leftHit.distance))
            return -perpendicular;
        
        return perpendicular;
    }

    /// <summary>
    /// Treats the enemy itself, the player and other enemies as non-blocking, so navigation only
    /// steers around other colliders on obstacleLayer.
    /// </summary>
    private bool IsPlayerSelfOrEnemy(GameObject obj)
    {
        return obj == gameObject || obj.CompareTag("Player") || obj.CompareTag("Enemy");
    }

    private void UpdateTelegraph()
    {
        // Holds still for the whole pause. At 60 frames per second a 0.4 second telegraph lasts
        // about 24 frames.
        rb.linearVelocity = Vector2.zero;

        stateTimer -= Time.deltaTime;
        if (stateTimer <= 0)
        {
            currentState = State.Dive;
        }
    }

    /// <summary>
    /// Three things end the dive: ground within stopDistanceAboveGround, falling more than 1 unit
    /// below the player, or a collision with groundLayer in OnCollisionEnter2D. Each one sets the
    /// same Recovery values, so two firing in the same frame do no harm.
    /// </summary>
    private void UpdateDive()
    {
        // Dive straight down
        rb.linearVelocity = Vector2.down * diveSpeed;

        // Check for ground collision
        RaycastHit2D hit = Physics2D.Raycast(transform.position, Vector2.down, 2f, groundLayer);
        // The probe reaches only 2 units, so a stopDistanceAboveGround above 2 acts like 2.
        if (hit.collider != null && hit.distance <= stopDistanceAboveGround)
        {
            currentState = State.Recovery;
            stateTimer = recoveryTime;
            rb.linearVelocity = Vector2.zero;
        }

        // Also check if diving too long without hitting ground
        if (player != null && transform.position.y < player.position.y - 1f)
        {
            currentState = State.Recovery;
            stateTimer = recoveryTime;
            rb.linearVelocity = Vector2.zero;
        }
    }

    /// <summary>
    /// Holds still, then goes straight back to Chase, where the enemy climbs back to the hover
    /// point before it can telegraph again.
    /// </summary>
    private void UpdateRecovery()
    {
        rb.linearVelocity = Vector2.zero;

        stateTimer -= Time.deltaTime;
        if (stateTimer <= 0)
        {
            currentState = State.Chase;
        }
    }

    private void UpdateFlip()
    {
        // IsFlipLocked on EnemyHealth can freeze facing, for example while other code controls it.
        if (spriteRenderer == null || player == null || enemyHealth.IsFlipLocked)
            return;

        // Flip lock: Prevent rapid flipping
        if (Time.time - lastFlipTime < 0.3f)
            return;

        // Face towards player during combat
        if (currentState != State.Idle)
        {
            // flipX is set when the player is to the left. In Idle the sprite keeps whatever
            // facing it last had.
            bool shouldFaceLeft = player.position.x < transform.position.x;
            if (spriteRenderer.flipX != shouldFaceLeft)
            {
                spriteRenderer.flipX = shouldFaceLeft;
                lastFlipTime = Time.time;
            }
        }
    }

    private void UpdateAnimator()
    {
        if (animator == null)
            return;

        // Update animation states
        animator.SetBool(idleAnimParam, currentState == State.Idle);
        // The two bools are always opposite. Telegraph, Dive and Recovery all count as chase, and
        // the attack pose comes from the trigger fired on entering Telegraph.
        animator.SetBool(chaseAnimParam, currentState != State.Idle);
    }

    // Implement IAttackable interface for sword damage
    public void OnAttacked(Vector2 hitPoint, Vector2 attackDirection)
    {
        if (enemyHealth != null)
        {
            // Uses the attacker's direction when one is given. Otherwise it points from the hit
            // point to the enemy: a hit at (0, 0) on an enemy at (3, 4) gives (0.6, 0.8). Damage
            // is always 1.
            Vector2 knockbackDirection = attackDirection != Vector2.zero 
                ? attackDirection 
                : ((Vector2)transform.position - hitPoint).normalized;
            enemyHealth.TakeDamage(1, knockbackDirection);
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (enemyHealth.IsDead)
            return;

        // Contact damage to player
        if (collision.gameObject.CompareTag("Player"))
        {
            PlayerHealth playerHealth = collision.gameObject.GetComponent<PlayerHealth>();
            // Skipping invincible players and starting invincibility right after the hit stops
            // repeated collision events from dealing damage again.
            if (playerHealth != null && !playerHealth.IsInvincible)
            {
                playerHealth.TakeDamage(contactDamage, transform.position);
                playerHealth.StartInvincibility();
            }
        }

        // Ground collision during dive
        if (currentState == State.Dive && ((1 << collision.gameObject.layer) & groundLayer) != 0)
        {
            currentState = State.Recovery;
            stateTimer = recoveryTime;
            rb.linearVelocity = Vector2.zero;
        }
    }

    /// <summary>
    /// Drawn only while the object is selected. The rays match GetSmartNavigationDirection's
    /// lengths and the dive's 2-unit ground probe, and they appear only in Play mode once a player
    /// is known.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        // Detection range
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, detectionRange);

        if (Application.isPlaying && player != null)
        {
            if (currentState == State.Chase || currentState == State.Telegraph)
            {
                // Target position
                Vector2 targetPos = new Vector2(player.position.x, player.position.y + heightAbovePlayer);
                
                // Draw target line to actual position
                Gizmos.color = Color.green;
                Gizmos.DrawLine(transform.position, targetPos);
                Gizmos.DrawWireSphere(targetPos, 0.3f);
                
                // Direct path
                Vector2 directDir = (targetPos - (Vector2)transform.position).normalized;
                Gizmos.color = Color.cyan;
                Gizmos.DrawRay(transform.position, directDir * obstacleCheckDistance);
                
                // Alternative paths
                Vector2 diagDown = (directDir + Vector2.down).normalized;
                Vector2 diagUp = (directDir + Vector2.up).normalized;
                
                Gizmos.color = Color.magenta;
                Gizmos.DrawRay(transform.position, diagDown * obstacleCheckDistance * 0.8f);
                Gizmos.DrawRay(transform.position, diagUp * obstacleCheckDistance * 0.8f);
                
                // Vertical paths
                Gizmos.color = Color.blue;
                Gizmos.DrawRay(transform.position, Vector2.down * obstacleCheckDistance);
                Gizmos.DrawRay(transform.position, Vector2.up * obstacleCheckDistance);
                
                // Perpendicular paths
                Vector2 perp = new Vector2(-directDir.y, directDir.x);
                Gizmos.color = Color.gray;
                Gizmos.DrawRay(transform.position, perp * obstacleCheckDistance);
                Gizmos.DrawRay(transform.position, -perp * obstacleCheckDistance);
            }

            if (currentState == State.Dive)
            {
                // Show dive path
                Gizmos.color = Color.red;
                Gizmos.DrawRay(transform.position, Vector2.down * 2f);
                
                // Ground check
                RaycastHit2D hit = Physics2D.Raycast(transform.position, Vector2.down, 2f, groundLayer);
                if (hit.collider != null)
                {
                    Gizmos.color = Color.magenta;
                    Gizmos.DrawWireSphere(hit.point, 0.2f);
                    Gizmos.DrawWireSphere(hit.point + Vector2.up * stopDistanceAboveGround, 0.3f);
                }
            }
        }
    }
}
