/*
 * Drives the player's healing visuals: on enable it subscribes to PlayerHealth's heal-start,
 * heal-cancel and heart-gained events. A heal start spawns one heal prefab parented to the player,
 * and a cancel fades it out. A heart gain spawns a one-shot prefab and runs a white flash
 * coroutine. Each frame, Update also polls IsHealing to set the animator bool, emit cloud
 * particles and stop the heal prefab when healing ends. The flash shares isFlashing,
 * originalMaterial and flashCoroutine with LateUpdate and OnDisable, which keep the white material
 * applied or put the original back.
 */
using UnityEngine;

/// <summary>
/// Plays healing cloud VFX around the player during healing.
/// Integrates with PlayerHealth's OnHealStart/OnHealCancel events.
/// </summary>
public class HealingVFX : MonoBehaviour
{
    [Header("References")]
    public ParticleSystem leftCloudParticles;
    public ParticleSystem rightCloudParticles;
    public GameObject healVFXPrefab;
    public GameObject heartGainedVFXPrefab;
    public Animator playerAnimator;

    [Header("Cloud Settings")]
    [Tooltip("Particles emitted per second")]
    public float emissionRate = 30f;

    [Header("VFX Settings")]
    [Tooltip("Position offset for the heal VFX")]
    public Vector3 vfxOffset = Vector3.zero;
    [Tooltip("Scale multiplier for the heal VFX")]
    public float vfxScale = 1f;
    [Tooltip("Fade out duration for heal VFX")]
    public float healVFXFadeOutDuration = 0.5f;
    
    [Header("Heart Gained VFX Settings")]
    [Tooltip("Position offset for the heart gained VFX")]
    public Vector3 heartGainedOffset = new Vector3(0, 1.5f, 0);
    [Tooltip("Rotation for the heart gained VFX")]
    public Vector3 heartGainedRotation = Vector3.zero;
    [Tooltip("Scale multiplier for the heart gained VFX")]
    public float heartGainedScale = 1f;
    
    [Header("Flash Settings")]
    [Tooltip("Fade in duration")]
    public float fadeInDuration = 0.1f;
    [Tooltip("Hold duration at full white")]
    public float holdDuration = 0.1f;
    [Tooltip("Fade out duration")]
    public float fadeOutDuration = 0.1f;
    [Tooltip("White flash shader material")]
    public Material whiteFlashMaterial;
    
    [Header("Animation Settings")]
    [Tooltip("Name of the healing animation parameter")]
    public string healingAnimParameter = "isHealing";
    
    private PlayerHealth playerHealth;
    private SpriteRenderer playerSpriteRenderer;
    private GameObject currentVFX;
    private bool isHealing;
    /// <summary>
    /// Holds the previous frame's isHealing, so Update can tell a true-to-false change from other
    /// changes.
    /// </summary>
    private bool wasHealing;
    /// <summary>
    /// Carries the fractional particle count between frames, so low emission rates still emit over
    /// time.
    /// </summary>
    private float particleAccumulator;
    private Coroutine flashCoroutine;
    /// <summary>
    /// Captured once in Awake and reassigned to the renderer when a flash ends or the component is
    /// disabled.
    /// </summary>
    private Material originalMaterial;
    private bool isFlashing;
    
    /// <summary>
    /// The shader property ID is looked up once and reused by every SetFloat call in the flash.
    /// </summary>
    private static readonly int BlendAmountPropertyID = Shader.PropertyToID("_BlendAmount");
    
    void Awake()
    {
        playerHealth = GetComponent<PlayerHealth>();
        playerSpriteRenderer = GetComponentInChildren<SpriteRenderer>();
        
        if (playerSpriteRenderer != null)
        {
            // Must be read before any flash swaps in whiteFlashMaterial, or the white material
            // would be saved as the original.
            originalMaterial = playerSpriteRenderer.material;
        }
    }
    
    void OnEnable()
    {
        if (playerHealth != null)
        {
            // PlayerHealth is fetched in Awake, which runs before OnEnable, so listeners are added
            // only when it is on the same object.
            playerHealth.OnHealStart.AddListener(StartHealVFX);
            playerHealth.OnHealCancel.AddListener(StopHealVFX);
            playerHealth.OnHeartGained.AddListener(PlayHeartGainedVFX);
        }
    }
    
    void OnDisable()
    {
        if (playerHealth != null)
        {
            playerHealth.OnHealStart.RemoveListener(StartHealVFX);
            playerHealth.OnHealCancel.RemoveListener(StopHealVFX);
            playerHealth.OnHeartGained.RemoveListener(PlayHeartGainedVFX);
        }
        
        // Deactivation ends the flash coroutine before its cleanup, so the material comes back here
        if (isFlashing)
        {
            isFlashing = false;
            playerSpriteRenderer.material = originalMaterial;
        }
    }
    
