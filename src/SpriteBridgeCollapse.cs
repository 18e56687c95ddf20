/*
 * Turns a bridge made of child sprites into falling physics fragments when the player enters this
 * object's trigger or when TriggerCollapse is called, and runs that sequence at most once.
 * CollapseSequence drives the whole event as a coroutine. It can freeze the player, first letting
 * a mid-jump player land. It then starts the collapse sound and a repeating camera shake alongside
 * the main steps, which shake the sprite parent, spawn fragments sprite by sprite and disable the
 * bridge tilemap collider. Finally it stops the shake and hands the player back to physics.
 * Control returns after a landing check or a fixed delay, and a last coroutine adds a landing
 * shake and impact sound. The trigger handler and the coroutines share hasTriggered, the saved
 * entry velocity and the bridge's starting position.
 */
using UnityEngine;
using System.Collections;

public class SpriteBridgeCollapse : MonoBehaviour
{
    [Header("Sprite Settings")]
    [Tooltip("Parent GameObject containing all bridge sprites to collapse")]
    public GameObject bridgeSpritesParent;
    [Tooltip("Tilemap collider to disable after collapse (optional)")]
    public UnityEngine.Tilemaps.TilemapCollider2D bridgeTilemapCollider;
    [Header("Audio")]
    [Tooltip("Sound to play when collapse starts")]
    public AudioClip collapseSound;
    [Tooltip("Sound to play when sprites hit ground")]
    public AudioClip impactSound;
    [Header("Collapse Trigger")]
    [Tooltip("Automatically trigger when player enters (uses BoxCollider2D as trigger)")]
    public bool autoTrigger = true;

    [Header("Timing")]
    [Tooltip("How long the bridge shakes before sprites start falling")]
    public float bridgeShakeDuration = 1.0f;
    [Tooltip("Delay between each sprite collapsing")]
    public float spriteCollapseInterval = 0.02f;
    [Tooltip("How long to wait after all sprites collapse before restoring control")]
    public float postCollapseDelay = 0.3f;
    [Tooltip("Wait for player to land on ground after bridge collapse before restoring control")]
    public bool waitForLandingAfterCollapse = true;
    [Tooltip("Maximum time to wait for landing before force-enabling controls")]
    public float maxWaitForLandingTime = 5.0f;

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
    [Tooltip("Speed at which sprites fall")]
    public float spriteFallSpeed = 8f;
    [Tooltip("Collapse from center outward")]
    public bool collapseFromCenter = true;
    [Tooltip("Number of fragments to break each sprite into")]
    public int fragmentsPerSprite = 3;
    [Tooltip("Size variation for fragments (0-1)")]
    public float fragmentSizeVariation = 0.3f;

    [Header("Player Control")]
    [Tooltip("Freeze player completely during collapse")]
    public bool freezePlayerDuringCollapse = true;
    [Tooltip("If player jumps into trigger, preserve some jump momentum")]
    [Range(0f, 1f)]
    public float jumpMomentumPreservation = 0.6f;
    [Tooltip("Detect when player lands and trigger ground shake")]
    public bool detectLanding = true;

    [Tooltip("Pitch for collapse sound (higher = faster/shorter)")]
    [Range(0.5f, 3f)]
    public float collapseSoundPitch = 1.5f;
    [Tooltip("Volume for collapse sound")]
    [Range(0f, 1f)]
    public float collapseSoundVolume = 1f;
    [Tooltip("Max duration for collapse sound (0 = full length)")]
    public float collapseSoundMaxDuration = 1.5f;
    [Tooltip("Fade out duration at the end of collapse sound")]
    [Range(0.1f, 1f)]
    public float collapseSoundFadeOutDuration = 0.3f;
    [Tooltip("Volume for impact sound")]
    [Range(0f, 1f)]
    public float impactSoundVolume = 1f;

