/*
 * Tests the main menu and the in-game pause menu. The game boots to its menu, and the in-game
 * buttons are added under the "Main" menu part. StartNewGame registers a level builder under the
 * SECRET_PATH level's scene name and then clicks "New game", so the game loads that code-built
 * level. OpenMenu and StartNewGame set the shared fields (gameManager, player, the menu part and
 * its buttons), and the tests read them afterwards. Press holds a key for one engine step, and
 * Click calls a button's listeners directly. MenuDownMovesTheMenuSelection instead builds its own
 * canvas to check gamepad navigation.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The floor's part of the physics engine for a player standing on it: holds the body on its top (y = 0) and reports
// the contact after each physics step, as Unity's OnCollisionStay.
public class MenuTestFloor : MonoBehaviour {
	/// <summary>
	/// Hold dereferences this on every physics step, so it must be assigned before the first step
	/// after the component is enabled.
	/// </summary>
	public Rigidbody body;

	/// <summary>
	/// Subscribing on enable and unsubscribing on disable keeps Hold from running for a floor that
	/// is disabled or destroyed, since Unity calls OnDisable on destroy too.
	/// </summary>
	void OnEnable() { Engine.PhysicsStep += Hold; }
	void OnDisable() { Engine.PhysicsStep -= Hold; }

	void Hold() {
		// The player's capsule is 2 high, so its centre sits at y = 1 when its bottom touches the
		// floor's top at y = 0. For example, a centre at 1.5 after a jump returns here untouched,
		// while a centre at 0.8 after a fall is snapped to 1.
		if (body.position.y > 1.01f) return;
		body.transform.position = new Vector3(body.position.x, 1f, body.position.z);
		// Only downward speed is cleared, so a jump's upward velocity survives the snap while a
		// fall into the floor stops dead.
		body.velocity = new Vector3(body.velocity.x, Mathf.Max(0f, body.velocity.y), body.velocity.z);
		// The contact lies one unit below the centre, at the feet, and its normal points up, which
		// is the shape of a ground contact the player's OnCollisionStay receives.
		body.SendMessage("OnCollisionStay", new Collision { collider = GetComponent<Collider>(), contacts = new[] { new ContactPoint { point = body.position + Vector3.down, normal = Vector3.up } } });
	}
}

// The shipped main menu with the in-game buttons, and New game into a first level holding a player on a floor
// with its start checkpoint (the tests add what their job needs to the level).
public abstract class MenuWorldTest : WorldTest {
	protected GameManager gameManager;
	/// <summary>
	/// OpenMenu sets menuMain and the four buttons, and StartNewGame sets player; each test reads
	/// them only after that setup.
	/// </summary>
	protected GameObject player, menuMain, continueButton, quitButton, respawnButton, skipButton;

	protected void OpenMenu() {
		gameManager = BootToMenu();
		// Adds a mono clip of 88200 samples at 44100 Hz (two seconds) named ambient_cave to the
		// first audio element's clips.
		UnityEngine.Object.FindObjectOfType<AudioSystem>().audioElmts[0].clips.Add(AudioClip.Create("ambient_cave", 88200, 1, 44100, false));
		menuMain = GameObject.Find("Main");
		continueButton = MenuButton(menuMain.transform, "Continue", MainMenu.State.RESUME);
		quitButton = MenuButton(menuMain.transform, "Quit", MainMenu.State.INGAME_QUIT);
		respawnButton = MenuButton(menuMain.transform, "Respawn", MainMenu.State.RESPAWN);
		skipButton = MenuButton(menuMain.transform, "Skip", MainMenu.State.SKIP_CINEMATICS);
		menuMain.Add<MenuButtonHandler>();
	}

	// The game started again with the same saves, settings and PlayerPrefs.
	protected void RestartToMenu() {
		// The static settings are written explicitly after the reset, so every restart begins with
		// subtitles on, sensitivity 1 and Y not inverted, whatever an earlier run left there.
		// SaveSystem.Init then runs before the menu boots again.
		Engine.Reset();
		GameManager.SUBTITLES = true;
		ControlSettingsButton.MOUSE_SENSITIVITY = 1;
		ControlSettingsButton.INVERT_Y = false;
		SaveSystem.Init();
		OpenMenu();
	}

	protected void StartNewGame(Action<Transform> build = null) {
		OpenMenu();
		Engine.RegisterScene(ScenePty.Get(ScenePty.Name.SECRET_PATH).GetLevelToLoad(), scene => {
			GameObject root = GameScenes.Make("Level");
			GameScenes.Make("Main Camera", root.transform).Add<Camera>().tag = "MainCamera";
			player = GameScenes.Make("Player", root.transform);
			player.Add<Rigidbody>();
			// A height of 2 puts the feet one unit below the centre, which is what MenuTestFloor's
			// hold at y = 1 assumes.
			player.Add<CapsuleCollider>(c => c.height = 2);
			GameObject eye = GameScenes.Make("Eye", GameScenes.Make("Head", player.transform).transform);
			player.Add<PlayerSounds>();
			player.Add<PlayerUnderwaterDetection>();
			player.Add<PlayerStats>();
			player.Add<PlayerHandler>();
			player.Add<PlayerRigidbodyMove>(p => { p.cameraTransform = eye.transform; p.rotMouseSpeed = 1; });
			GameObject floorPlane = GameScenes.Make("FloorPlane", root.transform);
			floorPlane.Add<FloorPlane>(f => f.plane = GameScenes.Make("Plane", floorPlane.transform));
			GameObject floor = GameScenes.Make("Floor", root.transform);
			// The floor is centred at -0.5 and is 1 thick, so its top is at y = 0. Its 200 by 200
			// size reaches from -100 to 100 in x and z.
			floor.transform.position = new Vector3(0, -0.5f, 0);
			floor.Add<BoxCollider>(b => b.size = new Vector3(200, 1, 200));
			floor.Add<MenuTestFloor>(f => f.body = player.GetComponent<Rigidbody>());
			GameObject checkpoint = GameScenes.Make("Checkpoint", root.transform);
			// The trigger's centre is one unit up and its size is 6×3×6, so it spans y from -0.5
			// to 2.5 and ±3 in x and z around the origin. A player standing at y = 1 on the
			// checkpoint is therefore inside it.
			checkpoint.Add<BoxCollider>(b => { b.isTrigger = true; b.center = Vector3.up; b.size = new Vector3(6, 3, 6); });
			checkpoint.Add<Checkpoint>(c => { c.startLevel = true; c.restartTransform = checkpoint.transform; });
			// Runs after the standard objects exist and before root is activated, so anything a
			// test adds wakes together with the rest of the level.
			build?.Invoke(root.transform);
			root.SetActive(true);
		});
		Click(GameObject.Find("New game"));
		// Fails the test unless, within 2000 steps, the player's world position has been set and
		// the menu has closed.
		Assert.True(Engine.RunUntil(() => PlayerHandler.WORLD_POS_SET && !gameManager.InMenu(), 2000));
	}

	// Opens an options panel of the menu by its button in the main part, the panel's buttons (built by the caller)
	// waking then; its Back button (backButton) saves the settings.
	protected GameObject backButton;
	protected void OpenPanel(MainMenu.State state, Action<Transform> build) {
		// The panel is made inactive and appended as a new menu part bound to the state alone, so
		// it is shown only when the menu enters that state.
		GameObject panel = GameScenes.Make(state.ToString(), MainMenu.script.transform);
		panel.SetActive(false);
		// Append builds a new sequence, so menuParts is replaced by a longer array rather than
		// grown in place.
		MainMenu.script.menuParts = MainMenu.script.menuParts.Append(new MainMenu.MenuPart { gameObject = panel, states = new[] { state } }).ToArray();
		GameObject open = MenuButton(menuMain.transform, "Open " + state, state);
		// Back targets MAIN with saveSettingsOnClick set, so leaving the panel through it is also
		// what saves the settings.
		backButton = MenuButton(panel.transform, "Back", MainMenu.State.MAIN, true);
		build(panel.transform);
		Engine.Step();
		Click(open);
		Engine.Step();
	}

	// A checkpoint effect showing the jump hint where the player stands, and the hint's text (UI_indication).
	protected static TextMeshProUGUI JumpHint(Transform level) {
		// The effect's trigger has the same box as StartNewGame's checkpoint (6×3×6, centred one
		// unit up at the level's origin), so a player starting there is inside both. The returned
		// text is the hint's information text, which the tests read.
		GameObject effect = GameScenes.Make("Jump hint", level);
		effect.Add<BoxCollider>(b => { b.isTrigger = true; b.center = Vector3.up; b.size = new Vector3(6, 3, 6); });
		effect.Add<CheckpointEffect>(c => c.showIndication = CheckpointEffect.ShowIndication.JUMPING);
		GameObject indication = GameScenes.Make("Indication", level);
		UI_indication ui = indication.Add<UI_indication>(u => {
			u.informationObj = GameScenes.Make("Information", indication.transform);
			u.informationText = u.informationObj.Add<TextMeshProUGUI>();
			u.checkpointObj = GameScenes.Make("Checkpoint", indication.transform);
		});
		return ui.informationText;
	}

	protected static GameObject MenuButton(Transform parent, string name, MainMenu.State state, bool saveSettingsOnClick = false) {
		// SetParent with worldPositionStays false keeps the button's local layout values. A null
		// parent is accepted, and MenuDownMovesTheMenuSelection relies on that before Column
		// reparents the buttons.
		GameObject button = new GameObject(name, typeof(RectTransform));
		button.transform.SetParent(parent, false);
		button.Add<Button>();
		button.Add<MenuButton>(b => { b.stateTarget = state; b.saveSettingsOnClick = saveSettingsOnClick; });
		return button;
	}

	// A button with its label as first child, as the settings panels hold them.
	protected static T LabelledButton<T>(Transform parent, Action<T> init) where T : Component {
		// The label is made before anything else under the button, so it is child 0, which is
		// where Label looks for it.
		GameObject button = GameScenes.Make(typeof(T).Name, parent);
		GameScenes.Make("Label", button.transform).Add<TextMeshProUGUI>();
		button.Add<Button>();
		return button.Add<T>(init);
	}

	protected static string Label(Component button) {
		return button.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text;
	}

	protected static void Click(GameObject button) {
		// Invoking onClick calls its listeners directly, without going through the event system or
		// checking whether the button is interactable.
		button.GetComponent<Button>().onClick.Invoke();
	}

	protected static void Press(KeyCode key) {
		// The key is held for exactly one step and released on the next, so code reading it sees a
		// single press.
		Input.SetKey(key, true);
		Engine.Step();
		Input.SetKey(key, false);
		Engine.Step();
	}
}

public class MenuTests : MenuWorldTest {
	[Fact]
	public void EscapePausesTheGameAndQuitSavesAndReturnsToTheMenu() {
		StartNewGame();

		// Escape pauses the game: time stops (timeScale 0) and the menu opens on MAIN with Quit
		// shown.
		Press(KeyCode.Escape);
		Assert.True(gameManager.InMenu());
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal(MainMenu.State.MAIN, MainMenu.script.GetState());
		Assert.True(quitButton.activeInHierarchy);

		Click(quitButton);
		// The level scene is looked up by name before the wait, so the wait can also require that
		// it has been unloaded.
		Scene level = SceneManager.GetSceneByName(ScenePty.Get(ScenePty.Name.SECRET_PATH).GetLevelToLoad());
		Assert.True(Engine.RunUntil(() => gameManager.InMainMenu() && MainMenu.script.GetState() == MainMenu.State.MAIN && !level.isLoaded, 2000));
		Assert.Equal(1f, Time.timeScale);
		// Single also fails when there is no slot or more than one, so quitting must leave exactly
		// one save, with a valid checkpoint and the SECRET_PATH level.
		SaveSlot saved = Assert.Single(SaveSystem.GetSaveSlots());
		Assert.True(saved.checkpointOk);
		Assert.Equal((int)ScenePty.Name.SECRET_PATH, saved.levelId);
		Assert.True(continueButton.activeSelf);
		Assert.False(quitButton.activeSelf);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void InGameMenuOffersRespawnOrDuringACinematicSkip() {
		StartNewGame(level => {
			GameObject cinematics = GameScenes.Make("Cinematics", level);
			GameObject camera = GameScenes.Make("Camera", GameScenes.Make("Cinematic camera", cinematics.transform).transform);
			camera.Add<AudioListener>();
			cinematics.Add<PlayableDirector>();
			cinematics.Add<CinematicsManager>(c => {
				c.cinematicsCamera = camera;
				c.timelineParams = new[] { new TimelineParam { timeline = new PlayableAsset { name = "intro", duration = 20 }, musicName = "menuLoop", endState = IngameState.State.SECRET_PATH_ESCAPE } };
			});
		});
		// Moves the player 50 along x, away from the start checkpoint at the origin, so the
		// respawn shows as x returning to 0 within 200 steps.
		player.transform.position = new Vector3(50, 1, 0);
		Press(KeyCode.Escape);
		Assert.True(respawnButton.activeSelf);
		Assert.False(skipButton.activeSelf);
		Click(respawnButton);
		Assert.False(gameManager.InMenu());
		Assert.Equal(1f, Time.timeScale);
		Assert.True(Engine.RunUntil(() => player.transform.position.x == 0, 200));

		// After the intro has run for 50 steps the player is inactive. The menu then offers Skip
		// instead of Respawn, and skipping moves the story to the timeline's endState.
		GameEventManager.CallCinematicPlay("intro");
		Engine.Run(50);
		Assert.False(player.activeSelf);
		Press(KeyCode.Escape);
		Assert.True(gameManager.InMenu());
		Assert.False(respawnButton.activeSelf);
		Assert.True(skipButton.activeSelf);
		Click(skipButton);
		Assert.False(gameManager.InMenu());
		Assert.Equal(IngameState.State.SECRET_PATH_ESCAPE, IngameStateManager.script.GetStateName());
		Assert.True(Engine.RunUntil(() => !CinematicsManager.IS_PLAYING && player.activeSelf, 100));
		Assert.Empty(Engine.errors);
	}

	static GameObject Column(Transform parent, params GameObject[] buttons) {
		// Buttons are stacked downward from y = 300 in steps of 100; three buttons land at 300,
		// 200 and 100. The first is therefore the highest, and Down moves to the next one.
		// Positions are set after reparenting, so they are world positions.
		for (int i = 0; i < buttons.Length; i++) {
			buttons[i].transform.SetParent(parent, false);
			buttons[i].transform.position = new Vector3(0, 300 - 100 * i, 0);
		}
		return parent.gameObject;
	}

	[Fact]
	public void MenuDownMovesTheMenuSelection() {
		GameScenes.Boot();
		GameObject canvas = GameScenes.Make("Canvas");
		canvas.Add<CanvasGroup>();
		GameObject main = GameScenes.Make("Main", canvas.transform), load = GameScenes.Make("Load", canvas.transform);
		// These buttons are created without a parent; Column places them under their part.
		GameObject newGameButton = MenuButton(null, "New game", MainMenu.State.NEW_GAME), loadButton = MenuButton(null, "Load game", MainMenu.State.LOAD);
		Column(main.transform, newGameButton, loadButton, MenuButton(null, "Options", MainMenu.State.OPTIONS_GRAPHICS));
		GameObject list = Column(GameScenes.Make("List", load.transform).transform, MenuButton(null, "Save 1", MainMenu.State.LOAD), MenuButton(null, "Save 2", MainMenu.State.LOAD), MenuButton(null, "Save 3", MainMenu.State.LOAD));
		Scrollbar scrollbar = GameScenes.Make("Scrollbar", load.transform).Add<Scrollbar>();
		load.Add<LoadSelectionWindow>(w => { w.scrollbar = scrollbar; w.listParent = list.transform; });
		canvas.Add<MainMenu>(m => {
			m.titleImg = GameScenes.Make("Title", canvas.transform).Add<Image>();
			m.menuParts = new[] { new MainMenu.MenuPart { gameObject = main, states = new[] { MainMenu.State.MAIN } }, new MainMenu.MenuPart { gameObject = load, states = new[] { MainMenu.State.LOAD } } };
		});
		GameObject header = GameScenes.Make("Load header", canvas.transform);
		header.Add<Image>();
		GameScenes.Make("Text", header.transform);
		header.Add<MenuDisplayCondition>(c => c.stateTarget = MainMenu.State.LOAD);
		GameObject highlight = new GameObject("Highlight", typeof(RectTransform));
		highlight.transform.SetParent(canvas.transform, false);
		canvas.Add<EventSystem>();
		canvas.Add<EventSystemControls>(e => e.gamepadHighlight = highlight);
		canvas.SetActive(true);
		Assert.True(Engine.RunUntil(() => MainMenu.script.GetState() == MainMenu.State.MAIN, 100));
		Assert.False(header.transform.GetChild(0).gameObject.activeSelf);

		Press(KeyCode.JoystickButton12); // D-Pad Down
		Assert.Equal(loadButton, EventSystem.current.currentSelectedGameObject);
		// The gamepad highlight follows the selection onto the selected button's position.
		Assert.Equal(loadButton.transform.position, highlight.transform.position);
		Press(KeyCode.JoystickButton0); // A: Menu Select
		Assert.Equal(MainMenu.State.LOAD, MainMenu.script.GetState());
		Assert.False(main.activeSelf);
		Assert.True(header.GetComponent<Image>().enabled && header.transform.GetChild(0).gameObject.activeSelf);
		Engine.Run(30);
		// After 30 steps in LOAD the list's scrollbar sits near one end (above 0.95). Two Downs
		// select the third save, and the scrollbar moves to the other end (below 0.05).
		Assert.True(scrollbar.value > 0.95f);
		Press(KeyCode.JoystickButton12);
		Press(KeyCode.JoystickButton12);
		Assert.Equal(list.transform.GetChild(2).gameObject, EventSystemControls.script.GetSelectedObj());
		Engine.Run(30);
		Assert.True(scrollbar.value < 0.05f);

		Press(KeyCode.JoystickButton1); // B: Menu Done
		Assert.Equal(MainMenu.State.MAIN, MainMenu.script.GetState());
		Assert.True(main.activeSelf);
		Assert.Empty(Engine.errors);
	}
}
