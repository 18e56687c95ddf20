using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections.Generic;

/// <summary>
/// PlayerCombat - Handles all player attack mechanics
/// 
/// This is a standalone script that should be attached to the Player GameObject
/// Dependencies: Movement.cs (optional, for wall slide checks)
/// 
/// Features:
/// - 3-directional attacks (up, normal/side, down)
/// - Separate hitboxes and VFX for each attack direction
/// - Pogo system (bouncing off enemies/obstacles with down attack)
/// - Configurable cooldowns, durations, and hitboxes
/// - Optional landing cancel for folded/stoic characters
/// </summary>
public class PlayerCombat : MonoBehaviour
{
    [Header("References")]
    public Animator anim;
    private Movement movement; // Reference to movement (optional, for wall slide checks and grounded status)
    private PlayerHealth playerHealth; // Reference to player health (for soul gain)
    private HitReaction hitReaction; // Reference to hit reaction system (for checking if hit reacting)
    private PlayerAudioController playerAudio; // Reference to player audio controller (for sound effects)
    
    [Header("VFX")]
    [Tooltip("Prefab to spawn for normal/side slash (can be particle system or animated sprite)")]
    public GameObject scytheSlashVFX;
    [Tooltip("Prefab to spawn for upward slash")]
    public GameObject upSlashVFX;
    [Tooltip("Prefab to spawn for downward slash")]
    public GameObject downSlashVFX;
    
    [Header("VFX Spawn Settings")]
    [Tooltip("Offset from player position for normal slash")]
    public Vector3 normalVFXOffset = new Vector3(0.5f, 0f, 0f);
    [Tooltip("Rotation for normal slash (Euler angles)")]
    public Vector3 normalVFXRotation = Vector3.zero;
    
    [Tooltip("Offset from player position for up slash")]
    public Vector3 upVFXOffset = new Vector3(0f, 1f, 0f);
    [Tooltip("Rotation for up slash (Euler angles)")]
    public Vector3 upVFXRotationEuler = Vector3.zero;
    
    [Tooltip("Offset from player position for down slash")]
    public Vector3 downVFXOffset = new Vector3(0f, -1f, 0f);
    [Tooltip("Rotation for down slash (Euler angles)")]
    public Vector3 downVFXRotationEuler = Vector3.zero;
    
    [Tooltip("If true, VFX will be spawned as new instances. If false, child objects will be toggled (legacy mode)")]
    public bool spawnVFXAsInstances = true;
    [Tooltip("If true, VFX rotation will be locked to world space (won't rotate with player)")]
    public bool lockVFXRotation = true;
    
    // Track current VFX instance (for cleanup if needed)
    private GameObject currentSlashVFX;
    // Store original local position and rotation for legacy VFX GameObjects
    private Vector3 legacyNormalVFXPosition;
    private Vector3 legacyUpVFXPosition;
    private Vector3 legacyDownVFXPosition;
    private Quaternion legacyNormalVFXRotation;
    private Quaternion legacyUpVFXRotation;
    private Quaternion legacyDownVFXRotation;
    
    [Header("Attack Settings")]
    [Tooltip("Time between attack starts (must be >= attack duration)")]
    public float attackCooldown = 0.4f;
    [Tooltip("Duration of attack animation")]
    public float attackDuration = 0.3f;
    [Tooltip("Can attack while in the air")]
    public bool canAttackInAir = true;
    [Tooltip("Can attack while wall sliding")]
    public bool canAttackOnWall = true;
    
    [Header("Normal Attack Hitbox")]
    [Tooltip("Width of the normal attack hitbox (perpendicular to attack)")]
    public float normalHitboxWidth = 0.8f;
    [Tooltip("Height of the normal attack hitbox (along the attack direction)")]
    public float normalHitboxHeight = 1.5f;
    [Tooltip("Offset from attack point")]
    public Vector2 normalHitboxOffset = Vector2.zero;
    
    [Header("Up Attack Hitbox")]
    [Tooltip("Width of the up attack hitbox")]
    public float upHitboxWidth = 0.8f;
    [Tooltip("Height of the up attack hitbox")]
    public float upHitboxHeight = 2f;
    [Tooltip("Offset from attack point")]
    public Vector2 upHitboxOffset = Vector2.zero;
    
    [Header("Down Attack Hitbox")]
    [Tooltip("Width of the down attack hitbox")]
    public float downHitboxWidth = 1f;
    [Tooltip("Height of the down attack hitbox")]
    public float downHitboxHeight = 1.5f;
    [Tooltip("Offset from attack point")]
    public Vector2 downHitboxOffset = Vector2.zero;
    
    [Header("Hitbox (Optional)")]
    [Tooltip("Attack point for normal/side attacks")]
    public Transform attackPoint;
    [Tooltip("Attack point for upward attacks")]
    public Transform attackPointUp;
    [Tooltip("Attack point for downward attacks")]
    public Transform attackPointDown;
    public LayerMask enemyLayers;
    public int attackDamage = 10;
    
    [Header("Hit VFX")]
    [Tooltip("Layer-specific hit VFX")]
    public LayerHitVFX[] layerHitVFXs;
    [Tooltip("Use player facing direction instead of hit direction")]
    public bool usePlayerFacingDirection = false;
    
    [Header("Landing Cancel")]
    [Tooltip("Allow landing to cancel attack animations")]
    public bool allowLandingCancel = true;
    
    [Header("Input Buffer")]
    [Tooltip("Time window to buffer attack inputs (in seconds)")]
    public float attackBufferTime = 0.2f;
    
    [Header("Pogo Settings")]
    [Tooltip("Extra range multiplier for down attacks to make pogo more forgiving")]
    public float pogoRangeMultiplier = 1.5f;
    [Tooltip("Grace period after pressing down attack where pogo still works (in seconds)")]
    public float pogoGracePeriod = 0.15f;
    
