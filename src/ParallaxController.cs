/*
 * Configures ParallaxLayer components once at Start, after resolving which camera they should
 * follow. It takes one of two paths: it adds a layer to each child that lacks one, with strength
 * derived from the child's index, or it applies the entries of the inspector-filled layers array.
 * Both paths disable vertical parallax and turn on smoothing at speed 8.
 */
using UnityEngine;

public class ParallaxController : MonoBehaviour
{
    [System.Serializable]
    public class ParallaxLayerData
    {
        public string layerName;
        public GameObject layerObject;
        /// <summary>
        /// The slider limits authored values to 0–1, and SetupManualLayers copies them unchanged
        /// into parallaxEffectX.
        /// </summary>
        [Range(0f, 1f)]
        public float parallaxStrength = 0.5f;
        public bool loopHorizontally;
    }

    [Header("Auto Setup")]
    [Tooltip("Automatically find and setup child GameObjects as parallax layers (NOT RECOMMENDED - use Tools/Setup Parallax Layers instead)")]
    public bool autoSetupChildren = false;

    [Header("Manual Layers")]
    public ParallaxLayerData[] layers;

    [Header("Settings")]
    [Tooltip("Camera to track (uses main camera if null)")]
    public Transform trackedCamera;

    void Start()
    {
        // This runs before either setup path, so every configured layer receives the resolved
        // camera.
        if (trackedCamera == null)
        {
            trackedCamera = Camera.main.transform;
        }

        if (autoSetupChildren)
        {
            AutoSetupLayers();
        }
        else
        {
            SetupManualLayers();
        }
    }

    void AutoSetupLayers()
    {
        int childCount = transform.childCount;
        
        for (int i = 0; i < childCount; i++)
        {
            Transform child = transform.GetChild(i);
            
            // Check if already has ParallaxLayer
            if (child.GetComponent<ParallaxLayer>() != null)
                continue;

            // Add ParallaxLayer component
            ParallaxLayer parallaxLayer = child.gameObject.AddComponent<ParallaxLayer>();
            parallaxLayer.customCamera = trackedCamera;
            
            // Calculate parallax strength based on layer depth
            // Assuming layers are ordered from back to front
            float strength = (float)i / Mathf.Max(1, childCount - 1);
            // With five children, index 2 gives 2/4 = 0.5, so 0.4; the first child gets 0 and the
            // last 0.8. Mathf.Max keeps a single child from dividing by zero.
            parallaxLayer.parallaxEffectX = strength * 0.8f; // Max 0.8
            parallaxLayer.parallaxEffectY = 0f; // No vertical parallax
            parallaxLayer.smoothing = true;
            parallaxLayer.smoothSpeed = 8f;
            
            Debug.Log($"Auto-setup parallax for '{child.name}' with strength {parallaxLayer.parallaxEffectX:F2}");
        }
    }

    void SetupManualLayers()
    {
        foreach (var layerData in layers)
        {
            if (layerData.layerObject == null) continue;

            // Unlike the auto path, an existing component is reused and its settings overwritten.
            ParallaxLayer parallaxLayer = layerData.layerObject.GetComponent<ParallaxLayer>();
            if (parallaxLayer == null)
            {
                parallaxLayer = layerData.layerObject.AddComponent<ParallaxLayer>();
            }

            parallaxLayer.customCamera = trackedCamera;
            parallaxLayer.parallaxEffectX = layerData.parallaxStrength;
            parallaxLayer.parallaxEffectY = 0f;
            parallaxLayer.loopHorizontally = layerData.loopHorizontally;
            parallaxLayer.smoothing = true;
            parallaxLayer.smoothSpeed = 8f;
        }
    }
}
