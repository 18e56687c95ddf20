/*
 * Marks a trigger area whose settings tell CameraZoneManager how to place the camera while the
 * Player-tagged object is inside. Entering and leaving the trigger call the manager's EnterZone
 * and ExitZone. The manager keeps the overlapping zones, follows the one with the highest
 * priority, applies its followMode and its locked or static position, and clamps the result to
 * minX..maxX and minY..maxY. The rest of the class draws editor gizmos for the collider, those
 * bounds and the locked position.
 */
using UnityEngine;

/// <summary>
/// Defines a camera zone with specific follow behavior.
/// Place this on a trigger collider in your scene to create camera zones.
/// </summary>
[RequireComponent(typeof(BoxCollider2D))]
public class CameraZone : MonoBehaviour
{
    [Header("Zone Behavior")]
    [Tooltip("How the camera should follow the player in this zone.")]
    public CameraFollowMode followMode;
    
    [Header("Locked Position (for locked modes)")]
    [Tooltip("Fixed Y position when vertically locked.")]
    public float lockedYPosition;
    
    [Tooltip("Fixed X position when horizontally locked.")]
    public float lockedXPosition;
    
    [Tooltip("Fixed position for fully static camera.")]
    public Vector3 staticCameraPosition = Vector3.zero;
    
    /// <summary>
    /// World-space limits that are independent of the collider's size: the trigger decides when the
    /// zone applies, and these decide where the camera may go.
    /// </summary>
    [Header("Zone Bounds")]
    [Tooltip("Min X boundary for camera in this zone.")]
    public float minX = -50f;
    [Tooltip("Max X boundary for camera in this zone.")]
    public float maxX = 50f;
    [Tooltip("Min Y boundary for camera in this zone.")]
    public float minY = -20f;
    [Tooltip("Max Y boundary for camera in this zone.")]
    public float maxY = 20f;
    
    /// <summary>
    /// The manager switches only to a strictly higher priority, so on a tie the zone that entered
    /// its list earliest stays current.
    /// </summary>
    [Header("Settings")]
    [Tooltip("Priority of this zone (higher = more important if overlapping).")]
    public int priority = 0;
    
    [Tooltip("Visualize zone bounds in Scene view.")]
    public bool showGizmos = true;
    
    private BoxCollider2D boxCollider;
    
    private void Awake()
    {
        boxCollider = GetComponent<BoxCollider2D>();
        // The manager reacts only through trigger callbacks, and its startup scan counts only
        // trigger colliders, so the collider is forced to be a trigger.
        boxCollider.isTrigger = true;
    }
    
