/*
 * Drives scene setup and global game state from one object: Start builds the persistent ui, audio,
 * environment and main scene instances and loads the initial level. After that, SetGameScenes
 * rebuilds the list of game scenes whenever a level is requested or, in the hub, whenever the
 * ingame state changes. It decides which scenes must be visible, kept in memory or removed. Update
 * ticks every instance each frame, gives removals priority over in-memory loads and recomputes
 * scenesReady. Game state changes set Time.timeScale and raise GameStateChanged, and scene unloads
 * trigger a throttled memory cleanup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour {

	public static GameManager script;
	public static bool SUBTITLES = true;

    public enum GameState { MAIN_MENU, INGAME, INGAME_MENU, OTHER }

    [Header("Build Parameters")]
    public BuildType buildType;
	public bool flyCapacity;

    // TO BE USED FOR TEST BUILDS
    [Header("Test Build Params")]
	public FullDate expirationDate;

    // TO BE USED FOR STEAM BUILDS
    [Header("Steam Params")]
    public bool resetAchAndStats;

    // OTHER PARAMETERS
    public bool forceParams;
	/// <summary>
	/// Only honoured when forceParams is set; otherwise Awake overwrites it with MENU.
	/// </summary>
	public ScenePty.Name initLevel;
    public IngameState.State ingameState;
    public static bool SCREENSHOT_MODE;

    private GameState gameState;

	private Coroutine CheckScenesActivationCoroutine;
	private bool respawnWhenLoaded;

	private string currentLevelName = string.Empty;

	private SceneInstance scene_ui;
	private SceneInstance scene_main;
	private SceneInstance scene_environment;
	private SceneInstance scene_audio;
	private List<SceneInstance> scene_gameScenes = new List<SceneInstance>();
	private bool scenesReady;

	/// <summary>
	/// Static countdown decremented every frame; MemoryManagement only cleans up when it is below
	/// zero and then resets it to 10 seconds.
	/// </summary>
	private static float gcCollectTimer = 0;
	/// <summary>
	/// Recomputed each frame in Update: it stays true only when no scene was ticked for removal,
	/// and it gates the ticking of in-memory scenes.
	/// </summary>
	private bool toRemoveFree = false;

	[System.Serializable]
	public class FullDate {
		public int year;
		public int month;
		public int day;
		public int hour;
		/// <summary>
		/// Minutes and seconds are always zero; an invalid field such as month 0 makes the DateTime
		/// constructor throw.
		/// </summary>
		public DateTime GetDate() {
			return new DateTime(year, month, day, hour, 0, 0);
		}
	}

	public enum BuildType {
		STANDALONE,
		STEAM,
		TEST,
		DEMO
	}

	private void Awake() {
		if(script == null) {
			script = this;
		}

		// Non-Steam builds turn off the SteamManager and Achievements components, which must exist
		// on this object for GetComponent to return them.
		if(script.buildType != BuildType.STEAM) {
			GetComponent<SteamManager>().enabled = false;
			GetComponent<Achievements>().enabled = false;
		}

		SaveSystem.Init();


		if(!forceParams) {
			initLevel = ScenePty.Name.MENU;
		}

    }

	private void Start() {
        // A test build past its expiration hour deactivates itself and returns before any scene
        // instance is created, so nothing is loaded.
        if(buildType.Equals(BuildType.TEST) && DateTime.Compare(DateTime.Now, expirationDate.GetDate()) > 0) {
            gameObject.SetActive(false);
            return;
        }

        scene_ui = new SceneInstance("ui");
		scene_audio = new SceneInstance("audio");
		scene_environment = new SceneInstance("environment");
		scene_main = new SceneInstance("main");
		// initLevel is mapped through ScenePty to the scene name that is actually loaded.
		LoadInitLevel(ScenePty.Get(initLevel).GetLevelToLoad());
	}

	private void OnEnable() {
		GameEventManager.OnRequiredLevel += RequiredLevel;
		SceneManager.sceneUnloaded += SceneUnloaded;
		GameEventManager.OnIngameStateUpdate += OnIngameStateUpdate;
	}

	private void OnDisable() {
		GameEventManager.OnRequiredLevel -= RequiredLevel;
		SceneManager.sceneUnloaded -= SceneUnloaded;
		GameEventManager.OnIngameStateUpdate -= OnIngameStateUpdate;
	}


	private void Update() {
		gcCollectTimer -= Time.deltaTime;

		// Tick

		scene_ui.Tick();
		scene_audio.Tick();
		scene_environment.Tick();
		scene_main.Tick();
		toRemoveFree = true;
		// Remove scenes except ui, audio, environment and main if asked
		for (int i = scene_gameScenes.Count - 1; i >= 0; i--) {
			// Iterating backwards lets RemoveAt drop finished scenes without skipping the next
			// one; scenes flagged ToMemory wait for the third pass.
			if (scene_gameScenes[i].ToMemory()) { continue; }
			if (scene_gameScenes[i].ToRemove()) {
				scene_gameScenes[i].Tick();
				// Any scene still being ticked toward removal blocks in-memory scenes for this
				// frame.
				toRemoveFree = false;
			}
			if (scene_gameScenes[i].Removed()) {
				scene_gameScenes.RemoveAt(i);
			}
		}
		// Second pass: ticks scenes that are neither going to memory nor being removed.
		for (int i = scene_gameScenes.Count - 1; i >= 0; i--) {
			if (scene_gameScenes[i].ToMemory() || scene_gameScenes[i].ToRemove()) { continue; }
			scene_gameScenes[i].Tick();
		}
		for (int i = scene_gameScenes.Count - 1; i >= 0; i--) {
			// In-memory scenes only advance once no removal is in progress, so unloading finishes
			// before background loading continues.
			if (toRemoveFree && scene_gameScenes[i].ToMemory()) {
				scene_gameScenes[i].Tick();
			}
		}

		// Ready means every scene that is neither going to memory nor being removed reports
		// IsReady; an empty list counts as ready.
		scenesReady = true;
		for (int i = scene_gameScenes.Count - 1; i >= 0; i--) {
			if (scene_gameScenes[i].ToMemory() || scene_gameScenes[i].ToRemove()) { continue; }
			if (!scene_gameScenes[i].IsReady()) {
				scenesReady = false;
			}
		}
	}

    public void SwitchIngameMenu() {
        // Toggles between play and the ingame menu; MAIN_MENU and OTHER are left unchanged.
        switch (gameState) {
            case GameState.MAIN_MENU: break;
            case GameState.INGAME: ChangeGameState(GameState.INGAME_MENU); break;
            case GameState.INGAME_MENU: ChangeGameState(GameState.INGAME); break;
        }
    }

    public void SwitchScreenshotMode(bool forceOff = false) {
        // forceOff always ends screenshot mode; otherwise the flag flips. The event is raised in
        // both cases.
        if (forceOff) SCREENSHOT_MODE = false;
        else SCREENSHOT_MODE = !SCREENSHOT_MODE;
        GameEventManager.CallSwitchScreenshotMode();
    }

    public bool InMenu() {
        return gameState == GameState.MAIN_MENU || gameState == GameState.INGAME_MENU;
    }

    public bool InMainMenu() {
        return gameState == GameState.MAIN_MENU;
    }

    public bool ScenesAreReady() {
		return scenesReady;
	}

    public void LoadInitLevel(string sceneName) {
        respawnWhenLoaded = true;
        // Game state and the persistent scenes are set before SetGameScenes adds the game scenes,
        // and the fade started here waits for those scenes to be ready.
        CheckIngameScenes(ScenePty.GetName(sceneName), true);
        SetGameScenes(sceneName, string.Empty);
    }

    public BuildType GetBuildType() {
		return buildType;
	}

    public string GetCurrentLevelName() {
        return currentLevelName;
    }

    public void CheckIngameScenes(ScenePty.Name levelName, bool loadFadeOut = true) {
        // Affichage scenes ingame ou MainMenu
        bool ingame = ScenePty.IsIngameLevel(levelName);
        if (ScenePty.IsIngameLevel(levelName)) {
            ChangeGameState(GameState.INGAME);
        } else if (ScenePty.IsMainMenuLevel(levelName)) {
            ChangeGameState(GameState.MAIN_MENU);
        } else {
            ChangeGameState(GameState.OTHER);
        }

        scene_ui.Set(SceneInstance.State.VISIBLE);
		scene_audio.Set(SceneInstance.State.VISIBLE);
		// Environment and main are kept only for ingame levels; menus and other levels remove
		// them, while ui and audio always stay visible.
		scene_environment.Set(ingame ? SceneInstance.State.VISIBLE : SceneInstance.State.REMOVED);
		scene_main.Set(ingame ? SceneInstance.State.VISIBLE : SceneInstance.State.REMOVED);

		// Fade out
		if (loadFadeOut) { StartCoroutine(FadeOut()); }

	}

	private IEnumerator FadeOut() {
		// Waiting one frame lets SetGameScenes run and Update recompute scenesReady, which may
		// still be true from the previous scene set.
		yield return null;
		while (!scenesReady) {
			yield return null;
		}
		yield return new WaitForSeconds(0.5f);
		GameEventManager.CallLaunchCinematicsFade(false, null, 4, false, 0);
	}

	public bool GameIsFinished() {
		return currentLevelName.Equals(ScenePty.Get(ScenePty.Name.CREDITS).GetLevelToLoad());
	}

	private void RequiredLevel(string levelName, string forcedMemoryLevel) {
		SetGameScenes(levelName, forcedMemoryLevel);
	}

    public void OnIngameStateUpdate() {
        // Only the hub rebuilds its scene set on a state change, so a memory scene chosen from the
        // new state can take effect.
        if (currentLevelName.Equals(ScenePty.Get(ScenePty.Name.HUB).GetLevelToLoad())) {
            SetGameScenes(currentLevelName, string.Empty);
        }
    }

    private void SetGameScenes(string levelName, string forcedMemoryLevel) {
        currentLevelName = levelName;
		// currentLevelName and the NewCurrentLevel event change before the scene list does, so
		// listeners see the new name while the old scenes are still loaded.
		GameEventManager.CallNewCurrentLevel();
		string willBeOnMemory = forcedMemoryLevel;
		// An empty forcedMemoryLevel means ScenePty picks the memory scene, using the riding
		// variant during a riding phase; the argument itself must not be null.
		if(forcedMemoryLevel.Equals(string.Empty)) {
			if (IngameStateManager.script.IsRidingPhase()) {
				ScenePty.Name tempWillBeOnMemory = ScenePty.Get(levelName).GetRideSceneInMemory();
				willBeOnMemory = ScenePty.Get(tempWillBeOnMemory).GetLevelToLoad();
			} else {
				ScenePty.Name tempWillBeOnMemory = ScenePty.Get(levelName).GetSceneInMemory();
				willBeOnMemory = ScenePty.Get(tempWillBeOnMemory).GetLevelToLoad();
			}
		}

		List<string> neededScenes = new List<string>();
		ScenePty.Name[] attachedScenes = ScenePty.Get(levelName).GetAttachedScenes();
		neededScenes.Add(levelName);
		if (!willBeOnMemory.Equals(string.Empty)) {
			neededScenes.Add(willBeOnMemory);
		}
		if (attachedScenes != null) {
			for (int i = 0; i < attachedScenes.Length; i++) {
				neededScenes.Add(ScenePty.Get(attachedScenes[i]).GetLevelToLoad());
			}
		}

		// Demo builds never load CANYON_PART_2, neither as the memory scene nor among the needed
		// scenes.
		if (buildType.Equals(BuildType.DEMO)) {
			if(willBeOnMemory.Equals(ScenePty.Get(ScenePty.Name.CANYON_PART_2).GetLevelToLoad())) {
				willBeOnMemory = string.Empty;
			}
			for(int i = neededScenes.Count - 1; i >= 0; i--) {
				if (neededScenes[i].Equals(ScenePty.Get(ScenePty.Name.CANYON_PART_2).GetLevelToLoad())) {
					neededScenes.RemoveAt(i);
                }
            }
        }

		// When no memory scene has been chosen and the level is the hub, the current ingame
		// state's hubMemoryScene is used and added to the needed scenes.
		if(willBeOnMemory.Equals(string.Empty) && levelName.Equals(ScenePty.Get(ScenePty.Name.HUB).GetLevelToLoad())) { // Hub scene in memory definition
			willBeOnMemory = ScenePty.Get(IngameStateManager.script.GetState().hubMemoryScene).GetLevelToLoad();
			neededScenes.Add(willBeOnMemory);
		}

		// Load / Unload scenes
		for (int i = 0; i < scene_gameScenes.Count; i++) {
			if (scene_gameScenes[i].GetScene().Equals(levelName)) {
				scene_gameScenes[i].Set(SceneInstance.State.VISIBLE);
            }
		}

		for(int i = 0; i < neededScenes.Count; i++) {
			// ReloadRidingLevel is raised once for each needed scene that is a riding level, so
			// one call can raise it several times.
			if (ScenePty.Get(neededScenes[i]).IsRidingLevel()) {
				GameEventManager.CallReloadRidingLevel();
			}
		}

		bool newScene;
		// Flags are cleared first so that after the next loop only instances of needed scenes are
		// flagged.
		for (int j = 0; j < scene_gameScenes.Count; j++) {
			scene_gameScenes[j].SetFlag(false);
		}
		for (int i = 0; i < neededScenes.Count; i++) {
			newScene = true;
			for (int j = 0; j < scene_gameScenes.Count; j++) {
				// A name already present, including one added earlier in this loop, reuses its
				// instance, so duplicate names in neededScenes never create two instances.
				if (scene_gameScenes[j].GetScene().Equals(neededScenes[i])) {
					scene_gameScenes[j].SetFlag(true);
					newScene = false;
					break;
				}
			}
			if (newScene) {
				scene_gameScenes.Add(new SceneInstance(neededScenes[i]));
				scene_gameScenes[scene_gameScenes.Count - 1].SetFlag(true);
			}
		}
		// Final pass: the memory scene goes IN_MEMORY, other flagged scenes become VISIBLE and the
		// rest REMOVED. With loaded [X, B] and needed [A, B, C] where B is the memory scene, X is
		// removed, B goes to memory, and A and C are added and made visible.
		for (int j = 0; j < scene_gameScenes.Count; j++) {
			if (scene_gameScenes[j].GetScene().Equals(willBeOnMemory)) {
				scene_gameScenes[j].Set(SceneInstance.State.IN_MEMORY);
			} else {
				scene_gameScenes[j].Set(scene_gameScenes[j].GetFlag() ? SceneInstance.State.VISIBLE : SceneInstance.State.REMOVED);
			}
		}
	}

	private void SceneUnloaded(Scene scene) {
		// Every unload asks for a cleanup, but MemoryManagement drops the request unless its timer
		// has run out.
		StartCoroutine(MemoryManagement());
    }

    private void OnApplicationQuit() {
        if (!Application.isEditor) {
            // Outside the editor the process is killed outright; inside the editor the current
            // process is the editor itself.
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }
    }

    private void ChangeGameState(GameState newGameState) {
        switch (newGameState) {
            // INGAME_MENU pauses time with a timescale of 0, and OTHER leaves the current
            // timescale as it is. The event is raised even when the state does not change.
            case GameState.MAIN_MENU: Time.timeScale = 1; break;
            case GameState.INGAME: Time.timeScale = 1; break;
            case GameState.INGAME_MENU: Time.timeScale = 0; break;
        }
        gameState = newGameState;
        GameEventManager.CallGameStateChanged();
    }

    private IEnumerator MemoryManagement() {
		// Allows at most one cleanup per 10-second window. A request while the timer is positive
		// is dropped, not queued, so unloads 3 seconds apart lead to a single cleanup, which runs
		// 2 seconds after the first unload.
		if(gcCollectTimer < 0) {
			gcCollectTimer = 10;
			yield return new WaitForSeconds(2);
			FreeUnusedMemory();
		}
	}

	public static void FreeUnusedMemory() {
		Debug.Log("Free Unused Memory...");
		// UnloadUnusedAssets returns an async operation that is not awaited, so GC.Collect runs
		// while it may still be in progress.
		Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }
}
