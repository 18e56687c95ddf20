/*
 * Shows or hides a prompt object each frame, depending on whether the player is in range of a
 * Checkpoint that is not yet activated. It reads the checkpoint's public state rather than
 * measuring distance itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class CheckpointPrompt : MonoBehaviour
{
    [Header("References")]
    [Tooltip("The checkpoint to monitor")]
    public Checkpoint checkpoint;
    
    [Tooltip("UI element to show when player can interact")]
    public GameObject promptUI;
    
    [Tooltip("Optional text component to update with key name")]
    public Text promptText;
    
    [Header("Settings")]
    [Tooltip("Text to display")]
    public string promptMessage = "Press W to Rest";

    void Start()
    {
        if (promptUI != null)
        {
            // Starts hidden; Update shows it once the checkpoint reports the player in range.
            promptUI.SetActive(false);
        }

        if (checkpoint == null)
        {
            // Try to find it on the same object
            checkpoint = GetComponent<Checkpoint>();
        }
    }

    void Update()
    {
        if (checkpoint == null || promptUI == null)
            return;

        // Show prompt only when player is nearby and checkpoint isn't activated
        bool shouldShow = checkpoint.PlayerInRange && !checkpoint.IsActivated;
        
        // SetActive is called only when the visibility actually changes, not every frame.
        if (promptUI.activeSelf != shouldShow)
        {
            promptUI.SetActive(shouldShow);
        }

        // Update text if available
        if (shouldShow && promptText != null)
        {
            promptText.text = promptMessage;
        }
    }
}
