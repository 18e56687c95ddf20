using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Shows one heart per point of max health and animates loss, regain and damage pulses. Hearts are
/// rebuilt whenever the reported max health differs from the heart count.
/// </summary>
public class HealthUI : MonoBehaviour
{
    [Header("References")]
    [Tooltip("The PlayerHealth component to track")]
    public PlayerHealth playerHealth;
    
    [Header("Heart Settings")]
    [Tooltip("Sprite for full heart")]
    public Sprite fullHeartSprite;
    [Tooltip("Sprite for empty heart")]
    public Sprite emptyHeartSprite;
    [Tooltip("Parent container for hearts")]
    public Transform heartContainer;
    [Tooltip("Spacing between hearts")]
    public float heartSpacing = 10f;
    [Tooltip("Heart prefab (Image component)")]
    public GameObject heartPrefab;
    [Tooltip("Material with shine shader (optional)")]
    public Material shineMaterial;
    [Tooltip("Material with crack shader (optional)")]
    public Material crackMaterial;
    [Tooltip("Material with fragment shader for shatter pieces")]
    public Material fragmentMaterial;
    
    [Header("Shine Effect")]
    [Tooltip("Enable shine effect on full hearts")]
    public bool enableShineEffect = true;
    
    [Header("Break Effect")]
    [Tooltip("Enable heart break animation when damaged")]
    public bool enableBreakEffect = true;
    [Tooltip("Duration to show cracks before breaking")]
    public float crackDuration = 0.2f;
    [Tooltip("Number of pieces to shatter into")]
    public int fragmentCount = 6;
    
    [Header("Heal Effect")]
    [Tooltip("Enable heart grow-in animation when healed")]
    public bool enableHealEffect = true;
    [Tooltip("Duration of heal grow animation")]
    public float healDuration = 0.5f;
    
    [Header("Animation")]
    [Tooltip("Enable heart pulse animation when damaged")]
    public bool enablePulseAnimation = true;
    [Tooltip("Pulse animation speed")]
    public float pulseSpeed = 10f;
    [Tooltip("Pulse animation scale")]
    public float pulseScale = 1.2f;
    
    private List<Image> heartImages = new List<Image>();
    /// <summary>
    /// Health value the hearts last reflected. Comparing it with the new value decides which hearts
    /// break or heal. It starts at 0, so the first update heals every full heart in.
    /// </summary>
    private int currentDisplayedHealth;
    private float pulseTimer;
    private bool isPulsing;
    /// <summary>
    /// Per-component copies, so this display does not share or modify the assigned material assets.
    /// </summary>
    private Material shineMatInstance;
    private Material crackMatInstance;
    
    void OnDestroy()
    {
        // Stop all coroutines to prevent callbacks after destroyed
        StopAllCoroutines();
        
        if (playerHealth != null)
        {
            playerHealth.OnHealthChanged.RemoveListener(UpdateHealthDisplay);
        }
    }
    
    void OnDisable()
    {
        // Stop all coroutines when disabled to prevent errors
        StopAllCoroutines();
    }
    
    void Start()
    {
        // Find player and subscribe (fallback if OnEnable didn't manage to find it)
        FindAndSetupPlayer();
    }
    
    void OnEnable()
    {
        // Also try to find player when UI is enabled
        FindAndSetupPlayer();
    }
    
    /// <summary>
    /// Runs from OnEnable, Start and Update while no player is found, so every step must stay safe
    /// to repeat.
    /// </summary>
    void FindAndSetupPlayer()
    {
        // If player is null, try to find it
        if (playerHealth == null || playerHealth.gameObject == null)
        {
            // Use new Unity API
            playerHealth = Object.FindFirstObjectByType<PlayerHealth>();
        }
        
        // Scenes without a PlayerHealth return here every frame, because Update keeps retrying
        // while the reference is null.
        if (playerHealth == null)
        {
            // Do not warn here; main menu lacks PlayerHealth by design
            return;
        }
        
        // Initialize shine material instance once
        if (enableShineEffect && shineMaterial != null && shineMatInstance == null)
        {
            shineMatInstance = new Material(shineMaterial);
        }
        
        // Initialize crack material instance once
        if (enableBreakEffect && crackMaterial != null && crackMatInstance == null)
        {
            crackMatInstance = new Material(crackMaterial);
        }
        
        // Unsubscribe first to avoid duplicate subscriptions
        playerHealth.OnHealthChanged.RemoveListener(UpdateHealthDisplay);
        // Subscribe to health changes
        playerHealth.OnHealthChanged.AddListener(UpdateHealthDisplay);
        
        // Initialize hearts if needed
        if (heartImages.Count == 0 || heartImages.Count != playerHealth.maxHealth)
        {
            InitializeHearts(playerHealth.maxHealth);
        }
        
        // Initial display
        UpdateHealthDisplay(playerHealth.CurrentHealth, playerHealth.maxHealth);
    }
    
