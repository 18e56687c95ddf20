using System.Collections;
using UnityEngine;

/// <summary>
/// Controls all audio for the Boss enemy including idle sounds, movement loops, attack sounds, death sounds, and footsteps.
/// Supports reverb and per-sound pitch settings for atmospheric boss battle audio.
/// </summary>
[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(EnemyHealth))]
public class BossAudioController : MonoBehaviour
{
    /// <summary>
    /// The main source falls back to the AudioSource this GameObject must carry; the movement,
    /// decay and cinematic sources are created in Awake when left empty, so each kind of sound
    /// keeps its own loop, volume and pitch state.
    /// </summary>
    [Header("Audio Sources")]
    [Tooltip("Main audio source for one-shot sounds")]
    public AudioSource audioSource;
    [Tooltip("Dedicated audio source for looping movement sounds")]
    public AudioSource movementAudioSource;
    [Tooltip("Separate audio source for death decay sound")]
    public AudioSource deathDecayAudioSource;
    [Tooltip("Separate audio source for cinematic death sound (unaffected by time scale)")]
    public AudioSource cinematicAudioSource;
    [Tooltip("Reference to EnemyDeathEffect script for VFX sync")]
    public EnemyDeathEffect deathEffect;

    [Header("Idle Sounds")]
    [Tooltip("Sounds to play when idle (picked randomly)")]
    public AudioClip[] idleSounds;
    [Tooltip("Volume for idle sounds")]
    [Range(0f, 1f)]
    public float idleVolume = 0.6f;
    [Tooltip("Pitch for idle sounds")]
    [Range(0.5f, 2f)]
    public float idlePitch = 0.8f;
    /// <summary>
    /// Both intervals are seconds of Time.time; with 4 and 8, the next idle sound is due 4 to 8
    /// seconds after the last one, but it only plays on a frame where the boss is standing still.
    /// </summary>
    [Tooltip("Minimum time between idle sounds")]
    public float idleSoundMinInterval = 4f;
    [Tooltip("Maximum time between idle sounds")]
    public float idleSoundMaxInterval = 8f;

    [Header("Movement Sounds")]
    [Tooltip("Looping sound when moving")]
    public AudioClip movementLoopSound;
    [Tooltip("Volume for movement loop")]
    [Range(0f, 1f)]
    public float movementVolume = 0.5f;
    [Tooltip("Pitch for movement loop")]
    [Range(0.5f, 2f)]
    public float movementPitch = 0.9f;
    /// <summary>
    /// One time serves both the fade in and the fade out; zero or less makes the volume jump
    /// straight to its target.
    /// </summary>
    [Tooltip("Fade time for movement loop in/out")]
    public float movementFadeTime = 0.3f;

    [Header("Footstep Sounds")]
    [Tooltip("Individual footstep sounds (picked randomly)")]
    public AudioClip[] footstepSounds;
    [Tooltip("Volume for footsteps")]
    [Range(0f, 1f)]
    public float footstepVolume = 0.8f;
    [Tooltip("Pitch for footsteps")]
    [Range(0.5f, 2f)]
    public float footstepPitch = 0.7f;
    /// <summary>
    /// The offset is added in both directions and not clamped: with pitch 0.7 and variation 0.1,
    /// each footstep gets a pitch between 0.6 and 0.8.
    /// </summary>
    [Tooltip("Pitch randomization range")]
    [Range(0f, 0.5f)]
    public float footstepPitchVariation = 0.1f;

    [Header("Alert Sound")]
    [Tooltip("Sound played once when boss gets alerted")]
    public AudioClip alertSound;
    [Tooltip("Volume for alert sound")]
    [Range(0f, 1f)]
    public float alertVolume = 0.9f;
    [Tooltip("Pitch for alert sound")]
    [Range(0.5f, 2f)]
    public float alertPitch = 0.7f;

    [Header("Attack Charge/Windup Sounds")]
    [Tooltip("Sounds when charging up attacks")]
    public AudioClip[] attackChargeSounds;
    [Tooltip("Volume for attack charge sounds")]
    [Range(0f, 1f)]
    public float attackChargeVolume = 0.7f;
    [Tooltip("Pitch for attack charge sounds")]
    [Range(0.5f, 2f)]
    public float attackChargePitch = 0.8f;

