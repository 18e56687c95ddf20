/*
 * Fades the eye image of the soul gauge in and out according to how full the player's soul is. It
 * listens for PlayerHealth's soul-change event and maps the fill fraction to a target alpha
 * between two thresholds. Update then eases a CanvasGroup's alpha toward that target, unless
 * smooth fade is off, in which case the event handler sets it at once. Start subscribes and
 * OnDestroy unsubscribes.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controls the appearance and position of the eyes in the soul gauge based on fill percentage
/// </summary>
public class SoulGaugeEyes : MonoBehaviour
{
    [Header("References")]
    [Tooltip("The PlayerHealth component to track")]
    public PlayerHealth playerHealth;
    
    [Tooltip("The Image component for the eyes sprite")]
    public Image eyesImage;
    
    [Tooltip("The RectTransform of the soul gauge fill")]
    public RectTransform soulFillRect;
    
    [Header("Settings")]
    [Tooltip("At what fill percentage (0-1) do eyes start appearing?")]
    public float eyesStartThreshold = 0.6f;
    
    [Tooltip("At what fill percentage are eyes fully visible?")]
    public float eyesFullThreshold = 0.8f;
    
    [Tooltip("Smooth fade transition")]
    public bool smoothFade = true;
    
    [Tooltip("Fade speed")]
    public float fadeSpeed = 5f;

    /// <summary>
    /// The alpha last written to the CanvasGroup. It starts at 0 to match the hidden state set in
    /// Start.
    /// </summary>
    private float currentAlpha = 0f;
    private float targetAlpha = 0f;
    /// <summary>
    /// Alpha is set on a CanvasGroup on the eye image. The group is added in Start if the image
    /// lacks one.
    /// </summary>
    private CanvasGroup eyesCanvasGroup;

    void Start()
    {
        if (playerHealth == null)
        {
            playerHealth = FindFirstObjectByType<PlayerHealth>();
        }

        if (eyesImage != null)
        {
            // Add CanvasGroup if not present (for fading)
            eyesCanvasGroup = eyesImage.GetComponent<CanvasGroup>();
            if (eyesCanvasGroup == null)
            {
                eyesCanvasGroup = eyesImage.gameObject.AddComponent<CanvasGroup>();
            }
            
            // Start with eyes hidden
            eyesCanvasGroup.alpha = 0f;
        }

        // Subscribe to soul changes
        if (playerHealth != null)
        {
            playerHealth.OnSoulChanged.AddListener(UpdateEyesVisibility);
            // Applies the soul level once straight away, since the event fires only on later
            // changes.
            UpdateEyesVisibility(playerHealth.CurrentSoul, playerHealth.maxSoul);
        }
    }

    void OnDestroy()
    {
        if (playerHealth != null)
        {
            playerHealth.OnSoulChanged.RemoveListener(UpdateEyesVisibility);
        }
    }

    void UpdateEyesVisibility(int currentSoul, int maxSoul)
    {
        // A maxSoul of zero gives 0 and hides the eyes instead of dividing by zero.
        float fillPercentage = maxSoul > 0 ? (float)currentSoul / maxSoul : 0f;
        
        // Calculate target alpha based on thresholds
        if (fillPercentage < eyesStartThreshold)
        {
            targetAlpha = 0f;
        }
        else if (fillPercentage >= eyesFullThreshold)
        {
            targetAlpha = 1f;
        }
        else
        {
            // Linear interpolation between thresholds
            float range = eyesFullThreshold - eyesStartThreshold;
            float normalized = (fillPercentage - eyesStartThreshold) / range;
            targetAlpha = Mathf.Clamp01(normalized);
        }

        // Instant update if smooth fade is disabled
        if (!smoothFade)
        {
            currentAlpha = targetAlpha;
            if (eyesCanvasGroup != null)
            {
                eyesCanvasGroup.alpha = currentAlpha;
            }
        }
    }

    void Update()
    {
        // Smooth fade transition
        if (smoothFade && Mathf.Abs(currentAlpha - targetAlpha) > 0.01f)
        {
            currentAlpha = Mathf.Lerp(currentAlpha, targetAlpha, Time.deltaTime * fadeSpeed);
            if (eyesCanvasGroup != null)
            {
                eyesCanvasGroup.alpha = currentAlpha;
            }
        }
    }
}
