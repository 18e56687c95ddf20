/*
 * Throws a physics fragment off with a random impulse and spin, then fades it out and destroys it.
 * Awake caches the body, the renderer and the starting color. Start applies the launch. Update
 * waits for fadeDelay, then fades the alpha over fadeDuration. With the defaults, a fragment lives
 * about 1.5 seconds.
 */
using UnityEngine;

public class VineFragment : MonoBehaviour
{
    [Header("Physics")]
    public float minForce = 2f;
    public float maxForce = 5f;
    public float minTorque = 50f;
    public float maxTorque = 200f;
    public float gravity = 1f;
    
    [Header("Fade")]
    public float fadeDelay = 0.5f;
    public float fadeDuration = 1f;
    
    private Rigidbody2D rb;
    private SpriteRenderer spriteRenderer;
    private float fadeTimer;
    private bool isFading;
    private Color originalColor;
    private Vector2 launchDirection;

    void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            originalColor = spriteRenderer.color;
        }
    }
    
    /// <summary>
    /// Only takes effect if called before Start runs, for example right after instantiation. A zero
    /// direction falls back to a random upward launch.
    /// </summary>
    public void Initialize(Vector2 direction)
    {
        launchDirection = direction;
    }

    void Start()
    {
        if (rb != null)
        {
            rb.gravityScale = gravity;
            
            Vector2 randomDir;
            // Adding noise of up to 0.3 to a unit direction such as (1,0) tilts it only slightly
            // before normalizing.
            if (launchDirection != Vector2.zero)
            {
                // Use provided direction with slight randomization
                randomDir = (launchDirection + Random.insideUnitCircle * 0.3f).normalized;
            }
            else
            {
                // Random upward direction
                randomDir = new Vector2(
                    Random.Range(-1f, 1f),
                    Random.Range(0.5f, 1f)
                ).normalized;
            }
            
            // Impulse gives an instant velocity change of force divided by mass.
            float force = Random.Range(minForce, maxForce);
            rb.AddForce(randomDir * force, ForceMode2D.Impulse);
            
            // Random rotation
            float torque = Random.Range(minTorque, maxTorque) * (Random.value > 0.5f ? 1 : -1);
            rb.AddTorque(torque);
        }
    }

    void Update()
    {
        if (!isFading)
        {
            fadeTimer += Time.deltaTime;
            // The timer restarts at zero so the fade phase measures its own duration.
            if (fadeTimer >= fadeDelay)
            {
                isFading = true;
                fadeTimer = 0f;
            }
        }
        else
        {
            fadeTimer += Time.deltaTime;
            // For example, with fadeDuration 1 and a timer of 0.25, alpha is 0.75. This replaces
            // the sprite's original alpha rather than scaling it.
            float alpha = 1f - Mathf.Clamp01(fadeTimer / fadeDuration);
            
            if (spriteRenderer != null)
            {
                Color newColor = originalColor;
                newColor.a = alpha;
                spriteRenderer.color = newColor;
            }
            
            if (fadeTimer >= fadeDuration)
            {
                Destroy(gameObject);
            }
        }
    }
}
