/*
 * Points the CinemachineCamera on this object at the player returned by PlayerManager, trying on
 * Start and on every enable.
 */
using UnityEngine;
using Unity.Cinemachine;

public class CinemachinePlayerFollower : MonoBehaviour
{
    private CinemachineCamera cinemachineCamera;

    void Awake()
    {
        cinemachineCamera = GetComponent<CinemachineCamera>();
    }

    void Start()
    {
        // On the first enable OnEnable runs before Start, so Start tries again in case
        // PlayerManager had no player yet.
        FindAndFollowPlayer();
    }

    void OnEnable()
    {
        // Re-find player when camera is enabled (useful for scene reloads)
        FindAndFollowPlayer();
    }

    void FindAndFollowPlayer()
    {
        if (cinemachineCamera == null)
            return;

        GameObject player = PlayerManager.GetPlayer();
        if (player != null)
        {
            cinemachineCamera.Follow = player.transform;
        }
    }
}
