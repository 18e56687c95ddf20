/*
 * Shows a UI prompt while an object with the trigger tag is near this one, and removes the prompt
 * canvas when this object is finished with. Start fills the text and image widgets from the
 * inspector fields and finds the tagged object. Each Update then sets isPlayerNearby, either by
 * distance or through the 2D trigger callbacks, and fades a CanvasGroup toward shown or hidden.
 * Once the monitored sprites or component are disabled, the isDestroying flag latches and the
 * canvas fades out and is destroyed. OnDestroy does the same when this object itself goes away.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Simple proximity prompt that follows a GameObject and shows when player is nearby.
/// </summary>
public class ProximityPrompt : MonoBehaviour
{
    [Header("Trigger Settings")]
    [Tooltip("Tag that triggers the prompt (e.g., 'Player')")]
    public string triggerTag = "Player";
    
    [Tooltip("Distance at which prompt appears")]
    public float triggerDistance = 3f;
    
    [Tooltip("Use trigger collider instead of distance check")]
    public bool useTriggerCollider = false;

    [Header("Prompt Content")]
    [Tooltip("Text to display (leave empty for sprite-only)")]
    public string promptText = "";

    [Tooltip("Optional sprite to display (e.g., key icon)")]
    public Sprite promptSprite;
    
    [Tooltip("Text after sprite (e.g., 'to attack')")]
    public string textAfterSprite = "";
    
    [Header("Text Styling")]
    [Tooltip("Font asset for text")]
    public TMP_FontAsset font;
    
    [Tooltip("Font size for prompt text")]
    public float fontSize = 32f;
    
    [Tooltip("Text color")]
    public Color textColor = Color.white;
    
    [Tooltip("Enable text outline")]
    public bool enableOutline = true;
    
    [Tooltip("Outline color")]
    public Color outlineColor = Color.black;
    
    [Tooltip("Outline thickness")]
    public float outlineThickness = 0.2f;
    
    [Header("Sprite Styling")]
    [Tooltip("Enable sprite outline")]
    public bool enableSpriteOutline = true;
    
    [Tooltip("Sprite outline color")]
    public Color spriteOutlineColor = Color.black;
    
    [Tooltip("Sprite outline distance (pixels)")]
    public Vector2 spriteOutlineDistance = new Vector2(2f, -2f);

    [Header("UI References")]
    [Tooltip("The UI Canvas that contains the prompt")]
    public Canvas promptCanvas;
    
    [Tooltip("Text component for prompt text")]
    public TextMeshProUGUI promptTextComponent;

    [Tooltip("Image component for sprite display")]
    public Image promptImageComponent;
    
    [Tooltip("Text component after sprite")]
    public TextMeshProUGUI textAfterSpriteComponent;

    [Header("Position")]
    [Tooltip("Show prompt in world space (follows object) or screen space (fixed UI position)")]
    public bool worldSpacePrompt = false;

    [Tooltip("Offset above the object (only used in world space mode)")]
    public Vector3 worldOffset = new Vector3(0, 2f, 0);
    
    [Header("Animation")]
    [Tooltip("Enable fade in/out animation")]
    public bool enableFade = true;
    
    [Tooltip("Fade animation speed")]
    public float fadeSpeed = 5f;
    
    [Header("Target Monitoring")]
    [Tooltip("Monitor sprite renderers - hide prompt when all are disabled")]
    public bool monitorSpriteRenderers = false;
    
    [Tooltip("Monitor specific component - hide prompt when component is disabled")]
    public MonoBehaviour monitorComponent;

    private GameObject player;
    private CanvasGroup canvasGroup;
    private bool isPlayerNearby = false;
    private bool isPromptVisible = false;
    private float currentAlpha = 0f;
    private bool isDestroying = false;

    void Start()
    {
        // Setup canvas group for fade animation
        if (promptCanvas != null)
        {
            // Fading works through the CanvasGroup alpha, so one is added to the canvas if it is
            // missing. The canvas starts transparent and inactive until the player first comes
            // near.
            canvasGroup = promptCanvas.GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                canvasGroup = promptCanvas.gameObject.AddComponent<CanvasGroup>();
            }
            canvasGroup.alpha = 0f;
            promptCanvas.gameObject.SetActive(false);
            
            // Set up UI positioning if not in world space mode
            if (!worldSpacePrompt)
            {
                // Outside world-space mode the canvas is forced to overlay the screen, which is
                // why UpdatePromptPosition only moves it when worldSpacePrompt is set.
                promptCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
            }
        }
        
        SetupPromptContent();
        // If no object with the tag exists yet, player stays null, and Update searches again every
        // frame, skipping the rest of that frame.
        player = GameObject.FindGameObjectWithTag(triggerTag);
    }

    /// <summary>
    /// Runs when inspector values change. It reapplies text, font, colors and sprite only in play
    /// mode with a canvas set, so edits show live.
    /// </summary>
    void OnValidate()
    {
        // Update appearance in editor when values change
        if (Application.isPlaying && promptCanvas != null)
        {
            SetupPromptContent();
        }
    }

    void Update()
    {
        if (this == null || gameObject == null)
        {
            DestroyCanvas();
            return;
        }

        // Check if monitored targets are destroyed/disabled
        if (monitorSpriteRenderers && AreAllSpritesDisabled() && !isDestroying)
        {
            // isDestroying is never cleared. Once the targets are disabled, the prompt stops
            // reacting to the player for good and only fades out.
            isDestroying = true;
        }
        
        if (monitorComponent != null && !monitorComponent.enabled && !isDestroying)
        {
            isDestroying = true;
        }
        
        if (isDestroying)
        {
            // Fades the alpha, then destroys the canvas once it is faded out.
            FadeOutAndDestroy();
            return;
        }

        if (player == null)
        {
            player = GameObject.FindGameObjectWithTag(triggerTag);
            return;
        }

        // Check distance if not using trigger collider
        if (!useTriggerCollider)
        {
            // Vector3.Distance includes z, so a difference in depth counts toward triggerDistance
            // as well.
            float distance = Vector3.Distance(transform.position, player.transform.position);
            isPlayerNearby = distance <= triggerDistance;
        }

        // Update prompt visibility
        UpdatePromptVisibility();
        
        // Update prompt position (only in world space mode)
        UpdatePromptPosition();
    }
    
    bool AreAllSpritesDisabled()
    {
        // Check this GameObject and all children
        SpriteRenderer[] spriteRenderers = GetComponentsInChildren<SpriteRenderer>(true);
        
        // An object with no sprite renderers at all returns false, so monitorSpriteRenderers alone
        // never removes its prompt.
        if (spriteRenderers.Length == 0)
        {
            return false; // No sprites to monitor, don't auto-destroy
        }
        
        foreach (SpriteRenderer sr in spriteRenderers)
        {
            // The search includes inactive children, and only each renderer's enabled flag is
            // tested, so an enabled renderer on an inactive child still keeps the prompt alive.
            if (sr != null && sr.enabled)
            {
                return false; // Found at least one enabled sprite
            }
        }
        
        return true; // All sprites are disabled
    }

    void SetupPromptContent()
    {
        // Setup text component
        if (promptTextComponent != null)
        {
            promptTextComponent.text = promptText;
            promptTextComponent.fontSize = fontSize;
            promptTextComponent.color = textColor;
            
            if (font != null)
            {
                promptTextComponent.font = font;
            }
            
            if (enableOutline)
            {
                promptTextComponent.outlineWidth = outlineThickness;
                promptTextComponent.outlineColor = outlineColor;
            }
            
            // An empty or null promptText hides the text object, which gives a sprite-only prompt.
            // The text shown after the sprite follows the same rule.
            promptTextComponent.gameObject.SetActive(!string.IsNullOrEmpty(promptText));
        }
        
        // Setup text after sprite component
        if (textAfterSpriteComponent != null)
        {
            textAfterSpriteComponent.text = textAfterSprite;
            textAfterSpriteComponent.fontSize = fontSize;
            textAfterSpriteComponent.color = textColor;
            
            if (font != null)
            {
                textAfterSpriteComponent.font = font;
            }
            
            if (enableOutline)
            {
                textAfterSpriteComponent.outlineWidth = outlineThickness;
                textAfterSpriteComponent.outlineColor = outlineColor;
            }
            
            textAfterSpriteComponent.gameObject.SetActive(!string.IsNullOrEmpty(textAfterSprite));
        }
        
        // Setup image component
        if (promptImageComponent != null)
        {
            promptImageComponent.sprite = promptSprite;
            promptImageComponent.gameObject.SetActive(promptSprite != null);
            
            // Sprite outline
            if (promptSprite != null && enableSpriteOutline)
            {
                // The Outline component is reused if present and added only once. When there is no
                // sprite or the outline is turned off, an existing one is disabled rather than
                // removed.
                Outline outline = promptImageComponent.GetComponent<Outline>();
                if (outline == null)
                {
                    outline = promptImageComponent.gameObject.AddComponent<Outline>();
                }
                
                outline.effectColor = spriteOutlineColor;
                outline.effectDistance = spriteOutlineDistance;
                outline.enabled = true;
            }
            else
            {
                Outline outline = promptImageComponent.GetComponent<Outline>();
                if (outline != null)
                {
                    outline.enabled = false;
                }
            }
        }
    }

    void UpdatePromptVisibility()
    {
        // Showing is immediate: the canvas is activated on the first frame the player is near,
        // while hiding waits for the fade below.
        bool shouldShow = isPlayerNearby;

        // Handle prompt activation/deactivation
        if (shouldShow && !isPromptVisible)
        {
            isPromptVisible = true;
            if (promptCanvas != null)
            {
                promptCanvas.gameObject.SetActive(true);
            }
        }

        // Handle fade animation
        if (enableFade && canvasGroup != null)
        {
            float targetAlpha = shouldShow ? 1f : 0f;
            // Lerping by Time.deltaTime * fadeSpeed approaches the target geometrically and never
            // reaches it, hence the 0.01 cutoff. With fadeSpeed 5 at 60 frames per second, t is
            // about 0.083, so alpha goes 1, 0.917, 0.84 and drops under 0.01 after about 53
            // frames.
            currentAlpha = Mathf.Lerp(currentAlpha, targetAlpha, Time.deltaTime * fadeSpeed);
            canvasGroup.alpha = currentAlpha;

            // Deactivate canvas when fade is complete
            if (!shouldShow && currentAlpha < 0.01f && isPromptVisible)
            {
                isPromptVisible = false;
                if (promptCanvas != null)
                {
                    promptCanvas.gameObject.SetActive(false);
                }
            }
        }
        else if (canvasGroup != null)
        {
            // No fade, instant show/hide
            canvasGroup.alpha = shouldShow ? 1f : 0f;
            // Without fade the alpha snaps, and the canvas is deactivated on the same frame the
            // player leaves.
            if (!shouldShow && isPromptVisible)
            {
                isPromptVisible = false;
                if (promptCanvas != null)
                {
                    promptCanvas.gameObject.SetActive(false);
                }
            }
        }
    }

    void UpdatePromptPosition()
    {
        if (promptCanvas != null && worldSpacePrompt && isPromptVisible)
        {
            // Position in world space above the object
            Vector3 worldPos = transform.position + worldOffset;
            // The canvas is placed at this object's position plus worldOffset every visible frame,
            // so it follows a moving object.
            promptCanvas.transform.position = worldPos;
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // These callbacks change isPlayerNearby only in trigger mode. In distance mode, Update
        // overwrites the flag every frame anyway.
        if (useTriggerCollider && other.CompareTag(triggerTag))
        {
            isPlayerNearby = true;
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (useTriggerCollider && other.CompareTag(triggerTag))
        {
            isPlayerNearby = false;
        }
    }
    
    void OnDestroy()
    {
        // Start destruction process if fade is enabled and prompt is visible
        if (enableFade && canvasGroup != null && currentAlpha > 0.01f)
        {
            isDestroying = true;
            // Unity does not run coroutines on an object that is being destroyed, so this fade may
            // never run; the canvas then fades out and goes by its own ProximityPromptCanvas.
            if (promptCanvas.GetComponent<ProximityPromptCanvas>() == null) promptCanvas.gameObject.AddComponent<ProximityPromptCanvas>();
            StartCoroutine(FadeOutBeforeDestroy());
        }
        else
        {
            DestroyCanvas();
        }
    }
    
    System.Collections.IEnumerator FadeOutBeforeDestroy()
    {
        if (promptCanvas != null)
        {
            // The canvas is reactivated so the fade can be seen even if it had been switched off.
            promptCanvas.gameObject.SetActive(true);
        }
        
        while (currentAlpha > 0.01f)
        {
            currentAlpha = Mathf.Lerp(currentAlpha, 0f, Time.deltaTime * fadeSpeed);
            if (canvasGroup != null)
            {
                canvasGroup.alpha = currentAlpha;
            }
            // Yielding null waits one frame, so alpha falls by the same per-frame lerp used in
            // UpdatePromptVisibility.
            yield return null;
        }
        
        DestroyCanvas();
    }
    
    void FadeOutAndDestroy()
    {
        // Fade towards 0
        if (canvasGroup != null)
        {
            currentAlpha = Mathf.Lerp(currentAlpha, 0f, Time.deltaTime * fadeSpeed);
            canvasGroup.alpha = currentAlpha;
            // Once the canvas is destroyed, its CanvasGroup goes with it and compares equal to
            // null, so later calls stop fading.
            if (currentAlpha < 0.01f) DestroyCanvas();
        }
    }
    
    void DestroyCanvas()
    {
        if (promptCanvas != null)
        {
            // Only the canvas object is destroyed here. This component and its own object are left
            // as they are.
            Destroy(promptCanvas.gameObject);
        }
    }

    void OnDrawGizmosSelected()
    {
        // Draw trigger distance
        if (!useTriggerCollider)
        {
            // The cyan radius is drawn only in distance mode, where it marks triggerDistance. The
            // small white sphere marks where a world-space prompt is placed.
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireSphere(transform.position, triggerDistance);
        }

        // Draw world offset position
        Gizmos.color = Color.white;
        Gizmos.DrawWireSphere(transform.position + worldOffset, 0.2f);
    }
}
