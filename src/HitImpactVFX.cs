/*
 * Builds a short-lived hit burst at this object's position: radiating LineRenderer strokes and
 * small circular sprites, all created in Awake as children. Each frame, Update grows every line
 * toward its target length, moves each particle along a fixed velocity, and fades both over the
 * last fadeOutDuration seconds of lineDuration. Lines use the shared elapsedTime, particles their
 * own lifetime, and both advance by the same deltaTime. Once lineDuration is reached the object
 * destroys itself, and OnDestroy frees the textures, sprites and material built at runtime. Pause
 * and Resume freeze and continue the whole animation.
 */
using UnityEngine;
using System.Collections.Generic;

public class HitImpactVFX : MonoBehaviour
{
    [Header("Line Settings")]
    [Tooltip("Number of large radiating lines")]
    public int largeLineCount = 3;
    [Tooltip("Number of small radiating lines")]
    public int smallLineCount = 6;
    [Tooltip("Length of large lines")]
    public float largeLineLength = 8f;
    [Tooltip("Length of small lines")]
    public float smallLineLength = 4f;
    [Tooltip("Width of large lines")]
    public float largeLineWidth = 0.3f;
    [Tooltip("Width of small lines")]
    public float smallLineWidth = 0.15f;
    
    [Header("Animation")]
    [Tooltip("Speed lines move outward")]
    public float lineSpeed = 12f;
    [Tooltip("How long lines last")]
    public float lineDuration = 0.5f;
    [Tooltip("Fade out duration")]
    public float fadeOutDuration = 0.3f;
    
    [Header("Particles")]
    [Tooltip("Number of circular particles")]
    public int particleCount = 8;
    [Tooltip("Particle speed")]
    public float particleSpeed = 6f;
    [Tooltip("Particle size")]
    public float particleSize = 0.2f;
    
    [Header("Color")]
    public Color lineColor = Color.white;
    public Color particleColor = Color.white;
    
    private float elapsedTime;
    private List<ImpactLine> lines = new List<ImpactLine>();
    private List<ImpactParticle> particles = new List<ImpactParticle>();
    private bool isPaused;
    
    /// <summary>
    /// Runtime state for one stroke: angle is in degrees, and currentLength grows from 0 up to
    /// targetLength.
    /// </summary>
    private class ImpactLine
    {
        public GameObject gameObject;
        public LineRenderer lineRenderer;
        public float angle;
        public float targetLength;
        public float currentLength;
        public float width;
        public float speed;
    }
    
    /// <summary>
    /// The sprite is kept so OnDestroy can reach and free its generated texture.
    /// </summary>
    private class ImpactParticle
    {
        public GameObject gameObject;
        public SpriteRenderer spriteRenderer;
        public Sprite sprite;
        public Vector2 velocity;
        public float lifetime;
    }
    
    private Material lineMaterial;
    
    void Awake()
    {
        // One material is shared by every line; its color is taken from lineColor as it is when
        // Awake runs.
        lineMaterial = new Material(Shader.Find("Sprites/Default"));
        lineMaterial.color = lineColor;
        
        // The material must exist before CreateLines, because each CreateLine assigns it.
        CreateLines();
        CreateParticles();
    }
    
    void CreateLines()
    {
        // Create large lines
        for (int i = 0; i < largeLineCount; i++)
        {
            float angle = Random.Range(0f, 360f);
            CreateLine(angle, largeLineLength, largeLineWidth, lineSpeed);
        }
        
        // Create small lines
        for (int i = 0; i < smallLineCount; i++)
        {
            float angle = Random.Range(0f, 360f);
            // Small lines grow at 0.8 times lineSpeed: with the defaults, 9.6 units per second,
            // reaching their 4-unit length after about 0.42 seconds.
            CreateLine(angle, smallLineLength, smallLineWidth, lineSpeed * 0.8f);
        }
    }
    
    void CreateLine(float angle, float length, float width, float speed)
    {
        GameObject lineObj = new GameObject("ImpactLine");
        lineObj.transform.parent = transform;
        lineObj.transform.localPosition = Vector3.zero;
        
        LineRenderer lr = lineObj.AddComponent<LineRenderer>();
        lr.material = lineMaterial;
        lr.startWidth = width;
        // The stroke tapers from full width at the centre to nothing at its tip.
        lr.endWidth = 0f;
        lr.positionCount = 2;
        lr.useWorldSpace = false;
        // Particles use sortingOrder 101, so they draw above these lines.
        lr.sortingOrder = 100;
        lr.startColor = lineColor;
        lr.endColor = lineColor;
        
        ImpactLine impactLine = new ImpactLine
        {
            gameObject = lineObj,
            lineRenderer = lr,
            angle = angle,
            targetLength = length,
            currentLength = 0f,
            width = width,
            speed = speed
        };
        
        lines.Add(impactLine);
        // Draws a zero-length line at once, so nothing shows before the first Update.
        UpdateLinePositions(impactLine);
    }
    
