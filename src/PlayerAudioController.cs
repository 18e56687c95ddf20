using UnityEngine;

/// <summary>
/// Manages all player audio using AudioSource component.
/// </summary>
public class PlayerAudioController : MonoBehaviour
{
    [Header("Audio Source")]
    [Tooltip("Main AudioSource for player sounds. Uses PlayOneShot() for full audio overlap.")]
    public AudioSource audioSource;
    
    [Tooltip("Dedicated AudioSource for footsteps. Uses PlayOneShot() for full audio overlap.")]
    public AudioSource footstepAudioSource;
    
    [Header("Footstep Sounds")]
    [Range(0f, 1f)]
    public float footstepVolume = 0.4f;
    [Range(0.5f, 2f)]
    [Tooltip("Base pitch for footstep sounds (1.0 = normal, <1.0 = lower, >1.0 = higher)")]
    public float footstepPitch = 1f;
    [Range(0f, 0.2f)]
    [Tooltip("Minimum time between footsteps to prevent spam")]
    public float footstepCooldown = 0.15f;
    [Tooltip("Array of footstep sound variations for randomization")]
    public AudioClip[] footstepSounds;
    
    [Header("Landing Sounds")]
    [Range(0f, 1f)]
    public float landingVolumeMin = 0.5f;
    [Range(0f, 1f)]
    public float landingVolumeMax = 0.8f;
    [Tooltip("Minimum fall speed to trigger landing sound")]
    public float landingSoundThreshold = 5f;
    [Tooltip("Array of landing impact sounds")]
    public AudioClip[] landingSounds;
    
    [Header("Weapon Swing Sounds")]
    [Range(0f, 1f)]
    public float weaponSwingVolume = 0.6f;
    [Range(0.5f, 2f)]
    [Tooltip("Base pitch for weapon swing sounds")]
    public float weaponSwingPitch = 1f;
    [Tooltip("Array of weapon swing/whoosh sounds")]
    public AudioClip[] weaponSwingSounds;
    
    [Header("Enemy Impact Sounds")]
    [Range(0f, 1f)]
    public float enemyImpactVolume = 0.75f;
    [Range(0.5f, 2f)]
    [Tooltip("Base pitch for enemy impact sounds")]
    public float enemyImpactPitch = 1f;
    [Tooltip("Sounds when hitting enemies (flesh/armor impact)")]
    public AudioClip[] enemyImpactSounds;
    
    [Header("Environment Impact Sounds")]
    [Range(0f, 1f)]
    public float environmentImpactVolume = 0.65f;
    [Range(0.5f, 2f)]
    [Tooltip("Base pitch for environment impact sounds")]
    public float environmentImpactPitch = 1f;
    [Tooltip("Sounds when hitting walls/ground (metal clang)")]
    public AudioClip[] environmentImpactSounds;
    
    [Header("Hazard Impact Sounds")]
    [Range(0f, 1f)]
    public float hazardImpactVolume = 0.75f;
    [Range(0.5f, 2f)]
    [Tooltip("Base pitch for hazard impact sounds")]
    public float hazardImpactPitch = 1f;
    [Tooltip("Sounds when YOUR SWORD hits spikes/hazards (metal on spike clang)")]
    public AudioClip[] hazardImpactSounds;
    
    [Header("Jump Sounds")]
    [Range(0f, 1f)]
    public float jumpVolume = 0.5f;
    [Range(0.5f, 2f)]
    [Tooltip("Base pitch for jump sounds")]
    public float jumpPitch = 1f;
    [Tooltip("Sound when player jumps")]
    public AudioClip[] jumpSounds;
    
    [Header("Dash Sounds")]
    [Range(0f, 1f)]
    public float dashVolume = 0.6f;
    [Tooltip("Sound when player dashes")]
    public AudioClip[] dashSounds;
    
    [Header("Wall Slide Sounds")]
    [Range(0f, 1f)]
    public float wallSlideVolume = 0.3f;
    [Tooltip("Looping sound while sliding on wall")]
    public AudioClip wallSlideSound;
    [Tooltip("Separate AudioSource for wall slide loop. If null, will be auto-created.")]
    public AudioSource wallSlideAudioSource;
    
