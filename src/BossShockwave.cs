/*
 * Runs the travelling shockwave the boss spawns. Initialize mirrors it and switches on its
 * animator. A trigger on itself or a child forwards hits to OnHitboxTrigger, which damages the
 * player once or destroys the shockwave on ground or wall layers. An animation event can also
 * destroy it.
 */
using UnityEngine;

public class BossShockwave : MonoBehaviour
{
    [Header("Collider Setup")]
    [Tooltip("Optional child GameObject with collider. If set, this child's position can be animated independently.")]
    public Transform hitboxTransform;
    
    private BoxCollider2D boxCollider;
    /// <summary>
    /// Set on the first player contact even when the player is invincible, so each shockwave gets
    /// one chance to deal damage.
    /// </summary>
    private bool hasHitPlayer = false;
    
    void Start()
    {
        // Get collider from child if specified, otherwise from self
        if (hitboxTransform != null)
        {
            boxCollider = hitboxTransform.GetComponent<BoxCollider2D>();
        }
        
        // Falls back to a collider on this object when no child is set or the child has none.
        if (boxCollider == null)
        {
            boxCollider = GetComponent<BoxCollider2D>();
        }
    }
    
    public void Initialize(int moveDirection)
    {
        Vector3 scale = transform.localScale;
        // The sign of the x scale follows the direction and the size is kept. Example: a scale of
        // -2 with direction 1 becomes 2.
        scale.x = Mathf.Abs(scale.x) * moveDirection;
        transform.localScale = scale;
        
        Animator animator = GetComponent<Animator>();
        if (animator != null)
        {
            animator.enabled = true;
        }
    }
    
    public void AnimEvent_DestroyShockwave()
    {
        Destroy(gameObject);
    }
    
    [Header("Damage")]
    [Tooltip("Damage dealt to player")]
    public int damage = 1;
    
    [Header("Collision Destroy")]
    [Tooltip("Destroy on hitting ground/walls")]
    public bool destroyOnWalls = true;
    
    [Header("Debug")]
    [Tooltip("Show collider bounds in play mode")]
    public bool showDebugCollider = true;
    
    public void OnHitboxTrigger(Collider2D collision)
    {
        // The player check comes first, so a Player-tagged collider never destroys the shockwave,
        // even when it sits on a Ground or Wall layer.
        if (collision.CompareTag("Player") && !hasHitPlayer)
        {
            hasHitPlayer = true;
            PlayerHealth playerHealth = collision.GetComponent<PlayerHealth>();
            if (playerHealth != null && !playerHealth.IsInvincible)
            {
                playerHealth.TakeDamage(damage, transform.position);
                playerHealth.StartInvincibility();
            }
        }
        else if (destroyOnWalls && (collision.gameObject.layer == LayerMask.NameToLayer("Ground") || 
                                   collision.gameObject.layer == LayerMask.NameToLayer("Wall")))
        {
            Destroy(gameObject);
        }
    }
    
    void OnTriggerEnter2D(Collider2D collision)
    {
        OnHitboxTrigger(collision);
    }
    
    void OnDrawGizmos()
    {
        if (!showDebugCollider)
        {
            return;
        }
        
        BoxCollider2D collider = boxCollider;
        if (collider == null && hitboxTransform != null)
        {
            collider = hitboxTransform.GetComponent<BoxCollider2D>();
        }
        if (collider == null)
        {
            collider = GetComponent<BoxCollider2D>();
        }
        
        if (collider == null)
            return;
        
        Gizmos.color = Color.red;
        
        Transform colliderTransform = collider.transform;
        Vector2 offset = colliderTransform.TransformPoint(collider.offset) - colliderTransform.position;
        Vector2 worldCenter = (Vector2)colliderTransform.position + offset;
        // The size uses absolute lossy scale, so a shockwave mirrored by Initialize still draws
        // with a positive size. Rotation is ignored.
        Vector2 size = new Vector2(
            collider.size.x * Mathf.Abs(colliderTransform.lossyScale.x),
            collider.size.y * Mathf.Abs(colliderTransform.lossyScale.y)
        );
        
        Gizmos.DrawWireCube(worldCenter, size);
    }
}
