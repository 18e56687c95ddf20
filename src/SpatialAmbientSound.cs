using UnityEngine;

/// <summary>
/// Plays ambient audio (wind, water, cave sounds, etc.) with spatial positioning
/// Makes the environment feel more alive and atmospheric
/// </summary>
public class SpatialAmbientSound : MonoBehaviour
{
    [Header("Audio Clip")]
    [Tooltip("Ambient sound to loop (wind, water, fire, cave ambience, etc.)")]
    public AudioClip ambientClip;

    [Header("Volume Settings")]
    [Tooltip("Base volume of the ambient sound")]
    [Range(0f, 1f)]
    public float volume = 0.5f;

    [Tooltip("Random volume variation (adds realism)")]
    [Range(0f, 0.3f)]
    public float volumeVariation = 0.1f;

    [Header("Spatial Settings")]
    [Tooltip("Minimum distance for full volume")]
    [Range(1f, 50f)]
    public float minDistance = 5f;

    [Tooltip("Maximum distance where sound becomes silent")]
    [Range(5f, 100f)]
    public float maxDistance = 30f;

    [Tooltip("How sound fades with distance")]
    public AudioRolloffMode rolloffMode = AudioRolloffMode.Linear;

    [Header("Pitch Settings")]
    [Tooltip("Base pitch of the sound")]
    [Range(0.5f, 2f)]
    public float pitch = 1f;

    [Tooltip("Random pitch variation (adds realism)")]
    [Range(0f, 0.3f)]
    public float pitchVariation = 0.05f;

    [Header("Loop Settings")]
    [Tooltip("Should the sound loop continuously?")]
    public bool loop = true;

    [Tooltip("If not looping, time between sound plays")]
    [Range(1f, 60f)]
    public float intervalMin = 5f;

    [Tooltip("If not looping, max time between sound plays")]
    [Range(1f, 60f)]
    public float intervalMax = 15f;

    [Header("Reverb (Optional)")]
    [Tooltip("Enable reverb for this ambient sound")]
    public bool enableReverb = false;

    [Tooltip("Reverb preset")]
    public AudioReverbPreset reverbPreset = AudioReverbPreset.Cave;

    [Header("Auto-Start")]
    [Tooltip("Automatically start playing on scene load")]
    public bool playOnAwake = true;

    // Private
    private AudioSource audioSource;
    // Nothing plays on its own until Play schedules a time, so play-on-awake off keeps it quiet.
    private float nextPlayTime = float.PositiveInfinity;
    private float targetVolume;
    private float targetPitch;

    void Awake()
    {
        // Get or add AudioSource
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }

        ConfigureAudioSource();
    }

    void Start()
    {
        if (playOnAwake && ambientClip != null)
        {
            Play();
        }
    }

    void Update()
    {
        // Handle non-looping ambient
        if (!loop && ambientClip != null && !audioSource.isPlaying && Time.time >= nextPlayTime)
        {
            Play();
        }
    }

    /// <summary>
    /// Configure AudioSource with all settings
    /// </summary>
    void ConfigureAudioSource()
    {
        // Playback is always started by this script in Start, never by Unity, so the varied volume
        // and pitch apply from the first sound.
        audioSource.playOnAwake = false;
        audioSource.loop = loop;
        audioSource.clip = ambientClip;
        
        // Spatial 3D sound
        audioSource.spatialBlend = 1f; // 3D sound
        audioSource.rolloffMode = rolloffMode;
        audioSource.minDistance = minDistance;
        audioSource.maxDistance = maxDistance;
        
        // Priority (lower = higher priority, environmental sounds should be low priority)
        audioSource.priority = 180;

        // Add reverb if enabled
        if (enableReverb)
        {
            // The reverb filter is added only when enabled; turning it off later does not remove
            // an existing filter.
            AudioReverbFilter reverb = GetComponent<AudioReverbFilter>();
            if (reverb == null)
            {
                reverb = gameObject.AddComponent<AudioReverbFilter>();
            }
            reverb.reverbPreset = reverbPreset;
        }
    }

    /// <summary>
    /// Start playing the ambient sound
    /// </summary>
    public void Play()
    {
        if (ambientClip == null || audioSource == null) return;

        // Apply volume variation
        targetVolume = volume + Random.Range(-volumeVariation, volumeVariation);
        targetVolume = Mathf.Clamp01(targetVolume);

        // Apply pitch variation
        targetPitch = pitch + Random.Range(-pitchVariation, pitchVariation);
        // Clamped to the same 0.5 to 2 range the base pitch slider allows.
        targetPitch = Mathf.Clamp(targetPitch, 0.5f, 2f);

        audioSource.volume = targetVolume;
        audioSource.pitch = targetPitch;

        if (loop)
        {
            // Looping ambient (wind, water, fire)
            if (!audioSource.isPlaying)
            {
                audioSource.Play();
            }
        }
        else
        {
            // One-shot ambient (random cave drip, creak, etc.)
            audioSource.PlayOneShot(ambientClip);
            // The wait is measured from the start of this one-shot, so a clip longer than the
            // interval plays back to back.
            ScheduleNextPlay();
        }
    }

    /// <summary>
    /// Stop playing the ambient sound
    /// </summary>
    public void Stop()
    {
        if (audioSource != null && audioSource.isPlaying)
        {
            audioSource.Stop();
        }
    }

    /// <summary>
    /// Fade out the ambient sound over time
    /// </summary>
    public void FadeOut(float duration)
    {
        StopAllCoroutines(); // a fade still running would write the volume too
        StartCoroutine(FadeOutCoroutine(duration));
    }

    /// <summary>
    /// Fade in the ambient sound over time
    /// </summary>
    public void FadeIn(float duration)
    {
        StopAllCoroutines(); // a fade still running would write the volume too
        StartCoroutine(FadeInCoroutine(duration));
    }

    /// <summary>
    /// Schedule next play time for non-looping ambient
    /// </summary>
    void ScheduleNextPlay()
    {
        // Expects intervalMin not greater than intervalMax; e.g. 5 and 15 give a gap of 5 to 15
        // seconds.
        float randomInterval = Random.Range(intervalMin, intervalMax);
        nextPlayTime = Time.time + randomInterval;
    }

    /// <summary>
    /// Coroutine for fading out
    /// </summary>
    System.Collections.IEnumerator FadeOutCoroutine(float duration)
    {
        float startVolume = audioSource.volume;
        float elapsed = 0f;

        // A duration of zero or less skips the loop and sets the final volume at once.
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            audioSource.volume = Mathf.Lerp(startVolume, 0f, elapsed / duration);
            yield return null;
        }

        audioSource.volume = 0f;
        // Stops the source after the fade, which ends a looping sound; a one-shot source resumes
        // through Update at the next scheduled time.
        audioSource.Stop();
    }

    /// <summary>
    /// Coroutine for fading in
    /// </summary>
    System.Collections.IEnumerator FadeInCoroutine(float duration)
    {
        // Fade-in goes up to the last picked volume; before any Play that value is zero, so the
        // fade stays silent.
        audioSource.volume = 0f;
        
        if (!audioSource.isPlaying)
        {
            audioSource.Play();
        }

        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            audioSource.volume = Mathf.Lerp(0f, targetVolume, elapsed / duration);
            yield return null;
        }

        audioSource.volume = targetVolume;
    }

    /// <summary>
    /// Draw gizmos to visualize range in editor
    /// </summary>
    void OnDrawGizmosSelected()
    {
        // Min distance (full volume)
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(transform.position, minDistance);

        // Max distance (silence)
        Gizmos.color = new Color(0f, 1f, 1f, 0.3f);
        Gizmos.DrawWireSphere(transform.position, maxDistance);
    }
}
