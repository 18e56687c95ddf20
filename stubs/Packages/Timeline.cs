// Stand-in for the Unity engine (not the engine): PlayableDirector, playable/timeline/signal assets (no tracks are played).
using System;

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }

    public abstract partial class PlayableAsset : ScriptableObject
    {
        public virtual double duration => 0;
    }

    public partial class PlayableDirector : Behaviour
    {
        public PlayableAsset playableAsset;
        public double time;
        public PlayState state { get; private set; } = PlayState.Paused;
        public double duration => playableAsset != null ? playableAsset.duration : 0;
        public event Action<PlayableDirector> stopped;
        bool graphBuilt;

        public void Play() { graphBuilt = true; state = PlayState.Playing; }

        public void Stop()
        {
            bool was = graphBuilt;
            graphBuilt = false;
            state = PlayState.Paused;
            time = 0;
            if (was) stopped?.Invoke(this);
        }

        // Playing advances time (game time); at the asset's duration it stops, raising stopped.
        internal override void EngineUpdate(float deltaTime)
        {
            if (!enabled || state != PlayState.Playing) return;
            time += Time.deltaTime;
            if (time >= duration) Stop();
        }
    }
}

namespace UnityEngine.Timeline
{
    public partial class TimelineAsset : UnityEngine.Playables.PlayableAsset
    {
        // The stand-in has no tracks, so the timeline lasts its fixedDuration (set by the host).
        public double fixedDuration;
        public override double duration => fixedDuration;
    }

    public partial class SignalAsset : ScriptableObject { }
}
