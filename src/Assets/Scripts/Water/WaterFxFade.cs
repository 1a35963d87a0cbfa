/*
 * Fades the particle systems on this object and its direct children as the main camera moves away,
 * by scaling each system's start alpha. Awake caches each main module and its original start
 * colour. While the object is enabled, a coroutine rechecks the distance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WaterFxFade : MonoBehaviour
{
    ParticleSystem.MainModule[] mainModules;
    Color[] fxStartColor;

    static float DIST_FADE      = 450f;
    static float DIST_FADE_2    = DIST_FADE * DIST_FADE;

    float dist_2;
	// Use this for initialization
	void Awake()
    {
        List<ParticleSystem> fxs = new List<ParticleSystem>();

        fxs.Add(GetComponent<ParticleSystem>());
        // Enumerating a Transform visits direct children only.
        foreach (Transform t in transform)
        {
            if(t.GetComponent<ParticleSystem>() != null)
            {
                fxs.Add(t.GetComponent<ParticleSystem>());
            }
        }

        mainModules     = new ParticleSystem.MainModule[fxs.Count];
        fxStartColor    = new Color[fxs.Count];

        for (int i = 0; i < fxs.Count; i++)
        {
            mainModules[i]      = fxs[i].main;
            fxStartColor[i]     = fxs[i].main.startColor.color;
        }
    }

    void OnEnable ()
    {
        StartCoroutine(CheckCameraDist());
    }

    IEnumerator CheckCameraDist ()
    {
        while (true)
        {
            if(Camera.main != null)
            {
                dist_2 = (Camera.main.transform.position - this.transform.position).sqrMagnitude;
                // The fade falls off squared over 450 units: at 225 units the ratio is 0.25, so (1
                // − 0.25)² = 0.5625, and anything beyond 450 gives 0.
                SetColorPercent(Mathf.Pow(Mathf.Clamp01(1f - dist_2 / DIST_FADE_2), 2f));
            }

            // Waits a random 1 to 2 seconds, so the fade changes in steps rather than every frame.
            yield return new WaitForSeconds(1f + 1f * Random.value);
        }
    }

    void SetColorPercent (float percent)
    {
        for (int i = 0; i < mainModules.Length; i++)
        {
            // The alpha is scaled from the cached original colour, so repeated calls do not
            // compound.
            mainModules[i].startColor = new Color(fxStartColor[i].r, fxStartColor[i].g, fxStartColor[i].b, fxStartColor[i].a * percent);
        }
    }
}
