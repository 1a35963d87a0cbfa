/*
 * Spins the element clockwise at 180 degrees per second of game time.
 */
using UnityEngine;

public class UI_LoadingLoopRot : MonoBehaviour {

	void Start () {
        
	}

    private void Update() {
        GetComponent<RectTransform>().localRotation = Quaternion.Euler(new Vector3(0, 0, -Time.time * 180));
    }
}
