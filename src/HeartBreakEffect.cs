/*
 * Animates one UI heart piece: it swells in scale, falls on a quadratic curve while drifting
 * sideways and spinning, fades out over the second half, then destroys its own GameObject. Nothing
 * runs until the caller sets the public tuning fields and calls Initialize, which caches the
 * components, places the piece and starts the coroutine. The object must already carry an Image,
 * since Initialize sets its sprite without a null check.
 */
using UnityEngine;
using UnityEngine.UI;

public class HeartBreakEffect : MonoBehaviour
{
    [Header("Break Animation")]
    [Tooltip("Duration of the break animation")]
    public float breakDuration = 0.8f;
    [Tooltip("How far the heart falls")]
    public float fallDistance = 50f;
    [Tooltip("Rotation speed during fall")]
    public float rotationSpeed = 180f;
    [Tooltip("Horizontal spread during fall")]
    public float spreadAmount = 20f;
    
    [Header("Effects")]
    [Tooltip("Scale punch intensity")]
    public float punchScale = 1.3f;
    
    private Image image;
    private RectTransform rectTransform;
    private CanvasGroup canvasGroup;
    private float horizontalDirection;
    
    public void Initialize(Sprite heartSprite, Vector3 position)
    {
        rectTransform = GetComponent<RectTransform>();
        image = GetComponent<Image>();
        canvasGroup = GetComponent<CanvasGroup>();
        
        if (canvasGroup == null)
        {
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
        
        image.sprite = heartSprite;
        rectTransform.position = position;
        // One random value in [-1, 1] sets both the sideways drift and the sign and share of the
        // spin, so a piece near 0 barely drifts or turns.
        horizontalDirection = Random.Range(-1f, 1f);
        
        StartCoroutine(PlayBreakAnimation());
    }
    
    System.Collections.IEnumerator PlayBreakAnimation()
    {
        Vector3 startPos = rectTransform.position;
        Vector3 startScale = rectTransform.localScale;
        Quaternion startRotation = rectTransform.rotation;
        
        float elapsed = 0f;
        
        while (elapsed < breakDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / breakDuration;
            
            // Scale punch and shrink
            float punchT = Mathf.Sin(t * Mathf.PI);
            // With punchScale 1.3 at t = 0.5 this is 1 + 0.3 * 1 * 0.5 = 1.15; it returns to 1 at
            // both ends.
            float scaleAmount = 1f + (punchScale - 1f) * punchT * (1f - t);
            rectTransform.localScale = startScale * scaleAmount;
            
            // Fall with gravity acceleration
            float accelerationCurve = t * t; // Quadratic for gravity
            Vector3 fallOffset = new Vector3(
                horizontalDirection * spreadAmount * t,
                -fallDistance * accelerationCurve,
                0
            );
            rectTransform.position = startPos + fallOffset;
            
            // Rotate during fall
            float rotation = rotationSpeed * t;
            // rotationSpeed is the total angle at t = 1, not degrees per second: 180 with
            // direction 0.5 ends at 90 degrees.
            rectTransform.rotation = startRotation * Quaternion.Euler(0, 0, rotation * horizontalDirection);
            
            // Fade out in last half
            float fadeStart = 0.5f;
            if (t > fadeStart)
            {
                // Example: t = 0.75 gives fadeT 0.5 and alpha 0.5.
                float fadeT = (t - fadeStart) / (1f - fadeStart);
                canvasGroup.alpha = 1f - fadeT;
            }
            
            yield return null;
        }
        
        Destroy(gameObject);
    }
}
