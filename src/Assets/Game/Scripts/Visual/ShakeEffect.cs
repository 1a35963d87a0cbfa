/*
 * Shakes the main camera through MainCameraSystem's shake offsets. The strength is the larger of a
 * speed-based factor and a continuous factor. The continuous factor fades in, with an earthquake
 * sound, while the game is in one of the listed states, and fades out otherwise. The Shake
 * coroutine runs for the object's lifetime and sets new random offsets every 0.02 s.
 */
using UnityEngine;
using System.Collections;

public class ShakeEffect : MonoBehaviour {
  public Rigidbody playerRigidbody;
  public IngameState.State[] stateConditions;
  public Transform handCamera;

  private Vector3 offset;
  private Quaternion rotOffset;
  private float continuousShakeFactor;
  private AudioPty audioPty;
  private Coroutine fade;

  void Start() {
    continuousShakeFactor = 0f;
    StartCoroutine(Shake());
  }

  void OnEnable() {
    GameEventManager.OnIngameStateUpdate += IngameStateUpdate;
    IngameStateUpdate();
  }

  void OnDisable() {
    GameEventManager.OnIngameStateUpdate -= IngameStateUpdate;
  }

  /// <summary>
  /// A matching state restarts the fade-in. Otherwise a fade-out starts only if some continuous
  /// shake remains.
  /// </summary>
  void IngameStateUpdate() {
    for(int f = 0; f < stateConditions.Length; f++) {
      if(IngameStateManager.script.GetStateName() == stateConditions[f]) {
        if(fade != null) StopCoroutine(fade);
        fade = StartCoroutine(ShakeFadeIn());
        return;
      }
    }
    
    if(continuousShakeFactor > 0f) {
      StopCoroutine(fade);
      fade = StartCoroutine(ShakeFadeOut());
    }
  }

  private IEnumerator ShakeFadeIn() {
    audioPty = GameEventManager.CallPlayAudio("earthquake", Vector3.zero);
    if(audioPty != null) {
      audioPty.FadeIn(1f);
    }

    // Ramps the continuous factor from 0 toward 1 over about one second.
    for(float t = 0f; t < 1f; t += Time.deltaTime) {
      continuousShakeFactor = t;
      yield return null;
    }
  }

  private IEnumerator ShakeFadeOut() {
    if(audioPty != null) {
      audioPty.FadeOut(1f);
    }

    for(float t = 0f; t < 1f; t += Time.deltaTime) {
      continuousShakeFactor = 1f - t;
      yield return null;
    }
    // Set to exactly 0, since the loop ends with the factor just above 0.
    continuousShakeFactor = 0f;
  }

  private IEnumerator Shake() {
    float shakeFactor = 0f;
    float speedFactor = 0f;

    for(; ; ) {
      // No speed shake at speed 17 or below, and the maximum of 0.6 is reached at 97, e.g. speed
      // 57 gives 0.3.
      speedFactor = Mathf.Clamp01((playerRigidbody.velocity.magnitude - 17) / 80) * 0.6f;
      shakeFactor = Mathf.Max(continuousShakeFactor, speedFactor);
      
      // At factor 1 the position moves up to ±0.15 units on x and y, and the rotation up to ±0.5
      // degrees, with new values each tick.
      offset = new Vector3(Random.value - 0.5f, Random.value - 0.5f, 0f) * 0.3f * shakeFactor;
      rotOffset = Quaternion.Euler(new Vector3(Random.value - 0.5f, Random.value - 0.5f, 0f) * 1f * shakeFactor);

      GetComponent<MainCameraSystem>().SetShakeOffset(offset);
      GetComponent<MainCameraSystem>().SetRotShakeOffset(rotOffset);

      // Fixed 0.02 s ticks keep the shake rate the same at any frame rate.
      yield return new WaitForSeconds(0.02f);
    }
  }
}
