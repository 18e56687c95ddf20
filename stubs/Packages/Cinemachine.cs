// Stand-in for the Unity engine (not the engine): Cinemachine camera and position composer (follow, no damping).
using UnityEngine;

namespace Unity.Cinemachine
{
    public partial class CinemachineCamera : MonoBehaviour
    {
        public Transform Follow;

        bool IsLive => enabled && gameObject.activeInHierarchy && Follow != null;

        // After LateUpdate: a live camera places itself and Camera.main at Follow + the composer's
        // TargetOffset, each keeping its own z.
        internal override void EngineLateUpdate()
        {
            if (!IsLive) return;
            var composer = GetComponent<CinemachinePositionComposer>();
            Vector3 p = Follow.position;
            if (composer != null && composer.enabled) p += composer.TargetOffset;
            transform.position = new Vector3(p.x, p.y, transform.position.z);
            Camera cam = Camera.main;
            if (cam == null) return;
            cam.transform.position = new Vector3(p.x, p.y, cam.transform.position.z);
            cam.transform.rotation = transform.rotation;
        }
    }

    public partial class CinemachinePositionComposer : MonoBehaviour
    {
        public Vector3 TargetOffset;
    }
}
