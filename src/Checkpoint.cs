/*
 * Implements a rest point that the player activates by standing within interactionRadius and
 * pressing interactKey. Update finds the player by tag once it exists and refreshes playerInRange
 * every frame; the prompt components read that state through the public properties. Activation
 * happens once per instance. It plays a sound, shows a notification, records the position with
 * RespawnManager and PlayerHealth, heals the player to full and raises OnCheckpointActivated. It
 * also runs a coroutine that flashes the sprite and the screen and then switches to the active
 * sprite. Start captures the original colour and material that the flash later restores.
 */
using UnityEngine;
using UnityEngine.Events;

public class Checkpoint : MonoBehaviour
{
    [Header("Checkpoint Settings")]
    [Tooltip("Tag to check for player collision")]
    public string playerTag = "Player";
    
    [Tooltip("Key to activate checkpoint")]
    public KeyCode interactKey = KeyCode.W;
    
    [Tooltip("Radius for player detection")]
    public float interactionRadius = 2f;
    
    /// <summary>
    /// Being private and unserialized, this flag starts false every time the scene loads, so
    /// activation does not persist through it.
    /// </summary>
    [Tooltip("Whether this checkpoint has been activated")]
    private bool isActivated = false;

    [Header("Visual Feedback")]
    [Tooltip("Sprite renderer to change when activated")]
    public SpriteRenderer spriteRenderer;
    
    [Tooltip("Sprite to use when checkpoint is inactive")]
    public Sprite inactiveSprite;
    
    [Tooltip("Sprite to use when checkpoint is active")]
    public Sprite activeSprite;
    
    [Tooltip("Optional particle effect to play on activation")]
    public ParticleSystem activationEffect;
    
    [Header("UI Integration")]
    [Tooltip("Notification message to show on activation")]
    public string notificationMessage = "Checkpoint saved";
    
    [Header("Flash Effect")]
    [Tooltip("Duration of white flash")]
    public float flashDuration = 0.2f;
    
    [Tooltip("Duration of screen white flash")]
    public float screenFlashDuration = 0.15f;
    
    [Tooltip("Material to use for white flash effect")]
    public Material flashMaterial;
    
    [Tooltip("Optional VFX prefab to spawn on activation")]
    public GameObject activationVFX;
    
    [Tooltip("Offset for VFX spawn position")]
    public Vector2 vfxOffset = Vector2.zero;
    
    [Header("Audio")]
    [Tooltip("Sound effect when checkpoint is activated")]
    public AudioClip activationSound;
    
    [Range(0f, 1f)]
    [Tooltip("Volume for activation sound")]
    public float activationVolume = 0.8f;

    [Header("Events")]
    public UnityEvent OnCheckpointActivated;

    private Transform playerTransform;
    private bool playerInRange = false;
    private Color originalColor;
    private Material originalMaterial;
    private AudioSource audioSource;

    void Start()
    {
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }
        
        if (spriteRenderer != null)
        {
            // Set initial sprite
            if (inactiveSprite != null)
            {
                spriteRenderer.sprite = inactiveSprite;
            }
            
            // Store original color and material
            originalColor = spriteRenderer.color;
            // Reading material gives this renderer its own material instance, which
            // ActivationSequence restores after swapping in flashMaterial.
            originalMaterial = spriteRenderer.material;
        }
        