    /// <summary>
    /// Set once by TriggerCollapse and never cleared, so the whole sequence runs at most once per
    /// component.
    /// </summary>
    private bool hasTriggered = false;
    private AudioSource audioSource;
    private System.Collections.Generic.List<GameObject> fallingPieces = new System.Collections.Generic.List<GameObject>();
    /// <summary>
    /// Position of the sprite parent captured in Awake; ShakeBridge offsets from it and snaps the
    /// parent back to it.
    /// </summary>
    private Vector3 bridgeOriginalPosition;
    private Coroutine cameraShakeCoroutine;
    /// <summary>
    /// Set only by DetectPlayerLanding and never reset, so the landing shake and impact sound play
    /// once.
    /// </summary>
    private bool playerLanded = false;
    /// <summary>
    /// Captured only at trigger entry; calling TriggerCollapse directly leaves it false, so the
    /// player is frozen at once.
    /// </summary>
    private bool playerWasInAir = false;
    private Vector2 playerEntryVelocity = Vector2.zero;
    private Coroutine collapseSoundCoroutine;

    void Awake()
    {
        // Setup audio source for collapse sound
        audioSource = GetComponent<AudioSource>();
        // Reuses an existing AudioSource; only a newly added one is forced to 2D and non-autoplay.
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.spatialBlend = 0f; // 2D sound
        }
        
        // Store original position
        if (bridgeSpritesParent != null)
        {
            // Captured here, so any move of the bridge parent after Awake is undone when the shake
            // ends.
            bridgeOriginalPosition = bridgeSpritesParent.transform.position;
        }
        
