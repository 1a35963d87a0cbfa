/*
 * Checks memorial bonuses from pickup to save. A scene registered on Engine places checkpoints and
 * Bonus triggers at x positions, and GameWorld moves the player along x and reads the save files
 * back. A memorial taken is held until the next checkpoint writes it to the current slot, and a
 * respawn releases it. The menu's chapter banners count memorials per zone, and replay loads a
 * chapter into the finished save.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MemorialsTests : WorldTest {
	static GameObject Memorial(float x) {
		GameObject art = null;
		// Returns the memorial art placed under a Bonus trigger at `x`, the object that hides once
		// it is taken.
		GameWorld.Trigger<Bonus>(x, b => art = GameScenes.Make("Memorial", b.transform));
		return art;
	}

	[Fact]
	public void BonusTakenIsValidatedAtTheNextCheckpointAndSaved() {
		GameObject memorial = null;
		Engine.RegisterScene("0_secret_path_part_1", s => { GameWorld.Checkpoint(0, true); memorial = Memorial(10); GameWorld.Checkpoint(20); GameWorld.Checkpoint(30); });
		// Another save with its own memorial, so the checks below can tell this game's count from
		// a count mixed with other saves.
		GameWorld.WriteSave("other.sav", ScenePty.Zone.SECRET_PATH, 1, ScenePty.Name.SECRET_PATH, IngameState.State.SECRET_PATH_START, false, SaveSystem.CURRENT_VERSION_CONTROL,
			new MemorialData(new Vector3(50, 0, 0), ScenePty.Zone.SECRET_PATH));
		GameManager gameManager = GameWorld.BootToMenu();
		SaveSystem.LaunchNewSlot();
		string file = SaveSystem.GetCurrentSaveSlot().GetFileName();
		gameManager.LoadInitLevel("0_secret_path_part_1");
		GameWorld.WaitForPlayer();

		GameWorld.MoveTo(10);
		Assert.False(memorial.activeSelf);
		// Taken but not yet in the save: only the checkpoint at 20 writes it.
		Assert.Empty(GameWorld.ReadSave(file).memorialDatas);
		GameWorld.MoveTo(20);
		MemorialData saved = GameWorld.ReadSave(file).memorialDatas.Single();
		Assert.Equal(ScenePty.Zone.SECRET_PATH, saved.zone);
		// The saved id_X is the memorial's x, 10.
		Assert.Equal(10, saved.id_X);
		Assert.Equal(1, BonusManager.script.GetNbMemorials(ScenePty.Zone.SECRET_PATH));

		for (int i = 0; i < 2; i++) { // the in-game menu opened and closed keeps the memorials of this game, not those of another save
			Input.SetKey(KeyCode.Escape, true);
			Engine.Run(2);
			Input.SetKey(KeyCode.Escape, false);
			Engine.Run(2);
		}
		Assert.False(gameManager.InMenu());
		Assert.Equal(1, BonusManager.script.GetNbMemorials(ScenePty.Zone.SECRET_PATH));
		GameWorld.MoveTo(30);
		// Passing another checkpoint does not write the same memorial twice.
		Assert.Single(GameWorld.ReadSave(file).memorialDatas);
		Assert.Empty(Engine.errors);
	}

	// One memorial is held at a time until a checkpoint; dying releases it; one the save holds starts taken.
	[Fact]
	public void HeldBonusIsReleasedOnRespawnAndSavedOnesStartTaken() {
		GameObject first = null, second = null, known = null;
		Engine.RegisterScene("0_secret_path_part_1", s => { GameWorld.Checkpoint(0, true); first = Memorial(10); second = Memorial(20); known = Memorial(32); });
		GameManager gameManager = GameWorld.BootToMenu();
		SaveSystem.LaunchNewSlot();
		SaveSystem.GetCurrentSaveSlot().memorialDatas.Add(new MemorialData(new Vector3(30, 0, 0), ScenePty.Zone.SECRET_PATH));
		gameManager.LoadInitLevel("0_secret_path_part_1");
		GameWorld.WaitForPlayer();
		// The entry added to the slot before loading makes this memorial start hidden.
		Assert.False(known.activeSelf);

		GameWorld.MoveTo(10);
		GameWorld.MoveTo(20);
		Assert.False(first.activeSelf);
		// Reaching the second while the first is held leaves the second in place.
		Assert.True(second.activeSelf);
		// F5 respawns with no checkpoint passed since the first memorial, so the held memorial
		// comes back and the count stays at the one the save held.
		Input.SetKey(KeyCode.F5, true);
		Engine.Run(2);
		Input.SetKey(KeyCode.F5, false);
		Assert.True(first.activeSelf);
		Assert.Equal(1, BonusManager.script.GetNbMemorials(ScenePty.Zone.SECRET_PATH));
	}

	[Fact]
	public void MenuBannersCountMemorialsPerZoneAndReplayRewritesTheFinishedSave() {
		GameWorld.WriteSave("a.sav", ScenePty.Zone.CANYON, 1, ScenePty.Name.CANYON_PART_2, IngameState.State.CANYON_ENERGY_RESTORED, false, SaveSystem.CURRENT_VERSION_CONTROL,
			new MemorialData(new Vector3(1, 0, 0), ScenePty.Zone.CANYON), new MemorialData(new Vector3(2, 0, 0), ScenePty.Zone.CANYON));
		GameWorld.WriteSave("b.sav", ScenePty.Zone.HEART, 2, ScenePty.Name.FARM, IngameState.State.BACK_TO_FARM, true, SaveSystem.CURRENT_VERSION_CONTROL,
			new MemorialData(new Vector3(1, 0, 0), ScenePty.Zone.CANYON), new MemorialData(new Vector3(5, 0, 0), ScenePty.Zone.TRAIN));
		Engine.RegisterScene("2_canyon_part1", s => GameWorld.Checkpoint(0, true));
		GameWorld.BootToMenu();

		GameObject chapter = GameScenes.Make("Canyon");
		Image[] banners = Enumerable.Range(0, 3).Select(i => GameScenes.Make("Banner", chapter.transform).Add<Image>()).ToArray();
		Button button = chapter.Add<Button>();
		chapter.Add<MemorialElmtButton>(m => {
			m.zone = ScenePty.Zone.CANYON; m.banners = banners; m.bannerColor_OK = Color.green; m.bannerColor_KO = Color.red;
			m.unlockedParent = GameScenes.Make("Unlocked", chapter.transform); m.lockedParent = GameScenes.Make("Locked", chapter.transform);
		});
		chapter.SetActive(true);
		// The first two banners show green and the third red.
		Assert.Equal(new[] { Color.green, Color.green, Color.red }, banners.Select(b => b.color));
		Assert.True(button.interactable);

		// Replaying the chapter loads its first level in DIA_GRAPPLE_3 and rewrites b.sav, the
		// finished save, keeping gameFinished set; a.sav keeps its level.
		button.onClick.Invoke();
		GameWorld.WaitForPlayer();
		Assert.Equal("2_canyon_part1", GameManager.script.GetCurrentLevelName());
		Assert.Equal(IngameState.State.DIA_GRAPPLE_3, IngameStateManager.script.GetStateName());
		SaveSlot replayed = GameWorld.ReadSave("b.sav");
		Assert.Equal((int)ScenePty.Name.CANYON_PART_1, replayed.levelId);
		Assert.Equal((int)IngameState.State.DIA_GRAPPLE_3, replayed.stateId);
		Assert.True(replayed.gameFinished);
		Assert.Equal((int)ScenePty.Name.CANYON_PART_2, GameWorld.ReadSave("a.sav").levelId);
	}
}
