using UnityEngine;

/// <summary>
/// Manages background music for boss battles.
/// Plays ambient music at start and switches to battle music when boss is alerted.
/// </summary>
public class BossBattleMusicManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; a second manager in the scene destroys itself and leaves the first in place.
    /// </summary>
    public static BossBattleMusicManager Instance { get; private set; }
    
    [Header("Music Tracks")]
    [Tooltip("Background ambient music (plays before boss is alerted)")]
    public AudioClip ambientMusic;
    
    [Tooltip("Battle music (plays when boss is alerted)")]
    public AudioClip battleMusic;
    
    [Header("Volume Settings")]
    [Range(0f, 1f)]
    [Tooltip("Volume for ambient music")]
    public float ambientVolume = 0.3f;
    
    [Range(0f, 1f)]
    [Tooltip("Volume for battle music")]
    public float battleVolume = 0.5f;
    
    [Header("Fade Settings")]
    [Tooltip("Time to fade between tracks")]
    public float fadeDuration = 2f;
    
    [Tooltip("Fade out ambient completely before battle music starts")]
    public bool fadeOutBeforeBattle = true;
    
    [Tooltip("Silence duration between ambient fade out and battle fade in")]
    [Range(0f, 3f)]
    public float silenceDuration = 0.5f;
    
    [Header("Audio Sources")]
    [Tooltip("Audio source for ambient music")]
    public AudioSource ambientSource;
    
    [Tooltip("Audio source for battle music")]
    public AudioSource battleSource;
    
    [Header("Boss Reference")]
    [Tooltip("Reference to boss health component to detect defeat")]
    public EnemyHealth bossHealth;
    
    [Header("Player Reference")]
    [Tooltip("Reference to player health component to detect player death")]
    public PlayerHealth playerHealth;
    
    // State tracking
    private bool isBattleMusicPlaying = false;
    private bool bossFightStarted = false;
    
    // Fade state
    private float currentFadeTime = 0f;
    private bool isFading = false;
    private bool fadingToBattle = false;
    private Coroutine fadeCoroutine;
    
    private void Awake()
    {
        // Return right after destroying so the duplicate never creates sources or registers
        // listeners.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
        
        // Create audio sources if not assigned
        if (ambientSource == null)
        {
            // Fallback sources are children of this object so they live and die with the manager.
            GameObject ambientObj = new GameObject("AmbientMusicSource");
            ambientObj.transform.SetParent(transform);
            ambientSource = ambientObj.AddComponent<AudioSource>();
            ambientSource.loop = true;
            ambientSource.playOnAwake = false;
            ambientSource.spatialBlend = 0f; // 2D sound
            // Lower numbers mean higher priority in Unity; 64 is above the default 128, so music
            // is less likely to be culled by effects.
            ambientSource.priority = 64; // Priority for BGM (background music)
        }
        
        if (battleSource == null)
        {
            GameObject battleObj = new GameObject("BattleMusicSource");
            battleObj.transform.SetParent(transform);
            battleSource = battleObj.AddComponent<AudioSource>();
            battleSource.loop = true;
            battleSource.playOnAwake = false;
            battleSource.spatialBlend = 0f; // 2D sound
            battleSource.priority = 64; // Priority for BGM (background music)
        }
    }
    
    private void Start()
    {
        // Start playing ambient music
        if (ambientMusic != null && ambientSource != null)
        {
            ambientSource.clip = ambientMusic;
            // Full volume here means ambientVolume, the same level fades return to.
            ambientSource.volume = ambientVolume; // Start at full volume
            ambientSource.Play();
        }
        
        // Ensure battle music starts at zero volume
        if (battleMusic != null && battleSource != null)
        {
            battleSource.clip = battleMusic;
            // The battle clip is assigned but not played; it starts silent only once the fight
            // begins.
            battleSource.volume = 0f;
        }
        
        // Listen for boss death to stop battle music
        if (bossHealth != null)
        {
            bossHealth.OnDeath.AddListener(OnBossDefeated);
        }
        
        // Listen for player death to fade out music
        if (playerHealth == null)
        {
            // Without a player, death and respawn never reset the music.
            playerHealth = FindFirstObjectByType<PlayerHealth>();
        }
        if (playerHealth != null)
        {
            playerHealth.OnDeath.AddListener(OnPlayerDeath);
            playerHealth.OnRespawn.AddListener(OnPlayerRespawn);
            Debug.Log("BossBattleMusicManager: Player health listener registered");
        }
        else
        {
            Debug.LogWarning("BossBattleMusicManager: PlayerHealth not found! Player death music fade will not work.");
        }
    }
    
    private void OnDestroy()
    {
        if (bossHealth != null)
        {
            bossHealth.OnDeath.RemoveListener(OnBossDefeated);
        }
        
        if (playerHealth != null)
        {
            playerHealth.OnDeath.RemoveListener(OnPlayerDeath);
            playerHealth.OnRespawn.RemoveListener(OnPlayerRespawn);
        }
    }
    
    /// <summary>
    /// Drives only the direct crossfade; the coroutine paths set volumes themselves, and both write
    /// the same sources.
    /// </summary>
    private void Update()
    {
        // Manual fade update for better control
        if (isFading)
        {
            currentFadeTime += Time.deltaTime;
            // Clamp01 pins the last frame at exactly the target volumes; if fadeDuration is 0 the
            // division gives infinity or NaN instead.
            float fadeProgress = Mathf.Clamp01(currentFadeTime / fadeDuration);
            
            if (fadingToBattle)
            {
                // Reverse volumes: ambient fades OUT, battle fades IN
                ambientSource.volume = Mathf.Lerp(ambientVolume, 0f, fadeProgress);
                battleSource.volume = Mathf.Lerp(0f, battleVolume, fadeProgress);
            }
            else
            {
                // Battle fades OUT, ambient fades IN
                battleSource.volume = Mathf.Lerp(battleVolume, 0f, fadeProgress);
                ambientSource.volume = Mathf.Lerp(0f, ambientVolume, fadeProgress);
            }
            
            // End fade
            if (fadeProgress >= 1f)
            {
                isFading = false;
                
                // Stop the source that faded out
                if (fadingToBattle)
                {
                    ambientSource.Stop();
                }
                else
                {
                    battleSource.Stop();
                }
            }
        }
    }
    
    /// <summary>
    /// Start battle music (call when boss is alerted)
    /// </summary>
    public void StartBattleMusic()
    {
        // bossFightStarted stays true after the boss dies, so music cannot restart until
        // ResetMusicState runs on respawn.
        if (bossFightStarted || isBattleMusicPlaying) return;
        
        bossFightStarted = true;
        isBattleMusicPlaying = true;
        
        // Stop any existing fade coroutine
        if (fadeCoroutine != null)
        {
            StopCoroutine(fadeCoroutine);
        }
        
        // Check if we should fade out ambient first, then play battle music
        if (fadeOutBeforeBattle)
        {
            fadeCoroutine = StartCoroutine(FadeOutThenBattleMusic());
        }
        else
        {
            // Direct crossfade without silence
            if (battleMusic != null && battleSource != null)
            {
                if (!battleSource.isPlaying)
                {
                    battleSource.Play();
                }
                
                // Manual fade: ambient out, battle in
                isFading = true;
                fadingToBattle = true;
                currentFadeTime = 0f;
            }
        }
    }
    
    /// <summary>
    /// Fade out ambient music completely, then play battle music
    /// </summary>
    private System.Collections.IEnumerator FadeOutThenBattleMusic()
    {
        // Step 1: Manual fade out ambient music
        float fadeElapsed = 0f;
        // Fades from the current level, so an interrupted fade-in does not jump back up to
        // ambientVolume first.
        float startVolume = ambientSource.volume;
        
        // With fadeDuration 0 or less the loop is skipped and the volume drops at once.
        while (fadeElapsed < fadeDuration)
        {
            fadeElapsed += Time.deltaTime;
            // Progress can exceed 1 on the last frame; Lerp clamps it, and the assignment after
            // the loop sets the exact end value.
            float fadeProgress = fadeElapsed / fadeDuration;
            ambientSource.volume = Mathf.Lerp(startVolume, 0f, fadeProgress);
            yield return null;
        }
        
        ambientSource.volume = 0f;
        ambientSource.Stop();
        
        // Step 2: Wait for silence duration
        yield return new WaitForSeconds(silenceDuration);
        
        // Step 3: Manual fade in battle music
        if (battleMusic != null && battleSource != null)
        {
            if (!battleSource.isPlaying)
            {
                battleSource.Play();
            }
            
            fadeElapsed = 0f;
            // Reset to 0 in case the source was already audible, so the fade-in always starts from
            // silence.
            battleSource.volume = 0f;
            
            while (fadeElapsed < fadeDuration)
            {
                fadeElapsed += Time.deltaTime;
                float fadeProgress = fadeElapsed / fadeDuration;
                battleSource.volume = Mathf.Lerp(0f, battleVolume, fadeProgress);
                yield return null;
            }
            
            battleSource.volume = battleVolume;
        }
    }
    
    /// <summary>
    /// Called when boss is defeated - stop battle music and switch to ambient
    /// </summary>
    private void OnBossDefeated()
    {
        // Ignored when the fight never started, so ambient music is not restarted needlessly.
        if (!isBattleMusicPlaying) return;
        
        isBattleMusicPlaying = false;
        
        if (fadeCoroutine != null)
        {
            StopCoroutine(fadeCoroutine);
        }
        
        // Fade out battle music and resume ambient
        fadeCoroutine = StartCoroutine(FadeOutBattleMusic());
    }
    
    /// <summary>
    /// Fade out battle music and fade in ambient music
    /// </summary>
    private System.Collections.IEnumerator FadeOutBattleMusic()
    {
        // Manual fade out battle music
        if (battleSource != null && battleSource.isPlaying)
        {
            float fadeElapsed = 0f;
            float startVolume = battleSource.volume;
            
            while (fadeElapsed < fadeDuration)
            {
                fadeElapsed += Time.deltaTime;
                float fadeProgress = fadeElapsed / fadeDuration;
                battleSource.volume = Mathf.Lerp(startVolume, 0f, fadeProgress);
                yield return null;
            }
            
            battleSource.volume = 0f;
            battleSource.Stop();
        }
        
        // Resume ambient music with fade in
        if (ambientMusic != null && ambientSource != null)
        {
            // Ambient was stopped by the battle fade-out, so it restarts from the beginning of its
            // clip.
            if (!ambientSource.isPlaying)
            {
                ambientSource.Play();
            }
            
            // Manual fade in
            float fadeElapsed = 0f;
            ambientSource.volume = 0f;
            
            while (fadeElapsed < fadeDuration)
            {
                fadeElapsed += Time.deltaTime;
                float fadeProgress = fadeElapsed / fadeDuration;
                ambientSource.volume = Mathf.Lerp(0f, ambientVolume, fadeProgress);
                yield return null;
            }
            
            ambientSource.volume = ambientVolume;
        }
    }
    
    /// <summary>
    /// Stop all music (useful for boss death or scene transitions)
    /// </summary>
    public void StopAllMusic()
    {
        if (ambientSource != null && ambientSource.isPlaying)
        {
            ambientSource.Stop();
        }
        
        if (battleSource != null && battleSource.isPlaying)
        {
            battleSource.Stop();
        }
        
        // Also stop any active fade, the coroutine ones too, or they would play a track again
        isFading = false;
        if (fadeCoroutine != null)
        {
            StopCoroutine(fadeCoroutine);
        }
    }
    
    /// <summary>
    /// Called when player dies - fade out battle music
    /// </summary>
    private void OnPlayerDeath(bool isEnvironmentalDeath)
    {
        Debug.Log("BossBattleMusicManager: Player died, fading out battle music");
        
        // Fade out battle music and stop ambient
        if (isBattleMusicPlaying)
        {
            if (fadeCoroutine != null)
            {
                StopCoroutine(fadeCoroutine);
            }
            
            // Fade out battle music without waiting for ambient
            fadeCoroutine = StartCoroutine(FadeOutBattleMusicOnPlayerDeath());
        }
    }
    
    /// <summary>
    /// Called when player respawns - reset all music state to initial values
    /// </summary>
    private void OnPlayerRespawn()
    {
        Debug.Log("BossBattleMusicManager: Player respawned, resetting music state");
        
        // Reset ALL state variables to initial values
        ResetMusicState();
        
        // Always restart ambient music on respawn
        if (ambientMusic != null && ambientSource != null)
        {
            // ResetMusicState has just stopped the source, so this branch always runs after a
            // reset.
            if (!ambientSource.isPlaying)
            {
                // Ambient was stopped, restart it
                ambientSource.clip = ambientMusic;
                ambientSource.volume = ambientVolume;
                ambientSource.Play();
                Debug.Log("BossBattleMusicManager: Restarted ambient music after respawn");
            }
        }
    }
    
    /// <summary>
    /// Resets all music state variables to their initial values
    /// </summary>
    private void ResetMusicState()
    {
        Debug.Log("BossBattleMusicManager: Resetting all music state variables");
        
        // Reset boolean flags
        isBattleMusicPlaying = false;
        bossFightStarted = false;
        isFading = false;
        fadingToBattle = false;
        
        // Stop any ongoing fade coroutine
        if (fadeCoroutine != null)
        {
            StopCoroutine(fadeCoroutine);
            fadeCoroutine = null;
        }
        
        // Reset audio sources to initial state
        if (battleSource != null)
        {
            // Battle is left at volume 0, matching the state Start sets so the next fight fades in
            // from silence.
            battleSource.Stop();
            battleSource.volume = 0f;
        }
        
        if (ambientSource != null)
        {
            ambientSource.Stop();
            // Ambient is stopped but left at full volume; OnPlayerRespawn is what replays it.
            ambientSource.volume = ambientVolume;
        }
    }
    
    /// <summary>
    /// Fade out battle music on player death (without fading in ambient)
    /// </summary>
    private System.Collections.IEnumerator FadeOutBattleMusicOnPlayerDeath()
    {
        Debug.Log("BossBattleMusicManager: Fading out battle music due to player death");
        
        // Manual fade out battle music
        if (battleSource != null && battleSource.isPlaying)
        {
            float fadeElapsed = 0f;
            float startVolume = battleSource.volume;
            
            while (fadeElapsed < fadeDuration)
            {
                fadeElapsed += Time.deltaTime;
                float fadeProgress = fadeElapsed / fadeDuration;
                battleSource.volume = Mathf.Lerp(startVolume, 0f, fadeProgress);
                yield return null;
            }
            
            battleSource.volume = 0f;
            battleSource.Stop();
            Debug.Log("BossBattleMusicManager: Battle music stopped due to player death");
        }
        
        // Stop ambient music completely on player death (will restart on respawn)
        if (ambientSource != null && ambientSource.isPlaying)
        {
            ambientSource.Stop();
        }
    }
}
