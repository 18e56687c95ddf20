using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Audio;
using UnityEngine.InputSystem;

/// <summary>
/// Runs before default-order scripts so audio is muted and spatial ambience disabled before any
/// other Awake or Start can begin playback.
/// </summary>
[DefaultExecutionOrder(-100)]
public class IntroSequence : MonoBehaviour
{
    [Header("References")]
    public PlayableDirector timeline;
    
    [Header("Player & Movement")]
    [Tooltip("Disable player controls during intro")]
    public bool disablePlayerControls = true;
    [Tooltip("MonoBehaviours to disable during intro (e.g., PlayerController)")]
    public MonoBehaviour[] scriptsToDisable;
    [Tooltip("Animator to restore after intro (usually Player/Sprite Animator)")]
    public Animator playerAnimator;
    [Tooltip("AnimatorController to restore after intro")]
    public RuntimeAnimatorController playerAnimatorController;

    [Header("Health Settings")]
    public PlayerHealth playerHealth;
    public int startingHealth = 2;
    public bool startWithFullSoulGauge = true;

    [Header("UI Settings")]
    public CanvasGroup uiCanvasGroup;
    public float uiFadeInDuration = 1.5f;

    [Header("Heal Prompt Settings")]
    public GameObject healPromptUI;
    [Header("Heal Prompt Animation")]
    public float promptFadeInDuration = 0.5f;
    public float promptFadeOutDuration = 0.5f;

    [Header("Fade Settings")]
    public float initialFadeInDuration = 2f;
    
    [Header("Radial Blur")]
    public RadialBlurEffect radialBlur;
    
    [Header("Audio Fade Settings")]
    [Tooltip("Duration of audio fade in")]
    public float audioFadeInDuration = 1.5f;
    [Tooltip("Audio GameObjects to enable and fade in (e.g., MusicAmbience, CaveAmbience). These should be DISABLED in the scene.")]
    public List<GameObject> audioObjectsToFade = new List<GameObject>();
    private Dictionary<AudioSource, float> originalAudioVolumes = new Dictionary<AudioSource, float>();

    [Header("Cleanup")]
    [Tooltip("GameObject to destroy after intro (e.g., Sword start)")]
    public GameObject objectToDestroy;
    
    private bool isIntroHealActive = false;
    private PlayerHealing playerHealing;
    private Movement playerMovement;
    private bool isAutoHealing = false;

    /// <summary>
    /// Static, so it survives scene loads for the whole session; only ResetForNewGame clears it,
    /// and a replay of the intro needs that call first.
    /// </summary>
    private static bool hasPlayedIntro = false;

    /// <summary>
    /// Call when starting a new game so the next scene load plays the intro instead of taking the
    /// skip path in Start.
    /// </summary>
    public static void ResetForNewGame()
    {
        hasPlayedIntro = false;
        Debug.Log("[IntroSequence] Reset for new game - intro will play again");
    }

