using UnityEngine;
using System.Collections;

/// <summary>
/// Destructible vine door that shatters on hit and saves state
/// </summary>
public class DestructibleVineDoor : MonoBehaviour
{
    [Header("VFX")]
    public GameObject hitVFXPrefab;

    public Vector3 vfxOffset = Vector3.zero;

    [Header("Damage Settings")]
    [Tooltip("How many hits needed to destroy")]
    public int maxHits = 4;
    [Tooltip("Number of fragments to spawn per hit")]
    public int fragmentsPerHit = 5;
    [Tooltip("Radius around hit point to spawn fragments")]
    public float fragmentSpawnRadius = 0.5f;

    [Header("Shatter Effect")]
    [Tooltip("Fragment settings template")]
    public VineFragment fragmentSettings;

    [Header("Hit Flash Settings")]
    public Material whiteFlashMaterial;
    public float flashFadeInDuration = 0.05f;
    public float flashHoldDuration = 0.05f;
    public float flashFadeOutDuration = 0.1f;

    [Header("Shake Settings")]
    public float shakeIntensity = 0.1f;
    public float shakeDuration = 0.2f;

    [Header("Collision")]
    [Tooltip("Non-trigger collider to block player movement")]
    public BoxCollider2D blockingCollider;

    [Header("Fade Out Settings")]
    [Tooltip("Time to fade out when destroyed")]
    public float fadeOutDuration = 0.5f;

    [Header("Persistence")]
    [Tooltip("Unique ID for this door to save its state")]
    public string doorID = "VineDoor_Intro";

    [Header("Hit Protection")]
    [Tooltip("Time between hits to prevent multiple hits from same attack")]
    public float hitCooldown = 0.3f;

    [Header("Audio")]
    [Tooltip("AudioSource for playing impact sounds. If null, will be auto-created.")]
    public AudioSource audioSource;

    [Tooltip("Sounds when door is hit (organic/wood impacts)")]
    public AudioClip[] hitSounds;
    [Range(0f, 1f)]
    public float hitSoundVolume = 0.7f;
    [Range(0.5f, 2f)]
    [Tooltip("Base pitch for hit sounds")]
    public float hitSoundPitch = 1f;

    [Tooltip("Sound when door is destroyed (wood breaking/snapping)")]
    public AudioClip[] destroySounds;
    [Range(0f, 1f)]
    public float destroySoundVolume = 0.8f;
    [Range(0.5f, 2f)]
    [Tooltip("Base pitch for destroy sounds")]
    public float destroySoundPitch = 1f;

    [Range(0f, 0.2f)]
    [Tooltip("Random pitch variation for all sounds")]
    public float pitchVariation = 0.1f;

    // Private variables
    private float lastHitTime = -999f;

    private int currentHits = 0;
    private bool isDestroyed = false;
    private SpriteRenderer[] spriteRenderers;
    private Material[] originalMaterials;
    private Color[] originalColors;
    private Vector3 originalPosition;
    private bool isFlashing = false;
    private Coroutine flashCoroutine;
    private Coroutine shakeCoroutine;
    
    // Predefined shader property ID
    private static readonly int BlendAmountPropertyID = Shader.PropertyToID("_BlendAmount");

    // Scene session management - simple approach
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void InitializeSession()
    {
        // Generate random session ID for current play session
        currentSessionID = Random.Range(1000, 9999);
        // Runs before the first scene loads, so every door's Start sees this session's ID in
        // currentSessionID.
        PlayerPrefs.SetInt(SessionKey, currentSessionID);
        PlayerPrefs.Save();
    }
    
    private static string SessionKey = "VineDoor_SessionID";
    private static int currentSessionID = -1;

    void Awake()
    {
        // Store original position for shake effect
        originalPosition = transform.position;

        // Cache all sprite renderers and their materials
        CacheSpriteRenderers();

        // Setup colliders
        SetupColliders();

        // Setup audio
        SetupAudio();
    }

    void Start()
    {
        // Load saved state
        LoadDestroyedState();

        // If door is already destroyed, hide it
        if (isDestroyed)
        {
            // A door already destroyed this session is hidden at once, with no fade, sound or
            // effects.
            SetDestroyedState();
        }
    }

    private void SetupColliders()
    {
        // Setup blocking collider (ensure it's not a trigger)
        if (blockingCollider == null)
        {
            blockingCollider = GetComponent<BoxCollider2D>();
        }

        if (blockingCollider != null)
        {
            // Forced to solid even if the inspector marks it as a trigger. Otherwise the door
            // would not block the player.
            blockingCollider.isTrigger = false; // Ensure it blocks movement
        }
    }

