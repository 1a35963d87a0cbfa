/*
 * Fades point and spot lights by camera distance: full intensity inside an "on" distance, zero
 * beyond an "off" distance, and linear in squared distance between. The thresholds are static and
 * shared by all instances. They are set from the view-distance quality on the first Awake and
 * again on each quality-update event. Each respawn sets the intensity at once for the respawn
 * position, then starts a coroutine that rechecks the camera every two to four seconds; those
 * later changes blend over about three seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LightOptimizer : MonoBehaviour
{
    public bool outOfOptimization = false;
    private float startintensity;
    /// <summary>
    /// Static thresholds; these defaults equal the HIGH values.
    /// </summary>
    private static float DIST_CAM_ON = 300;
    private static float DIST_CAM_ON_2 = DIST_CAM_ON * DIST_CAM_ON;
    private static float DIST_CAM_OFF = 500;
    private static float DIST_CAM_OFF_2 = DIST_CAM_OFF * DIST_CAM_OFF;
    /// <summary>
    /// percent = A*d + B gives 1 at DIST_CAM_ON_2 and 0 at DIST_CAM_OFF_2. With 300 and 500, A =
    /// -1/160000 and B = 1.5625, so at 400 units (d = 160000) percent = 0.5625.
    /// </summary>
    private static float A = 1 / (DIST_CAM_ON_2 - DIST_CAM_OFF_2);
    private static float B = -A * DIST_CAM_OFF_2;
    /// <summary>
    /// Shared flag: only the first Awake among all instances computes thresholds, while quality
    /// events force a recompute.
    /// </summary>
    private static bool INIT_TRIGGER = false;
    private Coroutine checkCamDistRoutine;
    private Coroutine changeIntensityRoutine;

    void Awake()
    {
        UpdateQuality(false);
    }
    void UpdateQuality()
    {
        UpdateQuality(true);
    }

    void UpdateQuality(bool forceUpdate)
    {
        if ((!forceUpdate && INIT_TRIGGER) || outOfOptimization)
            return;
        INIT_TRIGGER = true;
        switch (QualityHandler.script.GetViewDist())
        {
            case QualityHandler.ElmtType2.LOW:
                DIST_CAM_ON = 150;
                DIST_CAM_OFF = 250;
                break;
            case QualityHandler.ElmtType2.MEDIUM:
                DIST_CAM_ON = 250;
                DIST_CAM_OFF = 400;
                break;
            case QualityHandler.ElmtType2.HIGH:
                DIST_CAM_ON = 300;
                DIST_CAM_OFF = 500;
                break;
        }
        DIST_CAM_ON_2 = DIST_CAM_ON * DIST_CAM_ON;
        DIST_CAM_OFF_2 = DIST_CAM_OFF * DIST_CAM_OFF;
        A = 1 / (DIST_CAM_ON_2 - DIST_CAM_OFF_2);
        B = -A * DIST_CAM_OFF_2;
    }

    void Start()
    {
        // Only point and spot lights are managed. Other lights are excluded and keep their
        // intensity, and startintensity becomes the full value.
        if (GetComponent<Light>().type != LightType.Point && GetComponent<Light>().type != LightType.Spot)
        {
            outOfOptimization = true;
            return;
        }
        startintensity = GetComponent<Light>().intensity;
    }

    void OnEnable()
    {
        GameEventManager.OnRespawning += LaunchChecker;
        GameEventManager.OnQualityUpdate += UpdateQuality;
    }
    void OnDisable()
    {
        GameEventManager.OnRespawning -= LaunchChecker;
        GameEventManager.OnQualityUpdate -= UpdateQuality;

    }

    void LaunchChecker(Vector3 newPos)
    {
        if (outOfOptimization)
            return;
        // Stops any running checker so that only one loop runs per light.
        if (checkCamDistRoutine != null)
            StopCoroutine(checkCamDistRoutine);
        checkCamDistRoutine = StartCoroutine(CheckCameraDist());

        CheckIntensity(newPos, true);
    }



    IEnumerator CheckCameraDist()
    {
        while (true)
        {
            // The random 2 to 4 second interval spreads the checks of many lights over different
            // frames.
            yield return new WaitForSeconds(2 + Random.value * 2);
            if (Camera.main != null)
            {
                CheckIntensity(Camera.main.transform.position);
            }
        }
    }

    float d;
    float percent;
    void CheckIntensity(Vector3 camPos, bool directChange = false)
    {
        d = (camPos - transform.position).sqrMagnitude;
        // Clamping keeps lights inside the on distance at full intensity and lights beyond the off
        // distance at zero.
        percent = Mathf.Clamp01(A * d + B);

        intensity = Mathf.Lerp(0, startintensity, percent);

        if (directChange)
        {
            newIntensity = intensity;
            GetComponent<Light>().intensity = newIntensity;
        }
        else if (intensity != newIntensity)
        {
            newIntensity = intensity;
            if (changeIntensityRoutine != null)
                StopCoroutine(changeIntensityRoutine);
            changeIntensityRoutine = StartCoroutine(ChangeIntensity());
        }
    }

    float fromIntensity;
    float intensity;
    float newIntensity;
    IEnumerator ChangeIntensity()
    {
        fromIntensity = GetComponent<Light>().intensity;
        // t advances by deltaTime/3, so a blend lasts about three seconds.
        for (float t = 0; t <= 1f; t += Time.deltaTime/3)
        {
            GetComponent<Light>().intensity = Mathf.Lerp(fromIntensity, newIntensity, t);
            yield return null;
        }
    }
}