    // Private state variables
    private bool isAttacking = false;
    private float lastAttackTime = -999f; // Track when last attack started (for cooldown)
    private Transform currentAttackPoint; // Which attack point is currently active
    private string currentAttackType = ""; // "attack", "attackUp", or "attackDown"
    private int attackDirection = 1; // 1 = right, -1 = left
    public bool isAttackingUp { get; private set; } // True if currently doing up attack (public for CameraLookUpDown)
    public bool isAttackingDown { get; private set; } // True if currently doing down attack (public for CameraLookUpDown)
    private bool wasGroundedLastFrame = false; // Track grounded status to detect landing
    private bool wasGroundedWhenAttackStarted = false; // Track grounding state when attack began
    private float downAttackPressTime = -999f; // Track when down attack was pressed (for grace period)
    
    // Input buffer
    private bool attackBuffered = false; // Is there a buffered attack input
    private float attackBufferTimer = 0f; // Time remaining on buffered input
    
    // Damage window tracking - prevents instant delayed hits during upward attacks
    private float attackHitboxActiveUntil = 0f; // Time until which damage can be dealt (0.15 seconds after attack starts)
    
    // Track enemies hit during current attack to prevent duplicate damage/knockback
    private HashSet<Collider2D> enemiesHitThisAttack = new HashSet<Collider2D>();
    
    // Knockback tracking to prevent other scripts (like Movement) from interfering
    private float knockbackEndTime = 0f; // Time when knockback should end
    private bool isHorizontalKnockback = false; // Is the knockback horizontal (should prevent input)?

    /// <summary>
    /// Returns true if player is currently in knockback (horizontal knockback that prevents input)
    /// Used by Movement to prevent interference
    /// </summary>
    public bool IsInKnockback()
    {
        // Both conditions are needed: vertical pogo knockback clears the flag early, and the 0.2
        // second timestamp ends horizontal knockback without any reset call.
        return isHorizontalKnockback && Time.time < knockbackEndTime;
    }
    
    /// <summary>
    /// Gets the appropriate hit VFX for the given layer
    /// </summary>
    private LayerHitVFX GetHitVFXForLayer(int layer)
    {
        if (layerHitVFXs == null || layerHitVFXs.Length == 0)
            return null;
        
        foreach (LayerHitVFX vfxConfig in layerHitVFXs)
        {
            // Uses the first entry whose mask contains the layer, so array order decides which VFX
            // wins when masks overlap. Returns null when nothing matches, and callers then spawn
            // no hit VFX.
            if ((1 << layer & vfxConfig.targetLayer.value) != 0)
            {
                return vfxConfig;
            }
        }
        
        return null;
    }

    void Start()
    {
        // Get required components
        movement = GetComponent<Movement>(); // Optional - used for wall slide checks and grounding
        playerHealth = GetComponent<PlayerHealth>(); // For soul gain on attack
        hitReaction = GetComponent<HitReaction>(); // For checking if hit reacting
        playerAudio = GetComponent<PlayerAudioController>(); // For audio feedback
        
        // Find Animator if not assigned
        if (anim == null)
        {
            anim = GetComponentInChildren<Animator>();
        }
        
        // Store legacy VFX initial local positions and rotations (for spawnVFXAsInstances = false mode)
        if (scytheSlashVFX != null)
        {
            // Captured before any attack changes these transforms. Legacy mode rebuilds each swing
            // from these base values, which keeps repeated left/right flips from piling up.
            legacyNormalVFXPosition = scytheSlashVFX.transform.localPosition;
            legacyNormalVFXRotation = scytheSlashVFX.transform.localRotation;
        }
        if (upSlashVFX != null)
        {
            legacyUpVFXPosition = upSlashVFX.transform.localPosition;
            legacyUpVFXRotation = upSlashVFX.transform.localRotation;
        }
        if (downSlashVFX != null)
        {
            legacyDownVFXPosition = downSlashVFX.transform.localPosition;
            legacyDownVFXRotation = downSlashVFX.transform.localRotation;
        }
        
        // Ensure cooldown is at least as long as attack duration
        if (attackCooldown < attackDuration)
        {
            // Clamped once at Start only, so later Inspector or runtime edits that make cooldown
            // shorter than duration are not corrected here. The isAttacking check in CanAttack
            // still blocks overlap until ResetAttack runs.
            attackCooldown = attackDuration;
        }
        
        // Enforce centered X positions for vertical attacks to prevent manual offsets
        // because the Animator drives their local position during attacks.
        CenterVerticalAttackPoints();
    }

    /// <summary>
    /// Forces local X to 0 on both vertical points, so any horizontal placement set in the editor
    /// is discarded. Only Y and Z keep their authored values.
    /// </summary>
    void CenterVerticalAttackPoints()
    {
        if (attackPointUp != null)
        {
            Vector3 pos = attackPointUp.localPosition;
            pos.x = 0f;
            attackPointUp.localPosition = pos;
        }
        if (attackPointDown != null)
        {
            Vector3 pos = attackPointDown.localPosition;
            pos.x = 0f;
            attackPointDown.localPosition = pos;
        }
    }

