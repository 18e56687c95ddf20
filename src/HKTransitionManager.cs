using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

/// <summary>
/// Door-to-door scene transitions (HKDoorTrigger calls RequestTransition). Fades to black, loads the
/// target scene, puts the player on the HKSpawnPoint whose spawnName matches, faces it the spawn's
/// way and walks it walkDistance with player control off while the screen fades back in. A request
/// made while a transition runs is ignored. GameInitializer adds it to a bare object; only one
/// instance survives and it outlives scene loads.
/// </summary>
public class HKTransitionManager : MonoBehaviour
{
    public static HKTransitionManager Instance { get; private set; }

    [Header("Entry Walk")]
    [Tooltip("Walking speed in units per second for the entry walk")]
    public float walkSpeed = 6f;
    [Tooltip("Animator bool set while the entry walk runs")]
    public string walkAnimParameter = "isWalking";

    private bool isTransitioning;

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        transform.SetParent(null);
        DontDestroyOnLoad(gameObject);
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void RequestTransition(string targetScene, string spawnPointName)
    {
        if (isTransitioning) return;

        if (string.IsNullOrEmpty(targetScene))
        {
            Debug.LogWarning("HKTransitionManager: door has no target scene.");
            return;
        }

        StartCoroutine(TransitionRoutine(targetScene, spawnPointName));
    }

    private IEnumerator TransitionRoutine(string targetScene, string spawnPointName)
    {
        isTransitioning = true;

        // Control is taken away for the fade; the player stops where it is.
        SetPlayerControl(PlayerManager.GetPlayer(), false);

        if (FadeController.Instance != null)
        {
            bool fadeComplete = false;
            FadeController.Instance.FadeToBlack(() => fadeComplete = true);
            while (!fadeComplete)
            {
                yield return null;
            }
        }

        AsyncOperation loadOperation = SceneManager.LoadSceneAsync(targetScene);
        while (loadOperation != null && !loadOperation.isDone)
        {
            yield return null;
        }

        // The old doors went with the old scene (they set it while it loaded), so nothing else would clear the vignette.
        if (DoorVignette.Instance != null)
        {
            DoorVignette.Instance.ClearVignette();
        }

        // One frame for the new scene's Awake and Start.
        yield return null;

        // Looked up again: a player that belonged to the old scene is gone now.
        GameObject player = PlayerManager.GetPlayer();
        HKSpawnPoint spawnPoint = FindSpawnPoint(spawnPointName);

        if (player != null)
        {
            SetPlayerControl(player, false);
        }

        if (player != null && spawnPoint != null)
        {
            player.transform.position = spawnPoint.transform.position;

            int facing = spawnPoint.facingDirection >= 0 ? 1 : -1;
            Movement movement = player.GetComponent<Movement>();
            if (movement != null)
            {
                movement.facingDirection = facing;
            }

            // Movement flips the sprite only while enabled, so it is turned here for the walk. The
            // sprite art faces left: facing right is a negative X scale, as in HitReaction.
            SpriteRenderer sprite = player.GetComponentInChildren<SpriteRenderer>();
            if (sprite != null)
            {
                Vector3 scale = sprite.transform.localScale;
                scale.x = Mathf.Abs(scale.x) * -facing;
                sprite.transform.localScale = scale;
            }
        }
        else if (spawnPoint == null)
        {
            Debug.LogWarning($"HKTransitionManager: no HKSpawnPoint named '{spawnPointName}' in scene {targetScene}.");
        }

        bool clearComplete = FadeController.Instance == null;
        if (FadeController.Instance != null)
        {
            FadeController.Instance.FadeToClear(() => clearComplete = true);
        }

        // The walk runs while the screen clears.
        if (player != null && spawnPoint != null && spawnPoint.walkDistance > 0f)
        {
            yield return StartCoroutine(WalkIn(player, spawnPoint));
        }

        while (!clearComplete)
        {
            yield return null;
        }

        SetPlayerControl(player, true);
        isTransitioning = false;
    }

    private HKSpawnPoint FindSpawnPoint(string spawnPointName)
    {
        HKSpawnPoint[] spawnPoints = FindObjectsByType<HKSpawnPoint>(FindObjectsSortMode.None);
        foreach (HKSpawnPoint spawnPoint in spawnPoints)
        {
            if (spawnPoint.spawnName == spawnPointName)
            {
                return spawnPoint;
            }
        }
        return null;
    }

    /// <summary>
    /// Drives the player's horizontal velocity toward the spawn's facing side until it has covered
    /// walkDistance, or until the time that should take has passed twice over (blocked by a wall).
    /// </summary>
    private IEnumerator WalkIn(GameObject player, HKSpawnPoint spawnPoint)
    {
        float direction = spawnPoint.facingDirection >= 0 ? 1f : -1f;
        float startX = player.transform.position.x;
        float maxTime = 2f * spawnPoint.walkDistance / Mathf.Max(walkSpeed, 0.01f);
        float elapsed = 0f;

        Rigidbody2D rb = player.GetComponent<Rigidbody2D>();
        Animator animator = player.GetComponentInChildren<Animator>();
        if (animator != null)
        {
            animator.SetBool(walkAnimParameter, true);
        }

        while (player != null && Mathf.Abs(player.transform.position.x - startX) < spawnPoint.walkDistance && elapsed < maxTime)
        {
            if (rb != null)
            {
                rb.linearVelocity = new Vector2(direction * walkSpeed, rb.linearVelocity.y);
            }
            else
            {
                player.transform.position += new Vector3(direction * walkSpeed * Time.fixedDeltaTime, 0f, 0f);
            }
            elapsed += Time.fixedDeltaTime;
            yield return new WaitForFixedUpdate();
        }

        if (player == null) yield break;

        if (rb != null)
        {
            rb.linearVelocity = new Vector2(0f, rb.linearVelocity.y);
        }
        if (animator != null)
        {
            animator.SetBool(walkAnimParameter, false);
        }
    }

    /// <summary>
    /// Turns the player's Movement off or on; turning it off also stops horizontal motion.
    /// </summary>
    private void SetPlayerControl(GameObject player, bool controlOn)
    {
        if (player == null) return;

        Movement movement = player.GetComponent<Movement>();
        if (movement != null)
        {
            movement.enabled = controlOn;
        }

        if (!controlOn)
        {
            Rigidbody2D rb = player.GetComponent<Rigidbody2D>();
            if (rb != null)
            {
                rb.linearVelocity = new Vector2(0f, rb.linearVelocity.y);
            }
        }
    }
}