    void Update()
    {
        // Check for state changes
        bool currentlyHealing = playerHealth != null && playerHealth.IsHealing;
        
        // Only transitions touch the animator, so SetBool runs once per change rather than every
        // frame.
        if (currentlyHealing != isHealing)
        {
            isHealing = currentlyHealing;
            
            // Update animator
            if (playerAnimator != null)
            {
                playerAnimator.SetBool(healingAnimParameter, isHealing);
            }
            
            // Handle cancel
            if (!isHealing && wasHealing)
            {
                // StopHealVFX does nothing when currentVFX is already null, so it is harmless if
                // OnHealCancel has already run it.
                StopHealVFX();
            }
        }
        
        wasHealing = isHealing;
        
        // Update particle emission
        if (isHealing)
        {
            // At 30 per second and 60 fps, each frame adds 0.5. The first frame floors to 0 and
            // emits nothing. The next reaches 1.0, emits one particle on each side and returns to
            // 0.
            particleAccumulator += emissionRate * Time.deltaTime;
            int particlesToEmit = Mathf.FloorToInt(particleAccumulator);
            
            if (particlesToEmit > 0)
            {
                if (leftCloudParticles != null)
                {
                    leftCloudParticles.Emit(particlesToEmit);
                }
                
                if (rightCloudParticles != null)
                {
                    rightCloudParticles.Emit(particlesToEmit);
                }
                
                particleAccumulator -= particlesToEmit;
            }
        }
    }
    
    void LateUpdate()
    {
        // Maintain white material while flashing to prevent overwrite
        if (isFlashing && playerSpriteRenderer != null)
        {
            playerSpriteRenderer.material = whiteFlashMaterial;
        }
    }
    
    void StartHealVFX()
    {
        // Instantiate one VFX prefab that will move with the player and scale properly
        if (healVFXPrefab != null && currentVFX == null)
        {
            Vector3 spawnPosition = transform.position + vfxOffset;
            // Parented to the player so the effect follows them while healing lasts.
            currentVFX = Object.Instantiate(healVFXPrefab, spawnPosition, Quaternion.identity, transform);
            currentVFX.transform.localScale = Vector3.one * vfxScale;
        }
    }
    
    void StopHealVFX()
    {
        // Fade out and destroy the VFX prefab
        if (currentVFX != null)
        {
            // Stop all particle systems in the VFX prefab
            ParticleSystem[] particleSystems = currentVFX.GetComponentsInChildren<ParticleSystem>();
            if (particleSystems.Length > 0)
            {
                foreach (ParticleSystem ps in particleSystems)
                {
                    if (ps != null)
                    {
                        ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                    }
                }
            }
            
            // Add or get VFXFadeOut component and start fade
            VFXFadeOut fadeOut = currentVFX.GetComponent<VFXFadeOut>();
            // The duration is set only on a newly added component; a VFXFadeOut already on the
            // prefab keeps its own value.
            if (fadeOut == null)
            {
                fadeOut = currentVFX.AddComponent<VFXFadeOut>();
                fadeOut.fadeOutDuration = healVFXFadeOutDuration;
            }
            
            fadeOut.StartFadeOut();
            // Clearing the reference lets the next heal start spawn a fresh instance while this
            // one fades out independently.
            currentVFX = null;
        }
    }
    
    void PlayHeartGainedVFX()
    {
        // Spawn one-shot heart VFX
        if (heartGainedVFXPrefab != null)
        {
            Vector3 spawnPosition = transform.position + heartGainedOffset;
            Quaternion rotation = Quaternion.Euler(heartGainedRotation);
            // Not parented, so the heart effect stays where it spawned; Destroy removes it after 3
            // seconds.
            GameObject vfx = Object.Instantiate(heartGainedVFXPrefab, spawnPosition, rotation);
            vfx.transform.localScale = Vector3.one * heartGainedScale;
            Object.Destroy(vfx, 3f);
        }
        
        // Flash white (if already flashing, it will just replay)
        if (flashCoroutine != null)
        {
            // Stopping the old coroutine restarts the flash from zero; isFlashing stays true, so
            // LateUpdate keeps the white material in place.
            StopCoroutine(flashCoroutine);
        }
        flashCoroutine = StartCoroutine(FlashWhite());
    }
    
    /// <summary>
    /// Flashes the sprite white with fade in/out.
    /// </summary>
    System.Collections.IEnumerator FlashWhite()
    {
        if (playerSpriteRenderer == null || whiteFlashMaterial == null)
        {
            // Leaving here before setting isFlashing means LateUpdate never swaps in a missing
            // material.
            yield break;
        }
        
        isFlashing = true;
        
        // Fade in white
        float elapsed = 0f;
        while (elapsed < fadeInDuration)
        {
            elapsed += Time.deltaTime;
            // SetFloat writes into whiteFlashMaterial itself. With a 0.1 s fade at about 0.0167 s
            // per frame, t steps through 0.17, 0.33 and so on up to 1 over six frames.
            float t = Mathf.Clamp01(elapsed / fadeInDuration);
            whiteFlashMaterial.SetFloat(BlendAmountPropertyID, t);
            yield return null;
        }
        // Setting the end value explicitly covers a zero duration, where the loop body never runs.
        whiteFlashMaterial.SetFloat(BlendAmountPropertyID, 1f);
        
        // Hold at full white
        yield return new WaitForSeconds(holdDuration);
        
        // Fade out back to normal
        elapsed = 0f;
        while (elapsed < fadeOutDuration)
        {
            elapsed += Time.deltaTime;
            float t = 1f - Mathf.Clamp01(elapsed / fadeOutDuration);
            whiteFlashMaterial.SetFloat(BlendAmountPropertyID, t);
            yield return null;
        }
        whiteFlashMaterial.SetFloat(BlendAmountPropertyID, 0f);
        
        // The flag is cleared before the material is restored; otherwise LateUpdate, which runs
        // after this coroutine step, would put the white material back.
        isFlashing = false;
        
        // Restore original material
        playerSpriteRenderer.material = originalMaterial;
        flashCoroutine = null;
    }
}