    void Update()
    {
        // Handle hitbox damage window - damage can only be dealt for a brief window after attack starts
        // This prevents instant delayed hits, especially on upward attacks
        if (Time.time < attackHitboxActiveUntil)
        {
            // Runs every frame while the window is open, so an enemy that walks into the box after
            // the first frame can still be hit. The enemiesHitThisAttack set keeps each collider
            // to one hit per attack.
            DealDamage();
        }

        // Handle buffered attack input
        if (attackBuffered)
        {
            // The buffer only counts down while nothing else clears it. PerformAttack and
            // ForceResetAttack set it to zero directly.
            attackBufferTimer -= Time.deltaTime;
            
            if (attackBufferTimer <= 0f)
            {
                // Buffer expired
                attackBuffered = false;
            }
            else if (CanAttack())
            {
                // We can attack now, execute buffered attack
                attackBuffered = false;
                // The direction is read from the current stick input when the attack fires, not
                // from when the button was pressed. Holding up while the buffer waits gives an up
                // attack.
                TriggerBufferedAttack();
            }
        }
        
        // Handle pogo during grace period for down attacks
        if (Time.time - downAttackPressTime < pogoGracePeriod)
        {
            // This reads movement without a null check, unlike the landing-cancel block below that
            // guards it.
            if (!movement.isGrounded && currentAttackType == "attackDown")
            {
                CheckPogoOpportunity();
            }
        }
        
        // Handle landing cancel and attack point flipping
        if (movement != null)
        {
            // Check for landing cancel (if enabled and we just landed)
            if (allowLandingCancel && isAttacking)
            {
                // Detect landing: just became grounded this frame
                if (!wasGroundedWhenAttackStarted && movement.isGrounded)
                {
                    CancelAttackAnimation();
                }
            }
            
            // Update grounded tracking
            wasGroundedLastFrame = movement.isGrounded;
            
            // Flip normal attack point based on facing direction (if not attacking)
            // This ensures the attack point is on the correct side when attacking
            if (!isAttacking)
            {
                // Flipped only while idle so a turn in mid-swing does not move the side hitbox.
                // During an attack the direction locked in by PerformAttack is used instead.
                FlipNormalAttackPoint(movement.facingDirection);
            }
            else
            {
                // During attack, flip based on attack direction
                FlipNormalAttackPoint(attackDirection);
            }
            
            // Re-enforce vertical attack point centering in case Animator drove it in LateUpdate
            CenterVerticalAttackPoints();
        }
    }
    
    /// <summary>
    /// Flips the normal attack point X position based on facing direction
    /// </summary>
    void FlipNormalAttackPoint(int direction)
    {
        if (attackPoint != null)
        {
            Vector3 localPos = attackPoint.localPosition;
            // Use absolute value to preserve the magnitude, then apply direction
            localPos.x = Mathf.Abs(localPos.x) * direction;
            attackPoint.localPosition = localPos;
        }
    }

    /// <summary>
    /// Called by PlayerInput when attack action is triggered
    /// Determines attack type based on input direction and game state
    /// </summary>
    public void AttackAction(InputAction.CallbackContext ctx)
    {
        // Only trigger on button down
        if (!ctx.performed)
            return;

        // Ignore input entirely while hit reacting
        if (hitReaction != null && hitReaction.IsHitReacting)
            return;

        // Can always try to buffer input, but attack takes precedence
        if (CanAttack())
        {
            // Without Movement there is no stick input, so the attack is a side attack
            Vector2 input = movement != null ? movement.moveInput : Vector2.zero;
            
            // Check up attack first
            if (input.y > 0.5f)
            {
                PerformAttack("attackUp");
            }
            // Check down attack (only in air)
            else if (input.y < -0.5f && !movement.isGrounded)
            {
                PerformAttack("attackDown");
            }
            // Normal attack
            else
            {
                PerformAttack("attack");
            }
        }
        else
        {
            // Buffer the input for later
            attackBuffered = true;
            attackBufferTimer = attackBufferTime;
        }
    }
    
    /// <summary>
    /// Executes a buffered attack based on current input
    /// </summary>
    void TriggerBufferedAttack()
    {
        // This has to stay in step with the direction selection in AttackAction. The two hold the
        // same rules.
        Vector2 input = movement != null ? movement.moveInput : Vector2.zero;
        
        // Check up attack first
        if (input.y > 0.5f)
        {
            PerformAttack("attackUp");
        }
        // Check down attack (only in air)
        else if (input.y < -0.5f && !movement.isGrounded)
        {
            PerformAttack("attackDown");
        }
        // Normal attack
        else
        {
            PerformAttack("attack");
        }
    }
    
    /// <summary>
    /// Checks if player can currently attack
    /// </summary>
    bool CanAttack()
    {
        // Can NEVER attack while hit reacting (even from wall slides)
        if (hitReaction != null && hitReaction.IsHitReacting)
        {
            return false;
        }
        
        // Can NEVER attack while frozen
        if (hitReaction != null && hitReaction.IsFreezing)
        {
            return false;
        }
        
        // Check cooldown - must wait at least attackCooldown seconds since last attack STARTED
        if (Time.time < lastAttackTime + attackCooldown)
        {
            return false;
        }
        
        // Can't attack if already attacking (prevents spam and overlapping animations)
        if (isAttacking)
        {
            return false;
        }
        
        // Can't attack in air if disabled
        if (!canAttackInAir && movement != null && !movement.isGrounded)
        {
            return false;
        }
        
        // Can't attack during wall slide if disabled
        if (!canAttackOnWall && movement != null && movement.isWallSliding)
        {
            return false;
        }
        
        return true;
    }
    
    /// <summary>
    /// Returns true if player is currently in the attack animation (accounting for cancel)
    /// Useful for preventing other actions during attack
    /// </summary>
    public bool IsAttacking()
    {
        return isAttacking;
    }
    
