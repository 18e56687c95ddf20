using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Manages camera behavior based on which camera zone the player is in.
/// Handles smooth transitions between different camera follow modes.
/// </summary>
public class CameraZoneManager : MonoBehaviour
{
    /// <summary>
    /// Drives the camera through a hidden follow target: each frame the target is placed at the
    /// player position adjusted by the current zone's mode, then clamped to its bounds.
    /// </summary>
    [Header("References")]
    [Tooltip("The Cinemachine camera to control.")]
    public Unity.Cinemachine.CinemachineCamera cinemachineCamera;
    
    [Tooltip("The player transform to follow.")]
    public Transform player;
    
    /// <summary>
    /// Clamp is applied as given when useDefaultBounds is on; leaving all four at 0 pins the target
    /// to the origin, not unlimited.
    /// </summary>
    [Header("Default Behavior")]
    [Tooltip("Camera bounds when not in any zone (optional - leave at 0 for unlimited).")]
    public float defaultMinX = 0f;
    public float defaultMaxX = 0f;
    public float defaultMinY = 0f;
    public float defaultMaxY = 0f;
    
    [Tooltip("Use default bounds when outside zones?")]
    public bool useDefaultBounds = false;
    
    [Header("Transition Settings")]
    [Tooltip("Speed of camera position transitions between zones.")]
    public float transitionSpeed = 2f;
    
    [Tooltip("Speed of camera mode transitions.")]
    public float modeTransitionSpeed = 3f;
    
    private List<CameraZone> activeZones = new List<CameraZone>();
    private Unity.Cinemachine.CinemachinePositionComposer composer;
    private CameraZone currentZone;
    private GameObject virtualFollowTarget;
    private Vector3 targetPosition;
    private Vector3 currentVelocity;
    private bool isTransitioning = false;
    private Transform originalFollowTarget;
    /// <summary>
    /// While locked, the target is pinned and zone logic is skipped; entering any new zone clears
    /// the lock.
    /// </summary>
    private bool isCameraLocked = false;
    private Vector3 lockedCameraPosition;
    private Coroutine initCoroutine;
    
    /// <summary>
    /// All setup is gated on both camera and player being found here; if either is missing,
    /// LateUpdate runs it again once they are.
    /// </summary>
    private void Start()
    {
        // Find player if not assigned (handles DontDestroyOnLoad case)
        FindPlayer();
        
        if (cinemachineCamera != null && player != null)
        {
            composer = cinemachineCamera.GetComponent<Unity.Cinemachine.CinemachinePositionComposer>();
            
            // Store original follow target
            originalFollowTarget = cinemachineCamera.Follow;
            
            // Create invisible follow target for camera zone control
            virtualFollowTarget = new GameObject("CameraZone_VirtualTarget");
            virtualFollowTarget.transform.position = player.position;
            // From here the camera follows the hidden target instead of the player; the original
            // Follow is kept but never restored.
            cinemachineCamera.Follow = virtualFollowTarget.transform;
            
            // Wait for player placement, then initialize zones
            if (initCoroutine != null)
            {
                StopCoroutine(initCoroutine);
            }
            // Trigger enter events may not fire for a player placed inside a zone at spawn, so
            // membership is rebuilt by position after placement.
            initCoroutine = StartCoroutine(InitializeZonesAfterPlayerPlaced());
        }
    }
    
    private void OnEnable()
    {
        // Ensure references are maintained when object is enabled
        FindPlayer();
    }
    
    /// <summary>
    /// Find the player using PlayerManager centralized system.
    /// </summary>
    private void FindPlayer()
    {
        if (player == null)
        {
            GameObject playerObj = PlayerManager.GetPlayer();
            if (playerObj != null)
            {
                player = playerObj.transform;
            }
        }
    }
    
