/*
 * Turns the camera's optimized blur on or off and sets its size in response to blur events, and
 * clears it when the player respawns.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class CamBlurHandler : MonoBehaviour {
  public BlurOptimized blurScript;

  void Awake() {
    blurScript.enabled = false;
  }

  void OnEnable() {
    GameEventManager.OnSetBlur += SetBlur;
    GameEventManager.OnRespawning += Respawning;
  }

  void OnDisable() {
    GameEventManager.OnSetBlur -= SetBlur;
    GameEventManager.OnRespawning -= Respawning;
  }

  private void SetBlur(bool enabled, float sizePercent) {
    blurScript.enabled = enabled;
    // sizePercent is scaled by 4, e.g. 0.5 gives a blur size of 2.
    blurScript.blurSize = sizePercent * 4f;
  }

  private void Respawning(Vector3 newPos) {
    SetBlur(false, 0f);
  }
}
