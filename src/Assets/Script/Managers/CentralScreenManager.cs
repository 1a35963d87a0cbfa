/*
 * Drives the in-game centre HUD: the planing gauge, the grab lock and the grapnel indicators, all
 * redrawn from one SetCentralScreenState event call. The whole HUD under parentObj is hidden while
 * a menu is open, in screenshot mode or during a cinematic. That is re-checked on game-state and
 * screenshot-mode events and toggled directly when a cinematic starts or ends. Start must run
 * before the first state event, because the lock positions are offset from the x it records.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_CentralScreen : MonoBehaviour {

    public GameObject parentObj;
    public GameObject hover;        // Temps de planing restant
    public GameObject grabLock;     // .. du personnage à attraper
    public GameObject[] grappels;   // Indicateurs d'utilisation du grappin
    public GameObject[] lockElmts;
    public GameObject reloadTimer;

    /// <summary>
    /// Resting x of the lock pieces, read from the first element in Start, so lockElmts must not be
    /// empty.
    /// </summary>
    private float lockTouchX;


    void Start () {
        lockTouchX = lockElmts[0].GetComponent<RectTransform>().anchoredPosition.x;

        CheckActive();
	}

    private void OnEnable() {
        GameEventManager.OnSetCentralScreenState += SetCentralScreenState;
        GameEventManager.OnGameStateChanged += CheckActive;
        GameEventManager.OnSwitchScreenshotMode += CheckActive;
        GameEventManager.OnCinematicPlay += CinematicsPlay;
        GameEventManager.OnCinematicEnd += CinematicsEnd;
    }

    private void OnDisable() {
        GameEventManager.OnSetCentralScreenState -= SetCentralScreenState;
        GameEventManager.OnGameStateChanged -= CheckActive;
        GameEventManager.OnSwitchScreenshotMode -= CheckActive;
        GameEventManager.OnCinematicPlay -= CinematicsPlay;
        GameEventManager.OnCinematicEnd -= CinematicsEnd;
    }

    private void CheckActive() {
        parentObj.SetActive(!GameManager.script.InMenu() && !GameManager.SCREENSHOT_MODE && !CinematicsManager.IS_PLAYING);
    }

    private void CinematicsPlay(string name) {
        parentObj.SetActive(false);
    }

    private void CinematicsEnd(string name) {
        parentObj.SetActive(true && !GameManager.SCREENSHOT_MODE);
    }

    private void SetCentralScreenState(bool canGrab, bool isPlanning, float plannerPercent, float grabPercent, int grapnelsTotal, int granelsAvailable, float reloadPercent) {
        // Temps de planning restant
        hover.GetComponent<Image>().enabled = isPlanning;
        hover.GetComponent<Image>().fillAmount = plannerPercent;
        // Verrou sur le personnage avec lequelle on peut intéragir ou non
        grabLock.GetComponent<Image>().enabled = canGrab;
        grabLock.GetComponent<Image>().color = canGrab ? Color.white : Color.gray;
        // The lock pieces show only mid-grab (0 < grabPercent < 1), fade up to half alpha and
        // slide in from 30 px to the left. For example, at grabPercent 0.5 they sit 15 px left of
        // lockTouchX with alpha 0.25.
        for (int i = 0; i < lockElmts.Length; i++) {
            lockElmts[i].GetComponent<Image>().enabled = grabPercent > 0 && grabPercent < 1;
            lockElmts[i].GetComponent<Image>().color = new Color(1f, 1f, 1f, grabPercent * 0.5f);
            lockElmts[i].GetComponent<RectTransform>().anchoredPosition = new Vector3(lockTouchX - (1-grabPercent)*30, 0, 0);
        }
        // Nombre de grappin restant
        for (int i = 0; i < grappels.Length; ++i) {
            // Slots past grapnelsTotal are hidden. Of the shown ones, the first granelsAvailable
            // are half-transparent white and the rest half-transparent black, so total 3 with 1
            // available gives one white and two black.
            grappels[i].SetActive(i < grapnelsTotal);
            grappels[i].GetComponent<Image>().color = (i < granelsAvailable) ? new Color(1f, 1f, 1f, 0.5f) : new Color(0f, 0f, 0f, 0.5f);
        }
    }

}
