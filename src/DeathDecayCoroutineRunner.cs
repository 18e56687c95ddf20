/*
 * Waits a delay, plays a clip on a looping AudioSource for a set duration, then destroys that
 * source's GameObject. The steps run as a coroutine on this component, so disabling or destroying
 * its GameObject first halts them.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;

/// <summary>
/// Simple MonoBehaviour to run the death decay coroutine for BossAudioController.
/// BossAudioController adds it to the decay sound's own GameObject.
/// </summary>
public class DeathDecayCoroutineRunner : MonoBehaviour
{
    public void StartDecaySound(AudioSource audioSource, AudioClip clip, float delay, float duration, float volume, float pitch)
    {
        StartCoroutine(PlayDecayCoroutine(audioSource, clip, delay, duration, volume, pitch));
    }

    private IEnumerator PlayDecayCoroutine(AudioSource audioSource, AudioClip clip, float delay, float duration, float volume, float pitch)
    {
        yield return new WaitForSeconds(delay);
        if (audioSource != null && clip != null)
        {
            if (audioSource.transform.parent != null)
            {
                // Unparenting keeps the source at its world position and unaffected by a parent
                // destroyed during playback.
                audioSource.transform.SetParent(null);
            }
            audioSource.clip = clip;
            audioSource.pitch = pitch;
            audioSource.volume = volume;
            audioSource.loop = true;
            audioSource.Play();
            yield return new WaitForSeconds(duration);
            // The source may have been destroyed during the wait, so it is checked again.
            if (audioSource != null && audioSource.isPlaying)
            {
                audioSource.Stop();
            }
            if (audioSource != null && audioSource.gameObject != null)
            {
                Destroy(audioSource.gameObject);
            }
        }
    }
}