    /// <summary>
    /// Destroys the old hearts and creates maxHealth new ones, all full. A maxHealth of zero or
    /// less leaves the row empty.
    /// </summary>
    void InitializeHearts(int maxHealth)
    {
        // Clear existing hearts
        foreach (var heart in heartImages)
        {
            if (heart != null)
                Destroy(heart.gameObject);
        }
        heartImages.Clear();
        
        // Create hearts
        for (int i = 0; i < maxHealth; i++)
        {
            GameObject heartObj = Instantiate(heartPrefab, heartContainer);
            Image heartImage = heartObj.GetComponent<Image>();
            
            // A prefab without an Image is instantiated but not tracked, so the heart count never
            // matches and hearts are rebuilt on every update.
            if (heartImage != null)
            {
                heartImage.sprite = fullHeartSprite;
                heartImages.Add(heartImage);

                // Ensure a CanvasGroup exists for fade animations
                if (!heartImage.GetComponent<CanvasGroup>())
                {
                    heartImage.gameObject.AddComponent<CanvasGroup>();
                }
            }
        }
    }
    
    /// <summary>
    /// Indices from the new health up to the old one break, and indices from the old health up to
    /// the new one heal. For example, going from 5 to 3 breaks hearts 3 and 4; going from 3 to 5
    /// heals hearts 3 and 4.
    /// </summary>
    void UpdateHealthDisplay(int currentHealth, int maxHealth)
    {
        // Update heart count if max health changed
        if (heartImages.Count != maxHealth)
        {
            InitializeHearts(maxHealth);
        }
        
        // Handle heart break/recover effect
        if (currentHealth < currentDisplayedHealth)
        {
            // Lost health - break hearts
            if (enableBreakEffect)
            {
                // The bound check guards against a displayed health above the heart count after
                // max health shrinks.
                for (int i = currentHealth; i < currentDisplayedHealth; i++)
                {
                    if (i < heartImages.Count)
                    {
                        StartCoroutine(PlayHeartBreak(i));
                    }
                }
            }
            
            // Start pulse animation
            if (enablePulseAnimation)
            {
                StartPulse();
            }
        }
        else if (currentHealth > currentDisplayedHealth)
        {
            // Gained health - heal effect
            if (enableHealEffect)
            {
                for (int i = currentDisplayedHealth; i < currentHealth; i++)
                {
                    if (i < heartImages.Count)
                    {
                        StartCoroutine(PlayHeartHeal(i));
                    }
                }
            }
        }
        
        // Update heart sprites (heal effect handles sprite, so skip for healed hearts)
        for (int i = 0; i < heartImages.Count; i++)
        {
            if (heartImages[i] != null)
            {
                bool isFull = i < currentHealth;
                
                // If break effect is playing, hearts beyond current health are handled by coroutine
                // If break effect is disabled, update sprite immediately
                // If healing, don't update sprite (coroutine handles it)
                if (i >= currentHealth && !enableBreakEffect)
                {
                    // Heart loss: show empty heart
                    heartImages[i].sprite = emptyHeartSprite;
                    // Remove shine when empty (break effect will override when playing)
                    if (enableShineEffect)
                    {
                        heartImages[i].material = null;
                    }
                }
                else if (i >= currentDisplayedHealth && (i >= currentHealth || !enableHealEffect))
                {
                    // Already empty, or healed with no heal effect - set appropriate sprite
                    heartImages[i].sprite = isFull ? fullHeartSprite : emptyHeartSprite;
                }
                // If healing with the heal effect (i >= currentDisplayedHealth && i < currentHealth), don't touch sprite - heal coroutine handles it
                
                // Apply shine effect only to full hearts
                // Update for all hearts when health changes
                if (enableShineEffect && shineMatInstance != null)
                {
                    if (isFull)
                    {
                        // Apply shine effect to full hearts
                        heartImages[i].material = shineMatInstance;
                    }
                    else
                    {
                        // Remove shine from empty hearts
                        heartImages[i].material = null;
                    }
                }
                else if (enableShineEffect)
                {
                    // No shine material: ensure no shine on any hearts
                    heartImages[i].material = null;
                }
            }
        }
        
        // Stored after the effects start, so a second change arriving mid-animation is compared
        // against this value.
        currentDisplayedHealth = currentHealth;
    }
    
