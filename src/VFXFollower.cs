/*
 * Keeps an effect attached to a target transform each frame and turns it to face away from the
 * main camera. Initialize supplies the target, the offset, an extra rotation and a mirror flag.
 * LateUpdate then positions the effect after the target has moved that frame.
 */
using UnityEngine;

public class VFXFollower : MonoBehaviour
{
    private Transform target;
    private Vector3 offset;
    private Vector3 rotationEuler;
    private Camera mainCamera;
    private bool flipX;

    /// <summary>
    /// Call this before the first frame; until target and camera are set, LateUpdate does nothing.
    /// </summary>
    public void Initialize(Transform playerTransform, Vector3 worldOffset, Quaternion rotation, bool shouldFlipX)
    {
        target = playerTransform;
        offset = worldOffset;
        rotationEuler = rotation.eulerAngles;
        mainCamera = Camera.main;
        flipX = shouldFlipX;
    }

    void LateUpdate()
    {
        if (target != null && mainCamera != null)
        {
            // Calculate camera-relative offset
            Vector3 cameraRight = mainCamera.transform.right;
            Vector3 cameraUp = mainCamera.transform.up;
            
            // Only use horizontal components of camera direction
            cameraRight.y = 0;
            // With y removed, the right vector stays horizontal, so a tilted camera does not lift
            // the effect sideways.
            cameraRight.Normalize();
            cameraUp = Vector3.up; // Always use world up for vertical offset

            // Calculate final position using camera-relative directions
            Vector3 transformedOffset = (cameraRight * offset.x) + (cameraUp * offset.y) + (Vector3.forward * offset.z);
            transform.position = target.position + transformedOffset;
            
            // Calculate camera facing rotation
            Quaternion cameraRotation = Quaternion.LookRotation(-(mainCamera.transform.position - transform.position), Vector3.up);
            
            // Apply custom rotation
            Vector3 modifiedRotation = rotationEuler;
            Vector3 scale = Vector3.one;
            
            // Mirroring needs both steps: x scale -1 flips the visual, and negating z keeps the
            // tilt matching the mirrored side.
            if (flipX)
            {
                scale.x = -1;
                modifiedRotation.z = -modifiedRotation.z;
            }
            
            Quaternion desiredRotation = cameraRotation * Quaternion.Euler(modifiedRotation);
            transform.rotation = desiredRotation;
            // Scale is reset to ±1 every frame, so any other scale on this object is overwritten.
            transform.localScale = scale;
        }
    }
}
