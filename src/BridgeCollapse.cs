/*
 * Runs a one-time bridge collapse under the player. It starts when an object tagged Player enters
 * this object's trigger, or when TriggerCollapse is called. CollapseSequence freezes the player
 * and plays the collapse sound. It starts repeating camera trauma through the CameraShake
 * singleton and wobbles the bridge tilemap. Then it removes the tiles one at a time, replacing
 * each with rubble sprites that have physics. Last, it stops the shake, gives the player back to
 * physics to fall, and watches for the landing. After postCollapseDelay it returns movement.
 * hasTriggered keeps the whole sequence from running more than once per component.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using System.Collections;
using System.Collections.Generic;

public class BridgeCollapse : MonoBehaviour
{
    [Header("Collapse Trigger")]
    [Tooltip("Automatically trigger when player enters (uses BoxCollider2D as trigger)")]
    public bool autoTrigger = true;
    
    [Header("Tile Settings")]
    [Tooltip("Tilemap containing the bridge tiles")]
    public Tilemap bridgeTilemap;
    
    [Header("Timing")]
    [Tooltip("How long the bridge shakes before tiles start falling")]
    public float bridgeShakeDuration = 1f;
    [Tooltip("Delay between each tile collapsing")]
    public float tileCollapseInterval = 0.02f;
    [Tooltip("How long to wait after all tiles collapse before restoring control")]
    public float postCollapseDelay = 0.3f;
    
    [Header("Camera Shake")]
    [Tooltip("Camera shake intensity during initial shake")]
    public float initialShakeIntensity = 0.8f;
    [Tooltip("Camera shake intensity when landing on ground")]
    public float landingShakeIntensity = 1.2f;
    [Tooltip("Enable camera shake")]
    public bool enableCameraShake = true;
    
    [Header("Bridge Visual Shake")]
    [Tooltip("How much the bridge shakes visually")]
    public float bridgeShakeAmount = 0.2f;
    [Tooltip("How fast the bridge shakes")]
    public float bridgeShakeSpeed = 25f;
    
    [Tooltip("Auto-detect tile bounds from painted tiles (ignores manual bounds)")]
    public bool autoDetectBounds = true;
    [Tooltip("Bounds of bridge tiles to collapse (min X, min Y, max X, max Y in tilemap coordinates)")]
    public BoundsInt collapseBounds = new BoundsInt(-5, 0, 0, 10, 3, 1);
    
    [Tooltip("Speed at which tiles fall")]
    public float tileFallSpeed = 8f;
    [Tooltip("Collapse from center outward")]
    public bool collapseFromCenter = true;
    [Tooltip("Number of rubble pieces per tile")]
    public int rubblePiecesPerTile = 4;
    [Tooltip("Size variation for rubble pieces (0-1)")]
    public float rubbleSizeVariation = 0.3f;
    
    [Header("Audio")]
    [Tooltip("Sound to play when collapse starts")]
    public AudioClip collapseSound;
    [Tooltip("Sound to play when tiles hit ground")]
    public AudioClip impactSound;
    
    [Header("Player Control")]
    [Tooltip("Freeze player completely during collapse")]
    public bool freezePlayerDuringCollapse = true;
    [Tooltip("Detect when player lands and trigger ground shake")]
    public bool detectLanding = true;
    

    
    /// <summary>
    /// Each rubble object created in CreateRubblePieces is added here, while Destroy removes the
    /// object itself five seconds later.
    /// </summary>
    private List<GameObject> fallingTiles = new List<GameObject>();
    /// <summary>
    /// Set once in TriggerCollapse and never cleared, so both the trigger callback and the public
    /// method become no-ops after the first collapse.
    /// </summary>
    private bool hasTriggered = false;
    private AudioSource audioSource;
    /// <summary>
    /// Captured once in Awake; ShakeBridge offsets from this point every frame and snaps back to
    /// it, so moving the tilemap after Awake would be undone by a shake.
    /// </summary>
    private Vector3 bridgeOriginalPosition;
    private Coroutine cameraShakeCoroutine;
    /// <summary>
    /// Once set by DetectPlayerLanding it stays true, so the landing shake and impact sound play at
    /// most once.
    /// </summary>
    private bool playerLanded = false;
    
    void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        
        if (bridgeTilemap == null)
        {
            bridgeTilemap = GetComponentInChildren<Tilemap>();
        }
        
        // Store original tilemap position for shake
        if (bridgeTilemap != null)
        {
            bridgeOriginalPosition = bridgeTilemap.transform.position;
        }
        
        // Make sure the trigger collider is set
        BoxCollider2D triggerCollider = GetComponent<BoxCollider2D>();
        if (triggerCollider != null)
        {
            // Forcing trigger mode makes the box report OnTriggerEnter2D instead of physically
            // blocking the player.
            triggerCollider.isTrigger = true;
        }
    }
    
    void OnTriggerEnter2D(Collider2D other)
    {
        // A manual TriggerCollapse call still works when autoTrigger is off; only the
        // enter-trigger path is gated here.
        if (!autoTrigger || hasTriggered) return;
        
        if (other.CompareTag("Player"))
        {
            TriggerCollapse();
        }
    }
    
    public void TriggerCollapse()
    {
        if (hasTriggered) return;
        hasTriggered = true;
        
        StartCoroutine(CollapseSequence());
    }
    
    IEnumerator CollapseSequence()
    {
        // Freeze player robustly: disable movement script, stop animator, and set Rigidbody to kinematic
        Movement playerMovement = null;
        Animator playerAnimator = null;
        Rigidbody2D playerRb = null;
        GameObject player = null;
        bool animatorWasEnabled = false;

        if (freezePlayerDuringCollapse)
        {
            player = GameObject.FindGameObjectWithTag("Player");
            if (player != null)
            {
                playerMovement = player.GetComponent<Movement>();
                playerAnimator = player.GetComponentInChildren<Animator>();
                playerRb = player.GetComponent<Rigidbody2D>();

                if (playerMovement != null)
                    playerMovement.enabled = false;

                if (playerRb != null)
                {
                    playerRb.linearVelocity = Vector2.zero;
                    // Kinematic with zero velocity keeps gravity from moving the player while
                    // tiles vanish beneath them. The body is switched back to Dynamic only after
                    // CollapseTiles finishes.
                    playerRb.bodyType = RigidbodyType2D.Kinematic;
                }

                if (playerAnimator != null)
                {
                    animatorWasEnabled = playerAnimator.enabled;

                    // Turn off animation parameters and animator updates
                    playerAnimator.SetBool("isWalking", false);
                    playerAnimator.SetBool("isJumping", false);
                    playerAnimator.SetBool("isFalling", false);
                    playerAnimator.SetBool("isWallSliding", false);
                    playerAnimator.SetBool("isAttacking", false);
                    playerAnimator.SetBool("isIdle", true);
                    playerAnimator.SetBool("isGrounded", true);
                    playerAnimator.SetFloat("xVelocity", 0f);
                    playerAnimator.SetFloat("yVelocity", 0f);
                    // Parameters are forced to an idle, grounded state before the animator is
                    // frozen, so the restored animator resumes from idle rather than a walk or
                    // jump pose.
                    playerAnimator.speed = 0f;
                }
            }
        }
        
        // Play collapse sound
        if (collapseSound != null && audioSource != null)
        {
            audioSource.PlayOneShot(collapseSound);
        }
        
        // Start camera shake
        if (enableCameraShake && CameraShake.Instance != null)
        {
            // The handle is kept because ContinuousCameraShake loops forever and only ends when
            // StopCoroutine is called on it below.
            cameraShakeCoroutine = StartCoroutine(ContinuousCameraShake());
        }
        
        // Shake the bridge tilemap
        yield return StartCoroutine(ShakeBridge());
        
        // Start collapsing tiles
        if (bridgeTilemap != null)
        {
            yield return StartCoroutine(CollapseTiles());
        }
        
        // Stop camera shake
        if (cameraShakeCoroutine != null)
        {
            // Stopping here means camera trauma is added for the shake phase plus the whole tile
            // collapse, for example 1 s + 50 tiles × 0.02 s ≈ 2 s at the defaults.
            StopCoroutine(cameraShakeCoroutine);
        }
        
        // Enable physics so player can land
        if (playerRb != null && freezePlayerDuringCollapse)
        {
            // Restoring Dynamic now, with the tiles gone, lets gravity drop the player through the
            // gap. The landing watcher is started without waiting so the delay below runs
            // alongside it.
            playerRb.bodyType = RigidbodyType2D.Dynamic;
            
            // Watch for the player landing
            if (detectLanding)
            {
                StartCoroutine(DetectPlayerLanding(player));
            }
        }
        
        // Movement stays disabled for this delay after the collapse, even if the player has
        // already landed.
        yield return new WaitForSeconds(postCollapseDelay);
        
        // Restore player control - re-enable Movement and animator so they can walk away
        if (freezePlayerDuringCollapse && playerMovement != null)
        {
            if (playerAnimator != null)
            {
                // Restore speed
                playerAnimator.speed = 1f;

                // Restore animator enabled state if it was enabled before
                if (animatorWasEnabled)
                {
                    playerAnimator.enabled = true;
                }
            }

            playerMovement.enabled = true;
        }
    }
    
    IEnumerator ContinuousCameraShake()
    {
        // Continuous shake during collapse
        while (true)
        {
            if (CameraShake.Instance != null)
            {
                // With the default 0.8 this adds 0.4 trauma every 0.1 s, about 4 per second. How
                // that accumulates is up to CameraShake.
                CameraShake.Instance.AddTrauma(initialShakeIntensity * 0.5f);
            }
            yield return new WaitForSeconds(0.1f);
        }
    }
    
    IEnumerator ShakeBridge()
    {
        if (bridgeTilemap == null) yield break;
        
        float elapsed = 0f;
        
        // elapsed grows by frame time, so at 60 fps the default 1 s duration covers about 60
        // frames.
        while (elapsed < bridgeShakeDuration)
        {
            // Shake the entire tilemap
            float xOffset = Mathf.Sin(Time.time * bridgeShakeSpeed) * bridgeShakeAmount;
            // The vertical wave runs 1.3 times faster at half the amplitude. At the defaults the
            // tilemap moves up to ±0.2 horizontally and ±0.1 vertically, so it traces a loop
            // rather than a straight line. Using Time.time means the starting phase depends on
            // when the shake begins.
            float yOffset = Mathf.Cos(Time.time * bridgeShakeSpeed * 1.3f) * bridgeShakeAmount * 0.5f;
            
            bridgeTilemap.transform.position = bridgeOriginalPosition + new Vector3(xOffset, yOffset, 0);
            
            elapsed += Time.deltaTime;
            yield return null;
        }
        
        // Reset position
        bridgeTilemap.transform.position = bridgeOriginalPosition;
    }
    
    IEnumerator DetectPlayerLanding(GameObject player)
    {
        if (player == null) yield break;
        
        Rigidbody2D rb = player.GetComponent<Rigidbody2D>();
        if (rb == null) yield break;
        
        while (!playerLanded)
        {
            // Polling every 0.1 s instead of every frame means the landing response can lag by up
            // to that interval.
            yield return new WaitForSeconds(0.1f);
            
            // Check if player is moving vertically less than 0.1 (stopped falling)
            if (rb.linearVelocity.y > -0.1f && rb.linearVelocity.y < 0.1f)
            {
                // Check for ground layer below the player
                RaycastHit2D hit = Physics2D.Raycast(player.transform.position, Vector2.down, 1f, LayerMask.GetMask("Ground"));
                if (hit.collider != null)
                {
                    // Player landed!
                    playerLanded = true;
                    
                    // Ground shake
                    if (enableCameraShake && CameraShake.Instance != null)
                    {
                        CameraShake.Instance.AddTrauma(landingShakeIntensity);
                    }
                    
                    // Play impact sound
                    if (impactSound != null && audioSource != null)
                    {
                        audioSource.PlayOneShot(impactSound);
                    }
                    
                    break;
                }
            }
        }
    }
    
    IEnumerator CollapseTiles()
    {
        BoundsInt bounds = collapseBounds;
        
        // Auto-detect bounds from actual tiles if enabled
        if (autoDetectBounds && bridgeTilemap != null)
        {
            // CompressBounds shrinks cellBounds to the painted cells, so the scan below covers
            // only the bridge and not any larger previously used area.
            bridgeTilemap.CompressBounds();
            bounds = bridgeTilemap.cellBounds;
        }
        
        // Collect all tile positions
        List<Vector3Int> tilePositions = new List<Vector3Int>();
        
        // Only the z = 0 layer is scanned, and HasTile filters out empty cells inside the
        // rectangle.
        for (int x = bounds.xMin; x < bounds.xMax; x++)
        {
            for (int y = bounds.yMin; y < bounds.yMax; y++)
            {
                Vector3Int tilePos = new Vector3Int(x, y, 0);
                if (bridgeTilemap.HasTile(tilePos))
                {
                    tilePositions.Add(tilePos);
                }
            }
        }
        
        if (tilePositions.Count == 0) yield break;
        
        // Horizontal reference point: the player, or the middle of the bounds
        GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
        // The fallback is the midpoint of the bounds in cell coordinates. For xMin -5 and xMax 5
        // that is 0, and it is then compared against tile world x values.
        float playerX = playerObj != null ? playerObj.transform.position.x : (bounds.xMin + bounds.xMax) / 2f;
        
        // Sort tiles by row, then by distance from the reference point
        tilePositions.Sort((a, b) =>
        {
            // Lower rows first
            if (a.y != b.y)
            {
                return a.y.CompareTo(b.y);
            }

            Vector3 aWorld = bridgeTilemap.CellToWorld(a);
            Vector3 bWorld = bridgeTilemap.CellToWorld(b);
            float distA = Mathf.Abs(aWorld.x - playerX);
            float distB = Mathf.Abs(bWorld.x - playerX);
            // Within a row, tiles farther from the reference fall first, so the collapse closes in
            // toward the player. For example, with the player at x = 0 and tiles at -3, 1 and 4,
            // the order is 4, -3, 1. List.Sort is not stable, so tiles at equal distance may fall
            // in either order.
            return distB.CompareTo(distA);  // Reverse order: far tiles first
        });
        
        // Collapse tiles one by one with small delays
        foreach (Vector3Int tilePos in tilePositions)
        {
            CreateRubblePieces(tilePos);
            // Each tile waits at least one frame, so short intervals are bounded by frame rate
            // rather than the exact 0.02 s.
            yield return new WaitForSeconds(tileCollapseInterval);
        }
    }
    
    void CreateRubblePieces(Vector3Int tilePos)
    {
        // Get the tile and sprite
        TileBase tile = bridgeTilemap.GetTile(tilePos);
        if (tile == null) return;
        
        // The sprite must be read before SetTile(null) below; once the tile is removed there is
        // nothing left to copy into the rubble.
        Sprite tileSprite = bridgeTilemap.GetSprite(tilePos);
        if (tileSprite == null) return;
        
        // Get world position of the tile (center)
        Vector3 tileWorldPos = bridgeTilemap.CellToWorld(tilePos) + bridgeTilemap.cellSize * 0.5f;
        // Adjust for the bridge tilemap's transform (handles bridge shake)
        tileWorldPos = bridgeTilemap.transform.TransformPoint(tileWorldPos - bridgeTilemap.transform.position);
        
        // Remove the actual tile from the tilemap
        bridgeTilemap.SetTile(tilePos, null);
        
        // Create multiple rubble pieces from this tile
        for (int i = 0; i < rubblePiecesPerTile; i++)
        {
            GameObject rubble = new GameObject($"Rubble_{tilePos.x}_{tilePos.y}_{i}");
            
            // Slightly offset each piece
            float pieceOffsetX = Random.Range(-bridgeTilemap.cellSize.x * 0.3f, bridgeTilemap.cellSize.x * 0.3f);
            float pieceOffsetY = Random.Range(-bridgeTilemap.cellSize.y * 0.3f, bridgeTilemap.cellSize.y * 0.3f);
            rubble.transform.position = tileWorldPos + new Vector3(pieceOffsetX, pieceOffsetY, 0);
            
            // Add sprite renderer with specific sprite
            SpriteRenderer sr = rubble.AddComponent<SpriteRenderer>();
            sr.sprite = tileSprite;
            // Copying the tilemap renderer's sorting layer and order draws the rubble at the same
            // depth the bridge had.
            sr.sortingLayerID = bridgeTilemap.GetComponent<TilemapRenderer>().sortingLayerID;
            sr.sortingOrder = bridgeTilemap.GetComponent<TilemapRenderer>().sortingOrder;
            
            // Scale down to create rubble size
            float scale = Random.Range(1f - rubbleSizeVariation, 1f);
            // Dividing by the square root keeps the pieces' total area near one tile: 4 pieces
            // give a base scale of 0.5, each covering a quarter. With the default 0.3 variation
            // the final scale lands between 0.35 and 0.5.
            rubble.transform.localScale = Vector3.one * scale * (1f / Mathf.Sqrt(rubblePiecesPerTile));
            
            // Random rotation
            float randomRot = Random.Range(0f, 360f);
            rubble.transform.rotation = Quaternion.Euler(0, 0, randomRot);
            
            // Add physics
            Rigidbody2D rb = rubble.AddComponent<Rigidbody2D>();
            // Fall speed is set through gravity scale. The default 8 gives 6.4 to 9.6 times normal
            // gravity, so pieces separate as they drop.
            rb.gravityScale = tileFallSpeed * Random.Range(0.8f, 1.2f);
            rb.angularVelocity = Random.Range(-200f, 200f);
            
            // Add random initial velocity for scattering effect
            Vector2 randomVelocity = new Vector2(Random.Range(-2f, 2f), Random.Range(-1f, 1f));
            // A sideways speed of up to ±2 and a vertical one of up to ±1 spread the pieces before
            // gravity takes over.
            rb.linearVelocity = randomVelocity;
            
            fallingTiles.Add(rubble);
            // Each piece removes itself after 5 seconds whether or not it has landed, so rubble
            // never builds up in the scene.
            Destroy(rubble, 5f);
        }
    }
}
