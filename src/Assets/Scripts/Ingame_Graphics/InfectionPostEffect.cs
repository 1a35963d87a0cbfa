/*
 * Tints the rendered image with a pulsing veins effect while eye blood is shown, and passes it
 * through unchanged otherwise. SetEyeBlood turns the effect on or off and restarts the pulse, and
 * every ingame state update turns it off.
 */
using UnityEngine;

public class InfectionPostEffect : MonoBehaviour {
    public Material effect;
    public AnimationCurve animCurve;
    public float maxValue;
    public float period;

    bool visible = false;
    float timer;
    float value;

	void Start () {
        SetEyeBlood(false);
	}

    void OnEnable() {
        GameEventManager.OnSetEyeBlood += SetEyeBlood;
        GameEventManager.OnIngameStateUpdate += IngameStateUpdate;
    }

    void OnDisable() {
        GameEventManager.OnSetEyeBlood -= SetEyeBlood;
        GameEventManager.OnIngameStateUpdate -= IngameStateUpdate;
    }

    void IngameStateUpdate() {
        SetEyeBlood(false);
    }

    void SetEyeBlood(bool visible) {
        this.visible = visible;
        timer = 0;
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination) {
        if (visible) {
            // The timer counts periods, so with period 2 a 3-second run gives 1.5 and the curve is
            // read at 0.5; period must not be zero.
            timer += Time.deltaTime / period;
            value = animCurve.Evaluate(timer % 1) * maxValue;

            effect.SetFloat("_VeinsFact", value);
            Graphics.Blit(source, destination, effect);
        } else {
            Graphics.Blit(source, destination);
        }
    }
}
