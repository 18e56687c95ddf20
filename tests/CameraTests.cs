using System.Collections.Generic;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;

// Camera jobs J25-J29: Camera.main is placed by the stand-in's CinemachineCamera (Follow + composer offset).
public class CameraTests
{
    readonly ITestOutputHelper output;
    public CameraTests(ITestOutputHelper output) { this.output = output; }

    static Vector3 Cam => Camera.main.transform.position;
    static GameObject VCam => Object.FindFirstObjectByType<CinemachineCamera>().gameObject;

    // The level without its patrol enemy (it would knock the player about), plus the test's objects.
    static GameObject Load(System.Action extra) =>
        Level.Load(() => { Object.Destroy(GameObject.Find("PatrolEnemy")); extra(); });

    static CameraZone Zone(float x, float width, CameraFollowMode mode, int priority = 0)
    {
        var zone = Level.Box("Zone" + x, "Default", new Vector2(x, 0f), new Vector2(width, 6f)).AddComponent<CameraZone>();
        zone.followMode = mode;
        zone.priority = priority;
        return zone;
    }

    static Vector2 At(GameObject player, float x)
    {
        player.transform.position = new Vector3(x, -0.5f, 0f);
        Engine.Run(0.2f);
        return Cam;
    }

    [Fact]
    public void J25_ZonesLockOrClampTheCameraByPriorityAndLeavingFreesIt()
    {
        GameObject player = Load(() =>
        {
            Zone(4f, 4f, CameraFollowMode.LockedVertical).lockedYPosition = 4f;
            var hall = Zone(15f, 10f, CameraFollowMode.Free);
            hall.minX = 12f; hall.maxX = 18f; hall.minY = 1f;
            Zone(18f, 4f, CameraFollowMode.LockedHorizontal, 1).lockedXPosition = 30f;
            Zone(24f, 4f, CameraFollowMode.StaticPosition).staticCameraPosition = new Vector3(25f, 6f, 0f);
        });
        Assert.Equal("CameraZone_VirtualTarget", VCam.GetComponent<CinemachineCamera>().Follow.name);
        Assert.Equal(new Vector2(4f, 4f), At(player, 4f));      // locked vertical: follows x only
        Assert.Equal(new Vector2(12f, 1f), At(player, 11f));    // clamped to the hall's bounds
        Assert.Equal(new Vector2(30f, -0.5f), At(player, 17f)); // higher-priority zone inside the hall
        Assert.Equal(new Vector2(25f, 6f), At(player, 23f));    // static
        Assert.Equal(new Vector2(8f, -0.5f), At(player, 8f));   // outside every zone: free
        Program.Hold(new List<Key> { Key.D }, 0.5f);            // walking in again
        Assert.Equal(new Vector2(12f, 1f), (Vector2)Cam);
    }

    [Fact]
    public void J26_HoldingUpOrDownShiftsTheViewAfterItsDelayAndLedgesLookDown()
    {
        GameObject player = Load(() =>
        {
            Level.Box("Ledge", "Ground", new Vector2(20f, 2.5f), new Vector2(4f, 1f));
            VCam.AddComponent<CameraLookUpDown>();
            var lookAhead = VCam.AddComponent<CameraLookAhead>();
            lookAhead.groundLayer = lookAhead.platformLayers = LayerMask.GetMask("Ground");
            // The look-ahead measures from the player's feet (the example's pivot is the body centre).
            lookAhead.player = Level.Child(Level.Player, "Feet", new Vector3(0f, -0.5f, 0f)).transform;
        });
        Engine.Run(0.5f);
        Program.Hold(new List<Key> { Key.W }, 0.8f);
        output.WriteLine("W 0.8s " + Cam);
        Assert.Equal(-0.5f, Cam.y, 3);                          // not before the hold delay
        Program.Hold(new List<Key> { Key.W }, 2.5f);
        output.WriteLine("W 2.5s " + Cam);
        Assert.True(Cam.y > 2f);
        Engine.Run(2.5f);
        output.WriteLine("released " + Cam);
        Assert.Equal(-0.5f, Cam.y, 1);
        Program.Hold(new List<Key> { Key.S }, 2.5f);
        output.WriteLine("S 2.5s " + Cam);
        Assert.True(Cam.y < -3f);
        Engine.Run(2.5f);
        player.transform.position = new Vector3(21.5f, 3.5f, 0f);
        Engine.Run(3f);
        output.WriteLine("ledge " + Cam + " player " + player.transform.position);
        Assert.True(Cam.y < player.transform.position.y - 2.5f);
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
        return (most, Vector2.Distance(Cam, player.transform.position) + Quaternion.Angle(Camera.main.transform.rotation, Quaternion.identity));
    }

    [Fact]
    public void J27_TraumaHitsAndDeathShakeTheViewAndItSettles()
    {
        UnityEngine.Random.InitState(7);
        GameObject player = Load(() => { });
        var health = player.GetComponent<PlayerHealth>();
        var trauma = Shake(player, () => CameraShake.Instance.AddTrauma(0.6f), 1f);
        var hit = Shake(player, () => health.TakeDamage(1, Vector2.zero), 2f);   // outlasts the invincibility too
        var death = Shake(player, () => health.TakeDamage(10, Vector2.zero), 3.5f);
        output.WriteLine($"trauma {trauma} hit {hit} death {death}");
        Assert.True(trauma.Item1 > 0.1f && hit.Item1 > 0.01f && death.Item1 > 0.5f);
        Assert.True(trauma.Item2 < 1e-4f && hit.Item2 < 1e-4f && death.Item2 < 1e-4f);
    }

