using UnityEngine;
using Unity.Cinemachine;

/// <summary>
/// Camera look-ahead system that computes a downward offset when the player is about to walk off an edge.
/// Attach this to the Cinemachine camera - it will automatically find the player by tag.
/// </summary>
public class CameraLookAhead : MonoBehaviour
{
    [Header("References")]
    [Tooltip("The Cinemachine camera to control")]
    public CinemachineCamera cinemachineCamera;
    
    [Tooltip("The player transform")]
    public Transform player;
    
    [Header("Edge Detection")]
    [Tooltip("Ground layer - only check edges when standing on this")]
    public LayerMask groundLayer;
    
    [Tooltip("How far to the side to check for edge (increase for earlier detection)")]
    public float edgeCheckDistance = 1.0f;
    
    [Tooltip("All layers that count as platforms (for detecting platforms below)")]
    public LayerMask platformLayers;
    
    [Tooltip("Distance to check for platforms below")]
    public float downwardCheckDistance = 10f;
    
    [Header("Camera Offset")]
    [Tooltip("How much to offset camera down when looking at lower platform")]
    public float lookDownOffset = 3f;
    
    [Tooltip("Speed when transitioning to look down")]
    public float transitionSpeed = 1.5f;
    
    [Tooltip("Speed when returning to center (usually faster)")]
    public float returnToCenterSpeed = 2.5f;
    
    public bool showDebugLogs = false;
    [Header("Debug")]
    public bool showDebugGizmos = true;
    
    /// <summary>
    /// Start reads it once; without a CinemachinePositionComposer on the camera, Update does
    /// nothing.
    /// </summary>
    private CinemachinePositionComposer composer;
    private Vector3 targetOffset = Vector3.zero;
    private Vector3 currentOffset = Vector3.zero;
    
    /// <summary>
    /// Gets the current edge look offset (used by trigger zones to suppress look-ahead).
    /// </summary>
    public Vector3 GetEdgeLookOffset()
    {
        return currentOffset;
    }
    
    private void Start()
    {
        if (cinemachineCamera == null)
        {
            cinemachineCamera = GetComponent<CinemachineCamera>();
        }
        
        if (cinemachineCamera != null)
        {
            composer = cinemachineCamera.GetComponent<CinemachinePositionComposer>();
        }
        
        if (player == null)
        {
            GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
            if (playerObj != null)
            {
                player = playerObj.transform;
            }
        }
    }
    
    private void Update()
    {
        if (player == null || composer == null)
        {
            return;
        }
        
        CheckEdgeAndPlatform();
        UpdateCameraOffset();
    }
    
    private void CheckEdgeAndPlatform()
    {
        // First check: Must be standing on something right now
        RaycastHit2D groundBelowPlayer = Physics2D.Raycast(
            player.position,
            Vector2.down,
            2f,
            groundLayer
        );
        
        // Not grounded = not at edge (probably jumping or falling)
        if (!groundBelowPlayer || groundBelowPlayer.distance >= 0.5f)
        {
            targetOffset = Vector3.zero;
            return;
        }
        
        // Player is grounded, now check if there's ground in BOTH directions
        // Start checks from player's CENTER (head height), not feet
        Vector2 checkOriginFromCenter = (Vector2)player.position + Vector2.up * 0.5f;
        Vector2 leftOrigin = checkOriginFromCenter + Vector2.left * edgeCheckDistance;
        Vector2 rightOrigin = checkOriginFromCenter + Vector2.right * edgeCheckDistance;
        
        // Check for ground below at both sides
        RaycastHit2D groundLeft = Physics2D.Raycast(leftOrigin, Vector2.down, 2f, groundLayer);
        RaycastHit2D groundRight = Physics2D.Raycast(rightOrigin, Vector2.down, 2f, groundLayer);
        
        // Edge detected if EITHER side has no ground (or ground is far)
        bool hasLeftEdge = !groundLeft || groundLeft.distance > 0.7f;
        // Above 0.7 counts as an edge. With the 0.5 start height, ground more than about 0.2 below
        // the feet on that side counts.
        bool hasRightEdge = !groundRight || groundRight.distance > 0.7f;
        
        if (hasLeftEdge || hasRightEdge)
        {
            // One side has edge! Now determine WHICH direction to look
            // Look toward the side WITH edge (opposite of ground)
            Vector2 checkOrigin = player.position;
            
            if (hasLeftEdge && !hasRightEdge)
            {
                // Left has edge, right has ground - look LEFT toward the edge
                checkOrigin = leftOrigin;
            }
            else if (hasRightEdge && !hasLeftEdge)
            {
                // Right has edge, left has ground - look RIGHT toward the edge
                checkOrigin = rightOrigin;
            }
            
            // Now check for platforms below in the direction of the edge
            RaycastHit2D edgeHit = Physics2D.Raycast(
                checkOrigin,
                Vector2.down,
                downwardCheckDistance,
                platformLayers
            );
            
            // If we hit a platform BELOW (at least 1 unit away to avoid false triggers)
            if (edgeHit && edgeHit.distance > 1.0f)
            {
                targetOffset = new Vector3(0, -lookDownOffset, 0);
                return;
            }
        }
        
        targetOffset = Vector3.zero;
    }
    
