using UnityEngine;

/// <summary>
/// Hides a spawned effect (SetActive(false)) once all its particle systems have died out and all
/// its animators have played their current state to the end. HitReaction adds it to hit and death
/// effects when their freeze frame ends, so the effect is hidden instead of destroyed.
/// </summary>
public class VFXAutoHide : MonoBehaviour
{
    [Tooltip("Seconds before the first check, so particles started this frame count as alive")]
    public float minLifetime = 0.1f;

    [Tooltip("Hide after this many seconds even if something is still playing (looping effects)")]
    public float maxLifetime = 5f;

    private ParticleSystem[] particleSystems;
    private Animator[] animators;
    private float timer;

    void Start()
    {
        particleSystems = GetComponentsInChildren<ParticleSystem>();
        animators = GetComponentsInChildren<Animator>();
    }

    /// <summary>
    /// The timer restarts whenever the effect is shown again.
    /// </summary>
    void OnEnable()
    {
        timer = 0f;
    }

    void Update()
    {
        timer += Time.deltaTime;
        if (timer < minLifetime)
        {
            return;
        }

        if (timer >= maxLifetime || (ParticlesFinished() && AnimationsFinished()))
        {
            gameObject.SetActive(false);
        }
    }

    private bool ParticlesFinished()
    {
        foreach (ParticleSystem ps in particleSystems)
        {
            if (ps != null && ps.IsAlive(true))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Layer 0 only; an animator without a controller, or disabled, plays nothing and counts as
    /// finished. A looping state passes 1 after its first cycle and so counts as finished too.
    /// </summary>
    private bool AnimationsFinished()
    {
        foreach (Animator anim in animators)
        {
            if (anim == null || !anim.enabled || anim.runtimeAnimatorController == null)
            {
                continue;
            }

            if (anim.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f || anim.IsInTransition(0))
            {
                return false;
            }
        }
        return true;
    }
}
