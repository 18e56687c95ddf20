using UnityEngine;

/// <summary>
/// Controls audio playback for Bush enemies based on their state and actions.
/// Uses AudioSource components for final SFX output.
/// Handles ambient sounds, state transitions, movement, chasing, and death sequences.
/// </summary>
[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(GroundPatrolEnemy))]
[RequireComponent(typeof(EnemyHealth))]
public class BushEnemyAudioController : EnemyAudioController
{
    [Header("References")]
    [Tooltip("Main audio source for one-shot sounds")]
    public AudioSource audioSource;
    
    [Tooltip("Separate audio source for looping movement sounds")]
    public AudioSource movementLoopAudioSource;
    
    [Tooltip("Separate audio source for death decay sound")]
    public AudioSource deathDecayAudioSource;
    
    [Tooltip("Reference to GroundPatrolEnemy script")]
    public GroundPatrolEnemy groundEnemy;
    
    [Tooltip("Reference to enemy Rigidbody2D")]
    public Rigidbody2D rb;

    [Tooltip("Reference to EnemyDeathEffect script for VFX sync")]
    public EnemyDeathEffect deathEffect;
    
    [Header("Idle Sounds (Hidden/Patrolling)")]
    [Tooltip("Ambient sounds when idle or patrolling")]
    public AudioClip[] idleSounds;
    
    [Tooltip("Minimum time between idle sounds")]
    public float idleSoundMinInterval = 2f;
    
    [Tooltip("Maximum time between idle sounds")]
    public float idleSoundMaxInterval = 3f;
    
    [Tooltip("Volume for idle sounds")]
    [Range(0f, 1f)]
    public float idleVolume = 0.3f;
    
    [Tooltip("Pitch for idle sounds")]
    [Range(0.5f, 2f)]
    public float idlePitch = 1f;
    
    [Header("State Transition Sounds")]
    [Tooltip("Sound when transitioning from idle to chasing")]
    public AudioClip[] emergeToChaseSound;

    [Tooltip("Volume for emerge to chase sound")]
    [Range(0f, 1f)]
    public float emergeVolume = 0.6f;

    [Tooltip("Pitch for emerge to chase sound")]
    [Range(0.5f, 2f)]
    public float emergePitch = 1f;

    [Tooltip("Sound when transitioning from chasing back to idle")]
    public AudioClip[] returnToIdleSound;

    [Tooltip("Volume for return to idle sound")]
    [Range(0f, 1f)]
    public float returnToIdleVolume = 0.5f;

    [Tooltip("Pitch for return to idle sound")]
    [Range(0.5f, 2f)]
    public float returnToIdlePitch = 1f;
    
    [Header("Movement/Chasing Sounds")]
    [Tooltip("Looping sound when moving/chasing")]
    public AudioClip movementLoopSound;
    
    [Tooltip("Volume for movement loop")]
    [Range(0f, 1f)]
    public float movementLoopVolume = 0.4f;
    
    [Tooltip("Pitch for movement loop")]
    [Range(0.5f, 2f)]
    public float movementLoopPitch = 1f;
    
    [Tooltip("Fade time when starting movement loop")]
    public float movementFadeInTime = 0.2f;
    
    [Tooltip("Fade time when stopping movement loop")]
    public float movementFadeOutTime = 0.3f;
    
    [Tooltip("Velocity threshold to detect movement")]
    public float movementThreshold = 0.1f;
    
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
    public float lastHitVolume = 0.7f;
    
    [Tooltip("Pitch for last hit sound")]
    [Range(0.5f, 2f)]
    public float lastHitPitch = 1f;
    
    [Tooltip("Sounds when dead body impacts ground")]
    public AudioClip[] groundImpactSounds;
    
    [Tooltip("Volume for ground impact sounds")]
    [Range(0f, 1f)]
    public float groundImpactVolume = 0.6f;
    
    [Tooltip("Pitch for ground impact sounds")]
    [Range(0.5f, 2f)]
    public float groundImpactPitch = 1f;
    
    [Tooltip("Sounds for death explosion effect")]
    public AudioClip[] deathExplosionSounds;
    
    [Tooltip("Volume for death explosion sounds")]
    [Range(0f, 1f)]
    public float deathExplosionVolume = 0.7f;
    
    [Tooltip("Pitch for death explosion sounds")]
    [Range(0.5f, 2f)]
    public float deathExplosionPitch = 1f;
    
    [Tooltip("Sound for death decay (plays once with delay)")]
    public AudioClip deathDecaySound;
    