    /// <summary>
    /// Runs in the editor and swaps reversed limits so min never exceeds max, which keeps the
    /// camera clamp and the gizmo sizes working on a non-negative range.
    /// </summary>
    private void OnValidate()
    {
        // Ensure min is less than max
        if (minX > maxX)
        {
            float temp = minX;
            minX = maxX;
            maxX = temp;
        }
        if (minY > maxY)
        {
            float temp = minY;
            minY = maxY;
            maxY = temp;
        }
    }
    
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            // The manager is looked up on every enter and exit. If none exists the event is
            // dropped, and the manager itself ignores duplicate enters.
            CameraZoneManager manager = FindFirstObjectByType<CameraZoneManager>();
            if (manager != null)
            {
                manager.EnterZone(this);
            }
        }
    }
    
    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            CameraZoneManager manager = FindFirstObjectByType<CameraZoneManager>();
            if (manager != null)
            {
                manager.ExitZone(this);
            }
        }
    }
    
    private void OnDrawGizmos()
    {
        if (!showGizmos)
            return;
        
        // Always show collider bounds (filled)
        DrawZoneGizmos();
    }
    
    private void OnDrawGizmosSelected()
    {
        if (!showGizmos)
            return;
        
        // Also show when selected (same visualization)
        DrawZoneGizmos();
    }
    
    private void DrawZoneGizmos()
    {
        // Draw collider bounds (what the trigger actually covers)
        Gizmos.color = new Color(0f, 1f, 0f, 0.2f); // Green, semi-transparent fill
        // Awake does not run in edit mode, so boxCollider is null there and the collider is
        // fetched directly.
        if (boxCollider != null)
        {
            Gizmos.DrawCube(transform.position + (Vector3)boxCollider.offset, boxCollider.size);
        }
        else
        {
            // Fallback: draw from GameObject's BoxCollider2D component
            BoxCollider2D collider = GetComponent<BoxCollider2D>();
            if (collider != null)
            {
                Gizmos.DrawCube(transform.position + (Vector3)collider.offset, collider.size);
            }
        }
        
        // Draw zone bounds (min/max X/Y)
        Vector3 center = new Vector3((minX + maxX) / 2f, (minY + maxY) / 2f, 0f);
        // With the defaults (-50..50, -20..20) this gives a 100 by 40 box centred on the origin,
        // and the 0.1 depth keeps it a flat slab.
        Vector3 size = new Vector3(maxX - minX, maxY - minY, 0.1f);
        
        // Draw filled bounds area (semi-transparent yellow)
        Gizmos.color = new Color(1f, 1f, 0f, 0.4f); // Yellow, semi-transparent
        Gizmos.DrawCube(center, size);
        
        // Draw bold wireframe outline for bounds
        Gizmos.color = Color.yellow;
        DrawThickWireCube(center, size, 0.3f);
        
        // Draw corner markers for better visibility
        DrawBoundsCorners(center, size);
        
        // Draw locked position indicator if applicable
        if (followMode == CameraFollowMode.LockedVertical)
        {
            // Horizontal line showing locked Y position
            Gizmos.color = Color.red;
            // Spans the full X range at the locked height, which is the line the camera's Y is
            // pinned to.
            DrawThickLine(
                new Vector3(minX, lockedYPosition, 0f),
                new Vector3(maxX, lockedYPosition, 0f),
                0.5f
            );
            
            // Semi-transparent filled area around locked position
            Gizmos.color = new Color(1f, 0f, 0f, 0.3f);
            Gizmos.DrawCube(new Vector3((minX + maxX) / 2f, lockedYPosition, 0f), new Vector3(maxX - minX, 0.5f, 0.1f));
        }
        else if (followMode == CameraFollowMode.LockedHorizontal)
        {
            // Vertical line showing locked X position
            Gizmos.color = Color.red;
            // The vertical counterpart: the column the camera's X is pinned to, drawn across the
            // full Y range.
            DrawThickLine(
                new Vector3(lockedXPosition, minY, 0f),
                new Vector3(lockedXPosition, maxY, 0f),
                0.5f
            );
            
            // Semi-transparent filled area around locked position
            Gizmos.color = new Color(1f, 0f, 0f, 0.3f);
            Gizmos.DrawCube(new Vector3(lockedXPosition, (minY + maxY) / 2f, 0f), new Vector3(0.5f, maxY - minY, 0.1f));
        }
        else if (followMode == CameraFollowMode.StaticPosition)
        {
            // Show static camera position marker (just a simple marker, no lines)
            Gizmos.color = Color.magenta;
            // Three concentric spheres of radius 1, 1.5 and 2 mark the static target.
            Gizmos.DrawWireSphere(staticCameraPosition, 1f);
            Gizmos.DrawWireSphere(staticCameraPosition, 1.5f);
            Gizmos.DrawWireSphere(staticCameraPosition, 2f);
        }
    }
    
    /// <summary>
    /// Outlines only the XY rectangle of the box and ignores size.z.
    /// </summary>
    private void DrawThickWireCube(Vector3 center, Vector3 size, float thickness)
    {
        Vector3 halfSize = size * 0.5f;
        
        // Calculate corners
        Vector3 bottomLeft = center + new Vector3(-halfSize.x, -halfSize.y, 0f);
        Vector3 bottomRight = center + new Vector3(halfSize.x, -halfSize.y, 0f);
        Vector3 topRight = center + new Vector3(halfSize.x, halfSize.y, 0f);
        Vector3 topLeft = center + new Vector3(-halfSize.x, halfSize.y, 0f);
        
        // Draw thick lines for each edge
        DrawThickLine(bottomLeft, bottomRight, thickness);
        DrawThickLine(bottomRight, topRight, thickness);
        DrawThickLine(topRight, topLeft, thickness);
        DrawThickLine(topLeft, bottomLeft, thickness);
    }
    
    private void DrawThickLine(Vector3 start, Vector3 end, float thickness)
    {
        Vector3 direction = end - start;
        // (-dy, dx) is the direction turned 90 degrees in the XY plane. For a line from (0,0) to
        // (10,0) with thickness 0.5 this gives (0, 0.25), so lines are drawn at y = 0.25, -0.25
        // and 0. A zero-length segment normalizes to zero, so all three lines coincide.
        Vector3 perpendicular = new Vector3(-direction.y, direction.x, 0f).normalized * thickness * 0.5f;
        
        // Draw multiple lines to create thickness
        Gizmos.DrawLine(start + perpendicular, end + perpendicular);
        Gizmos.DrawLine(start - perpendicular, end - perpendicular);
        Gizmos.DrawLine(start, end); // Center line
    }
    
    private void DrawBoundsCorners(Vector3 center, Vector3 size)
    {
        Vector3 halfSize = size * 0.5f;
        // Each corner gets two 2-unit ticks running inward along its edges; on bounds narrower
        // than 2 units the ticks reach past the opposite side.
        float cornerSize = 2f; // Size of corner markers
        
        Gizmos.color = Color.cyan;
        
        // Top-left corner
        Vector3 topLeft = center + new Vector3(-halfSize.x, halfSize.y, 0f);
        Gizmos.DrawLine(topLeft, topLeft + Vector3.right * cornerSize);
        Gizmos.DrawLine(topLeft, topLeft + Vector3.down * cornerSize);
        
        // Top-right corner
        Vector3 topRight = center + new Vector3(halfSize.x, halfSize.y, 0f);
        Gizmos.DrawLine(topRight, topRight + Vector3.left * cornerSize);
        Gizmos.DrawLine(topRight, topRight + Vector3.down * cornerSize);
        
        // Bottom-left corner
        Vector3 bottomLeft = center + new Vector3(-halfSize.x, -halfSize.y, 0f);
        Gizmos.DrawLine(bottomLeft, bottomLeft + Vector3.right * cornerSize);
        Gizmos.DrawLine(bottomLeft, bottomLeft + Vector3.up * cornerSize);
        
        // Bottom-right corner
        Vector3 bottomRight = center + new Vector3(halfSize.x, -halfSize.y, 0f);
        Gizmos.DrawLine(bottomRight, bottomRight + Vector3.left * cornerSize);
        Gizmos.DrawLine(bottomRight, bottomRight + Vector3.up * cornerSize);
    }
}
