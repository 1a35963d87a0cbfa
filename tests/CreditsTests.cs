/*
 * Runs the end-of-game path. Booting straight into the credits scene saves the game as finished,
 * and the credits show each ending picture while the panel scrolls. The game then loads the
 * warning scene and, once its image is done, returns to the main menu. Scenes are registered on
 * Engine with builders that wire their handlers, and a LoadingUI is built so the loading screen
 * can be watched between scenes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class CreditsTests : WorldTest {
	[Fact]
	public void CreditsScrollThroughTheEndingPicturesThenTheGameGoesBackToTheMenu() {
		Sprite[] pictures = { new Sprite(), new Sprite(), new Sprite() };
		Image picture = null;
		Engine.RegisterScene("7_credits", scene => {
			GameObject root = GameScenes.Make("Credits");
			picture = StoryRig.Ui("Picture", root.transform).Add<Image>();
			root.Add<CreditsHandler>(c => {
				c.creditImg = picture;
				c.fadeImg = StoryRig.Ui("Fade", root.transform).Add<Image>();
				c.endingImgs = pictures;
				c.scrollPanelTransform = (RectTransform)StoryRig.Ui("Scroll", root.transform).transform;
				c.scrollSpeed = 100;
				// At scrollSpeed 100, a scrollEndingY of 600 matches the roughly 6 s the credits
				// take before the warning scene, as asserted below.
				c.scrollEndingY = 600;
			});
			root.SetActive(true);
		});
		Engine.RegisterScene("7_memorial_warning", scene => GameScenes.Make("Warning").Add<LoadMenuWhenClipEnds>(l => l.type = LoadMenuWhenClipEnds.Type.IMAGE).gameObject.SetActive(true));
		StoryRig.CinematicsUI();
		GameObject loadingUI = GameScenes.Make("LoadingUI");
		GameObject loading = GameScenes.Make("Loading", loadingUI.transform);
		loading.Add<CanvasGroup>();
		loadingUI.Add<LoadingUI>(l => {
			l.loadingObj = loading;
			l.logoCanvasGroup = GameScenes.Make("Logo", loading.transform).Add<CanvasGroup>();
			l.loopCanvasGroup = GameScenes.Make("Loop", loading.transform).Add<CanvasGroup>();
		});
		loadingUI.SetActive(true);
		GameManager gameManager = StoryRig.Boot(IngameState.State.BACK_TO_FARM, ScenePty.Name.CREDITS);
		SaveSystem.LaunchNewSlot();
		string file = SaveSystem.GetCurrentSaveSlot().GetFileName();

		Assert.True(Engine.RunUntil(() => picture != null && picture.sprite == pictures[0], 20));
		Assert.True(GameWorld.ReadSave(file).gameFinished); // saved at the credits, with no player
		float start = Time.time;
		Engine.Run(160);
		Assert.Same(pictures[1], picture.sprite);
		Assert.True(Engine.RunUntil(() => gameManager.GetCurrentLevelName() == "7_memorial_warning", 200));
		Assert.InRange(Time.time - start, 5.9f, 6.1f);
		Assert.False(loading.activeSelf);

		// The loading screen shows again about 12 s after the first picture, when the warning
		// scene hands back to the menu.
		Assert.True(Engine.RunUntil(() => loading.activeSelf, 400));
		Assert.InRange(Time.time - start, 11.9f, 12.2f);
		Assert.True(Engine.RunUntil(() => gameManager.InMainMenu(), 60));
		Assert.True(Engine.RunUntil(() => !loading.activeSelf, 200));
		Assert.True(SceneManager.GetSceneByName("menu").isLoaded);
		Assert.False(SceneManager.GetSceneByName("7_credits").isLoaded);
		Assert.Empty(Engine.errors);
	}
}