    /// <summary>
    /// Wobbles the heart for crackDuration, then spawns falling pieces parented beside the
    /// container and leaves the heart empty. Pieces destroy themselves when their fall finishes.
    /// </summary>
    System.Collections.IEnumerator PlayHeartBreak(int heartIndex)
    {
        if (heartIndex >= heartImages.Count || heartImages[heartIndex] == null)
            yield break;
        
        Image heartImage = heartImages[heartIndex];
        RectTransform heartRect = heartImage.GetComponent<RectTransform>();
        Vector3 originalScale = heartRect.localScale;
        Vector3 worldPosition = heartRect.position;
        
        // Phase 1: Pulse before break
        float elapsed = 0f;
        while (elapsed < crackDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / crackDuration;
            
            // Pulse scale during crack phase
            float pulseAmount = 1f + Mathf.Sin(t * 25f) * 0.08f;
            heartRect.localScale = originalScale * pulseAmount;
            
            yield return null;
        }
        
        // Reset scale
        heartRect.localScale = originalScale;
        
        // Phase 2: Spawn fragments and break
        if (fragmentMaterial != null)
        {
            // Create fragment effects using shader (radial slices)
            for (int i = 0; i < fragmentCount; i++)
            {
                GameObject fragmentObj = new GameObject($"HeartFragment_{i}");
                // Pieces sit under the container's parent so a layout group on the container does
                // not reposition them.
                fragmentObj.transform.SetParent(heartContainer.parent, false);
                
                Image fragmentImage = fragmentObj.AddComponent<Image>();
                fragmentImage.sprite = fullHeartSprite;
                fragmentImage.raycastTarget = false;
                
                // Create fragment material (radial slicing)
                Material fragMat = new Material(fragmentMaterial);
                fragMat.SetFloat("_FragmentIndex", i);
                fragMat.SetFloat("_TotalFragments", fragmentCount);
                fragMat.SetFloat("_FragmentSize", 0.6f);
                
                fragmentImage.material = fragMat;
                
                // Set up fragment transform
                RectTransform fragRect = fragmentObj.GetComponent<RectTransform>();
                fragRect.sizeDelta = heartRect.sizeDelta;
                fragRect.localScale = heartRect.localScale;
                
                // Calculate spawn position around heart (in a circle)
                float angle = (float)i / fragmentCount * Mathf.PI * 2f;
                float radiusVariation = Random.Range(0.8f, 1.2f);
                Vector3 offset = new Vector3(
                    Mathf.Cos(angle) * 3f,
                    Mathf.Sin(angle) * 3f,
                    0f
                );
                
                // Add HeartBreakEffect component
                var breakEffect = fragmentObj.AddComponent<HeartBreakEffect>();
                breakEffect.fallDistance = 80f + Random.Range(-10f, 20f);
                breakEffect.rotationSpeed = Random.Range(100f, 250f) * (Random.value > 0.5f ? 1f : -1f);
                breakEffect.spreadAmount = 25f * radiusVariation;
                breakEffect.breakDuration = 1.0f;
                breakEffect.Initialize(fullHeartSprite, worldPosition + offset);
            }
        }
        else
        {
            // Fallback: Split fragments without shader
            for (int i = 0; i < 3; i++)
            {
                GameObject breakPiece = new GameObject($"HeartPiece_{i}");
                breakPiece.transform.SetParent(heartContainer.parent, false);
                
                Image pieceImage = breakPiece.AddComponent<Image>();
                pieceImage.sprite = fullHeartSprite;
                pieceImage.raycastTarget = false;
                
                RectTransform pieceRect = breakPiece.GetComponent<RectTransform>();
                pieceRect.sizeDelta = heartRect.sizeDelta;
                pieceRect.localScale = heartRect.localScale;
                
                var breakEffect = breakPiece.AddComponent<HeartBreakEffect>();
                breakEffect.fallDistance = 50f + i * 10f;
                breakEffect.rotationSpeed = 150f + (i - 1) * 100f;
                breakEffect.spreadAmount = 15f + i * 8f;
                
                // Three pieces offset at -5, 0 and +5; the middle one gets a rotation speed of
                // 150.
                Vector3 offset = new Vector3((i - 1) * 5f, 0, 0);
                breakEffect.Initialize(fullHeartSprite, worldPosition + offset);
            }
        }
        
        // Clean up original heart
        heartImage.sprite = emptyHeartSprite;
        heartImage.material = null;
    }
    
