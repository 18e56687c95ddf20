using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// ปิดเสียง AudioListener ใน Intro_0 scene
/// - ปิดเสียง Audio จาก scene objects
/// - ไม่ปิดเสียง Player audio
/// </summary>
[DefaultExecutionOrder(-1000)]
public class IntroAudioMuter : MonoBehaviour
{
    /// <summary>
    /// Static, so it survives scene loads: reloading Intro_0 keeps sound until ResetForNewGame
    /// runs.
    /// </summary>
    private static bool hasPlayedIntroOnce = false;

    /// <summary>
    /// Only restores the global volume; sources stopped in Awake stay stopped.
    /// </summary>
    public static void UnregisterMuter()
    {
        AudioListener.volume = 1f;
        Debug.Log("[IntroAudioMuter] AudioListener volume restored");
    }

    public static void ResetForNewGame()
    {
        hasPlayedIntroOnce = false;
        Debug.Log("[IntroAudioMuter] Reset for new game");
    }

    public static bool HasPlayedIntro()
    {
        return hasPlayedIntroOnce;
    }

    public static void MarkIntroAsPlayed()
    {
        hasPlayedIntroOnce = true;
    }

    private bool IsPlayerAudioSource(AudioSource source)
    {
        // Check if this audio source belongs to Player
        Transform current = source.transform;
        // Walks up the parents, so any child of the Player-tagged root counts as player audio.
        while (current != null)
        {
            if (current.CompareTag("Player"))
                return true;
            current = current.parent;
        }
        return false;
    }

    /// <summary>
    /// Runs at execution order -1000 so the mute lands before other Awake or Start calls can start
    /// sounds.
    /// </summary>
    void Awake()
    {
        // เช็คว่าเป็น Intro_0 ครั้งแรก
        if (SceneManager.GetActiveScene().name == "Intro_0" && !hasPlayedIntroOnce)
        {
            hasPlayedIntroOnce = true;
            
            // ปิดเสียง AudioListener ก่อนทุก object
            AudioListener.volume = 0f;
            Debug.Log("[IntroAudioMuter] Awake: First time in Intro_0, AudioListener muted");

            // เงียบ scene objects แต่ข้าม Player audio
            AudioSource[] allAudio = Object.FindObjectsByType<AudioSource>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (AudioSource source in allAudio)
            {
                if (IsPlayerAudioSource(source))
                    Debug.Log("[IntroAudioMuter] Skipping player audio: " + source.gameObject.name);
                else
                {
                    source.Stop();
                    Debug.Log("[IntroAudioMuter] Muted and stopped: " + source.gameObject.name);
                }
            }
        }
    }
}
