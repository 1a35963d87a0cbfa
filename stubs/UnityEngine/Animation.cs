// Stand-in for Unity's animation components (Animator, Animation, AnimationClip; Unity engine, not available
// here): no state machine and nothing moves. An Animator keeps the parameters set on it (a trigger reads
// as a bool through GetBool) and the state last played; an Animation plays its clip for the clip's length.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
    }

    public struct AnimatorStateInfo {
        internal int hash;
        public int shortNameHash { get { return hash; } }
    }

    public class Animator : Behaviour {
        [NonSerialized] Dictionary<string, AnimatorControllerParameterType> types = new Dictionary<string, AnimatorControllerParameterType>();
        [NonSerialized] Dictionary<string, float> values = new Dictionary<string, float>();
        [NonSerialized] AnimatorStateInfo state;
        public float speed { get; set; } = 1f;

        // Unity's controller declares the parameters; here they are the ones set so far.
        public AnimatorControllerParameter[] parameters {
            get { return types.Select(p => new AnimatorControllerParameter { name = p.Key, type = p.Value }).ToArray(); }
        }
        void Set(string name, float v, AnimatorControllerParameterType t) { types[name] = t; values[name] = v; }
        float Get(string name) { return values.TryGetValue(name, out float v) ? v : 0f; }

        public void SetBool(string name, bool value) { Set(name, value ? 1 : 0, AnimatorControllerParameterType.Bool); }
        public void SetFloat(string name, float value) { Set(name, value, AnimatorControllerParameterType.Float); }
        public void SetTrigger(string name) { Set(name, 1, AnimatorControllerParameterType.Trigger); }
        public bool GetBool(string name) { return Get(name) != 0; }
        public float GetFloat(string name) { return Get(name); }

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f) { state = new AnimatorStateInfo { hash = stateNameHash }; }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return state; }

        // A stable hash of the name (Unity's is a CRC of it).
        public static int StringToHash(string name) { int h = 17; foreach (char c in name) h = h * 31 + c; return h; }
    }

    public class AnimationClip : Object {
        public float length { get; set; }   // stand-in: settable, Unity's comes from the clip's keys
    }

    public sealed class Animation : Behaviour {
        public AnimationClip clip { get; set; }
        [NonSerialized] float playedUntil = -1f;
        public bool isPlaying { get { return Time.time < playedUntil && isActiveAndEnabled; } }
        public bool Play() { if (clip == null) return false; playedUntil = Time.time + clip.length; return true; }
    }
}