        // Setup audio source for activation sound
        audioSource = GetComponent<AudioSource>();
        // An AudioSource is created only when a clip is assigned; one already on the object is
        // used with its existing settings.
        if (audioSource == null && activationSound != null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.spatialBlend = 1f; // 3D sound
            // With linear rolloff between these distances, the sound is full volume within 5 units
            // and fades to silence at 25.
            audioSource.rolloffMode = AudioRolloffMode.Linear;
            audioSource.minDistance = 5f;
            audioSource.maxDistance = 25f;
            // Lower numbers mean higher priority in Unity, so 90 ranks above the default of 128
            // when voices are limited.
            audioSource.priority = 90; // Higher priority for checkpoint
        }
    }

    void Update()
    {
        // Find player if we haven't yet
        if (playerTransform == null)
        {
            // Retried every frame until a tagged object exists, so a player spawned after this
            // checkpoint is still picked up.
            GameObject playerObj = GameObject.FindGameObjectWithTag(playerTag);
            if (playerObj != null)
            {
                playerTransform = playerObj.transform;
            }
        }

        // Check player proximity
        if (playerTransform != null)
        {
            float distance = Vector2.Distance(transform.position, playerTransform.position);
            // The distance is measured in the XY plane, ignoring z.
            playerInRange = distance <= interactionRadius;

            // Check for interact key press when in range
            if (playerInRange && !isActivated && Input.GetKeyDown(interactKey))
            {
                ActivateCheckpoint();
            }
        }
    }

    void ActivateCheckpoint()
    {
        // Repeats Update's guard so that a direct call cannot run the activation twice.
        if (isActivated) return;

        isActivated = true;
        
        // Play activation sound
        if (audioSource != null && activationSound != null)
        {
            audioSource.PlayOneShot(activationSound, activationVolume);
        }
        
        // Show notification
        if (NotificationUI.Instance != null)
        {
            NotificationUI.Instance.ShowNotification(notificationMessage);
        }
        
        // Start activation sequence with flash and visual change
        StartCoroutine(ActivationSequence());

        // Save checkpoint in RespawnManager
        if (RespawnManager.Instance != null)
        {
            string currentScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
            // The checkpoint's own position becomes the respawn point, not the player's, together
            // with the active scene name.
            RespawnManager.Instance.SetCheckpoint(transform.position, currentScene);
        }

        // Update player's spawn position
        PlayerHealth health = playerTransform.GetComponent<PlayerHealth>();
        if (health != null)
        {
            health.SetSpawnPosition(transform.position);
            
            // Heal player fully
            int healAmount = health.maxHealth - health.CurrentHealth;
            if (healAmount > 0)
            {
                health.Heal(healAmount);
            }
        }

        // Invoke event for activation
        OnCheckpointActivated?.Invoke();
    }
    
    /// <summary>
    /// The flash either swaps in flashMaterial or tints the sprite white. After flashDuration the
    /// restore step takes the matching branch, then shows activeSprite.
    /// </summary>
    System.Collections.IEnumerator ActivationSequence()
    {
        // Screen white flash
        if (FadeController.Instance != null)
        {
            // A null callback means nothing runs when the screen flash ends.
            FadeController.Instance.QuickWhiteFlash(screenFlashDuration, null);
        }
        
        // Apply white flash to sprite
        if (spriteRenderer != null)
        {
            if (flashMaterial != null)
            {
                spriteRenderer.material = flashMaterial;
            }
            else
            {
                spriteRenderer.color = Color.white;
            }
        }
        
        // Spawn VFX if available
        if (activationVFX != null)
        {
            Vector3 vfxPosition = transform.position + (Vector3)vfxOffset;
            // The spawned VFX is not parented or destroyed here; its own setup controls its
            // lifetime.
            Instantiate(activationVFX, vfxPosition, Quaternion.identity);
        }
        
        // Play particle effect
        if (activationEffect != null)
        {
            activationEffect.Play();
        }
        
        // Wait for flash duration
        yield return new WaitForSeconds(flashDuration);
        
        // Restore original material/color and set active sprite
        if (spriteRenderer != null)
        {
            if (flashMaterial != null)
            {
                spriteRenderer.material = originalMaterial;
            }
            else
            {
                spriteRenderer.color = originalColor;
            }
            
            // The active sprite is applied after the wait, so the visual change appears as the
            // flash ends.
            if (activeSprite != null)
            {
                spriteRenderer.sprite = activeSprite;
            }
        }
    }

    /// <summary>
    /// IsActivated and PlayerInRange are polled each frame by CheckpointPrompt and
    /// CheckpointPromptUI.
    /// </summary>
    public bool IsActivated => isActivated;
    public bool PlayerInRange => playerInRange;

    // Visual debug for interaction radius
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.cyan;
        // Drawn in the Scene view only while the object is selected, showing the radius Update
        // compares against.
        Gizmos.DrawWireSphere(transform.position, interactionRadius);
    }
}