    [Header("Wall Jump Sounds")]
    [Range(0f, 1f)]
    public float wallJumpVolume = 0.5f;
    [Range(0.5f, 2f)]
    [Tooltip("Base pitch for wall jump sounds")]
    public float wallJumpPitch = 1f;
    [Tooltip("Sound when player jumps from a wall (different from normal jump)")]
    public AudioClip[] wallJumpSounds;
    
    [Header("Healing Sounds")]
    [Range(0f, 1f)]
    public float healingLoopVolume = 0.5f;
    [Range(0.5f, 2f)]
    [Tooltip("Base pitch for healing loop sound")]
    public float healingLoopPitch = 1f;
    [Tooltip("Looping sound while healing (plays continuously while holding Q)")]
    public AudioClip healingLoopSound;
    [Tooltip("Separate AudioSource for healing loop. If null, will be auto-created.")]
    public AudioSource healingAudioSource;
    [Tooltip("Time to fade in healing loop sound")]
    [Range(0.1f, 2f)]
    public float healingFadeInTime = 0.3f;
    [Tooltip("Time to fade out healing loop sound when releasing Q")]
    [Range(0.1f, 2f)]
    public float healingFadeOutTime = 0.5f;
    [Tooltip("Sound when player gains a heart (completes healing)")]
    public AudioClip[] heartGainedSounds;
    [Range(0f, 1f)]
    public float heartGainedVolume = 0.6f;
    [Range(0.5f, 2f)]
    [Tooltip("Base pitch for heart gained sounds")]
    public float heartGainedPitch = 1f;
    
    [Header("Hurt/Damage Sounds")]
    [Range(0f, 1f)]
    public float hurtVolume = 0.7f;
    [Range(0.5f, 2f)]
    [Tooltip("Base pitch for primary hurt sounds")]
    public float hurtPitch = 1f;
    [Range(0.5f, 2f)]
    [Tooltip("Playback speed multiplier for primary hurt sounds (1.0 = normal, >1.0 = faster, <1.0 = slower). Note: This multiplies with pitch.")]
    public float hurtSpeed = 1f;
    [Tooltip("Primary sounds when player takes damage (e.g., vocal grunt)")]
    public AudioClip[] hurtSounds;
    [Tooltip("Layered sounds that play WITH hurt sounds (e.g., armor clang, impact)")]
    public AudioClip[] hurtLayeredSounds;
    [Range(0f, 1f)]
    [Tooltip("Volume for layered hurt sounds")]
    public float hurtLayeredVolume = 0.5f;
    [Range(0.5f, 2f)]
    [Tooltip("Base pitch for layered hurt sounds")]
    public float hurtLayeredPitch = 1f;
    [Range(0.5f, 2f)]
    [Tooltip("Playback speed multiplier for layered hurt sounds (1.0 = normal, >1.0 = faster, <1.0 = slower). Note: This multiplies with pitch.")]
    public float hurtLayeredSpeed = 1f;
    
    [Header("Death Sounds")]
    [Range(0f, 1f)]
    public float deathVolume = 0.8f;
    [Range(0.5f, 2f)]
    [Tooltip("Base pitch for primary death sounds")]
    public float deathPitch = 1f;
    [Range(0.5f, 2f)]
    [Tooltip("Playback speed multiplier for primary death sounds (1.0 = normal, >1.0 = faster, <1.0 = slower). Note: This multiplies with pitch.")]
    public float deathSpeed = 1f;
    [Tooltip("Primary sound when player dies (e.g., death scream)")]
    public AudioClip[] deathSounds;
    [Tooltip("Layered sounds that play WITH death sounds (e.g., armor crash, body fall)")]
    public AudioClip[] deathLayeredSounds;
    [Range(0f, 1f)]
    [Tooltip("Volume for layered death sounds")]
    public float deathLayeredVolume = 0.6f;
    [Range(0.5f, 2f)]
    [Tooltip("Base pitch for layered death sounds")]
    public float deathLayeredPitch = 1f;
    [Range(0.5f, 2f)]
    [Tooltip("Playback speed multiplier for layered death sounds (1.0 = normal, >1.0 = faster, <1.0 = slower). Note: This multiplies with pitch.")]
    public float deathLayeredSpeed = 1f;
    
