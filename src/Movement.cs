using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Movement - The player controller: running, jumping, wall sliding, wall jumping and dashing
/// 
/// This script should be attached to the Player GameObject (with a Rigidbody2D and a Collider2D;
/// the sprite and its Animator sit on a child object)
/// Dependencies: AbilityManager (wall jump, dash and double jump stay locked until it has them),
/// PlayerCombat (optional, knockback), PlayerAudioController (optional), WallJumpVFX (optional)
/// 
/// Features:
/// - Horizontal run from the move input
/// - Variable height jump (releasing jump early cuts the rise), separate rise/fall gravity
/// - Fall speed cap, ground check, landing sound scaled by fall speed
/// - Wall slide and wall jump, dash and double jump once unlocked
/// - Facing direction and sprite flip, animator parameters for the player's states
/// 
/// While disabled (hit reaction, bridge collapse, intro) it moves nothing and ignores jump and dash.
/// </summary>
public class Movement : MonoBehaviour
{
    [Header("References")]
    public Animator anim;
    [Tooltip("Transform of the player sprite (flipped to face the movement direction)")]
    public Transform spriteTransform;
    private Rigidbody2D rb;
    private Collider2D bodyCollider; // Used for the ground/wall checks when no check points are assigned
    private PlayerCombat playerCombat; // Optional - knockback leaves velocity to PlayerCombat
    private PlayerAudioController playerAudio; // Optional - jump, landing, dash and wall sounds
    private WallJumpVFX wallJumpVFX; // Optional - wall jump particles

    [Header("Run")]
    [Tooltip("Horizontal speed at full input")]
    public float moveSpeed = 8f;

    [Header("Jump")]
    [Tooltip("Upward speed given by a jump from the ground")]
    public float jumpForce = 20f;
    [Tooltip("Upward speed given by a double jump")]
    public float doubleJumpForce = 18f;
    [Tooltip("Upward speed is multiplied by this when jump is released while rising (variable jump height)")]
    [Range(0f, 1f)]
    public float jumpCutMultiplier = 0.5f;

    [Header("Gravity")]
    [Tooltip("Rigidbody gravity scale while moving up")]
    public float gravityRise = 5f;
    [Tooltip("Rigidbody gravity scale while falling")]
    public float gravityFall = 8f;
    [Tooltip("Maximum downward speed")]
    public float maxFallSpeed = 20f;

    [Header("Ground Check")]
    [Tooltip("Point at the player's feet. If empty, the bottom of the player's collider is used")]
    public Transform groundCheck;
    [Tooltip("Size of the ground check box")]
    public Vector2 groundCheckSize = new Vector2(0.5f, 0.1f);
    [Tooltip("Layers that count as ground (Ground and Platform if left empty)")]
    public LayerMask groundLayer;

    [Header("Wall Slide / Wall Jump")]
    [Tooltip("Child of the player (not of the sprite) at its front side; its local X is mirrored with facing. If empty, the front edge of the collider is used")]
    public Transform wallCheck;
    [Tooltip("Size of the wall check box")]
    public Vector2 wallCheckSize = new Vector2(0.1f, 0.8f);
    [Tooltip("Layers that count as walls (Wall and Ground if left empty)")]
    public LayerMask wallLayer;
    [Tooltip("Maximum downward speed while sliding on a wall")]
    public float wallSlideSpeed = 3f;
    [Tooltip("Velocity of a wall jump (X away from the wall, Y up)")]
    public Vector2 wallJumpForce = new Vector2(10f, 18f);
    [Tooltip("Time after a wall jump during which horizontal input is ignored")]
    public float wallJumpInputLockTime = 0.15f;

    [Header("Dash")]
    [Tooltip("Horizontal speed during a dash")]
    public float dashSpeed = 22f;
    [Tooltip("Duration of a dash")]
    public float dashDuration = 0.2f;
    [Tooltip("Time between dash starts")]
    public float dashCooldown = 0.5f;

    // Public state read by other scripts (PlayerCombat, PlayerHealing, JumpTrail, PlayerTrail,
    // CameraLookUpDown, SpriteBridgeCollapse, HitReaction, WallJumpVFX)
    public Vector2 moveInput { get; private set; } // Last value of the move action
    // Standing on groundLayer (not while moving up); checked afresh while disabled, as FixedUpdate is not running
    public bool isGrounded { get => enabled ? groundedAtLastStep : CheckGround(); private set => groundedAtLastStep = value; }
    private bool groundedAtLastStep;
    public bool IsGrounded => isGrounded; // Same value, for the scripts that use this name
    public bool isWallSliding { get; private set; } // Sliding down a wall (wall jump unlocked)
    // 1 = right, -1 = left. Public field: PlayerHealth sets it back to 1 on respawn
    public int facingDirection = 1;