    void CreateParticles()
    {
        for (int i = 0; i < particleCount; i++)
        {
            GameObject particleObj = new GameObject("ImpactParticle");
            particleObj.transform.parent = transform;
            particleObj.transform.localPosition = Vector3.zero;
            
            SpriteRenderer sr = particleObj.AddComponent<SpriteRenderer>();
            // A new texture is generated per particle; OnDestroy frees it with its sprite.
            sr.sprite = CreateCircleSprite();
            sr.color = particleColor;
            sr.sortingOrder = 101;
            
            // The generated sprite is 32 pixels at 100 pixels per unit, so 0.32 units across; at
            // particleSize 0.2 a particle is 0.064 units wide.
            particleObj.transform.localScale = Vector3.one * particleSize;
            
            float angle = Random.Range(0f, 360f);
            // The angle is drawn in degrees and converted to radians for the unit direction, then
            // scaled to particleSpeed units per second.
            Vector2 velocity = new Vector2(
                Mathf.Cos(angle * Mathf.Deg2Rad),
                Mathf.Sin(angle * Mathf.Deg2Rad)
            ) * particleSpeed;
            
            ImpactParticle particle = new ImpactParticle
            {
                gameObject = particleObj,
                spriteRenderer = sr,
                sprite = sr.sprite,
                velocity = velocity,
                lifetime = 0f
            };
            
            particles.Add(particle);
        }
    }
    
    Sprite CreateCircleSprite()
    {
        int size = 32;
        Texture2D texture = new Texture2D(size, size);
        Color[] pixels = new Color[size * size];
        
        Vector2 center = new Vector2(size / 2f, size / 2f);
        float radius = size / 2f;
        
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                float dist = Vector2.Distance(new Vector2(x, y), center);
                // Alpha falls linearly from 1 at the centre to 0 at the radius: a pixel 8 pixels
                // from the centre of a 16-pixel radius gets 0.5, and corners past the radius clamp
                // to 0.
                float alpha = 1f - Mathf.Clamp01(dist / radius);
                pixels[y * size + x] = new Color(1, 1, 1, alpha);
            }
        }
        
        texture.SetPixels(pixels);
        texture.Apply();
        
        return Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
    }
    
    void Update()
    {
        // While paused elapsedTime stops too, so fading and self-destruction wait until Resume.
        if (isPaused) return;
        
        elapsedTime += Time.deltaTime;
        
        // Update lines
        foreach (var line in lines)
        {
            // Expand line
            if (line.currentLength < line.targetLength)
            {
                line.currentLength += line.speed * Time.deltaTime;
                // Clamps the final step so a line never overshoots targetLength.
                line.currentLength = Mathf.Min(line.currentLength, line.targetLength);
            }
            
            UpdateLinePositions(line);
            
            // Fade out at end
            float fadeStart = lineDuration - fadeOutDuration;
            if (elapsedTime > fadeStart)
            {
                // With defaults lineDuration 0.5 and fadeOutDuration 0.3, fading starts at 0.2; at
                // 0.35 seconds fadeT is 0.5 and alpha 0.5.
                float fadeT = (elapsedTime - fadeStart) / fadeOutDuration;
                Color fadeColor = lineColor;
                fadeColor.a = 1f - fadeT;
                line.lineRenderer.startColor = fadeColor;
                line.lineRenderer.endColor = fadeColor;
            }
        }
        
        // Update particles
        foreach (var particle in particles)
        {
            // Velocity is applied in local space, so particles spread relative to this object.
            particle.gameObject.transform.localPosition += (Vector3)particle.velocity * Time.deltaTime;
            particle.lifetime += Time.deltaTime;
            
            // Fade out at end
            float fadeStart = lineDuration - fadeOutDuration;
            if (particle.lifetime > fadeStart)
            {
                float fadeT = (particle.lifetime - fadeStart) / fadeOutDuration;
                Color fadeColor = particleColor;
                fadeColor.a = 1f - fadeT;
                particle.spriteRenderer.color = fadeColor;
            }
        }
        
        // Destroy when done
        if (elapsedTime >= lineDuration)
        {
            // The lines and particles are children, so they go with this object.
            Destroy(gameObject);
        }
    }
    
    /// <summary>
    /// Each line starts at the local origin and ends currentLength along its angle.
    /// </summary>
    void UpdateLinePositions(ImpactLine line)
    {
        Vector3 endPoint = new Vector3(
            Mathf.Cos(line.angle * Mathf.Deg2Rad) * line.currentLength,
            Mathf.Sin(line.angle * Mathf.Deg2Rad) * line.currentLength,
            0f
        );
        
        line.lineRenderer.SetPosition(0, Vector3.zero);
        line.lineRenderer.SetPosition(1, endPoint);
    }
    
    void OnDestroy()
    {
        // Textures, sprites and the material made at runtime are not freed with the object
        foreach (var particle in particles)
        {
            // Each particle owns a separate texture and sprite, so both are destroyed per
            // particle; the shared material is freed once after the loop.
            Destroy(particle.sprite.texture);
            Destroy(particle.sprite);
        }
        Destroy(lineMaterial);
    }
    
    /// <summary>
    /// Only this component's Update is halted; Resume continues from the same elapsed time.
    /// </summary>
    public void Pause()
    {
        isPaused = true;
    }
    
    public void Resume()
    {
        isPaused = false;
    }
}
