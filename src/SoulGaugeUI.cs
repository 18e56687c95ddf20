/*
 * Drives the soul gauge's liquid shader from the player's soul level. It creates a material from
 * the "UI/SoulLiquid" shader and assigns it to the fill image. It keeps a target fill fraction
 * from PlayerHealth's soul-change event and eases a current fill toward it. Every frame it writes
 * the fill and all the inspector settings to the material as shader properties. If the shader
 * cannot be found there is no material, so the fill is tracked but nothing is drawn differently.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controls the visual representation of the soul gauge/pink liquid
/// Manages shader uniforms for the circular liquid fill effect with animated eyes
/// </summary>
public class SoulGaugeUI : MonoBehaviour
{
    [Header("References")]
    [Tooltip("The PlayerHealth component to track")]
    public PlayerHealth playerHealth;
    
    [Tooltip("The Image component that displays the soul fill")]
    public Image soulFillImage;
    
    [Header("Visual Settings")]
    [Tooltip("Color of the soul liquid")]
    public Color soulColor = new Color(0f, 0f, 0f, 1f); // Black
    
    [Tooltip("Speed at which the soul gauge fills/drains")]
    public float fillSpeed = 3f;
    
    [Tooltip("Enable smooth fill animation")]
    public bool smoothFill = true;

    [Header("Circle Clipping")]
    [Tooltip("Radius of the circular gauge (0-1, where 0.5 is full width/height)")]
    public float circleRadius = 0.45f;
    
    [Tooltip("Center of the circle in UV space (0.5, 0.5 is center)")]
    public Vector2 circleCenter = new Vector2(0.5f, 0.5f);

    [Header("Liquid Animation")]
    [Tooltip("Speed of liquid wave animation")]
    public float waveSpeed = 1f;
    
    [Tooltip("Intensity of liquid wave effect")]
    public float waveIntensity = 0.05f;
    
    [Tooltip("Noise scale for liquid texture")]
    public float noiseScale = 2f;

    [Header("Eye Settings")]
    [Tooltip("Enable eyes that emerge from liquid")]
    public bool showEyes = true;
    
    [Tooltip("Color of the eyes (white for black character)")]
    public Color eyeColor = new Color(1f, 1f, 1f, 1f); // White
    
    [Tooltip("Left eye position (X: 0-1, Y: 0-1 where 0.7 = 70% up the gauge)")]
    public Vector2 leftEyePosition = new Vector2(0.35f, 0.7f);
    
    [Tooltip("Right eye position")]
    public Vector2 rightEyePosition = new Vector2(0.65f, 0.7f);
    
    [Tooltip("Size of each eye (0.08 = 8% of gauge width)")]
    public float eyeRadius = 0.08f;
    
    [Tooltip("Eye width multiplier (1.0 = circular, < 1.0 = narrower, > 1.0 = wider)")]
    public float eyeWidth = 1.0f;
    
    [Tooltip("Eye height multiplier (1.0 = circular, > 1.0 = taller/oval)")]
    public float eyeHeight = 1.5f; // Tall oval by default
    
    [Tooltip("Eye pinch amount (0 = ellipse, 1 = almond/eye shape with pinched ends)")]
    [Range(0f, 1f)]
    public float eyePinch = 0.5f;
    
    [Tooltip("Left eye rotation in degrees (positive = counter-clockwise)")]
    [Range(-90f, 90f)]
    public float leftEyeRotation = 0f;
    
    [Tooltip("Right eye rotation in degrees (positive = counter-clockwise)")]
    [Range(-90f, 90f)]
    public float rightEyeRotation = 0f;
    
    [Tooltip("How smoothly eyes fade in as liquid reaches them")]
    public float eyeFadeHeight = 0.1f;

    /// <summary>
    /// Target and shown fill, both fractions of maxSoul. With smoothFill off the two are always
    /// equal after each event.
    /// </summary>
    private float targetFillAmount = 0f;
    private float currentFillAmount = 0f;
    private Material soulMaterial;

    void Start()
    {
        // Find PlayerHealth if not assigned
        if (playerHealth == null)
        {
            playerHealth = FindFirstObjectByType<PlayerHealth>();
        }

        // Setup material
        if (soulFillImage != null)
        {
            // Find and apply shader
            Shader soulShader = Shader.Find("UI/SoulLiquid");
            // With no shader found, soulMaterial stays null and every later property write is
            // skipped.
            if (soulShader != null)
            {
                soulMaterial = new Material(soulShader);
                soulFillImage.material = soulMaterial;
                // MUST get from material to ensure instance persistence
                soulMaterial = soulFillImage.material;
                
                // Force Image type to Simple so it doesn't mess with our fill
                soulFillImage.type = Image.Type.Simple;
            }
        }

        // Subscribe to soul changes
        if (playerHealth != null)
        {
            playerHealth.OnSoulChanged.AddListener(UpdateSoulDisplay);
            // Sets the starting fill right after subscribing, because the event reports only later
            // changes.
            UpdateSoulDisplay(playerHealth.CurrentSoul, playerHealth.maxSoul);
        }

        // Set constant shader parameters
        UpdateMaterialProperties();
    }

    /// <summary>
    /// Runs before Start on the first enable, so the PlayerHealth lookup may already happen here.
    /// It only refreshes the target, and the event subscription is added in Start alone.
    /// </summary>
    void OnEnable()
    {
        // Refresh display when enabled
        if (playerHealth == null)
        {
            playerHealth = FindFirstObjectByType<PlayerHealth>();
        }
        
        if (playerHealth != null)
        {
            UpdateSoulDisplay(playerHealth.CurrentSoul, playerHealth.maxSoul);
        }
    }

    void UpdateSoulDisplay(int currentSoul, int maxSoul)
    {
        // 25 soul out of 100 gives 0.25. A maxSoul of zero gives 0 instead of dividing by zero.
        targetFillAmount = maxSoul > 0 ? (float)currentSoul / maxSoul : 0f;
        
        // If smooth fill is disabled, instantly update
        if (!smoothFill)
        {
            currentFillAmount = targetFillAmount;
        }
    }

    void Update()
    {
        // Smooth fill animation
        if (smoothFill && Mathf.Abs(currentFillAmount - targetFillAmount) > 0.001f)
        {
            // At fillSpeed 3 and 60 fps each frame closes about 5% of the gap. Easing stops within
            // 0.001 of the target.
            currentFillAmount = Mathf.Lerp(currentFillAmount, targetFillAmount, Time.deltaTime * fillSpeed);
        }

        // Runs every frame, so inspector changes made during play show up at once.
        UpdateMaterialProperties();
    }

    void UpdateMaterialProperties()
    {
        if (soulMaterial != null)
        {
            // Basic gauge properties
            soulMaterial.SetColor("_SoulColor", soulColor);
            soulMaterial.SetFloat("_FillAmount", currentFillAmount);
            
            // Circle clipping
            soulMaterial.SetFloat("_CircleRadius", circleRadius);
            soulMaterial.SetVector("_CircleCenter", circleCenter);
            
            // Animation
            soulMaterial.SetFloat("_WaveSpeed", waveSpeed);
            soulMaterial.SetFloat("_WaveIntensity", waveIntensity);
            soulMaterial.SetFloat("_NoiseScale", noiseScale);
            
            // Eye settings
            if (showEyes)
            {
                soulMaterial.SetColor("_EyeColor", eyeColor);
                soulMaterial.SetVector("_LeftEyePos", leftEyePosition);
                soulMaterial.SetVector("_RightEyePos", rightEyePosition);
                soulMaterial.SetFloat("_EyeRadius", eyeRadius);
                soulMaterial.SetFloat("_EyeWidth", eyeWidth);
                soulMaterial.SetFloat("_EyeHeight", eyeHeight);
                soulMaterial.SetFloat("_EyePinch", eyePinch);
                soulMaterial.SetFloat("_LeftEyeRotation", leftEyeRotation);
                soulMaterial.SetFloat("_RightEyeRotation", rightEyeRotation);
                soulMaterial.SetFloat("_EyeFadeHeight", eyeFadeHeight);
            }
            else
            {
                // Make eyes invisible by setting radius to 0
                soulMaterial.SetFloat("_EyeRadius", 0f);
            }
        }
    }

    void OnDestroy()
    {
        // Clean up material
        if (soulMaterial != null)
        {
            // The material was created at runtime, so destroying it here frees it. Removing the
            // listener stops a destroyed object from being called.
            Destroy(soulMaterial);
        }

        if (playerHealth != null)
        {
            playerHealth.OnSoulChanged.RemoveListener(UpdateSoulDisplay);
        }
    }
}
