/*
 * Measures how open one fixed direction is from the main camera: hit distance over 150, or 1 when
 * nothing is hit, so a hit at 30 units gives 0.2.
 */
using UnityEngine;

public class SoundAreaRay
{
    Vector3 dir;
    float percent;
    RaycastHit hit;
    const float DIST_MAX = 150f;

    public SoundAreaRay(Vector3 dir)
    {
        this.dir = dir;
    }

    public void Calculate()
    {
        if (Physics.Raycast(Camera.main.transform.position, dir, out hit, DIST_MAX, LayerHandler.Mask("Player"), QueryTriggerInteraction.Ignore))
        {
            percent = hit.distance / DIST_MAX;
        }
        else
        {
            percent = 1f;
        }
    }

    public float GetPercent()
    {
        return percent;
    }
}