    private void Awake()
    {
        Debug.Log("[IntroSequence] Awake");
        
        // Disable SpatialAmbientAudio components immediately if intro will play
        if (!hasPlayedIntro)
        {
            Debug.Log("[IntroSequence] First intro - disabling SpatialAmbientAudio components");
            // Inactive objects are included so ambience that becomes active later is also silenced
            // before the intro.
            SpatialAmbientAudio[] spatialAudios = Object.FindObjectsByType<SpatialAmbientAudio>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var spatialAudio in spatialAudios)
            {
                spatialAudio.enabled = false;
                Debug.Log($"[IntroSequence] Disabled SpatialAmbientAudio on {spatialAudio.gameObject.name}");
            }
            
            // Mute all AudioSources except player audio and Sword start before intro plays
            AudioSource[] allAudio = Object.FindObjectsByType<AudioSource>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            int mutedCount = 0;
            foreach (var audioSource in allAudio)
            {
                // Skip player audio sources
                if (IsPlayerAudioSource(audioSource))
                {
                    Debug.Log($"[IntroSequence] Skipped player audio: {audioSource.gameObject.name}");
                    continue;
                }
                
                // Skip Sword start from Timeline (it should only play once during intro)
                if (audioSource.gameObject.name == "Sword start" || (objectToDestroy != null && audioSource.gameObject == objectToDestroy))
                {
                    Debug.Log($"[IntroSequence] Skipped Timeline audio source: {audioSource.gameObject.name}");
                    continue;
                }
                
                // Stopped but not zeroed, so the fade later stores the volume the scene gave it.
                audioSource.Stop();
                mutedCount++;
                Debug.Log($"[IntroSequence] Muted: {audioSource.gameObject.name}");
            }
            Debug.Log($"[IntroSequence] Disabled {spatialAudios.Length} SpatialAmbientAudio components and muted {mutedCount} AudioSources");
        }
    }
    
    /// <summary>
    /// Walks up the parent chain, so any AudioSource under a Player-tagged ancestor counts as
    /// player audio; returns false when no ancestor has the tag.
    /// </summary>
    private bool IsPlayerAudioSource(AudioSource source)
    {
        // Check if the audio source or its parent has the Player tag
        Transform current = source.transform;
        while (current != null)
        {
            if (current.CompareTag("Player"))
                return true;
            current = current.parent;
        }
        return false;
    }

    /// <summary>
    /// Order matters: spatial ambience and fade objects are re-enabled one frame apart, so their
    /// initialisation finishes before volumes are captured and zeroed for the fade.
    /// </summary>
    private IEnumerator SetupAudioAfterStart()
    {
        // Step 1: Restore AudioListener volume
        AudioListener.volume = 1f;
        Debug.Log("[IntroSequence] AudioListener.volume restored to 1");

        // Wait a frame for Awake() to complete
        yield return new WaitForEndOfFrame();

        // Step 2: Re-enable SpatialAmbientAudio components and AudioSources
        SpatialAmbientAudio[] spatialAudios = Object.FindObjectsByType<SpatialAmbientAudio>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        foreach (var spatialAudio in spatialAudios)
        {
            spatialAudio.enabled = true;
            Debug.Log($"[IntroSequence] Re-enabled SpatialAmbientAudio on {spatialAudio.gameObject.name}");
        }

        // Wait another frame for SpatialAmbientAudio.Start() to complete
        yield return new WaitForEndOfFrame();

        // Step 3: Re-enable audio objects that we want to fade in (but leave Sword start for Timeline)
        foreach (var audioObj in audioObjectsToFade)
        {
            if (audioObj != null)
            {
                audioObj.SetActive(true);
                Debug.Log($"[IntroSequence] Enabled {audioObj.name}");
            }
        }

        // Wait another frame for audio objects to initialize
        yield return new WaitForEndOfFrame();

        // Step 4: Store original volumes (values are preserved from scene setup)
        StoreOriginalAudioVolumes();
        Debug.Log($"[IntroSequence] Found {originalAudioVolumes.Count} audio sources");
        
        // Step 5: Set all AudioSources to 0 volume (ready to fade in)
        SetAllAudioVolumesTo(0f);
        Debug.Log($"[IntroSequence] Audio sources set to 0, ready to fade in");
    }

    /// <summary>
    /// Two paths: a repeat visit restores everything at once and returns early, while the first run
    /// sets hasPlayedIntro and starts the timeline.
    /// </summary>
    private void Start()
    {
        // Ensure cursor is hidden during intro sequence
        Cursor.visible = false;
        
        // Skip intro if it has already played this session
        if (hasPlayedIntro)
        {
            Debug.Log("[IntroSequence] Intro has already played this session. Skipping intro sequence.");
            
            // CRITICAL: Restore AudioListener volume to 1 (intro sets it to 0)
            AudioListener.volume = 1f;
            
            // Stop and disable the PlayableDirector
            if (timeline != null)
            {
                // Stop any sound effects from the Sword Start timeline
                timeline.Stop();
                timeline.gameObject.SetActive(false); // Prevent any further playback
            }
            
            // Enable all audio game objects for the scene
            // (No fading - just enable instantly)
            foreach (var audioObj in audioObjectsToFade)
            {
                if (audioObj != null)
                {
                    audioObj.SetActive(true);
                }
            }
            
            if (healPromptUI != null)
            {
                Destroy(healPromptUI);
            }
            
            // Re-enables the same scripts the first run disabled, so controls work even though no
            // timeline completion ever fires.
            if (disablePlayerControls)
            {
                foreach (var script in scriptsToDisable)
                {
                    if (script != null) script.enabled = true;
                }
            }

            if (playerAnimator != null && playerAnimatorController != null)
            {
                playerAnimator.runtimeAnimatorController = playerAnimatorController;
            }
            
            if (uiCanvasGroup != null)
            {
                uiCanvasGroup.alpha = 1f;
            }

            // Also destroy the sword object if specified
            if (objectToDestroy != null)
            {
                Destroy(objectToDestroy);
            }
            return;
        }
        
        // Mark as played so it doesn't run for subsequent level loads
        hasPlayedIntro = true;

        // Reset Ability Manager on new game start (ensures clean slate)
        if (AbilityManager.Instance != null)
        {
            AbilityManager.Instance.ResetAllAbilities();
        }

        if (uiCanvasGroup != null)
        {
            uiCanvasGroup.alpha = 0;
        }

        if (timeline != null)
        {
            // Temporarily clear the animator controller to prevent it from overriding timeline animation
            if (playerAnimator != null && playerAnimatorController != null)
            {
                playerAnimator.runtimeAnimatorController = null;
            }
            
            if (disablePlayerControls)
            {
                foreach (var script in scriptsToDisable)
                {
                    if (script != null) script.enabled = false;
                }
            }

            // OnIntroComplete does the restore work and unsubscribes itself; OnDestroy also
            // unsubscribes if the object goes away first.
            timeline.stopped += OnIntroComplete;
            timeline.Play();
            
            // Start radial blur effect now that intro has started
            if (radialBlur != null)
            {
                radialBlur.StartBlurSequence();
            }

            // Start intro fade-in coroutine
            StartCoroutine(IntroFadeIn());
        }
    }

    /// <summary>
    /// Does nothing, audio setup included, when FadeController.Instance is null, so the scene audio
    /// stays at the volumes Awake left.
    /// </summary>
    private IEnumerator IntroFadeIn()
    {
        if (FadeController.Instance != null)
        {
            FadeController.Instance.SetBlack();
            yield return new WaitForSeconds(0.1f); // Ensure screen is black before fading in
            FadeController.Instance.FadeToClear(null);

            // Start audio re-enable while the screen fades to clear
            StartCoroutine(SetupAudioAfterStart());

            // Wait for a dramatic pause before fading in audio
            Debug.Log($"[IntroSequence] Waiting {initialFadeInDuration} seconds before fading audio in");
            // Audio setup runs alongside this wait; an initialFadeInDuration shorter than its
            // three frames would start the fade before volumes are stored.
            yield return new WaitForSeconds(initialFadeInDuration);

            // Now start the audio fade in
            Debug.Log("[IntroSequence] Starting audio fade in now");
            yield return StartCoroutine(FadeInAudio());
            Debug.Log("[IntroSequence] Audio fade complete");
        }
    }

    #region Audio Fade System

    private void StoreOriginalAudioVolumes()
    {
        originalAudioVolumes.Clear();

        // If specific audio objects are assigned, only manage those
        if (audioObjectsToFade.Count > 0)
        {
            foreach (var audioObj in audioObjectsToFade)
            {
                if (audioObj != null)
                {
                    AudioSource[] audioSources = audioObj.GetComponentsInChildren<AudioSource>(true);
                    foreach (var source in audioSources)
                    {
                        if (source != null)
                        {
                            originalAudioVolumes[source] = source.volume;
                        }
                    }
                }
            }
        }
        else
        {
            // Otherwise manage all audio sources in the scene (excluding player audio)
            AudioSource[] allAudioSources = Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None);
            foreach (var source in allAudioSources)
            {
                // Only manage sources that are part of the scene content
                if (source != null && source.gameObject.scene == this.gameObject.scene)
                {
                    // Skip player audio sources to avoid unwanted fade-in effects
                    if (IsPlayerAudioSource(source))
                    {
                        Debug.Log($"[IntroSequence] Skipped storing player audio: {source.gameObject.name}");
                        continue;
                    }
                    
                    originalAudioVolumes[source] = source.volume;
                }
            }
        }
    }

    private void SetAllAudioVolumesTo(float volume)
    {
        foreach (var pair in originalAudioVolumes)
        {
            if (pair.Key != null)
            {
                pair.Key.volume = volume;
            }
        }
    }

    private IEnumerator FadeInAudio()
    {
        Debug.Log($"[IntroSequence] FadeInAudio started. Will fade {originalAudioVolumes.Count} sources over {audioFadeInDuration} seconds");
        
        float elapsed = 0f;
        while (elapsed < audioFadeInDuration)
        {
            // Unscaled time keeps the fade moving while timeScale is 0. Example: duration 1.5 and
            // a source stored at 0.8 gives 0.4 after 0.75 s.
            elapsed += Time.unscaledDeltaTime; // Use unscaled time in case game is paused
            float normalizedTime = Mathf.Clamp01(elapsed / audioFadeInDuration);

            // Lerp from 0 to original volume
            foreach (var pair in originalAudioVolumes)
            {
                if (pair.Key != null)
                {
                    pair.Key.volume = Mathf.Lerp(0f, pair.Value, normalizedTime);
                }
            }

            yield return null;
        }

        // Ensure all audio sources are exactly at their original volumes
        foreach (var pair in originalAudioVolumes)
        {
            if (pair.Key != null)
            {
                pair.Key.volume = pair.Value;
                Debug.Log($"[IntroSequence] Faded {pair.Key.gameObject.name} to final volume: {pair.Value}");
            }
        }
        
        Debug.Log("[IntroSequence] FadeInAudio complete");
    }

    #endregion

    private void OnIntroComplete(PlayableDirector director)
    {
        // Restore the animator controller after timeline completes
        if (playerAnimator != null && playerAnimatorController != null)
        {
            playerAnimator.runtimeAnimatorController = playerAnimatorController;
        }
        
        // Set starting health
        if (playerHealth != null)
        {
            playerHealth.currentHealth = startingHealth;
            playerHealth.OnHealthChanged?.Invoke(playerHealth.currentHealth, playerHealth.maxHealth);
            
            // Set Soul/Blood Gauge to full if enabled
            // Soul needed: missing health * (soulCostPerHeal + 1)
            if (startWithFullSoulGauge)
            {
                // Example: maxHealth 5, startingHealth 2, soulCostPerHeal 10 gives 3 missing, and
                // 3 * 10 + 3 = 33 soul.
                int missingHealth = playerHealth.maxHealth - startingHealth;
                int maxSoulNeeded = missingHealth * playerHealth.soulCostPerHeal + missingHealth;
                playerHealth.GainSoul(maxSoulNeeded);
            }
        }
        
        // Start background UI fade in
        if (uiCanvasGroup != null && gameObject.activeInHierarchy)
        {
            StartCoroutine(FadeInUI());
        }
        
        // Show Heal Prompt (without one the heal step still starts, so controls come back after it)
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(ShowHealPromptWithFade());
            // Enable Heal Prompt logic
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            if (player != null)
            {
                playerHealing = player.GetComponent<PlayerHealing>();
                playerMovement = player.GetComponent<Movement>();
            }
        }
        
        // Destroy specified object (cleanup player animation objects)
        if (objectToDestroy != null)
        {
            Destroy(objectToDestroy);
        }
        
        timeline.stopped -= OnIntroComplete;
    }

    private void Update()
    {
        if (isIntroHealActive && !isAutoHealing && playerHealth != null)
        {
            // isPressed is also checked, so holding Q starts the heal; the isAutoHealing guard
            // keeps it from starting twice.
            if (UnityEngine.InputSystem.Keyboard.current != null && 
                (UnityEngine.InputSystem.Keyboard.current.qKey.isPressed || 
                 UnityEngine.InputSystem.Keyboard.current.qKey.wasPressedThisFrame))
            {
                StartCoroutine(AutoHealSequence());
            }
        }
    }

    /// <summary>
    /// Heals one point per cycle until health is full or soul runs short; each cycle drains
    /// soulCostPerHeal gradually over healDuration, then applies the heal.
    /// </summary>
    private IEnumerator AutoHealSequence()
    {
        isAutoHealing = true;
        isIntroHealActive = false;
        if (playerHealing != null) playerHealing.enabled = false;

        float healTimer = 0f;
        int soulSpentThisHeal = 0;
        bool hasStartedHealing = false;

        while (playerHealth.currentHealth < playerHealth.maxHealth)
        {
            // Check if we can actually start healing (Soul gauge full)
            if (!hasStartedHealing)
            {
                // Soul is checked only at the start of a cycle; once begun, a cycle always
                // finishes.
                if (playerHealth.CurrentSoul < playerHealth.soulCostPerHeal)
                {
                    // Stop auto healing if out of soul
                    break;
                }

                // Start Visuals (Shake, Flash, Sfx)
                playerHealth.StartHealing();
                healTimer = 0f;
                soulSpentThisHeal = 0;
                hasStartedHealing = true;
            }

            healTimer += Time.deltaTime;
            // Assumes playerHealing was found in OnIntroComplete; a zero healDuration completes a
            // heal every frame.
            float progress = Mathf.Clamp01(healTimer / playerHealing.healDuration);
            
            // Drain soul proportional to time
            int totalToSpend = Mathf.RoundToInt(playerHealth.soulCostPerHeal * progress);
            // Only the difference from last frame is drained, so rounding never charges more than
            // soulCostPerHeal per cycle.
            int toSpendNow = totalToSpend - soulSpentThisHeal;
            
            if (toSpendNow > 0)
            {
                playerHealth.DrainSoul(toSpendNow);
                soulSpentThisHeal += toSpendNow;
            }

            if (healTimer >= playerHealing.healDuration)
            {
                // Heal amount
                playerHealth.CompleteHealing(true); // true = skip soul check
                
                // Reset for next heal (recursion/loop)
                healTimer = 0f;
                soulSpentThisHeal = 0;
                hasStartedHealing = false; // Re-check soul at start of next loop
            }

            yield return null;
        }

        // If health was filled mid-heal by something else, stop visual effects
        if (hasStartedHealing)
        {
            playerHealth.CancelHealing(false); 
        }

        // cleanup
        if (disablePlayerControls)
        {
            foreach (var script in scriptsToDisable)
            {
                if (script != null) script.enabled = true;
            }
        }

        if (playerHealing != null) playerHealing.enabled = true;

        // Fade Out Prompt
        if (healPromptUI != null)
        {
             StartCoroutine(FadeOutAndDestroyPrompt());
        }
        
        isAutoHealing = false;
    }



    private IEnumerator ShowHealPromptWithFade()
    {
        if (healPromptUI == null)
        {
            Debug.LogWarning("HealPrompt UI not assigned in IntroSequence!");
            isIntroHealActive = true;
            yield break;
        }

        // Check Canvas hierarchy
        if (healPromptUI.GetComponentInParent<Canvas>() == null)
        {
            Debug.LogError("HealPrompt must be a child of a Canvas to be visible! Please move it under a Canvas in the hierarchy.");
            isIntroHealActive = true;
            yield break;
        }

        // Activate the object first
        healPromptUI.SetActive(true);
        
        IntroHealPrompt pulseScript = healPromptUI.GetComponent<IntroHealPrompt>();
        if (pulseScript != null) pulseScript.enabled = false; // Disable pulse while fading in

        CanvasGroup canvasGroup = healPromptUI.GetComponent<CanvasGroup>();
        
        // Add CanvasGroup if missing, but start at 0
        if (canvasGroup == null)
        {
            canvasGroup = healPromptUI.AddComponent<CanvasGroup>();
        }
        canvasGroup.alpha = 0f;

        float elapsed = 0f;
        // A zero or negative duration skips the loop and the alpha is set to 1 directly.
        while (elapsed < promptFadeInDuration)
        {
            elapsed += Time.deltaTime;
            canvasGroup.alpha = Mathf.Lerp(0f, 1f, elapsed / promptFadeInDuration);
            yield return null;
        }
        
        canvasGroup.alpha = 1f;

        // Re-enable pulsing
        if (pulseScript != null) pulseScript.enabled = true;

        // The Q key is accepted only once the prompt is fully visible (at once when none can show).
        isIntroHealActive = true;
    }

    private IEnumerator FadeOutAndDestroyPrompt()
    {
        if (healPromptUI == null) yield break;

        IntroHealPrompt pulseScript = healPromptUI.GetComponent<IntroHealPrompt>();
        if (pulseScript != null) pulseScript.enabled = false; // Stop pulsing before fade out

        CanvasGroup canvasGroup = healPromptUI.GetComponent<CanvasGroup>();
        if (canvasGroup != null)
        {
            float elapsed = 0f;
            float startAlpha = canvasGroup.alpha;
            
            while (elapsed < promptFadeOutDuration)
            {
                elapsed += Time.deltaTime;
                canvasGroup.alpha = Mathf.Lerp(startAlpha, 0f, elapsed / promptFadeOutDuration);
                yield return null;
            }
            
            canvasGroup.alpha = 0f;
        }

        Destroy(healPromptUI);
        // Cleared so later null checks treat the prompt as gone.
        healPromptUI = null;
    }

    private IEnumerator FadeInUI()
    {
        float elapsed = 0f;
        while (elapsed < uiFadeInDuration)
        {
            elapsed += Time.deltaTime;
            uiCanvasGroup.alpha = Mathf.Lerp(0f, 1f, elapsed / uiFadeInDuration);
            yield return null;
        }
        
        uiCanvasGroup.alpha = 1f;
    }
    
    private void OnDestroy()
    {
        if (timeline != null)
        {
            timeline.stopped -= OnIntroComplete;
        }
    }
}
