using UnityEngine;

/// <summary>
/// Anything the player's sword can hit. PlayerCombat finds it with GetComponent on the collider it
/// struck and passes the contact point and the swing's direction (up, down, or sideways).
/// </summary>
public interface IAttackable
{
    void OnAttacked(Vector2 hitPoint, Vector2 attackDirection);
}
