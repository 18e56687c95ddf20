using UnityEngine;
using System.Collections;

/// <summary>
/// Fades an effect out and destroys it. HealingVFX adds it to the heal effect when healing stops,
/// sets fadeOutDuration and calls StartFadeOut.
/// </summary>
public class VFXFadeOut : MonoBehaviour
{
    [Tooltip("Seconds from full to invisible before the object is destroyed")]
    public float fadeOutDuration = 0.5f;

    /// <summary>
    /// Particle materials are faded through this colour property.
    /// </summary>
    private static readonly int ColorPropertyID = Shader.PropertyToID("_Color");

    private bool isFading;

    /// <summary>
    /// Stops all particle emission, then lowers the alpha of every SpriteRenderer and particle
    /// renderer under this object to zero over fadeOutDuration and destroys the object. Calling it
    /// again while fading does nothing.
    /// </summary>
    public void StartFadeOut()
    {
        if (isFading) return;
        isFading = true;
        StartCoroutine(FadeOutAndDestroy());
    }

    private IEnumerator FadeOutAndDestroy()
    {
        SpriteRenderer[] sprites = GetComponentsInChildren<SpriteRenderer>();
        Color[] spriteColors = new Color[sprites.Length];
        for (int i = 0; i < sprites.Length; i++)
        {
            spriteColors[i] = sprites[i].color;
        }

        ParticleSystem[] particleSystems = GetComponentsInChildren<ParticleSystem>();
        Material[] particleMaterials = new Material[particleSystems.Length];
        Color[] particleColors = new Color[particleSystems.Length];
        for (int i = 0; i < particleSystems.Length; i++)
        {
            // Live particles stay and fade with their material; no new ones are born.
            particleSystems[i].Stop(true, ParticleSystemStopBehavior.StopEmitting);

            ParticleSystemRenderer psr = particleSystems[i].GetComponent<ParticleSystemRenderer>();
            if (psr != null && psr.material != null)
            {
                // Reading .material gives this renderer its own instance, so the prefab's shared
                // material is left untouched.
                particleMaterials[i] = psr.material;
                particleColors[i] = particleMaterials[i].GetColor(ColorPropertyID);
            }
        }

        float elapsed = 0f;
        while (elapsed < fadeOutDuration)
        {
            elapsed += Time.deltaTime;
            float fade = 1f - Mathf.Clamp01(elapsed / fadeOutDuration);

            for (int i = 0; i < sprites.Length; i++)
            {
                if (sprites[i] != null)
                {
                    Color c = spriteColors[i];
                    sprites[i].color = new Color(c.r, c.g, c.b, c.a * fade);
                }
            }

            for (int i = 0; i < particleMaterials.Length; i++)
            {
                if (particleMaterials[i] != null)
                {
                    Color c = particleColors[i];
                    particleMaterials[i].SetColor(ColorPropertyID, new Color(c.r, c.g, c.b, c.a * fade));
                }
            }

            yield return null;
        }

        Destroy(gameObject);
    }
}
