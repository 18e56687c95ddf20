/*
 * Declares an empty component with no fields or behaviour of its own.
 */
using UnityEngine;
using UnityEngine.Timeline;

public class IntroSignalReceiver : MonoBehaviour
{
}
