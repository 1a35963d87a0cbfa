// Stand-in for Unity's Standard Assets image effects (UnityStandardAssets.ImageEffects, not available
// here): plain behaviours that keep their settings; nothing is drawn.
namespace UnityStandardAssets.ImageEffects {
    public class BlurOptimized : UnityEngine.MonoBehaviour {
        public float blurSize = 3f;
    }

    public class SunShafts : UnityEngine.MonoBehaviour { }
}
