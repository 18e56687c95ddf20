using UnityEngine;

/// <summary>
/// Component for wall jump particle effects with directional support
/// </summary>
public class WallJumpVFX : MonoBehaviour
{
    [Header("References")]
    [Tooltip("The wall jump particle prefab")]
    public GameObject wallJumpParticlePrefab;
    
    [Tooltip("Transform of the player sprite")]
    public Transform spriteTransform;

    [Header("VFX Settings")]
    [Tooltip("Vertical offset from sprite center (negative = below sprite)")]
    public float verticalOffset = -0.5f;
    
    [Tooltip("Horizontal offset from sprite center")]
    public float horizontalOffset = 0f;

    [Tooltip("Base rotation for particles when jumping right")]
    public Vector3 baseRotation = new Vector3(0f, 0f, 0f);
    
    [Tooltip("Should the rotation flip on Y axis when jumping left?")]
    public bool flipRotationY = true;

    private Movement movement;

    /// <summary>
    /// Falls back to the first SpriteRenderer on this object or its children.
    /// </summary>
    void Awake()
    {
        movement = GetComponent<Movement>();
        if (spriteTransform == null)
        {
            // Find sprite if not assigned
            var sprite = GetComponentInChildren<SpriteRenderer>();
            if (sprite != null)
            {
                spriteTransform = sprite.transform;
            }
        }
    }

    /// <summary>
    /// Spawns wall jump particles at the appropriate position and rotation
    /// </summary>
    /// <param name="wallSide">The side of the wall being jumped from (-1 for left, 1 for right)</param>
    public void SpawnWallJumpVFX(int wallSide)
    {
        // Returns without spawning when the prefab, the sprite, or a Movement on this object is
        // missing.
        if (wallJumpParticlePrefab == null || spriteTransform == null || movement == null) return;

        // Get the current facing direction from movement script
        int movementDirection = -movement.facingDirection; // Negated to get correct visual direction

        // Calculate spawn position
        Vector3 spawnPos = spriteTransform.position;
        spawnPos.y += verticalOffset;
        // With horizontalOffset 0.3 and movementDirection -1, the effect spawns 0.3 units to the
        // left.
        spawnPos.x += horizontalOffset * movementDirection; // Positive X is forward relative to sprite

        // Determine rotation based on jump direction
        Vector3 newRotation = baseRotation;
        
        // Flip rotation if jumping in negative X direction
        if (movementDirection < 0 && flipRotationY)
        {
            // A 180° turn about Y mirrors the effect for leftward jumps.
            newRotation.y += 180f;
        }

        Quaternion finalRotation = Quaternion.Euler(newRotation);
        
        // Spawn the particle effect
        GameObject vfx = Instantiate(wallJumpParticlePrefab, spawnPos, finalRotation);
        
        // Adjust particle system direction based on object scale
        ParticleSystem[] ps = vfx.GetComponentsInChildren<ParticleSystem>();
        foreach (var system in ps)
        {
            // The module is a handle to the spawned instance, so the prefab keeps its values and
            // the flips never pile up. The curve is a struct, so it has to be assigned back.
            var velocityOverLifetime = system.velocityOverLifetime;
            if (velocityOverLifetime.enabled && movementDirection < 0)
            {
                // Flip X velocity for left jumps
                var x = velocityOverLifetime.x;
                x.constantMin *= -1;
                x.constantMax *= -1; // constant is the same value as constantMax, so this flips it too
                velocityOverLifetime.x = x;
            }
        }
        
        // Auto-destroy after 2 seconds
        Destroy(vfx, 2f);
    }
}
