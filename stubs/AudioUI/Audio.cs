// Stand-in for the Unity engine (not the engine): AudioSource, AudioClip, AudioListener, AudioReverbFilter, audio enums, AudioMixerGroup.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
    public enum AudioReverbPreset { Off, Generic, Cave = 9, User = 27 }

    public partial class AudioClip : Object
    {
        int lengthSamples, clipFrequency;
        AudioClip() { }
        public float length => clipFrequency > 0 ? (float)lengthSamples / clipFrequency : 0f;

        /// <summary>
        /// Channels and stream are ignored in this stub, which keeps only the sample count and
        /// frequency and no sample data; Unity's AudioClip.Create also keeps the channel count and
        /// holds the clip's samples.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, lengthSamples = lengthSamples, clipFrequency = frequency };
    }

    public partial class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public partial class AudioReverbFilter : Behaviour
    {
        public AudioReverbPreset reverbPreset { get; set; } = AudioReverbPreset.User;
        public float dryLevel { get; set; }
        public float room { get; set; } = -1000f;
        public float decayTime { get; set; } = 1f;
        public float decayHFRatio { get; set; } = 0.5f;
        public float reflectionsLevel { get; set; } = -10000f;
        public float reflectionsDelay { get; set; }
    }

    public partial class AudioSource : Behaviour
    {
        // Host part: the stand-in's output device, one record per Play/PlayOneShot; the host reads and clears it.
        public readonly record struct PlayedSound(float Time, string Source, string Clip, float Volume);
        public static readonly List<PlayedSound> Played = new List<PlayedSound>();

        public AudioClip clip { get; set; }
        public float volume { get => vol; set => vol = Mathf.Clamp01(value); }
        float vol = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool mute { get; set; }
        public float spatialBlend { get; set; }
        public int priority { get; set; } = 128;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public bool ignoreListenerPause { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        [NonSerialized] bool playing;
        [NonSerialized] float position;
        [NonSerialized] List<(AudioClip clip, float pos)> oneShots;

        public bool isPlaying => playing || (oneShots != null && oneShots.Count > 0);

        bool CanPlay()
        {
            if (isActiveAndEnabled) return true;
            Debug.LogWarning("Can not play a disabled audio source");
            return false;
        }

        /// <summary>
        /// No sound is produced here: Play only marks the source as playing, rewinds it and appends
        /// a record to Played, whereas Unity sends the clip to the audio output.
        /// </summary>
        public void Play()
        {
            if (!CanPlay() || clip == null) return;
            playing = true; position = 0f;
            Played.Add(new PlayedSound(Time.time, gameObject.name, clip.name, volume));
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) { Debug.LogError("PlayOneShot was called with a null AudioClip."); return; }
            if (!CanPlay()) return;
            (oneShots ??= new List<(AudioClip, float)>()).Add((clip, 0f));
            Played.Add(new PlayedSound(Time.time, gameObject.name, clip.name, volume * volumeScale));
        }

        public void Stop() { playing = false; position = 0f; oneShots?.Clear(); }

        // playOnAwake starts the source at once each time it becomes enabled and active; disabling stops it.
        internal override void EngineEnable() { if (playOnAwake && clip != null && isActiveAndEnabled && !playing) Play(); }
        internal override void EngineDisable() { Stop(); }

        // Audio runs on the device clock, so time scale does not slow it.
        internal override void EngineUpdate(float deltaTime)
        {
            if (!isActiveAndEnabled) return;
            if (AudioListener.pause && !ignoreListenerPause) return;
            float step = Time.unscaledDeltaTime * Math.Abs(pitch);
            if (playing && clip != null)
            {
                position += step;
                if (position >= clip.length) { if (loop && clip.length > 0f) position %= clip.length; else { playing = false; position = 0f; } }
            }
            if (oneShots != null)
            {
                for (int i = oneShots.Count - 1; i >= 0; i--)
                {
                    var s = oneShots[i];
                    if (s.pos + step >= s.clip.length) oneShots.RemoveAt(i); else oneShots[i] = (s.clip, s.pos + step);
                }
            }
        }
    }
}

namespace UnityEngine.Audio
{
    public partial class AudioMixerGroup : Object { }
}