    // Private state variables
    private bool isTouchingWall = false; // Airborne, pressing into a wall in front (wall jump unlocked)
    private bool jumpHeld = false; // Jump button is down (started and performed both arrive on one press)
    private bool isJumpRising = false; // Rising from our own jump, so releasing jump may cut it
    private bool hasDoubleJumped = false; // Double jump used since leaving the ground or a wall
    private bool hasAirDashed = false; // Air dash used since leaving the ground or a wall
    private bool isDashing = false;
    private int dashDirection = 1;
    private float dashEndTime = 0f;
    private float lastDashTime = -999f; // Track when last dash started (for cooldown)
    private float wallJumpLockEndTime = 0f; // Horizontal input is ignored until this time
    private float airFallSpeed = 0f; // Downward speed in the last airborne step (for the landing sound)

    void Awake()
    {
        // Components are fetched in Awake (not Start) so the first FixedUpdate already has them
        rb = GetComponent<Rigidbody2D>();
        bodyCollider = GetComponent<Collider2D>();
        playerCombat = GetComponent<PlayerCombat>();
        playerAudio = GetComponent<PlayerAudioController>();
        wallJumpVFX = GetComponent<WallJumpVFX>();

        // Find Animator if not assigned
        if (anim == null)
        {
            anim = GetComponentInChildren<Animator>();
        }

        // Find sprite if not assigned - the same SpriteRenderer HitReaction flips
        if (spriteTransform == null)
        {
            SpriteRenderer sprite = GetComponentInChildren<SpriteRenderer>();
            if (sprite != null)
            {
                spriteTransform = sprite.transform;
            }
        }

        // Default layers when none are set in the Inspector
        if (groundLayer.value == 0)
        {
            groundLayer = LayerMask.GetMask("Ground", "Platform");
        }
        if (wallLayer.value == 0)
        {
            wallLayer = LayerMask.GetMask("Wall", "Ground");
        }
    }

    void Start()
    {
        // Take the grounded state before the first frame so JumpTrail does not see a take-off
        isGrounded = CheckGround();
    }

    void OnEnable()
    {
        // A release that arrived while disabled was ignored, so the button counts as up again
        jumpHeld = false;
    }

    void OnDisable()
    {
        // End a dash so gravity is not left at zero while something else holds the player
        if (isDashing)
        {
            isDashing = false;
            if (rb != null) rb.gravityScale = gravityFall;
        }

        // Stop the wall slide loop, it would keep playing otherwise
        SetWallSliding(false);
        isTouchingWall = false;
        isJumpRising = false;
    }

    #region Input

    /// <summary>
    /// Called by PlayerInput for the move action (Vector2)
    /// The value is stored even while disabled, so a key released during a hit reaction does not
    /// leave the player running afterwards. Nothing moves until the component is enabled.
    /// </summary>
    public void MoveAction(InputAction.CallbackContext ctx)
    {
        moveInput = ctx.ReadValue<Vector2>();
    }

    /// <summary>
    /// Called by PlayerInput for the jump action
    /// Press: ground jump, wall jump or double jump. Release while rising: cuts the jump short.
    /// </summary>
    public void JumpAction(InputAction.CallbackContext ctx)
    {
        if (!enabled)
            return;

        if (ctx.canceled)
        {
            jumpHeld = false;
            // Variable height: releasing early cuts the rise
            if (isJumpRising && rb.linearVelocity.y > 0f)
            {
                rb.linearVelocity = new Vector2(rb.linearVelocity.x, rb.linearVelocity.y * jumpCutMultiplier);
            }
            isJumpRising = false;
            return;
        }

        // Only trigger on button down (started and performed both come on one press)
        if (!(ctx.started || ctx.performed) || jumpHeld)
            return;
        jumpHeld = true;

        // Knockback owns the velocity
        if (IsInKnockback() || isDashing)
            return;

        if (isGrounded)
        {
            rb.linearVelocity = new Vector2(rb.linearVelocity.x, jumpForce);
            isGrounded = false;
            isJumpRising = true;
            if (playerAudio != null) playerAudio.PlayJump();
        }
        else if (isTouchingWall || isWallSliding)
        {
            WallJump();
        }
        else if (!hasDoubleJumped && HasAbility("doublejump"))
        {
            hasDoubleJumped = true;
            rb.linearVelocity = new Vector2(rb.linearVelocity.x, doubleJumpForce);
            isJumpRising = true;
            if (playerAudio != null) playerAudio.PlayJump();
        }
    }