    /// <summary>
    /// Wait for player placement after scene transition, then initialize zones and camera position.
    /// </summary>
    private System.Collections.IEnumerator InitializeZonesAfterPlayerPlaced()
    {
        // Wait for scene spawn system to place player
        yield return new WaitForEndOfFrame();
        yield return new WaitForFixedUpdate();
        // Three waits in order: end of frame, then a physics step so colliders are updated, then
        // 0.1 s of scaled time.
        yield return new WaitForSeconds(0.1f); // Small buffer to ensure player is fully placed
        
        // Re-find player in case reference was lost during scene transition
        if (player == null)
        {
            FindPlayer();
            if (player == null)
            {
                yield break; // Still no player found, abort
            }
        }
        
        // Now find all CameraZones in the scene and check which one the player is in
        // This happens AFTER player is placed, so we check the player's actual position
        CameraZone[] allZones = FindObjectsByType<CameraZone>(FindObjectsSortMode.None);
        foreach (CameraZone zone in allZones)
        {
            if (zone == null)
                continue;
            
            // Check if player is within this zone's bounds
            BoxCollider2D collider = zone.GetComponent<BoxCollider2D>();
            // Only trigger colliders count, matching CameraZone's forced isTrigger; before its
            // Awake a zone's collider may not yet be a trigger.
            if (collider != null && collider.isTrigger)
            {
                Bounds bounds = collider.bounds;
                // Bounds.Contains tests the player's pivot point in 3D, so the player's Z must lie
                // within the zone's bounds depth.
                bool playerInZone = bounds.Contains(player.position);
                
                // Add zone if player is in it
                if (player != null && playerInZone && !activeZones.Contains(zone))
                {
                    activeZones.Add(zone);
                }
            }
        }
        
        // Update current zone based on whichever zone player is currently in
        UpdateCurrentZone();
        
        // Now snap camera to correct position based on current zone
        if (currentZone != null && virtualFollowTarget != null)
        {
            Vector3 desiredPosition = CalculateDesiredPosition();
            Vector3 clampedPosition = ClampToBounds(desiredPosition);
            // Snaps instantly to the zone position so the camera doesn't sweep in from the spawn
            // point.
            virtualFollowTarget.transform.position = clampedPosition;
        }
    }
    
    private void OnDestroy()
    {
        // Clean up coroutine and virtual target
        if (initCoroutine != null)
        {
            StopCoroutine(initCoroutine);
        }
        if (virtualFollowTarget != null)
        {
            // The virtual target is a separate scene object and is destroyed with the manager.
            Destroy(virtualFollowTarget);
        }
    }
    
    private void OnDisable()
    {
        // Stop coroutine if object is disabled
        if (initCoroutine != null)
        {
            // The coroutine is not restarted on re-enable, so a disable during the wait skips zone
            // initialization.
            StopCoroutine(initCoroutine);
        }
    }
    
    /// <summary>
    /// Called when player enters a camera zone.
    /// </summary>
    public void EnterZone(CameraZone zone)
    {
        // Duplicate enters are ignored so one zone is listed once.
        if (!activeZones.Contains(zone))
        {
            activeZones.Add(zone);
            UpdateCurrentZone();
            
            // Unlock camera if it was locked (e.g., after boss defeat)
            if (isCameraLocked)
            {
                // Runs only when the zone was not already listed, so re-entering a zone already in
                // the list keeps the lock.
                UnlockCamera();
            }
        }
    }
    
    /// <summary>
    /// Called when player exits a camera zone.
    /// </summary>
    public void ExitZone(CameraZone zone)
    {
        if (activeZones.Contains(zone))
        {
            activeZones.Remove(zone);
            UpdateCurrentZone();
        }
    }
    
    /// <summary>
    /// Update the current zone based on active zones (use highest priority).
    /// </summary>
    private void UpdateCurrentZone()
    {
        // An empty list returns to default or free follow in LateUpdate.
        if (activeZones.Count == 0)
        {
            currentZone = null;
            return;
        }
        
        // Use zone with highest priority
        CameraZone highestPriorityZone = activeZones[0];
        foreach (CameraZone zone in activeZones)
        {
            // Strictly greater, so among equal priorities the earliest-added zone wins.
            if (zone.priority > highestPriorityZone.priority)
            {
                highestPriorityZone = zone;
            }
        }
        
        if (currentZone != highestPriorityZone)
        {
            currentZone = highestPriorityZone;
            isTransitioning = true;
        }
    }
    
