/*
 * Shows a boss name as a UI title that fades in, holds, fades out and then hides its own
 * GameObject. Awake makes sure a CanvasGroup exists, starts it fully transparent and applies the
 * title and font size to the text. ShowTitle restarts the sequence from the beginning each time it
 * is called.
 */
using UnityEngine;
using TMPro;
using System.Collections;

public class BossTitleCard : MonoBehaviour
{
    [Header("Title Settings")]
    [Tooltip("The boss title to display")]
    public string bossTitle = "Guardian Husk";
    
    [Header("Animation Settings")]
    [Tooltip("Duration of fade in")]
    [Range(0.1f, 2f)]
    public float fadeInDuration = 0.5f;
    
    [Tooltip("Duration to stay visible at full opacity")]
    [Range(0.1f, 3f)]
    public float holdDuration = 1.0f;
    
    [Tooltip("Duration of fade out")]
    [Range(0.1f, 2f)]
    public float fadeOutDuration = 0.5f;
    
    [Tooltip("Font size for the title")]
    [Range(30f, 200f)]
    public float fontSize = 100f;

    [Header("UI References")]
    [Tooltip("TextMeshPro component for the title")]
    public TextMeshProUGUI titleText;
    
    /// <summary>
    /// Fading is done on the group's alpha, so every UI element under this object fades together.
    /// </summary>
    private CanvasGroup canvasGroup;
    private Coroutine displayCoroutine;
    
    void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        if (canvasGroup == null)
        {
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
        
        if (titleText != null)
        {
            titleText.fontSize = fontSize;
            titleText.text = bossTitle;
        }
        
        canvasGroup.alpha = 0f;
    }
    
    public void ShowTitle()
    {
        Debug.Log("BossTitleCard: ShowTitle() called");
        
        // Unity cannot start a coroutine on an inactive GameObject, so the object is activated
        // before StartCoroutine.
        if (!gameObject.activeInHierarchy)
        {
            Debug.Log("BossTitleCard: GameObject was inactive, activating now");
            gameObject.SetActive(true);
        }
        
        // Stops any sequence already running, so a second call restarts from transparent rather
        // than running two fades against the same alpha.
        if (displayCoroutine != null)
        {
            StopCoroutine(displayCoroutine);
        }
        
        Debug.Log($"BossTitleCard: Starting fade sequence. Text: '{bossTitle}'");
        displayCoroutine = StartCoroutine(DisplayTitleSequence());
    }
    
    /// <summary>
    /// With the default durations the card takes about 0.5 seconds to fade in, holds for 1 second,
    /// fades out over 0.5 seconds and then deactivates, about 2 seconds in all.
    /// </summary>
    IEnumerator DisplayTitleSequence()
    {
        gameObject.SetActive(true);
        Debug.Log($"BossTitleCard: Fading in over {fadeInDuration}s");
        
        float elapsed = 0f;
        while (elapsed < fadeInDuration)
        {
            elapsed += Time.deltaTime;
            canvasGroup.alpha = Mathf.Lerp(0f, 1f, elapsed / fadeInDuration);
            yield return null;
        }
        
        // The loop can stop just short of 1, so the alpha is set exactly here. The fade-out does
        // the same with 0.
        canvasGroup.alpha = 1f;
        Debug.Log($"BossTitleCard: Fully visible, holding for {holdDuration}s");
        
        yield return new WaitForSeconds(holdDuration);
        
        Debug.Log($"BossTitleCard: Fading out over {fadeOutDuration}s");
        elapsed = 0f;
        while (elapsed < fadeOutDuration)
        {
            elapsed += Time.deltaTime;
            canvasGroup.alpha = Mathf.Lerp(1f, 0f, elapsed / fadeOutDuration);
            yield return null;
        }
        
        canvasGroup.alpha = 0f;
        Debug.Log("BossTitleCard: Fade complete, hiding");
        // Deactivating hides the card until ShowTitle activates it again.
        gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Changes the text immediately, even while the card is showing. The font size is not
    /// reapplied.
    /// </summary>
    public void UpdateTitle(string newTitle)
    {
        bossTitle = newTitle;
        if (titleText != null)
        {
            titleText.text = bossTitle;
        }
    }
}
