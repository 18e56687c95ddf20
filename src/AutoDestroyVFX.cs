using UnityEngine;
using System.Collections;

/// <summary>
/// Auto-destroys VFX GameObjects after animation completes or after a fixed time.
/// Attach this to VFX prefabs that should self-destruct.
/// </summary>
public class AutoDestroyVFX : MonoBehaviour
{
    [Header("Auto Destroy Settings")]
    [Tooltip("If true, destroys after all particle systems finish")]
    public bool destroyAfterParticles = true;

    [Tooltip("If true, destroys after animation finishes")]
    public bool destroyAfterAnimation = false;

    [Tooltip("Fixed lifetime in seconds")]
    public float lifetime = 2f;

    [Tooltip("If true, uses this fixed lifetime instead")]
    public bool useFixedLifetime = false;

    [Tooltip("Additional delay before destroying")]
    public float additionalDelay = 0f;

    [Header("Fade Out Settings")]
    [Tooltip("Fade out sprite alpha before destroying")]
    public bool fadeOutBeforeDestroy = false;

    [Tooltip("Fade out duration in seconds")]
    public float fadeOutDuration = 0.3f;

    private ParticleSystem[] particleSystems;
    private Animator animator;
    private SpriteRenderer spriteRenderer;
    private float spawnTime;
    private bool isDestroying = false;

    /// <summary>
    /// Components are cached once at spawn; particle systems or renderers added later are ignored.
    /// </summary>
    private void Start()
    {
        spawnTime = Time.time;

        // Get all particle systems in this GameObject and children
        particleSystems = GetComponentsInChildren<ParticleSystem>();

        // Get animator if present
        animator = GetComponent<Animator>();

        // Get sprite renderer for fading
        spriteRenderer = GetComponent<SpriteRenderer>();

        if (useFixedLifetime)
        {
            // The fixed lifetime ignores particles and animation; Update returns early whenever it
            // is set.
            DestroyAfterDelay(lifetime + additionalDelay);
        }
    }

    private void Update()
    {
        // Once destruction is scheduled, no further checks run, so the delay is never restarted.
        if (isDestroying || useFixedLifetime) return;

        bool shouldDestroy = false;

        // Check if particles have finished
        if (destroyAfterParticles && particleSystems != null && particleSystems.Length > 0)
        {
            bool anyParticlesAlive = false;
            foreach (var ps in particleSystems)
            {
                if (ps != null && ps.IsAlive(true))
                {
                    anyParticlesAlive = true;
                    break;
                }
            }

            // If no particles are alive and we've been running for a bit, destroy
            if (!anyParticlesAlive && Time.time > spawnTime + 0.1f)
            {
                shouldDestroy = true;
            }
        }

        // Check if animation has finished
        if (destroyAfterAnimation && animator != null)
        {
            // Reads layer 0 only; a looping state passes 1 after its first cycle and so counts as
            // finished.
            bool finished = animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f &&
                           !animator.IsInTransition(0);
            if (finished)
            {
                shouldDestroy = true;
            }
        }

        if (shouldDestroy)
        {
            DestroyAfterDelay(additionalDelay);
        }
    }

    /// <summary>
    /// Destroys the GameObject after the specified delay
    /// </summary>
    private void DestroyAfterDelay(float delay)
    {
        if (isDestroying) return;
        isDestroying = true;

        // Fading needs a SpriteRenderer on this object; without one the object is just destroyed
        // after the delay.
        if (fadeOutBeforeDestroy && spriteRenderer != null)
        {
            StartCoroutine(FadeOutAndDestroy(delay));
        }
        else
        {
            Destroy(gameObject, delay);
        }
    }

    /// <summary>
    /// Fades out sprite and destroys the object
    /// </summary>
    private IEnumerator FadeOutAndDestroy(float initialDelay)
    {
        if (initialDelay > 0)
        {
            yield return new WaitForSeconds(initialDelay);
        }

        float elapsed = 0f;
        Color originalColor = spriteRenderer.color;

        // Alpha reaches zero when elapsed equals fadeOutDuration; e.g. 0.3 s at 60 fps takes about
        // 18 frames. A zero duration skips the loop and destroys at once.
        while (elapsed < fadeOutDuration)
        {
            elapsed += Time.deltaTime;
            float alpha = Mathf.Lerp(originalColor.a, 0f, elapsed / fadeOutDuration);
            spriteRenderer.color = new Color(originalColor.r, originalColor.g, originalColor.b, alpha);
            yield return null;
        }

        Destroy(gameObject);
    }
}
