/*
 * After a one-second delay, prints the global listener volume and then inspects the object tagged
 * Player. It reports that object's PlayerAudioController sources and every AudioSource beneath it.
 * Start only schedules DiagnoseAudio through Invoke, and DiagnoseAudio only reads state and writes
 * to the console.
 */
using UnityEngine;

/// <summary>
/// Diagnostic script to check audio system setup.
/// Add to any scene to see audio configuration.
/// </summary>
public class AudioDiagnostics : MonoBehaviour
{
    private void Start()
    {
        // Wait a second for Awake() to run
        Invoke(nameof(DiagnoseAudio), 1f);
    }

    /// <summary>
    /// Runs once, one second after Start. If no active object carries the Player tag at that
    /// moment, only the not-found line is printed.
    /// </summary>
    private void DiagnoseAudio()
    {
        Debug.Log("=== AUDIO DIAGNOSTICS ===");

        // Check AudioListener
        Debug.Log($"AudioListener.volume: {AudioListener.volume}");

        // Check Player
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player != null)
        {
            Debug.Log($"Player found: {player.name}");

            var audioController = player.GetComponent<PlayerAudioController>();
            if (audioController != null)
            {
                Debug.Log($"PlayerAudioController found");
                // Each field prints its GameObject name and volume, or NULL when unassigned.
                Debug.Log($"audioSource: {(audioController.audioSource != null ? audioController.audioSource.name + " (vol: " + audioController.audioSource.volume + ")" : "NULL")}");
                Debug.Log($"footstepAudioSource: {(audioController.footstepAudioSource != null ? audioController.footstepAudioSource.name + " (vol: " + audioController.footstepAudioSource.volume + ")" : "NULL")}");
            }
            else
            {
                Debug.Log($"PlayerAudioController NOT FOUND");
            }

            // List all AudioSources
            AudioSource[] sources = player.GetComponentsInChildren<AudioSource>(true);
            // Passing true to GetComponentsInChildren also counts sources on inactive children, so
            // this total can include silent ones.
            Debug.Log($"Total AudioSources in Player hierarchy: {sources.Length}");
            foreach (var src in sources)
            {
                // Mute and enabled are shown beside volume because either can silence a source
                // whose volume is above zero.
                Debug.Log($"  - {src.gameObject.name}: volume={src.volume}, mute={src.mute}, enabled={src.enabled}");
            }
        }
        else
        {
            Debug.Log("Player NOT FOUND!");
        }

        Debug.Log("=== END DIAGNOSTICS ===");
    }
}