    void PerformAttack(string attackTrigger)
    {
        // Cancel any pending ResetAttack or DealDamage from previous attack
        CancelInvoke("ResetAttack");
        CancelInvoke("DealDamage");
        
        // Clear buffer when executing attack
        attackBuffered = false;
        attackBufferTimer = 0f;
        
        // Clear enemies hit tracking for new attack
        enemiesHitThisAttack.Clear();
        
        isAttacking = true;
        isAttackingUp = (attackTrigger == "attackUp");
        isAttackingDown = (attackTrigger == "attackDown");
        // The order is false, Update(0), Play, then true. This drops the animator out of the last
        // attack state first, so the same clip restarts from frame 0 even when it is triggered
        // again.
        anim.SetBool("isAttacking", false);
        anim.Update(0f); // Force animator to update immediately
        // The state names in the Animator must match "attack", "attackUp" and "attackDown"
        // exactly, because the trigger string is used as the state name.
        anim.Play(attackTrigger, 0, 0f);
        anim.SetBool("isAttacking", true);
        
        // Determine attack direction
        attackDirection = movement != null ? movement.facingDirection : 1;
        currentAttackType = attackTrigger;
        
        // Track whether we were grounded when attack started (for landing cancel)
        // Cancel should only happen if we were airborne when attack BEGAN, not due to other factors
        wasGroundedWhenAttackStarted = movement == null || movement.isGrounded;
        
        // Track when down attack was pressed (for grace period pogo)
        if (attackTrigger == "attackDown")
        {
            downAttackPressTime = Time.time;
        }
        
        // Track when this attack started (for cooldown)
        lastAttackTime = Time.time;
        
        // Play weapon swing sound
        if (playerAudio != null)
        {
            playerAudio.PlayWeaponSwing();
        }
        
        // Determine which attack point and VFX to use based on attack direction
        if (attackTrigger == "attackUp")
        {
            // If a dedicated up or down point is missing, it falls back to the side point and
            // slash. DealDamage still uses that attack type's size and angle.
            currentAttackPoint = attackPointUp != null ? attackPointUp : attackPoint;
            currentSlashVFX = upSlashVFX != null ? upSlashVFX : scytheSlashVFX;
        }
        else if (attackTrigger == "attackDown")
        {
            currentAttackPoint = attackPointDown != null ? attackPointDown : attackPoint;
            currentSlashVFX = downSlashVFX != null ? downSlashVFX : scytheSlashVFX;
        }
        else
        {
            currentAttackPoint = attackPoint;
            currentSlashVFX = scytheSlashVFX;
        }

        // Spawn/show slash VFX
        if (currentSlashVFX != null)
        {
            if (spawnVFXAsInstances)
            {
                // Spawn VFX as instance
                Vector3 offset = normalVFXOffset;
                Vector3 rotation = normalVFXRotation;
                
                // Determine which offset and rotation to use based on attack direction
                if (attackTrigger == "attackUp" && upSlashVFX != null)
                {
                    offset = upVFXOffset;
                    rotation = upVFXRotationEuler;
                }
                else if (attackTrigger == "attackDown" && downSlashVFX != null)
                {
                    offset = downVFXOffset;
                    rotation = downVFXRotationEuler;
                }
                
                // Apply direction flip to offset (mirror X if facing left)
                Vector3 finalOffset = offset;
                // Only X is mirrored. For example, with the (0.5, 0, 0) default and facing left,
                // the offset is (-0.5, 0, 0). The rotation is not mirrored in instance mode.
                finalOffset.x *= attackDirection;
                
                Quaternion rotationQuat = Quaternion.Euler(rotation);
                
                // Calculate world position
                Vector3 worldOffset = new Vector3(finalOffset.x, finalOffset.y, finalOffset.z);
                Vector3 spawnPosition = transform.position + worldOffset;
                
                // Instantiate VFX
                GameObject vfxInstance = Instantiate(currentSlashVFX, spawnPosition, rotationQuat);

                if (lockVFXRotation)
                {
                    // Attach follower that keeps the VFX at the player's position
                    var follower = vfxInstance.AddComponent<VFXFollower>();
                    // Instead of parenting, the VFX stays unparented and a follower tracks the
                    // player. The final argument tells it the swing faces left.
                    follower.Initialize(transform, worldOffset, rotationQuat, attackDirection == -1);
                }
                else
                {
                    // Parent it to the character so it follows them perfectly
                    Vector3 scale = Vector3.one;
                    // A negative X scale mirrors the slash when facing left. It is applied after
                    // parenting so it does not combine with the parent's world scale.
                    if (attackDirection == -1) scale.x = -1;

                    vfxInstance.transform.SetParent(transform);
                    vfxInstance.transform.localPosition = finalOffset;
                    vfxInstance.transform.localRotation = rotationQuat;
                    
                    // Manually set scale
                    vfxInstance.transform.localScale = scale;
                }
                
                // Destroy the spawned VFX after it has played
                Destroy(vfxInstance, 2f);
            }
            else
            {
                // LEGACY METHOD: Toggle child GameObject (for VFX already in scene)
                // Flip VFX based on attack direction
                Vector3 vfxScale = currentSlashVFX.transform.localScale;
                // The scale flip here comes in addition to the position and rotation mirroring
                // below.
                vfxScale.x = Mathf.Abs(vfxScale.x) * attackDirection;
                currentSlashVFX.transform.localScale = vfxScale;
                
                // Flip VFX position and rotation for left-facing attacks
                Vector3 finalPos = legacyNormalVFXPosition;
                Quaternion finalRot = legacyNormalVFXRotation;
                
                // Determine which base position and rotation to use based on attack direction
                if (attackTrigger == "attackUp" && upSlashVFX != null)
                {
                    finalPos = legacyUpVFXPosition;
                    finalRot = legacyUpVFXRotation;
                }
                else if (attackTrigger == "attackDown" && downSlashVFX != null)
                {
                    finalPos = legacyDownVFXPosition;
                    finalRot = legacyDownVFXRotation;
                }
                
                // Apply horizontal flip for left-facing attacks
                if (attackDirection == -1)
                {
                    // Flip X position (mirror horizontally)
                    finalPos.x = -finalPos.x;
                    
                    // Flip rotation: Mirror around Y axis for horizontal attacks
                    Vector3 euler = finalRot.eulerAngles;
                    // Mirroring across the vertical axis negates the Z angle. For example, 30°
                    // becomes -30° (stored as 330°). X and Y stay as they are, which suits flat 2D
                    // slashes.
                    euler.z = -euler.z; // Only negate Z rotation for horizontal mirroring
                    finalRot = Quaternion.Euler(euler);
                }
                
                currentSlashVFX.transform.localPosition = finalPos;
                currentSlashVFX.transform.localRotation = finalRot;
                
                // Reset the animation by deactivating and reactivating
                currentSlashVFX.SetActive(false);
                currentSlashVFX.SetActive(true);
                
                // Also restart the animator if it exists
                Animator vfxAnim = currentSlashVFX.GetComponent<Animator>();
                if (vfxAnim != null)
                {
                    vfxAnim.Play(0, 0, 0f);
                }
            }
        }

        // Activate the damage window - damage can only be dealt for 0.15 seconds after attack starts
        // This prevents instant delayed hits, especially on upward attacks
        attackHitboxActiveUntil = Time.time + 0.15f;
        
        // Deal damage during attack frames (hit detection)
        // DealDamage() is called every frame in Update() while Time.time < attackHitboxActiveUntil

        // Reset attack state after duration
        Invoke("ResetAttack", attackDuration);
    }

