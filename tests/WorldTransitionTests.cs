/*
 * Each collapse test builds a level with Level.Load, places the player on raised Ground tiles or a
 * floor box, then holds keys or advances time. It checks that the collapse freezes the player as
 * kinematic with Movement off, removes the tiles or pieces, and hands control back once the player
 * has dropped to the ground. The door test registers a second scene and checks that the player
 * arriving there is a new object at the named spawn.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using Xunit;

// Collapsing bridges and floors, spawn points and door transitions.
public class WorldTransitionTests
{
    static readonly Key[] Right = { Key.D };

    // A raised span of Ground-layer tiles (cells x0..x1-1, row 1: world y 1..2) with a TilemapCollider2D.
    static Tilemap Tiles(int x0, int x1)
    {
        var go = new GameObject("Tiles");
        go.layer = LayerMask.NameToLayer("Ground");
        var map = go.AddComponent<Tilemap>();
        go.AddComponent<TilemapRenderer>();
        go.AddComponent<TilemapCollider2D>();
        var tile = ScriptableObject.CreateInstance<Tile>();
        tile.sprite = Level.BlankSprite();
        for (int x = x0; x < x1; x++) map.SetTile(new Vector3Int(x, 1, 0), tile);
        return map;
    }

    // The level's player, moved up onto the bridge's left end (the scene starts it there).
    static void OnBridge() =>
        GameObject.FindGameObjectWithTag("Player").transform.position = new Vector3(-11.5f, 2.5f, 0f);

    [Fact]
    public void BridgeCollapse_PlayerEntryFreezesRemovesTilesDropsAndReleases()
    {
        Tilemap map = null;
        GameObject player = Level.Load(() =>
        {
            // The box spans x -11 to -8 and y 2 to 4, just to the right of the player placed at
            // -11.5, 2.5.
            var bridge = Level.Box("Bridge", "Default", new Vector2(-9.5f, 3f), new Vector2(3f, 2f));
            bridge.AddComponent<AudioSource>();
            map = Tiles(-14, -6);
            var collapse = bridge.AddComponent<BridgeCollapse>();
            collapse.bridgeTilemap = map;
            Level.Placeholders(collapse);
            OnBridge();
        });
        var movement = player.GetComponent<Movement>();
        var rb = player.GetComponent<Rigidbody2D>();

        Program.Hold(Right, 0.5f);   // walks into the trigger at once: frozen where it stands
        Assert.False(movement.enabled);
        Assert.Equal(RigidbodyType2D.Kinematic, rb.bodyType);
        // Cell -10 lies under the box and is still there.
        Assert.True(map.HasTile(new Vector3Int(-10, 1, 0)));   // still shaking

        Engine.Run(1.5f);   // shake 1 s, 8 tiles at 0.02 s, then the drop and 0.3 s to release
        Assert.False(map.HasTile(new Vector3Int(-10, 1, 0)));
        // Rubble is named after the removed cell's coordinates, here cell (-10, 1, 0).
        Assert.NotNull(GameObject.Find("Rubble_-10_1_0"));
        Assert.Equal(RigidbodyType2D.Dynamic, rb.bodyType);
        Assert.True(movement.enabled);
        // Checked to one decimal place: the player ends at y -0.5 after the span under it is gone.
        Assert.Equal(-0.5f, player.transform.position.y, 1);
        Assert.Contains(AudioSource.Played, p => p.Clip == "collapseSound");
    }

    [Fact]
    public void SpriteBridgeCollapse_PlayerEntryFreezesShattersPiecesDropsAndReleases()
    {
        GameObject pieces = null;
        GameObject player = Level.Load(() =>
        {
            var bridge = Level.Box("SpriteBridge", "Default", new Vector2(-9.5f, 3f), new Vector2(3f, 2f));
            pieces = new GameObject("Pieces");
            // One piece per tile cell, centred at x + 0.5 and y 1.5, the middle of the cell it
            // covers.
            for (int x = -14; x < -6; x++)
                Level.Child(pieces, "Piece" + x, new Vector3(x + 0.5f, 1.5f, 0f)).AddComponent<SpriteRenderer>().sprite = Level.BlankSprite();
            var collapse = bridge.AddComponent<SpriteBridgeCollapse>();
            collapse.bridgeSpritesParent = pieces;
            collapse.bridgeTilemapCollider = Tiles(-14, -6).GetComponent<TilemapCollider2D>();
            Level.Placeholders(collapse);
            OnBridge();
        });
        var movement = player.GetComponent<Movement>();
        var rb = player.GetComponent<Rigidbody2D>();

        Program.Hold(Right, 0.5f);
        Assert.False(movement.enabled);
        Assert.Equal(RigidbodyType2D.Kinematic, rb.bodyType);

        Engine.Run(1.2f);
        Assert.All(pieces.GetComponentsInChildren<SpriteRenderer>(true), r => Assert.False(r.gameObject.activeSelf));
        // Fragments are named after their piece plus an index; this is the first one from piece
        // -10.
        Assert.NotNull(GameObject.Find("Fragment_Piece-10_0"));

        Engine.Run(1.5f);
        Assert.Equal(RigidbodyType2D.Dynamic, rb.bodyType);
        Assert.True(movement.enabled);
        Assert.Equal(-0.5f, player.transform.position.y, 1);
    }

    [Fact]
    public void CollapsingFloor_FallsAndIsDestroyedAfterThePlayerLands()
    {
        GameObject floor = null;
        GameObject player = Level.Load(() =>
        {
            // The box spans x -12 to -8 and y 1 to 2, so the player placed at -11.5, 2.5 stands on
            // it without any tiles.
            floor = Level.Box("CollapsingFloor", "Ground", new Vector2(-10f, 1.5f), new Vector2(4f, 1f));
            floor.AddComponent<SpriteRenderer>().sprite = Level.BlankSprite();
            floor.AddComponent<CollapsingFloor>();
            OnBridge();
        });

        Engine.Run(1f);
        Assert.True(player.transform.position.y > 2.3f);   // still standing on it while it shakes

        Engine.Run(1.5f);
        Assert.False(floor.GetComponent<BoxCollider2D>().enabled);
        Assert.True(floor.transform.position.y < 1.5f);

        Engine.Run(7f);
        // After 9.5 s in all, the floor object is destroyed and the player has dropped to y -0.5.
        Assert.True(floor == null);
        Assert.Equal(-0.5f, player.transform.position.y, 1);
    }

    [Fact]
    public void DoorTransition_ReachesTheNamedSpawnPointInTheLoadedScene()
    {
        GameObject player = Level.Load(() =>
        {
            var spawn = Level.Box("SpawnPoint", "Default", new Vector2(1.5f, 0f), new Vector2(0.5f, 3f));
            spawn.GetComponent<BoxCollider2D>().isTrigger = true;
            spawn.AddComponent<SpawnPoint>();
            var door = Level.Box("Door", "Default", new Vector2(3.5f, 0f), new Vector2(0.5f, 3f));
            door.GetComponent<BoxCollider2D>().isTrigger = true;
            var trigger = door.AddComponent<HKDoorTrigger>();
            // The door names both the scene to load and the spawn name to arrive at.
            trigger.targetScene = "Room_1";
            trigger.spawnPointName = "FromIntro";
        });
        SceneManager.RegisterScene("Room_1", () =>
        {
            Level.Box("Ground", "Ground", new Vector2(0f, -1.5f), new Vector2(40f, 1f));
            // A spawn with a different name, so arriving at FromIntro shows that the name is
            // matched.
            var other = new GameObject("OtherEntry").AddComponent<HKSpawnPoint>();
            other.spawnName = "FromBoss";
            var entry = new GameObject("EntryFromIntro");
            entry.transform.position = new Vector3(8f, -0.5f, 0f);
            var converter = entry.AddComponent<SpawnPointConverter>();
            converter.hkSpawnName = "FromIntro";
            // Facing -1 with a walkDistance of 2 from x 8 is why the arriving player is expected
            // at x 6, looking left.
            converter.facingDirection = -1;
            converter.walkDistance = 2f;
            var back = Level.Box("DoorBack", "Default", new Vector2(8.5f, 0f), new Vector2(0.5f, 3f));   // the entry overlaps it
            back.GetComponent<BoxCollider2D>().isTrigger = true;
            back.AddComponent<HKDoorTrigger>().targetScene = Level.SceneName;
            Level.BuildPlayer(Vector3.zero);   // the room holds its own player, as every scene does
        });
        var vignette = DoorVignette.Instance.GetComponentInChildren<CanvasGroup>();

        Program.Hold(Right, 0.2f);
        // After 0.2 s of walking, the spawn position is already the spawn point's centre, before
        // the door is reached.
        Assert.Equal(new Vector3(1.5f, 0f, 0f), player.GetComponent<PlayerHealth>().GetSpawnPosition());
        Assert.True(vignette.alpha > 0f);

        Program.Hold(Right, 0.3f);
        Engine.Run(3f);
        // Still Room_1 after 3 s, even though the player arrived inside the back door's trigger.
        Assert.Equal("Room_1", SceneManager.GetActiveScene().name);
        GameObject arrived = Level.Player;
        Assert.NotSame(player, arrived);
        Assert.Equal(6f, arrived.transform.position.x, 0);
        Assert.Equal(-1, arrived.GetComponent<Movement>().facingDirection);
        Assert.True(arrived.GetComponent<Movement>().enabled);
    }
}
