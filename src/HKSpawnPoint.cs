/*
 * Marks a named arrival point with a facing direction and a walk length, and draws both in the
 * editor.
 */
using UnityEngine;

public class HKSpawnPoint : MonoBehaviour
{
    [Header("Identification")]
    public string spawnName; // เช่น "FromSideA", "BossEntry"

    [Header("Entry Animation")]
    public int facingDirection = 1;      // 1 = right, -1 = left
    public float walkDistance = 2f;      // ระยะที่จะเดิน

    void OnDrawGizmos()
    {
        // Position marker
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(transform.position, 0.5f);

        // แสดงเส้นทางการเดิน
        Gizmos.color = Color.green;
        // With facingDirection -1 and walkDistance 2, the line ends 2 units to the left of the
        // marker.
        Vector3 endPoint = transform.position + (Vector3.right * facingDirection * walkDistance);
        Gizmos.DrawLine(transform.position, endPoint);
        Gizmos.DrawWireSphere(endPoint, 0.3f);
    }
}
