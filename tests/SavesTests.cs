/*
 * Checks that new games, checkpoints, the Load menu, Continue, delete and load all go through save
 * files in the data folder. GameWorld boots the shipped scenes to the main menu and builds the
 * player and managers as the main scene. It also writes and reads save files with a
 * BinaryFormatter in Application.persistentDataPath. Saves are written before BootToMenu so that
 * the boot reads them, and OpenLoadMenu is built after the boot. The tests tell the listed saves
 * apart only by their preview sprite, which stands for the save's zone, and step the engine one
 * frame after every click.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SavesTests : WorldTest {
	/// <summary>
	/// Five distinct sprites handed to LoadSystem as its preview images; Listed and ClickSave map
	/// sprite index i to zone i + 1, so previews[2] stands for the zone whose value is 3.
	/// </summary>
	readonly Sprite[] previews = Enumerable.Range(0, 5).Select(i => new Sprite()).ToArray();
	Transform list;
	LoadSelectedWindow selected;

	/// <summary>
	/// Creates a child object called name under parent, adds a T to it and returns that component,
	/// so one line both builds and wires a UI part.
	/// </summary>
	static T Part<T>(string name, Transform parent) where T : Component {
		return GameScenes.Make(name, parent).Add<T>();
	}

	// The menu's Load part: the list of saves (a template button) and the window of the selected save.
	void OpenLoadMenu() {
		// The root is activated only at the end, after every reference of SaveSlotButton,
		// LoadSelectedWindow and LoadSystem has been assigned.
		GameObject root = GameScenes.Make("Load");
		GameObject selection = GameScenes.Make("Selection", root.transform);
		list = GameScenes.Make("List", selection.transform).transform;
		GameObject template = GameScenes.Make("Save", list);
		template.Add<Button>();
		// The clones of this template are read back by Listed and ClickSave through
		// previewImg.sprite, so the preview must be wired on the template itself.
		template.Add<SaveSlotButton>(b => { b.titleText = Part<TextMeshProUGUI>("Title", template.transform); b.descriptionText = Part<TextMeshProUGUI>("Date", template.transform); b.previewImg = Part<Image>("Preview", template.transform); });
		GameObject window = GameScenes.Make("Selected", root.transform);
		GameObject main = GameScenes.Make("Main", window.transform), confirm = GameScenes.Make("Confirm", window.transform);
		selected = window.Add<LoadSelectedWindow>(w => {
			w.titleText = Part<TextMeshProUGUI>("Title", window.transform); w.descriptionText = Part<TextMeshProUGUI>("Date", window.transform); w.previewImg = Part<Image>("Preview", window.transform);
			w.mainButtonParent = main; w.confirmButtonParent = confirm;
			w.loadButton = Part<Button>("Load", main.transform); w.deleteButton = Part<Button>("Delete", main.transform); w.cancelButton = Part<Button>("Cancel", main.transform);
			w.deleteYesButton = Part<Button>("Yes", confirm.transform); w.deleteNoButton = Part<Button>("No", confirm.transform);
		});
		// LoadSystem receives the template to clone, the two windows it switches between and the
		// preview sprites it chooses from.
		root.Add<LoadSystem>(l => { l.LoadButtonTemplate = template; l.selectionWindow = selection; l.selectedWindow = window; l.previewImgPrefabs = previews; });
		root.SetActive(true);
		// One frame lets the activated menu fill the list before the test reads it.
		Engine.Step();
	}

	// The listed saves, top to bottom, by the zone their preview shows.
	ScenePty.Zone[] Listed() {
		// Only active children count, so hidden entries are left out. A sprite missing from
		// previews gives IndexOf -1 and so zone 0.
		return list.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => (ScenePty.Zone)(Array.IndexOf(previews, t.GetComponent<SaveSlotButton>().previewImg.sprite) + 1)).ToArray();
	}

	void Click(Button button) {
		// The handler is invoked directly instead of through input, and one frame then runs
		// whatever the click started.
		button.onClick.Invoke();
		Engine.Step();
	}

	void ClickSave(ScenePty.Zone zone) {
		// Finds the first active entry showing previews[zone - 1]; First throws when no such save
		// is listed, which fails the test.
		Click(list.Cast<Transform>().First(t => t.gameObject.activeSelf && t.GetComponent<SaveSlotButton>().previewImg.sprite == previews[(int)zone - 1]).GetComponent<Button>());
	}

	[Fact]
	public void NewGameWritesASlotThatTheNextCheckpointSaves() {
		// The level has its start checkpoint at x = 0 and a second checkpoint at x = 20 that
		// MoveTo(20) enters.
		Engine.RegisterScene("0_secret_path_part_1", s => { GameWorld.Checkpoint(0, true); GameWorld.Checkpoint(20); });
		GameWorld.BootToMenu();
		GameObject.Find("New game").GetComponent<Button>().onClick.Invoke();
		// New game writes its file at once; Single requires exactly one saveData_*.sav in the
		// folder.
		string file = Path.GetFileName(Directory.GetFiles(DataPath, "saveData_*.sav").Single());
		// No checkpoint has been reached yet, so the slot is not marked as resumable.
		Assert.False(GameWorld.ReadSave(file).checkpointOk);

		GameWorld.WaitForPlayer();
		Assert.Equal(IngameState.State.SECRET_PATH_START, IngameStateManager.script.GetStateName());
		// Entering the second checkpoint's trigger writes the slot, which is then read back from
		// disk with its position, level, state and zone ids.
		GameWorld.MoveTo(20);
		SaveSlot save = GameWorld.ReadSave(file);
		Assert.True(save.checkpointOk);
		Assert.Equal(new Vector3(20, 0, 0), save.GetCheckpointPos());
		Assert.Equal((int)ScenePty.Name.SECRET_PATH, save.levelId);
		Assert.Equal((int)IngameState.State.SECRET_PATH_START, save.stateId);
		Assert.Equal((int)ScenePty.Zone.SECRET_PATH, save.zoneId);
		Assert.Empty(Engine.errors);
	}

	// The saves folder holds saves of this version, an old-version save and settings.sav: the menu lists
	// the current saves newest first, the settings come back at boot, and Continue loads the newest save.
	[Fact]
	public void MenuListsCurrentSavesNewestFirstAndContinueLoadsTheNewest() {
		// The days 1, 3 and 2 give the order b, c, a, newest first.
		GameWorld.WriteSave("a.sav", ScenePty.Zone.CANYON, 1, ScenePty.Name.CANYON_PART_1, IngameState.State.DIA_GRAPPLE_3);
		GameWorld.WriteSave("b.sav", ScenePty.Zone.TRAIN, 3, ScenePty.Name.TRAIN_PART_2, IngameState.State.DIA_HOVER);
		GameWorld.WriteSave("c.sav", ScenePty.Zone.RIVER, 2, ScenePty.Name.RIVER_PART_1, IngameState.State.DIA_RIVER_DOOR);
		// One version below the current one, so d.sav must be left out of the list.
		GameWorld.WriteSave("d.sav", ScenePty.Zone.HEART, 4, ScenePty.Name.HEART_PART_1, IngameState.State.HEART_INSIDE, version: SaveSystem.CURRENT_VERSION_CONTROL - 1);
		// The settings are saved with subtitles off and then switched on only in memory, so
		// reading false after the boot proves they were loaded from settings.sav.
		SaveSystem.SetSettings("subtitles", false);
		SaveSystem.SaveSettings();
		SaveSystem.SetSettings("subtitles", true);

		GameManager gameManager = GameWorld.BootToMenu();
		Assert.False((bool)SaveSystem.GetSettings("subtitles"));
		OpenLoadMenu();
		Assert.Equal(new[] { ScenePty.Zone.TRAIN, ScenePty.Zone.RIVER, ScenePty.Zone.CANYON }, Listed());

		// The Continue button is built here rather than taken from the menu, with its MenuButton
		// aimed at the RESUME state.
		Button resume = GameScenes.Make("Continue").Add<Button>();
		resume.gameObject.Add<MenuButton>(b => b.stateTarget = MainMenu.State.RESUME);
		resume.gameObject.SetActive(true);
		Engine.Step();
		Click(resume);
		// Waits at most 500 frames for the newest save's level (b.sav, day 3) to load.
		Assert.True(Engine.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetSceneByName("3_train_part2").isLoaded, 500));
		Assert.Equal("3_train_part2", gameManager.GetCurrentLevelName());
		Assert.Equal(IngameState.State.DIA_HOVER, IngameStateManager.script.GetStateName());
		Assert.Equal("b.sav", SaveSystem.GetCurrentSaveSlot().GetFileName());
	}

	[Fact]
	public void DeleteRemovesOnlyTheChosenSaveAndLoadRestoresAnother() {
		GameWorld.WriteSave("a.sav", ScenePty.Zone.CANYON, 1, ScenePty.Name.CANYON_PART_2, IngameState.State.CANYON_ENERGY_RESTORED);
		// a.sav is read back, given 90 minutes of play and written again, so the end of the test
		// can check that a later checkpoint keeps the earlier play time.
		SaveSlot played = GameWorld.ReadSave("a.sav");
		played.minSpent = 90;
		using (FileStream f = File.Create(Path.Combine(DataPath, "a.sav"))) new BinaryFormatter().Serialize(f, played);
		GameWorld.WriteSave("b.sav", ScenePty.Zone.TRAIN, 2, ScenePty.Name.TRAIN_PART_1, IngameState.State.DIA_HOVER);
		GameWorld.WriteSave("c.sav", ScenePty.Zone.RIVER, 3, ScenePty.Name.RIVER_PART_1, IngameState.State.DIA_RIVER_DOOR);
		// The scene of a.sav's level is registered with a start checkpoint and one at x = 20 for
		// the later MoveTo.
		Engine.RegisterScene("2_canyon_part2", s => { GameWorld.Checkpoint(0, true); GameWorld.Checkpoint(20); });
		GameManager gameManager = GameWorld.BootToMenu();
		OpenLoadMenu();

		// The first open is cancelled, so the later file check also shows that Cancel deletes
		// nothing.
		ClickSave(ScenePty.Zone.TRAIN);
		Click(selected.cancelButton);
		ClickSave(ScenePty.Zone.TRAIN);
		Click(selected.deleteButton);
		// Deletion needs the Yes button of the confirm group after Delete.
		Click(selected.deleteYesButton);
		// The pattern "?.sav" matches only one-character names, so settings.sav and any other save
		// files do not count; OrderBy fixes the order of the compared names.
		Assert.Equal(new[] { "a.sav", "c.sav" }, Directory.GetFiles(DataPath, "?.sav").Select(Path.GetFileName).OrderBy(f => f));

		Click(selected.cancelButton);
		// After the delete, river (day 3) is listed before canyon (day 1).
		Assert.Equal(new[] { ScenePty.Zone.RIVER, ScenePty.Zone.CANYON }, Listed());
		ClickSave(ScenePty.Zone.CANYON);
		Click(selected.loadButton);
		Assert.True(Engine.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetSceneByName("2_canyon_part2").isLoaded, 500));
		Assert.Equal(IngameState.State.CANYON_ENERGY_RESTORED, IngameStateManager.script.GetStateName());
		Assert.Equal("a.sav", SaveSystem.GetCurrentSaveSlot().GetFileName());
		GameWorld.WaitForPlayer();
		GameWorld.MoveTo(20); // a checkpoint saves
		Assert.Equal(90, GameWorld.ReadSave("a.sav").minSpent); // the earlier play time is kept
	}
}

// The scenes a level needs around it: the shipped ui and menu, the audio with the clips the player plays,
// and the main scene holding the player and the BonusManager, as in the game.
public static class GameWorld {
	/// <summary>
	/// Level clips that the audio scene registers in addition to the menu clips.
	/// </summary>
	static readonly string[] clips = { "ambient_windBreeze", "ambient_cave", "playerWind", "waterCalm", "bonusTaken", "bonusValidate" };

	/// <summary>
	/// Registers the shipped scenes, an audio scene holding the menu and level clips, and a main
	/// scene built by Player, then waits up to 2000 frames for the menu to be in MAIN with every
	/// scene ready.
	/// </summary>
	public static GameManager BootToMenu() {
		GameScenes.Register();
		Engine.RegisterScene("audio", s => GameScenes.Audio(GameScenes.menuClips.Concat(clips).ToArray()));
		Engine.RegisterScene("main", s => Player());
		GameManager gameManager = GameScenes.Boot();
		Assert.True(Engine.RunUntil(() => MainMenu.script != null && MainMenu.script.GetState() == MainMenu.State.MAIN && gameManager.ScenesAreReady(), 2000));
		return gameManager;
	}

	/// <summary>
	/// The camera is tagged MainCamera so that Unity's Camera.main finds it; its Head parent sits
	/// under the player.
	/// </summary>
	public static GameObject Player() {
		GameObject player = GameScenes.Make("Player");
		player.Add<Rigidbody>();
		player.Add<CapsuleCollider>(c => c.height = 2);
		GameObject cam = GameScenes.Make("Main Camera", GameScenes.Make("Head", player.transform).transform);
		cam.tag = "MainCamera";
		cam.Add<Camera>();
		player.Add<PlayerRigidbodyMove>(p => p.cameraTransform = cam.transform);
		player.Add<PlayerSounds>();
		player.Add<PlayerStats>();
		player.Add<PlayerUnderwaterDetection>();
		player.Add<PlayerHandler>();
		// The player is activated only after every component and field is set.
		player.SetActive(true);
		GameObject managers = GameScenes.Make("Managers");
		managers.Add<BonusManager>();
		// FloorPlane gets a child object of the managers as its plane.
		managers.Add<FloorPlane>(f => f.plane = GameScenes.Make("Plane", managers.transform));
		managers.SetActive(true);
		return player;
	}

	// Until the player of the loaded main scene has spawned at a checkpoint.
	public static void WaitForPlayer() {
		// Waits up to 1000 frames for a PlayerHandler to exist and report its world position as
		// set.
		Assert.True(Engine.RunUntil(() => PlayerHandler.script != null && PlayerHandler.WORLD_POS_SET, 1000));
	}

	// The player walks into what is at x.
	public static void MoveTo(float x) {
		// After the teleport, three frames let the physics and the triggers at x react.
		PlayerHandler.script.GetComponent<PlayerRigidbodyMove>().Teleport(new Vector3(x, 0, 0), Quaternion.identity, false);
		Engine.Run(3);
	}

	public static Checkpoint Checkpoint(float x, bool startLevel = false) {
		// The start checkpoint is marked with startLevel; every checkpoint made here skips its
		// floor test, has a falling offset of -10000 and restarts at its own transform.
		return Trigger<Checkpoint>(x, c => { c.startLevel = startLevel; c.bypassFloorTest = true; c.fallingOffset = -1e4f; c.restartTransform = c.transform; });
	}

	public static T Trigger<T>(float x, Action<T> init) where T : Component {
		GameObject obj = GameScenes.Make(typeof(T).Name);
		obj.transform.position = new Vector3(x, 0, 0);
		// A 4 x 4 x 4 trigger box centred at (x, 0, 0), so a teleport to x lands inside it.
		obj.Add<BoxCollider>(b => { b.isTrigger = true; b.size = Vector3.one * 4; });
		T t = obj.Add(init);
		obj.SetActive(true);
		return t;
	}

	// A save file as the game writes it.
	public static void WriteSave(string file, ScenePty.Zone zone, int day, ScenePty.Name level, IngameState.State state, bool finished = false, int version = SaveSystem.CURRENT_VERSION_CONTROL, params MemorialData[] memorials) {
		// The day of the date decides how the menu sorts saves, and version defaults to the
		// current one so that the save is listed.
		SaveSlot slot = new SaveSlot { zoneId = (int)zone, dateTime = new DateTime(2024, 1, day), levelId = (int)level, stateId = (int)state, gameFinished = finished, versionControl = version };
		slot.memorialDatas.AddRange(memorials);
		// File.Create replaces any file of that name, which lets a test rewrite a save it has
		// read.
		using (FileStream f = File.Create(Path.Combine(Application.persistentDataPath, file))) new BinaryFormatter().Serialize(f, slot);
	}

	public static SaveSlot ReadSave(string file) {
		using (FileStream f = File.OpenRead(Path.Combine(Application.persistentDataPath, file))) return (SaveSlot)new BinaryFormatter().Deserialize(f);
	}
}
