using UnityEngine;

/// <summary>
/// Simple script to auto-destroy this canvas if parent object is destroyed.
/// </summary>
public class ProximityPromptCanvas : MonoBehaviour
{
    [Tooltip("The GameObject to monitor (e.g., VineDoor)")]
    public GameObject parentObject;
    
    [Tooltip("Enable fade out when parent is destroyed")]
    public bool fadeOnDestroy = true;
    
    [Tooltip("Fade speed")]
    public float fadeSpeed = 5f;

    private CanvasGroup canvasGroup;
    private float currentAlpha = 1f;
    private bool isFading = false;

    void Start()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        if (canvasGroup == null)
        {
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
    }

    void Update()
    {
        // Check if parent is destroyed
        if (parentObject == null && !isFading && fadeOnDestroy)
        {
            isFading = true;
            // Ensure canvas is active so it can fade
            gameObject.SetActive(true);
        }

        // Fade out animation
        if (isFading)
        {
            currentAlpha = Mathf.Lerp(currentAlpha, 0f, Time.deltaTime * fadeSpeed);
            if (canvasGroup != null)
            {
                canvasGroup.alpha = currentAlpha;
            }

            // Lerp only approaches 0, so this threshold is what ends the fade and destroys the
            // canvas.
            if (currentAlpha < 0.01f)
            {
                Destroy(gameObject);
            }
        }
    }
}
