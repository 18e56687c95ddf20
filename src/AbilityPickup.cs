/*
 * Turns a collectible into a one-time ability unlock. While it waits, Update spins and bobs the
 * visual. The first Player trigger starts PickupSequence, which unlocks the ability, writes the
 * same PlayerPrefs key that Start checks, and spawns the effects. It then starts the white flash
 * and waits a second at normal speed before PlayUnlockSequence slows time and shows a darkened
 * overlay with the unlock text. The object destroys itself only after that sequence finishes, so
 * the coroutines running on it are not stopped early.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using System.Collections;
using UnityEngine.UI;

/// <summary>
/// Unlocks an ability once. It records the pickup in PlayerPrefs so it does not return while the
/// ability is held, then runs the flash, the slow motion and the on-screen text before removing
/// itself.
/// </summary>
public class AbilityPickup : MonoBehaviour
{
    [Header("Ability Settings")]
    [Tooltip("Name of the ability to unlock (WallJump, Dash, DoubleJump)")]
    public string abilityName = "WallJump";
    
    [Tooltip("Display name for UI")]
    public string displayName = "Wall Leap";
    
    [Tooltip("Hint text to show")]
    public string hintText = "Try jumping at a wall";
    
    [Header("Visuals")]
    [Tooltip("Object to rotate/animate")]
    public Transform visualObject;
    
    [Tooltip("Rotation speed")]
    public float rotationSpeed = 100f;
    
    [Tooltip("Bob up/down animation")]
    public bool enableBobbing = true;
    public float bobSpeed = 2f;
    public float bobHeight = 0.3f;
    
    [Header("Pickup Effects")]
    [Tooltip("VFX that spawns at pickup location")]
    public GameObject pickupVFX;
    
    [Tooltip("Offset for pickup VFX position")]
    public Vector3 pickupVFXOffset = Vector3.zero;
    
    [Tooltip("VFX that spawns on player sprite")]
    public GameObject playerEffectVFX;
    
    [Tooltip("Offset for player effect VFX position")]
    public Vector3 playerEffectVFXOffset = Vector3.zero;
    
    [Tooltip("Wait duration for VFX to play before slow-mo starts")]
    public float vfxPlayDuration = 1f;
    
    [Header("Audio")]
    [Tooltip("Sound that plays immediately on pickup")]
    public AudioClip pickupSound;
    
    [Tooltip("Sound that plays when the slowdown/UI sequence begins")]
    public AudioClip unlockSound;
    
    [Tooltip("Volume for unlock sound")]
    [Range(0f, 1f)]
    public float unlockSoundVolume = 1f;
    
    [Header("Unlock Sequence")]
    [Tooltip("Duration of slow motion effect")]
    public float slowMoDuration = 3f;
    
    [Tooltip("Time scale during slow motion (0.1 = very slow)")]
    public float slowMoTimeScale = 0.2f;
    
    [Tooltip("Screen darkness alpha (0-1, 0.5 = half dark)")]
    public float screenDarknessAlpha = 0.6f;
    
    [Tooltip("Speed of UI fade in/out")]
    public float uiFadeSpeed = 2f;
    
    [Header("Player Flash Effect")]
    [Tooltip("Flash player sprite to white on pickup")]
    public bool enablePlayerFlash = true;
    
    [Tooltip("White flash shader material")]
    public Material whiteFlashMaterial;
    
    [Tooltip("How long to hold the full flash before fading back")]
    public float flashHoldDuration = 0.05f;
    
    [Tooltip("How long the fade from white to normal takes")]
    public float flashFadeDuration = 0.3f;
    
    [Header("UI Text Settings")]
    [Tooltip("Font for the unlock text")]
    public TMP_FontAsset textFont;
    
    [Tooltip("Font size for main text")]
    public float mainTextSize = 72f;
    
    [Tooltip("Font size for ability name")]
    public float abilityNameSize = 58f;
    
    [Tooltip("Font size for hint text")]
    public float hintTextSize = 43f;
    
    [Tooltip("Text color")]
    public Color textColor = Color.white;
    
    [Tooltip("Enable text outline")]
    public bool enableOutline = true;
    
    [Tooltip("Outline color")]
    public Color outlineColor = Color.black;
    
    [Tooltip("Outline thickness")]
    public float outlineThickness = 0.3f;
    
    [Header("Events")]
    public UnityEvent onPickedUp;
    
    private Vector3 startPosition;
    private bool hasBeenPickedUp = false;
    private AudioSource audioSource;
    private SpriteRenderer spriteRenderer;
    private string prefKey; // Taken at Start, before bobbing moves a pickup that is its own visual
    
    /// <summary>
    /// Cached shader ID for the blend value that FlashPlayerWhite sets on whiteFlashMaterial, going
    /// from 1 (full white) down to 0.
    /// </summary>
    private static readonly int BlendAmountPropertyID = Shader.PropertyToID("_BlendAmount");
    
    void Start()
    {
        if (visualObject == null)
            visualObject = transform;
        
        // Stored as a local position so bobbing always moves around the same point, even if the
        // parent moves.
        startPosition = visualObject.localPosition;
        
        audioSource = GetComponent<AudioSource>();
        // An AudioSource is added only when there is a pickup sound to play, so audioSource can
        // stay null.
        if (audioSource == null && pickupSound != null)
            audioSource = gameObject.AddComponent<AudioSource>();
        
        spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        
        // Built from the world position, so moving the pickup in the scene gives it a new key and
        // it shows up again. PickupSequence writes this same key. A collected pickup stays gone
        // only while its ability is still held, so it returns after AbilityManager resets them.
        prefKey = $"AbilityPickup_{abilityName}_{transform.position.x}_{transform.position.y}";
        // With no AbilityManager in the scene, a recorded key alone is enough to remove the
        // pickup.
        if (PlayerPrefs.GetInt(prefKey, 0) == 1 && (AbilityManager.Instance == null || AbilityManager.Instance.HasAbility(abilityName)))
        {
            Destroy(gameObject);
            return;
        }
    }
    
    void Update()
    {
        // Once collected, the visual stays frozen wherever the last frame left it.
        if (hasBeenPickedUp || visualObject == null)
            return;
        
        visualObject.Rotate(Vector3.forward, rotationSpeed * Time.deltaTime);
        
        if (enableBobbing)
        {
            // This uses scaled Time.time, so the bob slows down with the time scale. Example: with
            // bobSpeed 2 and bobHeight 0.3, the visual swings 0.3 units above and below its start
            // about once every 3.14 seconds.
            float yOffset = startPosition.y + Mathf.Sin(Time.time * bobSpeed) * bobHeight;
            visualObject.localPosition = new Vector3(startPosition.x, yOffset, startPosition.z);
        }
    }
    
    void OnTriggerEnter2D(Collider2D collision)
    {
        if (hasBeenPickedUp)
            return;
        
        if (collision.CompareTag("Player"))
        {
            StartCoroutine(PickupSequence(collision.gameObject));
        }
    }
    
    IEnumerator PickupSequence(GameObject player)
    {
        // The pickup is marked collected before any yield, so a second trigger in the same frame
        // cannot start a second sequence.
        if (hasBeenPickedUp)
            yield break;
        
        hasBeenPickedUp = true;
        
        if (AbilityManager.Instance != null)
            AbilityManager.Instance.UnlockAbility(abilityName);
        
        // Save is called right away so the pickup stays gone even if the game quits during the
        // slow-motion sequence that follows.
        PlayerPrefs.SetInt(prefKey, 1);
        PlayerPrefs.Save();
        
        if (pickupVFX != null)
            Instantiate(pickupVFX, transform.position + pickupVFXOffset, Quaternion.identity);
        
        if (playerEffectVFX != null && player != null)
            Instantiate(playerEffectVFX, player.transform.position + playerEffectVFXOffset, Quaternion.identity, player.transform);
        
        if (audioSource != null && pickupSound != null)
            audioSource.PlayOneShot(pickupSound);
        
        onPickedUp?.Invoke();
        
        // The pickup is hidden and its collider turned off at once, but the object must live on
        // because the coroutines below run on it.
        if (spriteRenderer != null)
            spriteRenderer.enabled = false;
        
        Collider2D collider = GetComponent<Collider2D>();
        if (collider != null)
            collider.enabled = false;
        
        if (enablePlayerFlash && player != null)
            StartCoroutine(FlashPlayerWhite(player));

        // This wait uses scaled time and runs before slow motion starts, so it lasts about one
        // real second. With the default values, the 0.35 second flash ends inside this wait.
        yield return new WaitForSeconds(vfxPlayDuration);

        // Yielding the nested coroutine holds off the Destroy below until time scale has been
        // restored and the canvas removed.
        yield return StartCoroutine(PlayUnlockSequence());
        
        Destroy(gameObject);
    }
    
    IEnumerator FlashPlayerWhite(GameObject player)
    {
        SpriteRenderer playerSprite = player.GetComponentInChildren<SpriteRenderer>();
        if (playerSprite == null)
            yield break;
        
        if (whiteFlashMaterial == null)
            yield break;
        
        // Kept so the player's own material can be put back after the flash.
        Material originalMaterial = playerSprite.material;

        playerSprite.material = whiteFlashMaterial;
        whiteFlashMaterial.SetFloat(BlendAmountPropertyID, 1f);
        
        yield return new WaitForSeconds(flashHoldDuration);
        
        float elapsed = 0f;
        while (elapsed < flashFadeDuration)
        {
            elapsed += Time.deltaTime;
            // t falls from 1 to 0 over the fade in scaled time. Example: with flashFadeDuration
            // 0.3, after 0.15 seconds t is 0.5.
            float t = 1f - Mathf.Clamp01(elapsed / flashFadeDuration);
            whiteFlashMaterial.SetFloat(BlendAmountPropertyID, t);
            yield return null;
        }

        whiteFlashMaterial.SetFloat(BlendAmountPropertyID, 0f);
        
        // Checked again because the player may have been destroyed during the waits above.
        if (playerSprite != null)
            playerSprite.material = originalMaterial;
    }
    
    IEnumerator PlayUnlockSequence()
    {
        // Saved so the time scale that was active before is put back at the end, not simply 1.
        float originalTimeScale = Time.timeScale;
        Time.timeScale = slowMoTimeScale;
        
        if (unlockSound != null)
        {
            GameObject soundGO = new GameObject("UnlockAudio");
            AudioSource soundSource = soundGO.AddComponent<AudioSource>();
            soundSource.clip = unlockSound;
            soundSource.volume = unlockSoundVolume;
            // Lets the unlock sound keep playing even if AudioListener.pause is set.
            soundSource.ignoreListenerPause = true;
            soundSource.playOnAwake = false;
            soundSource.Play();
            Destroy(soundGO, unlockSound.length + 1f);
        }
        
        GameObject canvasGO = new GameObject("AbilityUnlockUI");
        Canvas canvas = canvasGO.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // A high sorting order draws this overlay above screen-space canvases that have a lower
        // order.
        canvas.sortingOrder = 10000;
        
        CanvasScaler scaler = canvasGO.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        // With a 1920x1080 reference, the fixed 1200x400 text box keeps its share of the screen at
        // any resolution.
        scaler.referenceResolution = new Vector2(1920, 1080);
        canvasGO.AddComponent<GraphicRaycaster>();
        
        GameObject overlayGO = new GameObject("DarkOverlay");
        overlayGO.transform.SetParent(canvasGO.transform, false);
        Image overlay = overlayGO.AddComponent<Image>();
        overlay.color = new Color(0f, 0f, 0f, 0f);
        overlay.raycastTarget = false;
        
        RectTransform overlayRect = overlay.GetComponent<RectTransform>();
        overlayRect.anchorMin = Vector2.zero;
        overlayRect.anchorMax = Vector2.one;
        overlayRect.offsetMin = Vector2.zero;
        overlayRect.offsetMax = Vector2.zero;
        
        GameObject textGO = new GameObject("UnlockText");
        textGO.transform.SetParent(canvasGO.transform, false);
        TextMeshProUGUI unlockText = textGO.AddComponent<TextMeshProUGUI>();
        // Each line gets its own size through rich-text size tags, so fontSize only acts as the
        // base size.
        unlockText.text = $"<size={mainTextSize}>New ability unlocked</size>\n<size={abilityNameSize}>{displayName}</size>\n\n<size={hintTextSize}>{hintText}</size>";
        unlockText.fontSize = mainTextSize;
        // The text starts fully transparent and fades in together with the overlay.
        unlockText.color = new Color(textColor.r, textColor.g, textColor.b, 0f);
        unlockText.alignment = TextAlignmentOptions.Center;
        unlockText.raycastTarget = false;
        
        if (textFont != null)
            unlockText.font = textFont;
        
        if (enableOutline)
        {
            unlockText.outlineWidth = outlineThickness;
            unlockText.outlineColor = outlineColor;
        }
        
        RectTransform textRect = unlockText.GetComponent<RectTransform>();
        textRect.anchorMin = new Vector2(0.5f, 0.5f);
        textRect.anchorMax = new Vector2(0.5f, 0.5f);
        textRect.pivot = new Vector2(0.5f, 0.5f);
        textRect.sizeDelta = new Vector2(1200, 400);
        textRect.anchoredPosition = Vector2.zero;
        
        float elapsed = 0f;
        // Example: uiFadeSpeed 2 gives a 0.5 second fade. These fades use unscaled time, so they
        // last that long in real seconds despite slow motion.
        float fadeDuration = 1f / uiFadeSpeed;
        
        while (elapsed < fadeDuration)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = elapsed / fadeDuration;
            
            overlay.color = new Color(0f, 0f, 0f, Mathf.Lerp(0f, screenDarknessAlpha, t));
            unlockText.color = new Color(textColor.r, textColor.g, textColor.b, Mathf.Lerp(0f, 1f, t));
            
            yield return null;
        }
        
        overlay.color = new Color(0f, 0f, 0f, screenDarknessAlpha);
        unlockText.color = textColor;
        
        // The hold is what remains of slowMoDuration after both fades. Example: 3 minus 2 times
        // 0.5 gives 2 real seconds at full darkness.
        yield return new WaitForSecondsRealtime(slowMoDuration - (fadeDuration * 2f));
        
        elapsed = 0f;
        while (elapsed < fadeDuration)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = elapsed / fadeDuration;
            
            overlay.color = new Color(0f, 0f, 0f, Mathf.Lerp(screenDarknessAlpha, 0f, t));
            unlockText.color = new Color(textColor.r, textColor.g, textColor.b, Mathf.Lerp(1f, 0f, t));
            
            yield return null;
        }
        
        // Time scale is restored only after the fade-out, so the game stays slowed for the whole
        // visible sequence.
        Time.timeScale = originalTimeScale;
        
        Destroy(canvasGO);
    }
}
