/*
 * Makes a platform collapse after the player touches it. The first player collision starts
 * CollapseSequence, which waits, tints the sprite and jitters it around the position captured in
 * Awake. It then disables the BoxCollider2D and moves the platform down at fallSpeed until it is
 * below y -100, then destroys the GameObject. Together, isShaking and hasCollapsed keep the
 * sequence from starting more than once.
 */
using UnityEngine;

public class CollapsingFloor : MonoBehaviour
{
    [Header("Collapse Settings")]
    [Tooltip("Time before floor starts shaking")]
    public float delayBeforeShake = 0.5f;
    
    [Tooltip("How long the floor shakes before collapsing")]
    public float shakeDuration = 1.5f;
    
    [Tooltip("Shake intensity")]
    public float shakeAmount = 0.1f;
    
    [Tooltip("How fast the floor falls")]
    public float fallSpeed = 15f;
    
    [Header("Visual Feedback")]
    [Tooltip("Color when shaking")]
    public Color shakeColor = new Color(0.3f, 0.3f, 0.3f);
    
    private bool hasCollapsed = false;
    private bool isShaking = false;
    /// <summary>
    /// Captured once in Awake; every shake offset and the reset before falling are relative to it.
    /// </summary>
    private Vector3 originalPosition;
    private Color originalColor;
    private SpriteRenderer spriteRenderer;
    private BoxCollider2D boxCollider;
    
    void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        boxCollider = GetComponent<BoxCollider2D>();
        originalPosition = transform.position;
        
        if (spriteRenderer != null)
        {
            originalColor = spriteRenderer.color;
        }
    }
    
    void OnCollisionEnter2D(Collision2D collision)
    {
        if (hasCollapsed || isShaking)
            return;
        
        // Check if player is landing on top
        if (collision.gameObject.CompareTag("Player"))
        {
            StartCoroutine(CollapseSequence());
        }
    }
    
    System.Collections.IEnumerator CollapseSequence()
    {
        // Set before the first yield so that collisions during the delay do not start a second
        // coroutine.
        isShaking = true;
        
        // Wait before shaking
        yield return new UnityEngine.WaitForSeconds(delayBeforeShake);
        
        // Change color to indicate weakness
        if (spriteRenderer != null)
        {
            spriteRenderer.color = shakeColor;
        }
        
        // Shake for duration
        float elapsed = 0f;
        while (elapsed < shakeDuration)
        {
            // Apply shake
            float offsetX = Random.Range(-shakeAmount, shakeAmount);
            float offsetY = Random.Range(-shakeAmount, shakeAmount);
            // Each frame takes a fresh offset from the original position, so the shake never
            // drifts away.
            transform.position = originalPosition + new Vector3(offsetX, offsetY, 0);
            
            // Accumulating deltaTime makes shakeDuration a span in seconds regardless of frame
            // rate.
            elapsed += Time.deltaTime;
            yield return null;
        }
        
        // Reset position before falling
        transform.position = originalPosition;
        
        // Collapse!
        hasCollapsed = true;
        isShaking = false;
        
        // Disable collider so player can't land on it
        if (boxCollider != null)
        {
            // Once the collider is off, the player drops through while the platform falls.
            boxCollider.enabled = false;
        }
        
        // Fall down
        while (transform.position.y > -100f) // Destroy when far below
        {
            transform.position += Vector3.down * fallSpeed * Time.deltaTime;
            yield return null;
        }
        
        Destroy(gameObject);
    }
}
