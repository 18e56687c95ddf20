using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class BossTests
{
    // The boss arena as the scene would hold it, beside the example level (its patrol enemy left out;
    // the player, with 8 hearts, at x=10): the boss at x=22 (root: body, health, AI, audio; child
    // "Sprite": renderer, Animator, BossAnimationEvents), its shockwave prefab, and for BossEnemyNew
    // the title card, music manager, ceiling debris and the boss door (spawned open) with opener and fix.
    static GameObject Arena(bool newBoss)
    {
        UnityEngine.Random.InitState(15);
        Level.Load(() =>
        {
            GameObject.Find("PatrolEnemy").SetActive(false);
            Level.Player.transform.position = new Vector3(10f, -0.5f, 0f);
            Level.Player.GetComponent<PlayerHealth>().maxHealth = 8;

            var boss = new GameObject("Boss");
            boss.layer = LayerMask.NameToLayer("Enemy");
            boss.transform.position = new Vector3(22f, 0.5f, 0f);
            boss.AddComponent<BoxCollider2D>().size = new Vector2(2f, 3f);
            var health = boss.AddComponent<EnemyHealth>();
            health.maxHealth = 2;
            health.knockbackForceX = health.knockbackForceY = 0f;   // a heavy boss
            var sprite = Level.Child(boss, "Sprite", Vector3.zero);
            sprite.AddComponent<SpriteRenderer>().sprite = Level.BlankSprite();
            sprite.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
            sprite.AddComponent<BossAnimationEvents>();
            boss.AddComponent<AudioSource>();
            var audio = boss.AddComponent<BossAudioController>();
            Level.Placeholders(audio);
            audio.groundLayer = LayerMask.GetMask("Ground");
            audio.groundCheckDistance = 1.6f;

            var shock = GameObject.CreatePrefab("Shockwave");
            var box = shock.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            shock.AddComponent<Animator>().enabled = false;
            shock.AddComponent<BossShockwave>();

            if (!newBoss)
            {
                var old = boss.AddComponent<BossEnemy>();
                old.groundLayer = LayerMask.GetMask("Ground");
                old.groundCheckDistance = 1.6f;   // pivot at the centre of a 3-unit body
                old.shockwavePrefab = shock;
                boss.GetComponent<Rigidbody2D>().gravityScale = 3f;
                return;
            }
            health.enableBossDeath = true;
            var ai = boss.AddComponent<BossEnemyNew>();
            boss.GetComponent<Rigidbody2D>().gravityScale = 3f;
            ai.shockwavePrefab = shock;

            var card = new GameObject("BossTitleCard");
            card.AddComponent<Canvas>();
            card.SetActive(false);
            ai.titleCard = card.AddComponent<BossTitleCard>();
            ai.titleCard.titleText = Level.Child(card, "Title", Vector3.zero).AddComponent<TextMeshProUGUI>();

            var music = new GameObject("BossMusic").AddComponent<BossBattleMusicManager>();
            music.ambientMusic = Level.Clip("ambient");
            music.battleMusic = Level.Clip("battle");
            music.fadeDuration = 0.5f;
            music.bossHealth = health;

            var debris = new GameObject("CeilingDebris").AddComponent<CeilingDebris>();
            debris.debrisSprites = new[] { Level.BlankSprite() };
            Level.Placeholders(debris);

            var door = Level.Box("BossDoor", "Wall", new Vector2(26f, 1f), new Vector2(1f, 4f));
            door.GetComponent<BoxCollider2D>().enabled = false;
            door.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
            door.GetComponent<Animator>().SetBool("IsOpen", true);
            var animDoor = door.AddComponent<AnimatedDoor>();
            animDoor.isBossDoor = true;
            animDoor.doorAnimator = door.GetComponent<Animator>();
            animDoor.doorColliders = new Collider2D[] { door.GetComponent<BoxCollider2D>() };
            Level.Placeholders(animDoor);
            door.SetActive(false);
            var opener = new GameObject("DoorOpener").AddComponent<BossDefeatDoorOpener>();
            opener.bossHealth = health;
            opener.doorToOpen = animDoor;
            var fix = new GameObject("DoorFix").AddComponent<BossDoorHealthFix>();
            fix.bossHealth = health;
            fix.bossDoor = animDoor;
        });
        return GameObject.Find("Boss");
    }

    static bool Heard(string clip) => AudioSource.Played.Any(p => p.Clip == clip);

    // Steps frames until the condition holds (at most `seconds`); returns whether it did.
    static bool Until(Func<bool> done, float seconds)
    {
        for (float t = 0f; t < seconds && !done(); t += 1f / 60f) Engine.Step(1f / 60f);
        return done();
    }

    // The player's hit reaction has ended and with it the invincibility.
    static bool Recovered() => !Level.Player.GetComponent<HitReaction>().IsHitReacting && !Level.Player.GetComponent<PlayerHealth>().IsInvincible;

    static BossShockwave[] Shockwaves() => UnityEngine.Object.FindObjectsByType<BossShockwave>(FindObjectsSortMode.None);

    [Fact]
    public void BossEnemyNew_WakesFightsThroughItsClipEventsDiesAndOpensTheDoor()
    {
        var boss = Arena(newBoss: true);
        var ai = boss.GetComponent<BossEnemyNew>();
        var sprite = boss.transform.Find("Sprite").gameObject;   // holds the Animator: the clips' events go here
        var anim = sprite.GetComponent<Animator>();
        var player = Level.Player;
        var hp = player.GetComponent<PlayerHealth>();
        var music = GameObject.Find("BossMusic").GetComponent<BossBattleMusicManager>();
        var door = GameObject.Find("BossDoor");
        Assert.True(door.GetComponent<BoxCollider2D>().enabled);   // BossDoorHealthFix closed it
        Assert.False(door.GetComponent<Animator>().GetBool("IsOpen"));

        Engine.Run(0.5f);   // 12 units away: asleep, ambient music
        Assert.False(anim.GetBool("Alert"));
        Assert.True(music.ambientSource.isPlaying && !music.battleSource.isPlaying);

        player.transform.position = new Vector3(13f, -0.5f, 0f);   // 9 units: in range
        Engine.Run(1f);
        Assert.True(anim.GetBool("Alert") && Heard("alertSound"));
        Assert.Equal(1f, ai.titleCard.GetComponent<CanvasGroup>().alpha);
        Assert.Equal(22f, boss.transform.position.x);   // still during the alert
        Engine.Run(1.2f);
        Assert.False(ai.titleCard.gameObject.activeSelf);
        Assert.True(music.battleSource.isPlaying && !music.ambientSource.isPlaying);
        Assert.True(anim.GetBool("ShockwaveAttack"));   // walked toward the player, then within 8 units
        Assert.True(boss.transform.position.x < 21.5f);
        Assert.True(Heard("movementLoopSound"));   // the walk on the ground started the loop
        foreach (var e in new[] { "AnimEvent_AttackCharge", "AnimEvent_ShockwaveSwing", "AnimEvent_ShockwaveImpact" })
            sprite.SendMessage(e);
        var wave = Shockwaves().Single();
        Assert.True(wave.transform.localScale.x < 0f);   // sent toward the player
        var debris = GameObject.Find("Debris_0").transform;
        float debrisY = debris.position.y;
        for (int i = 0; i < 150; i++)   // the clip sweeps it back and forth over the player for 2.5 s
        {
            wave.transform.position = new Vector3(player.transform.position.x + (i % 20 < 10 ? 0f : 3f), -1f, 0f);
            Engine.Step(1f / 60f);
        }
        Assert.Equal(7, hp.CurrentHealth);   // hurt once
        Assert.True(debris.position.y < debrisY - 1f);
        Assert.False(boss.GetComponent<BossAudioController>().movementAudioSource.isPlaying);   // halted: the loop stopped
        wave.gameObject.SendMessage("AnimEvent_DestroyShockwave");
        sprite.SendMessage("AnimEvent_AttackEnd");

        Assert.True(Until(() => anim.GetBool("Attack"), 5f));   // walked within club range
        foreach (var e in new[] { "AnimEvent_Footstep", "AnimEvent_ClubSwing", "AnimEvent_ClubImpact", "AnimEvent_AttackEnd" })
            sprite.SendMessage(e);
        Assert.Equal(5, hp.CurrentHealth);
        Assert.Empty(Shockwaves());

        Assert.True(Until(Recovered, 4f));   // the sword: two hits kill it
        player.transform.position = new Vector3(boss.transform.position.x - 1.8f, -0.5f, 0f);
        Program.Hold(new[] { Key.D }, 0.02f);
        Program.Hold(new[] { Key.J }, 0.5f);
        Program.Hold(new[] { Key.J }, 0.5f);
        Assert.True(boss.GetComponent<EnemyHealth>().IsDead);
        Assert.True(Until(() => door.GetComponent<Animator>().GetBool("IsOpen"), 3f));
        Assert.True(Until(() => music.ambientSource.isPlaying && !music.battleSource.isPlaying, 3f));
        Assert.True(Until(() => !door.GetComponent<BoxCollider2D>().enabled, 1f));
        foreach (var cue in new[] { "attackChargeSounds", "shockwaveSwingSounds", "shockwaveImpactSounds", "shockwaveProjectileSounds",
                                    "footstepSounds", "clubSwingSounds", "clubImpactSounds", "hitSounds", "deathSounds",
                                    "cinematicDeathSound", "deathDecaySound", "debrisSpawnSounds", "doorOpenSound" })
            Assert.True(Heard(cue), cue);
        float died = AudioSource.Played.Single(p => p.Clip == "deathSounds").Time;
        Assert.InRange(AudioSource.Played.Single(p => p.Clip == "deathDecaySound").Time - died, 0.5f, 0.55f);   // deathDecayDelay, waited once
        Assert.Single(AudioSource.Played, p => p.Clip == "deathImpactSounds");   // once, at rest on the ground
        Assert.DoesNotContain(Debug.Logged, l => l.StartsWith("Error"));
    }

    [Fact]
    public void StoppedMusicStaysStopped_OneShotsKeepTheirPitch_DeathWithoutDeathClipsOrAnimationWaitEndsWhole()
    {
        var boss = Arena(newBoss: true);   // asleep: the player stays 12 units away
        var audio = boss.GetComponent<BossAudioController>();
        var health = boss.GetComponent<EnemyHealth>();
        var music = GameObject.Find("BossMusic").GetComponent<BossBattleMusicManager>();
        music.StartBattleMusic();
        Engine.Run(0.7f);   // ambient faded out (0.5 s), in the silence before the battle music
        music.StopAllMusic();
        Engine.Run(1.5f);
        Assert.False(music.battleSource.isPlaying || music.ambientSource.isPlaying);

        health.TakeDamage(1, Vector2.right);
        Engine.Step(1f / 60f);
        Assert.True(Heard("hitSounds") && audio.audioSource.isPlaying);
        Assert.Equal(audio.hitPitch, audio.audioSource.pitch);   // a source's pitch applies to its playing one-shots

        audio.deathSounds = null;
        health.waitForDeathAnimation = false;
        var anim = boss.GetComponentInChildren<Animator>();
        anim.runtimeAnimatorController.animationClips = new[] { new AnimationClip { name = "Death", length = 2f } };
        health.TakeDamage(1, Vector2.right);
        anim.Play("Death", 0, 0f);   // the trigger's state; its clip outlasts the 1.5 s fade
        Assert.True(Until(() => boss == null, 10f));
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Heard("cinematicDeathSound") && Heard("deathDecaySound"));
    }

    [Fact]
    public void BossEnemy_ActivatesHopsBackWithShockwavesWalksJumpSlamsClubsAndHurtsOnContact()
    {
        var boss = Arena(newBoss: false).transform;
        var anim = boss.GetComponentInChildren<Animator>();
        var player = Level.Player;
        var hp = player.GetComponent<PlayerHealth>();

        Engine.Run(0.5f);   // 12 units away: idle
        Assert.False(anim.GetBool("Alert"));
        player.transform.position = new Vector3(13f, -0.5f, 0f);   // 9 units: activates
        Engine.Run(1.4f);
        Assert.True(anim.GetBool("Alert"));
        Assert.Equal(22f, boss.position.x);   // waits out the alert

        Assert.True(Until(() => Shockwaves().Length == 2, 1f));   // hop back, then a wave each way
        Assert.Equal(24f, boss.position.x, 3);
        Assert.Equal(new[] { -1f, 1f }, Shockwaves().Select(w => w.transform.localScale.x).OrderBy(x => x));
        foreach (var w in Shockwaves()) w.SendMessage("AnimEvent_DestroyShockwave");   // their clips end

        Assert.True(Until(() => anim.GetBool("Walk") && boss.position.x < 23.5f, 2f));
        float top = 0f;
        Assert.True(Until(() => { top = Mathf.Max(top, boss.position.y); return hp.CurrentHealth < 8; }, 3f));
        Assert.True(top > 2.5f);   // the jump slam lands on the player
        Assert.Equal(6, hp.CurrentHealth);

        Assert.True(Until(Recovered, 4f));
        player.transform.position = new Vector3(boss.position.x - 2.5f, -0.5f, 0f);   // in club range
        Assert.True(Until(() => hp.CurrentHealth < 6, 4f));
        Assert.Equal(4, hp.CurrentHealth);

        Assert.True(Until(() => Recovered() && boss.position.y < 0.55f, 4f));
        player.transform.position = new Vector3(boss.position.x - 1.35f, -0.5f, 0f);   // touching
        Engine.Run(0.1f);
        Assert.Equal(3, hp.CurrentHealth);
    }
}