    /// <summary>
    /// Called by PlayerInput for the dash action
    /// </summary>
    public void DashAction(InputAction.CallbackContext ctx)
    {
        if (!enabled)
            return;

        // Only trigger on button down; the second callback of a press is stopped by isDashing
        if (!(ctx.started || ctx.performed))
            return;

        if (!HasAbility("dash") || isDashing || IsInKnockback())
            return;
        if (Time.time < lastDashTime + dashCooldown)
            return;
        if (!isGrounded && hasAirDashed)
            return;

        // From a wall the dash goes away from it
        dashDirection = isWallSliding ? -facingDirection : facingDirection;
        facingDirection = dashDirection;
        SetWallSliding(false);
        isTouchingWall = false;

        if (!isGrounded)
        {
            hasAirDashed = true;
        }
        isDashing = true;
        isJumpRising = false;
        dashEndTime = Time.time + dashDuration;
        lastDashTime = Time.time;
        rb.gravityScale = 0f;
        rb.linearVelocity = new Vector2(dashDirection * dashSpeed, 0f);

        if (playerAudio != null) playerAudio.PlayDash();
    }

    #endregion

    void Update()
    {
        // Turn with input (not while a wall jump or dash holds the direction)
        if (!isDashing && Time.time >= wallJumpLockEndTime)
        {
            if (moveInput.x > 0.1f) facingDirection = 1;
            else if (moveInput.x < -0.1f) facingDirection = -1;
        }

        // Flip the sprite every frame, so a facing set by PlayerHealth or a sprite scale reset by
        // HitReaction is picked up. The sprite art faces left: facing right is a negative X scale,
        // the same sign HitReaction uses (scale.x = -facingDirection).
        if (spriteTransform != null)
        {
            Vector3 scale = spriteTransform.localScale;
            scale.x = Mathf.Abs(scale.x) * -facingDirection;
            spriteTransform.localScale = scale;
        }

        // Mirror the wall check point with facing, like PlayerCombat does with its attack point
        if (wallCheck != null)
        {
            Vector3 localPos = wallCheck.localPosition;
            localPos.x = Mathf.Abs(localPos.x) * facingDirection;
            wallCheck.localPosition = localPos;
        }

        UpdateAnimator();
    }

    void FixedUpdate()
    {
        if (rb == null) return;

        // Ground check and landing
        bool grounded = CheckGround();
        if (grounded && !isGrounded)
        {
            if (playerAudio != null) playerAudio.PlayLanding(airFallSpeed);
            hasDoubleJumped = false;
            hasAirDashed = false;
            isJumpRising = false;
        }
        isGrounded = grounded;

        // Wall check: airborne, pressing toward a wall in front
        bool pressingIntoWall = moveInput.x * facingDirection > 0.1f;
        isTouchingWall = !isGrounded && !isDashing && pressingIntoWall && HasAbility("walljump") && CheckWall();
        SetWallSliding(isTouchingWall && rb.linearVelocity.y <= 0f);

        if (isDashing)
        {
            if (Time.time < dashEndTime)
            {
                // Straight line, no gravity
                rb.gravityScale = 0f;
                rb.linearVelocity = new Vector2(dashDirection * dashSpeed, 0f);
                airFallSpeed = 0f;
                return;
            }
            isDashing = false;
        }

        // Rise/fall gravity
        rb.gravityScale = rb.linearVelocity.y > 0f ? gravityRise : gravityFall;
        if (rb.linearVelocity.y <= 0f)
        {
            isJumpRising = false;
        }

        // Knockback from PlayerCombat owns the velocity while it lasts
        if (!IsInKnockback())
        {
            Vector2 velocity = rb.linearVelocity;

            // Run (a wall jump keeps its push-off for a moment)
            if (Time.time >= wallJumpLockEndTime)
            {
                velocity.x = moveInput.x * moveSpeed;
            }

            // Wall slide speed, then the fall speed cap; the physics step after FixedUpdate still
            // adds one step of gravity, so the caps leave room for it
            float gravityStep = Physics2D.gravity.y * rb.gravityScale * Time.fixedDeltaTime;
            if (isWallSliding)
            {
                velocity.y = Mathf.Max(velocity.y, -wallSlideSpeed - gravityStep);
            }
            velocity.y = Mathf.Max(velocity.y, -maxFallSpeed - gravityStep);

            rb.linearVelocity = velocity;
        }

        // Remember how fast we were falling for the landing sound
        airFallSpeed = isGrounded ? 0f : Mathf.Max(0f, -rb.linearVelocity.y);
    }