    /// <summary>
    /// Resets attack animation state after attack completes
    /// </summary>
    void ResetAttack()
    {
        isAttacking = false;
        isAttackingUp = false;
        isAttackingDown = false;
        // Only isAttacking is cleared here. isAttackingUp and isAttackingDown are cleared above
        // for CameraLookUpDown.
        anim.SetBool("isAttacking", false);
        
        // Check if we're in the air after attack ends
        // If so, update animation to show jumping/falling instead of idle
        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        // Airborne with vertical speed between -0.5 and 0.5, no jump or fall flag is set, and the
        // animator keeps whatever its controller chooses.
        if (rb != null && movement != null && !movement.isGrounded)
        {
            if (rb.linearVelocity.y > 0.5f)
            {
                anim.SetBool("isJumping", true);
                anim.SetBool("isFalling", false);
                anim.SetBool("isIdle", false);
            }
            else if (rb.linearVelocity.y < -0.5f)
            {
                anim.SetBool("isFalling", true);
                anim.SetBool("isJumping", false);
                anim.SetBool("isIdle", false);
            }
        }
        
        anim.Update(0f); // Force animator to update immediately
    }

    /// <summary>
    /// Cancels the attack animation when landing (for small/folded characters)
    /// Plays a landing animation/state instead of the remaining attack animation
    /// </summary>
    void CancelAttackAnimation()
    {
        // Cancel the ResetAttack invoke since we're canceling the attack
        CancelInvoke("ResetAttack");
        
        isAttacking = false;
        isAttackingUp = false;
        isAttackingDown = false;
        anim.SetBool("isAttacking", false);
        
        // Play landing animation directly (cancels attack animation)
        // This assumes you have a "landing" state in your animator
        anim.Update(0f);
        // This expects a state named "landing" on layer 0. It is played right after Update(0) so
        // it replaces the attack clip this frame.
        anim.Play("landing", 0, 0f); // Play landing state directly (cancels attack)
    }
    
    /// <summary>
    /// Forces attack to end immediately (for external control)
    /// </summary>
    public void ForceResetAttack()
    {
        CancelInvoke("ResetAttack");
        CancelInvoke("DealDamage");
        // Unlike ResetAttack, this leaves isAttackingUp, isAttackingDown and the damage window as
        // they are.
        isAttacking = false;
        anim.SetBool("isAttacking", false);
        // Clear buffer when forcing reset
        attackBuffered = false;
        attackBufferTimer = 0f;
    }

    /// <summary>
    /// Hides all slash VFX (legacy mode only - called by animation events)
    /// </summary>
    void HideSlashVFX()
    {
        if (scytheSlashVFX != null) scytheSlashVFX.SetActive(false);
        if (upSlashVFX != null) upSlashVFX.SetActive(false);
        if (downSlashVFX != null) downSlashVFX.SetActive(false);
    }
    
    /// <summary>
    /// Called by animation event at the end of slash animation
    /// Hides the slash VFX
    /// public so it can be called by animation events
    /// </summary>
    public void OnSlashAnimationComplete()
    {
        HideSlashVFX();
    }

