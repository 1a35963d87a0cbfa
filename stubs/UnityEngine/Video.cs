// Stand-in for UnityEngine.Video (Unity engine, not available here): nothing is shown. A VideoPlayer plays
// its clip for the clip's length in game time, stops at its end and raises loopPointReached.
using System;

namespace UnityEngine.Video {
    public sealed class VideoClip : Object {
        public double length { get; set; }   // stand-in: settable, Unity reads it from the file
    }

    public sealed class VideoPlayer : Behaviour {
        public delegate void EventHandler(VideoPlayer source);
        public VideoClip clip { get; set; }
        public bool playOnAwake { get; set; } = true;
        [field: NonSerialized] public event EventHandler loopPointReached;
        [NonSerialized] bool playing;
        [NonSerialized] double m_time;

        public bool isPlaying { get { return playing && isActiveAndEnabled; } }
        public double time { get { return m_time; } set { m_time = value; } }
        public void Play() { playing = clip != null; }
        public void Stop() { playing = false; m_time = 0; }

        internal override void OnEngineEnable(bool on) { if (!on) Stop(); else if (playOnAwake && !playing) Play(); }

        internal override void OnEngineFrame() {
            if (!playing) return;
            m_time += Time.deltaTime;
            if (m_time < clip.length) return;
            Stop();
            loopPointReached?.Invoke(this);
        }
    }
}
