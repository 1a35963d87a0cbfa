// The start: does the engine's part (the boot object, the scenes the main menu needs, the frames), opens the
// main menu, clicks New game as a player would and runs until the first level is loaded.
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program {
	public static int Main() {
		Debug.Log("Saves and settings go to " + Application.persistentDataPath);
		GameScenes.Register();
		GameScenes.Boot();
		Debug.Log("Boot: GameManager started, loading the ui, audio and menu scenes");
		if (!Engine.RunUntil(() => MainMenu.script != null && MainMenu.script.GetState() == MainMenu.State.MAIN && GameManager.script.ScenesAreReady())) return 1;
		Debug.Log("Main menu open: in main menu " + GameManager.script.InMainMenu() + ", story state " + IngameStateManager.script.GetStateName());

		Debug.Log("Clicking New game");
		GameObject.Find("New game").GetComponent<Button>().onClick.Invoke();
		string level = ScenePty.Get(ScenePty.Name.SECRET_PATH).GetLevelToLoad();
		if (!Engine.RunUntil(() => IngameStateManager.script.GetStateName() == IngameState.State.SECRET_PATH_START && SceneManager.GetSceneByName(level).isLoaded)) return 1;
		Debug.Log("Story state " + IngameStateManager.script.GetStateName() + ", level " + level + " loaded at " + Time.time.ToString("0.00") + "s");
		return 0;
	}
}
