// Stand-in for Unity's Post Processing Stack v1 (UnityEngine.PostProcessing, a Unity package, not available
// here): the behaviour holds its profile, the profile its effect models, which keep what is set on them.
using System;

namespace UnityEngine.PostProcessing {
    public class PostProcessingBehaviour : MonoBehaviour {
        public PostProcessingProfile profile;
    }

    public class PostProcessingProfile : Object {
        public AmbientOcclusionModel ambientOcclusion = new AmbientOcclusionModel();
        public MotionBlurModel motionBlur = new MotionBlurModel();
        public ChromaticAberrationModel chromaticAberration = new ChromaticAberrationModel();
    }

    [Serializable]
    public abstract class PostProcessingModel {
        public bool enabled;
    }

    [Serializable] public class AmbientOcclusionModel : PostProcessingModel { }
    [Serializable] public class MotionBlurModel : PostProcessingModel { }

    [Serializable]
    public class ChromaticAberrationModel : PostProcessingModel {
        [Serializable]
        public struct Settings {
            public float intensity;
        }
        public Settings settings { get; set; }
    }
}
