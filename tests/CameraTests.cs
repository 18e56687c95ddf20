/*
 * Drives the camera scripts in the loaded example level and checks where Camera.main ends up. Each
 * test builds its objects inside Level.Load, advances time with Engine.Run or Engine.Step and
 * simulated key holds through Program.Hold, then reads the main camera's position. The zone tests
 * go through Zone and ViewAt, which place the player and compare the view's centre after 0.2 s;
 * the shake test samples the view every frame through Shake.
 */
using System.Collections.Generic;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;

// Camera jobs: Camera.main is placed by the stand-in's CinemachineCamera (Follow + composer offset).
public class CameraTests
{
    /// <summary>
    /// xUnit's per-test output; the tests write measured positions to it so a failed assertion
    /// comes with its numbers.
    /// </summary>
    readonly ITestOutputHelper output;
    public CameraTests(ITestOutputHelper output) { this.output = output; }

    /// <summary>
    /// Read anew on each use, so it always gives the position after the latest stepped frame.
    /// </summary>
    static Vector3 Cam => Camera.main.transform.position;
    static GameObject VCam => Object.FindFirstObjectByType<CinemachineCamera>().gameObject;

    // The level without its patrol enemy (it would knock the player about), plus the test's objects.
    static GameObject Load(System.Action extra) =>
        Level.Load(() => { Object.Destroy(GameObject.Find("PatrolEnemy")); extra(); });

    /// <summary>
    /// Builds a 6-high box on the Default layer centred at (x, 0); Zone(4, 4, ...) spans x 2 to 6.
    /// The name embeds x, so two zones at the same x would share a name. Priority 0 unless given;
    /// the test expects the higher one to win where zones overlap.
    /// </summary>
    static CameraZone Zone(float x, float width, CameraFollowMode mode, int priority = 0)
    {
        var zone = Level.Box("Zone" + x, "Default", new Vector2(x, 0f), new Vector2(width, 6f)).AddComponent<CameraZone>();
        zone.followMode = mode;
        zone.priority = priority;
        return zone;
    }

    // Places the player at x on the ground, lets the triggers and the camera run, checks the view's centre.
    static void ViewAt(GameObject player, float x, float viewX, float viewY)
    {
        // With a null player nothing is moved, so the view is checked wherever the player walked
        // to.
        if (player != null) player.transform.position = new Vector3(x, -0.5f, 0f);
        Engine.Run(0.2f);
        // Only x and y are compared: the conversion to Vector2 drops the camera's z.
        Assert.True(Vector2.Distance(Cam, new Vector2(viewX, viewY)) < 0.01f, "view at " + Cam + " for player x " + x);
    }

    [Fact]
    public void ZonesLockOrClampTheCameraByPriorityAndLeavingFreesIt()
    {
        GameObject player = Load(() =>
        {
            // Spans x 2 to 6: the view follows x and holds y at 4.
            Zone(4f, 4f, CameraFollowMode.LockedVertical).lockedYPosition = 4f;
            var hall = Zone(15f, 10f, CameraFollowMode.Free);
            // The hall spans x 10 to 18... 20; at player x 11 the view is clamped to minX 12, and
            // the ground-level y of -0.5 is raised to minY 1.
            hall.minX = 12f; hall.maxX = 18f; hall.minY = 1f;
            // Spans x 16 to 20 inside the hall; priority 1 beats the hall's 0, so at x 17 the view
            // x is pinned to 30 while y follows the player.
            Zone(18f, 4f, CameraFollowMode.LockedHorizontal, 1).lockedXPosition = 30f;
            Zone(24f, 4f, CameraFollowMode.StaticPosition).staticCameraPosition = new Vector3(25f, 6f, 0f);
        });
        // The manager points the virtual camera at its own target object instead of the player.
        Assert.Equal("CameraZone_VirtualTarget", VCam.GetComponent<CinemachineCamera>().Follow.name);
        ViewAt(player, 4f, 4f, 4f);        // locked vertical: follows x only
        ViewAt(player, 11f, 12f, 1f);      // clamped to the hall's bounds
        ViewAt(player, 17f, 30f, -0.5f);   // the higher-priority zone inside the hall: locked horizontal
        ViewAt(player, 23f, 25f, 6f);      // static
        // x 8 lies in the gap between the first zone (ends at 6) and the hall (starts at 10).
        ViewAt(player, 8f, 8f, -0.5f);     // outside every zone: free
        Program.Hold(new List<Key> { Key.D }, 0.5f);   // walking into the hall again
        // The walk from x 8 must end inside the hall but left of its minX 12 for the view to sit
        // at (12, 1).
        ViewAt(null, 0f, 12f, 1f);
    }

