using UnityEngine;

/// <summary>
/// Animated door that opens when triggered (e.g., by a lever).
/// Plays an opening animation and disables collision.
/// </summary>
public class AnimatedDoor : MonoBehaviour
{
    /// <summary>
    /// Trigger and bool names must match parameters on the door's Animator controller; a mismatch
    /// is not caught here.
    /// </summary>
    [Header("Animation Settings")]
    [Tooltip("Trigger parameter name in animator for opening")]
    public string openTrigger = "Open";

    [Tooltip("Bool parameter name for door state (true = open)")]
    public string isOpenBool = "IsOpen";

    /// <summary>
    /// Seconds after OpenDoor before colliders turn off; zero or less disables them in the same
    /// call.
    /// </summary>
    [Tooltip("Delay before disabling colliders after animation starts")]
    public float colliderDisableDelay = 0.5f;

    [Header("References")]
    [Tooltip("Animator for the door opening animation")]
    public Animator doorAnimator;

    [Tooltip("Collider(s) to disable when door opens")]
    public Collider2D[] doorColliders;

    [Tooltip("Visual object to hide/show (optional)")]
    public GameObject doorVisual;

    [Header("Audio (Optional)")]
    [Tooltip("Sound effect when door opens")]
    public AudioClip doorOpenSound;

    [Tooltip("Volume for door open sound")]
    [Range(0f, 1f)]
    public float doorOpenVolume = 0.8f;

    [Tooltip("Pitch/speed of door sound (higher = faster/higher pitch)")]
    [Range(0.5f, 2f)]
    public float doorOpenPitch = 1.5f;

    [Header("Settings")]
    [Tooltip("Can the door close after opening?")]
    public bool canClose = false;

    /// <summary>
    /// Counted only while the door is open and canClose is true; zero or negative means the timer
    /// never runs.
    /// </summary>
    [Tooltip("Auto-close after this duration (0 = never)")]
    public float autoCloseDelay = 0f;

    [Tooltip("Save door state between play sessions (disable for boss doors)")]
    public bool saveState = true;

    /// <summary>
    /// An empty ID becomes "sceneName_objectName", so two same-named doors in one scene share a
    /// saved state.
    /// </summary>
    [Tooltip("Unique ID for saving state (leave empty for auto-generation)")]
    public string doorID = "";

    [Tooltip("Is this a boss door? (resets on new playthrough)")]
    public bool isBossDoor = false;

    // State
    private bool isOpen = false;
    private AudioSource audioSource;
    private float autoCloseTimer;

    // Key for global boss door reset
    private const string BOSS_DOOR_PREFIX = "BossDoor_";

    /// <summary>
    /// Order matters: the ID must be final, including the boss prefix, before LoadState or
    /// DeleteKey use it as the PlayerPrefs key.
    /// </summary>
    private void Start()
    {
        // Auto-find animator if not assigned
        if (doorAnimator == null)
        {
            doorAnimator = GetComponent<Animator>();
        }

        // Auto-find colliders if not assigned
        if (doorColliders == null || doorColliders.Length == 0)
        {
            doorColliders = GetComponents<Collider2D>();
        }

        // Get or ADD AudioSource for door sounds
        audioSource = GetComponent<AudioSource>();
        // A source is added only when a clip exists, so a door without a sound leaves audioSource
        // null and OpenDoor logs a warning.
        if (audioSource == null && doorOpenSound != null)
        {
            // Add AudioSource component if we have a sound to play
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            // Fully spatial with linear rolloff: full volume within 5 units, silent beyond 25.
            audioSource.spatialBlend = 1f; // Full 3D
            audioSource.rolloffMode = AudioRolloffMode.Linear;
            audioSource.minDistance = 5f;
            audioSource.maxDistance = 25f;
            audioSource.priority = 120;
        }

        // Generate unique ID if not set
        if (string.IsNullOrEmpty(doorID))
        {
            doorID = gameObject.scene.name + "_" + gameObject.name;
        }

        // Boss doors: MUST have unique ID and don't save state
        if (isBossDoor)
        {
            // The prefix lets ResetAllBossDoors recognise these keys, and it forces saving off
            // even if saveState was ticked in the Inspector.
            doorID = BOSS_DOOR_PREFIX + doorID;
            saveState = false; // Force disable save state for boss doors
        }

        // Load saved state ONLY if save state is enabled
        if (saveState)
        {
            LoadState();
        }
        else if (isBossDoor && PlayerPrefs.HasKey(doorID))
        {
            // Clear any leftover state from old saves
            PlayerPrefs.DeleteKey(doorID);
        }
    }

    private void Update()
    {
        // Auto-close timer
        if (isOpen && canClose && autoCloseDelay > 0)
        {
            // Scaled delta time, so the countdown pauses while Time.timeScale is zero.
            autoCloseTimer += Time.deltaTime;
            if (autoCloseTimer >= autoCloseDelay)
            {
                CloseDoor();
            }
        }
    }