    [Header("Club Attack Sounds")]
    [Tooltip("Sounds when swinging club (normal attack)")]
    public AudioClip[] clubSwingSounds;
    [Tooltip("Volume for club swings")]
    [Range(0f, 1f)]
    public float clubSwingVolume = 0.7f;
    [Tooltip("Pitch for club swings")]
    [Range(0.5f, 2f)]
    public float clubSwingPitch = 1f;
    [Tooltip("Sounds when club hits ground")]
    public AudioClip[] clubImpactSounds;
    [Tooltip("Volume for club impacts")]
    [Range(0f, 1f)]
    public float clubImpactVolume = 1f;
    [Tooltip("Pitch for club impacts")]
    [Range(0.5f, 2f)]
    public float clubImpactPitch = 0.8f;

    [Header("Shockwave Attack Sounds")]
    [Tooltip("Sounds when swinging for shockwave (different from club)")]
    public AudioClip[] shockwaveSwingSounds;
    [Tooltip("Volume for shockwave swings")]
    [Range(0f, 1f)]
    public float shockwaveSwingVolume = 0.8f;
    [Tooltip("Pitch for shockwave swings")]
    [Range(0.5f, 2f)]
    public float shockwaveSwingPitch = 0.9f;
    [Tooltip("Sounds when shockwave attack hits ground")]
    public AudioClip[] shockwaveImpactSounds;
    [Tooltip("Volume for shockwave impacts")]
    [Range(0f, 1f)]
    public float shockwaveImpactVolume = 1f;
    [Tooltip("Pitch for shockwave impacts")]
    [Range(0.5f, 2f)]
    public float shockwaveImpactPitch = 0.7f;
    [Tooltip("Sounds for the actual shockwave projectile")]
    public AudioClip[] shockwaveProjectileSounds;
    [Tooltip("Volume for shockwave projectile")]
    [Range(0f, 1f)]
    public float shockwaveProjectileVolume = 0.8f;
    [Tooltip("Pitch for shockwave projectile")]
    [Range(0.5f, 2f)]
    public float shockwaveProjectilePitch = 1f;

    [Header("Hit Sounds")]
    [Tooltip("Sounds when taking damage")]
    public AudioClip[] hitSounds;
    [Tooltip("Volume for hit sounds")]
    [Range(0f, 1f)]
    public float hitVolume = 0.8f;
    [Tooltip("Pitch for hit sounds")]
    [Range(0.5f, 2f)]
    public float hitPitch = 0.7f;

    [Header("Death Sounds")]
    [Tooltip("Sounds when dying (initial death)")]
    public AudioClip[] deathSounds;
    [Tooltip("Volume for death sounds")]
    [Range(0f, 1f)]
    public float deathVolume = 1f;
    [Tooltip("Pitch for death sounds")]
    [Range(0.5f, 2f)]
    public float deathPitch = 0.7f;

    [Tooltip("Sounds when dead body hits ground")]
    public AudioClip[] deathImpactSounds;
    [Tooltip("Volume for death impact sounds")]
    [Range(0f, 1f)]
    public float deathImpactVolume = 1f;
    [Tooltip("Pitch for death impact sounds")]
    [Range(0.5f, 2f)]
    public float deathImpactPitch = 0.7f;

    [Tooltip("Sound for body decay/dissolve (plays once after impact)")]
    public AudioClip deathDecaySound;
    /// <summary>
    /// Read only when deathEffect is null; otherwise the delay comes from deathEffect.
    /// </summary>
    [Tooltip("Delay before playing death decay sound")]
    public float deathDecayDelay = 0.5f;
    [Tooltip("Duration to play the death decay sound (loops if needed)")]
    public float deathDecayDuration = 3f;
    [Tooltip("Volume for death decay sounds")]
    [Range(0f, 1f)]
    public float deathDecayVolume = 0.8f;
    [Tooltip("Pitch for death decay sounds")]
    [Range(0.5f, 2f)]
    public float deathDecayPitch = 0.7f;

    [Header("Cinematic Death Sound")]
    [Tooltip("Cinematic sound for killing blow (plays during slow motion, unaffected by time scale)")]
    public AudioClip cinematicDeathSound;
    [Tooltip("Volume for cinematic death sound")]
    [Range(0f, 1f)]
    public float cinematicDeathVolume = 1f;
    [Tooltip("Pitch for cinematic death sound")]
    [Range(0.5f, 2f)]
    public float cinematicDeathPitch = 1f;
    /// <summary>
    /// Seconds after Play at which the cinematic source's GameObject is destroyed, which cuts the
    /// clip off if it is longer.
    /// </summary>
    [Tooltip("Duration to play cinematic death sound")]
    public float cinematicDeathDuration = 5f;

