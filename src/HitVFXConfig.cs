/*
 * Serializable pairing of an effect prefab with local position, scale and rotation.
 */
using UnityEngine;

[System.Serializable]
public class HitVFXConfig
{
    public GameObject prefab;
    public Vector3 localPosition = Vector3.zero;
    public Vector3 localScale = Vector3.one;
    public Vector3 rotation = Vector3.zero;
}
