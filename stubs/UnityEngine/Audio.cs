// Stand-in for Unity's audio (AudioSource, AudioClip, AudioListener, UnityEngine.Audio.AudioMixer; Unity
// engine, not available here): nothing is heard. A source plays its clip for the clip's length in game time
// (scaled by pitch), then stops, or wraps when it loops; a mixer keeps its exposed parameters.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public sealed class AudioClip : Object {
        AudioClip() { }
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency == 0 ? 0f : samples / (float)frequency; } }
        // Unity's factory for a clip made in code; here it makes a silent clip of the given length.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    public sealed class AudioListener : Behaviour {
        public static float volume { get; set; } = 1f;
    }

    public sealed class AudioSource : Behaviour {
        public AudioClip clip { get; set; }
        public float volume { get { return m_volume; } set { m_volume = Mathf.Clamp01(value); } }
        float m_volume = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        [NonSerialized] float m_time;
        [NonSerialized] bool playing, paused;

        public bool isPlaying { get { return playing && !paused && isActiveAndEnabled; } }
        public float time { get { return m_time; } set { m_time = clip == null ? 0f : Mathf.Clamp(value, 0f, clip.length); } }
        public void Play() {
            if (playing) m_time = 0f;
            playing = clip != null;
            paused = false;
        }
        public void Stop() { playing = paused = false; m_time = 0f; }
        public void Pause() { paused = playing; }
        public void UnPause() { paused = false; }

        // A source switched off stops; one switched on plays if playOnAwake. Each frame a playing one moves on
        // by the scaled frame time, to the clip's end unless it loops.
        internal override void OnEngineEnable(bool on) { if (!on) Stop(); else if (playOnAwake && !playing) Play(); }

        internal override void OnEngineFrame() {
            if (!isPlaying) return;
            m_time += Time.deltaTime * pitch;
            if (m_time < clip.length) return;
            if (loop && clip.length > 0f) m_time %= clip.length; else Stop();
        }
    }
}

namespace UnityEngine.Audio {
    public class AudioMixer : Object {
        Dictionary<string, float> values = new Dictionary<string, float>();
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return values.TryGetValue(name, out value); }
    }
}
