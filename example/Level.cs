/*
 * Builds one small level in code and loads it through SceneManager. Load clears saved and audio
 * state, registers a scene builder that runs Build and then the optional extra, loads that scene
 * and advances the engine one 1/60 s step. Build lays out the level's colliders, the player, an
 * enemy, a damage zone, a checkpoint with its prompt, the HUD and a following camera. The builder
 * helpers fill in the fields a scene file would normally set: child transforms, layer masks,
 * prefabs and sprites. Placeholders fills empty AudioClip fields by reflection, so the sound
 * scripts have clips to play.
 */
using System;
using System.Reflection;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The scene's part: one small level built in code the way the scene file would hold it.
// The example and the tests build their scenes here.
public static class Level
{
    public const string SceneName = "Intro_0";
    public static readonly Vector3 SpawnPosition = new Vector3(0f, 0f, 0f);

    // Starts the engine afresh and loads the level; `extra` adds more objects to the same scene.
    public static GameObject Load(Action extra = null)
    {
        Engine.Reset();
        // Saved preferences, the AudioSource.Played list and the listener's volume and pause are
        // reset, so one load starts without state left over from the previous one.
        PlayerPrefs.DeleteAll();
        AudioSource.Played.Clear();
        AudioListener.volume = 1f;
        AudioListener.pause = false;
        // extra runs inside the same builder, right after Build, so its objects join the same
        // scene and Build's objects already exist when it runs.
        SceneManager.RegisterScene(SceneName, () => { Build(); extra?.Invoke(); });
        SceneManager.LoadScene(SceneName);
        Engine.Step(1f / 60f);
        return Player;
    }

    /// <summary>
    /// Looked up by tag on each access, never cached, so after a reload it returns the current
    /// scene's player, or null when nothing has the tag.
    /// </summary>
    public static GameObject Player => GameObject.FindGameObjectWithTag("Player");

    public static void Build()
    {
        new GameObject("GameInitializer").AddComponent<GameInitializer>();
        new GameObject("AbilityManager").AddComponent<AbilityManager>().resetOnAwake = true;
        new GameObject("SpawnPointObject").transform.position = SpawnPosition;

        // Ground centred at x=10 and 60 wide spans x -20..40, with its top at -1.5+0.5 = -1. Each
        // wall is 10 tall centred at y=4, so it runs from -1 to 9 and starts on the ground top.
        // The walls span x 30..31 and -16..-15.
        Box("Ground", "Ground", new Vector2(10f, -1.5f), new Vector2(60f, 1f));
        Box("Wall", "Wall", new Vector2(30.5f, 4f), new Vector2(1f, 10f));
        Box("LeftWall", "Wall", new Vector2(-15.5f, 4f), new Vector2(1f, 10f));

        // From the spawn at x=0, the checkpoint is at x=5, the enemy at x=12 and the damage zone
        // at x=-6.
        GameObject player = BuildPlayer(SpawnPosition);
        BuildPatrolEnemy(new Vector3(12f, -0.5f, 0f));

        // The 1x1 zone centred at y=-0.5 runs from y -1 to 0, so it rests on the ground top.
        GameObject zone = Box("DamageZone", "Default", new Vector2(-6f, -0.5f), new Vector2(1f, 1f));
        zone.GetComponent<BoxCollider2D>().isTrigger = true;
        zone.AddComponent<DamageZone>();

        BuildCheckpoint(new Vector3(5f, -0.5f, 0f));
        BuildHud();
        BuildCamera(player.transform);
    }

    /// <summary>
    /// No Rigidbody2D is added, so the collider stays where it is placed. The Vector2 centre
    /// becomes a position with z=0.
    /// </summary>
    public static GameObject Box(string name, string layer, Vector2 center, Vector2 size)
    {
        var go = new GameObject(name);
        go.layer = LayerMask.NameToLayer(layer);
        go.transform.position = center;
        go.AddComponent<BoxCollider2D>().size = size;
        return go;
    }

    public static GameObject BuildPlayer(Vector3 position)
    {
        var player = new GameObject("Player");
        player.tag = "Player";
        player.layer = LayerMask.NameToLayer("Player");
        player.transform.position = position;
        var rb = player.AddComponent<Rigidbody2D>();
        rb.constraints = RigidbodyConstraints2D.FreezeRotation;
        // The collider is 1 tall, so a player at y=0 has its bottom at -0.5 and falls 0.5 onto the
        // ground top at -1.
        player.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 1f);

        // Renderer, animator and animation-event scripts sit on this child rather than on the
        // physics root. HKTransitionManager flips this child's scale, found through
        // GetComponentInChildren.
        var sprite = Child(player, "Sprite", Vector3.zero);
        sprite.AddComponent<SpriteRenderer>().sprite = BlankSprite();
        sprite.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
        sprite.AddComponent<PlayerAnimationEvents>();
        sprite.AddComponent<InvincibilityFlash>();