    private void SetupAudio()
    {
        // Auto-create AudioSource if not assigned
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            // Only an auto-created source is set to 2D. An assigned source keeps its own settings.
            audioSource.spatialBlend = 0f; // 2D sound
        }
    }

    // Apply flash material in LateUpdate so it is not overridden by other scripts
    void LateUpdate()
    {
        // The flash material is applied again every frame while flashing, so another script
        // assigning a material earlier in the frame does not cancel the flash.
        if (isFlashing && whiteFlashMaterial != null)
        {
            ApplyFlashMaterialToAll();
        }
    }

    private void CacheSpriteRenderers()
    {
        // Inactive children are included, so their renderers are also faded, hidden and restored.
        spriteRenderers = GetComponentsInChildren<SpriteRenderer>(true);
        originalMaterials = new Material[spriteRenderers.Length];
        originalColors = new Color[spriteRenderers.Length];

        for (int i = 0; i < spriteRenderers.Length; i++)
        {
            if (spriteRenderers[i] != null)
            {
                // Reading .material gives each renderer its own material instance. That instance
                // is what RestoreOriginalMaterials puts back after the flash.
                originalMaterials[i] = spriteRenderers[i].material;
                originalColors[i] = spriteRenderers[i].color;
            }
        }
    }

    /// <summary>
    /// Called when player attacks the door
    /// </summary>
    public void TakeHit(Vector3 hitPosition)
    {
        // After destruction, hits are ignored until ResetDoor is called.
        if (isDestroyed)
            return;

        // Check hit cooldown to prevent multiple hits from same attack
        if (Time.time - lastHitTime < hitCooldown)
            return;

        lastHitTime = Time.time;
        currentHits++;

        // Play hit sound immediately
        PlayHitSound();

        // Instantiate VFX if assigned (with offset)
        if (hitVFXPrefab != null)
        {
            Vector3 spawnPosition = hitPosition + vfxOffset;
            Instantiate(hitVFXPrefab, spawnPosition, Quaternion.identity);
        }

        // Spawn vine fragments at hit position
        SpawnVineFragments(hitPosition);

        // Stop existing flash and shake coroutines
        if (flashCoroutine != null)
        {
            StopCoroutine(flashCoroutine);
        }
        flashCoroutine = StartCoroutine(FlashWhite());

        if (shakeCoroutine != null)
        {
            StopCoroutine(shakeCoroutine);
        }
        shakeCoroutine = StartCoroutine(Shake());

        // Check if door should be destroyed
        if (currentHits >= maxHits)
        {
            // The final hit still plays the hit sound, VFX, fragments, flash and shake before the
            // destroy sound and fade.
            DestroyDoor();
        }
        else
        {
            // Save intermediate hit state
            SaveDestroyedState();
        }
    }

    /// <summary>
    /// Spawn vine fragments at the hit position
    /// </summary>
    private void SpawnVineFragments(Vector3 hitPosition)
    {
        // Without a fragment template or any renderers, hits produce no fragments.
        if (fragmentSettings == null || spriteRenderers == null || spriteRenderers.Length == 0)
        {
            return;
        }

        // Split fragmentsPerHit across all sprites
        foreach (SpriteRenderer spriteRenderer in spriteRenderers)
        {
            if (spriteRenderer != null && spriteRenderer.enabled && spriteRenderer.sprite != null)
            {
                // Rounded up per renderer, so the total can exceed fragmentsPerHit. For example, 5
                // fragments over 2 sprites gives 3 each, 6 in total. Disabled or empty renderers
                // still count in the divisor.
                int fragmentsForSprite = Mathf.CeilToInt((float)fragmentsPerHit / spriteRenderers.Length);
                SpriteShatter.ShatterSprite(spriteRenderer, hitPosition, fragmentsForSprite, fragmentSpawnRadius, fragmentSettings);
            }
        }
    }

    /// <summary>
    /// Flash white effect using the assigned material
    /// </summary>
    private IEnumerator FlashWhite()
    {
        // Without a flash material, no flash runs and materials are never swapped.
        if (whiteFlashMaterial == null)
            yield break;

        // Set flashing state
        isFlashing = true;

        // Fade in
        float elapsed = 0f;
        while (elapsed < flashFadeInDuration)
        {
            elapsed += Time.deltaTime;
            // A duration of zero or less skips the loop, and the blend jumps straight to 1 below.
            float blendAmount = Mathf.Clamp01(elapsed / flashFadeInDuration);

            // Set blend amount
            whiteFlashMaterial.SetFloat(BlendAmountPropertyID, blendAmount);

            yield return null;
        }

        // Ensure full white
        whiteFlashMaterial.SetFloat(BlendAmountPropertyID, 1f);

        // Hold
        yield return new WaitForSeconds(flashHoldDuration);

        // Reduce blend amount
        elapsed = 0f;
        while (elapsed < flashFadeOutDuration)
        {
            elapsed += Time.deltaTime;
            float blendAmount = 1f - Mathf.Clamp01(elapsed / flashFadeOutDuration);

            // Reduce blend amount
            whiteFlashMaterial.SetFloat(BlendAmountPropertyID, blendAmount);

            yield return null;
        }

        // Ensure blend amount is 0
        whiteFlashMaterial.SetFloat(BlendAmountPropertyID, 0f);

        // Clear flashing state
        isFlashing = false;

        // Restore original materials
        RestoreOriginalMaterials();
        // Cleared so TakeHit does not stop a finished coroutine.
        flashCoroutine = null;
    }

    /// <summary>
    /// Shake effect
    /// </summary>
    private IEnumerator Shake()
    {
        float elapsed = 0f;

        while (elapsed < shakeDuration)
        {
            elapsed += Time.deltaTime;

            // Calculate random offset
            float offsetX = Random.Range(-shakeIntensity, shakeIntensity);
            float offsetY = Random.Range(-shakeIntensity, shakeIntensity);

            // The position is set absolutely each frame, so offsets never accumulate. Each frame's
            // offset stays within ±shakeIntensity on X and Y.
            transform.position = originalPosition + new Vector3(offsetX, offsetY, 0);

            yield return null;
        }

        // Reset to original position
        transform.position = originalPosition;
        shakeCoroutine = null;
    }

    /// <summary>
    /// Apply white flash material to all sprite renderers
    /// </summary>
    private void ApplyFlashMaterialToAll()
    {
        foreach (SpriteRenderer spriteRenderer in spriteRenderers)
        {
            // activeSelf checks only this object, not its parents.
            if (spriteRenderer != null && spriteRenderer.gameObject.activeSelf)
            {
                spriteRenderer.material = whiteFlashMaterial;
            }
        }
    }

    /// <summary>
    /// Restore original materials (keeping blend amount at 0)
    /// </summary>
    private void RestoreOriginalMaterials()
    {
        for (int i = 0; i < spriteRenderers.Length; i++)
        {
            if (spriteRenderers[i] != null && originalMaterials[i] != null)
            {
                spriteRenderers[i].material = originalMaterials[i];
            }
        }
    }

    /// <summary>
    /// Destroy the door with fade out effect
    /// </summary>
    private void DestroyDoor()
    {
        // Set before saving so the stored flag reads 1.
        isDestroyed = true;
        SaveDestroyedState();

        // Play destroy sound
        PlayDestroySound();

        // Disable collider
        if (blockingCollider != null)
        {
            // The collider is disabled immediately, so the player can pass during the fade.
            blockingCollider.enabled = false;
        }

        // Start fade out
        StartCoroutine(FadeOut());
    }

    /// <summary>
    /// Fade out all sprite renderers over time
    /// </summary>
    private IEnumerator FadeOut()
    {
        float elapsed = 0f;

        // Store original colors
        Color[] originalColors = new Color[spriteRenderers.Length];
        for (int i = 0; i < spriteRenderers.Length; i++)
        {
            if (spriteRenderers[i] != null)
            {
                originalColors[i] = spriteRenderers[i].color;
            }
        }

        // Fade out over time
        while (elapsed < fadeOutDuration)
        {
            elapsed += Time.deltaTime;
            // On the last frame elapsed can exceed the duration, making alpha slightly negative.
            // SetDestroyedState hides the sprites regardless.
            float alpha = 1f - (elapsed / fadeOutDuration);

            // Fade all sprites
            for (int i = 0; i < spriteRenderers.Length; i++)
            {
                if (spriteRenderers[i] != null)
                {
                    Color fadedColor = originalColors[i];
                    fadedColor.a = alpha;
                    spriteRenderers[i].color = fadedColor;
                }
            }

            yield return null;
        }

        // Ensure completely hidden
        SetDestroyedState();
    }

    private void SetDestroyedState()
    {
        // Hide all sprites
        foreach (SpriteRenderer spriteRenderer in spriteRenderers)
        {
            if (spriteRenderer != null)
            {
                spriteRenderer.enabled = false;
            }
        }

        // Ensure collider is disabled
        if (blockingCollider != null)
        {
            blockingCollider.enabled = false;
        }
    }

    /// <summary>
    /// Save destroyed state to PlayerPrefs with session tracking
    /// </summary>
    private void SaveDestroyedState()
    {
        // Save session ID and destruction state
        PlayerPrefs.SetInt(doorID + "_SessionID", currentSessionID);
        // Keys are prefixed with doorID, so two doors sharing an ID share saved state.
        PlayerPrefs.SetInt(doorID + "_Destroyed", isDestroyed ? 1 : 0);
        PlayerPrefs.SetInt(doorID + "_Hits", currentHits);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Load destroyed state from PlayerPrefs, only for current session
    /// </summary>
    private void LoadDestroyedState()
    {
        // Check if saved state is from current session
        int savedSessionID = PlayerPrefs.GetInt(doorID + "_SessionID", -1);

        // In-memory state is reset without touching the stored keys for this door.
        if (savedSessionID != currentSessionID)
        {
            // Save is from previous session or doesn't exist - reset door
            isDestroyed = false;
            currentHits = 0;
            // DO NOT save - keep previous session data intact
        }
        else
        {
            // Save is from current session - restore state (for checkpoint respawn)
            isDestroyed = PlayerPrefs.GetInt(doorID + "_Destroyed", 0) == 1;
            // Hits are restored without checking them against maxHits. A restored count at or
            // above maxHits with the flag at 0 leaves the door standing until the next hit.
            currentHits = PlayerPrefs.GetInt(doorID + "_Hits", 0);
        }
    }

    /// <summary>
    /// Reset door state
    /// </summary>
    public void ResetDoor()
    {
        currentHits = 0;
        isDestroyed = false;

        // Reset saved destruction state and hits
        PlayerPrefs.DeleteKey(doorID + "_Destroyed");
        PlayerPrefs.DeleteKey(doorID + "_Hits");
        PlayerPrefs.Save();

        // Restore visibility
        foreach (SpriteRenderer spriteRenderer in spriteRenderers)
        {
            if (spriteRenderer != null)
            {
                spriteRenderer.enabled = true;
                Color originalColor = spriteRenderer.color;
                // Only alpha is restored. The fade never changed the RGB values.
                originalColor.a = 1f;
                spriteRenderer.color = originalColor;
            }
        }

        // Restore collider
        if (blockingCollider != null)
        {
            blockingCollider.enabled = true;
        }
    }

    /// <summary>
    /// Alternative method: Call this from player's attack detection
    /// </summary>
    public void OnPlayerAttackHit(Vector3 hitPosition)
    {
        // Same behavior as TakeHit, including the cooldown.
        TakeHit(hitPosition);
    }

    /// <summary>
    /// Play hit sound with random pitch variation
    /// </summary>
    private void PlayHitSound()
    {
        if (hitSounds != null && hitSounds.Length > 0 && audioSource != null)
        {
            AudioClip soundToPlay = hitSounds[Random.Range(0, hitSounds.Length)];
            if (soundToPlay != null)
            {
                // Apply random pitch variation
                float randomPitch = hitSoundPitch + Random.Range(-pitchVariation, pitchVariation);
                // Clamped to the same 0.5–2 range as the pitch sliders. This sets pitch on the
                // shared source, which also affects any clip already playing on it.
                audioSource.pitch = Mathf.Clamp(randomPitch, 0.5f, 2f);

                audioSource.PlayOneShot(soundToPlay, hitSoundVolume);
            }
        }
    }

    /// <summary>
    /// Play destroy sound with random pitch variation
    /// </summary>
    private void PlayDestroySound()
    {
        if (destroySounds != null && destroySounds.Length > 0 && audioSource != null)
        {
            AudioClip soundToPlay = destroySounds[Random.Range(0, destroySounds.Length)];
            if (soundToPlay != null)
            {
                // Apply random pitch variation
                float randomPitch = destroySoundPitch + Random.Range(-pitchVariation, pitchVariation);
                // Overrides the pitch set by the hit sound played earlier on the same final hit.
                audioSource.pitch = Mathf.Clamp(randomPitch, 0.5f, 2f);

                audioSource.PlayOneShot(soundToPlay, destroySoundVolume);
            }
        }
    }
}