    [Header("Movement Detection")]
    [Tooltip("Rigidbody2D of the boss; movement sounds play only when it is set")]
    public Rigidbody2D rb;
    /// <summary>
    /// Measured on x in world units per second: a boss moving 0.005 units per frame at 60 fps gives
    /// 0.3, which counts as moving.
    /// </summary>
    [Tooltip("Minimum velocity to be considered moving")]
    public float movementThreshold = 0.1f;
    [Tooltip("Ground layer for ground check")]
    public LayerMask groundLayer;
    /// <summary>
    /// The ray starts at the transform's pivot, so this distance is measured from the pivot and not
    /// from the collider's bottom.
    /// </summary>
    [Tooltip("Distance to check for ground")]
    public float groundCheckDistance = 0.5f;

    [Header("Boss Reference")]
    [Tooltip("Reference to BossEnemyNew script")]
    public BossEnemyNew bossEnemyNew;

    [Header("Reverb Settings")]
    [Tooltip("Enable reverb on all boss audio")]
    public bool enableReverb = true;
    [Tooltip("Reverb preset")]
    public AudioReverbPreset reverbPreset = AudioReverbPreset.Cave;
    /// <summary>
    /// Both reverb levels are in millibels, from -10000 (effectively off) to 0 (full); the defaults
    /// keep the dry signal at full level and the reverb 10 dB below it.
    /// </summary>
    [Tooltip("Reverb room level (reverb signal)")]
    [Range(-10000f, 0f)]
    public float reverbRoomLevel = -1000f;
    [Tooltip("Reverb dry level (original signal)")]
    [Range(-10000f, 0f)]
    public float reverbDryLevel;

    /// <summary>
    /// Taken in Awake and read every frame; when it is null, the hit and death logic in Update
    /// never runs, while movement and idle sounds still do.
    /// </summary>
    private EnemyHealth enemyHealth;
    private float nextIdleSoundTime;
    /// <summary>
    /// The previous frame's IsMoving result; Update acts only when this differs from the current
    /// result, so the loop starts or stops once per change.
    /// </summary>
    private bool wasMoving;
    /// <summary>
    /// The x position at the previous IsMoving call; it is set in Start and updated by every
    /// IsMoving call once rb is present.
    /// </summary>
    private float lastPositionX;
    /// <summary>
    /// Latched the first time EnemyHealth reports death, so the movement stop runs once.
    /// </summary>
    private bool isDead;
    /// <summary>
    /// Keeps the death impact sound to a single play, although IsLockedToGround stays true on later
    /// frames.
    /// </summary>
    private bool hasLanded;
    private bool deathSoundsPlayed;
    /// <summary>
    /// Handle of the running fade; start and stop both cancel it before starting a new fade, so at
    /// most one fade changes the volume at a time.
    /// </summary>
    private Coroutine movementFadeCoroutine;
    /// <summary>
    /// Health seen on the previous check; a lower current value means damage was taken.
    /// </summary>
    private int lastHealth;
    /// <summary>
    /// Starting at -1 lets the first hit play even in the first 0.15 seconds of play.
    /// </summary>
    private float lastHitSoundTime = -1f;
    /// <summary>
    /// A hit at t = 5.00 plays a sound, and a second hit at t = 5.10 is silent because 5.10 is
    /// below 5.00 + 0.15.
    /// </summary>
    private const float HIT_SOUND_COOLDOWN = 0.15f;

    void Awake()
    {
        // Order matters in Awake: the main source is resolved first because the decay and
        // cinematic sources copy its mixer group below.
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }
        
        if (audioSource != null)
        {
            // Unity treats lower priority numbers as more important (0 to 256), so when voices run
            // short the cinematic source (40) wins over the main (50), movement (60) and decay
            // (100) sources.
            audioSource.priority = 50; // Medium priority
            audioSource.playOnAwake = false;
            // Boss sound effects keep playing while the audio listener is paused
            audioSource.ignoreListenerPause = true;
        }
        
