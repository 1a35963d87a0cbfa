/*
 * Checks start-up through a GameManager. A normal boot reaches the main menu with the ui, audio
 * and menu scenes loaded and no main scene, and the cinematics overlay fades to clear. A test
 * build whose expiry date has passed disables its own object before loading any scene.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BootTests : WorldTest {
	[Fact]
	public void BootLoadsTheMenuScenesAndFadesTheOverlayOut() {
		GameManager gameManager = BootToMenu();

		Assert.True(gameManager.InMainMenu());
		foreach (string scene in new[] { "ui", "audio", "menu" }) Assert.True(SceneManager.GetSceneByName(scene).isLoaded, scene);
		Assert.False(SceneManager.GetSceneByName("main").IsValid());
		UnityEngine.UI.Image overlay = UnityEngine.Object.FindObjectOfType<UI_Cinematics>().fullscreenImg;
		Engine.RunUntil(() => overlay.color.a == 0, 500);
		Assert.Equal(0f, overlay.color.a);
	}

	[Fact]
	public void TestBuildPastItsExpiryDateSwitchesItselfOff() {
		GameScenes.Register();
		GameObject boot = GameScenes.Make("GameManager");
		boot.AddComponent<SteamManager>();
		boot.AddComponent<Achievements>();
		GameManager gameManager = boot.AddComponent<GameManager>();
		gameManager.buildType = GameManager.BuildType.TEST;
		gameManager.expirationDate = new GameManager.FullDate { year = 2020, month = 1, day = 1 };
		boot.AddComponent<IngameStateManager>();
		// Activation comes last, so the components wake with buildType and expirationDate already
		// set.
		boot.SetActive(true);
		Engine.Run(50);

		Assert.False(boot.activeSelf);
		Assert.False(SceneManager.GetSceneByName("ui").IsValid());
	}
}
