using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class WeaponBlurEffect : MonoBehaviour
{
    [Header("Blur Settings")]
    [Range(0f, 1f)]
    public float alphaMultiplier = 0.7f;
    [Range(1f, 3f)]
    public float brightnessBoost = 1.5f;

    // Component references
    private SpriteRenderer spriteRenderer;
    private MaterialPropertyBlock propertyBlock;

    void Awake()
    {
        // Cache references
        spriteRenderer = GetComponent<SpriteRenderer>();
        propertyBlock = new MaterialPropertyBlock();
    }

    void Start()
    {
        ApplyBlurEffect();
    }

    /// <summary>
    /// Multiplies the current color once at Start, so calling it again would compound. For example,
    /// alpha 1 becomes 0.7 and red 0.4 becomes 0.6.
    /// </summary>
    private void ApplyBlurEffect()
    {
        // Modify the sprite color to create blur effect
        Color color = spriteRenderer.color;
        color.a *= alphaMultiplier; // Slightly transparent
        color.r *= brightnessBoost; // Slightly brighter red
        color.g *= brightnessBoost; // Slightly brighter green
        color.b *= brightnessBoost; // Slightly brighter blue
        spriteRenderer.color = color;
    }

}