    [Fact]
    public void J28_FollowerPointsTheCameraAtPlayerManagersPlayerAlsoAfterASceneLoad()
    {
        GameObject first = Load(() =>
        {
            VCam.GetComponent<CinemachineCamera>().Follow = null;
            VCam.AddComponent<CinemachinePlayerFollower>();
        });
        Engine.Run(0.2f);
        Assert.Same(first.transform, VCam.GetComponent<CinemachineCamera>().Follow);
        SceneManager.LoadScene(Level.SceneName);
        Engine.Step(1f / 60f);
        GameObject second = Level.Player;
        second.transform.position = new Vector3(7f, -0.5f, 0f);
        Engine.Run(0.2f);
        Assert.NotSame(first, second);
        Assert.Same(second.transform, VCam.GetComponent<CinemachineCamera>().Follow);
        Assert.Equal(7f, Cam.x, 3);
    }

    [Fact]
    public void J29_ParallaxLayersMoveByTheirFactorAndLoopingLayersWrap()
    {
        GameObject player = Load(() =>
        {
            var controller = new GameObject("Parallax").AddComponent<ParallaxController>();
            GameObject Layer(string name, float width)
            {
                var layer = Level.Child(controller.gameObject, name, new Vector3(0f, 2f, 5f));
                layer.AddComponent<SpriteRenderer>().sprite = Level.BlankSprite();
                layer.transform.localScale = new Vector3(width, 1f, 1f);
                return layer;
            }
            controller.layers = new[]
            {
                new ParallaxController.ParallaxLayerData { layerObject = Layer("Near", 1f), parallaxStrength = 0.25f },
                new ParallaxController.ParallaxLayerData { layerObject = Layer("Far", 4f), parallaxStrength = 0.6f, loopHorizontally = true },
            };
        });
        foreach (var d in Object.FindFirstObjectByType<ParallaxController>().layers) output.WriteLine("data " + d.layerObject + " " + d.parallaxStrength);
        output.WriteLine("same=" + ReferenceEquals(GameObject.Find("Near").GetComponent<ParallaxLayer>(), GameObject.Find("Far").GetComponent<ParallaxLayer>()) + " nearcomps=" + string.Join(",", (object[])GameObject.Find("Near").GetComponents<Component>()));
        output.WriteLine("after load near f=" + GameObject.Find("Near").GetComponent<ParallaxLayer>()?.parallaxEffectX);
        Engine.Run(1f);
        Transform near = GameObject.Find("Near").transform, far = GameObject.Find("Far").transform;
        float cam0 = Cam.x, near0 = near.position.x;
        Program.Hold(new List<Key> { Key.D }, 1.2f);
        Engine.Run(1.5f);
        float moved = Cam.x - cam0;
        foreach (var l in Object.FindObjectsByType<ParallaxLayer>(FindObjectsSortMode.None)) output.WriteLine(l.name + " f=" + l.parallaxEffectX + " loop=" + l.loopHorizontally + " smooth=" + l.smoothing + " cam=" + l.customCamera);
        output.WriteLine("near0=" + near0 + " cam0=" + cam0);
        output.WriteLine($"camera moved {moved} near {near.position} far {far.position} {GameObject.Find("Far_Left").transform.position} {GameObject.Find("Far_Right").transform.position}");
        Assert.True(moved > 8f);
        Assert.Equal(near0 - 0.75f * moved, near.position.x, 2);  // against the camera by (1 - factor)
        float nearest = Mathf.Min(Mathf.Abs(far.position.x - Cam.x),
            Mathf.Abs(GameObject.Find("Far_Left").transform.position.x - Cam.x), Mathf.Abs(GameObject.Find("Far_Right").transform.position.x - Cam.x));
        Assert.True(nearest <= 2f);                               // a copy of the 4-wide layer is under the camera
    }

    [Fact]
    public void Dbg()
    {
        Load(() => { });
        var c = new GameObject("P").AddComponent<ParallaxController>();
        var n = new GameObject("N"); n.AddComponent<SpriteRenderer>();
        c.layers = new[] { new ParallaxController.ParallaxLayerData { layerObject = n, parallaxStrength = 0.25f } };
        output.WriteLine("before " + c.layers[0].parallaxStrength);
        var pl0 = n.AddComponent<ParallaxLayer>(); pl0.parallaxEffectX = 0.2f; pl0.smoothSpeed = 3f;  output.WriteLine("direct " + pl0.parallaxEffectX + " " + pl0.smoothSpeed);
        Engine.Step(1f/60f);
        output.WriteLine("after " + c.layers[0].parallaxStrength + " f=" + n.GetComponent<ParallaxLayer>().parallaxEffectX);
        var pl = n.GetComponent<ParallaxLayer>(); pl.parallaxEffectX = 0.1f; output.WriteLine("set " + pl.parallaxEffectX);
        Engine.Step(1f/60f);
        output.WriteLine("step " + pl.parallaxEffectX);
    }
}
