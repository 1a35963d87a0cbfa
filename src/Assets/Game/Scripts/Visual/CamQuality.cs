/*
 * Applies the quality settings to this camera: ambient occlusion, motion blur, sun shafts and
 * per-layer view distance. It runs once in Awake and again on each quality update event.
 */
using UnityEngine;
using UnityEngine.PostProcessing;

public class CamQuality : MonoBehaviour {
    public UnityStandardAssets.ImageEffects.SunShafts sunshaftEffect;
    public PostProcessingProfile highPostProcessing;
    public bool setAmbientOcclusion = false;
    public bool setMotionBlur = false;

    void Awake() {
        UpdateQuality();
    }

    void OnEnable() {
        GameEventManager.OnQualityUpdate += UpdateQuality;
    }

    void OnDisable() {
        GameEventManager.OnQualityUpdate -= UpdateQuality;
    }

    void UpdateQuality() {
        // Returns without changes if the quality handler does not exist yet, so only a later
        // quality event can apply settings.
        if(QualityHandler.script == null) return;

        if(setAmbientOcclusion) {
          // Writes to the shared post-processing profile asset, which affects every camera that
          // uses it.
          highPostProcessing.ambientOcclusion.enabled = (QualityHandler.script.GetSsao() == QualityHandler.SwitchType.ON);
        }

        if(setMotionBlur) {
            highPostProcessing.motionBlur.enabled = (QualityHandler.script.GetMotionBlur() == QualityHandler.SwitchType.ON);
        }

        if(sunshaftEffect != null) {
            sunshaftEffect.enabled = (QualityHandler.script.GetSunshaft() == QualityHandler.SwitchType.ON);
        }

        // Scales view distances: HIGH 1, MEDIUM 0.8, LOW 0.6.
        float distanceFactor = 1f;
        switch(QualityHandler.script.GetViewDist()) {
            case QualityHandler.ElmtType2.HIGH: distanceFactor = 1f; break;
            case QualityHandler.ElmtType2.MEDIUM: distanceFactor = 0.8f; break;
            case QualityHandler.ElmtType2.LOW: distanceFactor = 0.6f; break;
        }

        Camera thisCamera = GetComponent<Camera>();

        // set 3d View Distance
        float[] distances = new float[32];
        for(int a = 0; a < 32; a++) {
            // Grass culls at 200 × factor, e.g. 120 on LOW. Other layers cull at 450 × factor,
            // e.g. 270 on LOW. Background keeps 0, which Unity treats as the camera's far plane.
            if(a == LayerMask.NameToLayer("Grass")) distances[a] = 200 * distanceFactor;
            else if(a != LayerMask.NameToLayer("Background")) distances[a] = 450 * distanceFactor;
        }

        // Gives grass shaders the same distance as the Grass layer culling.
        Shader.SetGlobalFloat("_GrassDistanceVisible", 200 * distanceFactor);
        thisCamera.layerCullDistances = distances;
    }
}