    /// <summary>
    /// Grows a temporary full-heart overlay from 30% scale and zero alpha over healDuration. It
    /// then destroys the overlay and sets the real heart to full.
    /// </summary>
    System.Collections.IEnumerator PlayHeartHeal(int heartIndex)
    {
        if (heartIndex >= heartImages.Count || heartImages[heartIndex] == null)
            yield break;
        
        Image heartImage = heartImages[heartIndex];
        RectTransform heartRect = heartImage.GetComponent<RectTransform>();
        
        // Create a temporary heal effect object that mirrors the heart
        GameObject healEffectObj = new GameObject("HeartHealEffect");
        healEffectObj.transform.SetParent(heartImage.transform, false);
        
        Image healImage = healEffectObj.AddComponent<Image>();
        healImage.sprite = fullHeartSprite;
        healImage.raycastTarget = false;
        
        RectTransform healRect = healEffectObj.GetComponent<RectTransform>();
        // Make it fill the parent exactly
        healRect.anchorMin = new Vector2(0.5f, 0.5f);
        healRect.anchorMax = new Vector2(0.5f, 0.5f);
        healRect.anchoredPosition = Vector2.zero;
        healRect.sizeDelta = heartRect.sizeDelta;
        
        CanvasGroup canvasGroup = healEffectObj.AddComponent<CanvasGroup>();
        canvasGroup.alpha = 0f;
        
        // Start small and grow naturally with bounce
        Vector3 originalScale = Vector3.one;
        Vector3 startScale = originalScale * 0.3f; // 30% initial scale
        healRect.localScale = startScale;
        
        float elapsed = 0f;
        
        while (elapsed < healDuration)
        {
            // Stops if the overlay was destroyed externally, for example when the heart is rebuilt
            // mid-animation.
            if (canvasGroup == null || healEffectObj == null)
                yield break;
                
            elapsed += Time.deltaTime;
            float t = elapsed / healDuration;
            
            // Ease out back curve for natural growth with slight bounce
            float easeT = 1f - Mathf.Pow(1f - t, 3f); // ease out cubic
            
            // Add subtle bounce at the end (not overshoot)
            float bounceIntensity = 0.15f; // 15% subtle bounce
            float bounceFactor = Mathf.Sin(t * Mathf.PI) * bounceIntensity;
            
            // Fade in quickly
            canvasGroup.alpha = Mathf.Clamp01(t * 2f);
            
            // Scale grows naturally from small to full with subtle bounce
            float currentScale = Mathf.Lerp(0.3f, 1f + bounceFactor, easeT);
            healRect.localScale = originalScale * currentScale;
            
            yield return null;
        }
        
        // Cleanup and show the real heart
        if (healEffectObj != null)
            Destroy(healEffectObj);
            
        // A heart lost again while it grew stays as the break left it
        if (heartImage != null && heartIndex < currentDisplayedHealth)
        {
            heartImage.sprite = fullHeartSprite;
            // Re-apply shine material if enabled
            if (enableShineEffect && shineMatInstance != null)
            {
                heartImage.material = shineMatInstance;
            }
        }
    }
    
    void StartPulse()
    {
        isPulsing = true;
        pulseTimer = 0f;
    }
    
    void Update()
    {
        // Try to find player if it somehow got lost
        if (playerHealth == null)
        {
            FindAndSetupPlayer();
        }
        
        // Handle pulse animation
        if (isPulsing)
        {
            pulseTimer += Time.deltaTime * pulseSpeed;
            // Scale swings by half of (pulseScale - 1). With 1.2 the peak is 1.1.
            float pulse = 1f + Mathf.Sin(pulseTimer) * (pulseScale - 1f) * 0.5f;
            
            foreach (var heart in heartImages)
            {
                if (heart != null)
                {
                    // Writes an absolute scale of one for every heart, which overrides any running
                    // crack wobble and any prefab scale.
                    heart.transform.localScale = Vector3.one * pulse;
                }
            }
            
            // Sin over 0 to π is a single swell out and back, not a full cycle, so the pulse ends
            // near scale 1. At speed 10 it takes about 0.31 s.
            if (pulseTimer >= Mathf.PI) // One full oscillation done
            {
                isPulsing = false;
                // Reset scales
                foreach (var heart in heartImages)
                {
                    if (heart != null)
                    {
                        heart.transform.localScale = Vector3.one;
                    }
                }
            }
        }
    }
}
