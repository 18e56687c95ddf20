using UnityEngine;

/// <summary>
/// Base of the enemy audio controllers (bush, flying). EnemyHealth leaves scripts of this type
/// enabled when the enemy dies, so their death and decay sounds keep playing.
/// </summary>
public abstract class EnemyAudioController : MonoBehaviour
{
}
