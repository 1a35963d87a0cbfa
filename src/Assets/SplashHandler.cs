/*
 * Scales a splash's volume and particle size between 30% and 100% of their Awake values according
 * to a 0–1 power.
 */
using UnityEngine;

public class SplashHandler : MonoBehaviour {

    public AudioSource soundFx;
    private float volumeMax;

    public Transform particleParent;
    private float scaleMax;

	// Use this for initialization
	void Awake() {
        volumeMax = soundFx.volume;
        scaleMax = particleParent.localScale.x;
	}

    public void SetPower(float percent) {
        // For example, percent 0.5 with a full volume of 1 gives 0.65; Lerp clamps percent to [0,
        // 1].
        soundFx.volume = Mathf.Lerp(volumeMax * 0.3f, volumeMax, percent);

        particleParent.localScale = Vector3.one * Mathf.Lerp(scaleMax * 0.3f, scaleMax, percent);
    }
}