    [Header("Randomization")]
    [Range(0f, 0.2f)]
    [Tooltip("Random pitch variation (±)")]
    public float pitchVariation = 0.1f;
    [Range(0f, 0.2f)]
    [Tooltip("Random volume variation (±)")]
    public float volumeVariation = 0.15f;
    
    [Header("Impact Sound Cooldown")]
    [Range(0f, 0.2f)]
    [Tooltip("Minimum time between impact sounds to prevent overlapping/doubling")]
    public float impactSoundCooldown = 0.05f;
    
    [Header("Reverb Settings")]
    [Tooltip("Enable reverb on all player audio (for cave/indoor scenes)")]
    public bool enableReverb = false;
    [Tooltip("Reverb preset")]
    public AudioReverbPreset reverbPreset = AudioReverbPreset.Cave;
    [Tooltip("Reverb dry level (original signal)")]
    [Range(-10000f, 0f)]
    public float reverbDryLevel = 0f;
    [Tooltip("Reverb room level (reverb signal)")]
    [Range(-10000f, 0f)]
    public float reverbRoomLevel = -1000f;
    [Tooltip("Reverb decay time (how long reverb lasts)")]
    [Range(0.1f, 20f)]
    public float reverbDecayTime = 1.5f;
    [Tooltip("High frequency decay ratio (1.0 = natural, <1.0 = darker reverb)")]
    [Range(0.1f, 2f)]
    public float reverbDecayHFRatio = 0.5f;
    [Tooltip("Reflections level (early reflections)")]
    [Range(-10000f, 1000f)]
    public float reverbReflectionsLevel = -10000f;    [Tooltip("Reflections delay (early reflections delay)")]
    [Range(0f, 0.3f)]
    public float reverbReflectionsDelay = 0f;
    
    private float lastFootstepTime = 0f;
    private bool isWallSliding = false;
    private float lastImpactSoundTime = 0f;
    
    // Healing state
    private PlayerHealth playerHealth;
    private PlayerHealing playerHealing;
    private Coroutine healingFadeCoroutine;
    
    private void Awake()
    {
        // Create AudioSource if not assigned
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            // A spatialBlend of 0 makes the sound fully 2D, so the player's position does not
            // change its volume.
            audioSource.spatialBlend = 0f; // 2D sound (non-spatial)
            audioSource.priority = 50;
        }
        
        // Create footstep AudioSource if not assigned
        if (footstepAudioSource == null)
        {
            footstepAudioSource = gameObject.AddComponent<AudioSource>();
            footstepAudioSource.playOnAwake = false;
            footstepAudioSource.spatialBlend = 0f; // 2D sound (non-spatial)
            footstepAudioSource.priority = 100; // Higher priority for footsteps
        }
        
        // Create wall slide AudioSource if needed
        if (wallSlideAudioSource == null && wallSlideSound != null)
        {
            wallSlideAudioSource = gameObject.AddComponent<AudioSource>();
            wallSlideAudioSource.playOnAwake = false;
            wallSlideAudioSource.loop = true;
            wallSlideAudioSource.spatialBlend = 0f; // 2D sound (non-spatial)
            wallSlideAudioSource.clip = wallSlideSound;
            wallSlideAudioSource.priority = 80; // Higher priority for wall slide
        }
        
        // Create healing AudioSource if needed
        if (healingAudioSource == null && healingLoopSound != null)
        {
            healingAudioSource = gameObject.AddComponent<AudioSource>();
            healingAudioSource.playOnAwake = false;
            healingAudioSource.loop = true;
            healingAudioSource.spatialBlend = 0f; // 2D sound (non-spatial)
            healingAudioSource.clip = healingLoopSound;
            // The volume starts at zero so the first fade-in rises from silence.
            healingAudioSource.volume = 0f; // Start at 0 for fade-in
            healingAudioSource.priority = 60; // Medium-high priority
        }
        
