/*
 * Checks that displayed text follows the chosen language. The jobs cover a LangGet label, the
 * language button in the options menu and whether its choice survives a restart. They also cover
 * the jump hint naming the key of the device last used, and subtitles in French.
 */
using TMPro;
using UnityEngine;
using Xunit;

public class LanguageTests : MenuWorldTest {
	[Fact]
	public void LangGetLabelShowsTheKeysTextAndChangesWithTheLanguage() {
		LangSystem lang = GameScenes.Lang();
		GameObject label = GameScenes.Make("Label");
		TextMeshProUGUI text = label.Add<TextMeshProUGUI>();
		label.Add<LangGet>(g => g.dataRef = "information.rideCanyon");
		label.SetActive(true);
		Assert.Equal("Ride down the canyon", text.text);

		// Changing the language rewrites the label already shown.
		lang.ChangeLanguageIndex(1);
		Assert.Equal("Dévalez le canyon", text.text);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void LanguageButtonStepsThroughTheLanguagesAndKeepsTheChoice() {
		GeneralSettingsButton button = null;
		OpenMenu();
		OpenPanel(MainMenu.State.OPTIONS_LANGUAGE, panel => button = LabelledButton<GeneralSettingsButton>(panel, b => b.type = GeneralSettingsButton.Type.LANGUAGE));
		Assert.Equal("English", Label(button));
		Click(button.gameObject);
		Assert.Equal("Français", Label(button));
		Click(button.gameObject);
		Assert.Equal("English", Label(button));
		// A third click leaves Français selected before backing out, and the restart below must
		// keep it.
		Click(button.gameObject);
		Click(backButton);

		RestartToMenu();
		OpenPanel(MainMenu.State.OPTIONS_LANGUAGE, panel => button = LabelledButton<GeneralSettingsButton>(panel, b => b.type = GeneralSettingsButton.Type.LANGUAGE));
		Assert.Equal("Français", Label(button));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void HintShowsTheKeyNameInPlaceOfVar0() {
		TextMeshProUGUI hint = null;
		StartNewGame(level => hint = JumpHint(level));
		// W first, so the keyboard is the device in use.
		Press(KeyCode.W);
		Engine.Run(5);
		Assert.Equal("Press Space to jump", hint.text);

		Press(KeyCode.JoystickButton10); // the gamepad is used: its own hint
		Assert.Equal("Press A to jump", hint.text);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void SubtitlesShowEachLineAtItsStartTimeInTheCurrentLanguage() {
		BootToMenu();
		LangSystem.script.SetLanguageIndex(1);
		TextMeshProUGUI subtitles = Object.FindObjectOfType<UI_Cinematics>().subtitleText;
		GameEventManager.CallLaunchSubtitle("ID_26_02");
		// Each line replaces the last once its start time is reached; the second is shown by 150
		// frames.
		Engine.Run(50);
		Assert.Equal("Et d'un. Plus que deux.", subtitles.text);
		Engine.Run(100);
		Assert.Equal("Vite, Theo. Ça se propage.", subtitles.text);
	}
}
