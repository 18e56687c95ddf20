using UnityEngine;

/// <summary>
/// Moves this object with part of the camera's motion so the layer appears at depth, and
/// optionally keeps three copies side by side so the layer never shows a gap.
/// </summary>
public class ParallaxLayer : MonoBehaviour
{
    [Header("Parallax Settings")]
    [Tooltip("How much this layer moves relative to camera (0 = static, 1 = moves with camera)")]
    [Range(0f, 1f)]
    public float parallaxEffectX = 0.5f;
    
    [Tooltip("Vertical parallax effect (usually 0 or very small)")]
    [Range(0f, 1f)]
    public float parallaxEffectY = 0f;
    
    [Header("Horizontal Looping")]
    [Tooltip("Enable infinite horizontal scrolling")]
    public bool loopHorizontally = false;
    
    [Tooltip("Width of sprite for looping (auto-detected if 0)")]
    public float spriteWidth = 0f;
    
    [Header("Advanced")]
    [Tooltip("Smooth the parallax movement")]
    public bool smoothing = true;
    
    [Tooltip("Smoothing speed")]
    public float smoothSpeed = 5f;
    
    [Tooltip("Compensate for perspective camera vertical distortion")]
    public bool compensatePerspective = true;
    
    [Tooltip("Custom camera to follow (uses main camera if null)")]
    public Transform customCamera;
    
    private Transform cameraTransform;
    private Camera cameraComponent;
    private Vector3 lastCameraPosition;
    private Vector3 targetPosition;
    private SpriteRenderer spriteRenderer;
    private Transform[] childSprites;
    
    void Start()
    {
        // Camera.main is read only once here, so a camera created or retagged later is not picked
        // up.
        cameraTransform = customCamera != null ? customCamera : Camera.main.transform;
        cameraComponent = cameraTransform.GetComponent<Camera>();
        lastCameraPosition = cameraTransform.position;
        targetPosition = transform.position;
        
        spriteRenderer = GetComponent<SpriteRenderer>();
        
        if (loopHorizontally)
        {
            SetupInfiniteScrolling();
        }
    }
    
    void SetupInfiniteScrolling()
    {
        // Auto-detect sprite width if not set
        if (spriteWidth == 0 && spriteRenderer != null)
        {
            // Bounds are world-space, so the width already includes this object's scale; an
            // explicit width must be in world units too.
            spriteWidth = spriteRenderer.bounds.size.x;
        }
        
        // Create two duplicate sprites for looping
        childSprites = new Transform[3];
        childSprites[0] = transform; // Original
        
        // Create left duplicate
        if (spriteRenderer != null)
        {
            GameObject leftDuplicate = new GameObject(gameObject.name + "_Left");
            // Duplicates are siblings, not children, so moving this object does not carry them;
            // their positions are reset every frame instead.
            leftDuplicate.transform.SetParent(transform.parent);
            leftDuplicate.transform.localScale = transform.localScale;
            leftDuplicate.transform.position = transform.position + Vector3.left * spriteWidth;
            SpriteRenderer leftRenderer = leftDuplicate.AddComponent<SpriteRenderer>();
            leftRenderer.sprite = spriteRenderer.sprite;
            leftRenderer.sortingLayerName = spriteRenderer.sortingLayerName;
            leftRenderer.sortingOrder = spriteRenderer.sortingOrder;
            leftRenderer.color = spriteRenderer.color;
            // Reading material here gives each duplicate this renderer's instance material, so
            // later edits to one are not shared.
            leftRenderer.material = spriteRenderer.material;
            
            // Create right duplicate
            GameObject rightDuplicate = new GameObject(gameObject.name + "_Right");
            rightDuplicate.transform.SetParent(transform.parent);
            rightDuplicate.transform.localScale = transform.localScale;
            rightDuplicate.transform.position = transform.position + Vector3.right * spriteWidth;
            SpriteRenderer rightRenderer = rightDuplicate.AddComponent<SpriteRenderer>();
            rightRenderer.sprite = spriteRenderer.sprite;
            rightRenderer.sortingLayerName = spriteRenderer.sortingLayerName;
            rightRenderer.sortingOrder = spriteRenderer.sortingOrder;
            rightRenderer.color = spriteRenderer.color;
            rightRenderer.material = spriteRenderer.material;
            
            childSprites[1] = leftDuplicate.transform;
            childSprites[2] = rightDuplicate.transform;
        }
    }
    
    void LateUpdate()
    {
        if (cameraTransform == null) return;
        
        // The delta is taken between frames, so a camera teleport shifts the layer by the full
        // jump unless ResetPosition is called first.
        Vector3 deltaCameraPosition = cameraTransform.position - lastCameraPosition;
        
        // Apply different parallax multipliers for X and Y
        float effectiveParallaxY = parallaxEffectY;
        
        // Compensate for perspective cameras (they have vertical distortion)
        if (compensatePerspective && cameraComponent != null && !cameraComponent.orthographic)
        {
            // On a perspective camera the vertical setting is ignored and the horizontal factor is
            // used for both axes.
            effectiveParallaxY = parallaxEffectX; // Match horizontal speed for consistent motion
        }
        
        // A factor of 0 leaves the layer fixed in world space, and a factor of 1 adds the full
        // camera delta. Example: camera moves +2 on x with factor 0.25, layer target moves +0.5.
        Vector3 parallaxMovement = new Vector3(
            deltaCameraPosition.x * parallaxEffectX,
            deltaCameraPosition.y * effectiveParallaxY,
            0f
        );
        
        targetPosition += parallaxMovement;
        
        if (smoothing)
        {
            // Lerp by speed times frame time: at 5 and 0.02 s the layer closes 10% of the gap per
            // frame, so it trails the target.
            transform.position = Vector3.Lerp(transform.position, targetPosition, smoothSpeed * Time.deltaTime);
        }
        else
        {
            transform.position = targetPosition;
        }
        
        // Update infinite scrolling if enabled
        if (loopHorizontally && childSprites != null)
        {
            UpdateInfiniteScrolling();
        }
        
        lastCameraPosition = cameraTransform.position;
    }
    
    void UpdateInfiniteScrolling()
    {
        float cameraX = cameraTransform.position.x;
        float mainX = transform.position.x;
        
        // Check if we need to reposition sprites
        if (Mathf.Abs(mainX - cameraX) > spriteWidth)
        {
            // Reposition based on camera direction
            float direction = Mathf.Sign(mainX - cameraX);
            Vector3 newPos = transform.position;
            // Moves the original one width towards the camera, so the tiles keep their pattern and
            // the camera stays over one of them.
            newPos.x -= direction * spriteWidth;
            transform.position = newPos;
            // The target is overwritten too, otherwise smoothing would pull the layer back across
            // the jump.
            targetPosition = newPos;
        }
        
        // Update child sprites positions
        if (childSprites[1] != null)
        {
            childSprites[1].position = new Vector3(
                transform.position.x - spriteWidth,
                transform.position.y,
                transform.position.z
            );
        }
        
        if (childSprites[2] != null)
        {
            childSprites[2].position = new Vector3(
                transform.position.x + spriteWidth,
                transform.position.y,
                transform.position.z
            );
        }
    }
    
    /// <summary>
    /// Call after teleporting the camera or moving the layer by hand so the next frame's delta
    /// starts from here.
    /// </summary>
    public void ResetPosition()
    {
        if (cameraTransform != null)
        {
            lastCameraPosition = cameraTransform.position;
            targetPosition = transform.position;
        }
    }
}
