// The engine's part of the start: the boot object and the builders of the scenes that the main menu
// needs, holding what a Unity scene would hold as far as the menu and a new game need it.
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class GameScenes {
	/// <summary>
	/// The order of these names is the order of the clips in the one AudioElmt that Audio builds,
	/// so a clip's index is its place in this array.
	/// </summary>
	public static readonly string[] menuClips = { "click", "storyBegins", "Main menu whoosh", "ID_01_00_theo", "ID_01_00_lana", "menuLoop" };

	// An object is built switched off, so that its scripts wake once their fields are set, as in a loaded scene.
	public static GameObject Make(string name, Transform parent = null) {
		GameObject obj = new GameObject(name);
		// With a parent the object stays active itself and wakes only when its inactive root is
		// switched on, so only roots take SetActive(true) once filled.
		if (parent == null) obj.SetActive(false); else obj.transform.SetParent(parent, false);
		return obj;
	}

	/// <summary>
	/// init runs right after AddComponent; on an object that is switched off this comes before the
	/// component's Awake, which is what lets callers set its fields first.
	/// </summary>
	public static T Add<T>(this GameObject obj, Action<T> init = null) where T : Component {
		T component = obj.AddComponent<T>();
		init?.Invoke(component);
		return component;
	}

	public static GameManager Boot(GameManager.BuildType buildType = GameManager.BuildType.STANDALONE) {
		GameObject boot = Make("GameManager");
		boot.Add<SteamManager>();
		boot.Add<Achievements>();
		// The build type and an empty expiration date are set before the object is switched on
		// below, so GameManager's Awake already sees them.
		GameManager gameManager = boot.Add<GameManager>(g => { g.buildType = buildType; g.expirationDate = new GameManager.FullDate(); });
		boot.Add<IngameStateManager>();
		boot.SetActive(true);
		return gameManager;
	}

	public static void Register() {
		Engine.RegisterScene("ui", BuildUi);
		Engine.RegisterScene("audio", BuildAudio);
		// Keyed by the level name ScenePty gives for MENU, so the builder matches whatever name
		// that entry holds.
		Engine.RegisterScene(ScenePty.Get(ScenePty.Name.MENU).GetLevelToLoad(), BuildMenu);
	}

	public static LangSystem Lang(Transform parent = null) {
		GameObject obj = Make("LangSystem", parent);
		// The CSV is read from _Scripts/Lang beside the running program; a missing file throws
		// from File.ReadAllText, and then no LangSystem component is added.
		string csv = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "_Scripts", "Lang", "lang.csv"));
		LangSystem lang = obj.Add<LangSystem>(l => l.csvLangFile = new TextAsset(csv));
		obj.SetActive(true);
		return lang;
	}

	static void BuildUi(Scene scene) {
		GameObject canvas = Make("Canvas");
		Lang(canvas.transform);

		GameObject cinematics = Make("UI_Cinematics", canvas.transform);
		cinematics.Add<UI_Cinematics>(c => {
			c.fullscreenImg = Make("Fullscreen", cinematics.transform).Add<Image>();
			c.subtitleText = Make("Subtitles", cinematics.transform).Add<TextMeshProUGUI>();
			// Make adds a plain Transform, but the stripes need RectTransforms, so they are made
			// with that type from the start; otherwise these casts would throw.
			c.stripes = new[] { (RectTransform)new GameObject("Stripe top", typeof(RectTransform)).transform, (RectTransform)new GameObject("Stripe bottom", typeof(RectTransform)).transform };
			// SetParent with false keeps their local values rather than their world pose.
			foreach (RectTransform stripe in c.stripes) stripe.SetParent(cinematics.transform, false);
		});

		GameObject loading = Make("LoadingUI", canvas.transform);
		loading.Add<LoadingUI>(l => {
			l.loadingObj = Make("Loading", loading.transform);
			l.loadingObj.Add<CanvasGroup>();
			l.logoCanvasGroup = Make("Logo", l.loadingObj.transform).Add<CanvasGroup>();
			l.loopCanvasGroup = Make("Loop", l.loadingObj.transform).Add<CanvasGroup>();
		});

		GameObject menu = Make("MainMenu", canvas.transform);
		menu.Add<CanvasGroup>();
		GameObject mainPart = Make("Main", menu.transform);
		GameObject newGame = Make("New game", mainPart.transform);
		newGame.Add<Button>();
		// Program finds this button by its name "New game" and clicks it; its target state is
		// NEW_GAME.
		newGame.Add<MenuButton>(b => b.stateTarget = MainMenu.State.NEW_GAME);
		menu.Add<MainMenu>(m => {
			m.titleImg = Make("Title", menu.transform).Add<Image>();
			// Only the Main part exists, listed for the MAIN state; Program waits for MainMenu to
			// report MAIN before it clicks.
			m.menuParts = new[] { new MainMenu.MenuPart { gameObject = mainPart, states = new[] { MainMenu.State.MAIN } } };
		});
		// Switching on the Canvas wakes everything under it together, after every field above is
		// set.
		canvas.SetActive(true);
	}

	// Missing art: each clip is a silent placeholder of two seconds.
	public static AudioSystem Audio(string[] clipNames, Transform parent = null) {
		GameObject obj = Make("AudioSystem", parent);
		AudioSystem audioSystem = obj.Add<AudioSystem>(a => {
			// One group of eight players with the EFFECTS volume plays every clip.
			a.audioGroups = new List<AudioGroup> { new AudioGroup { name = "Sounds", size = 8, volumeType = AudioParams.VolumeType.EFFECTS } };
			AudioElmt elmt = new AudioElmt { clips = new List<AudioClip>() };
			// 88200 samples at 44100 Hz on one channel is 88200 / 44100 = 2 seconds; all clips
			// share one AudioElmt whose groupIndex stays 0, the Sounds group.
			foreach (string clipName in clipNames) elmt.clips.Add(AudioClip.Create(clipName, 88200, 1, 44100, false));
			a.audioElmts = new List<AudioElmt> { elmt };
		});
		// With a parent the caller switches its root on; without one this object is its own root.
		if (parent == null) obj.SetActive(true);
		return audioSystem;
	}

	static void BuildAudio(Scene scene) {
		GameObject root = Make("Audio");
		root.Add<AudioParams>();
		// AudioParams, which AudioGroup.Init reads for the group's volume, shares this root with
		// the AudioSystem, and both wake when the root is switched on.
		Audio(menuClips, root.transform);
		root.SetActive(true);
	}

	static void BuildMenu(Scene scene) {
		GameObject root = Make("Menu");
		root.Add<BonusManager>();
		GameObject menuCamera = Make("Menu Camera", root.transform);
		menuCamera.Add<Animator>();
		GameObject loop = Make("Menu loop", root.transform);
		// 441000 samples at 44100 Hz make a silent ten-second loop for the menu music source.
		loop.Add<AudioSource>(s => { s.clip = AudioClip.Create("menuLoop", 441000, 1, 44100, false); s.loop = true; });
		AudioPty loopAudioPty = loop.Add<AudioPty>(p => p.mainMenuAudio = true);
		// The handler's references and timers are all set before the root is switched on below.
		root.Add<MenuSceneHandler>(h => {
			h.menuCameraObj = menuCamera;
			h.loopAudioPty = loopAudioPty;
			h.timer_traveling = 3f;
			h.timer_whoosh = 1f;
			h.timer_loadScene = 5f;
		});
		root.SetActive(true);
	}
}
