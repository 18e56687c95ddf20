/*
 * Makes a sprite flash while the PlayerHealth above it reports IsInvincible, and puts the normal
 * look back when invincibility ends or the component is disabled. Awake caches the health, the
 * renderer, the renderer's material instance and its starting color. Update then checks
 * invincibility every frame and either blinks the renderer or pulls the color toward black.
 * OnDisable restores the sprite and OnDestroy frees the material instance.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class InvincibilityFlash : MonoBehaviour
{
    [Header("Flash Settings")]
    [Tooltip("Target sprite renderer to flash")]
    public SpriteRenderer spriteRenderer;
    
    [Tooltip("Flash frequency (flashes per second)")]
    public float flashSpeed = 8f;
    
    [Tooltip("Flash method: Toggle (blink on/off) or Fade (fade to black)")]
    public FlashMode flashMode = FlashMode.Fade;
    
    public enum FlashMode
    {
        Toggle,
        Fade
    }
    
    private PlayerHealth playerHealth;
    private Material spriteMaterial;
    private Color originalColor;
    private bool isFlashing = false;
    /// <summary>
    /// Caching the shader property id once avoids a string lookup on every SetColor call.
    /// </summary>
    private static readonly int ColorPropertyID = Shader.PropertyToID("_Color");
    
    void Awake()
    {
        // GetComponentInParent also checks this object itself before it walks up to the parents.
        playerHealth = GetComponentInParent<PlayerHealth>();
        
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }
        
        // With no renderer the material stays null, so Update returns early on every frame and no
        // flashing ever happens.
        if (spriteRenderer != null)
        {
            // Get the material instance
            spriteMaterial = spriteRenderer.material;
            // Cache the original color
            originalColor = spriteMaterial.GetColor(ColorPropertyID);
        }
    }
    
    void Update()
    {
        if (playerHealth == null || spriteRenderer == null || spriteMaterial == null)
            return;
        
        if (playerHealth.IsInvincible)
        {
            if (!isFlashing)
            {
                isFlashing = true;
            }
            
            // PingPong is a triangle wave. At flashSpeed 8 it rises from 0 to 1 in 0.125 s and
            // falls back in another 0.125 s. In Toggle mode the renderer is therefore shown for
            // about half of each 0.25 s cycle.
            if (flashMode == FlashMode.Toggle)
            {
                // Toggle sprite renderer on/off (blink effect)
                float flashValue = Mathf.PingPong(Time.time * flashSpeed, 1f);
                spriteRenderer.enabled = flashValue > 0.5f;
            }
            else // FlashMode.Fade
            {
                // Fade to black using shader color property
                float flashValue = Mathf.PingPong(Time.time * flashSpeed, 1f);
                // At flashValue 0 this is the cached color, at 1 it is pure black, and at 0.5 it
                // is halfway between them.
                Color fadedColor = Color.Lerp(originalColor, Color.black, flashValue);
                spriteMaterial.SetColor(ColorPropertyID, fadedColor);
            }
        }
        else
        {
            // Because of the isFlashing flag, the restore runs once when invincibility ends rather
            // than on every frame after it.
            if (isFlashing)
            {
                // Restore normal state
                spriteRenderer.enabled = true;
                spriteMaterial.SetColor(ColorPropertyID, originalColor);
                isFlashing = false;
            }
        }
    }
    
    /// <summary>
    /// Both the renderer and the color are reset whatever the mode, so disabling mid-flash cannot
    /// leave the sprite hidden or darkened.
    /// </summary>
    void OnDisable()
    {
        if (spriteRenderer != null)
        {
            spriteRenderer.enabled = true;
        }
        
        if (spriteMaterial != null)
        {
            spriteMaterial.SetColor(ColorPropertyID, originalColor);
        }
    }
    
    /// <summary>
    /// The material instance that reading the renderer's material made goes with this object.
    /// </summary>
    void OnDestroy()
    {
        if (spriteMaterial != null)
        {
            Destroy(spriteMaterial);
        }
    }
}
