using UnityEngine;

/// <summary>
/// Bridge between boss animation events and BossEnemyNew script.
/// Attach this to the Boss prefab root alongside the Animator.
/// </summary>
public class BossAnimationEvents : MonoBehaviour
{
    /// <summary>
    /// May be null if no BossEnemyNew is above this object; every relay then does nothing.
    /// </summary>
    private BossEnemyNew bossEnemy;

    private void Awake()
    {
        // Find BossEnemyNew on this object or parent
        bossEnemy = GetComponentInParent<BossEnemyNew>();
    }

    // Called by animation event - triggers attack particle and sound
    public void AnimEvent_ClubSwing()
    {
        if (bossEnemy != null)
        {
            bossEnemy.AnimEvent_ClubSwing();
        }
    }

    // Called by animation event - shows visual indicator
    public void AnimEvent_ClubImpact()
    {
        if (bossEnemy != null)
        {
            bossEnemy.AnimEvent_ClubImpact();
        }
    }

    // Called by animation event - spawns shockwave projectile
    public void AnimEvent_ShockwaveImpact()
    {
        if (bossEnemy != null)
        {
            bossEnemy.AnimEvent_ShockwaveImpact();
        }
    }

    // Called by animation event - shockwave swing sound and VFX
    public void AnimEvent_ShockwaveSwing()
    {
        if (bossEnemy != null)
        {
            bossEnemy.AnimEvent_ShockwaveSwing();
        }
    }

    // Called by animation event - attack windup sound
    public void AnimEvent_AttackCharge()
    {
        if (bossEnemy != null)
        {
            bossEnemy.AnimEvent_AttackCharge();
        }
    }

    // Called by animation event - enables movement again
    public void AnimEvent_AttackEnd()
    {
        if (bossEnemy != null)
        {
            bossEnemy.AnimEvent_AttackEnd();
        }
    }

    // Called by animation event - plays footstep sound when foot lands
    public void AnimEvent_Footstep()
    {
        if (bossEnemy != null)
        {
            bossEnemy.AnimEvent_Footstep();
        }
    }
}
