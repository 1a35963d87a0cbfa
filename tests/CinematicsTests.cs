/*
 * Drives CinematicsManager through GameEventManager calls and checks what a cinematic does around
 * it. The PlayableDirector plays the named timeline with its music and stripes. At the end, the
 * manager raises OnCinematicEnd, loads the set scene or sets the end state, and gives the player
 * back. Also checked are skipping from the in-game menu, stopping subtitles while fades and
 * stripes run, and level objects that show, hide, fade or play music during a timeline. Most tests
 * boot the story at SECRET_PATH_GRAPPLE with StoryRig and build the cinematics UI before the
 * cinematic.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class CinematicsTests : WorldTest {
	/// <summary>
	/// Gives the manager its own camera with an AudioListener under a rig. playOnAwake is off, so
	/// nothing plays until CallCinematicPlay names a timeline.
	/// </summary>
	static PlayableDirector Cinematics(Vector3 cameraPos, params TimelineParam[] timelines) {
		GameObject obj = GameScenes.Make("Cinematics");
		PlayableDirector director = obj.Add<PlayableDirector>(d => d.playOnAwake = false);
		GameObject camera = GameScenes.Make("Camera", GameScenes.Make("Rig", obj.transform).transform);
		camera.transform.position = cameraPos;
		camera.Add<Camera>();
		camera.Add<AudioListener>();
		obj.Add<CinematicsManager>(c => { c.cinematicsCamera = camera; c.timelineParams = timelines; });
		obj.SetActive(true);
		return director;
	}

	[Fact]
	public void CinematicPlaysItsTimelineMusicAndStripesThenLoadsItsScene() {
		GameManager gameManager = StoryRig.Boot(IngameState.State.SECRET_PATH_GRAPPLE);
		RectTransform stripe = StoryRig.CinematicsUI().stripes[0];
		AudioTests.Sounds(2, 10f, "introMusic");
		// With two timelines, the manager has to find intro by its name rather than take the
		// first.
		PlayableDirector director = Cinematics(Vector3.zero,
			new TimelineParam { timeline = new PlayableAsset { name = "other", duration = 1 } },
			new TimelineParam { timeline = new PlayableAsset { name = "intro", duration = 3 }, musicName = "introMusic", endType = TimelineParam.EndType.LOAD_SCENE, sceneName = ScenePty.Name.HUB });
		Engine.Run(5);
		List<string> ended = new List<string>();
		GameEventManager.CinematicEnd onEnd = n => ended.Add(n);
		// The handler is kept in a variable so it can be taken off the static event afterwards;
		// left attached, it would outlive this test.
		GameEventManager.OnCinematicEnd += onEnd;

		GameEventManager.CallCinematicPlay("intro");
		// Taken right after the call, so the 2.95 to 3.05 window measures the timeline's 3 s.
		float start = Time.time;
		Assert.True(CinematicsManager.IS_PLAYING);
		Assert.Equal("intro", director.playableAsset.name);
		Assert.Equal(PlayState.Playing, director.state);
		Assert.NotNull(AudioTests.Playing("introMusic"));
		Engine.Run(60);
		Assert.True(stripe.gameObject.activeSelf);
		Assert.Equal(100f, stripe.sizeDelta.y);

		Assert.True(Engine.RunUntil(() => !CinematicsManager.IS_PLAYING, 200));
		GameEventManager.OnCinematicEnd -= onEnd;
		Assert.InRange(Time.time - start, 2.95f, 3.05f);
		Assert.Equal(new[] { "intro" }, ended);
		// LOAD_SCENE with ScenePty.Name.HUB makes 1_hub the current level as soon as the cinematic
		// ends; the scene itself loads, and the stripes go, over the following steps.
		Assert.Equal("1_hub", gameManager.GetCurrentLevelName());
		Assert.True(Engine.RunUntil(() => SceneManager.GetSceneByName("1_hub").isLoaded && !stripe.gameObject.activeSelf, 100));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void SkipFromTheInGameMenuSetsTheEndStateAndGivesThePlayerBackAtTheCamera() {
		StoryRig.Boot(IngameState.State.SECRET_PATH_GRAPPLE);
		StoryRig.CinematicsUI();
		AudioTests.Sounds(2, 30f, "click", "escapeMusic");
		GameObject menu = GameScenes.Make("MainMenu");
		GameObject part = GameScenes.Make("Part", menu.transform);
		Button skip = GameScenes.Make("Skip", part.transform).Add<Button>();
		skip.gameObject.Add<MenuButton>(b => b.stateTarget = MainMenu.State.SKIP_CINEMATICS);
		menu.Add<MainMenu>(m => {
			m.titleImg = GameScenes.Make("Title", menu.transform).Add<Image>();
			m.menuParts = new[] { new MainMenu.MenuPart { gameObject = part, states = new[] { MainMenu.State.MAIN } } };
		});
		menu.SetActive(true);
		PlayerRigidbodyMove player = StoryRig.Player();
		// The cinematics camera stands at (10, 1.3, 0); at the end the player is put at its x and
		// z with y 0.
		PlayableDirector director = Cinematics(new Vector3(10, 1.3f, 0),
			new TimelineParam { timeline = new PlayableAsset { name = "escape", duration = 20 }, musicName = "escapeMusic", endState = IngameState.State.FOUND_DIA });

		GameEventManager.CallCinematicPlay("escape");
		Engine.Run(50);
		Assert.False(player.gameObject.activeSelf);
		// Escape held for a single step opens the in-game menu, which stops time.
		Input.SetKey(KeyCode.Escape, true);
		Engine.Step();
		Input.SetKey(KeyCode.Escape, false);
		Assert.Equal(0f, Time.timeScale);
		Assert.True(part.activeSelf);
		// Skipping sets the end state within the click and moves the director close to the end of
		// its 20 s.
		skip.onClick.Invoke();

		Assert.Equal(IngameState.State.FOUND_DIA, IngameStateManager.script.GetStateName());
		Assert.True(Engine.RunUntil(() => !CinematicsManager.IS_PLAYING, 40));
		Assert.True(player.gameObject.activeSelf);
		Assert.Equal(new Vector3(10, 0, 0), player.transform.position);
		Assert.InRange(director.time, 19.5, 20);
		Engine.Run(100);
		Assert.Null(AudioTests.Playing("escapeMusic")); // faded out and stopped
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void StoppingSubtitlesLeavesTheFadeAndStripesRunning() {
		GameScenes.Lang();
		UI_Cinematics ui = StoryRig.CinematicsUI();
		Engine.Step();
		int faded = 0;
		// The first pass stops the subtitle directly while the fade and stripes go in. The second
		// ends it through its audio while they go out. Either way the fade and stripes finish on
		// their own: alpha 1 with stripes at 100, then alpha 0 with stripes hidden.
		foreach (bool byAudioEnd in new[] { false, true }) {
			GameEventManager.CallLaunchSubtitle("ID_26_02");
			GameEventManager.CallLaunchCinematicsFade(!byAudioEnd, () => faded++, 1f);
			GameEventManager.CallLaunchCinematicsStripes(!byAudioEnd);
			Engine.Run(10);
			if (byAudioEnd) GameEventManager.CallAudioEnd("ID_26_02_theo"); else GameEventManager.CallStopSubtitle();
			Engine.Run(60);
			Assert.Equal(byAudioEnd ? 0f : 1f, ui.fullscreenImg.color.a);
			Assert.Equal(!byAudioEnd, ui.stripes[0].gameObject.activeSelf);
			if (!byAudioEnd) Assert.Equal(100f, ui.stripes[0].sizeDelta.y);
		}
		// The fade callback runs once per pass.
		Assert.Equal(2, faded);
		Assert.Equal(string.Empty, ui.subtitleText.text);
	}

	[Fact]
	public void TimelineObjectsFollowTheCinematic() {
		StoryRig.Boot(IngameState.State.SECRET_PATH_GRAPPLE);
		Image fullscreen = StoryRig.CinematicsUI().fullscreenImg;
		AudioTests.Sounds(2, 10f, "theme");
		Cinematics(Vector3.zero, new TimelineParam { timeline = new PlayableAsset { name = "intro", duration = 3 } });
		GameObject root = GameScenes.Make("Level");
		GameObject hidden = GameScenes.Make("Hidden in cinematics", root.transform);
		hidden.Add<CinematicsDisactive>();
		GameObject prop = GameScenes.Make("Prop", hidden.transform);
		GameObject only = GameScenes.Make("Only", root.transform);
		only.Add<CinematicsOnly>();
		GameObject fade = GameScenes.Make("Fade", root.transform);
		// With a specialTimer of 0.5 s, the full-screen image is opaque 30 steps later.
		fade.Add<CinematicsFade>(f => { f.fadeIn = true; f.hasSpecialTimer = true; f.specialTimer = 0.5f; });
		GameObject music = GameScenes.Make("Music", root.transform);
		music.Add<CinematicsMusic>(m => m.musicName = "theme");
		root.SetActive(true);
		// With no cinematic playing for 250 steps, the cinematics-only objects have switched
		// themselves off.
		Engine.Run(250);
		Assert.False(only.activeSelf || fade.activeSelf || music.activeSelf);
		Assert.Equal(0f, fullscreen.color.a);

		GameEventManager.CallCinematicPlay("intro");
		Assert.False(prop.activeSelf);
		// Switching these on is enough to start the music.
		foreach (GameObject track in new[] { only, fade, music }) track.SetActive(true); // the timeline's activation tracks
		Assert.NotNull(AudioTests.Playing("theme"));
		Engine.Run(30);
		Assert.Equal(1f, fullscreen.color.a);
		Assert.True(Engine.RunUntil(() => !CinematicsManager.IS_PLAYING, 200));
		Assert.False(only.activeSelf);
		Assert.Empty(Engine.errors);
	}
}
