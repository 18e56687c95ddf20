/*
 * Marks a position the player can respawn at by passing it to the player's PlayerHealth through
 * SetSpawnPosition. This happens on Start when setOnStart is set, or when a Player-tagged collider
 * enters this object's 2D trigger. Start can also ask RespawnManager to reset to its default.
 */
using UnityEngine;

/// <summary>
/// Spawn point marker for respawn system
/// Can be triggered manually or auto-trigger when player enters
/// </summary>
public class SpawnPoint : MonoBehaviour
{
    [Header("Spawn Settings")]
    [Tooltip("Auto-set this spawn point when player enters trigger")]
    public bool setOnTriggerEnter = true;
    
    [Tooltip("Set as spawn point on scene start")]
    public bool setOnStart = false;
    
    [Tooltip("Set as default checkpoint for RespawnManager")]
    public bool isDefaultCheckpoint = false;
    
    [Header("Gizmo Settings")]
    public Color gizmoColor = new Color(0, 1, 0, 0.5f);
    public float gizmoRadius = 0.5f;
    
    void Start()
    {
        // Set as default checkpoint for RespawnManager
        if (isDefaultCheckpoint && RespawnManager.Instance != null)
        {
            // The reset runs before SetAsSpawnPoint, so a point set on start is written after it.
            RespawnManager.Instance.ResetToDefault();
        }
        
        if (setOnStart)
        {
            SetAsSpawnPoint();
        }
    }
    
    void OnTriggerEnter2D(Collider2D other)
    {
        if (setOnTriggerEnter && other.CompareTag("Player"))
        {
            SetAsSpawnPoint(other.gameObject);
        }
    }
    
    void SetAsSpawnPoint(GameObject player = null)
    {
        // Calls from Start pass no player, so the first Player-tagged object is used; with none,
        // or without PlayerHealth, nothing changes.
        if (player == null)
        {
            player = GameObject.FindGameObjectWithTag("Player");
        }
        
        if (player != null)
        {
            PlayerHealth playerHealth = player.GetComponent<PlayerHealth>();
            if (playerHealth != null)
            {
                playerHealth.SetSpawnPosition(transform.position);
            }
        }
    }
    
    void OnDrawGizmos()
    {
        Gizmos.color = gizmoColor;
        Gizmos.DrawWireSphere(transform.position, gizmoRadius);
        // The fill uses 30% of the gizmo alpha, so the default 0.5 gives 0.15 and stays fainter
        // than the outline.
        Gizmos.color = new Color(gizmoColor.r, gizmoColor.g, gizmoColor.b, gizmoColor.a * 0.3f);
        Gizmos.DrawSphere(transform.position, gizmoRadius);
    }
}
