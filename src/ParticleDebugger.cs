/*
 * Caches this object's particle system at start; the per-frame update does nothing.
 */
using UnityEngine;

public class ParticleDebugger : MonoBehaviour {
    ParticleSystem ps;
    float lastLogTime;

    void Start() {
        ps = GetComponent<ParticleSystem>();
    }

    void Update() {
    }
}