    /// <summary>
    /// Checks for hits during attack frames and deals damage
    /// Called every frame during the damage window after an attack starts
    /// </summary>
    public void DealDamage()
    {
        // Determine which attack point and hitbox to use based on attack type
        if (currentAttackPoint == null) return;
        
        // Get hitbox parameters based on attack type
        Vector2 hitboxSize;
        Vector2 hitboxOffset;
        float angle = 0f;
        
        if (currentAttackType == "attackUp")
        {
            hitboxSize = new Vector2(upHitboxWidth, upHitboxHeight);
            hitboxOffset = upHitboxOffset;
            // The up and down boxes are rotated by ±90°. Width then runs horizontally and height
            // vertically, so a width of 0.8 and height of 2 give a 2 tall by 0.8 wide box in world
            // space.
            angle = 90f;
        }
        else if (currentAttackType == "attackDown")
        {
            hitboxSize = new Vector2(downHitboxWidth, downHitboxHeight);
            hitboxOffset = downHitboxOffset;
            angle = -90f;
        }
        else // normal attack
        {
            hitboxSize = new Vector2(normalHitboxWidth, normalHitboxHeight);
            // The side offset uses the attackDirection locked in by PerformAttack, so turning
            // during the 0.15 second window does not move the offset.
            hitboxOffset = new Vector2(normalHitboxOffset.x * attackDirection, normalHitboxOffset.y);
            angle = 0f;
        }
        
        // Perform box cast for hit detection
        Vector2 boxCenter = (Vector2)currentAttackPoint.position + hitboxOffset;
        // Returns colliders in enemyLayers of any kind, including obstacles and hazards. The layer
        // checks below tell them apart.
        Collider2D[] hitEnemies = Physics2D.OverlapBoxAll(boxCenter, hitboxSize, angle, enemyLayers);

        // Apply damage and knockback to all hit enemies
        foreach (Collider2D enemy in hitEnemies)
        {
            // Skip if this enemy was already hit in this attack
            if (enemiesHitThisAttack.Contains(enemy))
            {
                // This deduplicates by collider, so an enemy with several colliders can be hit
                // once per collider.
                continue;
            }
            
            // Track this enemy as hit
            enemiesHitThisAttack.Add(enemy);
            
            // Play impact sound based on target layer
            bool isEnemy = enemy.gameObject.layer == LayerMask.NameToLayer("Enemy");
            bool isHazard = enemy.gameObject.layer == LayerMask.NameToLayer("Hazard");
            
            DestructibleVineDoor vineDoor = enemy.GetComponent<DestructibleVineDoor>();
            bool isVineDoor = vineDoor != null;
            
            // Vine doors get no impact sound from here and only receive the hit position.
            if (playerAudio != null && !isVineDoor)
            {
                if (isEnemy)
                {
                    playerAudio.PlayEnemyImpact();
                }
                else if (isHazard)
                {
                    playerAudio.PlayHazardImpact();
                }
                else
                {
                    playerAudio.PlayEnvironmentImpact();
                }
            }
            
            // Apply damage to IAttackable targets (DestructibleObstacle, Enemy, etc.)
            IAttackable attackable = enemy.GetComponent<IAttackable>();
            if (attackable != null)
            {
                Vector2 swingDirection = Vector2.zero;
                if (currentAttackType == "attackUp")
                {
                    swingDirection = Vector2.up;
                }
                else if (currentAttackType == "attackDown")
                {
                    swingDirection = Vector2.down;
                }
                else
                {
                    // Normal attack: based on the facing direction locked in when the swing began
                    swingDirection = Vector2.right * attackDirection;
                }
                
                // Pass attack direction along with hit point
                attackable.OnAttacked(enemy.ClosestPoint(currentAttackPoint.position), swingDirection);
            }
            
            // Notify DestructibleVineDoor about player attack hit position for spawning particles
            if (isVineDoor)
            {
                Vector2 targetPosition = enemy.ClosestPoint(currentAttackPoint.position);
                vineDoor.OnPlayerAttackHit(targetPosition);
            }
            
            // Check for knockback component
            KnockbackUp knockbackUp = enemy.GetComponent<KnockbackUp>();
            KnockbackSideways knockbackSideways = enemy.GetComponent<KnockbackSideways>();
            
            // Gain soul as trophy from attack - ENEMIES ONLY, not walls/obstacles
            if (playerHealth != null)
            {
                if (enemy.gameObject.layer == LayerMask.NameToLayer("Enemy"))
                {
                    // Soul is only gained on the first hit per collider per attack, because of the
                    // dedupe above.
                    playerHealth.GainSoul(playerHealth.soulPerHit);
                }
            }
            
            // Apply knockback based on knockback component and attack type
            if (knockbackUp != null && currentAttackType == "attackDown")
            {
                ApplyKnockbackUp(knockbackUp);
            }
            
            if (knockbackSideways != null)
            {
                Vector3 targetPosition = enemy.ClosestPoint(currentAttackPoint.position);
                ApplyKnockbackSideways(knockbackSideways, targetPosition);
            }
            
            // Spawn layer-specific hit VFX
            LayerHitVFX hitVFXConfig = GetHitVFXForLayer(enemy.gameObject.layer);
            if (hitVFXConfig != null && hitVFXConfig.vfxPrefab != null)
            {
                // Get hit point on collider surface
                Vector2 attackPosition = currentAttackPoint.position;
                Vector2 hitPoint = enemy.ClosestPoint(attackPosition);
                // Points from the surface back toward the attack point. If the attack point lies
                // inside the collider, the two points match and this becomes zero, so there is no
                // offset and the angle is 0.
                Vector2 hitDirection = -(hitPoint - attackPosition).normalized;
                
                Vector3 spawnPos = hitPoint;
                
                // Apply surface offset (push away from surface) and position offset
                Vector2 offsetDirection = hitDirection.normalized;
                spawnPos += (Vector3)(offsetDirection * hitVFXConfig.surfaceOffset);
                spawnPos += (Vector3)hitVFXConfig.positionOffset;
                
                // Calculate rotation
                Quaternion hitRotation;
                if (hitVFXConfig.useNormalRotation)
                {
                    // Rotate along the hit direction
                    float normalAngle = Mathf.Atan2(hitDirection.y, hitDirection.x) * Mathf.Rad2Deg;
                    // useNormalRotation takes priority over usePlayerFacingDirection.
                    hitRotation = Quaternion.Euler(0, 0, normalAngle);
                }
                else if (usePlayerFacingDirection)
                {
                    // Use player facing direction
                    float facingAngle = attackDirection == 1 ? 0 : 180;
                    if (currentAttackType == "attackUp")
                        facingAngle = 90;
                    else if (currentAttackType == "attackDown")
                        facingAngle = -90;
                    hitRotation = Quaternion.Euler(0, 0, facingAngle);
                }
                else
                {
                    // Use hit direction (away from surface)
                    Vector2 awayFromHit = -hitDirection;
                    float awayAngle = Mathf.Atan2(awayFromHit.y, awayFromHit.x) * Mathf.Rad2Deg;
                    hitRotation = Quaternion.Euler(0, 0, awayAngle);
                }
                
                // Spawn hit VFX
                GameObject hitVFX = Instantiate(hitVFXConfig.vfxPrefab, spawnPos, hitRotation);
                
                // Flip hit VFX based on attack direction (for normal attacks)
                Vector3 hitVFXScale = hitVFX.transform.localScale;
                if (currentAttackType == "attackUp" || currentAttackType == "attackDown")
                {
                    hitVFXScale.x = Mathf.Abs(hitVFXScale.x); // Keep as is for vertical attacks
                }
                else
                {
                    // Side hits are mirrored by facing. Vertical hits always keep a positive X
                    // scale.
                    hitVFXScale.x = Mathf.Abs(hitVFXScale.x) * attackDirection;
                }
                hitVFX.transform.localScale = hitVFXScale;
                
                // Force play hit VFX
                ParticleSystem hitVFXParticle = hitVFX.GetComponent<ParticleSystem>();
                if (hitVFXParticle != null)
                {
                    // Play is forced in case the prefab's particle system does not play on awake.
                    hitVFXParticle.Play();
                }
                
                Destroy(hitVFX, 2f);
            }
        }
    }
    
