/*
 * Drives a full-screen shader effect from bonus events: taking a bonus animates a width factor
 * along one curve, validating it animates the factor along a second curve, and releasing it zeroes
 * the factor at once. The value lives in widthFact, which OnRenderImage reads every frame to
 * decide whether to run the material.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BonusPostEffect : MonoBehaviour
{
    public Material effect;
    public AnimationCurve frameAnim;
    public AnimationCurve frameAnimOver;

    float widthFact;

    void Start()
    {
        widthFact = 0f;
        BonusRestart(null);
    }

    void OnEnable()
    {
        GameEventManager.OnBonusTakenConfirmed += BonusTaken;
        GameEventManager.OnReleaseBonus += BonusRestart;
        GameEventManager.OnValidateBonus += BonusOver;
    }

    void OnDisable()
    {
        GameEventManager.OnBonusTakenConfirmed -= BonusTaken;
        GameEventManager.OnReleaseBonus -= BonusRestart;
        GameEventManager.OnValidateBonus -= BonusOver;
    }

    void BonusTaken(Bonus bonus)
    {
        // Stopping first means only one animation writes widthFact, so a new bonus event
        // interrupts the curve already playing.
        StopAllCoroutines();
        StartCoroutine(SetVisible(true));
    }

    void BonusOver(Bonus bonus)
    {
        StopAllCoroutines();
        StartCoroutine(SetVisible(false));
    }

    void BonusRestart(Bonus bonus)
    {
        StopAllCoroutines();
        widthFact = 0f;
    }

    IEnumerator SetVisible(bool visible)
    {
        float start = widthFact;
        float goal = visible ? 1 : 0;

        if (visible)
        {
            float t = 0;
            while (t < 1f)
            {
                widthFact = frameAnim.Evaluate(t);
                yield return null;

                // t grows at four units per second, so each animation lasts about 0.25 s, after
                // which the value snaps to exactly 1 or 0.
                t += Time.deltaTime * 4;
            }
            widthFact = 1f;
        }
        else
        {
            float t = 0;
            while (t < 1f)
            {
                widthFact = frameAnimOver.Evaluate(t);
                yield return null;

                t += Time.deltaTime * 4;
            }
            widthFact = 0f;
        }
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // At zero the shader is skipped and the image is copied unchanged.
        if (widthFact > 0)
        {
            effect.SetFloat("_WidthFact", widthFact);
            Graphics.Blit(source, destination, effect);
        }
        else
        {
            Graphics.Blit(source, destination);
        }
    }
}
