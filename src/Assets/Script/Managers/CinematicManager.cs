/*
 * Renders the cinematic overlays: a fullscreen black fade, letterbox stripes and timed subtitles,
 * each started by a GameEventManager event. Fades and stripes each keep one running coroutine,
 * which a new request stops before starting its own, so the latest request wins. Each subtitle
 * line gets its own coroutine, tracked in a list so that a stop event or the end of the matching
 * audio can cancel them all. Start opens on an opaque black screen and fades it out.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

public class UI_Cinematics : MonoBehaviour {
	
    public Image fullscreenImg;
    public TextMeshProUGUI subtitleText;

    public RectTransform[] stripes;

    /// <summary>
    /// Full stripe height, taken from the first stripe at Start; both stripe animations scale every
    /// stripe by this value.
    /// </summary>
    private float stripesH;

    private Coroutine fadeCoroutine = null;
    private Coroutine stripesCoroutine = null;
    private List<Coroutine> subtitleCoroutines = new List<Coroutine>();
    private string lastFileName = string.Empty;

    /// <summary>
    /// Callback run once a fade reaches its final alpha.
    /// </summary>
    public delegate void ActionTrigger();

    private void Start() {
        stripesH = stripes[0].sizeDelta.y;

        fullscreenImg.color = new Color(0, 0, 0, 1);
        OnLaunchCinematicsFade(false, null);
        OnLaunchCinematicsStripes(false);
        subtitleText.text = string.Empty;
    }

    void OnEnable() {
        GameEventManager.OnLaunchCinematicsFade += OnLaunchCinematicsFade;
        GameEventManager.OnLaunchSubtitle += OnLaunchSubtitle;
        GameEventManager.OnStopSubtitle += OnStopSubtitle;
        GameEventManager.OnAudioEnd += OnAudioEnd;
        GameEventManager.OnLaunchCinematicsStripes += OnLaunchCinematicsStripes;
        GameEventManager.OnMenuStateChanged += OnMenuStateChanged;
    }

    void OnDisable() {
        GameEventManager.OnLaunchCinematicsFade -= OnLaunchCinematicsFade;
        GameEventManager.OnLaunchSubtitle -= OnLaunchSubtitle;
        GameEventManager.OnStopSubtitle -= OnStopSubtitle;
        GameEventManager.OnAudioEnd -= OnAudioEnd;
        GameEventManager.OnLaunchCinematicsStripes -= OnLaunchCinematicsStripes;
        GameEventManager.OnMenuStateChanged -= OnMenuStateChanged;
    }

    void OnMenuStateChanged() {
        subtitleText.gameObject.SetActive(GameManager.SUBTITLES);
    }

    void OnLaunchSubtitle(string fileName) {
        lastFileName = fileName;
        LangRefData[] infos = LangSystem.script.GetAll(fileName);
        foreach (LangRefData data in infos) {
            // The text after the last colon of dataRef is the delay in seconds before the line
            // shows, parsed with the invariant culture so '.' is the decimal mark. A ref ending in
            // ':2.5' shows its text 2.5 s after launch. Refs with no colon are skipped, and an
            // unparsable delay logs a warning and skips only that line.
            int colonIndex = data.dataRef.LastIndexOf(':');
            if (colonIndex > -1) {
                float timer;
                try {
                    timer = float.Parse(
                        data.dataRef.Substring(colonIndex + 1),
                        CultureInfo.InvariantCulture);

                    subtitleCoroutines.Add(StartCoroutine(DisplaySubtitle(data.data, timer)));
                }
                catch {
                    Debug.LogWarning("OnLaunchSubtitle: Cannot parse string to float");
                }
            }
        }
    }
    
    void OnStopSubtitle() {
        StopSubtitleCoroutines();
        subtitleText.text = string.Empty;
    }

    void StopSubtitleCoroutines() {
        foreach (Coroutine coroutine in subtitleCoroutines) {
            StopCoroutine(coroutine);
        }
        subtitleCoroutines.Clear();
    }

    /// <summary>
    /// Waits the delay, sets the text invisible and pauses 0.15 s. It then fades alpha in at 2 per
    /// second (about 0.5 s) and snaps it to 1, since the loop can stop short of it. Overlapping
    /// lines each overwrite the shared text when their own delay elapses.
    /// </summary>
    IEnumerator DisplaySubtitle(string value, float timerInSec) {
        yield return new WaitForSeconds(timerInSec);
        subtitleText.text = value;
        subtitleText.color = new Color(1, 1, 1, 0);

        yield return new WaitForSeconds(0.15f);
        for (float i = 0; i <= 1;) {
            subtitleText.color = new Color(1, 1, 1, i);
            yield return null;
            i += Time.deltaTime * 2;
        }
        subtitleText.color = new Color(1, 1, 1, 1);
    }

    void OnAudioEnd(string audioFileName) {
        // Clears subtitles only when the finished audio is named after the last subtitle file plus
        // '_theo'.
        if((lastFileName + "_theo").Equals(audioFileName)) {
            StopSubtitleCoroutines();
            subtitleText.text = string.Empty;
            subtitleText.color = new Color(1, 1, 1, 0);
        }
    }

    void OnLaunchCinematicsFade(bool fadeIn, ActionTrigger actionTrigger, float timer = 0.2f, bool forceStart = false, float forceStartTimer = 0f) {
        // Only one fade runs at a time; stopping the old one also means its callback never runs.
        if(fadeCoroutine != null) {
            StopCoroutine(fadeCoroutine);
        }
        if (fadeIn) {
            fadeCoroutine = StartCoroutine(FadeIn(actionTrigger, timer, forceStart, forceStartTimer));
        }
        else {
            fadeCoroutine = StartCoroutine(FadeOut(actionTrigger, timer, forceStart, forceStartTimer));
        }
    }

    IEnumerator FadeOut(ActionTrigger actionTrigger, float timer = 0.2f, bool forceStart = false, float forceStartTimer = 0f) {
        if(forceStart) {
            fullscreenImg.color = new Color(0, 0, 0, 1);
            yield return new WaitForSeconds(forceStartTimer);
        }
        // Fades from the current alpha to 0 at 1/timer per second, so a full fade takes timer
        // seconds. The shown alpha is f^0.2, which stays dark until late (f = 0.5 shows about
        // 0.87). A timer of 0 or less skips straight to transparent.
        float startF = fullscreenImg.color.a;
        if (timer > 0) {
            for (float f = startF; f >= 0; f -= Time.deltaTime / timer) {
                fullscreenImg.color = new Color(0, 0, 0, Mathf.Pow(f, 0.2f));
                yield return null;
            }
        }
        fullscreenImg.color = new Color(0, 0, 0, 0);
        if (actionTrigger != null)
           actionTrigger();
    }

    IEnumerator FadeIn(ActionTrigger actionTrigger, float timer = 0.2f, bool forceStart = false, float forceStartTimer = 0f) {
        if (forceStart) {
            fullscreenImg.color = new Color(0, 0, 0, 0);
            yield return new WaitForSeconds(forceStartTimer);
        }
        // Mirrors FadeOut. The same f^0.2 curve makes the screen darken quickly at first: f = 0.1
        // already shows about 0.63.
        float startF = fullscreenImg.color.a;
        if (timer > 0) {
            for (float f = startF; f <= 1; f += Time.deltaTime / timer) {
                fullscreenImg.color = new Color(0, 0, 0, Mathf.Pow(f, 0.2f));
                yield return null;
            }
        }
        fullscreenImg.color = new Color(0, 0, 0, 1);
        if (actionTrigger != null)
            actionTrigger();
    }

    void OnLaunchCinematicsStripes(bool isOn) {

        if (stripesCoroutine != null) {
            StopCoroutine(stripesCoroutine);
        }
        if (isOn) {
            stripesCoroutine = StartCoroutine(StripesIn());
        }
        else {
            stripesCoroutine = StartCoroutine(StripesOut());
        }
    }

    IEnumerator StripesOut() {
        // Shrinks every stripe from stripesH to 0 over about one second, then deactivates them.
        for(float f = 1f; f >= 0;) {
            for(int i = 0; i < stripes.Length; ++i) {
                stripes[i].sizeDelta = new Vector2(stripes[i].sizeDelta.x, stripesH * f);
            }
            yield return null;
            f -= Time.deltaTime / 1;
        }
        for(int i = 0; i < stripes.Length; ++i) {
            stripes[i].gameObject.SetActive(false);
        }
    }

    IEnumerator StripesIn() {
        // Stripes are activated first so they are visible while growing; the final pass sets the
        // exact full height that the loop may stop short of.
        for (int i = 0; i < stripes.Length; ++i) {
            stripes[i].gameObject.SetActive(true);
        }
        for (float f = 0f; f <= 1f;) {
            for (int i = 0; i < stripes.Length; ++i) {
                stripes[i].sizeDelta = new Vector2(stripes[i].sizeDelta.x, stripesH * f);
            }
            yield return null;
            f += Time.deltaTime / 1;
        }
        for (int i = 0; i < stripes.Length; ++i) {
            stripes[i].sizeDelta = new Vector2(stripes[i].sizeDelta.x, stripesH * 1);
        }
    }

}