        // Apply reverb to AudioSources if enabled
        if (enableReverb)
        {
            ApplyReverbToAudioSource(audioSource);
            ApplyReverbToAudioSource(footstepAudioSource);
            if (wallSlideAudioSource != null)
            {
                ApplyReverbToAudioSource(wallSlideAudioSource);
            }
            if (healingAudioSource != null)
            {
                ApplyReverbToAudioSource(healingAudioSource);
            }
        }
    }
    
    /// <summary>
    /// Applies reverb filter to an AudioSource.
    /// </summary>
    private void ApplyReverbToAudioSource(AudioSource source)
    {
        if (source == null) return;
        
        // Add or configure AudioReverbFilter component
        AudioReverbFilter reverbFilter = source.GetComponent<AudioReverbFilter>();
        // All the sources live on this GameObject, so they share one filter that is configured
        // four times with the same values.
        if (reverbFilter == null)
        {
            reverbFilter = source.gameObject.AddComponent<AudioReverbFilter>();
        }
        
        // Configure reverb with custom settings
        reverbFilter.reverbPreset = AudioReverbPreset.User;
        reverbFilter.dryLevel = reverbDryLevel;
        reverbFilter.room = reverbRoomLevel;
        reverbFilter.decayTime = reverbDecayTime;
        reverbFilter.decayHFRatio = reverbDecayHFRatio;
        reverbFilter.reflectionsLevel = reverbReflectionsLevel;
        reverbFilter.reflectionsDelay = reverbReflectionsDelay;
    }
    
    /// <summary>
    /// This subscribes in Start rather than Awake, so PlayerHealth has finished its own Awake
    /// before its events are used.
    /// </summary>
    private void Start()
    {
        // Get health and healing components
        playerHealth = GetComponent<PlayerHealth>();
        playerHealing = GetComponent<PlayerHealing>();
        
        // Subscribe to healing events
        if (playerHealth != null)
        {
            playerHealth.OnHealStart.AddListener(StartHealingLoop);
            playerHealth.OnHeartGained.AddListener(PlayHeartGained);
            playerHealth.OnHealComplete.AddListener(StopHealingLoop);
            // A completed heal and a cancelled heal both fade the loop out in the same way.
            playerHealth.OnHealCancel.AddListener(StopHealingLoop);
        }
    }
    
    /// <summary>
    /// Removing the listeners stops PlayerHealth from invoking methods on this destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        // Unsubscribe from events
        if (playerHealth != null)
        {
            playerHealth.OnHealStart.RemoveListener(StartHealingLoop);
            playerHealth.OnHeartGained.RemoveListener(PlayHeartGained);
            playerHealth.OnHealComplete.RemoveListener(StopHealingLoop);
            playerHealth.OnHealCancel.RemoveListener(StopHealingLoop);
        }
    }
    
    
    
    /// <summary>
    /// Plays footstep sound with randomization.
    /// </summary>
    public void PlayFootstep()
    {
        // Check cooldown to prevent spam
        if (Time.time - lastFootstepTime < footstepCooldown) return;
        
        if (footstepSounds == null || footstepSounds.Length == 0) return;
        
        AudioClip clip = footstepSounds[Random.Range(0, footstepSounds.Length)];
        float finalVolume = Mathf.Clamp01(footstepVolume + Random.Range(-volumeVariation, volumeVariation));
        // Footstep pitch is not clamped here, so with pitch 0.5 and variation 0.2 it can drop to
        // 0.3.
        float finalPitch = footstepPitch + Random.Range(-pitchVariation, pitchVariation);
        
        // Use dedicated footstep AudioSource with PlayOneShot for overlap
        footstepAudioSource.pitch = finalPitch;
        // A footstep array slot holding null is passed to PlayOneShot unchecked, unlike in
        // PlayRandomSound.
        footstepAudioSource.PlayOneShot(clip, finalVolume);
        
        lastFootstepTime = Time.time;
    }
    
    /// <summary>
    /// Plays landing sound based on fall speed.
    /// </summary>
    public void PlayLanding(float fallSpeed)
    {
        if (fallSpeed < landingSoundThreshold) return;
        if (landingSounds == null || landingSounds.Length == 0) return;
        
        // Scale volume and pitch based on fall speed
        float impactScale = Mathf.Clamp01((fallSpeed - landingSoundThreshold) / 20f);
        float finalVolume = Mathf.Lerp(landingVolumeMin, landingVolumeMax, impactScale);
        // Harder landings sound lower. The base pitch runs from 1.1 down to 0.9.
        float finalPitch = Mathf.Lerp(1.1f, 0.9f, impactScale);
        
        // The landing pitch is still passed through PlayRandomSound, so the ± variation is added
        // on top of it.
        PlayRandomSound(landingSounds, finalVolume, finalPitch);
    }
    
    /// <summary>
    /// Plays weapon swing sound.
    /// </summary>
    public void PlayWeaponSwing()
    {
        if (weaponSwingSounds == null || weaponSwingSounds.Length == 0) return;
        
        PlayRandomSound(weaponSwingSounds, weaponSwingVolume, weaponSwingPitch);
    }
    
    /// <summary>
    /// Plays enemy impact sound.
    /// </summary>
    public void PlayEnemyImpact()
    {
        // Prevent overlapping impact sounds
        if (Time.time - lastImpactSoundTime < impactSoundCooldown)
        {
            return;
        }
        
        if (enemyImpactSounds == null || enemyImpactSounds.Length == 0) return;
        
        PlayRandomSound(enemyImpactSounds, enemyImpactVolume, enemyImpactPitch);
        // The timestamp is set even when PlayRandomSound returned early, for example because the
        // picked clip was null.
        lastImpactSoundTime = Time.time;
    }
    
    /// <summary>
    /// Plays environment impact sound.
    /// </summary>
    public void PlayEnvironmentImpact()
    {
        // Prevent overlapping impact sounds
        if (Time.time - lastImpactSoundTime < impactSoundCooldown)
        {
            return;
        }
        
        if (environmentImpactSounds == null || environmentImpactSounds.Length == 0) return;
        
        PlayRandomSound(environmentImpactSounds, environmentImpactVolume, environmentImpactPitch);
        lastImpactSoundTime = Time.time;
    }
    
    
    /// <summary>
    /// Plays hazard impact sound (when sword bounces off spikes/hazards).
    /// </summary>
    public void PlayHazardImpact()
    {
        // Prevent overlapping impact sounds
        if (Time.time - lastImpactSoundTime < impactSoundCooldown)
        {
            return;
        }
        
        if (hazardImpactSounds == null || hazardImpactSounds.Length == 0) return;
        
        PlayRandomSound(hazardImpactSounds, hazardImpactVolume, hazardImpactPitch);
        lastImpactSoundTime = Time.time;
    }
    /// <summary>
    /// Plays jump sound.
    /// </summary>
    public void PlayJump()
    {
        if (jumpSounds == null || jumpSounds.Length == 0) return;
        
        PlayRandomSound(jumpSounds, jumpVolume, jumpPitch);
    }
    
    /// <summary>
    /// Plays dash sound.
    /// </summary>
    public void PlayDash()
    {
        if (dashSounds == null || dashSounds.Length == 0) return;
        
        // Dash passes no pitch, so it plays at base 1.0 with variation.
        PlayRandomSound(dashSounds, dashVolume);
    }
    
    /// <summary>
    /// Plays hurt sound when player takes damage.
    /// </summary>
    public void PlayHurt()
    {
        // Play primary hurt sounds
        if (hurtSounds != null && hurtSounds.Length > 0)
        {
            // Calculate pitch: base pitch * speed multiplier
            float finalPitch = hurtPitch * hurtSpeed;
            // Hurt and death skip the variation, so they always play at the exact configured
            // volume and pitch.
            PlayRandomSound(hurtSounds, hurtVolume, finalPitch, false);
        }
        
        // Play layered hurt sounds
        if (hurtLayeredSounds != null && hurtLayeredSounds.Length > 0)
        {
            // Calculate pitch: base pitch * speed multiplier
            float layeredFinalPitch = hurtLayeredPitch * hurtLayeredSpeed;
            PlayAllLayeredSounds(hurtLayeredSounds, hurtLayeredVolume, layeredFinalPitch, false);
        }
    }
    
    /// <summary>
    /// Plays death sound when player dies.
    /// </summary>
    public void PlayDeath()
    {
        // Play primary death sounds
        if (deathSounds != null && deathSounds.Length > 0)
        {
            // Calculate pitch: base pitch * speed multiplier
            float finalPitch = deathPitch * deathSpeed;
            PlayRandomSound(deathSounds, deathVolume, finalPitch, false);
        }
        
        // Play layered death sounds
        if (deathLayeredSounds != null && deathLayeredSounds.Length > 0)
        {
            // Calculate pitch: base pitch * speed multiplier
            float layeredFinalPitch = deathLayeredPitch * deathLayeredSpeed;
            PlayAllLayeredSounds(deathLayeredSounds, deathLayeredVolume, layeredFinalPitch, false);
        }
    }
    
    /// <summary>
    /// Starts wall slide looping sound.
    /// </summary>
    public void StartWallSlide()
    {
        if (wallSlideAudioSource == null || wallSlideSound == null) return;
        
        // Repeated calls while the loop is playing do nothing, so a change to wallSlideVolume only
        // applies on the next start.
        if (!wallSlideAudioSource.isPlaying)
        {
            isWallSliding = true;
            wallSlideAudioSource.volume = wallSlideVolume;
            wallSlideAudioSource.Play();
        }
    }
    
    /// <summary>
    /// Stops wall slide looping sound.
    /// </summary>
    public void StopWallSlide()
    {
        if (wallSlideAudioSource == null) return;
        
        if (wallSlideAudioSource.isPlaying)
        {
            wallSlideAudioSource.Stop();
        }
        isWallSliding = false;
    }
    
    /// <summary>
    /// Plays wall jump sound.
    /// </summary>
    public void PlayWallJump()
    {
        if (wallJumpSounds == null || wallJumpSounds.Length == 0) return;
        
        PlayRandomSound(wallJumpSounds, wallJumpVolume, wallJumpPitch);
    }
    
    /// <summary>
    /// Starts healing loop sound with fade-in.
    /// </summary>
    public void StartHealingLoop()
    {
        if (healingAudioSource == null || healingLoopSound == null) return;
        
        // Don't start if player is not healing
        if (playerHealing != null && !playerHealing.IsHealing()) return;
        
        // Stop any existing fade coroutine
        if (healingFadeCoroutine != null)
        {
            // The old fade must be stopped first. Otherwise two fades would write the volume every
            // frame, and a pending fade-out could Stop the loop just after a new heal started.
            StopCoroutine(healingFadeCoroutine);
        }
        
        // Set pitch and start fade-in
        healingAudioSource.pitch = healingLoopPitch;
        
        // Play is skipped while the loop is already sounding, for example during a fade-out. The
        // new fade then ramps up from the current volume without restarting the clip.
        if (!healingAudioSource.isPlaying)
        {
            healingAudioSource.volume = 0f;
            healingAudioSource.Play();
        }
        
        // Fade in
        healingFadeCoroutine = StartCoroutine(FadeHealingVolume(healingLoopVolume, healingFadeInTime));
    }
    
    /// <summary>
    /// Stops healing loop sound with fade-out.
    /// </summary>
    public void StopHealingLoop()
    {
        if (healingAudioSource == null) return;
        
        // Stop any existing fade coroutine
        if (healingFadeCoroutine != null)
        {
            StopCoroutine(healingFadeCoroutine);
        }
        
        // Fade out then stop
        healingFadeCoroutine = StartCoroutine(FadeHealingVolume(0f, healingFadeOutTime, true));
    }
    
    /// <summary>
    /// Coroutine to fade healing loop volume.
    /// </summary>
    private System.Collections.IEnumerator FadeHealingVolume(float targetVolume, float fadeTime, bool stopWhenDone = false)
    {
        if (healingAudioSource == null) yield break;
        
        // The fade starts from the current volume, not from zero. An interrupted fade-out that is
        // restarted continues from wherever it stopped, with no jump.
        float startVolume = healingAudioSource.volume;
        float elapsed = 0f;
        
        // If fadeTime is zero or less, the loop is skipped and the volume snaps to the target. The
        // inspector range keeps both fade times at 0.1 or above.
        while (elapsed < fadeTime)
        {
            elapsed += Time.deltaTime;
            // t can pass 1 on the last frame. Mathf.Lerp clamps it, and the assignment after the
            // loop sets the exact target anyway.
            float t = elapsed / fadeTime;
            healingAudioSource.volume = Mathf.Lerp(startVolume, targetVolume, t);
            yield return null;
        }
        
        healingAudioSource.volume = targetVolume;
        
        if (stopWhenDone && healingAudioSource.isPlaying)
        {
            healingAudioSource.Stop();
        }
        
        // This is cleared only when the fade finishes on its own. A fade stopped through
        // StopCoroutine keeps its handle until the next Start or Stop call overwrites it.
        healingFadeCoroutine = null;
    }
    
    /// <summary>
    /// Plays heart gained sound.
    /// </summary>
    public void PlayHeartGained()
    {
        if (heartGainedSounds == null || heartGainedSounds.Length == 0) return;
        
        PlayRandomSound(heartGainedSounds, heartGainedVolume, heartGainedPitch);
    }
    
    /// <summary>
    /// Helper method to play a random sound from an array with randomization.
    /// </summary>
    /// <param name="clips">Array of audio clips to choose from</param>
    /// <param name="volume">Base volume</param>
    /// <param name="pitchOverride">Pitch override (-1 = use base, valid values 0.5-2.0 = override)</param>
    /// <param name="useRandomization">Whether to apply default pitch/volume randomization</param>
    private void PlayRandomSound(AudioClip[] clips, float volume, float pitchOverride = -1f, bool useRandomization = true)
    {
        if (clips == null || clips.Length == 0 || audioSource == null)
        {
            return;
        }
        
        // The pick is uniform, and the same clip can repeat twice in a row. A null slot in the
        // array makes this call silent instead of picking again.
        AudioClip clip = clips[Random.Range(0, clips.Length)];
        
        if (clip == null)
        {
            return;
        }
        
        // Apply volume variation (optional)
        float finalVolume = volume;
        if (useRandomization)
        {
            finalVolume += Random.Range(-volumeVariation, volumeVariation);
        }
        finalVolume = Mathf.Clamp01(finalVolume);
        
        // Apply pitch (either override or base + randomization)
        float finalPitch = pitchOverride >= 0f ? pitchOverride : 1f;
        if (useRandomization)
        {
            finalPitch += Random.Range(-pitchVariation, pitchVariation);
        }
        // The clamp to 0.5–2 applies after variation, and also to the hurt and death products of
        // pitch times speed. For example, 2 × 2 = 4 plays at 2.
        finalPitch = Mathf.Clamp(finalPitch, 0.5f, 2f);
        
        // A one-shot follows its source's pitch while it plays, so the pitch stays set until the
        // next sound on this source sets its own. Clips still playing then follow that change.
        audioSource.pitch = finalPitch;
        audioSource.PlayOneShot(clip, finalVolume);
    }
    
    /// <summary>
    /// Plays all clips in an array as overlaid/layered sounds.
    /// Each clip plays simultaneously with the same volume and pitch.
    /// </summary>
    /// <param name="clips">Array of audio clips to layer</param>
    /// <param name="volume">Base volume for all clips</param>
    /// <param name="pitchOverride">Pitch override (-1 = use base, valid values 0.5-2.0 = override)</param>
    /// <param name="useRandomization">Whether to apply default pitch/volume randomization</param>
    private void PlayAllLayeredSounds(AudioClip[] clips, float volume, float pitchOverride = -1f, bool useRandomization = true)
    {
        if (clips == null || clips.Length == 0 || audioSource == null)
        {
            return;
        }
        
        // Play each clip with the same volume and pitch
        foreach (AudioClip clip in clips)
        {
            if (clip == null)
            {
                continue;
            }
            
            // Apply volume variation (optional)
            float finalVolume = volume;
            if (useRandomization)
            {
                finalVolume += Random.Range(-volumeVariation, volumeVariation);
            }
            finalVolume = Mathf.Clamp01(finalVolume);
            
            // Apply pitch (either override or base + randomization)
            float finalPitch = pitchOverride >= 0f ? pitchOverride : 1f;
            if (useRandomization)
            {
                finalPitch += Random.Range(-pitchVariation, pitchVariation);
            }
            finalPitch = Mathf.Clamp(finalPitch, 0.5f, 2f);
            
            // Set pitch and play
            audioSource.pitch = finalPitch;
            audioSource.PlayOneShot(clip, finalVolume);
        }
        
        // The pitch stays set, as in PlayRandomSound, so the layered clips keep it while they play
    }
}