        // Make sure the trigger collider is set up
        BoxCollider2D triggerCollider = GetComponent<BoxCollider2D>();
        if (triggerCollider != null)
        {
            // Forcing trigger mode makes contact with the player raise OnTriggerEnter2D instead of
            // a solid collision.
            triggerCollider.isTrigger = true;
        }
    }

    /// <summary>
    /// Only a Player-tagged collider starts the collapse. The entry velocity and airborne state are
    /// recorded first so CollapseSequence can choose between freezing at once and letting a jump
    /// finish. A player without a Rigidbody2D leaves both at their previous values.
    /// </summary>
    void OnTriggerEnter2D(Collider2D other)
    {
        if (!autoTrigger || hasTriggered)
            return;
            
        if (other.CompareTag("Player"))
        {
            // Check player's velocity and state
            GameObject player = other.gameObject;
            Rigidbody2D playerRb = player.GetComponent<Rigidbody2D>();
            Movement playerMovement = player.GetComponent<Movement>();
            
            if (playerRb != null)
            {
                // Store player's entry velocity for momentum preservation
                playerEntryVelocity = playerRb.linearVelocity;
                // Without a Movement component the player counts as grounded.
                playerWasInAir = playerMovement != null && !playerMovement.isGrounded;
            }
            
            TriggerCollapse();
        }
    }
    
    /// <summary>
    /// Public entry point for scripted triggers; the hasTriggered guard turns repeated calls or
    /// overlapping contacts into no-ops.
    /// </summary>
    public void TriggerCollapse()
    {
        if (hasTriggered)
            return;
            
        hasTriggered = true;
        StartCoroutine(CollapseSequence());
    }

    /// <summary>
    /// The player is looked up by tag only when freezing is on, so with freezing off every
    /// player-restore branch below is skipped and only the post-collapse delay runs.
    /// </summary>
    IEnumerator CollapseSequence()
    {
        // Freeze player if requested
        Movement playerMovement = null;
        Rigidbody2D playerRb = null;
        Animator playerAnimator = null;
        GameObject player = null;
        
        if (freezePlayerDuringCollapse)
        {
            player = GameObject.FindGameObjectWithTag("Player");
            if (player != null)
            {
                playerMovement = player.GetComponent<Movement>();
                playerRb = player.GetComponent<Rigidbody2D>();
                playerAnimator = player.GetComponentInChildren<Animator>();

                // Disable movement script FIRST to prevent any input
                if (playerMovement != null)
                {
                    playerMovement.enabled = false;
                }

                if (playerRb != null)
                {
                    // If player jumped into trigger, preserve some momentum
                    if (playerWasInAir)
                    {
                        // Preserve upward momentum to let player complete jump animation visually
                        Vector2 preservedVelocity = new Vector2(
                            playerEntryVelocity.x * jumpMomentumPreservation,
                            playerEntryVelocity.y * jumpMomentumPreservation
                        );
                        // The scaled velocity keeps the jump arc going while the body is still
                        // dynamic. This wait happens before the sound, camera shake and bridge
                        // shake start, so the collapse is held back until landing or the 2 second
                        // timeout.
                        playerRb.linearVelocity = preservedVelocity;
                        
                        // Let the jump animation play while bridge collapses
                        yield return StartCoroutine(WaitForPlayerToLand(playerRb, playerAnimator));
                        
                        // Once landed, freeze completely
                        playerRb.linearVelocity = Vector2.zero;
                        // Kinematic with zero velocity holds the player still and out of gravity's
                        // reach until physics is restored after the collapse.
                        playerRb.bodyType = RigidbodyType2D.Kinematic;
                        
                        // Set to idle state explicitly
                        if (playerAnimator != null)
                        {
                            playerAnimator.SetBool("isGrounded", true);
                            playerAnimator.SetBool("isFalling", false);
                            playerAnimator.SetBool("isJumping", false);
                            playerAnimator.SetFloat("yVelocity", 0);
                        }
                    }
                    else
                    {
                        // Player wasn't jumping, freeze immediately
                        playerRb.linearVelocity = Vector2.zero;
                        playerRb.bodyType = RigidbodyType2D.Kinematic;
                    }

                    // Applied in both branches so the animator shows an idle, grounded pose for
                    // the whole frozen period.
                    if (playerAnimator != null)
                    {
                        playerAnimator.SetBool("isWalking", false);
                        playerAnimator.SetFloat("xVelocity", 0);
                        playerAnimator.SetFloat("yVelocity", 0);
                        playerAnimator.SetBool("isGrounded", true);
                        playerAnimator.SetBool("isIdle", true);
                    }
                }
            }
        }
        
        // Play collapse sound (with duration limit if set)
        if (collapseSound != null && audioSource != null)
        {
            // The sound and the camera shake run alongside the phases below; the sequence does not
            // wait for them.
            collapseSoundCoroutine = StartCoroutine(PlayCollapseSoundWithDuration());
        }
        
        // Start camera shake
        if (enableCameraShake && CameraShake.Instance != null)
        {
            cameraShakeCoroutine = StartCoroutine(ContinuousCameraShake());
        }
        
        // Phase 1: Shake the bridge
        yield return StartCoroutine(ShakeBridge());
        
        // Phase 2: Break the sprites into falling fragments
        if (bridgeSpritesParent != null)
        {
            // Waits until every sprite has spawned its fragments, one interval apart.
            yield return StartCoroutine(CollapseSprites());
        }
        
        // Phase 3: Disable tilemap collider (optional)
        if (bridgeTilemapCollider != null)
        {
            // The tilemap collider stays solid through the shake and the fragmenting, and is
            // turned off only after the last sprite breaks.
            bridgeTilemapCollider.enabled = false;
        }
        
        // Stop camera shake
        if (cameraShakeCoroutine != null)
        {
            // Stopping the repeating shake here makes the camera shake last as long as the bridge
            // shake plus fragmenting, independent of the sound.
            StopCoroutine(cameraShakeCoroutine);
        }
        
        // Restore player physics
        if (playerRb != null && freezePlayerDuringCollapse)
        {
            // Re-enable dynamic physics so player can fall
            playerRb.bodyType = RigidbodyType2D.Dynamic;
            
            // Reset gravity scale to normal
            if (playerMovement != null)
            {
                // The body was kinematic until now, so gravity scale is set to Movement's falling
                // value before the drop starts.
                playerRb.gravityScale = playerMovement.gravityFall;
            }
            
            // Wait for player to land, then restore control
            if (waitForLandingAfterCollapse && playerMovement != null)
            {
                // Control is re-enabled after this wait even when it ends by timeout.
                yield return StartCoroutine(WaitForFallAndLanding(playerRb, playerAnimator, playerMovement));
                
                // Re-enable movement after landing
                playerMovement.enabled = true;
            }
            else
            {
                // Without a Movement component there is nothing to wait on, so only the fixed
                // delay applies.
                yield return new WaitForSeconds(postCollapseDelay);
                // Re-enable movement after delay
                if (playerMovement != null)
                    playerMovement.enabled = true;
            }
            
            // Detect landing and add shake
            if (detectLanding)
            {
                // Started without waiting; it runs on its own after control has already returned.
                StartCoroutine(DetectPlayerLanding(player));
            }
        }
        else
        {
            // Reached when freezing is off or the player had no Rigidbody2D; in the latter case
            // Movement was still disabled and is re-enabled here after the delay.
            yield return new WaitForSeconds(postCollapseDelay);
            
            // Re-enable player movement
            if (freezePlayerDuringCollapse && playerMovement != null)
            {
                playerMovement.enabled = true;
            }
        }
    }

    /// <summary>
    /// Applies Movement's gravity values while that script is disabled. Each frame it picks rise or
    /// fall gravity by the sign of vertical velocity, caps fall speed, feeds yVelocity to the
    /// animator and checks for ground. For example, with maxFallSpeed 15 a velocity of (3, -20) is
    /// clamped to (3, -15). Landing needs vertical speed under 0.5 and a 0.6 unit downward ray
    /// hitting the Ground or Platform layer.
    /// </summary>
    IEnumerator WaitForFallAndLanding(Rigidbody2D playerRb, Animator playerAnimator, Movement playerMovement)
    {
        if (playerRb == null) yield break;

        float elapsed = 0f;
        bool hasLanded = false;
        
        // Switch to falling state once physics is re-enabled
        if (playerAnimator != null)
        {
            playerAnimator.SetBool("isFalling", true);
            playerAnimator.SetBool("isGrounded", false);
            playerAnimator.SetBool("isJumping", false);
        }
        
        // Ends on landing or once the frames add up to maxWaitForLandingTime seconds, whichever
        // comes first.
        while (elapsed < maxWaitForLandingTime && !hasLanded)
        {
            // Apply proper gravity during fall
            if (playerMovement != null)
            {
                float gravity = playerRb.linearVelocity.y > 0 ? playerMovement.gravityRise : playerMovement.gravityFall;
                playerRb.gravityScale = gravity;
                
                // Apply custom fall speed cap to prevent extreme falling
                if (playerRb.linearVelocity.y < -playerMovement.maxFallSpeed)
                {
                    playerRb.linearVelocity = new Vector2(playerRb.linearVelocity.x, -playerMovement.maxFallSpeed);
                }
            }
            
            // Update animator yVelocity parameter continuously
            if (playerAnimator != null)
            {
                playerAnimator.SetFloat("yVelocity", playerRb.linearVelocity.y);
            }
            
            // Check if player has landed (simple velocity-based check)
            if (Mathf.Abs(playerRb.linearVelocity.y) < 0.5f)
            {
                RaycastHit2D hit = Physics2D.Raycast(playerRb.transform.position, Vector2.down, 0.6f, LayerMask.GetMask("Ground", "Platform"));
                
                if (hit.collider != null)
                {
                    hasLanded = true;
                    
                    // Set to idle state explicitly
                    if (playerAnimator != null)
                    {
                        playerAnimator.SetBool("isGrounded", true);
                        playerAnimator.SetBool("isFalling", false);
                        playerAnimator.SetFloat("yVelocity", 0);
                    }
                    
                    // The 0.2 s pause is taken before returning, so controls come back slightly
                    // after touchdown.
                    yield return new WaitForSeconds(0.2f); // Brief pause after landing
                    break;
                }
            }
            
            elapsed += Time.deltaTime;
            yield return null;
        }
        
        // Only a timeout leaves hasLanded false; the caller restores control either way.
        if (!hasLanded)
        {
            Debug.LogWarning("SpriteBridgeCollapse: Max wait time reached without detecting landing. Force-enabling controls.");
        }
    }

    /// <summary>
    /// Used for a mid-jump entry while the body is still dynamic. It returns once vertical speed is
    /// within 0.1 of zero and a 0.5 unit ray down hits Ground or Platform, or after 2 seconds.
    /// Vertical speed also passes near zero at the top of a jump, so the ray is what keeps that
    /// apex from counting as a landing.
    /// </summary>
    IEnumerator WaitForPlayerToLand(Rigidbody2D playerRb, Animator playerAnimator)
    {
        if (playerRb == null) yield break;
        
        // Manually trigger falling state
        if (playerAnimator != null)
        {
            playerAnimator.SetBool("isJumping", false);
            playerAnimator.SetBool("isFalling", true);
            playerAnimator.SetBool("isGrounded", false);
        }

        float maxWaitTime = 2.0f; // Safety timeout
        float elapsed = 0f;
        
        while (elapsed < maxWaitTime)
        {
            // Update animator velocity parameter
            if (playerAnimator != null)
            {
                playerAnimator.SetFloat("yVelocity", playerRb.linearVelocity.y);
            }
            
            // Check if player has landed (velocity is zero and close to ground)
            if (playerRb.linearVelocity.y <= 0.1f && playerRb.linearVelocity.y >= -0.1f)
            {
                RaycastHit2D hit = Physics2D.Raycast(playerRb.transform.position, Vector2.down, 0.5f, LayerMask.GetMask("Ground", "Platform"));
                
                if (hit.collider != null)
                {
                    // Player has landed
                    yield break;
                }
            }
            
            elapsed += Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Loops until CollapseSequence calls StopCoroutine on cameraShakeCoroutine, so it has to be
    /// started through that field. Every 0.1 s it re-adds trauma, which keeps the shake going
    /// instead of giving a single burst.
    /// </summary>
    IEnumerator ContinuousCameraShake()
    {
        while (true)
        {
            if (CameraShake.Instance != null)
            {
                CameraShake.Instance.AddTrauma(initialShakeIntensity * 0.5f);
            }
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Moves the whole parent rather than each sprite. X follows a sine, and Y follows a cosine at
    /// 1.3 times the speed and half the amount. With amount 0.2 the parent stays within 0.2 units
    /// of its start horizontally and 0.1 vertically. Both use Time.time, so the phase depends on
    /// game time, not on when the shake began.
    /// </summary>
    IEnumerator ShakeBridge()
    {
        if (bridgeSpritesParent == null)
            yield break;
            
        float elapsed = 0f;
        
        while (elapsed < bridgeShakeDuration)
        {
            // Shake the parent container
            float xShake = Mathf.Sin(Time.time * bridgeShakeSpeed) * bridgeShakeAmount;
            float yShake = Mathf.Cos(Time.time * bridgeShakeSpeed * 1.3f) * bridgeShakeAmount * 0.5f;
            
            bridgeSpritesParent.transform.position = bridgeOriginalPosition + new Vector3(xShake, yShake, 0);
            
            elapsed += Time.deltaTime;
            yield return null;
        }
        
        // Reset position
        bridgeSpritesParent.transform.position = bridgeOriginalPosition;
    }

    /// <summary>
    /// Sets the shared AudioSource's pitch and volume for the collapse clip and puts the originals
    /// back at the end. PlayOneShot output is scaled by the source volume, so fading
    /// audioSource.volume fades the clip. With max duration 1.5 and fade 0.3 it waits 1.2 s, fades
    /// over 0.3 s, then stops the source.
    /// </summary>
    IEnumerator PlayCollapseSoundWithDuration()
    {
        if (audioSource == null || collapseSound == null)
            yield break;
        
        float originalPitch = audioSource.pitch;
        float originalVolume = audioSource.volume;
        audioSource.pitch = collapseSoundPitch;
        audioSource.volume = collapseSoundVolume;
        
        audioSource.PlayOneShot(collapseSound);
        
        // If max duration is set, stop the sound after the duration
        if (collapseSoundMaxDuration > 0f)
        {
            // Wait until fade out should start
            float fadeStartTime = Mathf.Max(0f, collapseSoundMaxDuration - collapseSoundFadeOutDuration);
            // If the fade is longer than the max duration, fadeStartTime is 0 and the fade begins
            // at once. With max 0.2 and fade 0.3, for example, the sound lasts 0.3 s.
            if (fadeStartTime > 0f)
            {
                yield return new WaitForSeconds(fadeStartTime);
            }
            
            // Quick fade out
            float elapsed = 0f;
            // Fades from the configured collapse volume, not from the source's earlier volume.
            float startVolume = collapseSoundVolume;
            while (elapsed < collapseSoundFadeOutDuration)
            {
                elapsed += Time.deltaTime;
                float t = elapsed / collapseSoundFadeOutDuration;
                audioSource.volume = Mathf.Lerp(startVolume, 0f, t);
                yield return null;
            }
            
            audioSource.Stop();
        }
        else
        {
            // Full length: keep the pitch and volume until the clip has played out at this pitch.
            yield return new WaitForSecondsRealtime(collapseSound.length / collapseSoundPitch);
        }
        
        // Reset pitch and volume
        audioSource.pitch = originalPitch;
        // Restored even after a fade to zero, so later PlayOneShot calls such as the impact sound
        // use the original level.
        audioSource.volume = originalVolume;
    }

    /// <summary>
    /// Only direct children that are themselves active are collected, so sprites that are already
    /// hidden are skipped. Sprites break one at a time with spriteCollapseInterval between them, in
    /// child order unless collapseFromCenter sorts them.
    /// </summary>
    IEnumerator CollapseSprites()
    {
        if (bridgeSpritesParent == null)
            yield break;
            
        // Get all child sprite GameObjects
        System.Collections.Generic.List<Transform> spriteChildren = new System.Collections.Generic.List<Transform>();
        foreach (Transform child in bridgeSpritesParent.transform)
        {
            if (child.gameObject.activeSelf)
            {
                spriteChildren.Add(child);
            }
        }
        
        if (spriteChildren.Count == 0)
            yield break;
            
        // Sort by distance from player if collapsing from center
        if (collapseFromCenter)
        {
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            // With no Player-tagged object, distances are measured from x = 0.
            float playerX = player != null ? player.transform.position.x : 0;
            
            spriteChildren.Sort((a, b) => 
            {
                float distA = Mathf.Abs(a.position.x - playerX);
                float distB = Mathf.Abs(b.position.x - playerX);
                // Descending distance: for a player at x = 0 and sprites at x = -3, 1 and 5, the
                // order is 5, -3, 1, so the breakage moves in toward the player.
                return distB.CompareTo(distA); // Farthest first
            });
        }
        
        // Collapse each sprite with fragmentation
        foreach (Transform spriteChild in spriteChildren)
        {
            CreateFragments(spriteChild);
            yield return new WaitForSeconds(spriteCollapseInterval);
        }
    }

    /// <summary>
    /// Replaces one sprite with fragmentsPerSprite separate physics objects that each reuse the
    /// whole original sprite, shrunk and rotated, rather than slicing it. A child without a
    /// renderer or sprite is only hidden.
    /// </summary>
    void CreateFragments(Transform spriteTransform)
    {
        SpriteRenderer spriteRenderer = spriteTransform.GetComponent<SpriteRenderer>();
        
        if (spriteRenderer == null || spriteRenderer.sprite == null)
        {
            spriteTransform.gameObject.SetActive(false);
            return;
        }
        
        // Store original data
        Vector3 originalPosition = spriteTransform.position;
        Sprite originalSprite = spriteRenderer.sprite;
        int originalSortingOrder = spriteRenderer.sortingOrder;
        string originalSortingLayerName = spriteRenderer.sortingLayerName;
        
        // Disable original sprite
        spriteTransform.gameObject.SetActive(false);
        
        // Create multiple fragments
        for (int i = 0; i < fragmentsPerSprite; i++)
        {
            GameObject fragment = new GameObject($"Fragment_{spriteTransform.name}_{i}");
            
            // Position fragment with slight offset
            float xOffset = Random.Range(-0.3f, 0.3f);
            float yOffset = Random.Range(-0.3f, 0.3f);
            // Each fragment is scattered up to 0.3 units each way around the original center.
            fragment.transform.position = originalPosition + new Vector3(xOffset, yOffset, 0);
            
            // Add sprite renderer with scaled-down version of original sprite
            SpriteRenderer fragRenderer = fragment.AddComponent<SpriteRenderer>();
            fragRenderer.sprite = originalSprite;
            fragRenderer.sortingLayerName = originalSortingLayerName;
            fragRenderer.sortingOrder = originalSortingOrder;
            
            // Make fragment smaller for destruction effect
            float scale = Random.Range(1f - fragmentSizeVariation, 1f);
            // With 3 fragments and variation 0.3, the factor is 0.7 to 1 times 1/sqrt(3), so
            // roughly 0.40 to 0.58 of the original local scale. Fragments have no parent, so only
            // the sprite's local scale carries over, not its parents' scale.
            fragment.transform.localScale = spriteTransform.localScale * scale * (1f / Mathf.Sqrt(fragmentsPerSprite));
            
            // Random rotation for fragments
            float randomRotation = Random.Range(0f, 360f);
            fragment.transform.rotation = Quaternion.Euler(0, 0, randomRotation);
            
            // Add physics
            Rigidbody2D rb = fragment.AddComponent<Rigidbody2D>();
            // With spriteFallSpeed 8, each fragment gets a gravity scale between 6.4 and 9.6, so
            // pieces fall at slightly different rates.
            rb.gravityScale = spriteFallSpeed * Random.Range(0.8f, 1.2f);
            rb.angularVelocity = Random.Range(-200f, 200f);
            
            // Give fragments outward velocity
            Vector2 outwardVelocity = new Vector2(
                Random.Range(-2f, 2f),
                Random.Range(-1f, 1f)
            );
            // The initial spread is up to 2 units/s sideways and 1 up or down; gravity takes over
            // from there.
            rb.linearVelocity = outwardVelocity;
            
            fallingPieces.Add(fragment);
            
            // Auto-cleanup
            Destroy(fragment, 5f);
        }
    }

    /// <summary>
    /// Polls every 0.1 s after control has returned. Landing needs vertical speed within 0.1 of
    /// zero and a 1 unit ray hitting the Ground layer only, unlike the checks above, which also
    /// accept Platform. It has no timeout and keeps polling until that happens. It then adds
    /// landingShakeIntensity trauma and plays the impact sound once.
    /// </summary>
    IEnumerator DetectPlayerLanding(GameObject player)
    {
        if (player == null)
            yield break;
            
        Rigidbody2D rb = player.GetComponent<Rigidbody2D>();
        if (rb == null)
            yield break;
        
        // Wait until player hits ground
        while (!playerLanded)
        {
            yield return new WaitForSeconds(0.1f);
            
            // Check if player is grounded (simple check - velocity near zero and not falling)
            if (rb.linearVelocity.y > -0.1f && rb.linearVelocity.y < 0.1f)
            {
                // Player has landed!
                RaycastHit2D hit = Physics2D.Raycast(player.transform.position, Vector2.down, 1f, LayerMask.GetMask("Ground"));
                if (hit.collider != null)
                {
                    playerLanded = true;
                    
                    // Cool fast shake on landing
                    if (enableCameraShake && CameraShake.Instance != null)
                    {
                        CameraShake.Instance.AddTrauma(landingShakeIntensity);
                    }
                    
                    // Play impact sound
                    if (impactSound != null && audioSource != null)
                    {
                        audioSource.PlayOneShot(impactSound, impactSoundVolume);
                    }
                    
                    break;
                }
            }
        }
    }
}
