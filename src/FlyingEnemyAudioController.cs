/*
 * Plays state-driven sound for a flying enemy by polling its EnemyHealth, its movement script and
 * its Rigidbody2D in Update each frame, rather than being told of changes. Awake resolves or
 * creates three AudioSources (one-shots, a looping idle/chasing bed, and a death decay loop) and
 * picks the first of three movement scripts found on the object. Start then hooks the death event
 * and starts the idle loop. While the enemy is alive, Update compares health with the last value
 * it saw to play hit sounds, crossfades the loop when the player enters or leaves chase range, and
 * plays a dive sound when a fast descent begins. Once the enemy is dead, Update fades the loop
 * out; when the body is locked to the ground, it plays impact and explosion one-shots and a timed
 * decay loop a single time.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Controls audio for flying enemies (SimpleFlyingEnemy, MossmirEnemy, FlyingEnemy).
/// Handles idle/chasing state transitions, attack sounds, hit sounds, and death audio sequence.
/// </summary>
[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(EnemyHealth))]
public class FlyingEnemyAudioController : EnemyAudioController
{
    [Header("References")]
    [Tooltip("Main audio source for one-shot sounds")]
    public AudioSource audioSource;
    
    /// <summary>
    /// Kept apart from audioSource so that the crossfade and fade-out coroutines can change this
    /// volume and stop it without touching one-shots already playing.
    /// </summary>
    [Tooltip("Separate audio source for looping sounds")]
    public AudioSource loopAudioSource;
    
    /// <summary>
    /// Has its own source because StopLoop silences and stops loopAudioSource at death, which would
    /// otherwise cut the decay sound off.
    /// </summary>
    [Tooltip("Separate audio source for death decay sound")]
    public AudioSource deathDecayAudioSource;
    
    [Tooltip("Reference to SimpleFlyingEnemy script")]
    public SimpleFlyingEnemy simpleFlyingEnemy;
    
    [Tooltip("Reference to MossmirEnemy script")]
    public MossmirEnemy mossmirEnemy;
    
    [Tooltip("Reference to FlyingEnemy script (legacy support)")]
    public FlyingEnemy flyingEnemy;
    
    [Tooltip("Reference to enemy Rigidbody2D")]
    public Rigidbody2D rb;
    
    [Tooltip("Reference to EnemyDeathEffect script for VFX sync")]
    public EnemyDeathEffect deathEffect;
    
    /// <summary>
    /// Both distances and the rolloff mode are copied onto the sources only in Awake, so changing
    /// them at runtime has no effect.
    /// </summary>
    [Header("Spatial Audio Settings")]
    [Tooltip("Minimum distance for 3D audio (full volume within this range)")]
    public float minDistance = 5f;
    
    [Tooltip("Maximum distance for 3D audio (silent beyond this range)")]
    public float maxDistance = 50f;
    
    [Tooltip("Audio rolloff curve type")]
    public AudioRolloffMode rolloffMode = AudioRolloffMode.Linear;

    [Header("Idle Sounds (Not Chasing)")]
    [Tooltip("Looping sound when idle/patrolling")]
    public AudioClip idleLoopSound;
    
    [Tooltip("Volume for idle loop")]
    [Range(0f, 1f)]
    public float idleLoopVolume = 0.4f;
    
    [Tooltip("Pitch for idle loop")]
    [Range(0.5f, 2f)]
    public float idleLoopPitch = 1f;

    [Header("Chasing Sounds")]
    [Tooltip("Looping sound when actively chasing player")]
    public AudioClip chasingLoopSound;
    
    [Tooltip("Volume for chasing loop")]
    [Range(0f, 1f)]
    public float chasingLoopVolume = 0.6f;
    
    [Tooltip("Pitch for chasing loop")]
    [Range(0.5f, 2f)]
    public float chasingLoopPitch = 1.2f;
    
    /// <summary>
    /// CrossfadeLoop spends half of this fading out and half fading in, so 0.5 gives 0.25 s each.
    /// FadeOutLoop uses the full value.
    /// </summary>
    [Tooltip("Time to fade between idle and chasing")]
    public float stateFadeTime = 0.5f;

    [Header("Dive Attack Sounds")]
    [Tooltip("Sounds when starting dive attack")]
    public AudioClip[] diveAttackSounds;
    
    [Tooltip("Volume for dive attack sounds")]
    [Range(0f, 1f)]
    public float diveAttackVolume = 0.8f;
    
    [Tooltip("Pitch for dive attack sounds")]
    [Range(0.5f, 2f)]
    public float diveAttackPitch = 1f;

    [Header("Hit Sounds")]
    [Tooltip("Sounds when taking damage")]
    public AudioClip[] hitSounds;
    
    [Tooltip("Volume for hit sounds")]
    [Range(0f, 1f)]
    public float hitVolume = 0.6f;
    
    [Tooltip("Pitch for hit sounds")]
    [Range(0.5f, 2f)]
    public float hitPitch = 1f;

    [Header("Death Sequence")]
    [Tooltip("Sound when taking last hit (initial death)")]
    public AudioClip[] lastHitSounds;
    
    [Tooltip("Volume for last hit sound")]
    [Range(0f, 1f)]
    public float lastHitVolume = 0.8f;
    
    [Tooltip("Pitch for last hit sound")]
    [Range(0.5f, 2f)]
    public float lastHitPitch = 1f;
    
    [Tooltip("Sounds when dead body impacts ground")]
    public AudioClip[] groundImpactSounds;
    
    [Tooltip("Volume for ground impact sounds")]
    [Range(0f, 1f)]
    public float groundImpactVolume = 0.7f;
    
    [Tooltip("Pitch for ground impact sounds")]
    [Range(0.5f, 2f)]
    public float groundImpactPitch = 1f;
    
    [Tooltip("Sounds for death explosion effect")]
    public AudioClip[] deathExplosionSounds;
    
    [Tooltip("Volume for death explosion sounds")]
    [Range(0f, 1f)]
    public float deathExplosionVolume = 0.8f;
    
    [Tooltip("Pitch for death explosion sounds")]
    [Range(0.5f, 2f)]
    public float deathExplosionPitch = 1f;
    
    [Tooltip("Sound for death decay (plays once with delay)")]
    public AudioClip deathDecaySound;
    
    /// <summary>
    /// Used only when no EnemyDeathEffect is found; otherwise that component's orange phase delay
    /// replaces it.
    /// </summary>
    [Tooltip("Delay before playing death decay sound")]
    public float deathDecayDelay = 0.3f;
    
    /// <summary>
    /// The decay source loops and is stopped after this many seconds, so a 0.8 s clip with a
    /// duration of 2 plays about two and a half times.
    /// </summary>
    [Tooltip("Duration to play the death decay sound (loops if needed)")]
    public float deathDecayDuration = 2f;
    
    [Tooltip("Volume for death decay loop")]
    [Range(0f, 1f)]
    public float deathDecayVolume = 0.5f;
    
    [Tooltip("Pitch for death decay loop")]
    [Range(0.5f, 2f)]
    public float deathDecayPitch = 1f;

    // Internal state
    private EnemyHealth enemyHealth;
    /// <summary>
    /// Latches on the first frame EnemyHealth reports death, so the loop fade-out starts only once.
    /// </summary>
    private bool isDead = false;
    /// <summary>
    /// Starts false to match the idle loop that Start begins, so the first frame in range triggers
    /// SwitchToChasing.
    /// </summary>
    private bool wasChasing = false;
    /// <summary>
    /// Baseline for damage detection, taken in Start and updated only when health falls below it.
    /// </summary>
    private int lastHealth;
    /// <summary>
    /// Handle to whichever fade is running, so a new fade can stop it first instead of two
    /// coroutines fighting over the volume.
    /// </summary>
    private Coroutine loopFadeCoroutine;
    /// <summary>
    /// Previous frame's dive state, used to play the dive sound only on the frame a dive begins.
    /// </summary>
    private bool isDiving = false;
    /// <summary>
    /// Stops the ground impact, explosion and decay sounds from being played more than once.
    /// </summary>
    private bool deathSoundsPlayed = false;
    private const float HIT_SOUND_COOLDOWN = 0.15f;
    /// <summary>
    /// Starts at -1 so the first hit always passes the cooldown check, because Time.time is never
    /// negative.
    /// </summary>
    private float lastHitSoundTime = -1f;

    void Awake()
    {
        // Get or create audio sources
        if (audioSource == null)
        {
            // RequireComponent guarantees an AudioSource on this object, so this lookup finds one.
            audioSource = GetComponent<AudioSource>();
        }
        
        // Configure spatial audio for main audio source
        ConfigureSpatialAudio(audioSource);
        
        // Create loop audio source if not assigned
        if (loopAudioSource == null)
        {
            // The child sits at local zero, so it follows the enemy and is heard from the same
            // position as the main source.
            GameObject loopObj = new GameObject("LoopAudioSource");
            loopObj.transform.SetParent(transform);
            loopObj.transform.localPosition = Vector3.zero;
            loopAudioSource = loopObj.AddComponent<AudioSource>();
            loopAudioSource.loop = true;
            loopAudioSource.playOnAwake = false;
            // Copies the main source's mixer group so the generated source is routed the same way.
            loopAudioSource.outputAudioMixerGroup = audioSource.outputAudioMixerGroup;
            ConfigureSpatialAudio(loopAudioSource);
        }
        
        // Create death decay audio source if not assigned
        if (deathDecayAudioSource == null)
        {
            GameObject decayObj = new GameObject("DeathDecayAudioSource");
            decayObj.transform.SetParent(transform);
            decayObj.transform.localPosition = Vector3.zero;
            deathDecayAudioSource = decayObj.AddComponent<AudioSource>();
            deathDecayAudioSource.loop = true;
            deathDecayAudioSource.playOnAwake = false;
            deathDecayAudioSource.outputAudioMixerGroup = audioSource.outputAudioMixerGroup;
            ConfigureSpatialAudio(deathDecayAudioSource);
        }

        // Get components
        enemyHealth = GetComponent<EnemyHealth>();
        // Assigned without a null check, so a value set in the Inspector is replaced. The lookup
        // order (SimpleFlyingEnemy, then MossmirEnemy, then FlyingEnemy) matches the order
        // IsEnemyChasing and IsEnemyDiving test the fields.
        simpleFlyingEnemy = GetComponent<SimpleFlyingEnemy>();
        if (simpleFlyingEnemy == null)
        {
            mossmirEnemy = GetComponent<MossmirEnemy>();
            if (mossmirEnemy == null)
            {
                flyingEnemy = GetComponent<FlyingEnemy>();
            }
        }
        
        if (rb == null)
        {
            rb = GetComponent<Rigidbody2D>();
        }
        
        if (deathEffect == null)
        {
            deathEffect = GetComponent<EnemyDeathEffect>();
        }
    }
    
    /// <summary>
    /// Configures an AudioSource for 3D spatial audio with panning and rolloff.
    /// </summary>
    void ConfigureSpatialAudio(AudioSource source)
    {
        // Lets Awake pass a possibly missing source without checking it first.
        if (source == null) return;
        
        // Enable 3D spatial audio
        source.spatialBlend = 1.0f; // 1.0 = fully 3D
        source.rolloffMode = rolloffMode;
        source.minDistance = minDistance;
        source.maxDistance = maxDistance;
    }

    void Start()
    {
        // Subscribe to death event
        if (enemyHealth != null)
        {
            // PlayLastHitSound runs from the death event rather than from Update, so the last-hit
            // sound plays at the moment of death. OnDestroy removes the listener.
            enemyHealth.OnDeath.AddListener(PlayLastHitSound);
            lastHealth = enemyHealth.currentHealth;
        }
        
        // Start with idle sound if not chasing
        if (idleLoopSound != null && loopAudioSource != null)
        {
            // The idle loop starts at full volume without a crossfade, since nothing is playing
            // yet.
            loopAudioSource.clip = idleLoopSound;
            loopAudioSource.pitch = idleLoopPitch;
            loopAudioSource.volume = idleLoopVolume;
            loopAudioSource.Play();
        }
    }

    void Update()
    {
        // Without EnemyHealth, no audio reacts to death, damage, chasing or diving, because every
        // check below depends on it.
        if (enemyHealth == null) return;

        // Check death state - only process once (outside the !isDead check so it catches locked-to-ground later)
        if (enemyHealth.IsDead)
        {
            // The first dead frame fades out the idle or chase loop. The death one-shots wait
            // until the body is locked to the ground.
            if (!isDead)
            {
                isDead = true;
                StopLoop();
                // If locked to ground, trigger death sounds immediately
                if (enemyHealth.IsLockedToGround && !deathSoundsPlayed)
                {
                    // This branch covers an enemy that is already locked to the ground on the
                    // frame its death is first seen.
                    deathSoundsPlayed = true;
                    PlayGroundImpactSound();
                    PlayDeathExplosionSound();
                    StartDeathDecayLoop();
                    return;
                }
            }
            else if (!deathSoundsPlayed && enemyHealth.IsLockedToGround)
            {
                // Enemy is locked to ground but we haven't played death sounds yet
                deathSoundsPlayed = true;
                // This branch covers a later frame, when the body lands some time after dying;
                // deathSoundsPlayed keeps it from running again.
                PlayGroundImpactSound();
                PlayDeathExplosionSound();
                StartDeathDecayLoop();
            }
            // Dead enemies skip the hit, chase and dive checks entirely.
            return;
        }

        // Check for hit sounds
        int currentHealth = enemyHealth.currentHealth;
        // Several damage events in one frame show up as a single drop in health, so they produce
        // one hit sound.
        if (currentHealth < lastHealth)
        {
            // Enemy took damage
            if (Time.time >= lastHitSoundTime + HIT_SOUND_COOLDOWN)
            {
                // With the 0.15 s cooldown, a hit at 1.00 s plays, a hit at 1.10 s is silent, and
                // a hit at 1.16 s plays again.
                PlayHitSound();
                lastHitSoundTime = Time.time;
            }
            // Updated even when the sound was skipped by the cooldown, so a silent hit is not
            // replayed on the next frame.
            lastHealth = currentHealth;
        }

        // Check chasing state
        bool isChasing = IsEnemyChasing();
        // Switching only when the state changes stops the crossfade from restarting every frame.
        if (isChasing != wasChasing)
        {
            if (isChasing)
            {
                SwitchToChasing();
            }
            else
            {
                SwitchToIdle();
            }
            wasChasing = isChasing;
        }

        // Check diving state
        bool isCurrentlyDiving = IsEnemyDiving();
        // Plays only on the transition into a dive, not on every frame of the dive.
        if (isCurrentlyDiving && !isDiving)
        {
            // Just started diving
            PlayDiveAttackSound();
        }
        isDiving = isCurrentlyDiving;
    }

    bool IsEnemyChasing()
    {
        // Each branch looks up the player by tag on every call, which means every frame. It
        // measures 2D distance, ignoring z, so with a detectionRange of 8 a player 7.5 units away
        // counts as chasing. With no tagged player, the enemy is treated as not chasing.
        if (simpleFlyingEnemy != null)
        {
            // SimpleFlyingEnemy uses distance-based detection (2D world space)
            Transform player = GameObject.FindGameObjectWithTag("Player")?.transform;
            if (player == null) return false;
            float distance = Vector2.Distance(transform.position, player.position);
            return distance <= simpleFlyingEnemy.detectionRange;
        }
        else if (mossmirEnemy != null)
        {
            // MossmirEnemy uses distance-based detection (2D world space)
            Transform player = GameObject.FindGameObjectWithTag("Player")?.transform;
            if (player == null) return false;
            float distance = Vector2.Distance(transform.position, player.position);
            return distance <= mossmirEnemy.detectionRange;
        }
        else if (flyingEnemy != null)
        {
            // FlyingEnemy uses distance-based detection (2D world space)
            Transform player = GameObject.FindGameObjectWithTag("Player")?.transform;
            if (player == null) return false;
            float distance = Vector2.Distance(transform.position, player.position);
            return distance <= flyingEnemy.detectionRange;
        }
        // With none of the three movement scripts present, the enemy never counts as chasing, so
        // the idle loop keeps playing.
        return false;
    }

    bool IsEnemyDiving()
    {
        if (simpleFlyingEnemy != null)
        {
            // Check if moving downward fast
            if (rb == null) return false;
            // The dive threshold is half the script's dive speed, so a diveSpeed of 10 counts as
            // diving once the vertical velocity drops below -5.
            return rb.linearVelocity.y < -simpleFlyingEnemy.diveSpeed * 0.5f;
        }
        else if (mossmirEnemy != null)
        {
            // Check if moving downward fast
            if (rb == null) return false;
            return rb.linearVelocity.y < -mossmirEnemy.diveSpeed * 0.5f;
        }
        else if (flyingEnemy != null)
        {
            // Check if moving downward fast
            if (rb == null) return false;
            return rb.linearVelocity.y < -flyingEnemy.diveSpeed * 0.5f;
        }
        // Without a known movement script, no dive sound ever plays.
        return false;
    }

    void SwitchToIdle()
    {
        // If the idle clip is missing, the current loop keeps playing, although Update still
        // records the state change.
        if (idleLoopSound == null || loopAudioSource == null) return;
        
        if (loopFadeCoroutine != null)
        {
            // Stops a crossfade or fade-out that is still running before starting the new one.
            StopCoroutine(loopFadeCoroutine);
        }
        
        loopFadeCoroutine = StartCoroutine(CrossfadeLoop(idleLoopSound, idleLoopVolume, idleLoopPitch));
    }

    void SwitchToChasing()
    {
        if (chasingLoopSound == null || loopAudioSource == null) return;
        
        if (loopFadeCoroutine != null)
        {
            StopCoroutine(loopFadeCoroutine);
        }
        
        loopFadeCoroutine = StartCoroutine(CrossfadeLoop(chasingLoopSound, chasingLoopVolume, chasingLoopPitch));
    }

    IEnumerator CrossfadeLoop(AudioClip newClip, float targetVolume, float targetPitch)
    {
        if (loopAudioSource == null) yield break;
        
        // With a stateFadeTime of 0, both while loops are skipped, and the clip switches instantly
        // to its target volume.
        float fadeOutTime = stateFadeTime * 0.5f;
        float fadeInTime = stateFadeTime * 0.5f;
        
        // Fade out current
        float startVolume = loopAudioSource.volume;
        float elapsed = 0f;
        
        while (elapsed < fadeOutTime)
        {
            elapsed += Time.deltaTime;
            // On the last step, elapsed can pass fadeOutTime; Mathf.Lerp clamps the ratio, so the
            // volume does not go below zero.
            loopAudioSource.volume = Mathf.Lerp(startVolume, 0f, elapsed / fadeOutTime);
            yield return null;
        }
        
        // Sets exactly zero in case the last frame's lerp stopped just short.
        loopAudioSource.volume = 0f;
        
        // Switch clip
        loopAudioSource.clip = newClip;
        // The pitch changes while the volume is at zero, so the jump in pitch is not heard.
        loopAudioSource.pitch = targetPitch;
        
        // Play is called only when the source is not playing, such as after FadeOutLoop has
        // stopped it.
        if (!loopAudioSource.isPlaying)
        {
            loopAudioSource.Play();
        }
        
        // Fade in new
        elapsed = 0f;
        while (elapsed < fadeInTime)
        {
            elapsed += Time.deltaTime;
            loopAudioSource.volume = Mathf.Lerp(0f, targetVolume, elapsed / fadeInTime);
            yield return null;
        }
        
        // Snaps to the exact target after the per-frame lerp steps.
        loopAudioSource.volume = targetVolume;
    }

    void StopLoop()
    {
        if (loopAudioSource == null) return;
        
        if (loopFadeCoroutine != null)
        {
            StopCoroutine(loopFadeCoroutine);
        }
        
        // Interrupts any crossfade in progress, and the fade-out starts from whatever volume that
        // crossfade had reached.
        loopFadeCoroutine = StartCoroutine(FadeOutLoop());
    }

    IEnumerator FadeOutLoop()
    {
        if (loopAudioSource == null) yield break;
        
        float startVolume = loopAudioSource.volume;
        float elapsed = 0f;
        float fadeTime = stateFadeTime;
        
        while (elapsed < fadeTime)
        {
            elapsed += Time.deltaTime;
            loopAudioSource.volume = Mathf.Lerp(startVolume, 0f, elapsed / fadeTime);
            yield return null;
        }
        
        loopAudioSource.volume = 0f;
        // Stopping the source leaves it silent, so CrossfadeLoop would need to call Play again to
        // resume it.
        loopAudioSource.Stop();
    }

    void PlayDiveAttackSound()
    {
        if (diveAttackSounds == null || diveAttackSounds.Length == 0 || audioSource == null) return;
        
        // Random.Range with integer arguments excludes the upper bound, so the index always falls
        // inside the array. A null entry is skipped silently.
        AudioClip clip = diveAttackSounds[Random.Range(0, diveAttackSounds.Length)];
        if (clip != null)
        {
            // The source pitch also applies to its playing one-shots, so it stays at this
            // sound's pitch; each one-shot sets its own.
            audioSource.pitch = diveAttackPitch;
            // PlayOneShot scales the clip by this volume on top of the source volume, which stays
            // at its default here.
            audioSource.PlayOneShot(clip, diveAttackVolume);
        }
    }

    void PlayHitSound()
    {
        if (hitSounds == null || hitSounds.Length == 0 || audioSource == null) return;
        
        AudioClip clip = hitSounds[Random.Range(0, hitSounds.Length)];
        if (clip != null)
        {
            audioSource.pitch = hitPitch;
            audioSource.PlayOneShot(clip, hitVolume);
        }
    }

    /// <summary>
    /// Runs from the OnDeath event, not from Update.
    /// </summary>
    void PlayLastHitSound()
    {
        if (lastHitSounds == null || lastHitSounds.Length == 0 || audioSource == null) return;
        
        AudioClip clip = lastHitSounds[Random.Range(0, lastHitSounds.Length)];
        if (clip != null)
        {
            audioSource.pitch = lastHitPitch;
            audioSource.PlayOneShot(clip, lastHitVolume);
        }
    }

    void PlayGroundImpactSound()
    {
        if (groundImpactSounds == null || groundImpactSounds.Length == 0 || audioSource == null) return;
        
        AudioClip clip = groundImpactSounds[Random.Range(0, groundImpactSounds.Length)];
        if (clip != null)
        {
            audioSource.pitch = groundImpactPitch;
            audioSource.PlayOneShot(clip, groundImpactVolume);
        }
    }

    void PlayDeathExplosionSound()
    {
        if (deathExplosionSounds == null || deathExplosionSounds.Length == 0 || audioSource == null) return;
        
        AudioClip clip = deathExplosionSounds[Random.Range(0, deathExplosionSounds.Length)];
        if (clip != null)
        {
            audioSource.pitch = deathExplosionPitch;
            audioSource.PlayOneShot(clip, deathExplosionVolume);
        }
    }

    void StartDeathDecayLoop()
    {
        if (deathDecaySound == null || deathDecayAudioSource == null) return;
        
        // Sync with orange phase duration if available
        float delay = deathEffect != null ? deathEffect.orangeDeathAnimationDelay : deathDecayDelay;
        
        StartCoroutine(PlayDeathDecayDelayed(delay, deathDecayDuration));
    }

    IEnumerator PlayDeathDecayDelayed(float delay, float duration)
    {
        // Not stored in loopFadeCoroutine, so StopLoop never cancels it.
        yield return new WaitForSeconds(delay);
        
        if (deathDecayAudioSource != null && deathDecaySound != null)
        {
            deathDecayAudioSource.clip = deathDecaySound;
            deathDecayAudioSource.pitch = deathDecayPitch;
            deathDecayAudioSource.volume = deathDecayVolume;
            deathDecayAudioSource.loop = true;
            deathDecayAudioSource.Play();
            
            // Stop after duration
            yield return new WaitForSeconds(duration);
            
            // Checks again after the wait, because the source may have been destroyed or already
            // stopped.
            if (deathDecayAudioSource != null && deathDecayAudioSource.isPlaying)
            {
                deathDecayAudioSource.Stop();
            }
        }
    }

    void OnDestroy()
    {
        if (enemyHealth != null)
        {
            // Removes the listener added in Start, so the event no longer holds a reference to
            // this component.
            enemyHealth.OnDeath.RemoveListener(PlayLastHitSound);
        }
    }
}
