using UnityEngine;

/// <summary>
/// Removes a one-shot effect once its particles are gone, or after a time limit as a fallback.
/// </summary>
public class ParticleAutoDestroy : MonoBehaviour
{
    private ParticleSystem ps;
    private float maxLifetime;
    private float timer;

    void Start()
    {
        ps = GetComponent<ParticleSystem>();
        if (ps != null)
        {
            // Only the constant start lifetime is read, so curve or random lifetimes may end the
            // effect before the last particles fade.
            maxLifetime = ps.main.duration + ps.main.startLifetime.constant;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Update()
    {
        if (ps == null)
        {
            Destroy(gameObject);
            return;
        }

        // Use unscaled time when game might be paused (Time.timeScale = 0)
        if (ps.main.useUnscaledTime)
        {
            // Follows the system's own time mode so the limit keeps pace with the particles while
            // the game is paused.
            timer += Time.unscaledDeltaTime;
        }
        else
        {
            timer += Time.deltaTime;
        }

        // Check if particle system has finished or if we've exceeded max lifetime
        if (!ps.IsAlive() || timer >= maxLifetime)
        {
            Destroy(gameObject);
        }
    }
}
