// Stand-in for UnityEngine.Playables (Unity engine and Timeline, not available here): nothing is animated.
// A PlayableDirector plays its asset for the asset's duration in game time, then stops and raises `stopped`.
using System;

namespace UnityEngine.Playables {
    public enum PlayState { Paused, Playing }

    public class PlayableAsset : Object {
        public virtual double duration { get; set; }   // stand-in: settable, Unity's comes from the timeline's clips
    }

    public class PlayableDirector : Behaviour {
        public PlayableAsset playableAsset { get; set; }
        public bool playOnAwake { get; set; } = true;
        [field: NonSerialized] public event Action<PlayableDirector> stopped;
        [NonSerialized] PlayState m_state;
        [NonSerialized] bool active;
        public PlayState state { get { return m_state; } }
        public double time { get; set; }
        public double duration { get { return playableAsset == null ? 0 : playableAsset.duration; } }

        public void Play(PlayableAsset asset) { playableAsset = asset; Play(); }
        public void Play() { if (playableAsset != null) { active = true; m_state = PlayState.Playing; } }
        public void Pause() { m_state = PlayState.Paused; }
        public void Resume() { if (active) m_state = PlayState.Playing; }
        public void Stop() {
            m_state = PlayState.Paused;
            time = 0;
            if (active) { active = false; stopped?.Invoke(this); }
        }

        internal override void OnEngineEnable(bool on) { if (!on) Stop(); else if (playOnAwake && !active) Play(); }

        internal override void OnEngineFrame() {
            if (m_state != PlayState.Playing) return;
            time += Time.deltaTime;
            if (time >= duration) Stop();
        }
    }
}
