/*
 * Tracks whether the object holds a single key. Entering a key trigger sets the flag and destroys
 * the key. Touching a door, by trigger or by collision, destroys the door and uses up the key. The
 * flag is a bool rather than a count, so picking up two keys before any door still opens only one
 * door.
 */
using UnityEngine;

public class KeyDoorSystem : MonoBehaviour
{
    [Header("Key Settings")]
    public string keyTag = "Key";
    public string doorTag = "Door";
    public string exitTag = "Exit";
    
    [Header("Audio")]
    public AudioClip keyPickupSound;
    public AudioClip doorOpenSound;
    
    private bool hasKey = false;
    private AudioSource audioSource;
    
    void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            // An AudioSource is added when none exists, so the pickup and door sounds always have
            // a source to play through.
            audioSource = gameObject.AddComponent<AudioSource>();
        }
    }
    
    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag(keyTag))
        {
            CollectKey(collision.gameObject);
        }
        else if (collision.CompareTag(doorTag))
        {
            TryOpenDoor(collision.gameObject);
        }
        else if (collision.CompareTag(exitTag))
        {
            ReachExit();
        }
    }
    
    void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.CompareTag(doorTag))
        {
            TryOpenDoor(collision.gameObject);
        }
    }
    
    void CollectKey(GameObject key)
    {
        hasKey = true;
        
        if (keyPickupSound != null && audioSource != null)
        {
            audioSource.PlayOneShot(keyPickupSound);
        }
        
        Destroy(key);
    }
    
    void TryOpenDoor(GameObject door)
    {
        // Without a key, touching a door does nothing and the door stays in place.
        if (hasKey)
        {
            if (doorOpenSound != null && audioSource != null)
            {
                audioSource.PlayOneShot(doorOpenSound);
            }
            
            Destroy(door);
            hasKey = false;
        }
    }
    
    void ReachExit()
    {
    }
    
    public bool HasKey()
    {
        return hasKey;
    }
}
