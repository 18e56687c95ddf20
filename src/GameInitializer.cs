using UnityEngine;

/// <summary>
/// Bootstrap script to auto-create essential managers at game start.
/// Attach this to an always-loaded scene object.
/// </summary>
public class GameInitializer : MonoBehaviour
{
    [Header("Debug Settings")]
    [Tooltip("Reset boss doors when entering this scene in editor (helps with testing)")]
    public bool resetBossDoorsInEditor = true;
    
    /// <summary>
    /// Runs in Awake so the managers exist before other scripts use them in their Start methods.
    /// </summary>
    void Awake()
    {
        // Ensure FadeController exists
        if (FadeController.Instance == null)
        {
            // The new object carries only the component; any settings the manager needs come from
            // its own defaults.
            GameObject fadeObj = new GameObject("FadeController");
            fadeObj.AddComponent<FadeController>();
        }

        // Ensure RespawnManager exists
        if (RespawnManager.Instance == null)
        {
            GameObject respawnObj = new GameObject("RespawnManager");
            respawnObj.AddComponent<RespawnManager>();
        }

        // Ensure HKTransitionManager exists
        if (HKTransitionManager.Instance == null)
        {
            GameObject transitionObj = new GameObject("HKTransitionManager");
            transitionObj.AddComponent<HKTransitionManager>();
        }

        // Ensure DoorVignette exists
        if (DoorVignette.Instance == null)
        {
            GameObject vignetteObj = new GameObject("DoorVignette");
            vignetteObj.AddComponent<DoorVignette>();
        }
    }
}
