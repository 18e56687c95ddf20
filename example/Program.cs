using System;
using UnityEngine;

// The start: a host that sets up one small level as a scene would and runs the loop.
public static class Program
{
    public static int Main(string[] args)
    {
        new GameObject("GameInitializer").AddComponent<GameInitializer>();
        Engine.Run(2f);
        foreach (var go in UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None))
            Console.WriteLine("object " + go.name);
        return 0;
    }
}