    /// <summary>
    /// Calculate the desired camera position based on current zone.
    /// </summary>
    private Vector3 CalculateDesiredPosition()
    {
        // Holds the target still when there's nothing to follow.
        if (player == null || currentZone == null)
        {
            return virtualFollowTarget != null ? virtualFollowTarget.transform.position : Vector3.zero;
        }
        
        Vector3 desiredPosition = player.position;
        
        switch (currentZone.followMode)
        {
            case CameraFollowMode.LockedVertical:
                // Lock Y position, follow X
                desiredPosition.y = currentZone.lockedYPosition;
                break;
                
            case CameraFollowMode.LockedHorizontal:
                // Lock X position, follow Y
                desiredPosition.x = currentZone.lockedXPosition;
                break;
                
            case CameraFollowMode.StaticPosition:
                // Fully static - no movement
                desiredPosition = currentZone.staticCameraPosition;
                break;
                
            case CameraFollowMode.Free:
                // Normal free following - no changes
                break;
        }
        
        return desiredPosition;
    }
    
    /// <summary>
    /// Clamp camera position to zone bounds.
    /// </summary>
    private Vector3 ClampToBounds(Vector3 position)
    {
        if (currentZone == null)
            return position;
        
        // Applied after the mode adjustment, so a locked or static value outside the bounds is
        // still pulled inside them.
        float clampedX = Mathf.Clamp(position.x, currentZone.minX, currentZone.maxX);
        float clampedY = Mathf.Clamp(position.y, currentZone.minY, currentZone.maxY);
        
        return new Vector3(clampedX, clampedY, position.z);
    }
    
    private void LateUpdate()
    {
        // Re-find player if reference was lost (can happen after scene transitions)
        if (player == null)
        {
            FindPlayer();
            if (player == null)
                return;
        }
        
        if (virtualFollowTarget == null)
        {
            // A player spawned after Start gets the setup now that it is found.
            Start();
            if (virtualFollowTarget == null)
                return;
        }
        
        // If camera is locked (e.g., after boss defeat), keep it at locked position
        if (isCameraLocked)
        {
            virtualFollowTarget.transform.position = lockedCameraPosition;
            return;
        }
        
        // If no current zone, use default behavior (or free follow)
        if (currentZone == null)
        {
            if (useDefaultBounds)
            {
                // Clamp to default bounds when outside zones
                Vector3 position = player.position;
                // If a default min exceeds its max, Mathf.Clamp returns the max.
                position.x = Mathf.Clamp(position.x, defaultMinX, defaultMaxX);
                position.y = Mathf.Clamp(position.y, defaultMinY, defaultMaxY);
                virtualFollowTarget.transform.position = position;
            }
            else
            {
                // No bounds - free follow
                virtualFollowTarget.transform.position = player.position;
            }
            return;
        }
        
        // Calculate desired position based on zone settings
        Vector3 desiredPosition = CalculateDesiredPosition();
        
        // Apply zone bounds (clamping)
        Vector3 clampedPosition = ClampToBounds(desiredPosition);
        
        // Update virtual target position
        // When transitioning, the Cinemachine camera will follow this virtual target smoothly
        if (isTransitioning)
        {
            // Both branches assign the same value; the transition flag only lasts one frame and
            // changes nothing else.
            virtualFollowTarget.transform.position = clampedPosition;
            isTransitioning = false; // Clear flag after one frame
        }
        else
        {
            // Normal update - direct assignment (Cinemachine handles smoothing if needed)
            virtualFollowTarget.transform.position = clampedPosition;
        }
    }
    
    /// <summary>
    /// Get the current active camera zone (if any).
    /// </summary>
    public CameraZone GetCurrentZone()
    {
        return currentZone;
    }
    
    /// <summary>
    /// Lock the camera at a specific position, preventing it from following the player.
    /// Used after boss defeat to show the player their environment while camera moves to final position.
    /// </summary>
    public void LockCameraAtPosition(Vector3 position)
    {
        // Stays locked until UnlockCamera or a new zone entry.
        isCameraLocked = true;
        lockedCameraPosition = position;
        
        // Update the camera position immediately
        if (virtualFollowTarget != null)
        {
            virtualFollowTarget.transform.position = position;
        }
    }
    
    /// <summary>
    /// Unlock the camera so it follows the player normally.
    /// </summary>
    public void UnlockCamera()
    {
        isCameraLocked = false;
    }
    
    /// <summary>
    /// Check if the camera is currently locked.
    /// </summary>
    public bool IsCameraLocked()
    {
        return isCameraLocked;
    }
}
