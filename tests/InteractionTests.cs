/*
 * Checks the player's interactions with objects in front of him. Each job boots a level with a
 * player, and most also build the indication UI, place interactables 3 units before his eye and
 * press E through simulated input. They cover the electric panel lighting its lamp and changing
 * the story state, and which interaction types act once and again after a respawn. They also cover
 * the Minos hearts destroyed one per dialog, the HUD's checkpoint flash, grapnels, hidden screen
 * and underwater effect, and the bird indicator following its spot on screen.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Xunit;

public class InteractionTests : WorldTest {
	/// <summary>
	/// Builds the prompt UI: an information object with its text, and a checkpoint object that the
	/// HUD test watches flash.
	/// </summary>
	static UI_indication Indication() {
		GameObject obj = GameScenes.Make("Indication");
		UI_indication indication = obj.Add<UI_indication>(i => {
			i.informationObj = GameScenes.Make("Information", obj.transform);
			i.informationText = i.informationObj.Add<TextMeshProUGUI>();
			i.checkpointObj = GameScenes.Make("Checkpoint", obj.transform);
			i.checkpointObj.Add<Image>();
			i.checkpointObj.Add<UI_checkpoint>();
		});
		obj.SetActive(true);
		return indication;
	}

	// An interactable on the "Interaction" layer, 3 in front of the player's eye (moved `x` aside), with its lamp.
	static GameObject Interactable(PlayerRigidbodyMove player, float x, Action<Interaction> init) {
		GameObject obj = GameScenes.Make("Interactable");
		obj.layer = LayerMask.NameToLayer("Interaction");
		obj.transform.position = player.cameraTransform.position + new Vector3(x, 0, 3);
		obj.Add<BoxCollider>();
		obj.Add<Animator>();
		obj.Add<Animation>(a => a.clip = new AnimationClip { length = 1 });
		// A material with a yellow emission; the panel test expects it black until it is switched
		// on and yellow afterwards.
		MeshRenderer lamp = obj.Add<MeshRenderer>(r => { r.sharedMaterial = new Material((Shader)null); r.sharedMaterial.SetColor("_EmissionColor", Color.yellow); });
		ParticleSystem sparks = GameScenes.Make("Sparks", obj.transform).Add<ParticleSystem>();
		// Stopped here so the panel test can see the sparks start only once the panel is switched
		// on.
		sparks.Stop();
		GameObject lampLight = GameScenes.Make("Light", obj.transform);
		obj.Add<Interaction>(i => { i.lampMeshRenderer = lamp; i.lampLight = lampLight; i.particleSystem = sparks; init(i); });
		return obj;
	}

	/// <summary>
	/// Holds the key for exactly one step, then runs two more so the reaction settles before the
	/// asserts.
	/// </summary>
	static void Press(KeyCode key) {
		Input.SetKey(key, true);
		Engine.Step();
		Input.SetKey(key, false);
		Engine.Run(2);
	}

	[Fact]
	public void ElectricPanelPromptsThenLightsUpWhenThePlayerPressesInteraction() {
		StoryRig.Boot(IngameState.State.DIA_GRAPPLE_3);
		GameScenes.Lang();
		UI_indication indication = Indication();
		AudioTests.Sounds(2, 1f, "electricSpark");
		PlayerRigidbodyMove player = StoryRig.Player();
		GameObject panel = Interactable(player, 0, i => {
			i.type = Interaction.Type.ELECTRIC_PANEL;
			i.hasIngameStateCondition = true;
			i.ingameStateCondition = IngameState.State.DIA_GRAPPLE_3;
			i.changeIngameState = true;
			i.newIngameState = IngameState.State.CANYON_ENERGY_RESTORED;
		});
		Material lamp = panel.GetComponent<MeshRenderer>().material;
		GameObject lampLight = panel.transform.Find("Light").gameObject;
		panel.SetActive(true);
		Engine.Run(3);
		Assert.True(indication.informationObj.activeSelf);
		Assert.Equal("Press X to open", indication.informationText.text);
		// Off until used: the emission starts black and the light inactive.
		Assert.Equal(Color.black, lamp.GetColor("_EmissionColor"));
		Assert.False(lampLight.activeSelf);

		Press(KeyCode.E);
		Assert.Equal("Press E to open", indication.informationText.text);
		Assert.True(panel.GetComponent<Animator>().GetBool("IsOn"));
		// The state changes at once on the press; the prompt hides, the sound plays and the lamp
		// lights within the next 30 frames.
		Assert.Equal(IngameState.State.CANYON_ENERGY_RESTORED, IngameStateManager.script.GetStateName());
		Engine.Run(30);
		Assert.False(indication.informationObj.activeSelf);
		Assert.NotNull(AudioTests.Playing("electricSpark"));
		Assert.Equal(Color.yellow, lamp.GetColor("_EmissionColor"));
		Assert.True(lampLight.activeSelf);
		Assert.True(panel.GetComponentInChildren<ParticleSystem>().isPlaying);
		Assert.Empty(Engine.errors);
	}

	[Theory]
	[InlineData(Interaction.Type.TAKE, 1, false)]
	[InlineData(Interaction.Type.PLAY_ANIM, 0, false)]
	[InlineData(Interaction.Type.COUNTERWEIGHT, 1, true)]
	public void InteractionActsOnceAndAgainAfterARespawnUnlessItsOpeningIsKept(Interaction.Type type, int triggers, bool againAfterRespawn) {
		StoryRig.Boot(IngameState.State.DIA_READY_FOR_HOVER);
		GameScenes.Lang();
		GameObject prompt = Indication().informationObj;
		PlayerRigidbodyMove player = StoryRig.Player();
		GameObject obj = Interactable(player, 0, i => { i.type = type; i.changeIngameState = true; i.newIngameState = IngameState.State.DIA_HOVER; });
		obj.SetActive(true);
		int raised = 0;
		// Counts 1 for an event of the tested type and 100 for any other, so a single stray event
		// of another type shows as a jump of 100.
		GameEventManager.InteractionTrigger onTrigger = t => raised += t == type ? 1 : 100;
		GameEventManager.OnInteractionTrigger += onTrigger;

		Engine.Step();
		Assert.True(prompt.activeSelf);
		// E twice: the second press checks that the interaction does not act again.
		Press(KeyCode.E);
		Press(KeyCode.E);
		Assert.Equal(IngameState.State.DIA_HOVER, IngameStateManager.script.GetStateName());
		Assert.Equal(triggers, raised);
		// TAKE removes the object; the other types keep it and play its animation with IsOn set.
		Assert.Equal(type != Interaction.Type.TAKE, obj.activeSelf);
		Assert.Equal(type != Interaction.Type.TAKE, obj.GetComponent<Animation>().isPlaying);
		Assert.Equal(type != Interaction.Type.TAKE, obj.GetComponent<Animator>().GetBool("IsOn"));
		Engine.Run(10);
		Assert.False(prompt.activeSelf);

		// F5 respawns the player; only the counterweight prompts again and raises one more event
		// when pressed.
		Press(KeyCode.F5);
		Assert.Equal(againAfterRespawn, prompt.activeSelf);
		Press(KeyCode.E);
		// The handler is removed before the count is checked, so a failing assert cannot leave it
		// on the static event for later tests.
		GameEventManager.OnInteractionTrigger -= onTrigger;
		Assert.Equal(triggers + (againAfterRespawn ? 1 : 0), raised);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void MinosHeartsAreDestroyedOneByOneAfterEachDialogThenTheStateChanges() {
		StoryRig.Boot(IngameState.State.HEART_INSIDE_INFECTED);
		GameScenes.Lang();
		StoryRig.CinematicsUI();
		AudioTests.Sounds(8, 2f, "ID_26_02_theo", "ID_26_02_lana", "ID_26_03_theo", "ID_26_03_lana", "minosDestroy");
		PlayerRigidbodyMove player = StoryRig.Player();
		Vector3 start = player.transform.position;
		Material[] hearts = new Material[3];
		for (int h = 0; h < 3; h++) {
			// Hearts sit 10 units apart along x, each 3 units before the eye at the start
			// position, so teleporting 10 along x puts the next one in front.
			GameObject heart = Interactable(player, 10 * h, i => i.type = Interaction.Type.MINOS_DESTRUCTION);
			heart.Add<HeartBeat>(b => b.beatAnimCurve = new AnimationCurve());
			heart.SetActive(true);
			hearts[h] = heart.GetComponent<MeshRenderer>().material;
		}
		Engine.Step();

		Press(KeyCode.E);
		Assert.NotNull(AudioTests.Playing("ID_26_02_lana"));
		Assert.NotNull(AudioTests.Playing("minosDestroy"));
		player.Teleport(start + Vector3.right * 10, Quaternion.identity, false);
		// Pressed while the first dialog plays; the asserts show this press leaves the second
		// heart intact.
		Press(KeyCode.E);
		Engine.Run(100);
		Assert.True(hearts[0].GetFloat("_Dead") > 0.5f);
		Assert.Equal(0f, hearts[1].GetFloat("_Dead"));
		// Pressed again after 100 frames, this one acts and starts the next dialog.
		Press(KeyCode.E);
		Assert.NotNull(AudioTests.Playing("ID_26_03_theo"));

		player.Teleport(start + Vector3.right * 20, Quaternion.identity, false);
		Press(KeyCode.E);
		// The state stays until the last heart is destroyed, which needs another press after
		// waiting.
		Assert.Equal(IngameState.State.HEART_INSIDE_INFECTED, IngameStateManager.script.GetStateName());
		Engine.Run(100);
		Press(KeyCode.E);
		Assert.Equal(IngameState.State.HEART_MINOS_DESTROYED, IngameStateManager.script.GetStateName());
		Assert.True(hearts[1].GetFloat("_Dead") > 0.5f);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void HudFlashesTheCheckpointShowsTheGrapnelsAndTheUnderwaterEffect() {
		StoryRig.Boot(IngameState.State.SECRET_PATH_GRAPPLE);
		StoryRig.CinematicsUI();
		GameObject checkpointFlash = Indication().checkpointObj;
		GameObject hud = GameScenes.Make("HUD");
		GameObject screen = GameScenes.Make("Central screen", hud.transform);
		GameObject[] grapnels = new GameObject[3];
		// Three grapnel markers; in SECRET_PATH_GRAPPLE only the first is shown, white with half
		// alpha.
		for (int g = 0; g < 3; g++) (grapnels[g] = GameScenes.Make("Grapnel", screen.transform)).Add<Image>();
		hud.Add<UI_CentralScreen>(c => {
			c.parentObj = screen;
			c.hover = GameScenes.Make("Hover", screen.transform).Add<Image>().gameObject;
			c.grabLock = GameScenes.Make("Lock", screen.transform).Add<Image>().gameObject;
			c.grappels = grapnels;
			c.lockElmts = new[] { StoryRig.Ui("Lock part", screen.transform) };
			c.lockElmts[0].Add<Image>();
		});
		GameObject underwater = GameScenes.Make("Underwater", hud.transform);
		hud.Add<UI_SpecialEffects>(e => e.underwaterParent = underwater);
		hud.SetActive(true);
		PlayerRigidbodyMove player = StoryRig.Player();

		// The checkpoint flash is on at the level start, fades to about half alpha after 40 frames
		// and is gone after 80.
		Assert.True(checkpointFlash.activeSelf);
		Engine.Run(40);
		Assert.InRange(checkpointFlash.GetComponent<Image>().color.a, 0.3f, 0.7f);
		Engine.Run(40);
		Assert.False(checkpointFlash.activeSelf);

		Assert.True(screen.activeSelf);
		Assert.Equal(new[] { true, false, false }, Array.ConvertAll(grapnels, g => g.activeSelf));
		Assert.Equal(new Color(1, 1, 1, 0.5f), grapnels[0].GetComponent<Image>().color);
		Assert.False(screen.transform.Find("Hover").GetComponent<Image>().enabled);
		// Escape hides the central screen and a second Escape brings it back.
		Press(KeyCode.Escape);
		Assert.False(screen.activeSelf);
		Press(KeyCode.Escape);
		Assert.True(screen.activeSelf);

		GameObject water = GameScenes.Make("Water");
		water.layer = LayerMask.NameToLayer("Water");
		water.transform.position = player.transform.position;
		// A Water-layer box around the player turns the underwater effect on within 5 frames;
		// disabling the box turns the effect off within 50.
		water.Add<BoxCollider>(b => b.size = new Vector3(10, 10, 10));
		water.SetActive(true);
		Assert.False(underwater.activeSelf);
		Assert.True(Engine.RunUntil(() => underwater.activeSelf, 5));
		water.SetActive(false);
		Assert.True(Engine.RunUntil(() => !underwater.activeSelf, 50));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void BirdIndicatorShowsWhereTheBirdWhistlesInView() {
		StoryRig.Boot(IngameState.State.SECRET_PATH_GRAPPLE);
		GameObject camera = GameScenes.Make("Main Camera");
		camera.tag = "MainCamera";
		camera.Add<Camera>();
		camera.SetActive(true);
		GameObject spot = GameScenes.Make("Spot");
		// The spot lies 50 units along z, before an unrotated camera; turning the camera 180
		// degrees puts it behind and hides the indicator.
		spot.transform.position = new Vector3(0, 0, 50);
		spot.Add<BirdSpot>(b => { b.stateName = IngameState.State.SECRET_PATH_GRAPPLE; b.leavingPos = new Transform[0]; });
		spot.SetActive(true);
		GameObject bird = GameScenes.Make("Bird");
		bird.Add<Rigidbody>();
		bird.Add<Bird>(b => { b.birdObj = GameScenes.Make("Body", bird.transform); b.birdAnimator = b.birdObj.Add<Animator>(); b.birdWings = new GameObject[0]; b.flyingY = new AnimationCurve(); });
		bird.SetActive(true);
		GameObject ui = GameScenes.Make("UI_Bird");
		UI_Bird indicator = ui.Add<UI_Bird>(u => {
			u.indicationImg = StoryRig.Ui("Indication", ui.transform).Add<Image>();
			u.indicationBlinkImg = StoryRig.Ui("Blink", ui.transform).Add<Image>();
			u.color = Color.white;
		});
		ui.SetActive(true);

		Engine.Run(5);
		Assert.True(indicator.indicationImg.gameObject.activeSelf);
		Vector3 screenPos = Camera.main.WorldToScreenPoint(spot.transform.position);
		// The indicator's x matches the spot's screen x to 3 decimal places.
		Assert.Equal(screenPos.x, indicator.indicationImg.rectTransform.position.x, 3);
		Assert.Equal(1f, indicator.indicationImg.color.a);
		camera.transform.rotation = Quaternion.Euler(0, 180, 0);
		Engine.Step();
		Assert.False(indicator.indicationImg.gameObject.activeSelf);
		Assert.Empty(Engine.errors);
	}
}
