using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Attackable lever that opens doors or triggers events when hit.
/// Plays a swivel animation when activated.
/// </summary>
public class AttackableLever : MonoBehaviour, IAttackable
{
    /// <summary>
    /// Must match a trigger parameter on the lever's Animator.
    /// </summary>
    [Header("Animation Settings")]
    [Tooltip("Trigger parameter name in animator")]
    public string activateTrigger = "Activate";

    [Header("References")]
    [Tooltip("Animator for the lever swivel animation")]
    public Animator leverAnimator;

    [Header("Settings")]
    [Tooltip("Can this lever be activated multiple times?")]
    public bool canReactivate = false;

    /// <summary>
    /// Set to "sceneName_objectName" when empty; nothing in this class reads or saves it.
    /// </summary>
    [Tooltip("Unique ID for saving state (leave empty for auto-generation)")]
    public string leverID = "";

    [Header("Audio (Optional)")]
    [Tooltip("Sound effect when lever is activated")]
    public AudioClip leverActivateSound;

    [Tooltip("Volume for lever activation sound")]
    [Range(0f, 1f)]
    public float leverActivateVolume = 0.7f;

    [Header("Events")]
    public UnityEvent onLeverActivated;

    // State
    private bool isActivated = false;
    private AudioSource audioSource;

    private void Start()
    {
        // Auto-find animator if not assigned
        if (leverAnimator == null)
        {
            leverAnimator = GetComponent<Animator>();
        }

        // Get or ADD AudioSource for lever sounds
        audioSource = GetComponent<AudioSource>();
        // Audio is added only when a clip is assigned; otherwise ActivateLever logs a warning on
        // every hit.
        if (audioSource == null && leverActivateSound != null)
        {
            // Add AudioSource component if we have a sound to play
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.spatialBlend = 1f; // Full 3D
            audioSource.rolloffMode = AudioRolloffMode.Linear;
            // Fully spatial: full volume within 3 units, silent beyond 20.
            audioSource.minDistance = 3f;
            audioSource.maxDistance = 20f;
            audioSource.priority = 110;
        }

        // Generate unique ID if not set
        if (string.IsNullOrEmpty(leverID))
        {
            leverID = gameObject.scene.name + "_" + gameObject.name;
        }
    }

    /// <summary>
    /// Runs before Start on first enable, when leverAnimator may still be null, so only later
    /// re-enables clear the trigger here.
    /// </summary>
    private void OnEnable()
    {
        // Reset state when object is re-enabled
        isActivated = false;

        // Reset animator to idle state if it has one
        if (leverAnimator != null)
        {
            // Clears a trigger that is still pending so a re-enabled lever does not swivel on its
            // own.
            leverAnimator.ResetTrigger(activateTrigger);
        }
    }

    /// <summary>
    /// Called when hit by player weapon
    /// </summary>
    public void OnAttacked(Vector2 hitPoint, Vector2 attackDirection)
    {
        // Hit point and direction are ignored; any hit counts as an activation.
        ActivateLever();
    }

    /// <summary>
    /// Activates the lever and plays animation
    /// </summary>
    public void ActivateLever()
    {
        // With canReactivate on, every hit replays the animation, the sound and the event.
        if (isActivated && !canReactivate)
        {
            Debug.Log($"AttackableLever ({gameObject.name}): Already activated and cannot reactivate");
            return;
        }

        isActivated = true;
        Debug.Log($"AttackableLever ({gameObject.name}): Activating lever");

        // Play swivel animation
        if (leverAnimator != null)
        {
            leverAnimator.SetTrigger(activateTrigger);
        }

        // Play lever activation sound
        if (audioSource != null && leverActivateSound != null)
        {
            audioSource.PlayOneShot(leverActivateSound, leverActivateVolume);
            Debug.Log($"AttackableLever ({gameObject.name}): Playing lever sound");
        }
        else
        {
            Debug.LogWarning($"AttackableLever ({gameObject.name}): AudioSource={audioSource}, leverActivateSound={leverActivateSound}");
        }

        // Invoke the activation event
        onLeverActivated?.Invoke();
    }

    /// <summary>
    /// Resets the lever to its initial state (useful for respawning)
    /// </summary>
    public void ResetLever()
    {
        isActivated = false;

        if (leverAnimator != null)
        {
            leverAnimator.ResetTrigger(activateTrigger);
        }
    }
}