    private void UpdateCameraOffset()
    {
        // Use faster speed when returning to center
        float lerpSpeed = (targetOffset == Vector3.zero) ? returnToCenterSpeed : transitionSpeed;
        
        // Smoothly transition
        currentOffset = Vector3.Lerp(
            currentOffset,
            targetOffset,
            Time.deltaTime * lerpSpeed
        );
        
        // Snap to zero when close to center for snappier return
        if (currentOffset.sqrMagnitude < 0.01f && targetOffset == Vector3.zero)
        {
            currentOffset = Vector3.zero;
        }
    }
    
    private void OnDrawGizmos()
    {
        if (!showDebugGizmos || player == null)
        {
            return;
        }
        
        // Draw ground detection ray
        RaycastHit2D groundBelow = Physics2D.Raycast(
            player.position,
            Vector2.down,
            2f,
            groundLayer
        );
        
        Gizmos.color = groundBelow ? Color.green : Color.red;
        Gizmos.DrawLine(player.position, (Vector2)player.position + Vector2.down * 2f);
        
        // Draw edge check lines (from player center, matching detection logic)
        Vector2 checkOriginFromCenter = (Vector2)player.position + Vector2.up * 0.5f;
        Vector2 leftOrigin = checkOriginFromCenter + Vector2.left * edgeCheckDistance;
        Vector2 rightOrigin = checkOriginFromCenter + Vector2.right * edgeCheckDistance;
        
        RaycastHit2D groundLeft = Physics2D.Raycast(leftOrigin, Vector2.down, 2f, groundLayer);
        RaycastHit2D groundRight = Physics2D.Raycast(rightOrigin, Vector2.down, 2f, groundLayer);
        
        bool checkLeftEdge = !groundLeft || groundLeft.distance > 0.7f;
        bool checkRightEdge = !groundRight || groundRight.distance > 0.7f;
        
        Gizmos.color = groundLeft ? Color.blue : Color.yellow;
        Gizmos.DrawLine(leftOrigin, leftOrigin + Vector2.down * 2f);
        Gizmos.DrawWireSphere(leftOrigin, 0.1f);
        
        Gizmos.color = groundRight ? Color.blue : Color.yellow;
        Gizmos.DrawLine(rightOrigin, rightOrigin + Vector2.down * 2f);
        Gizmos.DrawWireSphere(rightOrigin, 0.1f);
        
        // Draw the actual check that's happening (the direction detected)
        if (groundBelow)
        {
            // Determine which direction would be checked
            Vector2 actualCheckOrigin = player.position;
            if (checkLeftEdge && !checkRightEdge)
            {
                actualCheckOrigin = leftOrigin;
            }
            else if (checkRightEdge && !checkLeftEdge)
            {
                actualCheckOrigin = rightOrigin;
            }
            
            // Draw the downward check origin in cyan
            Gizmos.color = Color.cyan;
            Gizmos.DrawLine(actualCheckOrigin, actualCheckOrigin + Vector2.down * downwardCheckDistance);
        }
    }
}