    [Tooltip("Delay before playing death decay sound")]
    public float deathDecayDelay = 0.3f;
    
    [Tooltip("Duration to play the death decay sound (loops if needed)")]
    public float deathDecayDuration = 2f;
    
    [Tooltip("Volume for death decay loop")]
    [Range(0f, 1f)]
    public float deathDecayVolume = 0.5f;
    
    [Tooltip("Pitch for death decay loop")]
    [Range(0.5f, 2f)]
    public float deathDecayPitch = 1f;
    
    [Header("Spatial Audio Settings")]
    [Tooltip("Minimum distance for 3D audio (full volume within this range)")]
    public float minDistance = 5f;
    
    [Tooltip("Maximum distance for 3D audio (silent beyond this range)")]
    public float maxDistance = 50f;
    
    [Tooltip("Audio rolloff curve type")]
    public AudioRolloffMode rolloffMode = AudioRolloffMode.Linear;
    
    [Tooltip("Ground layer for movement detection")]
    public LayerMask groundLayer = -1;
    
    // Private state tracking
    private EnemyHealth enemyHealth;
    /// <summary>
    /// Absolute Time.time deadline. Only a return to idle or a played idle sound moves it forward.
    /// </summary>
    private float nextIdleSoundTime;
    private bool isDead;
    private bool hasLanded;
    private bool wasMoving;
    private bool wasChasing;
    private int lastHealth;
    /// <summary>
    /// Starting at -1 lets the first hit play even at Time.time 0, because 0 &gt;= -1 + 0.15.
    /// </summary>
    private float lastHitSoundTime = -1f;
    /// <summary>
    /// Hits closer together than 0.15 s get one hit sound. Health is still re-read, so a skipped
    /// hit is never played later.
    /// </summary>
    private const float HIT_SOUND_COOLDOWN = 0.15f;
    private Coroutine movementFadeCoroutine;
    /// <summary>
    /// Guards the ground-impact, explosion and decay trio so it fires once per death, whether the
    /// grounded lock is seen on the death frame or on a later one.
    /// </summary>
    private bool deathSoundsPlayed = false;
    
    private void Awake()
    {
        // Get AudioSource components
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }
        
        // Configure audio source for 3D spatial audio
        ConfigureSpatialAudio(audioSource);
        
        // Setup separate movement loop audio source if not assigned
        if (movementLoopAudioSource == null)
        {
            // Made at runtime with loop on and the main source's mixer group, so movement can fade
            // on its own volume without touching one-shots on the main source.
            GameObject movementSourceObj = new GameObject("MovementLoopAudioSource");
            movementSourceObj.transform.SetParent(transform);
            movementSourceObj.transform.localPosition = Vector3.zero;
            movementLoopAudioSource = movementSourceObj.AddComponent<AudioSource>();
            movementLoopAudioSource.loop = true;
            movementLoopAudioSource.playOnAwake = false;
            movementLoopAudioSource.outputAudioMixerGroup = audioSource.outputAudioMixerGroup;
            ConfigureSpatialAudio(movementLoopAudioSource);
        }
        
        // Setup separate death decay audio source if not assigned
        if (deathDecayAudioSource == null)
        {
            // Kept apart from the movement source because the movement source is faded out and
            // stopped on death while decay starts later on this one.
            GameObject deathDecaySourceObj = new GameObject("DeathDecayAudioSource");
            deathDecaySourceObj.transform.SetParent(transform);
            deathDecaySourceObj.transform.localPosition = Vector3.zero;
            deathDecayAudioSource = deathDecaySourceObj.AddComponent<AudioSource>();
            deathDecayAudioSource.loop = true;
            deathDecayAudioSource.playOnAwake = false;
            deathDecayAudioSource.outputAudioMixerGroup = audioSource.outputAudioMixerGroup;
            ConfigureSpatialAudio(deathDecayAudioSource);
        }
        
