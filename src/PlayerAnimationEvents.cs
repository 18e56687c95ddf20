using UnityEngine;

/// <summary>
/// Receives animation events and passes them to the audio controller; events do nothing when none
/// is found.
/// </summary>
public class PlayerAnimationEvents : MonoBehaviour
{
    private PlayerAudioController playerAudio;

    void Awake()
    {
        // Try to find audio controller - could be on parent or same object
        playerAudio = GetComponentInParent<PlayerAudioController>();
        if (playerAudio == null)
        {
            playerAudio = GetComponent<PlayerAudioController>();
        }
    }

    // Called by animation event for footsteps
    public void PlayFootstep()
    {
        if (playerAudio != null)
        {
            playerAudio.PlayFootstep();
        }
    }

    // Called by animation event for weapon swing/attack
    public void PlayWeaponSwing()
    {
        if (playerAudio != null)
        {
            playerAudio.PlayWeaponSwing();
        }
    }
}
