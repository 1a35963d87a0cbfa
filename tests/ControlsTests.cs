/*
 * Exercises the controls through the menu: rebinding keys and axis halves, the remap timeout, the
 * reset button, the invert-Y toggle and mouse sensitivity. Each is checked in play and again after
 * a restart to the menu. OpenControls builds ControlSettings and then opens the controls panel.
 * Each test builds that panel's buttons in a callback, so it keeps references to them.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ControlsTests : MenuWorldTest {
	// The controls (ControlSettings and the maps kept in PlayerPrefs) for the whole game, and the controls panel.
	void OpenControls(System.Action<Transform> build) {
		GameObject controls = GameScenes.Make("Controls");
		controls.Add<ControlSettings>(c => {
			// The PlayerPrefs store is what carries the maps across RestartToMenu.
			c.userDataStore_PlayerPrefs = controls.Add<Rewired.Data.UserDataStore_PlayerPrefs>();
			c.keyboardPart = GameScenes.Make("Keyboard", controls.transform);
			c.controllerPart = GameScenes.Make("Controller", controls.transform);
		});
		controls.SetActive(true);
		OpenPanel(MainMenu.State.OPTIONS_CONTROLS, build);
	}

	static ControlSettingsButton KeyButton(Transform panel, string actionName, string axisDescriptiveName = null) {
		// An axis button names one half of its axis by that half's descriptive name; without one,
		// the button maps a plain action.
		return LabelledButton<ControlSettingsButton>(panel, b => { b.actionName = actionName; b.isAxis = axisDescriptiveName != null; b.axisDescriptiveName = axisDescriptiveName; });
	}

	[Fact]
	public void RemappedJumpKeyJumpsAndChangesTheLabelAndTheHint() {
		TextMeshProUGUI hint = null;
		ControlSettingsButton jump = null;
		StartNewGame(level => hint = JumpHint(level));
		IngameStateManager.script.SetState(IngameState.State.SECRET_PATH_ESCAPE);
		Press(KeyCode.W);
		Engine.Run(5);
		// Before any remap, the hint names the default Space key.
		Assert.Equal("Press Space to jump", hint.text);

		Press(KeyCode.Escape);
		OpenControls(panel => jump = KeyButton(panel, "Jump"));
		Assert.Equal("Space", Label(jump));
		Click(jump.gameObject);
		// The underscore shows the button is waiting, and the next key pressed becomes the
		// binding.
		Assert.Equal("_", Label(jump));
		Press(KeyCode.K);
		Assert.Equal("K", Label(jump));
		Press(KeyCode.Escape);
		Assert.False(gameManager.InMenu());

		// Space no longer jumps, so the player stays at height 1, while K lifts it above 2.
		Press(KeyCode.Space);
		Engine.Run(5);
		Assert.Equal(1f, player.transform.position.y, 2);
		Assert.Equal("Press K to jump", hint.text);
		Press(KeyCode.K);
		Engine.Run(5);
		Assert.True(player.transform.position.y > 2);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void RemapTimesOutAndTheMapsAreKeptAndReset() {
		ControlSettingsButton backward = null, fire = null;
		GameObject reset = null;
		OpenMenu();
		OpenControls(panel => {
			backward = KeyButton(panel, "Move Straight", "Backward");
			fire = KeyButton(panel, "Fire");
		});
		Assert.Equal("S", Label(backward));
		Assert.Equal("Left Mouse Button", Label(fire));
		Click(backward.gameObject);
		Engine.Run(260); // the 5 s timeout: the next key is not mapped
		Press(KeyCode.J);
		Assert.Equal("S", Label(backward));

		Click(backward.gameObject);
		Press(KeyCode.DownArrow);
		Assert.Equal("DownArrow", Label(backward));
		// Only the Backward half of the axis moved; Forward keeps W.
		Assert.Equal("DownArrow", ControlSettings.GetName("Move Straight", true, "Backward"));
		Assert.Equal("W", ControlSettings.GetName("Move Straight", true, "Forward"));

		RestartToMenu();
		OpenControls(panel => {
			backward = KeyButton(panel, "Move Straight", "Backward");
			reset = LabelledButton<ResetButton>(panel, null).gameObject;
		});
		Assert.Equal("DownArrow", Label(backward));
		// Reset brings the default S back, and the next restart shows it was saved.
		Click(reset);
		Assert.Equal("S", Label(backward));

		RestartToMenu(); // the reset is kept
		OpenControls(panel => backward = KeyButton(panel, "Move Straight", "Backward"));
		Assert.Equal("S", Label(backward));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void SensitivityAndInvertYAreKeptAndTurnTheView() {
		Slider sensitivity = null;
		ControlSettingsButton invertY = null;
		System.Action<Transform> build = panel => {
			invertY = LabelledButton<ControlSettingsButton>(panel, b => b.type = ControlSettingsButton.Type.INVERT_Y_AXIS);
			GameObject slider = GameScenes.Make("Sensitivity", panel);
			sensitivity = slider.Add<Slider>(s => s.maxValue = 5);
			slider.Add<ControlSettingsButton>(b => b.type = ControlSettingsButton.Type.MOUSE_SENSITIVITY);
		};
		StartNewGame();
		Transform eye = player.transform.Find("Head/Eye");
		Press(KeyCode.Escape);
		OpenControls(build);
		Assert.Equal("Off", Label(invertY));
		Assert.Equal(1f, sensitivity.value);
		Click(invertY.gameObject);
		sensitivity.value = 2;
		Assert.Equal("On", Label(invertY));
		Click(backButton);
		Press(KeyCode.Escape);

		// With sensitivity 2 and Y inverted, a Mouse Y of 3 held for one step turns the eye by 6
		// degrees (3 times 2), with the sign the inversion gives.
		float pitch = eye.localEulerAngles.x;
		Input.SetAxisRaw("Mouse Y", 3);
		Engine.Step();
		Input.SetAxisRaw("Mouse Y", 0);
		Engine.Step();
		Assert.Equal(6f, Mathf.DeltaAngle(pitch, eye.localEulerAngles.x), 1);

		RestartToMenu();
		OpenControls(build);
		Assert.Equal("On", Label(invertY));
		Assert.Equal(2f, sensitivity.value);
		Assert.Empty(Engine.errors);
	}
}
