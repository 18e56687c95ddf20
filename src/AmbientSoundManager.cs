/*
 * Plays cave-style ambience through two child 2D AudioSources that Awake creates: one for a
 * looping clip and one for occasional one-shot clips. When enabled, a reverb filter is attached to
 * each. Start begins the loop and schedules the first random sound. Update then plays a random
 * clip whenever the scheduled time passes and picks the next time.
 */
using UnityEngine;

public class AmbientSoundManager : MonoBehaviour
{
    [Header("Ambient Loop")]
    [Tooltip("Looping ambient sound (wind, cave atmosphere, etc.)")]
    public AudioClip ambientLoop;
    
    [Range(0f, 1f)]
    [Tooltip("Volume for ambient loop")]
    public float ambientVolume = 0.2f;
    
    [Header("Random Sounds")]
    [Tooltip("Random one-shot sounds to play occasionally (drips, echoes, rocks)")]
    public AudioClip[] randomSounds;
    
    [Range(0f, 1f)]
    [Tooltip("Volume for random sounds")]
    public float randomSoundsVolume = 0.3f;
    
    [Tooltip("Minimum time between random sounds")]
    public float randomSoundIntervalMin = 5f;
    
    [Tooltip("Maximum time between random sounds")]
    public float randomSoundIntervalMax = 15f;
    
    [Range(0f, 0.3f)]
    [Tooltip("Pitch variation for random sounds")]
    public float randomSoundPitchVariation = 0.1f;

    [Header("Reverb Settings")]
    [Tooltip("Enable reverb on ambient sounds")]
    public bool enableReverb = true;
    
    [Tooltip("Reverb preset")]
    public AudioReverbPreset reverbPreset = AudioReverbPreset.Cave;
    
    [Tooltip("Reverb room level")]
    [Range(-10000f, 0f)]
    public float reverbRoomLevel = -1000f;
    
    [Tooltip("Reverb dry level")]
    [Range(-10000f, 0f)]
    public float reverbDryLevel = 0f;
    
    private AudioSource loopSource;
    private AudioSource randomSource;
    private float nextRandomSoundTime;
    
    void Awake()
    {
        GameObject loopObj = new GameObject("AmbientLoopSource");
        loopObj.transform.SetParent(transform);
        loopSource = loopObj.AddComponent<AudioSource>();
        loopSource.loop = true;
        loopSource.playOnAwake = false;
        // A spatial blend of 0 makes the source fully 2D, so volume does not depend on where the
        // camera or listener is.
        loopSource.spatialBlend = 0f;
        loopSource.priority = 200;

        GameObject randomObj = new GameObject("RandomSoundSource");
        randomObj.transform.SetParent(transform);
        randomSource = randomObj.AddComponent<AudioSource>();
        randomSource.loop = false;
        randomSource.playOnAwake = false;
        randomSource.spatialBlend = 0f;
        // In Unity a higher priority number means lower importance, so these one-shots are dropped
        // before the loop when voices run short.
        randomSource.priority = 220;

        if (enableReverb)
        {
            ApplyReverb(loopSource);
            ApplyReverb(randomSource);
        }
    }
    
    void Start()
    {
        if (ambientLoop != null)
        {
            loopSource.clip = ambientLoop;
            loopSource.volume = ambientVolume;
            loopSource.Play();
        }
        
        ScheduleNextRandomSound();
    }
    
    void Update()
    {
        // With no clips assigned, nothing is played or rescheduled.
        if (randomSounds == null || randomSounds.Length == 0)
            return;
        
        // Time.time is scaled, so the gaps between sounds stretch while the game is in slow
        // motion.
        if (Time.time >= nextRandomSoundTime)
        {
            PlayRandomSound();
            ScheduleNextRandomSound();
        }
    }
    
    void PlayRandomSound()
    {
        if (randomSounds == null || randomSounds.Length == 0 || randomSource == null)
            return;
        
        AudioClip sound = randomSounds[Random.Range(0, randomSounds.Length)];
        if (sound != null)
        {
            // The pitch is set on the shared source before each one-shot. Example: a variation of
            // 0.1 gives a pitch between 0.9 and 1.1.
            randomSource.pitch = 1f + Random.Range(-randomSoundPitchVariation, randomSoundPitchVariation);
            randomSource.PlayOneShot(sound, randomSoundsVolume);
        }
    }
    
    void ScheduleNextRandomSound()
    {
        // Example: with the defaults of 5 and 15, the next sound comes 5 to 15 seconds after this
        // one.
        nextRandomSoundTime = Time.time + Random.Range(randomSoundIntervalMin, randomSoundIntervalMax);
    }
    
    void ApplyReverb(AudioSource source)
    {
        if (source == null)
            return;
        
        // An existing filter is reused, so applying reverb again does not stack a second filter.
        AudioReverbFilter reverbFilter = source.GetComponent<AudioReverbFilter>();
        if (reverbFilter == null)
            reverbFilter = source.gameObject.AddComponent<AudioReverbFilter>();
        
        reverbFilter.reverbPreset = reverbPreset;
        reverbFilter.dryLevel = reverbDryLevel;
        reverbFilter.room = reverbRoomLevel;
    }
}
