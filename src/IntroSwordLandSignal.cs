/*
 * Adds its own signal asset type, with no members beyond SignalAsset.
 */
using UnityEngine;
using UnityEngine.Timeline;

[System.Serializable]
public class IntroSwordLandSignal : SignalAsset
{
}