        // Get references
        enemyHealth = GetComponent<EnemyHealth>();
        if (groundEnemy == null)
        {
            groundEnemy = GetComponent<GroundPatrolEnemy>();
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
    /// Configures an AudioSource for proper 3D spatial audio with distance attenuation.
    /// </summary>
    /// <param name="source">The AudioSource to configure for 3D spatial audio</param>
    private void ConfigureSpatialAudio(AudioSource source)
    {
        if (source == null)
        {
            return;
        }
        
        // Enable 3D spatial blend (1.0 = fully 3D, 0.0 = fully 2D)
        source.spatialBlend = 1.0f;
        
        // Set distance attenuation
        source.rolloffMode = rolloffMode;
        source.minDistance = minDistance;
        source.maxDistance = maxDistance;
        
        // Set priority for audio culling (higher priority = more likely to be heard when multiple sources compete)
        source.priority = 128; // Medium priority (0 = highest, 256 = lowest)
    }
    
    private void Start()
    {
        // Subscribe to death event
        if (enemyHealth != null)
        {
            // The last-hit sound comes from the death event rather than from Update's health
            // check, so it plays even though Update stops at the first dead frame.
            enemyHealth.OnDeath.AddListener(PlayLastHitSound);
            lastHealth = enemyHealth.currentHealth;
        }
        
        // Configure movement loop audio source
        if (movementLoopSound != null && movementLoopAudioSource != null)
        {
            movementLoopAudioSource.clip = movementLoopSound;
            movementLoopAudioSource.pitch = movementLoopPitch;
            movementLoopAudioSource.volume = 0f;
        }
        
        // Schedule first idle sound
        ScheduleNextIdleSound();
    }
    
    private void Update()
    {
        // Check if we have required references
        if (enemyHealth == null)
        {
            return;
        }
        
        // Check for death state
        if (enemyHealth.IsDead)
        {
            if (!isDead)
            {
                // Latched so the death branch below runs only on the first dead frame. Every dead
                // frame after that goes to the fallback branch.
                isDead = true;
                // Stop movement loop immediately on death
                StopMovementLoop();

                // Final hit triggers both body impact and explosion sounds together.
                if (enemyHealth.IsLockedToGround && !deathSoundsPlayed)
                {
                    deathSoundsPlayed = true;
                    hasLanded = true;
                    PlayGroundImpactSound();
                    PlayDeathExplosionSound();
                    StartDeathDecayLoop();
                    // Returns before the fallback; after death no hit, chase, movement or idle
                    // sounds play.
                    return;
                }
            }
            else if (!deathSoundsPlayed && enemyHealth.IsLockedToGround)
            {
                // Safety fallback if lock flag resolves on a later frame.
                deathSoundsPlayed = true;
                hasLanded = true;
                PlayGroundImpactSound();
                PlayDeathExplosionSound();
                StartDeathDecayLoop();
            }
            // While dead nothing below runs, so lastHealth and wasChasing stay frozen.
            return;
        }
        
        // Check for taking damage (using cooldown)
        if (enemyHealth.currentHealth < lastHealth)
        {
            // Health decreased - play hit sound (with cooldown to avoid spam)
            if (Time.time >= lastHitSoundTime + HIT_SOUND_COOLDOWN)
            {
                PlayHitSound();
                lastHitSoundTime = Time.time;
            }
            // Also updated when the cooldown skips the sound, so one drop is never counted twice.
            // A rise in health is not recorded here, and a later drop is measured against the
            // older, lower value.
            lastHealth = enemyHealth.currentHealth;
        }
        
        // Check for chasing state changes
        bool isChasing = IsChasing();
        if (isChasing != wasChasing)
        {
            if (isChasing)
            {
                // Transitioning from idle to chasing
                PlayEmergeToChaseSound();
            }
            else
            {
                // Transitioning from chasing back to idle
                PlayReturnToIdleSound();
                // Restarts the idle timer so an idle sound does not fire at once from a deadline
                // that passed while chasing.
                ScheduleNextIdleSound();
            }
            wasChasing = isChasing;
        }
        
        // Check for movement
        bool isMoving = IsMoving();
        // Acts only on edges, so the fade coroutine is not restarted every frame.
        if (isMoving != wasMoving)
        {
            if (isMoving)
            {
                StartMovementLoop();
            }
            else
            {
                StopMovementLoop();
            }
            wasMoving = isMoving;
        }
        
        // Play idle sounds periodically (only when not chasing)
        if (!isChasing && Time.time >= nextIdleSoundTime)
        {
            PlayIdleSound();
            ScheduleNextIdleSound();
        }
    }
    
    /// <summary>
    /// Check if enemy is currently chasing a player.
    /// </summary>
    private bool IsChasing()
    {
        if (groundEnemy == null)
        {
            return false;
        }
        
        return groundEnemy.IsChasingPlayer;
    }
    
    /// <summary>
    /// Check if enemy is currently moving.
    /// </summary>
    private bool IsMoving()
    {
        if (rb == null)
        {
            return false;
        }
        
        // Check both horizontal and vertical velocity
        return Mathf.Abs(rb.linearVelocity.x) > movementThreshold || 
               Mathf.Abs(rb.linearVelocity.y) > movementThreshold;
    }
    
    /// <summary>
    /// Play a random idle sound.
    /// </summary>
    private void PlayIdleSound()
    {
        if (idleSounds == null || idleSounds.Length == 0 || audioSource == null)
        {
            return;
        }
        
        AudioClip clip = idleSounds[UnityEngine.Random.Range(0, idleSounds.Length)];
        if (clip != null)
        {
            // The source's pitch also applies to its playing one-shots, so it stays at this
            // sound's pitch; each one-shot sets its own.
            audioSource.pitch = idlePitch;
            audioSource.PlayOneShot(clip, idleVolume);
        }
    }
    
    /// <summary>
    /// Schedule the next idle sound at a random interval.
    /// </summary>
    private void ScheduleNextIdleSound()
    {
        // Float Random.Range includes both ends; with the defaults the gap is 2 to 3 s. If min is
        // above max the result still lies between them.
        float nextInterval = UnityEngine.Random.Range(idleSoundMinInterval, idleSoundMaxInterval);
        nextIdleSoundTime = Time.time + nextInterval;
    }
    
    /// <summary>
    /// Play a random sound when transitioning from idle to chasing.
    /// </summary>
    private void PlayEmergeToChaseSound()
    {
        if (emergeToChaseSound == null || emergeToChaseSound.Length == 0 || audioSource == null)
        {
            return;
        }
        
        AudioClip clip = emergeToChaseSound[UnityEngine.Random.Range(0, emergeToChaseSound.Length)];
        if (clip != null)
        {
            audioSource.pitch = emergePitch;
            audioSource.PlayOneShot(clip, emergeVolume);
        }
    }
    
    /// <summary>
    /// Play a random sound when transitioning from chasing back to idle.
    /// </summary>
    private void PlayReturnToIdleSound()
    {
        if (returnToIdleSound == null || returnToIdleSound.Length == 0 || audioSource == null)
        {
            return;
        }
        
        AudioClip clip = returnToIdleSound[UnityEngine.Random.Range(0, returnToIdleSound.Length)];
        if (clip != null)
        {
            audioSource.pitch = returnToIdlePitch;
            audioSource.PlayOneShot(clip, returnToIdleVolume);
        }
    }
    
    /// <summary>
    /// Start the movement loop sound with fade in.
    /// </summary>
    private void StartMovementLoop()
    {
        if (movementLoopAudioSource == null || movementLoopSound == null)
        {
            return;
        }
        
        // Stop any existing fade coroutine
        if (movementFadeCoroutine != null)
        {
            StopCoroutine(movementFadeCoroutine);
        }
        
        // Start playing if not already
        if (!movementLoopAudioSource.isPlaying)
        {
            // Resets to silence only when stopped. If a fade-out is cut short, the fade-in starts
            // from the current volume and the clip does not restart.
            movementLoopAudioSource.volume = 0f;
            movementLoopAudioSource.Play();
        }
        
        // Fade in
        movementFadeCoroutine = StartCoroutine(FadeMovementVolume(movementLoopVolume, movementFadeInTime));
    }
    
    /// <summary>
    /// Stop the movement loop sound with fade out.
    /// </summary>
    private void StopMovementLoop()
    {
        if (movementLoopAudioSource == null)
        {
            return;
        }
        
        // Stop any existing fade coroutine
        if (movementFadeCoroutine != null)
        {
            StopCoroutine(movementFadeCoroutine);
        }
        
        // Fade out and stop
        movementFadeCoroutine = StartCoroutine(FadeMovementVolume(0f, movementFadeOutTime, true));
    }

    /// <summary>
    /// Coroutine to fade movement loop volume.
    /// </summary>
    private System.Collections.IEnumerator FadeMovementVolume(float targetVolume, float duration, bool stopWhenDone = false)
    {
        if (movementLoopAudioSource == null)
        {
            yield break;
        }
        
        float startVolume = movementLoopAudioSource.volume;
        float elapsed = 0f;
        
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // elapsed / duration goes past 1 on the last step. Lerp clamps it, and the assignment
            // after the loop sets the exact target. A duration of 0 or less skips the loop and
            // jumps straight to the target.
            movementLoopAudioSource.volume = Mathf.Lerp(startVolume, targetVolume, elapsed / duration);
            yield return null;
        }
        
        movementLoopAudioSource.volume = targetVolume;
        
        // Only fade-outs stop the source. A newer StartMovementLoop stops this coroutine before
        // this line, so a fade-in that takes over never has the source stopped under it.
        if (stopWhenDone && movementLoopAudioSource.isPlaying)
        {
            movementLoopAudioSource.Stop();
        }
    }
    
