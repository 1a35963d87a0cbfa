using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class MainMenu : MonoBehaviour
{
    public enum State { INVISIBLE, MAIN, NEW_GAME, OPTIONS_CONTROLS, OPTIONS_GRAPHICS, QUIT, OPTIONS_LANGUAGE, RESUME, LOAD, INGAME_QUIT, RESPAWN, MEMORIALS, SKIP_CINEMATICS }
    public static MainMenu script = null;
    private State state;

    public Image titleImg;

    public MenuPart[] menuParts;

    [System.Serializable]
    public class MenuPart
    {
        public GameObject gameObject;
        public State[] states;
    }

    private void Awake()
    {
        if (script == null)
            script = this;
    }
    private void Start()
    {
        GameStateCheck();
    }

    private void OnEnable()
    {
        GameEventManager.OnGameStateChanged += GameStateCheck;
    }
    private void OnDisable()
    {
        GameEventManager.OnGameStateChanged -= GameStateCheck;
    }

    public void SetState(State newState)
    {
        state = newState;
        GameEventManager.CallMenuStateChanged();
        CheckState();
    }
    public State GetState()
    {
        return state;
    }

    private void GameStateCheck()
    {
        if (!GameManager.script.InMenu())
        {
            Disactivate();
        }
        else
        {
            OpenMain();
        }
    }

    private void Disactivate()
    {
        SetState(State.INVISIBLE);
    }

    private void OpenMain()
    {
        if (GameManager.script.InMainMenu())
        {
            StartCoroutine(FadeIn());
            SaveSystem.LoadFiles();
        }
        SetState(State.MAIN);
    }

    private void CheckState()
    {
        titleImg.gameObject.SetActive(state == State.MAIN);
        for(int i = 0; i < menuParts.Length; i++)
        {
            for (int j = 0; j < menuParts[i].states.Length; j++)
            {
                menuParts[i].gameObject.SetActive(false);
                if (state == menuParts[i].states[j])
                {
                    menuParts[i].gameObject.SetActive(true);
                    break;
                }
            }
        }

        switch (state)
        {
            case State.NEW_GAME:
                if (GameManager.script.InMainMenu())
                {
                    SaveSystem.LaunchNewSlot();
                    if (GameManager.script.GetBuildType() == GameManager.BuildType.DEMO)
                    {
                        IngameStateManager.script.SetState(IngameState.State.SECRET_PATH_ESCAPE, true);
                        GameManager.script.LoadInitLevel(ScenePty.Get(ScenePty.Name.SECRET_PATH).GetLevelToLoad());
                        GameEventManager.CallShowLoadingUI(true);
                    }
                    else
                    {
                        GameEventManager.CallLaunchScene();
                    }
                    Disactivate();
                }
                else
                {
                    GameManager.script.SwitchIngameMenu();
                    Disactivate();
                }
                break;
            case State.QUIT:
                #if !UNITY_WEBGL
                    Application.Quit();
                #endif
                break;
            case State.INGAME_QUIT:
                Time.timeScale = 1;
                GameEventManager.CallShowLoadingUI(true);
                Invoke(nameof(SaveAndQuit), 1);
                Disactivate();
                break;
            case State.RESUME:
                if (GameManager.script.InMainMenu())
                {
                    GameEventManager.CallShowLoadingUI(true);
                    Invoke(nameof(Resume), 1);
                    Disactivate();
                }
                else
                {
                    GameManager.script.SwitchIngameMenu();
                }
                break;
            case State.RESPAWN:
                Time.timeScale = 1;
                GameEventManager.CallRespawn(true);
                GameManager.script.SwitchIngameMenu();
                Disactivate();
                break;
            case State.SKIP_CINEMATICS:
                Time.timeScale = 1;
                GameEventManager.CallCinematicSkip();
                GameManager.script.SwitchIngameMenu();
                Disactivate();
                break;
        }
    }

    private void Resume()
    {
        SaveSystem.Resume();
    }

    private void SaveAndQuit()
    {
        SaveSystem.Save();
        GameManager.script.LoadInitLevel(ScenePty.Get(ScenePty.Name.MENU).GetLevelToLoad());
    }

    IEnumerator FadeIn()
    {
        float percent = 0;
        while (percent < 1)
        {
            titleImg.color = new Color(1, 1, 1, percent);
            GetComponent<CanvasGroup>().alpha = Mathf.Pow(percent, 4);
            yield return null;
            percent += Time.deltaTime;
        }
        titleImg.color = new Color(1, 1, 1, 1);
        GetComponent<CanvasGroup>().alpha = 1;
    }
}
