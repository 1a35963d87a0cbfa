/*
 * Fades a fog overlay in and out as the player enters or leaves a spore, using coroutines that
 * move value between 0 and 1; OnRenderImage passes that value to the material.
 */
using UnityEngine;

public class InsideSporesPostEffect : MonoBehaviour {
    public Material effect;

    float value;

    void Start () {
        value = 0f;
    }

    void OnEnable() {
        GameEventManager.OnInsideSpore += InsideSpore;
    }

    void OnDisable() {
        GameEventManager.OnInsideSpore -= InsideSpore;
    }

	void InsideSpore(bool isInsideSpore) {

        if (isInsideSpore) {
            // Stopping first keeps the fade-in and the fade-out from both writing value at once,
            // and a fade-out starts from whatever value was reached.
            StopAllCoroutines();
            StartCoroutine(InsideSporeEffect());
        } else {
            StopAllCoroutines();
            StartCoroutine(EndSporeEffect());
        }

    }

    System.Collections.IEnumerator InsideSporeEffect() {

        value = 0;

        for (float t = 0; t <= 1; t += Time.deltaTime) {
            value = t;
            yield return null;
        }
        value = 1;
    }

    System.Collections.IEnumerator EndSporeEffect() {

        for (float t = 0; t <= 1; t += Time.deltaTime) {
            // Lerping toward 0 with a growing t makes value drop faster as t nears 1, so the fade
            // ends within about a second.
            value = Mathf.Lerp(value, 0, t);
            yield return null;
        }
        value = 0f;
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination) {
        if (value > 0) {
            effect.SetFloat("_FogFactor", value);

            Graphics.Blit(source, destination, effect);
        } else {
            Graphics.Blit(source, destination);
        }
    }
}