    /// <summary>
    /// Checks for pogo opportunity during grace period
    /// Uses an overlap box at the down attack point
    /// </summary>
    void CheckPogoOpportunity()
    {
        // Use the down attack point for the check origin
        if (attackPointDown == null) return;
        
        // Use the original (non-extended) downHitbox parameters
        Vector2 originalHitboxSize = new Vector2(downHitboxWidth, downHitboxHeight);
        Vector2 originalHitboxOffset = downHitboxOffset;
        
        // Check for enemies with KnockbackUp at the original location (no extension)
        Vector2 boxCenter = (Vector2)attackPointDown.position + originalHitboxOffset;
        float angle = -90f;
        
        ContactFilter2D contactFilter = new ContactFilter2D();
        contactFilter.SetLayerMask(enemyLayers);
        // Triggers are included on purpose, so trigger-only pogo targets still count, whatever the
        // project's query setting is.
        contactFilter.useTriggers = true;
        
        // The buffer holds 10. Any overlaps past 10 are dropped.
        Collider2D[] results = new Collider2D[10];
        int hitCount = Physics2D.OverlapBox(
            boxCenter,
            originalHitboxSize,
            angle,
            contactFilter,
            results
        );
        
        for (int i = 0; i < hitCount; i++)
        {
            Collider2D col = results[i];
            KnockbackUp knockbackUp = col.GetComponent<KnockbackUp>();
            if (knockbackUp != null && !movement.isGrounded)
            {
                // Apply damage to enemy if they haven't been hit yet (for loot drops and IAttackable effects)
                if (!enemiesHitThisAttack.Contains(col))
                {
                    IAttackable attackable = col.GetComponent<IAttackable>();
                    if (attackable != null)
                    {
                        // Pogo off bouncing points downward, so attack direction is down
                        Vector2 pogoDirection = Vector2.down;
                        
                        attackable.OnAttacked(col.ClosestPoint(attackPointDown.position), pogoDirection);
                        
                        // Gain soul if it's an enemy
                        if (playerHealth != null && col.gameObject.layer == LayerMask.NameToLayer("Enemy"))
                        {
                            playerHealth.GainSoul(playerHealth.soulPerHit);
                        }
                        
                        // Mark as hit to prevent double damage
                        enemiesHitThisAttack.Add(col);
                    }
                }
                
                // The bounce is applied for every KnockbackUp overlap in the loop, even ones
                // already hit. A second overlap in the same call bounces again.
                ApplyKnockbackUp(knockbackUp);
                // Reset grace period since we successfully pogo'd
                downAttackPressTime = -999f;
                
                // Spawn pogo VFX using the hit VFX system
                LayerHitVFX pogoVFXConfig = GetHitVFXForLayer(col.gameObject.layer);
                if (pogoVFXConfig != null && pogoVFXConfig.vfxPrefab != null)
                {
                    // Get hit point on collider surface
                    Vector2 attackPosition = attackPointDown.position;
                    Vector2 checkDirection = Vector2.down;
                    float maxDistance = 5.0f;
                    
                    // Try normal first
                    RaycastHit2D hit = Physics2D.Raycast(attackPosition, checkDirection, maxDistance, enemyLayers);
                    
                    // If raycast fails, use closest point on surface as fallback
                    Vector3 spawnPos;
                    Vector2 pogoDirection;
                    
                    if (hit.collider != null && hit.collider == col)
                    {
                        spawnPos = hit.point;
                        pogoDirection = hit.normal;
                    }
                    else
                    {
                        // Fallback: use closest point from attack point
                        spawnPos = col.ClosestPoint(attackPosition);
                        // The fallback assumes an up-facing surface, so the VFX is pushed upward.
                        pogoDirection = Vector2.up; // Default pogo direction
                    }
                    
                    // Apply surface offset (push away from surface) and position offset
                    spawnPos += (Vector3)(pogoDirection * pogoVFXConfig.surfaceOffset);
                    spawnPos += (Vector3)pogoVFXConfig.positionOffset;
                    
                    // Calculate rotation
                    Quaternion pogoRotation;
                    if (pogoVFXConfig.useNormalRotation)
                    {
                        // Rotate along the surface normal (normal is particle direction)
                        float normalAngle = Mathf.Atan2(pogoDirection.y, pogoDirection.x) * Mathf.Rad2Deg;
                        pogoRotation = Quaternion.Euler(0, 0, normalAngle);
                    }
                    else
                    {
                        // Use pogo direction (away from surface)
                        Vector2 awayFromPogo = -pogoDirection;
                        float awayAngle = Mathf.Atan2(awayFromPogo.y, awayFromPogo.x) * Mathf.Rad2Deg;
                        pogoRotation = Quaternion.Euler(0, 0, awayAngle);
                    }
                    
                    // Spawn pogo VFX
                    GameObject pogoVFX = Instantiate(pogoVFXConfig.vfxPrefab, spawnPos, pogoRotation);
                    
                    // Keep scale as is for pogo (vertical attack)
                    Vector3 pogoVFXScale = pogoVFX.transform.localScale;
                    pogoVFXScale.x = Mathf.Abs(pogoVFXScale.x); // Always positive for vertical
                    pogoVFX.transform.localScale = pogoVFXScale;
                    
                    // Force play pogo VFX
                    ParticleSystem pogoVFXParticle = pogoVFX.GetComponent<ParticleSystem>();
                    if (pogoVFXParticle != null)
                    {
                        pogoVFXParticle.Play();
                    }
                    
                    Destroy(pogoVFX, 2f);
                }
            }
        }
    }