        // Add reverb for boss audio
        if (enableReverb && audioSource != null)
        {
            // An existing filter is reused and only its settings are overwritten, so a second
            // filter is not stacked on the main source's object.
            AudioReverbFilter reverb = audioSource.GetComponent<AudioReverbFilter>();
            if (reverb == null)
            {
                reverb = audioSource.gameObject.AddComponent<AudioReverbFilter>();
            }
            reverb.reverbPreset = reverbPreset;
            reverb.dryLevel = reverbDryLevel;
            reverb.room = reverbRoomLevel;
        }

        if (movementAudioSource == null)
        {
            // Settings are applied only to a source created here; an assigned source keeps its
            // inspector settings, though StartMovementSound sets its clip, pitch and volume
            // anyway.
            movementAudioSource = gameObject.AddComponent<AudioSource>();
            movementAudioSource.loop = true;
            movementAudioSource.playOnAwake = false;
            // Starting at zero makes the first fade-in rise from silence.
            movementAudioSource.volume = 0f;
            movementAudioSource.priority = 60;
            // Movement sounds keep playing while the audio listener is paused
            movementAudioSource.ignoreListenerPause = true;
            
            if (enableReverb)
            {
                AudioReverbFilter reverb = movementAudioSource.gameObject.AddComponent<AudioReverbFilter>();
                reverb.reverbPreset = reverbPreset;
                reverb.dryLevel = reverbDryLevel;
                reverb.room = reverbRoomLevel;
            }
        }

        // Create dedicated death decay audio source if not assigned
        if (deathDecayAudioSource == null)
        {
            // A new root GameObject with no parent, so it is not destroyed along with the boss; it
            // sits where the boss stood at Awake and does not follow it afterwards.
            GameObject decaySource = new GameObject("DeathDecayAudioSource");
            decaySource.transform.position = transform.position;
            deathDecayAudioSource = decaySource.AddComponent<AudioSource>();
            // Looping lets a short decay clip repeat for the whole decay duration.
            deathDecayAudioSource.loop = true;
            deathDecayAudioSource.playOnAwake = false;
            // Uses the main source's mixer routing, which requires audioSource to be non-null at
            // this point.
            deathDecayAudioSource.outputAudioMixerGroup = audioSource.outputAudioMixerGroup;
            deathDecayAudioSource.priority = 100;
            
            if (enableReverb)
            {
                AudioReverbFilter reverb = decaySource.AddComponent<AudioReverbFilter>();
                reverb.reverbPreset = reverbPreset;
                reverb.dryLevel = reverbDryLevel;
                reverb.room = reverbRoomLevel;
            }
        }

        // Create dedicated cinematic audio source if not assigned
        if (cinematicAudioSource == null)
        {
            // Built the same way as the decay source, but it plays once, and
            // PlayCinematicDeathSound destroys it after cinematicDeathDuration seconds.
            GameObject cinematicSource = new GameObject("CinematicDeathAudioSource");
            cinematicSource.transform.position = transform.position;
            cinematicAudioSource = cinematicSource.AddComponent<AudioSource>();
            cinematicAudioSource.loop = false;
            cinematicAudioSource.playOnAwake = false;
            // Ensure cinematic sound works during time stop
            cinematicAudioSource.ignoreListenerPause = true;
            cinematicAudioSource.outputAudioMixerGroup = audioSource.outputAudioMixerGroup;
            cinematicAudioSource.priority = 40; // High priority
            
            if (enableReverb)
            {
                AudioReverbFilter reverb = cinematicSource.AddComponent<AudioReverbFilter>();
                reverb.reverbPreset = reverbPreset;
                reverb.dryLevel = reverbDryLevel;
                reverb.room = reverbRoomLevel;
            }
        }

        if (rb == null)
        {
            // Without a Rigidbody2D, IsMoving always returns false: the movement loop never starts
            // and idle sounds play on every schedule.
            rb = GetComponent<Rigidbody2D>();
        }

        if (bossEnemyNew == null)
        {
            bossEnemyNew = GetComponent<BossEnemyNew>();
        }

        enemyHealth = GetComponent<EnemyHealth>();
        
