/*
 * Opens the assigned door once the referenced enemy's OnDeath event fires, either immediately or
 * after openDelay seconds. The listener is added in Start and removed in OnDestroy, so bossHealth
 * must be set before Start runs.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Opens a door when a boss enemy is defeated.
/// Attach this to any object and reference the boss's EnemyHealth component.
/// </summary>
public class BossDefeatDoorOpener : MonoBehaviour
{
    [Header("References")]
    [Tooltip("The boss enemy's EnemyHealth component")]
    public EnemyHealth bossHealth;

    [Tooltip("The door to open when boss dies")]
    public AnimatedDoor doorToOpen;

    [Header("Settings")]
    [Tooltip("Delay before opening door after boss death")]
    public float openDelay = 1f;

    private void Start()
    {
        if (bossHealth != null)
        {
            bossHealth.OnDeath.AddListener(OnBossDefeated);
        }
    }

    private void OnDestroy()
    {
        if (bossHealth != null)
        {
            bossHealth.OnDeath.RemoveListener(OnBossDefeated);
        }
    }

    private void OnBossDefeated()
    {
        if (doorToOpen != null)
        {
            // A delay of zero or less opens the door within the death callback itself.
            if (openDelay > 0)
            {
                Invoke(nameof(OpenDoor), openDelay);
            }
            else
            {
                OpenDoor();
            }
        }
    }

    private void OpenDoor()
    {
        // Checked again because the door may be destroyed during the Invoke delay.
        if (doorToOpen != null)
        {
            doorToOpen.OpenDoor();
        }
    }
}
