using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Drives a radial blur shader's strength for the intro. StartBlurSequence (from IntroSequence)
/// raises the strength from 0 to maxStrength over the first peakFraction of duration, then lets it
/// settle to settleStrength by the end. The material is blurMaterial, or else an instance of the
/// material on this object's Renderer or UI Image.
/// </summary>
public class RadialBlurEffect : MonoBehaviour
{
    [Header("Material")]
    [Tooltip("Blur material; if empty, the Renderer's or Image's material on this object is used")]
    public Material blurMaterial;
    [Tooltip("Float property of the blur shader that sets the strength")]
    public string strengthProperty = "_BlurStrength";

    [Header("Sequence")]
    [Tooltip("Total length of the rise and settle in seconds")]
    public float duration = 3f;
    [Range(0.01f, 1f)]
    [Tooltip("Part of the duration spent rising to the peak")]
    public float peakFraction = 0.3f;
    public float maxStrength = 1f;
    [Tooltip("Strength held after the sequence ends")]
    public float settleStrength = 0f;

    private Coroutine blurCoroutine;

    void Awake()
    {
        if (blurMaterial != null) return;

        Renderer targetRenderer = GetComponent<Renderer>();
        if (targetRenderer != null)
        {
            // Reading .material gives this renderer its own instance.
            blurMaterial = targetRenderer.material;
            return;
        }

        Image image = GetComponent<Image>();
        if (image != null && image.material != null)
        {
            // UI graphics share their material, so a copy is assigned before it is changed.
            blurMaterial = new Material(image.material);
            image.material = blurMaterial;
        }
    }

    /// <summary>
    /// Restarts the sequence from zero strength if it is already running.
    /// </summary>
    public void StartBlurSequence()
    {
        if (blurCoroutine != null)
        {
            StopCoroutine(blurCoroutine);
        }
        blurCoroutine = StartCoroutine(BlurSequence());
    }

    private IEnumerator BlurSequence()
    {
        float peakTime = duration * peakFraction;
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float strength;
            if (elapsed < peakTime)
            {
                strength = Mathf.Lerp(0f, maxStrength, Mathf.SmoothStep(0f, 1f, elapsed / peakTime));
            }
            else
            {
                float settle = (elapsed - peakTime) / Mathf.Max(duration - peakTime, 0.0001f);
                strength = Mathf.Lerp(maxStrength, settleStrength, Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(settle)));
            }
            SetStrength(strength);
            yield return null;
        }

        SetStrength(settleStrength);
        blurCoroutine = null;
    }

    private void SetStrength(float strength)
    {
        if (blurMaterial != null)
        {
            blurMaterial.SetFloat(strengthProperty, strength);
        }
    }
}