        // Get EnemyDeathEffect reference
        if (deathEffect == null)
        {
            // Optional; when absent, DelayedDeathDecay falls back to deathDecayDelay.
            deathEffect = GetComponent<EnemyDeathEffect>();
        }
    }

    void Start()
    {
        if (enemyHealth != null)
        {
            // Subscribing in Start relies on Awake having already set enemyHealth.
            enemyHealth.OnDeath.AddListener(PlayDeathSound);
            // A baseline taken before the first Update, so the health the boss starts with is not
            // read as damage.
            lastHealth = enemyHealth.currentHealth;
        }

        if (movementLoopSound != null && movementAudioSource != null)
        {
            movementAudioSource.clip = movementLoopSound;
            movementAudioSource.pitch = movementPitch;
        }

        // The first idle sound comes between the minimum and maximum interval after Start.
        ScheduleNextIdleSound();
        // The baseline for the first speed measurement in IsMoving, so spawning at any x does not
        // read as a jump.
        lastPositionX = transform.position.x;
    }

    void OnDestroy()
    {
        if (enemyHealth != null)
        {
            // Removes the listener added in Start, so an OnDeath raised after this component is
            // gone does not call PlayDeathSound.
            enemyHealth.OnDeath.RemoveListener(PlayDeathSound);
        }
    }

    void Update()
    {
        // If boss is dead, we don't play ANY sounds (no hit, no movement, no idle)
        // This check must be FIRST to prevent any other audio from being processed
        // We only play death sounds in PlayDeathSound(), and the impact below once at rest
        if (enemyHealth != null && enemyHealth.IsDead)
        {
            if (!isDead)
            {
                isDead = true;
                // Fades the loop out instead of cutting it; the isDead latch keeps this to a
                // single call.
                StopMovementSound();
            }
            if (!hasLanded && enemyHealth.IsLockedToGround)
            {
                hasLanded = true;
                PlayDeathImpactSound();
            }
            // Boss is dead - skip ALL other audio logic (no hit sounds, no movement, no idle)
            return;
        }

        // Once dead, never process audio again
        if (isDead)
        {
            return;
        }

        // Health is compared once per frame, so several hits in one frame count as a single drop.
        if (enemyHealth != null && enemyHealth.currentHealth < lastHealth)
        {
            // Add cooldown to prevent spam when multiple attacks hit in the same frame
            if (Time.time >= lastHitSoundTime + HIT_SOUND_COOLDOWN)
            {
                PlayHitSound();
                lastHitSoundTime = Time.time;
            }
            // Updated even when the cooldown suppressed the sound, so suppressed damage does not
            // trigger a hit sound on a later frame.
            lastHealth = enemyHealth.currentHealth;
        }

        // IsMoving must run every live frame, because it also advances lastPositionX; skipping
        // frames would fold several frames of motion into one measurement.
        bool moving = IsMoving();

        if (moving)
        {
            if (!wasMoving)
            {
                StartMovementSound();
            }
        }
        else
        {
            if (wasMoving)
            {
                StopMovementSound();
            }
            // Checked only on still frames; if the idle time passed while the boss was moving, the
            // sound plays on the first still frame, and the next one is then scheduled from that
            // moment.
            if (Time.time >= nextIdleSoundTime)
            {
                PlayIdleSound();
                ScheduleNextIdleSound();
            }
        }

        wasMoving = moving;
    }

    /// <summary>
    /// Moving means a horizontal speed above the threshold while grounded and not being knocked
    /// back; for example, x going from 10.00 to 10.02 over a 0.02-second frame gives a speed of
    /// 1.0.
    /// </summary>
    bool IsMoving()
    {
        if (rb == null)
            return false;

        // Both bosses walk by moving the transform, so the speed comes from the position change
        // since the last frame rather than from the Rigidbody2D velocity.
        float speedX = (transform.position.x - lastPositionX) / Time.deltaTime;
        // Updated before the knockback check, so the baseline stays current even on frames that
        // return false.
        lastPositionX = transform.position.x;

        // Don't consider as moving if being knocked back
        if (enemyHealth != null && enemyHealth.IsBeingKnockedBack)
            return false;

        bool isMovingHorizontal = Mathf.Abs(speedX) > movementThreshold;
        bool grounded = IsGrounded();

        // Motion in the air does not count, so jumps and falls never start the movement loop.
        return isMovingHorizontal && grounded;
    }

    bool IsGrounded()
    {
        if (rb == null)
            return false;

        // Only colliders on groundLayer within groundCheckDistance below the pivot count as
        // ground.
        RaycastHit2D hit = Physics2D.Raycast(transform.position, Vector2.down, groundCheckDistance, groundLayer);
        return hit.collider != null;
    }


    void PlayIdleSound()
    {
        if (idleSounds == null || idleSounds.Length == 0 || audioSource == null)
        return;

        AudioClip clip = idleSounds[Random.Range(0, idleSounds.Length)];
        if (clip != null)
        {
            // All one-shots share one source. Its pitch also applies to the one-shots still
            // playing, so it stays at this sound's pitch; each one-shot sets its own.
            audioSource.pitch = idlePitch;
            audioSource.PlayOneShot(clip, idleVolume);
        }
    }

    void ScheduleNextIdleSound()
    {
        // Unity's float Random.Range includes both ends, so the wait can equal either the minimum
        // or the maximum.
        nextIdleSoundTime = Time.time + Random.Range(idleSoundMinInterval, idleSoundMaxInterval);
    }

    /// <summary>
    /// Starting a fade-in cancels any fade-out still running, which would otherwise stop the source
    /// when it finished.
    /// </summary>
    void StartMovementSound()
    {
        if (movementLoopSound == null || movementAudioSource == null)
            return;

        if (movementFadeCoroutine != null)
        {
            StopCoroutine(movementFadeCoroutine);
        }

        // If the loop is still audible from a fade-out, it keeps playing from its current position
        // and volume instead of restarting from silence.
        if (!movementAudioSource.isPlaying)
        {
            movementAudioSource.clip = movementLoopSound;
            movementAudioSource.pitch = movementPitch;
            movementAudioSource.volume = 0f;
            movementAudioSource.Play();
        }

        // Fades from whatever the current volume is up to movementVolume.
        movementFadeCoroutine = StartCoroutine(FadeMovementVolume(movementVolume, movementFadeTime));
    }

    public void StopMovementSound()
    {
        // Does nothing when the loop is silent; a second call during a fade-out restarts the fade
        // from the current volume over the full fade time.
        if (movementAudioSource != null && movementAudioSource.isPlaying)
        {
            if (movementFadeCoroutine != null)
            {
                StopCoroutine(movementFadeCoroutine);
            }
            movementFadeCoroutine = StartCoroutine(FadeMovementVolume(0f, movementFadeTime, true));
        }
    }

    public void PlayAlertSound()
    {
        // The early return also skips the music start, so battle music begins here only when an
        // alert clip and a main source both exist.
        if (alertSound == null || audioSource == null)
            return;

        audioSource.pitch = alertPitch;
        audioSource.PlayOneShot(alertSound, alertVolume);
        
        // Start background music when boss gets alerted
        if (BossBattleMusicManager.Instance != null)
        {
            BossBattleMusicManager.Instance.StartBattleMusic();
        }
    }

    public void PlayAttackCharge()
    {
        // Like the other one-shot players: a missing or empty array, or no main source, makes the
        // call do nothing, and a null entry that happens to be picked skips that call.
        if (attackChargeSounds == null || attackChargeSounds.Length == 0 || audioSource == null)
            return;

        AudioClip clip = attackChargeSounds[Random.Range(0, attackChargeSounds.Length)];
        if (clip != null)
        {
            audioSource.pitch = attackChargePitch;
            audioSource.PlayOneShot(clip, attackChargeVolume);
        }
    }

    /// <summary>
    /// Play club swing sound (for normal attacks)
    /// </summary>
    public void PlayClubSwing()
    {
        if (clubSwingSounds == null || clubSwingSounds.Length == 0 || audioSource == null)
            return;

        AudioClip clip = clubSwingSounds[Random.Range(0, clubSwingSounds.Length)];
        if (clip != null)
        {
            audioSource.pitch = clubSwingPitch;
            audioSource.PlayOneShot(clip, clubSwingVolume);
        }
    }

    /// <summary>
    /// Play club impact sound (when club hits ground)
    /// </summary>
    public void PlayClubImpact()
    {
        if (clubImpactSounds == null || clubImpactSounds.Length == 0 || audioSource == null)
            return;

        AudioClip clip = clubImpactSounds[Random.Range(0, clubImpactSounds.Length)];
        if (clip != null)
        {
            audioSource.pitch = clubImpactPitch;
            audioSource.PlayOneShot(clip, clubImpactVolume);
        }
    }

    /// <summary>
    /// Play shockwave swing sound (different from club)
    /// </summary>
    public void PlayShockwaveSwing()
    {
        if (shockwaveSwingSounds == null || shockwaveSwingSounds.Length == 0 || audioSource == null)
            return;

        AudioClip clip = shockwaveSwingSounds[Random.Range(0, shockwaveSwingSounds.Length)];
        if (clip != null)
        {
            audioSource.pitch = shockwaveSwingPitch;
            audioSource.PlayOneShot(clip, shockwaveSwingVolume);
        }
    }

    /// <summary>
    /// Play shockwave impact sound (when shockwave attack hits ground)
    /// </summary>
    public void PlayShockwaveImpact()
    {
        if (shockwaveImpactSounds == null || shockwaveImpactSounds.Length == 0 || audioSource == null)
            return;

        AudioClip clip = shockwaveImpactSounds[Random.Range(0, shockwaveImpactSounds.Length)];
        if (clip != null)
        {
            audioSource.pitch = shockwaveImpactPitch;
            audioSource.PlayOneShot(clip, shockwaveImpactVolume);
        }
    }

    /// <summary>
    /// Play shockwave projectile sound (for the actual shockwave)
    /// </summary>
    public void PlayShockwaveProjectile()
    {
        if (shockwaveProjectileSounds == null || shockwaveProjectileSounds.Length == 0 || audioSource == null)
            return;

        AudioClip clip = shockwaveProjectileSounds[Random.Range(0, shockwaveProjectileSounds.Length)];
        if (clip != null)
        {
            audioSource.pitch = shockwaveProjectilePitch;
            audioSource.PlayOneShot(clip, shockwaveProjectileVolume);
        }
    }

    public void PlayFootstep()
    {
        if (footstepSounds == null || footstepSounds.Length == 0 || audioSource == null)
            return;

        AudioClip clip = footstepSounds[Random.Range(0, footstepSounds.Length)];
        if (clip != null)
        {
            float randomPitch = footstepPitch + Random.Range(-footstepPitchVariation, footstepPitchVariation);
            // The random pitch stays on the shared source until the next one-shot sets its own.
            audioSource.pitch = randomPitch;
            audioSource.PlayOneShot(clip, footstepVolume);
        }
    }

    void PlayHitSound()
    {
        // Called only from Update, after the damage check and the cooldown.
        if (hitSounds == null || hitSounds.Length == 0 || audioSource == null)
            return;

        AudioClip clip = hitSounds[Random.Range(0, hitSounds.Length)];
        if (clip != null)
        {
            audioSource.pitch = hitPitch;
            audioSource.PlayOneShot(clip, hitVolume);
        }
    }

    /// <summary>
    /// Runs as the OnDeath listener added in Start.
    /// </summary>
    void PlayDeathSound()
    {
        // Play one random death sound on the main audio source, if there is one; the cinematic and
        // decay sounds below play either way
        AudioClip clip = deathSounds != null && deathSounds.Length > 0 ? deathSounds[Random.Range(0, deathSounds.Length)] : null;
        if (clip != null && audioSource != null)
        {
            audioSource.pitch = deathPitch;
            audioSource.PlayOneShot(clip, deathVolume);
        }

        // Always play cinematic death sound (it's separate from regular death decay)
        PlayCinematicDeathSound();
        
        // Play death decay/dissolve sound after delay (synced with VFX)
        if (enemyHealth != null && enemyHealth.enableBossDeath)
        {
            // Delay decay sound to sync with VFX
            StartCoroutine(DelayedDeathDecay());
        }
    }

    /// <summary>
    /// WaitForSeconds counts scaled time, so slow motion stretches this wait; the coroutine runs on
    /// this component, so if the boss object is destroyed or deactivated during the wait, the decay
    /// never starts.
    /// </summary>
    IEnumerator DelayedDeathDecay()
    {
        // Use EnemyDeathEffect's delay if available, otherwise use our own delay
        float delay = deathEffect != null ? deathEffect.orangeDeathAnimationDelay : deathDecayDelay;
        yield return new WaitForSeconds(delay);
        StartDeathDecayLoop();
    }

    void PlayCinematicDeathSound()
    {
        if (cinematicDeathSound == null || cinematicAudioSource == null)
            return;

        // Ensure the cinematic audio source is not a child of the boss (to survive instantiate/destruction)
        if (cinematicAudioSource.transform.parent != null)
        {
            // Detaching before Play keeps the source alive when it was assigned as a child of the
            // boss.
            cinematicAudioSource.transform.SetParent(null);
        }

        cinematicAudioSource.clip = cinematicDeathSound;
        cinematicAudioSource.pitch = cinematicDeathPitch;
        cinematicAudioSource.volume = cinematicDeathVolume;
        cinematicAudioSource.loop = false;
        cinematicAudioSource.Play();

        // Destroy cinematic audio source after duration
        Destroy(cinematicAudioSource.gameObject, cinematicDeathDuration);
    }

    void PlayDeathImpactSound()
    {
        // Called once from Update, on the first frame after death in which the body is locked to
        // the ground.
        if (deathImpactSounds == null || deathImpactSounds.Length == 0 || audioSource == null)
            return;

        AudioClip clip = deathImpactSounds[Random.Range(0, deathImpactSounds.Length)];
        if (clip != null)
        {
            audioSource.pitch = deathImpactPitch;
            audioSource.PlayOneShot(clip, deathImpactVolume);
        }
    }

    /// <summary>
    /// Hands the decay sound to a runner component on the decay source's own GameObject, adding the
    /// runner only if the object has none, so the sound does not depend on this script staying
    /// alive.
    /// </summary>
    void StartDeathDecayLoop()
    {
        if (deathDecaySound == null || deathDecayAudioSource == null)
            return;

        // Use a MonoBehaviour coroutine runner instead of StartCoroutine
        // since the script might be destroyed
        GameObject decaySource = deathDecayAudioSource.gameObject;
        
        // Add a helper component to run the coroutine (if it doesn't exist)
        DeathDecayCoroutineRunner runner = decaySource.GetComponent<DeathDecayCoroutineRunner>();
        if (runner == null)
        {
            runner = decaySource.AddComponent<DeathDecayCoroutineRunner>();
        }
        
        // DelayedDeathDecay has already waited the delay, so the runner starts at once.
        runner.StartDecaySound(deathDecayAudioSource, deathDecaySound, 0f, deathDecayDuration, deathDecayVolume, deathDecayPitch);
    }

    IEnumerator PlayDeathDecayDelayed(float delay, float duration)
    {
        yield return new WaitForSeconds(delay);
        
        if (deathDecayAudioSource != null && deathDecaySound != null)
        {
            // Ensure the audio source is not a child of the boss
            if (deathDecayAudioSource.transform.parent != null)
            {
                deathDecayAudioSource.transform.SetParent(null);
            }
            
            deathDecayAudioSource.clip = deathDecaySound;
            deathDecayAudioSource.pitch = deathDecayPitch;
            deathDecayAudioSource.volume = deathDecayVolume;
            deathDecayAudioSource.loop = true; // Loop the decay sound
            deathDecayAudioSource.Play();
            
            // Stop after duration
            yield return new WaitForSeconds(duration);
            
            if (deathDecayAudioSource != null && deathDecayAudioSource.isPlaying)
            {
                deathDecayAudioSource.Stop();
            }
            
            // Destroy the audio source GameObject after stopping
            if (deathDecayAudioSource != null && deathDecayAudioSource.gameObject != null)
            {
                Destroy(deathDecayAudioSource.gameObject);
            }
        }
    }

    /// <summary>
    /// Example: from 0 toward 0.5 with a fade time of 0.3, a 0.1-second frame sets the volume to
    /// about 0.167; Lerp clamps t at 1, so the last step lands on the target.
    /// </summary>
    IEnumerator FadeMovementVolume(float targetVolume, float fadeTime, bool stopWhenDone = false)
    {
        if (movementAudioSource == null)
            yield break;

        float startVolume = movementAudioSource.volume;
        float elapsed = 0f;

        while (elapsed < fadeTime)
        {
            elapsed += Time.deltaTime;
            movementAudioSource.volume = Mathf.Lerp(startVolume, targetVolume, elapsed / fadeTime);
            yield return null;
        }

        // Also covers a fade time of zero or less, where the loop never runs and the volume is set
        // in one step.
        movementAudioSource.volume = targetVolume;

        // Only fade-outs pass stopWhenDone, so a fade-in leaves the loop playing.
        if (stopWhenDone && movementAudioSource.isPlaying)
        {
            movementAudioSource.Stop();
        }

        // Clearing the handle tells StartMovementSound and StopMovementSound that no fade is
        // running.
        movementFadeCoroutine = null;
    }
}
