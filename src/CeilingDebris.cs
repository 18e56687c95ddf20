/*
 * Spawns a burst of falling sprite debris just above the top edge of the main camera's view, with
 * an optional one-shot sound. One scene-wide instance is exposed through Instance. Callers invoke
 * SpawnDebris, which checks the sprites and the camera, plays a clip through PlayDebrisSound,
 * picks a piece count and a spawn band, then calls CreateDebris once per piece. Each piece is a
 * new GameObject with a SpriteRenderer and a Rigidbody2D. It gets a random position, scale,
 * rotation and velocity and is scheduled for destruction after lifetime seconds, so nothing is
 * pooled or tracked afterwards.
 */
using UnityEngine;

public class CeilingDebris : MonoBehaviour
{
    [Header("Debris Sprites")]
    [Tooltip("List of debris sprites to randomly choose from")]
    public Sprite[] debrisSprites;
    
    [Tooltip("Sorting order for debris")]
    public int sortingOrder = 0;
    
    [Header("Spawn Settings")]
    [Tooltip("How many debris pieces to spawn per call")]
    public int debrisCountMin = 3;
    [Tooltip("Maximum debris pieces per call")]
    public int debrisCountMax = 6;
    
    [Tooltip("Height above camera view where debris spawns")]
    public float spawnHeightAboveView = 2f;
    [Tooltip("Vertical randomness range for spawn position")]
    public float spawnHeightVariation = 3f;
    [Tooltip("Horizontal spawn range (from camera center, in world units)")]
    public float spawnRangeX = 30f;
    
    [Header("Audio")]
    [Tooltip("Sounds to play when debris spawns (rocks rumbling/falling)")]
    public AudioClip[] debrisSpawnSounds;
    [Range(0f, 1f)]
    [Tooltip("Volume for debris spawn sounds")]
    public float debrisVolume = 0.7f;
    [Range(0f, 0.3f)]
    [Tooltip("Pitch variation for debris sounds")]
    public float debisPitchVariation = 0.1f;
    
    [Header("Physics Settings")]
    [Tooltip("Gravity scale for falling debris")]
    public float gravityScale = 1f;
    
    [Tooltip("Random horizontal velocity range")]
    public Vector2 horizontalVelocityRange = new Vector2(-1f, 1f);
    
    [Tooltip("Random angular velocity range")]
    public Vector2 angularVelocityRange = new Vector2(-180f, 180f);
    
    [Header("Visual Settings")]
    [Tooltip("Size variation for debris (0-1)")]
    public float sizeVariation = 0.3f;
    
    [Tooltip("Base scale for debris")]
    public float baseScale = 3f;
    
    [Tooltip("Sorting layer for debris")]
    public string sortingLayerName = "+10";
    
    [Header("Lifetime")]
    [Tooltip("How long before debris is destroyed after spawning")]
    public float lifetime = 5f;
    
    private Camera mainCamera;
    private AudioSource audioSource;
    
    /// <summary>
    /// Set by the first instance to run Awake; any later instance destroys its own GameObject
    /// there.
    /// </summary>
    public static CeilingDebris Instance { get; private set; }
    
    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        
        // Cached here, but SpawnDebris looks the camera up again if it is null, for example when
        // no main camera existed yet at Awake time.
        mainCamera = Camera.main;
        audioSource = GetComponent<AudioSource>();
        
