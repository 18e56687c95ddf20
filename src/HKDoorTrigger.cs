/*
 * Dims the screen around the nearest door trigger, and starts a scene transition when the player
 * touches one. Every trigger runs the same Update each frame. It finds the player by tag, scans
 * all triggers and stores the winner in the shared static closestTrigger. Only that winner sends
 * its position to DoorVignette, and when no trigger is in range every instance clears it. Entering
 * the collider passes targetScene and spawnPointName to HKTransitionManager.
 */
using UnityEngine;

public class HKDoorTrigger : MonoBehaviour
{
    [Header("Transition")]
    public string targetScene;      // โหลดเซ็นอะไรถ้าเดินชน
    public string spawnPointName;   // จะไปเกิดที่จุดไหน

    [Header("Vignette")]
    public float vignetteDistance = 15f; // ระยะที่จะแสดง vignette (วงกลม)

    private GameObject player;

    // ตัวแปร static สำหรับ share ข้าม room
    private static HKDoorTrigger closestTrigger = null;

    private void Update()
    {
        if (DoorVignette.Instance == null) return;

        // หา player
        if (player == null)
            player = GameObject.FindGameObjectWithTag("Player");

        if (player != null)
        {
            // หา trigger ที่ใกล้ที่สุด (ค้นหาทุก trigger ในทุก room)
            HKDoorTrigger[] allTriggers = FindObjectsByType<HKDoorTrigger>(FindObjectsSortMode.None);
            HKDoorTrigger nearest = null;
            float minDistance = float.MaxValue;

            foreach (HKDoorTrigger trigger in allTriggers)
            {
                // A trigger qualifies only if the player is within that trigger's own
                // vignetteDistance. With A at 10 units (range 15) and B at 5 units (range 4), B is
                // skipped and A wins.
                float distance = Vector2.Distance(trigger.transform.position, player.transform.position);
                // เลือก closest ที่อยู่ใน range
                if (distance < minDistance && distance <= trigger.vignetteDistance)
                {
                    minDistance = distance;
                    nearest = trigger;
                }
            }

            // A trigger that is not the winner leaves the vignette alone this frame, unless there
            // is no winner at all.
            closestTrigger = nearest;

            // ถ้า trigger นี้เป็นตัวที่ใกล้ที่สุด และ player อยู่ใน range
            if (closestTrigger == this)
            {
                float distance = Vector2.Distance(transform.position, player.transform.position);
                if (distance <= vignetteDistance)
                {
                    // Player อยู่ใน range ของ trigger นี้
                    DoorVignette.Instance.SetVignetteFromTrigger(
                        player.transform.position,
                        transform.position,
                        vignetteDistance,
                        false
                    );
                }
                else
                {
                    // Player อยู่นอก range
                    DoorVignette.Instance.ClearVignette();
                }
            }
            else if (closestTrigger == null)
            {
                // ไม่มี trigger ไหนใน range เลย
                DoorVignette.Instance.ClearVignette();
            }
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!other.CompareTag("Player")) return;

        if (HKTransitionManager.Instance != null)
        {
            HKTransitionManager.Instance.RequestTransition(targetScene, spawnPointName);
        }
    }

    // Track player ตลอดเวลาที่อยู่ใน trigger
    private void OnTriggerStay2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            // Refreshes the cached reference while the player overlaps, so Update has it without
            // searching by tag.
            player = other.gameObject;
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            DoorVignette.Instance?.ClearVignette();
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = new Color(1f, 0.5f, 0f, 0.5f);

        // Visual Trigger Box
        BoxCollider2D box = GetComponent<BoxCollider2D>();
        if (box != null)
        {
            // Drawing with the local matrix makes the cube follow the object's position, rotation
            // and scale, matching where the collider's offset and size apply. Resetting it
            // afterwards keeps the sphere below in world space.
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.DrawCube(box.offset, box.size);
            Gizmos.matrix = Matrix4x4.identity;
        }

        // Vignette range (วงกลม)
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, vignetteDistance);
    }
}