    /// <summary>
    /// Opens the door (triggers animation)
    /// </summary>
    public void OpenDoor()
    {
        // Repeated calls while open do nothing, so the sound, collider delay and save happen once
        // per opening.
        if (isOpen)
        {
            Debug.Log($"AnimatedDoor ({gameObject.name}): Door is already open, ignoring OpenDoor call");
            return;
        }

        isOpen = true;
        autoCloseTimer = 0f;

        Debug.Log($"AnimatedDoor ({gameObject.name}): Opening door");

        // Play opening animation
        if (doorAnimator != null)
        {
            doorAnimator.SetTrigger(openTrigger);

            // Also set bool if parameter exists
            if (!string.IsNullOrEmpty(isOpenBool))
            {
                doorAnimator.SetBool(isOpenBool, true);
            }
        }

        // Play door open sound
        if (audioSource != null && doorOpenSound != null)
        {
            // Pitch stays on the source after the clip plays, affecting anything else played
            // through it.
            audioSource.pitch = doorOpenPitch; // Set pitch before playing
            audioSource.PlayOneShot(doorOpenSound, doorOpenVolume);
            Debug.Log($"AnimatedDoor ({gameObject.name}): Playing door sound");
        }
        else
        {
            Debug.LogWarning($"AnimatedDoor ({gameObject.name}): AudioSource={audioSource}, doorOpenSound={doorOpenSound}");
        }

        // Disable colliders after animation delay
        if (colliderDisableDelay > 0)
        {
            // CloseDoor cancels it, so a quick close keeps the colliders on.
            Invoke(nameof(DisableColliders), colliderDisableDelay);
        }
        else
        {
            DisableColliders();
        }

        // Save state ONLY if enabled (boss doors should NOT save)
        if (saveState)
        {
            SaveState();
        }
    }

    /// <summary>
    /// Closes the door (if canClose is true)
    /// </summary>
    public void CloseDoor()
    {
        // Returns before touching the bool if the door is not open or cannot close; the auto-close
        // timer keeps running in that case, calling this every frame.
        if (!isOpen) return;

        // Only close if allowed
        if (!canClose) return;

        isOpen = false;
        autoCloseTimer = 0f;

        // Update animator
        if (doorAnimator != null && !string.IsNullOrEmpty(isOpenBool))
        {
            doorAnimator.SetBool(isOpenBool, false);
        }

        // Re-enable colliders
        CancelInvoke(nameof(DisableColliders));
        EnableColliders();

        if (saveState)
        {
            SaveState();
        }
    }

    /// <summary>
    /// Disables door colliders
    /// </summary>
    private void DisableColliders()
    {
        if (doorColliders != null)
        {
            foreach (var collider in doorColliders)
            {
                if (collider != null)
                {
                    collider.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Enables door colliders
    /// </summary>
    private void EnableColliders()
    {
        if (doorColliders != null)
        {
            foreach (var collider in doorColliders)
            {
                if (collider != null)
                {
                    collider.enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// Saves door state to PlayerPrefs
    /// </summary>
    private void SaveState()
    {
        // Stores 1 or 0 under the door ID; Save writes to disk at once, so an opened door persists
        // even after a crash.
        PlayerPrefs.SetInt(doorID, isOpen ? 1 : 0);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Loads door state from PlayerPrefs
    /// </summary>
    private void LoadState()
    {
        // Missing keys read as 0, so a door with no saved entry starts closed.
        isOpen = PlayerPrefs.GetInt(doorID, 0) == 1;

        // Apply state without animation
        if (isOpen)
        {
            // Fires the same trigger as OpenDoor, so the door reaches its open pose through the
            // animator's own transitions.
            if (doorAnimator != null)
            {
                doorAnimator.SetTrigger(openTrigger);
                if (!string.IsNullOrEmpty(isOpenBool))
                {
                    doorAnimator.SetBool(isOpenBool, true);
                }
            }

            DisableColliders();
        }
    }

    /// <summary>
    /// Resets all boss doors to closed state.
    /// Call this when starting a new game/playthrough.
    /// </summary>
    public static void ResetAllBossDoors()
    {
        // Get all PlayerPrefs keys and find boss door ones
        // Note: Unity doesn't provide direct access to all keys, so we track them
        int keyCount = PlayerPrefs.GetInt("PlayerPrefsKeyCount", 0);
        // Counts keys under "PlayerPrefsKeyCount" and "PlayerPrefsKey_i", which AnimatedDoor
        // itself never writes, so nothing is found unless other code maintains that index.
        string[] allKeys = new string[keyCount];

        for (int i = 0; i < keyCount; i++)
        {
            string key = PlayerPrefs.GetString($"PlayerPrefsKey_{i}", "");
            // Only keys listed in that index with the boss prefix are deleted; doors with
            // saveState off have nothing stored anyway.
            if (!string.IsNullOrEmpty(key) && key.StartsWith(BOSS_DOOR_PREFIX))
            {
                PlayerPrefs.DeleteKey(key);
            }
        }

        PlayerPrefs.Save();
    }
}