        // Create audio source if none exists
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            // A spatialBlend of 0 makes the clip play without positional attenuation, wherever
            // this object sits relative to the listener.
            audioSource.spatialBlend = 0f; // 2D sound
        }
    }
    
    public void SpawnDebris()
    {
        // With no sprites the method returns before PlayDebrisSound, so the sound is skipped too.
        if (debrisSprites == null || debrisSprites.Length == 0)
        {
            return;
        }
        
        if (mainCamera == null)
        {
            mainCamera = Camera.main;
            if (mainCamera == null)
            {
                return;
            }
        }
        
        // Play debris sound
        PlayDebrisSound();
        
        // Random count between min and max
        int debrisCount = UnityEngine.Random.Range(debrisCountMin, debrisCountMax + 1);
        
        // Calculate spawn position above camera view
        float cameraTopY = mainCamera.transform.position.y + mainCamera.orthographicSize;
        // orthographicSize is half the view height, so the top edge is camera y plus that size;
        // with the camera at y 0, size 5 and the default height of 2, the spawn line is y 7.
        float spawnY = cameraTopY + spawnHeightAboveView;
        
        // Calculate horizontal spawn range
        float cameraLeftX = mainCamera.transform.position.x - spawnRangeX * 0.5f;
        float cameraRightX = mainCamera.transform.position.x + spawnRangeX * 0.5f;
        
        // Every piece in the burst shares the spawn line and horizontal band computed once above.
        for (int i = 0; i < debrisCount; i++)
        {
            CreateDebris(i, cameraLeftX, cameraRightX, spawnY);
        }
    }
    
    /// <summary>
    /// The index only names the GameObject; it has no effect on placement or physics.
    /// </summary>
    void CreateDebris(int index, float leftX, float rightX, float spawnY)
    {
        // Pick random sprite
        Sprite sprite = debrisSprites[UnityEngine.Random.Range(0, debrisSprites.Length)];
        
        // Random spawn position within range
        float spawnX = UnityEngine.Random.Range(leftX, rightX);
        float spawnYVariation = UnityEngine.Random.Range(-spawnHeightVariation, spawnHeightVariation);
        
        // z is fixed at 0 so every piece sits on the 2D plane.
        Vector3 spawnPosition = new Vector3(spawnX, spawnY + spawnYVariation, 0f);
        
        // Create debris GameObject
        GameObject debrisObj = new GameObject($"Debris_{index}");
        debrisObj.transform.position = spawnPosition;
        
        // Add sprite renderer
        SpriteRenderer spriteRenderer = debrisObj.AddComponent<SpriteRenderer>();
        spriteRenderer.sprite = sprite;
        spriteRenderer.sortingLayerName = sortingLayerName;
        spriteRenderer.sortingOrder = sortingOrder;
        
        // Apply size variation
        float sizeMultiplier = baseScale * UnityEngine.Random.Range(1f - sizeVariation, 1f);
        debrisObj.transform.localScale = Vector3.one * sizeMultiplier;
        
        // Random initial rotation
        float initialRotation = UnityEngine.Random.Range(0f, 360f);
        debrisObj.transform.rotation = Quaternion.Euler(0f, 0f, initialRotation);
        
        // Add Rigidbody2D
        Rigidbody2D rb = debrisObj.AddComponent<Rigidbody2D>();
        // No collider is attached, so pieces collide with nothing and fall until Destroy removes
        // them.
        rb.gravityScale = gravityScale;
        
        // Apply random velocities
        rb.angularVelocity = UnityEngine.Random.Range(angularVelocityRange.x, angularVelocityRange.y);
        float horizontalVel = UnityEngine.Random.Range(horizontalVelocityRange.x, horizontalVelocityRange.y);
        // The vertical velocity starts at zero, so only gravity scaled by gravityScale pulls the
        // piece down.
        rb.linearVelocity = new Vector2(horizontalVel, 0f);
        
        // Destroy after lifetime
        Destroy(debrisObj, lifetime);
    }
    
    void PlayDebrisSound()
    {
        if (debrisSpawnSounds == null || debrisSpawnSounds.Length == 0 || audioSource == null)
            return;
        
        // Pick random sound
        AudioClip soundToPlay = debrisSpawnSounds[UnityEngine.Random.Range(0, debrisSpawnSounds.Length)];
        
        // A null entry in the clip array produces silence for this burst instead of another clip
        // being picked.
        if (soundToPlay != null)
        {
            // Play with slight pitch variation
            float pitchVariation = 1f + UnityEngine.Random.Range(-debisPitchVariation, debisPitchVariation);
            audioSource.pitch = pitchVariation;
            audioSource.PlayOneShot(soundToPlay, debrisVolume);
        }
    }
}