    [Fact]
    public void ZonesAlsoSteerTheViewOfAPlayerThatAppearsAfterTheManagerStarted()
    {
        GameObject player = null;
        Load(() =>
        {
            player = Level.Player;
            player.SetActive(false);
            // The manager starts with no player and the player inactive; the check after
            // reactivation needs it to find the player later.
            VCam.GetComponent<CameraZoneManager>().player = null;
            Zone(4f, 4f, CameraFollowMode.LockedVertical).lockedYPosition = 4f;
        });
        player.SetActive(true);
        ViewAt(player, 4f, 4f, 4f);
    }

    [Fact]
    public void HoldingUpOrDownShiftsTheViewAfterItsDelayAndLedgesLookDown()
    {
        GameObject player = Load(() =>
        {
            // Spans x 18 to 22 with its top at y 3, so the player placed at (21.5, 3.5) stands on
            // it near the right edge.
            Level.Box("Ledge", "Ground", new Vector2(20f, 2.5f), new Vector2(4f, 1f));
            VCam.AddComponent<CameraLookUpDown>();
            var lookAhead = VCam.AddComponent<CameraLookAhead>();
            lookAhead.groundLayer = lookAhead.platformLayers = LayerMask.GetMask("Ground");
            // The look-ahead measures from the player's feet (the example's pivot is the body centre).
            lookAhead.player = Level.Child(Level.Player, "Feet", new Vector3(0f, -0.5f, 0f)).transform;
        });
        Engine.Run(0.5f);
        Program.Hold(new List<Key> { Key.W }, 0.8f);
        // 0.8 s is shorter than the hold delay, so the view is still at the player's y of -0.5.
        Assert.Equal(-0.5f, Cam.y, 3);                          // not before the hold delay
        Program.Hold(new List<Key> { Key.W }, 2.5f);
        Assert.True(Cam.y > 2f);
        Engine.Run(2.5f);
        // After release the view returns to the player's height, to one decimal.
        Assert.Equal(-0.5f, Cam.y, 1);
        Program.Hold(new List<Key> { Key.S }, 2.5f);
        Assert.True(Cam.y < -3f);
        Engine.Run(2.5f);
        player.transform.position = new Vector3(21.5f, 3.5f, 0f);
        Engine.Run(3f);
        output.WriteLine("on the ledge: view " + Cam + ", player " + player.transform.position);
        Assert.True(Cam.y < 3.5f - 2.5f);                       // lookDownOffset 3 towards the ground below
    }

    // Largest distance of the view from the player while the shake runs, then the distance once settled.
    static (float, float) Shake(GameObject player, System.Action trigger, float seconds)
    {
        trigger();
        float most = 0f;
        for (float t = 0f; t < seconds; t += 1f / 60f)
        {
            Engine.Step(1f / 60f);
            most = Mathf.Max(most, Vector2.Distance(Cam, player.transform.position));
        }
        // The rotation's angle in degrees is added to the leftover distance, so a tilt that has
        // not settled also fails the check.
        return (most, Vector2.Distance(Cam, player.transform.position) + Quaternion.Angle(Camera.main.transform.rotation, Quaternion.identity));
    }

