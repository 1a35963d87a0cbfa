/*
 * Shows a full-screen loading overlay and fades its logo and loop in. It waits at least two
 * seconds and until GameManager reports the scenes ready, then fades everything out, raises the
 * loading-over event and hides the overlay. Awake shows it at startup without fading the
 * background, and ShowLoadingUI stops any running fades first so a new call restarts the sequence.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Events;

public class LoadingUI : MonoBehaviour
{
    public GameObject loadingObj;
    public CanvasGroup logoCanvasGroup;
    public CanvasGroup loopCanvasGroup;

	void Awake ()
    {
        ShowLoadingUI(false);
    }

    void OnEnable()
    {
        GameEventManager.OnShowLoadingUI += ShowLoadingUI;
    }

    void OnDisable()
    {
        GameEventManager.OnShowLoadingUI -= ShowLoadingUI;
    }

    public void ShowLoadingUI(bool backFadeIn = true)
    {
        loadingObj.SetActive(true);
        StopAllCoroutines();

        if (backFadeIn)
        {
            StartCoroutine(CanvasGroupFadeIn(loadingObj.GetComponent<CanvasGroup>(), true, 1f));
        }
        StartCoroutine(CanvasGroupFadeIn(logoCanvasGroup, true, 3f));
        StartCoroutine(CanvasGroupFadeIn(loopCanvasGroup, true, 3f));

        StartCoroutine(CheckLoadingOver());
    }

    IEnumerator CheckLoadingOver()
    {
        // Show loading as atleast 2 sec
        yield return new WaitForSeconds(2f);


        // Polled once per frame after the two-second minimum.
        while (!GameManager.script.ScenesAreReady())
        {
            yield return null;
        }

        // Cancels the still-running fade-ins so they do not fight the fade-outs started below.
        StopAllCoroutines();

        StartCoroutine(CanvasGroupFadeIn(logoCanvasGroup, false, 0.3f));
        StartCoroutine(CanvasGroupFadeIn(loopCanvasGroup, false, 0.3f));
        StartCoroutine(LoadingEnding());
    }

    IEnumerator LoadingEnding()
    {
        // The loading-over event fires before the background fade, which takes about one second.
        GameEventManager.CallLoadingOver();
        for (float alpha = 1f; alpha >= 0; alpha -= Time.deltaTime)
        {
            loadingObj.GetComponent<CanvasGroup>().alpha = alpha;
            yield return null;
        }
        loadingObj.GetComponent<CanvasGroup>().alpha = 0f;

        yield return null;

        loadingObj.SetActive(false);
    }

    IEnumerator CanvasGroupFadeIn(CanvasGroup group, bool setVisible, float period = 1f)
    {
        group.GetComponent<CanvasGroup>().alpha = setVisible ? 0 : 1;
        // The step is frame time divided by period; for period 3 at 60 frames per second that is
        // about 0.0056 per frame, some 180 frames. The line after the loop snaps to an exact 0 or
        // 1, since the loop stops short of it.
        for (float alpha = 0; alpha <= 1f; alpha += Time.deltaTime / period)
        {
            group.GetComponent<CanvasGroup>().alpha = setVisible ? alpha : 1f - alpha;
            yield return null;
        }
        group.GetComponent<CanvasGroup>().alpha = setVisible ? 1 : 0;
    }
}
