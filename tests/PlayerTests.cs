/*
 * Tests the example level's player controls: moving, jumping, wall jumps, dashes, attacks and the
 * hurt reaction. Each test loads the level, waits for the player to land, then holds keys or calls
 * input callbacks directly with CallbackContext.ForHost. It reads results back from Movement,
 * Rigidbody2D, PlayerHealth, HitReaction, particle systems, the camera composer and the
 * AudioSource.Played list. Played counts plays since the list was last cleared, so sound counts
 * add up across a test. Waits are sized so jumps land, cooldowns end and invincibility runs out
 * before the next check.
 */
using System;
using System.Linq;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class PlayerTests
{
    // The example level, the player landed at the spawn point.
    static GameObject Load(Action extra = null)
    {
        Debug.Echo = false;
        GameObject player = Level.Load(extra);
        // 0.3 s lets the player drop onto the ground at the spawn before any test step.
        Engine.Run(0.3f);
        return player;
    }

    static void Hold(float seconds, params Key[] keys) => Program.Hold(keys, seconds);

    static int Played(string clip) => AudioSource.Played.Count(p => p.Clip == clip);

    // Walk, jump and land; wall jump and dash stay locked until AbilityManager unlocks them.
    [Fact]
    public void MoveWalksJumpsLandsAndWallJumpsAndDashesOnceUnlocked()
    {
        GameObject player = Load();
        GameObject.Find("PatrolEnemy").SetActive(false);
        var movement = player.GetComponent<Movement>();
        var jumpTrail = player.GetComponent<JumpTrail>().trailParticles;
        var airTrail = player.GetComponent<PlayerTrail>().trailParticles;

        Hold(0.25f, Key.D);
        Assert.True(player.transform.position.x > 1.5f);
        var sounds = player.GetComponent<PlayerAudioController>();
        // A fixed pitch of 1.5 with no variation makes the jump sound's pitch an exact value.
        sounds.jumpPitch = 1.5f;
        sounds.pitchVariation = 0f;
        Hold(0.1f, Key.Space);
        Assert.True(sounds.audioSource.isPlaying);
        Assert.Equal(1.5f, sounds.audioSource.pitch);    // the jump one-shot plays at its pitch
        Assert.False(movement.isGrounded);
        Assert.True(player.transform.position.y > 0.5f);
        Assert.True(jumpTrail.particleCount > 0);
        Assert.True(airTrail.particleCount > 0);
        Engine.Run(1f);
        Assert.True(movement.IsGrounded);
        // Landed at y -0.5 to two decimals, and the air trail has emptied.
        Assert.Equal(-0.5f, player.transform.position.y, 2);
        Assert.Equal(0, airTrail.particleCount);

        // Holding right against the right wall (x = 30): jump, slide, jump again; x after it
        float WallJump()
        {
            player.transform.position = new Vector3(29.5f, -0.5f, 0f);
            Engine.Run(0.1f);
            // Right is fed straight into MoveAction so it stays held while Hold presses only
            // Space; it is released at the end so the next attempt starts clean.
            movement.MoveAction(InputAction.CallbackContext.ForHost(InputActionPhase.Performed, Vector2.right));
            // 0.45 s of jump and 0.15 s against the wall, then a second jump press.
            Hold(0.45f, Key.Space);
            Engine.Run(0.15f);
            Hold(0.1f, Key.Space);
            movement.MoveAction(InputAction.CallbackContext.ForHost(InputActionPhase.Canceled, Vector2.zero));
            return player.transform.position.x;
        }
        float Dash()
        {
            player.transform.position = new Vector3(20f, -0.5f, 0f);
            // 0.6 s to settle; the result is the distance covered in 0.2 s of K.
            Engine.Run(0.6f);
            Hold(0.2f, Key.K);
            return Mathf.Abs(player.transform.position.x - 20f);
        }
        // While locked, the wall jump never pushes off (x stays above 29.4) and the dash moves
        // less than 0.01.
        Assert.True(WallJump() > 29.4f);
        Assert.True(Dash() < 0.01f);

        AbilityManager.Instance.UnlockAbility("walljump");
        AbilityManager.Instance.UnlockAbility("dash");
        // With x set to 4 on the prefab, the spawned clone's value shows direction: -4 means it
        // was mirrored for a leftward jump.
        var dust = player.GetComponent<WallJumpVFX>().wallJumpParticlePrefab.GetComponent<ParticleSystem>().velocityOverLifetime;
        dust.enabled = true;
        dust.x = 4f;
        Assert.True(WallJump() < 28.8f);
        Assert.Equal(-1, movement.facingDirection);
        GameObject wallJumpVfx = GameObject.Find("WallJumpVFX(Clone)");
        Assert.Equal(-4f, wallJumpVfx.GetComponent<ParticleSystem>().velocityOverLifetime.x.constant);  // jumping left
        Assert.True(Dash() > 3f);
        // Played was never cleared, so one of each means the locked attempts played neither sound.
        Assert.Equal(1, Played("wallJumpSounds"));
        Assert.Equal(1, Played("dashSounds"));
    }

    // Falling and wall sliding never go faster than maxFallSpeed / wallSlideSpeed.
    [Fact]
    public void FallAndWallSlideSpeedsAreCapped()
    {
        GameObject player = Load();
        var movement = player.GetComponent<Movement>();
        var rb = player.GetComponent<Rigidbody2D>();
        float Slowest(float seconds)
        {
            // Starts at 0 and keeps the most negative vertical velocity over seconds×60 frames of
            // 1/60 s.
            float min = 0f;
            for (int i = 0; i < seconds * 60; i++) { Engine.Step(1f / 60f); min = Mathf.Min(min, rb.linearVelocity.y); }
            return min;
        }

        // A fall from y 30 lasting 1 s reaches the cap, so the lowest velocity equals
        // -maxFallSpeed to two decimals.
        player.transform.position = new Vector3(0f, 30f, 0f);
        Assert.Equal(-movement.maxFallSpeed, Slowest(1f), 2);

        AbilityManager.Instance.UnlockAbility("walljump");
        // Started 6 up against the wall with right held; 0.2 s later it is sliding, and over 0.5 s
        // its lowest speed is -wallSlideSpeed.
        player.transform.position = new Vector3(29.5f, 6f, 0f);
        movement.MoveAction(InputAction.CallbackContext.ForHost(InputActionPhase.Performed, Vector2.right));
        Engine.Run(0.2f);
        Assert.True(movement.isWallSliding);
        Assert.Equal(-movement.wallSlideSpeed, Slowest(0.5f), 2);
    }

    // Side, up and down attacks; hits reach IAttackable/EnemyHealth, gain soul, pogo and push back.
    [Fact]
    public void AttackHitsTheEnemyGainsSoulPogosAndPushesBack()
    {
        GameObject player = Load(() =>
        {
            // Both on the Enemy layer: spikes at x -10 for the pogo, and a post spanning x -13.5
            // to -12.5 for side knockback.
            Level.Box("Spikes", "Enemy", new Vector2(-10f, -0.75f), new Vector2(2f, 0.5f)).AddComponent<KnockbackUp>();
            Level.Box("Post", "Enemy", new Vector2(-13f, 1.5f), new Vector2(1f, 2f)).AddComponent<KnockbackSideways>();
        });
        var health = player.GetComponent<PlayerHealth>();
        var rb = player.GetComponent<Rigidbody2D>();
        GameObject enemy = GameObject.Find("PatrolEnemy");
        player.transform.position = new Vector3(10.4f, -0.5f, 0f);
        // 1.2 units apart puts the enemy within side-attack reach; one step applies the positions
        // before sounds are cleared.
        enemy.transform.position = new Vector3(11.6f, -0.5f, 0f);
        Engine.Step(1f / 60f);
        AudioSource.Played.Clear();

        // Side attack on the patrol enemy; the slash follows the player
        Hold(0.1f, Key.J);
        // One hit leaves the enemy at 2 health and gives soulPerHit soul, with one swing and one
        // impact sound.
        Assert.Equal(2, enemy.GetComponent<EnemyHealth>().currentHealth);
        Assert.Equal(health.soulPerHit, health.CurrentSoul);
        Assert.Equal(1, Played("weaponSwingSounds"));
        Assert.Equal(1, Played("enemyImpactSounds"));
        GameObject slash = GameObject.Find("SlashVFX(Clone)");
        Assert.NotNull(slash.GetComponent<VFXFollower>());
        Hold(0.1f, Key.D);
        // After walking, the slash is still 0.5 to the right of the player.
        Assert.Equal(player.transform.position.x + 0.5f, slash.transform.position.x, 2);

        // Pressed during the cooldown: buffered, it swings when the cooldown ends
        Hold(0.05f, Key.J);
        // No swing yet right after the press; 0.2 s later the buffered swing has played.
        Assert.Equal(1, Played("weaponSwingSounds"));
        Engine.Run(0.2f);
        Assert.Equal(2, Played("weaponSwingSounds"));

        Engine.Run(0.5f);
        Hold(0.1f, Key.W, Key.J);
        Assert.NotNull(GameObject.Find("UpSlashVFX(Clone)"));

        // Down attack in the air over KnockbackUp spikes: pogo
        Engine.Run(0.5f);
        // 0.9 above the spikes, a 0.05 s fall, then S+J: the pogo sends the player up faster than
        // 5 and adds a second soulPerHit.
        player.transform.position = new Vector3(-10f, 0.9f, 0f);
        Engine.Run(0.05f);
        Hold(0.05f, Key.S, Key.J);
        Assert.NotNull(GameObject.Find("DownSlashVFX(Clone)"));
        Assert.True(rb.linearVelocity.y > 5f);
        Assert.Equal(2 * health.soulPerHit, health.CurrentSoul);

        // Side attack in the air on a KnockbackSideways post (to the left): pushed right
        Engine.Run(1.5f);
        // Facing left after A, a jump and attack hit the post and throw the player right faster
        // than 10.
        player.transform.position = new Vector3(-11.6f, -0.5f, 0f);
        Hold(0.05f, Key.A);
        Hold(0.1f, Key.Space);
        Hold(0.05f, Key.J);
        Assert.True(rb.linearVelocity.x > 10f);
    }

    // PlayerCombat on an object without the optional Movement still swings to the side and hits.
    [Fact]
    public void AttackWithoutMovementHitsToTheRight()
    {
        Load();
        GameObject enemy = GameObject.Find("PatrolEnemy");
        // Swinger has only an Animator and PlayerCombat, with its attack point 0.8 to the right.
        // Placed 1.2 left of the enemy, its swing reaches the enemy.
        var swinger = new GameObject("Swinger");
        swinger.transform.position = enemy.transform.position + Vector3.left * 1.2f;
        swinger.AddComponent<Animator>();
        var combat = swinger.AddComponent<PlayerCombat>();
        combat.attackPoint = Level.Child(swinger, "AttackPoint", new Vector3(0.8f, 0f, 0f)).transform;
        combat.enemyLayers = LayerMask.GetMask("Enemy");
        Engine.Step(1f / 60f);

        // No input device drives this object, so the callback is called directly. After 0.5 s the
        // enemy is at 2 health, the same as after one hit.
        combat.AttackAction(InputAction.CallbackContext.ForHost(InputActionPhase.Performed, 1f));
        Engine.Run(0.5f);
        Assert.Equal(2, enemy.GetComponent<EnemyHealth>().currentHealth);
    }

    // Damage lowers health; HitReaction freezes, flashes, knocks back, shakes the camera and
    // makes the player invincible (blinking) until it ends.
    [Fact]
    public void HurtFreezesFlashesKnocksBackAndProtectsUntilInvincibilityEnds()
    {
        GameObject player = Load();
        var health = player.GetComponent<PlayerHealth>();
        var hit = player.GetComponent<HitReaction>();
        var rb = player.GetComponent<Rigidbody2D>();
        var sprite = player.GetComponentInChildren<SpriteRenderer>();
        var composer = UnityEngine.Object.FindFirstObjectByType<CinemachinePositionComposer>();
        var sounds = player.GetComponent<PlayerAudioController>();
        sounds.hurtLayeredPitch = 1.5f;
        sounds.hurtLayeredSpeed = 1.2f;

        // The source is one unit to the player's right, so after the freeze the knockback sends it
        // left, faster than -10.
        health.TakeDamage(1, player.transform.position + Vector3.right);
        Engine.Step(1f / 60f);
        Assert.Equal(4, health.CurrentHealth);
        // 1.5 × 1.2 gives 1.8, compared to three decimals.
        Assert.Equal(1.8f, sounds.audioSource.pitch, 3);   // the layered hurt clips play at pitch x speed
        Assert.True(hit.IsFreezing);
        // During the freeze the body is kinematic, the sprite shows the white flash material, and
        // the composer offset is nonzero from the shake.
        Assert.Equal(RigidbodyType2D.Kinematic, rb.bodyType);
        Assert.Same(hit.whiteFlashMaterial, sprite.material);
        Assert.NotEqual(Vector3.zero, composer.TargetOffset);
        GameObject vfx = GameObject.Find("HitVFX(Clone)");

        Engine.Run(0.35f);
        Assert.False(hit.IsFreezing);
        Assert.True(rb.linearVelocity.x < -10f);
        Assert.True(health.IsInvincible);
        int playerLayer = player.layer, enemyLayer = LayerMask.NameToLayer("Enemy");
        // While invincible, player and Enemy layer collisions are ignored, and a second hit leaves
        // health at 4.
        Assert.True(Physics2D.GetIgnoreLayerCollision(playerLayer, enemyLayer));
        health.TakeDamage(1, Vector2.zero);
        Assert.Equal(4, health.CurrentHealth);
        bool blinked = false;
        // Over 30 frames (0.5 s) the sprite colour must leave white at least once.
        for (int i = 0; i < 30; i++)
        {
            Engine.Step(1f / 60f);
            blinked |= sprite.material.color != Color.white;
        }
        Assert.True(blinked);

        // 1.5 s later invincibility, the collision ignore and the blinking are over; the hit VFX
        // is inactive, and damage lands again (4 to 3).
        Engine.Run(1.5f);
        Assert.False(health.IsInvincible);
        Assert.False(Physics2D.GetIgnoreLayerCollision(playerLayer, enemyLayer));
        Assert.Equal(Color.white, sprite.material.color);
        Assert.False(vfx.activeSelf);
        health.TakeDamage(1, Vector2.zero);
        Assert.Equal(3, health.CurrentHealth);
    }
}