    /// <summary>
    /// Applies upward knockback from pogo obstacle
    /// </summary>
    void ApplyKnockbackUp(KnockbackUp obstacle)
    {
        // Don't apply pogo knockback if currently hit reacting
        if (hitReaction != null && hitReaction.IsHitReacting)
        {
            return;
        }
        
        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            // Preserve horizontal velocity while adding vertical knockback
            rb.linearVelocity = new Vector2(rb.linearVelocity.x, obstacle.knockbackUpForce);
            
            // Pogo is vertical, cancel any horizontal knockback flag so input resumes
            isHorizontalKnockback = false;
            
            // Force animation to show jumping/falling since we're off the ground
            // Without this, PlayerAnimatorController would still show idle because
            // the attack is still "OnGround" and holds the idle animation
            if (!movement.isGrounded)
            {
                anim.SetBool("isJumping", true);
                anim.SetBool("isFalling", false);
                anim.SetBool("isIdle", false);
            }
        }
    }

    /// <summary>
    /// Applies horizontal knockback from sideways obstacle
    /// </summary>
    void ApplyKnockbackSideways(KnockbackSideways obstacle, Vector3 targetPosition)
    {
        // Skip sideways knockback if grounded and obstacle doesn't allow it
        if (!obstacle.allowKnockbackWhenGrounded && (movement == null || movement.isGrounded))
        {
            return;
        }

        // Skip sideways knockback if horizontal component is fairly active (already moving fast X)
        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        // If the player is already moving faster than 0.5 sideways, knockback is skipped, so a
        // running player is not pushed back.
        if (rb != null && Mathf.Abs(rb.linearVelocity.x) > 0.5f)
        {
            return;
        }

        // Calculate knockback direction by comparing player position with target
        Vector2 knockbackDirection = ((Vector2)(transform.position) - (Vector2)targetPosition).normalized;

        // Apply horizontal knockback
        if (rb != null)
        {
            Vector2 knockbackVelocity = new Vector2(
                knockbackDirection.x * obstacle.knockbackForce,
                rb.linearVelocity.y // Preserve vertical velocity
            );
            
            // Override current velocity with knockback
            rb.linearVelocity = knockbackVelocity;
            
            // Track knockback end time to prevent other scripts from interfering
            knockbackEndTime = Time.time + 0.2f; // Knockback lasts 0.2 seconds
            
            // Mark as horizontal knockback so Movement and Animator prevent input/overrides
            isHorizontalKnockback = true;
        }
    }

    /// <summary>
    /// Draws hitbox gizmos in editor for visual debugging
    /// </summary>
    void OnDrawGizmosSelected()
    {
        // Show all possible hitbox positions
        if (attackPoint != null)
        {
            Gizmos.color = Color.red;
            Vector2 normalSize = new Vector2(normalHitboxWidth, normalHitboxHeight);
            // In edit mode movement has not been fetched by Start, so the gizmo assumes facing
            // right.
            float facingDir = (movement != null) ? movement.facingDirection : 1;
            Vector2 normalOffset = new Vector2(normalHitboxOffset.x * facingDir, normalHitboxOffset.y);
            DrawBoxGizmo(attackPoint.position, normalOffset, normalSize, 0f);
        }
        
        if (attackPointUp != null)
        {
            Gizmos.color = Color.cyan;
            Vector2 upSize = new Vector2(upHitboxWidth, upHitboxHeight);
            Vector2 upOffset = upHitboxOffset;
            DrawBoxGizmo(attackPointUp.position, upOffset, upSize, 90f);
        }
        
        if (attackPointDown != null)
        {
            Gizmos.color = Color.yellow;
            Vector2 downSize = new Vector2(downHitboxWidth, downHitboxHeight);
            Vector2 downOffset = downHitboxOffset;
            DrawBoxGizmo(attackPointDown.position, downOffset, downSize, -90f);
        }
        
        // Show current attack hitbox if active
        if (currentAttackPoint != null && isAttacking)
        {
            Gizmos.color = Color.green;
            Vector2 hitboxSize;
            Vector2 hitboxOffset;
            float angle = 0f;
            
            if (currentAttackType == "attackUp")
            {
                hitboxSize = new Vector2(upHitboxWidth, upHitboxHeight);
                hitboxOffset = upHitboxOffset;
                angle = 90f;
            }
            else if (currentAttackType == "attackDown")
            {
                hitboxSize = new Vector2(downHitboxWidth, downHitboxHeight);
                hitboxOffset = downHitboxOffset;
                angle = -90f;
            }
            else
            {
                hitboxSize = new Vector2(normalHitboxWidth, normalHitboxHeight);
                // Uses the locked attackDirection, as DealDamage does.
                hitboxOffset = new Vector2(normalHitboxOffset.x * attackDirection, normalHitboxOffset.y);
                angle = 0f;
            }
            
            DrawBoxGizmo(currentAttackPoint.position, hitboxOffset, hitboxSize, angle);
        }
    }
    
    void DrawBoxGizmo(Vector3 center, Vector2 offset, Vector2 size, float angle)
    {
        Vector3 boxCenter = center + (Vector3)offset;
        Quaternion rotation = Quaternion.Euler(0, 0, angle);
        Vector3 halfSize = size * 0.5f;
        
        // Calculate corners
        Vector3[] corners = new Vector3[4];
        // Corners are listed in winding order, so the four lines close the rotated rectangle.
        corners[0] = boxCenter + rotation * new Vector3(-halfSize.x, -halfSize.y, 0);
        corners[1] = boxCenter + rotation * new Vector3(halfSize.x, -halfSize.y, 0);
        corners[2] = boxCenter + rotation * new Vector3(halfSize.x, halfSize.y, 0);
        corners[3] = boxCenter + rotation * new Vector3(-halfSize.x, halfSize.y, 0);
        
        // Draw box outline
        Gizmos.DrawLine(corners[0], corners[1]);
        Gizmos.DrawLine(corners[1], corners[2]);
        Gizmos.DrawLine(corners[2], corners[3]);
        Gizmos.DrawLine(corners[3], corners[0]);
    }
    
    /// <summary>
    /// Layer-specific hit VFX configuration
    /// </summary>
    [System.Serializable]
    public class LayerHitVFX
    {
        /// <summary>
        /// Can cover several layers. GetHitVFXForLayer takes the first config whose mask contains
        /// the hit layer.
        /// </summary>
        public LayerMask targetLayer;
        public GameObject vfxPrefab;
        [Tooltip("Position offset for this VFX (adjusts spawn position)")]
        public Vector2 positionOffset = Vector2.zero;
        [Tooltip("Distance from surface (positive = away, negative = into surface)")]
        public float surfaceOffset = 0.05f;
        [Tooltip("Use surface normal for rotation (recommended for walls/terrain)")]
        public bool useNormalRotation = true;
    }
}
