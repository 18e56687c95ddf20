using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

/// <summary>
/// Singleton manager that tracks checkpoints and handles player respawn across scenes.
/// </summary>
public class RespawnManager : MonoBehaviour
{
    public static RespawnManager Instance { get; private set; }

    [Header("Default Checkpoint")]
    [Tooltip("Default scene for initial checkpoint")]
    public string defaultCheckpointScene = "Intro_0";
    [Tooltip("GameObject name of default checkpoint in the default scene")]
    public string defaultCheckpointObjectName = "SpawnPointObject";

    [Header("Current Checkpoint")]
    private Vector3 currentRespawnPosition;
    private string currentRespawnScene;
    private bool hasCustomCheckpoint = false;

    void Awake()
    {
        // Singleton setup
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        // DontDestroyOnLoad only works on root objects, so the manager is detached from any parent
        // first.
        transform.SetParent(null);
        DontDestroyOnLoad(gameObject);
    }

    void OnDestroy()
    {
        // A duplicate destroyed in Awake also runs OnDestroy, so this check keeps it from clearing
        // the live singleton.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// This object survives scene loads, so Start runs once. Later loads never reset the checkpoint
    /// on their own.
    /// </summary>
    void Start()
    {
        // Set default checkpoint on first load
        ResetToDefault();
    }

    /// <summary>
    /// Called by checkpoint objects when player touches them.
    /// </summary>
    public void SetCheckpoint(Vector3 position, string sceneName)
    {
        currentRespawnPosition = position;
        currentRespawnScene = sceneName;
        hasCustomCheckpoint = true;
        Debug.Log($"Checkpoint set to {position} in scene {sceneName}");
    }

    /// <summary>
    /// Called on new game to reset to default checkpoint.
    /// </summary>
    public void ResetToDefault()
    {
        // Only reset if we're starting a new game (in the default scene)
        string currentScene = SceneManager.GetActiveScene().name;
        Debug.Log($"ResetToDefault called. Current scene: {currentScene}, Default scene: {defaultCheckpointScene}");
        
        // The default is applied only in the default scene. In any other scene the stored
        // checkpoint is kept unchanged.
        if (currentScene == defaultCheckpointScene)
        {
            // Find the default spawn point object
            GameObject defaultSpawn = GameObject.Find(defaultCheckpointObjectName);
            if (defaultSpawn != null)
            {
                currentRespawnPosition = defaultSpawn.transform.position;
                currentRespawnScene = defaultCheckpointScene;
                // This marks the checkpoint as the default rather than one reached in play.
                hasCustomCheckpoint = false;
                Debug.Log($"Default checkpoint set to {currentRespawnPosition} in {defaultCheckpointScene}");
                
                // Move player to the default spawn point
                GameObject player = PlayerManager.GetPlayer();
                if (player != null)
                {
                    PlayerHealth ph = player.GetComponent<PlayerHealth>();
                    if (ph != null)
                    {
                        // This only records where the next respawn happens. The player is not
                        // moved or healed here.
                        ph.SetSpawnPosition(currentRespawnPosition);
                        // Don't call Respawn here - just set the position
                    }
                }
            }
            else
            {
                Debug.LogWarning($"Could not find default checkpoint object '{defaultCheckpointObjectName}' in scene {currentScene}");
            }
        }
        else
        {
            Debug.Log($"Not in default scene, keeping current checkpoint: {currentRespawnPosition} in {currentRespawnScene}");
        }
    }

    /// <summary>
    /// Respawn the player at the current checkpoint.
    /// </summary>
    public void RespawnPlayer(bool restoreFullHealth = true)
    {
        GameObject player = PlayerManager.GetPlayer();
        if (player == null) return;

        PlayerHealth ph = player.GetComponent<PlayerHealth>();
        if (ph == null) return;

        Debug.Log($"RespawnPlayer called. Checkpoint: {currentRespawnPosition} in {currentRespawnScene}, Current scene: {SceneManager.GetActiveScene().name}, Restore health: {restoreFullHealth}");

        // Safety: Force-disable Depth of Field first
        DisableDepthOfField();

        // Safety: Ensure we have valid checkpoint data
        if (currentRespawnPosition == Vector3.zero && string.IsNullOrEmpty(currentRespawnScene))
        {
            Debug.LogWarning("No valid checkpoint set! Cannot respawn. Using player's current spawn position as fallback.");
            // The fallback reuses the player's own spawn point in the active scene, so the respawn
            // stays in the current scene.
            currentRespawnPosition = ph.GetSpawnPosition();
            currentRespawnScene = SceneManager.GetActiveScene().name;
        }

        string activeScene = SceneManager.GetActiveScene().name;
        // Scenes are compared by name. This manager persists across the load, so the coroutine
        // keeps running after the scene changes.
        if (currentRespawnScene != activeScene)
        {
            Debug.Log($"Checkpoint is in different scene ({currentRespawnScene}). Loading that scene...");
            // Need to load the checkpoint scene first
            StartCoroutine(RespawnInDifferentScene(restoreFullHealth));
        }
        else
        {
            // Already in the right scene, just move to checkpoint
            ph.SetSpawnPosition(currentRespawnPosition);
            ph.Respawn(restoreFullHealth);
            
            // Ensure fade is cleared after respawn
            if (FadeController.Instance != null)
            {
                FadeController.Instance.FadeToClear(null);
            }
        }
    }

    /// <summary>
    /// Coroutine to load checkpoint scene and respawn the player.
    /// </summary>
    private IEnumerator RespawnInDifferentScene(bool restoreFullHealth)
    {
        // Fade to black before scene loading
        if (FadeController.Instance != null)
        {
            // The loop below waits until FadeToBlack calls back. Loading starts only once the
            // screen is black.
            bool fadeComplete = false;
            FadeController.Instance.FadeToBlack(() => fadeComplete = true);
            
            // Wait for fade to complete
            while (!fadeComplete)
            {
                yield return null;
            }
            
            // Extra safety wait to ensure fade is visible
            yield return new WaitForSeconds(0.3f);
        }

        // Load the checkpoint scene
        AsyncOperation loadOperation = SceneManager.LoadSceneAsync(currentRespawnScene);

        // Wait for scene to load
        while (!loadOperation.isDone)
        {
            yield return null;
        }

        // Wait one frame for scene to fully initialize
        yield return null;

        // Force Depth of Field off in the new scene
        DisableDepthOfField();

        // Now respawn the player
        GameObject player = PlayerManager.GetPlayer();
        if (player != null)
        {
            PlayerHealth ph = player.GetComponent<PlayerHealth>();
            if (ph != null)
            {
                ph.SetSpawnPosition(currentRespawnPosition);
                ph.Respawn(restoreFullHealth);
            }
        }
        
        // Fade back in after respawn
        if (FadeController.Instance != null)
        {
            // The fade clears even when no player or PlayerHealth is found, so the screen does not
            // stay black.
            FadeController.Instance.FadeToClear(null);
        }
    }

    /// <summary>
    /// Get current checkpoint info.
    /// </summary>
    public bool HasCustomCheckpoint()
    {
        return hasCustomCheckpoint;
    }

    public Vector3 GetCheckpointPosition()
    {
        return currentRespawnPosition;
    }

    public string GetCheckpointScene()
    {
        return currentRespawnScene;
    }

    /// <summary>
    /// Safety: Force-disable Depth of Field on all Volumes in the scene.
    /// </summary>
    private void DisableDepthOfField()
    {
        // Skip for intro scene
        if (SceneManager.GetActiveScene().name == "Intro_0")
            return;

        // The skip above uses the fixed name "Intro_0", not defaultCheckpointScene, so changing
        // that field does not move the skip.
        UnityEngine.Rendering.Volume[] allVolumes = UnityEngine.Object.FindObjectsByType<UnityEngine.Rendering.Volume>(FindObjectsSortMode.None);
        foreach (UnityEngine.Rendering.Volume vol in allVolumes)
        {
            // When the Volume works through sharedProfile, the change lands on the shared asset
            // and every Volume that references it.
            UnityEngine.Rendering.VolumeProfile profile = vol.profile != null ? vol.profile : vol.sharedProfile;
            if (profile != null && profile.TryGet(out UnityEngine.Rendering.Universal.DepthOfField dof))
            {
                // The override stays off until something sets active back to true.
                dof.active = false;
                Debug.Log($"RespawnManager: Disabled Depth of Field in {vol.name}");
            }
        }
    }
}
