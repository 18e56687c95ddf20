/*
 * Plays a player character's reactions to PlayerHealth's damage, environmental-damage and death
 * events. Each reaction starts with a freeze frame on a fixed sprite, a white flash and paused
 * VFX, then goes on to knockback, to a sampled fall animation with fade and respawn, or to a
 * sampled death animation with fade and respawn. The event handlers only start coroutines, and the
 * hit coroutines are started by name so DeathSequence can stop them. While a sequence runs, the
 * Animator, Movement and PlayerCombat are switched off and the Rigidbody2D body type is changed.
 * LateUpdate enforces the flags the coroutines set: flash material, frozen sprite and death
 * position.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HitReaction : MonoBehaviour
{
    /// <summary>
    /// Shown on the sprite renderer through the freeze in both hit sequences; when it is null the
    /// hit sequences neither swap the sprite nor set isFreezing.
    /// </summary>
    [Header("Hit Sprite")]
    public Sprite hitSprite;
    
    [Header("Hit Settings")]
    public float freezeDuration = 0.3f;
    /// <summary>
    /// Full speed of the knockback after a hit, because the direction vector is normalized before
    /// being multiplied by this.
    /// </summary>
    public float knockbackForce = 25f;
    
    /// <summary>
    /// Used in place of freezeDuration by EnvironmentalHitReactionSequence, for both its realtime
    /// wait and its camera shake.
    /// </summary>
    [Header("Environmental Hit Settings")]
    [Tooltip("Freeze duration for environmental hazards (half of regular freeze by default)")]
    public float environmentalFreezeDuration = 0.15f;
    
    /// <summary>
    /// Spawned by both hit sequences, each prefab parented under the sprite with the entry's local
    /// position, scale and rotation; entries with a null prefab are skipped.
    /// </summary>
    [Header("Hit VFX")]
    [Tooltip("List of VFX to spawn on hit")]
    public List<HitVFXConfig> hitVFXList = new List<HitVFXConfig>();
    
    /// <summary>
    /// FlashWhite drives this material's _BlendAmount float from 0 to 1 and back, and LateUpdate
    /// puts it on the renderer every frame while isFlashing is set; with none assigned the flash is
    /// skipped.
    /// </summary>
    [Tooltip("White flash shader material")]
    public Material whiteFlashMaterial;
    
    /// <summary>
    /// Fade-in, hold and fade-out run one after another, so the defaults give about 0.05 + 0.05 +
    /// 0.1 = 0.2 seconds of scaled time, inside the default 0.3 second freeze.
    /// </summary>
    [Header("Hit Flash Settings")]
    [Tooltip("Fade in duration for white flash")]
    public float hitFlashFadeInDuration = 0.05f;
    [Tooltip("Hold duration at full white")]
    public float hitFlashHoldDuration = 0.05f;
    [Tooltip("Fade out duration for white flash")]
    public float hitFlashFadeOutDuration = 0.1f;
    
    [Header("Animation Settings")]
    [Tooltip("Name of the hit animation state")]
    public string hitAnimationState = "HIT";
    
    /// <summary>
    /// Sampled by hand in DeathSequence for both kinds of death while the Animator is off.
    /// </summary>
    [Header("Death Settings")]
    public AnimationClip deathAnimation;
    
    [Header("Death VFX")]
    [Tooltip("VFX to spawn when dying from damage (Hit Death)")]
    public List<HitVFXConfig> hitDeathVFXList = new List<HitVFXConfig>();
    
    /// <summary>
    /// Takes the place of hitDeathVFXList when DeathSequence is told the death is environmental.
    /// </summary>
    [Tooltip("VFX to spawn when dying from falling (Fall Death)")]
    public List<HitVFXConfig> fallDeathVFXList = new List<HitVFXConfig>();
    
    /// <summary>
    /// Spawned after the death freeze at a world position and not parented, so they stay where they
    /// appear while the death animation moves the sprite.
    /// </summary>
    [Tooltip("VFX to spawn AFTER freeze ends (e.g., particle burst)")]
    public List<HitVFXConfig> postFreezeDeathVFXList = new List<HitVFXConfig>();
    
    /// <summary>
    /// Played by EnvironmentalHitReactionSequence after its freeze, not by DeathSequence; when null
    /// that sequence waits 0.5 seconds instead.
    /// </summary>
    public AnimationClip fallDeathAnimation;
    
    /// <summary>
    /// Animator and SpriteRenderer come from this object or its children, the rest from this object
    /// only; each may be null and each use checks for that.
    /// </summary>
    private Animator animator;
    private SpriteRenderer spriteRenderer;
    private Movement movement;
    private Rigidbody2D rb;
    private PlayerHealth playerHealth;
    private PlayerCombat playerCombat;
    private PlayerAudioController playerAudio;
    
    /// <summary>
    /// isHitReacting keeps a second hit sequence from starting until the current one ends; isDead
    /// blocks both hit sequences and a second death.
    /// </summary>
    private bool isHitReacting = false;
    private bool isDead = false;
    /// <summary>
    /// Rigidbody position captured at death; LateUpdate writes it back every frame while isDead is
    /// set.
    /// </summary>
    private Vector2 deathPosition;
    /// <summary>
    /// Sprite scale at death, kept so every death animation sample can restore the facing sign.
    /// </summary>
    private Vector3 deathSpriteScale;
    
    /// <summary>
    /// Tracking lists for HitReactionSequence's VFX, filled while spawning and emptied after the
    /// freeze; the environmental and death sequences use local lists instead.
    /// </summary>
    private List<GameObject> currentHitVFXInstances = new List<GameObject>();
    private List<ParticleSystem> allHitVFXParticles = new List<ParticleSystem>();
    private List<Animator> allHitVFXAnimators = new List<Animator>();
    /// <summary>
    /// While isFreezing is set, LateUpdate keeps reassigning currentFreezeSprite, which only
    /// HitReactionSequence sets.
    /// </summary>
    private bool isFreezing = false;
    private Sprite currentFreezeSprite;
    /// <summary>
    /// Renderer material captured in Awake; FlashWhite and ResetSpriteToOriginal put it back.
    /// </summary>
    private Material originalMaterial;
    private bool isFlashing = false;
    /// <summary>
    /// Handle of the running FlashWhite, so a new hit can stop it and restart the flash; FlashWhite
    /// clears it when it finishes.
    /// </summary>
    private Coroutine flashCoroutine = null;
    /// <summary>
    /// Sprite transform values captured in Awake and restored by ResetSpriteToOriginal at the end
    /// of the death sequence.
    /// </summary>
    private Vector3 originalSpriteScale = Vector3.one;
    private Vector3 originalSpriteLocalPosition = Vector3.zero;
    
    /// <summary>
    /// Property ID computed once so FlashWhite's per-frame SetFloat calls skip the string lookup.
    /// </summary>
    private static readonly int BlendAmountPropertyID = Shader.PropertyToID("_BlendAmount");
    
    /// <summary>
    /// Read-only views of the state flags for other components.
    /// </summary>
    public bool IsHitReacting => isHitReacting;
    public bool IsFreezing => isFreezing;
	
	private void Awake()
	{
        // Awake runs before OnEnable, so playerHealth is already resolved when the listeners are
        // added.
        animator = GetComponentInChildren<Animator>();
		spriteRenderer = GetComponentInChildren<SpriteRenderer>(); 
        movement = GetComponent<Movement>();
        rb = GetComponent<Rigidbody2D>();
        playerHealth = GetComponent<PlayerHealth>();
        playerCombat = GetComponent<PlayerCombat>();
        playerAudio = GetComponent<PlayerAudioController>();
        
        if (spriteRenderer != null)
        {
            // Reading .material gives this renderer its own material instance, and that instance
            // is what each flash restores.
            originalMaterial = spriteRenderer.material;
            // 保存原始 Sprite 的缩放和本地位置，用于冰冻效果后恢复
            originalSpriteScale = spriteRenderer.transform.localScale;
            originalSpriteLocalPosition = spriteRenderer.transform.localPosition;
        }
	}
    
    /// <summary>
    /// Listeners are added here and removed in OnDisable in matching pairs, so disabling this
    /// component stops all reactions and enable cycles do not register them twice.
    /// </summary>
    private void OnEnable()
    {
        if (playerHealth != null)
        {
            playerHealth.OnDamageTaken.AddListener(OnHit);
            playerHealth.OnDeath.AddListener(OnDeath);
            playerHealth.OnEnvironmentalDamage.AddListener(OnEnvironmentalHit);
        }
    }
    
    private void OnDisable()
    {
        if (playerHealth != null)
        {
            playerHealth.OnDamageTaken.RemoveListener(OnHit);
            playerHealth.OnDeath.RemoveListener(OnDeath);
            playerHealth.OnEnvironmentalDamage.RemoveListener(OnEnvironmentalHit);
        }
    }
    
    /// <summary>
    /// Undoes what the sequences change on the renderer: tint, the flipped or animated scale, the
    /// animated local position and a flash material left in place.
    /// </summary>
    private void ResetSpriteToOriginal()
    {
        if (spriteRenderer != null)
        {
            spriteRenderer.color = Color.white;
            spriteRenderer.transform.localScale = originalSpriteScale;
            spriteRenderer.transform.localPosition = originalSpriteLocalPosition;
            spriteRenderer.material = originalMaterial;
        }
    }
    
    /// <summary>
    /// Ignored while a hit sequence or the death sequence runs, so overlapping hits neither restart
    /// the freeze nor stack VFX; the damage source position is not used.
    /// </summary>
    private void OnHit(Vector2 damageSource)
    {
        // Started by name rather than from an IEnumerator so DeathSequence can stop it with
        // StopCoroutine and the same string.
        if (!isHitReacting && !isDead)
            StartCoroutine("HitReactionSequence");
    }

    /// <summary>
    /// Same gating as OnHit; the hazard position is not used.
    /// </summary>
    private void OnEnvironmentalHit(Vector2 hazardSource)
    {
        if (!isHitReacting && !isDead)
            StartCoroutine("EnvironmentalHitReactionSequence");
    }
    
    /// <summary>
    /// A death during a hit sequence is not deferred; DeathSequence stops the running hit sequence
    /// itself.
    /// </summary>
    private void OnDeath(bool isEnvironmentalDeath)
    {
        if (!isDead)
            StartCoroutine(DelayedDeathSequence(isEnvironmentalDeath));
    }
    
    /// <summary>
    /// Waits on DeathSequence as a nested coroutine, so this wrapper ends when the death sequence
    /// ends.
    /// </summary>
    private IEnumerator DelayedDeathSequence(bool isEnvironmentalDeath)
    {
        // 不再等待 HitReactionSequence 结束，直接执行死亡序列
        // DeathSequence 会自己处理冻结帧时机
        yield return StartCoroutine(DeathSequence(isEnvironmentalDeath));
    }
    
    /// <summary>
    /// Runs a hit in phases: lock controls and physics and start the flash, swap to the hit sprite
    /// and spawn frozen VFX, hold for freezeDuration realtime seconds, release the VFX, grant
    /// invincibility and knock back, then return control after 0.2 scaled seconds.
    /// </summary>
    private IEnumerator HitReactionSequence()
    {
        if (isDead) yield break;
        
        // Set before the first yield so a second OnHit in the same frame is already rejected.
        isHitReacting = true;
        
        // 启动白色闪烁协程（独立于冻结帧）
        if (flashCoroutine != null) StopCoroutine(flashCoroutine);
        // The restarted FlashWhite ramps _BlendAmount up again from its first frame rather than
        // continuing the old flash.
        flashCoroutine = StartCoroutine(FlashWhite());
        
        if (CameraShake.Instance != null)
            CameraShake.Instance.TriggerHitShake(freezeDuration);
        
        if (playerCombat != null)
        {
            // The attack is reset while PlayerCombat is still enabled, then the component stays
            // off for the rest of the sequence.
            playerCombat.ForceResetAttack();
            playerCombat.enabled = false;
        }
        
        if (movement != null)
            movement.enabled = false;
        
        if (rb != null)
        {
            // A Kinematic body with zero velocity is not moved by gravity or collisions during the
            // freeze; it goes back to Dynamic just before knockback.
            rb.bodyType = RigidbodyType2D.Kinematic;
            rb.linearVelocity = Vector2.zero;
        }
        
        if (animator != null)
        {
            animator.SetBool("isAttacking", false);
            animator.SetBool("isHealing", false);
            // Update(0) evaluates the Animator once with the cleared bools so they take effect
            // before it is switched off for the freeze.
            animator.Update(0);
            animator.enabled = false;
        }
        
        // The hit sprite is assigned on the next frame, when the Animator has stopped writing the
        // sprite.
        yield return null;
        
        Debug.Log("HitReactionSequence: Setting hit sprite and spawning VFX");
        
        if (spriteRenderer != null && hitSprite != null)
        {
            spriteRenderer.sprite = hitSprite;
            currentFreezeSprite = hitSprite;
            isFreezing = true;
            
            // 根据角色朝向手动调整 Sprite 的方向（动画已禁用，不会被覆盖）
            if (movement != null)
            {
                Vector3 spriteScale = spriteRenderer.transform.localScale;
                // Scale x becomes exactly -facingDirection: facingDirection 1 gives x = -1, -1
                // gives x = 1, and any other x magnitude is replaced by 1.
                spriteScale.x = -movement.facingDirection;
                spriteRenderer.transform.localScale = spriteScale;
            }
        }
        
        // Spawn all VFX and make them visible immediately
        if (hitVFXList != null && hitVFXList.Count > 0)
        {
            // VFX go under the sprite's transform when there is one, so they share its flip;
            // otherwise under this object.
            Transform parentTransform = spriteRenderer != null ? spriteRenderer.transform : transform;
            
            // 第一步：生成并显示所有VFX
            foreach (var config in hitVFXList)
            {
                if (config.prefab != null)
                {
                    // The instance is created unparented, then parented and given the entry's
                    // local values, so the config describes it relative to the parent.
                    GameObject vfxInstance = Instantiate(config.prefab);
                    vfxInstance.transform.SetParent(parentTransform);
                    vfxInstance.transform.localPosition = config.localPosition;
                    vfxInstance.transform.localScale = config.localScale;
                    vfxInstance.transform.localEulerAngles = config.rotation;
                    
                    currentHitVFXInstances.Add(vfxInstance);
                    
                    // 冻结所有Animator在第一帧
                    Animator[] anims = vfxInstance.GetComponentsInChildren<Animator>(true);
                    foreach (Animator anim in anims)
                    {
                        anim.enabled = true;  // 保持启用，让它可见
                        anim.speed = 0;        // 但速度为0，冻结在第一帧
                        allHitVFXAnimators.Add(anim);
                    }
                    
                    // Unlike the Animators, only particle systems on active children are
                    // collected; each is simulated 0.25 seconds from a restart, children included,
                    // then paused, so the burst is already visible during the freeze.
                    ParticleSystem[] particles = vfxInstance.GetComponentsInChildren<ParticleSystem>();
                    foreach (ParticleSystem particle in particles)
                    {
                        particle.Simulate(0.25f, true, true);  // Simulate some particles
                        particle.Pause();  // Pause at this position
                        allHitVFXParticles.Add(particle);
                    }
                }
            }
        }
        
        // Realtime wait, so the freeze length does not change with Time.timeScale.
        yield return new WaitForSecondsRealtime(freezeDuration);
        // LateUpdate stops holding the hit sprite here, but the Animator stays off until after the
        // 0.2 second knockback wait.
        isFreezing = false;
        
        // Sprite 会在下一帧 Animator 启用后自动恢复原动画
        
        // 第二步：冻结帧结束后，恢复所有VFX动画和粒子播放
        foreach (Animator anim in allHitVFXAnimators)
        {
            if (anim != null)
            {
                anim.speed = 1;  // 恢复动画播放
            }
        }
        
        foreach (ParticleSystem particle in allHitVFXParticles)
        {
            if (particle != null)
            {
                // Play resumes each paused system from where Simulate left it.
                particle.Play();  // 恢复粒子播放
            }
        }
        
        // 第三步：添加VFXAutoHide组件来自动隐藏
        foreach (GameObject vfxInstance in currentHitVFXInstances)
        {
            if (vfxInstance != null && vfxInstance.GetComponent<VFXAutoHide>() == null)
            {
                // VFXAutoHide is added at most once per instance, and the instances stay parented
                // under the sprite.
                vfxInstance.AddComponent<VFXAutoHide>();
            }
        }
        
        // 清空列表，由VFXAutoHide处理隐藏
        currentHitVFXInstances.Clear();
        // Only the tracking lists are emptied; the spawned objects stay in the scene and the next
        // hit starts with empty lists.
        allHitVFXParticles.Clear();
        allHitVFXAnimators.Clear();
        
        // Invincibility begins when the freeze ends, not when the hit lands.
        if (playerHealth != null)
            playerHealth.StartInvincibility();
        
        if (rb != null)
        {
            // Back to Dynamic before the velocity is set, so gravity acts on the knockback arc.
            rb.bodyType = RigidbodyType2D.Dynamic;
            if (movement != null)
            {
                int knockbackDirection = -movement.facingDirection;
                // Example: facingDirection 1 gives direction -1, so (-1, 1) normalizes to about
                // (-0.707, 0.707) and times 25 is about (-17.7, 17.7), up and back at 45 degrees.
                Vector2 knockbackVelocity = new Vector2(knockbackDirection, 1f).normalized * knockbackForce;
                rb.linearVelocity = knockbackVelocity;
            }
        }
        
        yield return new WaitForSeconds(0.2f);
        
        // The Animator is re-enabled only when it has a controller, and it then drives the sprite
        // again.
        if (animator != null && animator.runtimeAnimatorController != null)
            animator.enabled = true;
        
        if (playerCombat != null)
            playerCombat.enabled = true;
        
        if (movement != null)
            movement.enabled = true;
        
        // Cleared last, so a new hit can only start once control has been returned.
        isHitReacting = false;
    }
    
    /// <summary>
    /// Handles hazard damage without knockback: freeze on the hit sprite with frozen VFX for
    /// environmentalFreezeDuration, play fallDeathAnimation by sampling, fade to black, then
    /// restore the character and call RespawnPlayer(false).
    /// </summary>
    private IEnumerator EnvironmentalHitReactionSequence()
    {
        if (isDead) yield break;
        
        isHitReacting = true;
        
        // Stop player movement and set to kinematic
        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
            rb.bodyType = RigidbodyType2D.Kinematic;
        }
        
        if (playerCombat != null)
        {
            playerCombat.ForceResetAttack();
            playerCombat.enabled = false;
        }
        
        if (movement != null)
            movement.enabled = false;
        
        // 启动白色闪烁协程
        if (flashCoroutine != null) StopCoroutine(flashCoroutine);
        flashCoroutine = StartCoroutine(FlashWhite());
        
        // Store the sprite's original scale and local position
        Vector3 originalScale = Vector3.one;
        Vector3 originalSpriteLocalPosition = Vector3.zero;
        if (spriteRenderer != null)
        {
            // Captured before the flip and the fall animation change them, and written back just
            // before respawn.
            originalScale = spriteRenderer.transform.localScale;
            originalSpriteLocalPosition = spriteRenderer.transform.localPosition;
        }
        
        if (CameraShake.Instance != null)
            CameraShake.Instance.TriggerHitShake(environmentalFreezeDuration);
        
        if (animator != null)
        {
            animator.SetBool("isAttacking", false);
            animator.SetBool("isHealing", false);
            animator.Update(0);
            animator.enabled = false;
        }
        
        // As in HitReactionSequence, the sprite is swapped one frame after the Animator is
        // disabled.
        yield return null;
        
        // Set the hit sprite and ensure sprite facing direction is correct
        if (spriteRenderer != null && hitSprite != null)
        {
            spriteRenderer.sprite = hitSprite;
            isFreezing = true;
            
            if (movement != null)
            {
                // Manually flip sprite.transform.localScale.x based on movement.facingDirection
                Vector3 spriteScale = spriteRenderer.transform.localScale;
                spriteScale.x = -movement.facingDirection;
                spriteRenderer.transform.localScale = spriteScale;
            }
        }
        
        // Spawn all VFX visible immediately
        List<GameObject> envHitVFXInstances = new List<GameObject>();
        // These lists are local, so this sequence never touches the lists HitReactionSequence
        // uses.
        List<ParticleSystem> envHitVFXParticles = new List<ParticleSystem>();
        List<Animator> envHitVFXAnimators = new List<Animator>();
        
        if (hitVFXList != null && hitVFXList.Count > 0)
        {
            Transform parentTransform = spriteRenderer != null ? spriteRenderer.transform : transform;
            
            // 第一步：生成并显示所有VFX
            foreach (var config in hitVFXList)
            {
                if (config.prefab != null)
                {
                    GameObject vfxInstance = Instantiate(config.prefab);
                    vfxInstance.transform.SetParent(parentTransform);
                    vfxInstance.transform.localPosition = config.localPosition;
                    vfxInstance.transform.localScale = config.localScale;
                    vfxInstance.transform.localEulerAngles = config.rotation;
                    
                    envHitVFXInstances.Add(vfxInstance);
                    
                    // 冻结所有Animator在第一帧
                    Animator[] anims = vfxInstance.GetComponentsInChildren<Animator>(true);
                    foreach (Animator anim in anims)
                    {
                        anim.enabled = true;  // 保持启用，让它可见
                        anim.speed = 0;        // 但速度为0，冻结在第一帧
                        envHitVFXAnimators.Add(anim);
                    }
                    
                    ParticleSystem[] particles = vfxInstance.GetComponentsInChildren<ParticleSystem>();
                    foreach (ParticleSystem particle in particles)
                    {
                        particle.Simulate(0.25f, true, true);
                        particle.Pause();
                        envHitVFXParticles.Add(particle);
                    }
                }
            }
        }
        
        yield return new WaitForSecondsRealtime(environmentalFreezeDuration);
        isFreezing = false;
        
        // Sprite 会在下一帧 Animator 启用后自动恢复原动画
        
        // 第二步：冻结帧结束后，恢复所有VFX动画和粒子播放
        foreach (Animator anim in envHitVFXAnimators)
        {
            if (anim != null)
            {
                anim.speed = 1;  // 恢复动画播放
            }
        }
        
        foreach (ParticleSystem particle in envHitVFXParticles)
        {
            if (particle != null)
            {
                particle.Play();  // 恢复粒子播放
            }
        }
        
        // 给VFX添加自动隐藏组件，而不是立即销毁
        foreach (GameObject vfxInstance in envHitVFXInstances)
        {
            if (vfxInstance != null && vfxInstance.GetComponent<VFXAutoHide>() == null)
            {
                vfxInstance.AddComponent<VFXAutoHide>();
            }
        }
        
        // Play fall death animation and follow the animation path
        if (fallDeathAnimation != null && spriteRenderer != null)
        {
            // Get the sprite GameObject
            GameObject spriteObject = spriteRenderer.gameObject;
            
            // Play the fall death animation by sampling it manually
            float animLength = fallDeathAnimation.length;
            float elapsedTime = 0f;
            // The clip is sampled at most 60 times a second and advanced by the time each wait
            // actually took, so it plays for its own length at any frame rate.
            float sampleRate = 60f; // Sample at 60fps
            
            // Each pass samples the clip on the sprite's object at elapsedTime and then re-applies
            // facing, because sampling can overwrite the scale.
            while (elapsedTime < animLength)
            {
                // Sample the animation at current time to get animated property values
                fallDeathAnimation.SampleAnimation(spriteObject, elapsedTime);
                
                // Re-apply facing direction after animation sampling
                if (movement != null)
                {
                    Vector3 spriteScale = spriteRenderer.transform.localScale;
                    // Keeps the sampled magnitude and takes the sign from facing: a sampled x of
                    // 0.8 with facingDirection 1 becomes -0.8.
                    spriteScale.x = Mathf.Abs(spriteScale.x) * (-movement.facingDirection);
                    spriteRenderer.transform.localScale = spriteScale;
                }
                
                // Wait for next frame (sample rate)
                float waitStart = Time.time;
                yield return new WaitForSeconds(1f / sampleRate);
                // elapsedTime follows scaled Time.time, so Time.timeScale changes how fast the
                // clip plays.
                elapsedTime += Time.time - waitStart;
            }
            
            // Sample the animation at the end time to ensure final state
            fallDeathAnimation.SampleAnimation(spriteObject, animLength);
        }
        else
        {
            // If no animation, just wait a moment
            yield return new WaitForSeconds(0.5f);
        }
        
        // Fade out to black
        if (FadeController.Instance != null)
        {
            // The callback only sets this flag, and the loop below polls it each frame, so the
            // sequence does not continue until the fade has reported completion, then waits 0.3
            // seconds more.
            bool fadeComplete = false;
            FadeController.Instance.FadeToBlack(() => { fadeComplete = true; });
            
            while (!fadeComplete)
            {
                yield return null;
            }
            
            yield return new WaitForSeconds(0.3f);
        }
        
        // Call RespawnPlayer from RespawnManager in the same sequence
        if (RespawnManager.Instance != null)
        {
            // Re-enable animator before respawn for proper look when respawn starts
            if (rb != null)
                rb.bodyType = RigidbodyType2D.Dynamic;
            
            // Rebind resets the Animator to its default state and Update(0) applies that at once,
            // so the respawned character does not resume the pose from before the hit.
            if (animator != null && animator.runtimeAnimatorController != null)
            {
                animator.enabled = true;
                animator.Rebind();
                animator.Update(0);
            }
            
            // Reset sprite appearance
            if (spriteRenderer != null)
            {
                spriteRenderer.color = Color.white;
                // Restores the values captured at the start of this sequence, undoing the flip and
                // the fall animation's changes; the material is left to FlashWhite.
                spriteRenderer.transform.localScale = originalScale;
                spriteRenderer.transform.localPosition = originalSpriteLocalPosition;
            }
            
            if (playerCombat != null)
                playerCombat.enabled = true;
            
            if (movement != null)
                movement.enabled = true;
            
            // Reset hit reaction flag before respawning
            isHitReacting = false;
            
            // isHitReacting is cleared before RespawnPlayer so hits right after respawn are not
            // ignored, and invincibility starts after the call.
            RespawnManager.Instance.RespawnPlayer(false);  // Soft death = false
            if (playerHealth != null)
                playerHealth.StartInvincibility();
        }
    }
    
    /// <summary>
    /// Sets isDead, pins the body as Static, stops any hit sequence, disables the other scripts on
    /// this object and freezes with frozen death VFX. It then releases them, spawns post-freeze
    /// VFX, samples deathAnimation with a fade started at 70%, waits 2.5 seconds, and respawns
    /// through RespawnManager or, without one, resets health directly.
    /// </summary>
    private IEnumerator DeathSequence(bool isEnvironmentalDeath)
    {
        isDead = true;
        
        // Trigger death shake
        if (CameraShake.Instance != null)
            CameraShake.Instance.TriggerDeathShake();
        
        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
            // Captured before the switch to Static; LateUpdate writes it back every frame until
            // isDead is cleared.
            deathPosition = rb.position;
            rb.bodyType = RigidbodyType2D.Static;
        }
        
        if (isHitReacting)
        {
            // These names match the string-started coroutines in OnHit and OnEnvironmentalHit;
            // stopping them skips their own restore steps, so this sequence re-enables the
            // Animator, scripts and body itself later.
            StopCoroutine("HitReactionSequence");
            StopCoroutine("EnvironmentalHitReactionSequence");
            isHitReacting = false;
        }
        
        // 不再隐藏角色，让冻结帧动画和VFX可见
        if (animator != null)
        {
            animator.enabled = false;
        }
        
        // 根据角色朝向手动调整 Sprite 的方向（动画已禁用，不会被覆盖）
        if (spriteRenderer != null && movement != null)
        {
            Vector3 spriteScale = spriteRenderer.transform.localScale;
            // Same flip as the hit sequences, saved in deathSpriteScale so each later sample keeps
            // the sign.
            spriteScale.x = -movement.facingDirection;
            spriteRenderer.transform.localScale = spriteScale;
            // 保存方向以便在death动画采样时继续使用
            deathSpriteScale = spriteScale;
        }
        
        // Disable other scripts but keep SpriteRenderer enabled for VFX parenting
        MonoBehaviour[] allScripts = FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None);
        // FindObjectsByType searches the whole scene; the filter keeps only results on this exact
        // GameObject other than this component, so scripts on children are not touched.
        foreach (MonoBehaviour script in allScripts)
        {
            if (script != null && script.gameObject == gameObject && script != this)
            {
                script.enabled = false;
            }
        }
        
        // A fall or hazard death uses the fall death VFX list, any other the hit death list
        List<HitVFXConfig> deathVFXList = isEnvironmentalDeath ? fallDeathVFXList : hitDeathVFXList;
        
        // 获取VFX的父级Transform（用于挂载）
        Transform deathParentTransform = spriteRenderer != null ? spriteRenderer.transform : transform;
        
        // Spawn all VFX immediately, freeze their Animators so they don't play yet
        List<GameObject> deathVFXInstances = new List<GameObject>();
        List<ParticleSystem> deathVFXParticles = new List<ParticleSystem>();
        List<Animator> deathVFXAnimators = new List<Animator>();
        
        // deathAnimation plays for both kinds of death; only the VFX list depends on
        // isEnvironmentalDeath.
        AnimationClip deathClip = deathAnimation;
        
        // IMPORTANT: Sample the death animation FIRST to initialize sprite-based VFX scales
        // This must happen BEFORE VFX are parented to sprite
        if (animator != null && deathClip != null && spriteRenderer != null)
        {
            // Get the sprite GameObject
            GameObject spriteObject = animator.gameObject;
            
            // 先采样第一帧，初始化sprite的缩放
            deathClip.SampleAnimation(spriteObject, 0f);
            
            // 应用方向
            Vector3 initScale = spriteRenderer.transform.localScale;
            // Example: facingDirection 1 saved deathSpriteScale.x = -1, so a first-frame x of 1.5
            // becomes -1.5; Mathf.Sign(0) is 1, so with no saved scale the sprite faces positive
            // x.
            initScale.x = Mathf.Abs(initScale.x) * Mathf.Sign(deathSpriteScale.x);
            spriteRenderer.transform.localScale = initScale;
        }

        // Same spawn-and-freeze steps as the hit sequence, parented under the sprite so the frozen
        // VFX show on the body.
        if (deathVFXList != null && deathVFXList.Count > 0)
        {
            // 第一步：生成所有VFX但冻结动画
            foreach (var config in deathVFXList)
            {
                if (config.prefab != null)
                {
                    GameObject vfxInstance = Instantiate(config.prefab);
                    vfxInstance.transform.SetParent(deathParentTransform);
                    vfxInstance.transform.localPosition = config.localPosition;
                    vfxInstance.transform.localScale = config.localScale;
                    vfxInstance.transform.localEulerAngles = config.rotation;
                    
                    deathVFXInstances.Add(vfxInstance);
                    
                    // 冻结所有Animator，但保持VFX可见
                    Animator[] anims = vfxInstance.GetComponentsInChildren<Animator>(true);
                    foreach (Animator anim in anims)
                    {
                        anim.enabled = true;  // 保持启用，让它可见
                        anim.speed = 0;        // 但速度为0，冻结在第一帧
                        deathVFXAnimators.Add(anim);
                    }
                    
                    ParticleSystem[] particles = vfxInstance.GetComponentsInChildren<ParticleSystem>();
                    foreach (ParticleSystem particle in particles)
                    {
                        particle.Simulate(0.25f, true, true); 
                        particle.Pause();                     
                        deathVFXParticles.Add(particle);
                    }
                }
            }
        }
        
        // Wait for freeze frame to complete
        isFreezing = true;
        // While set, LateUpdate holds currentFreezeSprite, which is the sprite of the last hit if
        // one has been taken.
        yield return new WaitForSecondsRealtime(freezeDuration);
        isFreezing = false;
        
        // 第二步：冻结帧结束后，启用所有VFX动画和粒子播放
        foreach (Animator anim in deathVFXAnimators)
        {
            if (anim != null)
            {
                anim.speed = 1;  // 恢复动画播放
            }
        }
        
        foreach (ParticleSystem particle in deathVFXParticles)
        {
            if (particle != null)
            {
                particle.Play();  // 恢复粒子播放
            }
        }
        
        // 给冻结帧期间的VFX添加自动隐藏组件
        foreach (GameObject vfxInstance in deathVFXInstances)
        {
            if (vfxInstance != null && vfxInstance.GetComponent<VFXAutoHide>() == null)
            {
                vfxInstance.AddComponent<VFXAutoHide>();
            }
        }
        
        // Spawn only post-freeze death VFX (those that wait for freeze to end)
        if (postFreezeDeathVFXList != null && postFreezeDeathVFXList.Count > 0)
        {
            Transform parentTransform = spriteRenderer != null ? spriteRenderer.transform : transform;
            foreach (var config in postFreezeDeathVFXList)
            {
                if (config.prefab != null)
                {
                    GameObject vfxInstance = Instantiate(config.prefab);
                    // The offset is added in world space without the parent's rotation or scale,
                    // and z is replaced by the stored VFXDepth preference, -3 when none is stored;
                    // a parent at (4, 2, 0) with offset (0, 0.5, 0) gives (4, 2.5, -3).
                    Vector3 vfxPos = parentTransform.position + config.localPosition;

                    // 读取保存的 VFX Z 位置
                    float vfxDepth = PlayerPrefs.GetFloat("VFXDepth", -3f);
                    vfxPos.z = vfxDepth;

                    vfxInstance.transform.position = vfxPos;
                    vfxInstance.transform.localScale = config.localScale;
                    vfxInstance.transform.eulerAngles = config.rotation;
                    
                    // Only a ParticleSystem on the prefab's root counts here; each such instance
                    // waits one frame inside this loop, so each later entry spawns a frame later.
                    ParticleSystem ps = vfxInstance.GetComponent<ParticleSystem>();
                    if (ps != null)
                    {
                        ps.Play(true);
                        yield return null; // 等待一帧让duration被初始化
                        if (vfxInstance.GetComponent<ParticleAutoDestroy>() == null)
                        {
                            vfxInstance.AddComponent<ParticleAutoDestroy>();
                        }
                    }
                    else if (vfxInstance.GetComponent<VFXAutoHide>() == null)
                    {
                        vfxInstance.AddComponent<VFXAutoHide>();
                    }
                }
            }
        }
        
        // Play death animation and follow the exact timing
        if (animator != null && deathClip != null)
        {
            // Get the sprite GameObject
            GameObject spriteObject = animator.gameObject;
            
            // Unlike the fall animation, this loop advances by Time.deltaTime and samples once per
            // frame.
            float animLength = deathClip.length;
            float elapsedTime = 0f;
            
            // 让Fade提前到70%进度时开始，这样VFX有30%的时间可见
            float fadeStartTime = animLength * 0.7f;
            // For a 2 second clip the fade is requested once, on the first frame at or after 1.4
            // seconds, and only if FadeController exists at that moment.
            bool fadeStarted = false;
            
            // Play death animation until complete
            while (elapsedTime < animLength)
            {
                // Sample the animation at current time to get animated property values
                deathClip.SampleAnimation(spriteObject, elapsedTime);
                
                // Re-apply facing direction after animation sampling
                if (spriteRenderer != null)
                {
                    Vector3 spriteScale = spriteRenderer.transform.localScale;
                    spriteScale.x = Mathf.Abs(spriteScale.x) * Mathf.Sign(deathSpriteScale.x);
                    spriteRenderer.transform.localScale = spriteScale;
                }
                
                // 让fade提前开始，给VFX一些可见的时间
                if (!fadeStarted && elapsedTime >= fadeStartTime && FadeController.Instance != null)
                {
                    FadeController.Instance.FadeToBlack(null);
                    fadeStarted = true;
                }
                
                elapsedTime += Time.deltaTime;
                yield return null;
            }
            
            // Ensure death animation end state
            deathClip.SampleAnimation(spriteObject, animLength);
            
            // Re-apply facing direction after final animation sample
            if (spriteRenderer != null)
            {
                Vector3 spriteScale = spriteRenderer.transform.localScale;
                spriteScale.x = Mathf.Abs(spriteScale.x) * Mathf.Sign(deathSpriteScale.x);
                spriteRenderer.transform.localScale = spriteScale;
            }
        }

        // Now wait for fade to complete
        yield return new WaitForSeconds(2.5f);

        // Call RespawnPlayer from RespawnManager in the same sequence
        if (RespawnManager.Instance != null)
        {
            // Re-enable sprite and rigidbody for respawn
            if (spriteRenderer != null)
                spriteRenderer.color = Color.white;
            
            if (rb != null)
                rb.bodyType = RigidbodyType2D.Dynamic;
            
            // Enables every other MonoBehaviour on this GameObject that the scene search returns,
            // matching the filter used when the death began.
            MonoBehaviour[] allScriptsRespawn = FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None);
            foreach (MonoBehaviour script in allScriptsRespawn)
            {
                if (script != null && script.gameObject == gameObject && script != this)
                {
                    script.enabled = true;
                }
            }
            
            // Re-enable animator before respawn for proper look when respawn starts
            if (animator != null && animator.runtimeAnimatorController != null)
            {
                animator.enabled = true;
                animator.Rebind();
                animator.Update(0);
            }
            
            // Runs after the Animator rebind, so the restored scale, position, colour and material
            // are the final state before respawn.
            ResetSpriteToOriginal();

            if (playerHealth != null)
                playerHealth.StartInvincibility();

             // Clearing isDead before RespawnPlayer also stops LateUpdate from pinning the body to
             // deathPosition.
             isDead = false;
            RespawnManager.Instance.RespawnPlayer(true);  // Pass hard death = true
        }
        else
        {
            // Fallback: no RespawnManager, reset directly
            if (playerHealth != null)
            {
                // Without a RespawnManager, health is refilled and the health and respawn events
                // are raised from here, and the body's position is not changed.
                playerHealth.currentHealth = playerHealth.maxHealth;
                playerHealth.OnHealthChanged?.Invoke(playerHealth.currentHealth, playerHealth.maxHealth);
                playerHealth.Respawn();
                playerHealth.OnRespawn?.Invoke();
            }

            // Re-enable rigidbody, scripts, and animator
            if (rb != null)
                rb.bodyType = RigidbodyType2D.Dynamic;

            MonoBehaviour[] allScriptsRespawn = FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None);
            foreach (MonoBehaviour script in allScriptsRespawn)
            {
                if (script != null && script.gameObject == gameObject && script != this)
                {
                    script.enabled = true;
                }
            }
            
            // Re-enable animator before respawn for proper look when respawn starts
            if (animator != null && animator.runtimeAnimatorController != null)
            {
                animator.enabled = true;
                animator.Rebind();
                animator.Update(0);
            }

            if (playerHealth != null)
                playerHealth.StartInvincibility();

            isDead = false;
        }
    }
    
    /// <summary>
    /// LateUpdate runs after the frame's animation update, so each override here wins over what the
    /// Animator or other scripts wrote that frame.
    /// </summary>
    private void LateUpdate()
    {
        // Only override whiteFlashMaterial while flashing
        if (isFlashing && spriteRenderer != null && whiteFlashMaterial != null)
        {
            // The material is reassigned on every frame of the flash, so a material set elsewhere
            // during the flash is replaced.
            spriteRenderer.material = whiteFlashMaterial;
        }
        
        // Keep sprite frozen during freeze frames
        if (isFreezing && spriteRenderer != null && currentFreezeSprite != null)
        {
            spriteRenderer.sprite = currentFreezeSprite;
        }
        
        // Keep rigidbody position at death position
        if (isDead && rb != null)
        {
            // The Static body is held at the saved position every frame until the death sequence
            // clears isDead.
            rb.position = deathPosition;
        }
    }
    
    /// <summary>
    /// White flash effect using program - blend from original material to whiteFlashMaterial with fade
    /// </summary>
    private IEnumerator FlashWhite()
    {
        // Without a renderer or flash material nothing changes and isFlashing stays false.
        if (spriteRenderer == null || whiteFlashMaterial == null)
            yield break;
        
        isFlashing = true;
        
        // Fade in to full blend
        float elapsed = 0f;
        // With the 0.05 second fade-in at 60 fps, elapsed goes about 0.017, 0.033, 0.05, giving
        // blends near 0.33, 0.67 and 1.0; the fade-out mirrors this from 1 to 0 over
        // hitFlashFadeOutDuration.
        while (elapsed < hitFlashFadeInDuration)
        {
            elapsed += Time.deltaTime;
            float blend = Mathf.Clamp01(elapsed / hitFlashFadeInDuration);
            whiteFlashMaterial.SetFloat(BlendAmountPropertyID, blend);
            yield return null;
        }
        
        // Ensure full blend is applied
        whiteFlashMaterial.SetFloat(BlendAmountPropertyID, 1f);
        
        // Hold at full white for hold duration
        yield return new WaitForSeconds(hitFlashHoldDuration);
        
        // Fade out from full blend to 0
        elapsed = 0f;
        while (elapsed < hitFlashFadeOutDuration)
        {
            elapsed += Time.deltaTime;
            float blend = 1f - Mathf.Clamp01(elapsed / hitFlashFadeOutDuration);
            whiteFlashMaterial.SetFloat(BlendAmountPropertyID, blend);
            yield return null;
        }
        
        // Cleanup
        whiteFlashMaterial.SetFloat(BlendAmountPropertyID, 0f);
        // isFlashing is cleared before the swap, so LateUpdate stops reapplying the flash material
        // on the frame the original comes back.
        isFlashing = false;
        
        // Restore material to original material
        if (spriteRenderer != null && originalMaterial != null)
        {
            spriteRenderer.material = originalMaterial;
        }
        
        // Cleared so the next hit sees that no flash is running.
        flashCoroutine = null;
    }
}