    /// <summary>
    /// Jumps away from the wall in front, spawning the wall jump VFX first while still facing it
    /// </summary>
    void WallJump()
    {
        int wallSide = facingDirection; // The wall is on the side we face

        // WallJumpVFX reads -facingDirection as the jump direction, so it is called before turning
        if (wallJumpVFX != null) wallJumpVFX.SpawnWallJumpVFX(wallSide);
        if (playerAudio != null) playerAudio.PlayWallJump();

        SetWallSliding(false);
        isTouchingWall = false;
        facingDirection = -wallSide;
        rb.linearVelocity = new Vector2(-wallSide * wallJumpForce.x, wallJumpForce.y);
        wallJumpLockEndTime = Time.time + wallJumpInputLockTime;
        isJumpRising = true;
        hasDoubleJumped = false;
        hasAirDashed = false;
    }

    /// <summary>
    /// Enters or leaves the wall slide, starting/stopping its sound loop on a change
    /// </summary>
    void SetWallSliding(bool sliding)
    {
        if (sliding == isWallSliding) return;

        isWallSliding = sliding;
        if (sliding)
        {
            // Touching a wall gives back the air moves
            hasDoubleJumped = false;
            hasAirDashed = false;
            isJumpRising = false;
            if (playerAudio != null) playerAudio.StartWallSlide();
        }
        else
        {
            if (playerAudio != null) playerAudio.StopWallSlide();
        }
    }

    /// <summary>
    /// True when the ground check box overlaps groundLayer and the player is not moving up
    /// (so the step right after a jump does not count as grounded)
    /// </summary>
    bool CheckGround()
    {
        if (rb != null && rb.linearVelocity.y > 0.5f)
            return false;

        Vector2 center;
        if (groundCheck != null)
        {
            center = groundCheck.position;
        }
        else if (bodyCollider != null)
        {
            Bounds bounds = bodyCollider.bounds;
            center = new Vector2(bounds.center.x, bounds.min.y);
        }
        else
        {
            center = transform.position;
        }

        return Physics2D.OverlapBoxAll(center, groundCheckSize, 0f, groundLayer).Length > 0;
    }

    /// <summary>
    /// True when the wall check box in front of the player overlaps wallLayer
    /// </summary>
    bool CheckWall()
    {
        Vector2 center;
        if (wallCheck != null)
        {
            center = wallCheck.position;
        }
        else if (bodyCollider != null)
        {
            Bounds bounds = bodyCollider.bounds;
            center = new Vector2(bounds.center.x + facingDirection * (bounds.extents.x + wallCheckSize.x * 0.5f), bounds.center.y);
        }
        else
        {
            center = (Vector2)transform.position + Vector2.right * facingDirection * 0.5f;
        }

        return Physics2D.OverlapBoxAll(center, wallCheckSize, 0f, wallLayer).Length > 0;
    }

    bool HasAbility(string abilityName)
    {
        return AbilityManager.Instance != null && AbilityManager.Instance.HasAbility(abilityName);
    }

    bool IsInKnockback()
    {
        return playerCombat != null && playerCombat.IsInKnockback();
    }

    /// <summary>
    /// Sets the animator parameters the player's controller uses (the bridges and PlayerCombat
    /// set the same names)
    /// </summary>
    void UpdateAnimator()
    {
        if (anim == null || rb == null) return;

        Vector2 velocity = rb.linearVelocity;
        bool isWalking = isGrounded && Mathf.Abs(moveInput.x) > 0.1f;
        bool airborne = !isGrounded && !isWallSliding && !isDashing;

        anim.SetBool("isGrounded", isGrounded);
        anim.SetBool("isWalking", isWalking);
        anim.SetBool("isIdle", isGrounded && !isWalking);
        anim.SetBool("isJumping", airborne && velocity.y > 0.1f);
        anim.SetBool("isFalling", airborne && velocity.y < -0.1f);
        anim.SetBool("isWallSliding", isWallSliding);
        anim.SetFloat("xVelocity", Mathf.Abs(velocity.x));
        anim.SetFloat("yVelocity", velocity.y);
    }
}
