/*
 * Holds StoryRig, the shared builders that story jobs use to put a boot object, the cinematics UI
 * and a player into a level, and the dialog jobs built on them. Each builder fills components
 * inside its Add callbacks before activating the object, so the components start with their fields
 * already set. The dialog jobs check that a walk-talking trigger limits the player to walking for
 * the length of its sound and changes state only when asked. They also check that subtitles follow
 * their timing whatever the current culture.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Xunit;

// What a level holds for the story jobs: the boot object started in a level, the cinematics UI, the player.
public static class StoryRig {
	/// <summary>
	/// Sets forceParams with the level and state to start in, plus a default FullDate for
	/// expirationDate, before the object is activated.
	/// </summary>
	public static GameManager Boot(IngameState.State state, ScenePty.Name level = ScenePty.Name.SECRET_PATH) {
		GameObject boot = GameScenes.Make("GameManager");
		boot.Add<SteamManager>();
		boot.Add<Achievements>();
		GameManager gameManager = boot.Add<GameManager>(g => { g.forceParams = true; g.initLevel = level; g.ingameState = state; g.expirationDate = new GameManager.FullDate(); });
		boot.Add<IngameStateManager>();
		boot.SetActive(true);
		return gameManager;
	}

	// A UI object (with a RectTransform, as the UI's are) under `parent`.
	public static GameObject Ui(string name, Transform parent) {
		GameObject obj = new GameObject(name, typeof(RectTransform));
		// Passing false keeps the local position, rotation and scale, so the UI object sits at its
		// parent's origin.
		obj.transform.SetParent(parent, false);
		return obj;
	}

	public static UI_Cinematics CinematicsUI() {
		GameObject obj = GameScenes.Make("UI_Cinematics");
		UI_Cinematics ui = obj.Add<UI_Cinematics>(c => {
			c.fullscreenImg = GameScenes.Make("Fullscreen", obj.transform).Add<Image>();
			c.subtitleText = GameScenes.Make("Subtitles", obj.transform).Add<TextMeshProUGUI>();
			c.stripes = new[] { (RectTransform)Ui("Stripe", obj.transform).transform };
			c.stripes[0].sizeDelta = new Vector2(0, 100);
		});
		obj.SetActive(true);
		return ui;
	}

	public static PlayerRigidbodyMove Player() {
		GameObject cam = GameScenes.Make("Main Camera");
		// The tag lets Camera.main find this camera.
		cam.tag = "MainCamera";
		cam.Add<Camera>();
		GameObject floorPlane = GameScenes.Make("FloorPlane");
		floorPlane.Add<FloorPlane>(f => f.plane = GameScenes.Make("Plane", floorPlane.transform));
		GameObject floor = GameScenes.Make("Floor", floorPlane.transform);
		// A 100 by 1 by 100 box centred half a unit down, so its top face lies at y = 0.
		floor.Add<BoxCollider>(b => { b.size = new Vector3(100, 1, 100); b.center = Vector3.down * 0.5f; });
		GameObject checkpoint = GameScenes.Make("Checkpoint", floorPlane.transform);
		checkpoint.Add<BoxCollider>(b => { b.isTrigger = true; b.size = new Vector3(4, 4, 4); });
		checkpoint.Add<Checkpoint>(c => { c.restartTransform = checkpoint.transform; c.startLevel = true; c.bypassFloorTest = true; });
		cam.SetActive(true);
		floorPlane.SetActive(true);

		GameObject player = GameScenes.Make("Player");
		player.layer = LayerMask.NameToLayer("Player");
		player.Add<Rigidbody>();
		player.Add<CapsuleCollider>(c => c.height = 2);
		Transform eye = GameScenes.Make("Eye", GameScenes.Make("Head", player.transform).transform).transform;
		player.Add<PlayerUnderwaterDetection>();
		player.Add<PlayerSounds>();
		PlayerRigidbodyMove move = player.Add<PlayerRigidbodyMove>(m => m.cameraTransform = eye);
		player.Add<PlayerHandler>();
		player.SetActive(true);
		Physics.gravity = Vector3.zero; // no collision solver here: the floor that holds the player up
		// Waits up to 100 steps for PlayerHandler to report its world position as set, so callers
		// get a player already placed.
		Assert.True(Engine.RunUntil(() => PlayerHandler.WORLD_POS_SET, 100));
		return move;
	}
}

public class DialogTests : WorldTest {
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void WalkTalkingDialogShowsItsSubtitlesThenLiftsWalkOnlyAndSetsItsStateAtItsSoundsEnd(bool changeState) {
		StoryRig.Boot(IngameState.State.SECRET_PATH_GRAPPLE);
		GameScenes.Lang().SetLanguageIndex(1);
		TextMeshProUGUI subtitles = StoryRig.CinematicsUI().subtitleText;
		// Both voice parts of ID_01_00; the 8f here matches the roughly 8 s until walk-only is
		// lifted below.
		AudioTests.Sounds(4, 8f, "ID_01_00_theo", "ID_01_00_lana");
		PlayerRigidbodyMove player = StoryRig.Player();
		Assert.False(player.IsWalkOnly());

		GameObject dialog = GameScenes.Make("Dialog");
		// The 4-unit trigger at the player's own position puts him inside it as soon as it is
		// active, and its state condition equals the booted state, so the dialog starts at once.
		dialog.transform.position = player.transform.position;
		dialog.Add<BoxCollider>(b => { b.isTrigger = true; b.size = new Vector3(4, 4, 4); });
		dialog.Add<DialogTrigger>(d => {
			d.type = DialogTrigger.Type.WALK_TALKING;
			d.clipName = "ID_01_00";
			d.bypassFloorControl = true;
			d.ingameStateCondition = IngameState.State.SECRET_PATH_GRAPPLE;
			d.changeIngameStateAtEnd = changeState;
			d.endingNewState = IngameState.State.FOUND_DIA;
		});
		dialog.SetActive(true);
		Assert.True(Engine.RunUntil(() => player.IsWalkOnly(), 10));
		float start = Time.time;
		Assert.NotNull(AudioTests.Playing("ID_01_00_lana"));

		Engine.Run(50);
		Assert.Equal("Theo, réveille-toi ! Papy n'est pas à la maison.", subtitles.text);
		Engine.Run(150);
		Assert.Equal("Il a dû reprendre le vieux chemin.", subtitles.text);
		Assert.True(player.IsWalkOnly());
		// Mid-dialog the state is unchanged; any change waits for the sound's end.
		Assert.Equal(IngameState.State.SECRET_PATH_GRAPPLE, IngameStateManager.script.GetStateName());

		Assert.True(Engine.RunUntil(() => !player.IsWalkOnly(), 400));
		Assert.InRange(Time.time - start, 7.9f, 8.1f);
		Assert.Equal(string.Empty, subtitles.text);
		// Only the changeState case moves to FOUND_DIA.
		Assert.Equal(changeState ? IngameState.State.FOUND_DIA : IngameState.State.SECRET_PATH_GRAPPLE, IngameStateManager.script.GetStateName());
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void SubtitleStartsAtTheSecondsAfterTheLastColonOfItsKey() {
		CultureInfo culture = CultureInfo.CurrentCulture;
		// fr-FR writes decimals with a comma, so this checks that the start seconds in the key are
		// read the same whatever the current culture; the finally puts the culture back for other
		// tests.
		CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
		try {
			GameScenes.Boot();
			GameScenes.Lang();
			TextMeshProUGUI subtitles = StoryRig.CinematicsUI().subtitleText;
			// One step first, so the cinematics UI has started before the subtitle event is
			// raised.
			Engine.Step();
			GameEventManager.CallLaunchSubtitle("ID_26_02");
			Engine.Run(120);
			Assert.Equal("One down. Two more to go.", subtitles.text);
			Engine.Run(15);
			Assert.Equal("Hurry, Theo. It's spreading.", subtitles.text);
		} finally {
			CultureInfo.CurrentCulture = culture;
		}
	}
}
