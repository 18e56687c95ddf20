/*
 * Puts two GameInitializer components into a freshly reset engine and checks that, after 0.1 s,
 * exactly one FadeController, RespawnManager, HKTransitionManager and DoorVignette exist. The
 * assembly attribute turns off parallel test runs for the whole assembly, because every test
 * drives the same static Engine, SceneManager and Keyboard.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameInitializerTests
{
    [Fact]
    public void CreatesEachManagerOnce()
    {
        Engine.Reset();
        new GameObject("GameInitializer").AddComponent<GameInitializer>();
        new GameObject("GameInitializer2").AddComponent<GameInitializer>();
        Engine.Run(0.1f);
        Assert.Single(Object.FindObjectsByType<FadeController>(FindObjectsSortMode.None));
        Assert.Single(Object.FindObjectsByType<RespawnManager>(FindObjectsSortMode.None));
        Assert.Single(Object.FindObjectsByType<HKTransitionManager>(FindObjectsSortMode.None));
        Assert.Single(Object.FindObjectsByType<DoorVignette>(FindObjectsSortMode.None));
    }
}
