using UnityEngine;
using Unity.Cinemachine;

/// <summary>
/// Allows the player to look up (hold W) or down (hold S) to see more of the environment.
/// The camera smoothly transitions up/down when conditions are met.
/// </summary>
public class CameraLookUpDown : MonoBehaviour
{
    [Header("Look Settings")]
    [Tooltip("How long to hold W/S before camera starts looking (seconds)")]
    public float holdTimeThreshold = 1f;
    
    [Tooltip("How far the camera moves up when looking up")]
    public float lookUpOffset = 3f;
    
    [Tooltip("How far the camera moves down when looking down")]
    public float lookDownOffset = 3f;
    
    [Tooltip("Speed of camera transition when looking up/down")]
    public float lookTransitionSpeed = 2f;
    
    [Tooltip("Delay after scene load before accepting look input (prevents transition carryover)")]
    public float sceneLoadDelay = 0.5f;

    [Header("References")]
    [Tooltip("The CinemachineCamera to control")]
    public CinemachineCamera cinemachineCamera;
    
    [Tooltip("The player movement script")]
    public Movement playerMovement;
    
    [Tooltip("The player combat script")]
    public PlayerCombat playerCombat;

    // Private variables
    private CinemachinePositionComposer composer;
    /// <summary>
    /// Captured once from the composer when references resolve; every frame rebuilds TargetOffset
    /// from this, so X and Z never drift from it.
    /// </summary>
    private Vector3 originalCameraOffset;
    /// <summary>
    /// Lerped value before the edge offset is added; kept apart so the edge offset never feeds back
    /// into the smoothing.
    /// </summary>
    private float currentYOffset;
    private float upHoldTime = 0f;
    private float downHoldTime = 0f;
    private bool isLookingUp = false;
    private bool isLookingDown = false;
    private bool wasAttacking = false;
    /// <summary>
    /// Time.time at the last Start or OnEnable; input is ignored until sceneLoadDelay has passed
    /// from here.
    /// </summary>
    private float sceneLoadTime = 0f;
    
    // Camera zone system reference
    private CameraLookAhead cameraLookAhead;

    void Start()
    {
        // Initialize on start
        sceneLoadTime = Time.time;
        // ResetLook runs before references exist, so its composer branch is skipped here;
        // InitializeReferences then sets the base offset.
        ResetLook();
        InitializeReferences();
    }

    void OnEnable()
    {
        // Reset look state when object is enabled (in case it was disabled during scene transition)
        sceneLoadTime = Time.time;
        // On the first enable this runs before Start, with composer still null, so only the flags
        // and timers are cleared.
        ResetLook();
        // Reinitialize references in case player moved or references were lost
        if (playerMovement == null || cinemachineCamera == null)
        {
            InitializeReferences();
        }
    }

    /// <summary>
    /// Initialize references to camera and player.
    /// </summary>
    void InitializeReferences()
    {
        // Find camera if not assigned
        if (cinemachineCamera == null)
        {
            cinemachineCamera = FindFirstObjectByType<CinemachineCamera>();
        }
        
        // Find player if not assigned
        if (playerMovement == null)
        {
            GameObject player = PlayerManager.GetPlayer();
            if (player != null)
            {
                playerMovement = player.GetComponent<Movement>();
                playerCombat = player.GetComponent<PlayerCombat>();
            }
        }
        
        // Get position composer
        if (cinemachineCamera != null)
        {
            composer = cinemachineCamera.GetComponent<CinemachinePositionComposer>();
            
            // Get camera zone look-ahead system
            cameraLookAhead = cinemachineCamera.GetComponent<CameraLookAhead>();
            
            // With no composer the base offset stays at zero and LateUpdate returns early every
            // frame.
            if (composer != null)
            {
                // Store original camera offset
                originalCameraOffset = new Vector3(
                    composer.TargetOffset.x,
                    composer.TargetOffset.y,
                    composer.TargetOffset.z
                );
                currentYOffset = originalCameraOffset.y;
            }
        }
    }