        var audio = player.AddComponent<AudioSource>();
        player.AddComponent<PlayerAudioController>().audioSource = audio;
        player.AddComponent<PlayerInput>();
        player.AddComponent<Movement>();
        var combat = player.AddComponent<PlayerCombat>();
        // The attack points are children, so they move with the player. They are offset 0.8 ahead,
        // 1 above and 1 below its centre.
        combat.attackPoint = Child(player, "AttackPoint", new Vector3(0.8f, 0f, 0f)).transform;
        combat.attackPointUp = Child(player, "AttackPointUp", new Vector3(0f, 1f, 0f)).transform;
        combat.attackPointDown = Child(player, "AttackPointDown", new Vector3(0f, -1f, 0f)).transform;
        // Only the Enemy layer is hit, which is the layer BuildPatrolEnemy gives enemies.
        combat.enemyLayers = LayerMask.GetMask("Enemy");
        combat.scytheSlashVFX = VfxPrefab("SlashVFX");
        combat.upSlashVFX = VfxPrefab("UpSlashVFX");
        combat.downSlashVFX = VfxPrefab("DownSlashVFX");
        player.AddComponent<PlayerHealth>();
        var hit = player.AddComponent<HitReaction>();
        hit.hitSprite = BlankSprite();
        hit.deathAnimation = new AnimationClip { length = 1f }; // missing art: a blank death clip
        hit.whiteFlashMaterial = new Material(Shader.Find("Custom/WhiteFlash"));
        hit.hitVFXList.Add(new HitVFXConfig { prefab = BurstPrefab("HitVFX") });
        player.AddComponent<PlayerHealing>();
        player.AddComponent<HealingVFX>().healVFXPrefab = VfxPrefab("HealVFX");
        player.AddComponent<JumpTrail>().trailParticles = TrailParticles(player, "JumpTrailParticles");
        player.AddComponent<PlayerTrail>().trailParticles = TrailParticles(player, "PlayerTrailParticles");
        player.AddComponent<WallJumpVFX>().wallJumpParticlePrefab = VfxPrefab("WallJumpVFX");
        // This must come after every AddComponent above, or later components would miss their
        // clips. It also covers scripts on the Sprite child.
        foreach (var c in player.GetComponentsInChildren<MonoBehaviour>()) Placeholders(c);
        return player;
    }

    public static GameObject BuildPatrolEnemy(Vector3 position)
    {
        var enemy = new GameObject("PatrolEnemy");
        enemy.layer = LayerMask.NameToLayer("Enemy");
        enemy.transform.position = position;
        enemy.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
        enemy.AddComponent<SpriteRenderer>().sprite = BlankSprite();
        enemy.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
        var patrol = enemy.AddComponent<GroundPatrolEnemy>();
        patrol.playerLayer = LayerMask.GetMask("Player");
        // The enemy treats both the Ground and the Wall layers used by Box as solid.
        patrol.groundLayer = LayerMask.GetMask("Ground", "Wall");
        var body = enemy.GetComponent<Rigidbody2D>();
        body.constraints = RigidbodyConstraints2D.FreezeRotation;
        body.gravityScale = 3f; // the prefab's value: EnemyHealth keeps the gravity it finds in Awake
        return enemy;
    }

    public static GameObject BuildCheckpoint(Vector3 position)
    {
        var checkpointObj = new GameObject("Checkpoint");
        checkpointObj.transform.position = position;
        checkpointObj.AddComponent<SpriteRenderer>().sprite = BlankSprite();
        var checkpoint = checkpointObj.AddComponent<Checkpoint>();
        // Only the Checkpoint gets clips. Placeholders must not be given the SpriteRenderer, since
        // its base-type walk stops only at MonoBehaviour.
        Placeholders(checkpoint);

        // The prompt is a separate root at the same position. It reaches the checkpoint only
        // through the promptUI.checkpoint field.
        var prompt = new GameObject("CheckpointPrompt");
        prompt.transform.position = position;
        var promptUI = prompt.AddComponent<CheckpointPromptUI>();
        promptUI.checkpoint = checkpoint;
        promptUI.promptCanvas = Child(prompt, "PromptCanvas", Vector3.zero).AddComponent<Canvas>();
        promptUI.promptText = Child(promptUI.promptCanvas.gameObject, "PromptText", Vector3.zero).AddComponent<TextMeshProUGUI>();

        new GameObject("NotificationUI").AddComponent<NotificationUI>();
        return checkpointObj;
    }

    public static GameObject BuildHud()
    {
        var hud = new GameObject("HUD");
        hud.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        var health = hud.AddComponent<HealthUI>();
        health.heartContainer = Child(hud, "Hearts", Vector3.zero).transform;
        // HealthUI gets a heart template with an Image, a container to hold the hearts, and
        // separate full and empty sprites.
        var heart = GameObject.CreatePrefab("Heart");
        heart.AddComponent<Image>();
        health.heartPrefab = heart;
        health.fullHeartSprite = BlankSprite();
        health.emptyHeartSprite = BlankSprite();
        var soul = hud.AddComponent<SoulGaugeUI>();
        soul.soulFillImage = Child(hud, "SoulFill", Vector3.zero).AddComponent<Image>();
        return hud;
    }

    public static GameObject BuildCamera(Transform follow)
    {
        var cam = new GameObject("Main Camera");
        cam.tag = "MainCamera";
        // With the camera at z=-10, the orthographic view along +z sees the level on the z=0
        // plane. The Cinemachine camera starts at the same point.
        cam.transform.position = new Vector3(0f, 0f, -10f);
        cam.AddComponent<Camera>().orthographic = true;
        cam.AddComponent<AudioListener>();

        var vcam = new GameObject("CinemachineCamera");
        vcam.transform.position = new Vector3(0f, 0f, -10f);
        var cinemachine = vcam.AddComponent<CinemachineCamera>();
        cinemachine.Follow = follow;
        vcam.AddComponent<CinemachinePositionComposer>();
        vcam.AddComponent<CameraShake>();
        // The zone manager gets the same Cinemachine camera and followed transform that were set
        // up above.
        var zones = vcam.AddComponent<CameraZoneManager>();
        zones.cinemachineCamera = cinemachine;
        zones.player = follow;
        return vcam;
    }

    public static GameObject Child(GameObject parent, string name, Vector3 localPosition)
    {
        var child = new GameObject(name);
        // worldPositionStays false keeps local values rather than world position, so the child
        // ends at the parent's position plus localPosition.
        child.transform.SetParent(parent.transform, false);
        child.transform.localPosition = localPosition;
        return child;
    }

    // Missing art: a prefab with a blank sprite, an animator and a particle system.
    public static GameObject VfxPrefab(string name)
    {
        var prefab = GameObject.CreatePrefab(name);
        prefab.AddComponent<SpriteRenderer>().sprite = BlankSprite();
        prefab.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
        // The particle system keeps default settings; BurstPrefab changes them afterwards.
        prefab.AddComponent<ParticleSystem>();
        return prefab;
    }

    // Missing art: a VfxPrefab whose particles play one short burst (a hit spark).
    public static GameObject BurstPrefab(string name)
    {
        var prefab = VfxPrefab(name);
        // MainModule is a struct, but its setters write through to the particle system, so changes
        // made on the local copy take effect.
        var main = prefab.GetComponent<ParticleSystem>().main;
        // Emission lasts 0.3 s and each particle lives 0.3 s, so the burst is gone about 0.6 s
        // after it starts.
        main.loop = false;
        main.duration = 0.3f;
        main.startLifetime = 0.3f;
        return prefab;
    }

    // A child particle system that plays only when a script starts it (the trails).
    static ParticleSystem TrailParticles(GameObject player, string name)
    {
        var particles = Child(player, name, Vector3.zero).AddComponent<ParticleSystem>();
        var main = particles.main;
        main.playOnAwake = false;
        main.startLifetime = 0.3f;
        return particles;
    }

    // Missing art: a blank 1x1 sprite.
    public static Sprite BlankSprite()
    {
        var texture = new Texture2D(1, 1);
        // A 1x1 pixel rect at 1 pixel per unit with a centred pivot gives a 1x1 world-unit sprite.
        return Sprite.Create(texture, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 1f);
    }

    // Missing sounds: every empty AudioClip field (and clip array) gets a short blank clip named after the field.
    public static void Placeholders(Component component)
    {
        // Walks from the concrete type up to, but not including, MonoBehaviour. DeclaredOnly
        // visits each field once, including private fields of base classes.
        for (var type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Only fields Unity would serialize are filled: public ones, or private ones
                // marked SerializeField.
                if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) continue;
                // A clip is set only when the field is null. An array is replaced only when null
                // or empty, so an array holding entries, even null ones, is left as is.
                if (field.FieldType == typeof(AudioClip) && field.GetValue(component) == null)
                    field.SetValue(component, Clip(field.Name));
                else if (field.FieldType == typeof(AudioClip[]) && (field.GetValue(component) as AudioClip[] ?? new AudioClip[0]).Length == 0)
                    field.SetValue(component, new[] { Clip(field.Name) });
            }
    }

    /// <summary>
    /// 22050 mono samples at 44100 Hz make a 0.5 s silent clip.
    /// </summary>
    public static AudioClip Clip(string name) => AudioClip.Create(name, 22050, 1, 44100, false);
}
