using UnityEngine;

/// <summary>
/// Pulses the intro heal prompt's CanvasGroup alpha while enabled. IntroSequence owns the alpha
/// during its own fades and disables this component for them, then enables it once the prompt is
/// fully shown; each pulse starts from full alpha so there is no jump when it is switched on.
/// </summary>
public class IntroHealPrompt : MonoBehaviour
{
    [Header("Pulse Settings")]
    [Tooltip("Full pulses per second")]
    public float pulseSpeed = 1f;

    [Range(0f, 1f)]
    [Tooltip("Lowest alpha of the pulse")]
    public float minAlpha = 0.4f;

    [Range(0f, 1f)]
    [Tooltip("Highest alpha of the pulse")]
    public float maxAlpha = 1f;

    private CanvasGroup canvasGroup;
    private float pulseTime;

    void OnEnable()
    {
        pulseTime = 0f;
    }

    void Update()
    {
        if (canvasGroup == null)
        {
            // IntroSequence adds the CanvasGroup when it first shows the prompt, so it is looked
            // up here rather than cached in Awake.
            canvasGroup = GetComponent<CanvasGroup>();
            if (canvasGroup == null) return;
        }

        pulseTime += Time.deltaTime;
        // Cosine starts at its top: t is 1 at pulseTime 0, 0 half a pulse later.
        float t = (Mathf.Cos(pulseTime * pulseSpeed * 2f * Mathf.PI) + 1f) * 0.5f;
        canvasGroup.alpha = Mathf.Lerp(minAlpha, maxAlpha, t);
    }
}