    /// <summary>
    /// Play a random hit sound.
    /// </summary>
    private void PlayHitSound()
    {
        if (hitSounds == null || hitSounds.Length == 0 || audioSource == null)
        {
            return;
        }
        
        AudioClip clip = hitSounds[UnityEngine.Random.Range(0, hitSounds.Length)];
        if (clip != null)
        {
            audioSource.pitch = hitPitch;
            audioSource.PlayOneShot(clip, hitVolume);
        }
    }
    
    /// <summary>
    /// Play the last hit sound (initial death).
    /// </summary>
    private void PlayLastHitSound()
    {
        if (lastHitSounds == null || lastHitSounds.Length == 0 || audioSource == null)
        {
            return;
        }
        
        AudioClip clip = lastHitSounds[UnityEngine.Random.Range(0, lastHitSounds.Length)];
        if (clip != null)
        {
            audioSource.pitch = lastHitPitch;
            audioSource.PlayOneShot(clip, lastHitVolume);
        }
    }
    
    /// <summary>
    /// Play a random ground impact sound.
    /// </summary>
    private void PlayGroundImpactSound()
    {
        if (groundImpactSounds == null || groundImpactSounds.Length == 0 || audioSource == null)
        {
            return;
        }
        
        AudioClip clip = groundImpactSounds[UnityEngine.Random.Range(0, groundImpactSounds.Length)];
        if (clip != null)
        {
            audioSource.pitch = groundImpactPitch;
            audioSource.PlayOneShot(clip, groundImpactVolume);
        }
    }
    
