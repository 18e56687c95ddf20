/*
 * Fades a prompt canvas in while a collider tagged playerTag is inside this object's trigger and
 * out when it leaves. The trigger callbacks only flip playerInTrigger, and Update eases a
 * CanvasGroup's alpha toward 1 or 0 each frame.
 */
using UnityEngine;

public class TriggerPrompt : MonoBehaviour
{
    [Header("UI References")]
    public Canvas promptCanvas;

    [Header("Trigger Settings")]
    [Tooltip("Tag to check for player collision")]
    public string playerTag = "Player";

    [Header("Fade Settings")]
    public bool enableFade = true;
    public float fadeSpeed = 2f;

    private CanvasGroup canvasGroup;
    private bool playerInTrigger = false;
    private float currentAlpha = 0f;

    private void Start()
    {
        SetupCanvasGroup();
    }

    /// <summary>
    /// Adds a CanvasGroup if the canvas lacks one and starts it hidden; without a canvas,
    /// canvasGroup stays null and Update does nothing.
    /// </summary>
    private void SetupCanvasGroup()
    {
        if (promptCanvas != null)
        {
            canvasGroup = promptCanvas.GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                canvasGroup = promptCanvas.gameObject.AddComponent<CanvasGroup>();
            }
            canvasGroup.alpha = 0f;
            currentAlpha = 0f;
        }
    }

    /// <summary>
    /// Running setup again on inspector edits during play resets alpha to 0, so a visible prompt
    /// blinks out and fades back in.
    /// </summary>
    private void OnValidate()
    {
        if (Application.isPlaying && promptCanvas != null)
        {
            SetupCanvasGroup();
        }
    }

    private void Update()
    {
        if (canvasGroup == null) return;

        float targetAlpha = playerInTrigger ? 1f : 0f;

        if (enableFade)
        {
            // Lerping toward the target eases out: at fadeSpeed 2 and 60 fps each frame covers
            // about 3.3 percent of the remaining gap, so alpha approaches 1 or 0 without landing
            // on it exactly.
            currentAlpha = Mathf.Lerp(currentAlpha, targetAlpha, Time.deltaTime * fadeSpeed);
        }
        else
        {
            currentAlpha = targetAlpha;
        }

        canvasGroup.alpha = currentAlpha;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag(playerTag))
        {
            playerInTrigger = true;
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.CompareTag(playerTag))
        {
            playerInTrigger = false;
        }
    }
}
