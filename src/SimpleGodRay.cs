using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Crea un efecto de rayo de luz (god ray) usando un sprite simple
/// </summary>
public class SimpleGodRay : MonoBehaviour
{
    [Header("Ray Settings")]
    public float rayWidth = 2f;
    public float rayLength = 8f;
    public Color rayColor = new Color(1f, 1f, 0.9f, 0.3f);
    
    [Header("Sorting")]
    public string sortingLayerName = "+10";
    public int sortingOrder = -5;
    
    [Header("Animation")]
    public float flickerSpeed = 0.5f;
    public float flickerAmount = 0.2f;

    private SpriteRenderer spriteRenderer;
    private Sprite raySprite;
    private float baseAlpha;

    void Start()
    {
        CreateGodRaySprite();
    }

    /// <summary>
    /// Builds the ray at runtime as a child quad; nothing is needed in the scene beyond this
    /// component.
    /// </summary>
    void CreateGodRaySprite()
    {
        // Create child object for the ray
        GameObject rayObj = new GameObject("Ray Quad");
        rayObj.transform.SetParent(transform);
        rayObj.transform.localPosition = Vector3.zero;
        rayObj.transform.localRotation = Quaternion.identity;
        
        // Add sprite renderer
        spriteRenderer = rayObj.AddComponent<SpriteRenderer>();
        
        // Create a simple gradient sprite
        spriteRenderer.sprite = raySprite = CreateGradientSprite();
        spriteRenderer.color = rayColor;
        spriteRenderer.sortingLayerName = sortingLayerName;
        spriteRenderer.sortingOrder = sortingOrder;
        
        // Scale to make it a ray
        rayObj.transform.localScale = new Vector3(rayWidth, rayLength, 1f);
        
        // Flicker swings around this alpha; later changes to rayColor.a are not picked up.
        baseAlpha = rayColor.a;
    }

    Sprite CreateGradientSprite()
    {
        int width = 64;
        int height = 64;
        Texture2D texture = new Texture2D(width, height);
        
        // Create gradient from top to bottom and fade at edges
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                // Alpha 1 at the centre column, falling to 0 at the left edge; x=16 of 64 gives
                // 0.5.
                float horizontalFade = 1f - Mathf.Abs((x / (float)width) - 0.5f) * 2f; // Fade at sides
                // Row 0 is transparent and the top row nearly opaque, so the ray fades toward its
                // base.
                float verticalFade = y / (float)height; // Fade toward bottom
                float alpha = horizontalFade * verticalFade;
                
                Color pixel = new Color(1f, 1f, 1f, alpha);
                texture.SetPixel(x, y, pixel);
            }
        }
        
        texture.Apply();
        texture.filterMode = FilterMode.Bilinear;
        
        // Pivot at bottom centre, so the object's position is the faint end and scaling grows the
        // ray upward.
        return Sprite.Create(texture, new Rect(0, 0, width, height), new Vector2(0.5f, 0f));
    }

    void Update()
    {
        if (spriteRenderer != null)
        {
            // Flicker effect
            float flicker = Mathf.PerlinNoise(Time.time * flickerSpeed, 0);
            // Perlin noise lies roughly in 0 to 1, so alpha moves about half of flickerAmount
            // either way: 0.3 plus or minus 0.1 with defaults.
            float currentAlpha = baseAlpha + (flicker - 0.5f) * flickerAmount;
            
            Color c = rayColor;
            c.a = Mathf.Clamp01(currentAlpha);
            spriteRenderer.color = c;
        }
    }

    void OnDestroy()
    {
        // The texture and sprite made at runtime are not freed with the object, so they go here.
        if (raySprite != null) { Destroy(raySprite.texture); Destroy(raySprite); }
    }
}