    /// <summary>
    /// Play a random death explosion sound.
    /// </summary>
    private void PlayDeathExplosionSound()
    {
        if (deathExplosionSounds == null || deathExplosionSounds.Length == 0 || audioSource == null)
        {
            return;
        }
        
        AudioClip clip = deathExplosionSounds[UnityEngine.Random.Range(0, deathExplosionSounds.Length)];
        if (clip != null)
        {
            audioSource.pitch = deathExplosionPitch;
            audioSource.PlayOneShot(clip, deathExplosionVolume);
        }
    }
    
    /// <summary>
    /// Start the death decay sound with delay to sync with OrangeDeathAnimation.
    /// Plays once with delay, then optionally loops for the specified duration.
    /// </summary>
    private void StartDeathDecayLoop()
    {
        if (deathDecaySound == null || deathDecayAudioSource == null)
        {
            return;
        }
        
        // Use shared delay from VFX so visual cue and decay start together.
        float syncedDelay = deathEffect != null ? deathEffect.orangeDeathAnimationDelay : deathDecayDelay;
        
        StartCoroutine(PlayDeathDecayDelayed(syncedDelay, deathDecayDuration));
    }
    
    /// <summary>
    /// Coroutine to play death decay sound after delay - properly synced with OrangeDeathAnimation timing.
    /// Plays immediately at the delay, then loops for the specified duration if needed.
    /// </summary>
    private System.Collections.IEnumerator PlayDeathDecayDelayed(float delay, float duration)
    {
        // If this object is disabled or destroyed during the wait, the coroutine ends and the
        // decay never plays.
        yield return new WaitForSeconds(delay);
        
        if (deathDecayAudioSource != null && deathDecaySound != null)
        {
            // Configure and start the sound right after the delay - this syncs it with the visual animation
            deathDecayAudioSource.clip = deathDecaySound;
            deathDecayAudioSource.pitch = deathDecayPitch;
            deathDecayAudioSource.volume = deathDecayVolume;
            // Looping is set again here because an assigned deathDecayAudioSource may not have it
            // on. With the defaults, a 0.8 s clip plays 2.5 times in 2 s.
            deathDecayAudioSource.loop = true; // Enable looping in case duration is longer than clip length
            deathDecayAudioSource.Play();
            
            // Wait for the specified duration (clip may loop during this time)
            yield return new WaitForSeconds(duration);
            
            // Stop after duration
            if (deathDecayAudioSource != null && deathDecayAudioSource.isPlaying)
            {
                deathDecayAudioSource.Stop();
            }
        }
    }
    
    private void OnDestroy()
    {
        // Unsubscribe from death event
        if (enemyHealth != null)
        {
            // Removes the same method group added in Start, so the health component keeps no call
            // into this destroyed object.
            enemyHealth.OnDeath.RemoveListener(PlayLastHitSound);
        }
    }
}
