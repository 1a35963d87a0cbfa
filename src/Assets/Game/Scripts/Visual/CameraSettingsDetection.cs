/*
 * Checks each frame and deactivates its own object once the GameManager reports that its scenes
 * are ready.
 */
using UnityEngine;

public class CameraSettingsDetection : MonoBehaviour {
    void Start() {
    }

    void Update() {
        if(GameManager.script != null) {
            if(GameManager.script.ScenesAreReady()) {
                gameObject.SetActive(false);
            }
        }
    }
}