    [Fact]
    public void TraumaHitsAndDeathShakeTheViewAndItSettles()
    {
        // Seeds UnityEngine.Random so every run draws the same numbers.
        UnityEngine.Random.InitState(7);
        GameObject player = Load(() => { });
        var health = player.GetComponent<PlayerHealth>();
        var trauma = Shake(player, () => CameraShake.Instance.AddTrauma(0.6f), 1f);
        var hit = Shake(player, () => health.TakeDamage(1, Vector2.zero), 2f);   // outlasts the invincibility too
        // 10 damage exceeds the player's health, so this is the death case, given 3.5 s to settle.
        var death = Shake(player, () => health.TakeDamage(10, Vector2.zero), 3.5f);
        output.WriteLine($"trauma {trauma} hit {hit} death {death}");
        Assert.True(trauma.Item1 > 0.1f && hit.Item1 > 0.01f && death.Item1 > 0.5f);
        Assert.True(trauma.Item2 < 1e-4f && hit.Item2 < 1e-4f && death.Item2 < 1e-4f);
    }

    [Fact]
    public void FollowerPointsTheCameraAtPlayerManagersPlayerAlsoAfterASceneLoad()
    {
        GameObject first = Load(() =>
        {
            // Follow is cleared, so only the follower can have set it by the first assertion.
            VCam.GetComponent<CinemachineCamera>().Follow = null;
            VCam.AddComponent<CinemachinePlayerFollower>();
        });
        Engine.Run(0.2f);
        Assert.Same(first.transform, VCam.GetComponent<CinemachineCamera>().Follow);
        SceneManager.LoadScene(Level.SceneName);
        // One frame lets the reloaded scene's objects start before the new player is looked up.
        Engine.Step(1f / 60f);
        GameObject second = Level.Player;
        second.transform.position = new Vector3(7f, -0.5f, 0f);
        Engine.Run(0.2f);
        Assert.NotSame(first, second);
        Assert.Same(second.transform, VCam.GetComponent<CinemachineCamera>().Follow);
        // With no zones the view centres on the player, so its x equals the player's 7.
        Assert.Equal(7f, Cam.x, 3);
    }

    [Fact]
    public void ParallaxLayersMoveByTheirFactorAndLoopingLayersWrap()
    {
        GameObject player = Load(() =>
        {
            var controller = new GameObject("Parallax").AddComponent<ParallaxController>();
            GameObject Layer(string name, float width)
            {
                // Each layer is a child of the controller at local (0, 2, 5), stretched on x to
                // the given width.
                var layer = Level.Child(controller.gameObject, name, new Vector3(0f, 2f, 5f));
                layer.AddComponent<SpriteRenderer>().sprite = Level.BlankSprite();
                layer.transform.localScale = new Vector3(width, 1f, 1f);
                return layer;
            }
            controller.layers = new[]
            {
                new ParallaxController.ParallaxLayerData { layerObject = Layer("Near", 1f), parallaxStrength = 0.25f },
                new ParallaxController.ParallaxLayerData { layerObject = Layer("Far", 2f), parallaxStrength = 0.5f, loopHorizontally = true },
            };
        });
        Engine.Run(1f);
        Transform near = GameObject.Find("Near").transform, far = GameObject.Find("Far").transform;
        float cam0 = Cam.x, near0 = near.position.x;
        Program.Hold(new List<Key> { Key.D }, 1.2f);
        Engine.Run(1.5f);
        float moved = Cam.x - cam0;
        // The test finds the looping layer's extra tiles by these names, so the controller must
        // create Far_Left and Far_Right.
        float left = GameObject.Find("Far_Left").transform.position.x, right = GameObject.Find("Far_Right").transform.position.x;
        output.WriteLine($"camera moved {moved}: near at {near.position.x}, far tiles at {left} {far.position.x} {right}");
        Assert.True(moved > 8f);
        // If the camera moved 10, the near layer must have moved 2.5 from where it started.
        Assert.Equal(near0 + 0.25f * moved, near.position.x, 2);   // with the camera by its factor
        // Unwrapped, the 2-wide far tiles would lag half the camera's move behind it; wrapped, one of them is under it.
        Assert.True(Mathf.Min(Mathf.Abs(left - Cam.x), Mathf.Abs(far.position.x - Cam.x), Mathf.Abs(right - Cam.x)) <= 1f);
    }
}
