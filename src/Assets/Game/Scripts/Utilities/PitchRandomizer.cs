/*
 * Gives the attached AudioSource a random pitch between pitchMin and pitchMax each time it is
 * enabled.
 */
using UnityEngine;

public class PitchRandomizer : MonoBehaviour {
	public float pitchMin = 1;
    public float pitchMax = 1;

	void OnEnable() {
		GetComponent<AudioSource>().pitch = pitchMin + (pitchMax - pitchMin) * Random.value;
	}
}
