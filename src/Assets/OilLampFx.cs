/*
 * Turns a particle system's emission on only while the main camera is within 100 units. A
 * coroutine, restarted on each enable, checks every 2 to 4 seconds instead of every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OilLampFx : MonoBehaviour
{
    private static float DIST_FADE = 100;
    private static float DIST_FADE_2 = DIST_FADE * DIST_FADE;
    private float dist_2;

    ParticleSystem.EmissionModule emissionModule;

    private void OnEnable() {
        emissionModule = GetComponent<ParticleSystem>().emission;
        StopAllCoroutines();
        StartCoroutine(CheckCameraDist());
    }

    private IEnumerator CheckCameraDist() {
        while (true) {
            if (Camera.main != null) {
                dist_2 = (Camera.main.transform.position - transform.position).sqrMagnitude;
                emissionModule.enabled = dist_2  < DIST_FADE_2;
            }
            // The random wait keeps many lamps from all checking on the same frame.
            yield return new WaitForSeconds(2 + 2 * UnityEngine.Random.value);
        }
    }
}
