using UnityEngine;

/// <summary>
/// Converts Unity Respawn Point to Hollow Knight Spawn Point format
/// Attach this to any GameObject to make it a spawn point
/// </summary>
public class SpawnPointConverter : MonoBehaviour
{
    [Header("HK Spawn Point Settings")]
    [Tooltip("Name for the HKSpawnPoint")]
    public string hkSpawnName = "StartingPoint";
    
    /// <summary>
    /// Expected values are -1 for left and 1 for right; other values are passed through without a
    /// check.
    /// </summary>
    [Tooltip("Facing direction for spawn (-1 for left, 1 for right)")]
    public int facingDirection = 1;
    
    [Tooltip("Walk distance after spawn")]
    public float walkDistance = 0f;
    
    void Awake()
    {
        // Add HKSpawnPoint component if it doesn't exist
        if (GetComponent<HKSpawnPoint>() == null)
        {
            HKSpawnPoint spawn = gameObject.AddComponent<HKSpawnPoint>();
            spawn.spawnName = hkSpawnName;
            spawn.facingDirection = facingDirection;
            spawn.walkDistance = walkDistance;
        }
    }
}
