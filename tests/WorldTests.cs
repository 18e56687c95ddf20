/*
 * Each test builds a level through Level.Load, whose callback adds the objects under test. It then
 * holds keys with Program.Hold, advances time with Engine.Run, and checks colliders, animator
 * flags, transforms and the clips recorded in AudioSource.Played. Reload runs the scene builder
 * again, which reassigns the test's variables, so only saved state carries over. The session test
 * also resets the engine and registers the scene anew.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// World jobs (doors, lever, vine door, key, checkpoint), in the example's level with the example's player.
public class WorldTests
{
    const float Frame = 1f / 60f;

    // The example player's sword reaches the Enemy layer only, so sword targets sit on it.
    static GameObject Target(string name, Vector2 center, Vector2 size)
    {
        var go = Level.Box(name, "Enemy", center, size);
        go.AddComponent<SpriteRenderer>().sprite = Level.BlankSprite();
        return go;
    }

    /// <summary>
    /// One sword swing; the asserts right after it expect the hit's effects to show within that 0.1
    /// s.
    /// </summary>
    static void Attack() { Program.Hold(new[] { Key.J }, 0.1f); }
    /// <summary>
    /// Matches any recorded playback, so it shows that a clip played but not how often; the
    /// checkpoint test counts entries where that matters.
    /// </summary>
    static bool Played(string clip) => AudioSource.Played.Any(p => p.Clip == clip);

    // Loads the same scene again (the scene builder runs anew), as a respawn or door would.
    static void Reload()
    {
        SceneManager.LoadScene(Level.SceneName);
        // The asserts after Reload run right after these two steps, so any state restored from
        // saves must be in place by then.
        Engine.Step(Frame);
        Engine.Step(Frame);
    }

    [Fact]
    public void SwordHitLeverOpensDoorOnceAndDoorStaysOpen()
    {
        AttackableLever lever = null;
        AnimatedDoor door = null;
        int fired = 0;
        // A lever in sword reach and a door to its right, wired so that one activation both opens
        // the door and bumps the counter.
        Level.Load(() =>
        {
            var leverObj = Target("Lever", new Vector2(1.2f, -0.5f), new Vector2(0.5f, 1f));
            leverObj.AddComponent<Animator>();
            lever = leverObj.AddComponent<AttackableLever>();
            Level.Placeholders(lever);
            var doorObj = Level.Box("Door", "Ground", new Vector2(3f, 0.5f), new Vector2(1f, 2f));
            doorObj.AddComponent<Animator>();
            door = doorObj.AddComponent<AnimatedDoor>();
            Level.Placeholders(door);
            lever.onLeverActivated.AddListener(door.OpenDoor);
            lever.onLeverActivated.AddListener(() => fired++);
        });
        Engine.Run(0.5f);
        Attack();
        Assert.Equal(1, fired);
        Assert.True(lever.GetComponent<Animator>().GetBool("Activate"));
        Assert.True(Played("leverActivateSound"));
        Assert.True(door.GetComponent<Animator>().GetBool("IsOpen"));
        Assert.True(Played("doorOpenSound"));
        // Opening is not instant: the collider still blocks right after the swing and is off only
        // 0.5 s later.
        Assert.True(door.GetComponent<Collider2D>().enabled);
        Engine.Run(0.5f);
        Assert.False(door.GetComponent<Collider2D>().enabled);
        // A second swing leaves the counter at one, so the lever fires its event only once.
        Attack();
        Assert.Equal(1, fired);

        Reload();
        Assert.False(door.GetComponent<Collider2D>().enabled);
        Assert.True(door.GetComponent<Animator>().GetBool("IsOpen"));
        door.canClose = true;
        door.CloseDoor();
        Reload();
        Assert.True(door.GetComponent<Collider2D>().enabled);   // closing is saved too
    }

    [Fact]
    public void BossDoorForgetsBeingOpen()
    {
        AnimatedDoor door = null;
        Level.Load(() =>
        {
            door = Level.Box("BossDoor", "Ground", new Vector2(3f, 0.5f), new Vector2(1f, 2f)).AddComponent<AnimatedDoor>();
            door.isBossDoor = true;
        });
        door.OpenDoor();
        Engine.Run(0.6f);
        Assert.False(door.GetComponent<Collider2D>().enabled);
        Reload();
        Assert.True(door.GetComponent<Collider2D>().enabled);
        // The key is built from the prefix, the scene name and the door object's name. Its absence
        // shows the boss door stores no open state, which is why the rebuilt door blocks again.
        Assert.False(PlayerPrefs.HasKey("BossDoor_" + Level.SceneName + "_BossDoor"));
    }

    [Fact]
    public void VineDoorFlashesShakesShedsAndBreaksOnLastHit()
    {
        DestructibleVineDoor vine = null;
        // Kept so that Assert.Same can tell the flash material apart from the renderer's usual
        // one.
        Material flash = new Material(Shader.Find("WhiteFlash"));
        Level.Load(() =>
        {
            var vineObj = Target("VineDoor", new Vector2(1.2f, 0f), new Vector2(0.6f, 2f));
            vine = vineObj.AddComponent<DestructibleVineDoor>();
            vine.whiteFlashMaterial = flash;
            vine.fragmentSettings = GameObject.CreatePrefab("VineFragment").AddComponent<VineFragment>();
            Level.Placeholders(vine);
        });
        var sprite = vine.GetComponent<SpriteRenderer>();
        Vector3 home = vine.transform.position;
        Engine.Run(0.5f);
        Attack();
        Assert.Same(flash, sprite.material);
        Assert.NotEqual(home, vine.transform.position);
        Assert.NotEmpty(Object.FindObjectsByType<VineFragment>(FindObjectsSortMode.None));
        Assert.True(Played("hitSounds"));
        Engine.Run(0.4f);
        Assert.NotSame(flash, sprite.material);
        Assert.Equal(home, vine.transform.position);
        // Each later hit starts with the blocking collider still on, so the door breaks on exactly
        // the last hit; with maxHits of 3, hits 2 and 3 run here.
        for (int hit = 2; hit <= vine.maxHits; hit++)
        {
            Assert.True(vine.blockingCollider.enabled);
            Attack();
            Engine.Run(0.4f);
        }
        Assert.True(Played("destroySounds"));
        Assert.False(vine.blockingCollider.enabled);
        Assert.False(sprite.enabled);
        Engine.Run(2f);
        Assert.Empty(Object.FindObjectsByType<VineFragment>(FindObjectsSortMode.None));

        // The rebuilt door starts with its sprite and collider off, so being broken was saved.
        Reload();
        Assert.False(vine.GetComponent<SpriteRenderer>().enabled);
        Assert.False(vine.GetComponent<BoxCollider2D>().enabled);
    }

    [Fact]
    public void BrokenVineDoorStandsAgainInANewSession()
    {
        DestructibleVineDoor vine = null;
        // Used both by Level.Load and by the re-registered scene, so each rebuild creates a door
        // and points vine at it.
        System.Action extra = () =>
        {
            vine = Target("VineDoor", new Vector2(1.2f, 0f), new Vector2(0.6f, 2f)).AddComponent<DestructibleVineDoor>();
            vine.maxHits = 1;
        };
        Level.Load(extra);
        vine.TakeHit(vine.transform.position);
        Reload();
        Assert.False(vine.blockingCollider.enabled);

        // A new play session: the engine starts afresh, saved prefs stay.
        Engine.Reset();
        // The scene is registered again with the level builder plus extra. The door standing again
        // after the reload shows that its broken state lasted only for the session.
        SceneManager.RegisterScene(Level.SceneName, () => { Level.Build(); extra(); });
        Reload();
        Assert.True(vine.blockingCollider.enabled);
        Assert.True(vine.GetComponent<SpriteRenderer>().enabled);
    }

    [Fact]
    public void KeyOpensOneDoorAndIsSpent()
    {
        KeyDoorSystem keys = null;
        GameObject door = null, key = null;
        Level.Load(() =>
        {
            keys = Level.Player.AddComponent<KeyDoorSystem>();
            Level.Placeholders(keys);
            key = Level.Box("Key", "Default", new Vector2(-2.5f, -0.5f), new Vector2(0.5f, 0.5f));
            key.tag = "Key";
            key.GetComponent<BoxCollider2D>().isTrigger = true;
            door = Level.Box("Door", "Ground", new Vector2(2.5f, 0.5f), new Vector2(1f, 3f));
            door.tag = "Door";
        });
        // Without the key, the door stays and the player stops short of its left face at x 2
        // (centre 2.5, width 1).
        Program.Hold(new[] { Key.D }, 0.6f);
        Assert.True(door != null);
        Assert.True(Level.Player.transform.position.x < 2f);

        Program.Hold(new[] { Key.A }, 0.8f);
        Assert.True(key == null);
        Assert.True(keys.HasKey());
        Assert.True(Played("keyPickupSound"));

        // With the key, the door is destroyed, the key is spent, and the player passes the door's
        // right face at x 3.
        Program.Hold(new[] { Key.D }, 1.2f);
        Assert.True(door == null);
        Assert.False(keys.HasKey());
        Assert.True(Played("doorOpenSound"));
        Assert.True(Level.Player.transform.position.x > 3f);
    }

    [Fact]
    public void RestingAtCheckpointSavesHealsAndNotifiesOnce()
    {
        GameObject promptObj = null;
        Level.Load(() =>
        {
            var prompt = new GameObject("CheckpointPromptText").AddComponent<CheckpointPrompt>();
            prompt.checkpoint = Object.FindFirstObjectByType<Checkpoint>();
            promptObj = Level.Child(prompt.gameObject, "Prompt", Vector3.zero);
            prompt.promptUI = promptObj;
            prompt.promptText = promptObj.AddComponent<Text>();
        });
        var checkpoint = Object.FindFirstObjectByType<Checkpoint>();
        var promptGroup = Object.FindFirstObjectByType<CheckpointPromptUI>().promptCanvas.GetComponent<CanvasGroup>();
        var health = Level.Player.GetComponent<PlayerHealth>();
        // Lowered to 2 so that resting can be seen to refill it to maxHealth.
        health.currentHealth = 2;
        Assert.False(promptObj.activeSelf);

        Program.Hold(new[] { Key.D }, 0.5f);
        Engine.Run(0.5f);
        Assert.True(checkpoint.PlayerInRange);
        Assert.True(promptObj.activeSelf);
        Assert.True(promptGroup.alpha > 0.5f);

        // Pressing W in range rests: it saves the checkpoint as the respawn and spawn position,
        // heals, shows the note and hides the prompt.
        Program.Hold(new[] { Key.W }, 0.1f);
        Assert.True(checkpoint.IsActivated);
        Assert.True(Played("activationSound"));
        var note = NotificationUI.Instance.notificationText;
        Assert.True(note.enabled);
        Assert.Equal("Checkpoint saved", note.text);
        Assert.True(GameObject.Find("FlashImage").GetComponent<Image>().color.a > 0f);
        Assert.True(RespawnManager.Instance.HasCustomCheckpoint());
        Assert.Equal(checkpoint.transform.position, RespawnManager.Instance.GetCheckpointPosition());
        Assert.Equal(checkpoint.transform.position, health.GetSpawnPosition());
        Assert.Equal(health.maxHealth, health.CurrentHealth);
        Assert.False(promptObj.activeSelf);

        // Counting before a second W press shows that no second activation sound plays; after 3 s
        // the note is off and the prompt canvas has faded out.
        int sounds = AudioSource.Played.Count(p => p.Clip == "activationSound");
        Program.Hold(new[] { Key.W }, 0.1f);
        Engine.Run(3f);
        Assert.Equal(sounds, AudioSource.Played.Count(p => p.Clip == "activationSound"));
        Assert.False(note.enabled);
        Assert.True(promptGroup.alpha < 0.05f);
    }
}
