/*
 * Runs the example level through the player's life cycle: death and respawn, hazard returns,
 * healing, the HUD hearts and soul gauge, and the dash pickup. Each test loads the level without
 * the patrol enemy, holds keys through Program.Hold, and advances time with Engine.Run, or frame
 * by frame with Engine.Step. A checkpoint is recorded by standing at CheckpointAt and pressing W.
 * Moving the player away afterwards makes a later respawn there measurable. The ability tests
 * rebuild the scene through Engine.Reset and SceneManager while PlayerPrefs persist.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Die and respawn, heal, HUD, ability pickup: the example's level, keys held as the player would.
public class PlayerLifeTests
{
    const float Frame = 1f / 60f;
    /// <summary>
    /// Every respawn assertion compares against this point, once RestAtCheckpoint has pressed W on
    /// it.
    /// </summary>
    static readonly Vector3 CheckpointAt = new Vector3(5f, -0.5f, 0f);

    // The level without its patrol enemy, so nothing but the test touches the player.
    static GameObject LoadLevel(Action extra = null)
    {
        // extra runs inside Level.Load's build callback, after the enemy is switched off, so it
        // can change scene objects before play starts; a null extra is skipped.
        return Level.Load(() => { GameObject.Find("PatrolEnemy").SetActive(false); extra?.Invoke(); });
    }

    static void Press(float seconds, params Key[] keys) => Program.Hold(keys, seconds);

    /// <summary>
    /// 1 while the screen is faded to black and 0 once it is clear, as the death test asserts.
    /// </summary>
    static float FadeAlpha() => GameObject.Find("FadeImage").GetComponent<Image>().color.a;

    static void RestAtCheckpoint(GameObject player)
    {
        player.transform.position = CheckpointAt;
        Press(0.1f, Key.W);
    }

    /// <summary>
    /// Vector2.Distance ignores z, so only x and y must lie within 0.1.
    /// </summary>
    static void AssertNear(Vector3 expected, Vector3 actual) =>
        Assert.True(Vector2.Distance(expected, actual) < 0.1f, "expected " + expected + ", was " + actual);

    [Fact]
    public void DeathFadesToBlackAndRespawnsAtLastCheckpointWithFullHealth()
    {
        GameObject player = LoadLevel();
        var health = player.GetComponent<PlayerHealth>();
        RestAtCheckpoint(player);
        // Moving off the checkpoint to x -2 makes the later return to x 5 visible, and lets the
        // fade loop stop on it.
        player.transform.position = new Vector3(-2f, -0.5f, 0f);
        Engine.Run(0.2f);

        // Damage of 4 then 1 empties all five hearts, the count restored on respawn.
        health.TakeDamage(4, new Vector2(-1f, -0.5f));
        Engine.Run(0.1f);
        health.TakeDamage(1, new Vector2(-1f, -0.5f));          // the killing hit lands during the first one's freeze
        Engine.Run(0.6f);
        Assert.False(player.GetComponent<Movement>().enabled || player.GetComponent<PlayerCombat>().enabled);
        // Clearing first leaves only what the J press plays.
        AudioSource.Played.Clear();
        Press(0.1f, Key.J);                                      // a dead player's input is off: no swing
        Assert.DoesNotContain(AudioSource.Played, p => p.Clip == "weaponSwingSounds");
        float darkest = 0f;
        // Steps at most 360 frames (6 s) and stops the first frame x is non-negative, meaning the
        // player has been moved back toward the checkpoint. The brightest alpha seen by then must
        // be exactly 1.
        for (int i = 0; i < 360 && player.transform.position.x < 0f; i++)
        {
            Engine.Step(Frame);
            darkest = Mathf.Max(darkest, FadeAlpha());
        }
        Assert.Equal(1f, darkest);
        Engine.Run(1f);

        AssertNear(CheckpointAt, player.transform.position);
        Assert.Equal(5, health.CurrentHealth);
        Assert.Equal(0f, FadeAlpha());
        Assert.True(player.GetComponent<Movement>().enabled);
    }

    [Fact]
    public void HazardPutsPlayerBackAtDefaultSpawnThenAtCheckpointWithoutDeath()
    {
        // The spawn point is moved before play starts, so a hazard with no checkpoint yet returns
        // the player to x -3.
        GameObject player = LoadLevel(() => GameObject.Find("SpawnPointObject").transform.position = new Vector3(-3f, 0f, 0f));
        var health = player.GetComponent<PlayerHealth>();
        health.GainSoul(20);
        player.transform.position = new Vector3(2f, -0.5f, 0f);

        // One hazard hit costs one heart (5 to 4) and keeps the 20 soul. The player lands back at
        // the moved spawn, settled at y -0.5.
        health.TakeDamageFromEnvironment(new Vector2(2f, -1f));
        Engine.Run(2f);
        AssertNear(new Vector3(-3f, -0.5f, 0f), player.transform.position);
        Assert.Equal(4, health.CurrentHealth);
        Assert.Equal(20, health.CurrentSoul);

        RestAtCheckpoint(player);
        player.transform.position = new Vector3(-2f, -0.5f, 0f);
        Engine.Run(1.5f);
        health.TakeDamageFromEnvironment(new Vector2(-2f, -1f));
        Engine.Run(2f);
        // With a checkpoint rested at, it now wins over the spawn point; health again reads 4 and
        // the fade has cleared within the 2 s.
        AssertNear(CheckpointAt, player.transform.position);
        Assert.Equal(4, health.CurrentHealth);
        Assert.Equal(0f, FadeAlpha());

        // Killed while the hazard's reaction runs: the death stops it, so it gives back no control
        Engine.Run(1.5f);
        health.TakeDamageFromEnvironment(new Vector2(-2f, -1f));
        Engine.Run(0.1f);
        // Five damage, 0.1 s into the hazard reaction, empties any health of five or less; 2.5 s
        // later Movement must still be off.
        health.TakeDamage(5, new Vector2(-1f, -0.5f));
        Engine.Run(2.5f);
        Assert.False(player.GetComponent<Movement>().enabled);
    }

    [Fact]
    public void HoldingQGroundedWithSoulHealsOneHeartAndTheHealVfxFadesAway()
    {
        GameObject player = LoadLevel();
        var health = player.GetComponent<PlayerHealth>();
        // Two damage leaves 3 of 5 hearts, so one heal shows as 4.
        health.TakeDamage(2, new Vector2(2f, -0.5f));
        Engine.Run(1.5f);
        health.GainSoul(40);
        AudioSource.Played.Clear();

        // A 1.6 s hold of Q on the ground heals exactly one heart and spends soulCostPerHeal of
        // the 40 soul.
        Press(1.6f, Key.Q);
        Assert.Equal(4, health.CurrentHealth);
        Assert.Equal(40 - health.soulCostPerHeal, health.CurrentSoul);
        Assert.Contains(AudioSource.Played, p => p.Clip == "healingLoopSound");

        var vfx = GameObject.Find("HealVFX(Clone)");
        Engine.Run(0.15f);
        // 0.15 s later the VFX is part-way faded, neither opaque nor clear.
        float alpha = vfx.GetComponent<SpriteRenderer>().color.a;
        Assert.InRange(alpha, 0.1f, 0.9f);
        Engine.Run(0.35f);
        // Unity's overloaded == reports a destroyed object as null; Assert.Null checks the plain
        // reference and would not.
        Assert.True(vfx == null);
    }

    [Fact]
    public void NoHealWithoutSoulNorInTheAir()
    {
        GameObject player = LoadLevel();
        var health = player.GetComponent<PlayerHealth>();
        health.TakeDamage(1, new Vector2(2f, -0.5f));
        Engine.Run(2f);

        // With no soul, the same 1.6 s hold that heals in the previous test leaves health at 4.
        Press(1.6f, Key.Q);
        Assert.Equal(4, health.CurrentHealth);

        health.GainSoul(40);
        // 0.15 s of jump then 0.3 s of Q keep the player airborne, so no soul is spent and no heal
        // VFX appears.
        Press(0.15f, Key.Space);
        Press(0.3f, Key.Q);
        Assert.False(player.GetComponent<Movement>().IsGrounded);
        Assert.Equal(40, health.CurrentSoul);
        Assert.Null(GameObject.Find("HealVFX(Clone)"));

        Engine.Run(1.5f);
        player.GetComponent<Movement>().enabled = false;   // held by another script while thrown into the air
        // Even with Movement disabled and the body launched upward, holding Q must spend no soul.
        player.GetComponent<Rigidbody2D>().linearVelocity = new Vector2(0f, 20f);
        Press(0.3f, Key.Q);
        Assert.Equal(40, health.CurrentSoul);
    }

    [Fact]
    public void HudHeartsBreakAndGrowBackAndSoulGaugeFollowsSoul()
    {
        GameObject player = LoadLevel(() =>
        {
            // Adds a SoulEyes object under the HUD whose SoulGaugeEyes drives its own Image; its
            // CanvasGroup alpha is read at the end.
            var eyes = Level.Child(GameObject.Find("HUD"), "SoulEyes", Vector3.zero);
            eyes.AddComponent<SoulGaugeEyes>().eyesImage = eyes.AddComponent<Image>();
        });
        var health = player.GetComponent<PlayerHealth>();
        var hud = UnityEngine.Object.FindFirstObjectByType<HealthUI>();
        Transform hearts = GameObject.Find("Hearts").transform;
        // Child 4 is the fifth heart, the one a single point of damage from full empties.
        Image lastHeart = hearts.GetChild(4).GetComponent<Image>();
        Engine.Run(0.6f);
        Assert.Equal(5, hearts.childCount);
        Assert.Same(hud.fullHeartSprite, lastHeart.sprite);

        health.TakeDamage(1, new Vector2(2f, -0.5f));
        Engine.Run(0.3f);
        Assert.Same(hud.emptyHeartSprite, lastHeart.sprite);
        // The break effect exists 0.3 s after the hit and is gone a second later.
        Assert.NotEmpty(UnityEngine.Object.FindObjectsByType<HeartBreakEffect>(FindObjectsSortMode.None));
        Engine.Run(1f);
        Assert.Empty(UnityEngine.Object.FindObjectsByType<HeartBreakEffect>(FindObjectsSortMode.None));

        health.Heal(1);
        Engine.Run(0.1f);
        // Healing first shows a HeartHealEffect; the sprite is full again only 0.5 s later.
        Assert.NotNull(GameObject.Find("HeartHealEffect"));
        Engine.Run(0.5f);
        Assert.Same(hud.fullHeartSprite, lastHeart.sprite);

        // A heart lost again while it grows back stays empty
        health.TakeDamage(1, new Vector2(2f, -0.5f));
        Engine.Run(2f);
        health.Heal(1);
        Engine.Run(0.1f);
        // This hit lands 0.1 s into the grow-in, and the heart must stay empty.
        health.TakeDamage(1, new Vector2(2f, -0.5f));
        Engine.Run(0.6f);
        Assert.Same(hud.emptyHeartSprite, lastHeart.sprite);
        hud.enableHealEffect = false;                     // without the grow-in, a healed heart is full at once
        health.Heal(1);
        Assert.Same(hud.fullHeartSprite, lastHeart.sprite);

        // Checked 2 s later against ranges rather than exact values, since the gauge and eyes
        // approach full.
        health.GainSoul(99);
        Engine.Run(2f);
        Material soul = UnityEngine.Object.FindFirstObjectByType<SoulGaugeUI>().soulFillImage.material;
        Assert.InRange(soul.GetFloat("_FillAmount"), 0.9f, 1f);
        Assert.InRange(GameObject.Find("SoulEyes").GetComponent<CanvasGroup>().alpha, 0.95f, 1f);
    }

    static void AddDashPickup()
    {
        // A 1×1 trigger at x 2, straight ahead of the spawn, so walking right for 0.3 s touches
        // it.
        GameObject pickup = Level.Box("DashPickup", "Default", new Vector2(2f, -0.5f), new Vector2(1f, 1f));
        pickup.GetComponent<BoxCollider2D>().isTrigger = true;
        pickup.AddComponent<SpriteRenderer>().sprite = Level.BlankSprite(); // its own bobbing visual
        var ability = pickup.AddComponent<AbilityPickup>();
        ability.abilityName = "Dash";
        ability.displayName = "Shadow Dash";
        Level.Placeholders(ability);
    }

    [Fact]
    public void TouchingPickupUnlocksDashSavesItShowsTheTextInSlowMotionAndRemovesItself()
    {
        GameObject player = LoadLevel(AddDashPickup);
        Engine.Run(0.3f);
        Press(0.3f, Key.D);
        // Touching unlocks dash at once and saves it as HasDash = 1 in PlayerPrefs.
        Assert.True(AbilityManager.Instance.HasAbility("Dash"));
        Assert.Equal(1, PlayerPrefs.GetInt("HasDash"));

        Engine.Run(1.2f);
        // 1.2 s after the touch, time runs at 0.2 while UnlockText shows the display name. 3 s
        // later time is back at 1 and both the text and the pickup are gone.
        Assert.Equal(0.2f, Time.timeScale);
        Assert.Contains("Shadow Dash", GameObject.Find("UnlockText").GetComponent<TextMeshProUGUI>().text);
        Engine.Run(3f);
        Assert.Equal(1f, Time.timeScale);
        Assert.Null(GameObject.Find("UnlockText"));
        Assert.Null(GameObject.Find("DashPickup"));

        float x = player.transform.position.x;
        Press(0.2f, Key.K);
        Assert.True(player.transform.position.x > x + 3f);
    }

    [Fact]
    public void SavedAbilityLoadsWhenNotResetOnAwakeAndCollectedPickupStaysGone()
    {
        LoadLevel(AddDashPickup);
        Engine.Run(0.3f);
        Press(0.3f, Key.D);
        // 4.5 s covers the 1.2 s plus 3 s unlock sequence.
        Engine.Run(4.5f);

        // The game started again: PlayerPrefs kept, a fresh scene whose AbilityManager keeps saved abilities.
        Engine.Reset();
        SceneManager.RegisterScene(Level.SceneName, () =>
        {
            Level.Build();
            GameObject.Find("PatrolEnemy").SetActive(false);
            // Set in the build callback before play starts, so the manager keeps the saved dash
            // and the pickup is gone.
            GameObject.Find("AbilityManager").GetComponent<AbilityManager>().resetOnAwake = false;
            AddDashPickup();
        });
        SceneManager.LoadScene(Level.SceneName);
        Engine.Run(0.3f);
        Assert.True(AbilityManager.Instance.hasDash);
        Assert.Null(GameObject.Find("DashPickup"));
        GameObject player = Level.Player;
        float x = player.transform.position.x;
        Press(0.2f, Key.K);
        Assert.True(player.transform.position.x > x + 3f);

        // Started again with abilities reset on Awake: dash is gone, so its pickup is back
        Engine.Reset();
        // resetOnAwake is left as built; it clears the saved dash, so the pickup stays.
        SceneManager.RegisterScene(Level.SceneName, () => { Level.Build(); AddDashPickup(); });
        SceneManager.LoadScene(Level.SceneName);
        Engine.Run(0.3f);
        Assert.False(AbilityManager.Instance.hasDash);
        Assert.NotNull(GameObject.Find("DashPickup"));
    }
}
