/*
 * Fades a prompt canvas in and out according to the player's distance from a Checkpoint, and fades
 * it out for good once that checkpoint is activated. Each frame Update eases currentAlpha toward a
 * target alpha and writes it to a CanvasGroup, which Start adds if missing. For world-space
 * canvases, Update also holds the canvas above the checkpoint.
 */
using UnityEngine;
using TMPro;

public class CheckpointPromptUI : MonoBehaviour
{
    [Header("References")]
    [Tooltip("The checkpoint this prompt is for")]
    public Checkpoint checkpoint;
    
    [Tooltip("Canvas for the W prompt")]
    public Canvas promptCanvas;
    
    [Tooltip("Text component showing W")]
    public TextMeshProUGUI promptText;
    
    [Header("Settings")]
    [Tooltip("Height above checkpoint to show prompt")]
    public float heightAboveCheckpoint = 2f;
    
    [Tooltip("Distance at which W starts to fade in")]
    public float visualRadius = 5f;
    
    /// <summary>
    /// Between this radius and visualRadius the target alpha rises linearly; inside it the target
    /// is 1.
    /// </summary>
    [Tooltip("Distance at which W is fully visible (should be <= visualRadius)")]
    public float fullVisibilityRadius = 2f;
    
    [Tooltip("Fade speed")]
    public float fadeSpeed = 5f;
    
    private CanvasGroup canvasGroup;
    private float currentAlpha = 0f;
    private Transform playerTransform;

    void Start()
    {
        if (checkpoint == null)
        {
            // GetComponentInParent also checks this object itself before walking up the hierarchy.
            checkpoint = GetComponentInParent<Checkpoint>();
        }
        
        if (promptCanvas != null)
        {
            canvasGroup = promptCanvas.GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                canvasGroup = promptCanvas.gameObject.AddComponent<CanvasGroup>();
            }
            
            canvasGroup.alpha = 0f;
            currentAlpha = 0f;
        }
    }

    void Update()
    {
        if (checkpoint == null || promptCanvas == null)
            return;
        
        // Hide if checkpoint is already activated
        if (checkpoint.IsActivated)
        {
            // Each frame closes fadeSpeed * deltaTime of the remaining gap; at fadeSpeed 5 and 60
            // fps that is about 8% per frame. The canvas is not repositioned in this branch.
            currentAlpha = Mathf.Lerp(currentAlpha, 0f, Time.deltaTime * fadeSpeed);
            if (canvasGroup != null)
            {
                canvasGroup.alpha = currentAlpha;
            }
            return;
        }
        
        // Find player if not found yet
        if (playerTransform == null)
        {
            // Uses the checkpoint's tag so the prompt and the checkpoint find the same player.
            GameObject playerObj = GameObject.FindGameObjectWithTag(checkpoint.playerTag);
            if (playerObj != null)
            {
                playerTransform = playerObj.transform;
            }
        }
        
        // Fade based on distance to player
        float targetAlpha = 0f;
        if (playerTransform != null)
        {
            float distance = Vector2.Distance(checkpoint.transform.position, playerTransform.position);
            if (distance <= fullVisibilityRadius)
            {
                targetAlpha = 1f;
            }
            else if (distance <= visualRadius)
            {
                float fadeRange = visualRadius - fullVisibilityRadius;
                // With visualRadius 5 and fullVisibilityRadius 2, a distance of 3.5 gives (5 -
                // 3.5) / 3 = 0.5. When the radii are equal, the branch above catches every
                // distance this one would.
                targetAlpha = Mathf.Clamp01((visualRadius - distance) / fadeRange);
            }
            else
            {
                targetAlpha = 0f;
            }
        }
        
        currentAlpha = Mathf.Lerp(currentAlpha, targetAlpha, Time.deltaTime * fadeSpeed);
        if (canvasGroup != null)
        {
            canvasGroup.alpha = currentAlpha;
        }
        
        // Position above checkpoint
        if (promptCanvas.renderMode == RenderMode.WorldSpace)
        {
            Vector3 pos = checkpoint.transform.position;
            pos.y += heightAboveCheckpoint;
            promptCanvas.transform.position = pos;
        }
    }
}