    void LateUpdate()
    {
        // Any missing reference disables the whole feature silently for that frame.
        if (playerMovement == null || cinemachineCamera == null || composer == null)
        {
            return;
        }

        // Skip input processing during scene load delay (prevents transition carryover)
        if (Time.time < sceneLoadTime + sceneLoadDelay)
        {
            return;
        }

        // Get current input state
        Vector2 input = playerMovement.moveInput;
        bool isGrounded = playerMovement.isGrounded;
        
        // Check if player is attacking
        bool isAttacking = false;
        if (playerCombat != null)
        {
            // Only up and down attacks count; starting one restarts both hold timers, so an attack
            // with W or S held cannot double as a look hold.
            isAttacking = playerCombat.isAttackingUp || playerCombat.isAttackingDown;
        }

        // Check if player is holding movement direction (not standing still)
        bool isMovingHorizontally = Mathf.Abs(input.x) > 0.1f;
        
        // Check if player is pressing W or S
        bool isPressingUp = input.y > 0.5f;
        // The 0.5 dead zone on Y, with the 0.1 one on X, means a diagonal stick with X above 0.1
        // cancels looking even if Y is strong.
        bool isPressingDown = input.y < -0.5f;

        // Reset hold timers when attacking starts
        if (isAttacking && !wasAttacking)
        {
            wasAttacking = true;
            upHoldTime = 0f;
            downHoldTime = 0f;
        }
        else if (!isAttacking && wasAttacking)
        {
            wasAttacking = false;
        }

        // Handle look up/down logic
        if (isGrounded && !isMovingHorizontally)
        {
            // Player is grounded and not moving horizontally
            if (isPressingUp && !isAttacking)
            {
                // Player is pressing W
                upHoldTime += Time.deltaTime;
                // Switching direction restarts the hold, so W then S needs the full threshold
                // again for S.
                downHoldTime = 0f; // Reset down timer
                
                // Start looking up if held long enough
                if (upHoldTime >= holdTimeThreshold && !isLookingUp)
                {
                    // Up and down are mutually exclusive; setting one clears the other.
                    isLookingUp = true;
                    isLookingDown = false;
                }
            }
            else if (isPressingDown && !isAttacking)
            {
                // Player is pressing S
                downHoldTime += Time.deltaTime;
                upHoldTime = 0f; // Reset up timer
                
                // Start looking down if held long enough
                if (downHoldTime >= holdTimeThreshold && !isLookingDown)
                {
                    isLookingDown = true;
                    isLookingUp = false;
                }
            }
            else
            {
                // Player stopped pressing W/S - reset timers
                upHoldTime = 0f;
                downHoldTime = 0f;
                
                // Return to normal camera position
                if (isLookingUp || isLookingDown)
                {
                    isLookingUp = false;
                    isLookingDown = false;
                }
            }
        }
        else
        {
            // Player is not grounded or is moving horizontally - reset everything
            upHoldTime = 0f;
            // Jumping or walking cancels the look at once; the offset then eases back rather than
            // snapping.
            downHoldTime = 0f;
            if (isLookingUp || isLookingDown)
            {
                isLookingUp = false;
                isLookingDown = false;
            }
        }

        // Calculate target Y offset for look up/down
        float targetYOffset = originalCameraOffset.y;
        
        if (isLookingUp)
        {
            targetYOffset = originalCameraOffset.y + lookUpOffset;
        }
        else if (isLookingDown)
        {
            targetYOffset = originalCameraOffset.y - lookDownOffset;
        }

        // Smoothly transition to target offset (base look up/down system)
        currentYOffset = Mathf.Lerp(currentYOffset, targetYOffset, Time.deltaTime * lookTransitionSpeed);
        
        // Apply combined offset: base look up/down + camera zone edge awareness
        Vector3 edgeOffset = Vector3.zero;
        if (cameraLookAhead != null)
        {
            edgeOffset = cameraLookAhead.GetEdgeLookOffset();
        }
        
        // Combine both offsets
        float finalYOffset = currentYOffset + edgeOffset.y;
        
        // Written in LateUpdate every frame, so this overwrites any TargetOffset set by other
        // scripts earlier in the frame.
        composer.TargetOffset = new Vector3(
            originalCameraOffset.x,
            finalYOffset,
            originalCameraOffset.z
        );
    }

    /// <summary>
    /// Reset camera look state (call when respawning or changing scenes)
    /// </summary>
    public void ResetLook()
    {
        isLookingUp = false;
        isLookingDown = false;
        upHoldTime = 0f;
        downHoldTime = 0f;
        wasAttacking = false;
        
        // A base offset of exactly zero is treated as not yet captured, so a camera whose real
        // offset is zero is never snapped back here.
        if (composer != null && originalCameraOffset != Vector3.zero)
        {
            currentYOffset = originalCameraOffset.y;
            composer.TargetOffset = originalCameraOffset;
        }
    }
}
