using UnityEngine;

/// <summary>
/// Simple ambient audio that plays on an attached AudioSource.
/// Just attach to a GameObject and assign an audio clip - done!
/// </summary>
public class SpatialAmbientAudio : MonoBehaviour
{
    [Header("Audio Settings")]
    [Tooltip("Ambient audio clip to play on loop")]
    public AudioClip ambientClip;

    [Tooltip("Volume of the ambient sound (0-1)")]
    [Range(0f, 1f)]
    public float volume = 0.5f;

    [Header("Spatial Settings")]
    [Tooltip("Enable 3D spatial audio")]
    public bool use3DAudio = true;

    [Tooltip("Minimum distance for full volume")]
    [Range(0f, 100f)]
    public float minDistance = 5f;

    [Tooltip("Maximum distance before sound is inaudible")]
    [Range(0f, 500f)]
    public float maxDistance = 50f;

    [Tooltip("Volume rolloff mode")]
    public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;

    [Tooltip("How spatial the sound is (0 = 2D, 1 = 3D)")]
    [Range(0f, 1f)]
    public float spatialBlend = 1f;

    [Header("Optional Settings")]
    [Tooltip("Start playing automatically")]
    public bool playOnAwake = true;

    [Tooltip("Random pitch variation on start (0 = none)")]
    [Range(0f, 0.3f)]
    public float pitchVariation = 0f;

    private AudioSource audioSource;

    void Awake()
    {
        SetupAudioSource();
    }

    void Start()
    {
        // Without a clip nothing plays, even if playOnAwake is set.
        if (playOnAwake && ambientClip != null)
        {
            Play();
        }
    }

    /// <summary>
    /// Setup the AudioSource component with settings
    /// </summary>
    void SetupAudioSource()
    {
        // Get or add AudioSource component to THIS GameObject
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }

        // Simple audio source configuration
        audioSource.clip = ambientClip;
        audioSource.volume = volume;
        audioSource.loop = true;  // Always loop for ambient
        // Must match the component flag so Unity does not start playback before Start decides
        // whether to play.
        audioSource.playOnAwake = playOnAwake;

        // Spatial settings
        if (use3DAudio)
        {
            // Distance settings apply only in 3D mode; in 2D mode the source keeps whatever
            // distances it already had.
            audioSource.spatialBlend = spatialBlend;
            audioSource.rolloffMode = rolloffMode;
            audioSource.minDistance = minDistance;
            audioSource.maxDistance = maxDistance;
        }
        else
        {
            audioSource.spatialBlend = 0f;  // 2D sound
        }

        // Random pitch variation
        if (pitchVariation > 0f)
        {
            // Pitch is picked once per Awake, e.g. variation 0.1 gives a pitch between 0.9 and 1.1
            // for this object's lifetime.
            audioSource.pitch = 1f + Random.Range(-pitchVariation, pitchVariation);
        }
    }

    /// <summary>
    /// Start playing the ambient sound
    /// </summary>
    public void Play()
    {
        // Calling Play while already playing does nothing, so the clip never restarts from the
        // top.
        if (audioSource != null && !audioSource.isPlaying)
        {
            audioSource.Play();
            Debug.Log($"SpatialAmbientAudio: Playing {ambientClip?.name}");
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
    /// Fade in volume over time
    /// </summary>
    public void FadeIn(float duration)
    {
        // Fades toward the configured volume; if playing is already going, the volume drops to
        // zero first and then rises.
        StopAllCoroutines(); // a fade still running would write the volume too
        StartCoroutine(FadeAudio(0f, volume, duration));
    }

    /// <summary>
    /// Fade out volume over time
    /// </summary>
    public void FadeOut(float duration)
    {
        // Fades out from the current volume rather than the configured one, so a fade-out during a
        // fade-in has no jump.
        StopAllCoroutines(); // a fade still running would write the volume too
        StartCoroutine(FadeAudio(audioSource.volume, 0f, duration));
    }

    /// <summary>
    /// Coroutine for fading audio volume
    /// </summary>
    System.Collections.IEnumerator FadeAudio(float fromVolume, float toVolume, float duration)
    {
        if (audioSource == null) yield break;

        // A fade toward silence must not start a stopped source; only a fade toward audible volume
        // starts playback.
        if (!audioSource.isPlaying && toVolume > 0)
        {
            audioSource.Play();
        }

        // Fade runs on frame time; a duration of zero or less skips the loop and sets the final
        // volume at once, so no division by zero happens.
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            audioSource.volume = Mathf.Lerp(fromVolume, toVolume, elapsed / duration);
            yield return null;
        }

        audioSource.volume = toVolume;

        // Fading fully out also stops the source, so a later FadeIn or Play starts it from the
        // beginning of the clip.
        if (toVolume == 0f && audioSource.isPlaying)
        {
            audioSource.Stop();
        }
    }

    void OnDrawGizmos()
    {
        // Draw spatial audio range in editor
        if (use3DAudio)
        {
            // Min distance (full volume)
            Gizmos.color = new Color(0f, 1f, 0f, 0.4f);
            Gizmos.DrawWireSphere(transform.position, minDistance);

            // Max distance (silent)
            Gizmos.color = new Color(1f, 1f, 0f, 0.3f);
            Gizmos.DrawWireSphere(transform.position, maxDistance);
        }
    }
}
