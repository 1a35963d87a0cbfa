/*
 * Checks which scenes a level brings in when it is required. Streamed lists every scene except the
 * fixed ones, in ordinal order, with scenes held in memory but not loaded in brackets. The first
 * test walks the player through scene triggers from the secret path to the hub to the canyon. The
 * theory calls CallRequiredLevel directly for different builds, riding phases and forced memory
 * scenes.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StreamingTests : WorldTest {
	// The game scenes: loaded ones by name, the ones held in memory (loaded, not activated) in brackets.
	static string Streamed() {
		string[] fixedScenes = { "Untitled", "ui", "audio", "environment", "main" };
		// Ordinal order compares character codes, so "2_canyon_part1" comes before
		// "2_canyon_part1_transition" and the digit prefixes sort the levels.
		return string.Join(" ", Enumerable.Range(0, SceneManager.sceneCount).Select(SceneManager.GetSceneAt).Where(s => !fixedScenes.Contains(s.name))
			.OrderBy(s => s.name, StringComparer.Ordinal).Select(s => s.isLoaded ? s.name : "(" + s.name + ")"));
	}

	[Fact]
	public void SceneTriggerStreamsTheLevelItsScenesAndItsMemoryScene() {
		GameObject hubArt = null;
		Engine.RegisterScene("0_secret_path_part_1", s => {
			GameWorld.Checkpoint(0, true);
			// A trigger at x = 20 requires HUB, and the hub scene has a trigger at x = 40 that
			// requires CANYON_PART_1.
			GameWorld.Trigger<SceneTrigger>(20, t => t.sceneRequired = ScenePty.Name.HUB);
		});
		Engine.RegisterScene("1_hub", s => {
			GameObject hub = GameScenes.Make("Hub");
			hubArt = GameScenes.Make("Hub art", hub.transform);
			hub.Add<SceneHub>();
			hub.SetActive(true);
			GameWorld.Trigger<SceneTrigger>(40, t => t.sceneRequired = ScenePty.Name.CANYON_PART_1);
		});
		GameManager gameManager = GameWorld.BootToMenu();
		int ridingReloads = 0;
		GameEventManager.ReloadRidingLevel reload = () => ridingReloads++;
		GameEventManager.OnReloadRidingLevel += reload;
		SaveSystem.LaunchNewSlot();
		gameManager.LoadInitLevel("0_secret_path_part_1");
		GameWorld.WaitForPlayer();
		Engine.Run(20);
		// After the start only the level and its transition are loaded, and the hub waits in
		// memory.
		Assert.Equal("0_secret_path_part_1 (1_hub) 1_transition_secret_path", Streamed());

		GameWorld.MoveTo(20);
		Engine.Run(40);
		Assert.Equal("1_hub", gameManager.GetCurrentLevelName());
		// In the hub, every hub transition is loaded and the previous level is kept in memory.
		Assert.Equal("(0_secret_path_part_1) 1_hub 1_transition_canyon 1_transition_heart 1_transition_river 1_transition_secret_path 1_transition_train 4_river_ride_transition", Streamed());
		Assert.True(hubArt.activeSelf);

		GameWorld.MoveTo(40);
		Engine.Run(40);
		// Leaving for the canyon drops the secret path, holds canyon part 2 in memory and hides
		// the hub art.
		Assert.Equal("1_hub 1_transition_canyon 2_canyon_part1 2_canyon_part1_transition (2_canyon_part2) 2_canyon_ride_transition", Streamed());
		Assert.False(hubArt.activeSelf);
		// Unsubscribed before the asserts, so a failing assert leaves no handler on the static
		// event.
		GameEventManager.OnReloadRidingLevel -= reload;
		Assert.Equal(2, ridingReloads);
		Assert.Empty(Engine.errors);
	}

	// Which scenes a required level brings: the ride memory scene in a riding phase, a forced memory scene,
	// no CANYON_PART_2 in a DEMO build; ReloadRidingLevel only when a riding level is among them.
	[Theory]
	[InlineData(GameManager.BuildType.STANDALONE, true, ScenePty.Name.CANYON_PART_3, ScenePty.Name.EMPTY, true, "(2_canyon_part1) 2_canyon_part2_transition 2_canyon_part3 2_canyon_part3_transition 2_canyon_ride_transition")]
	[InlineData(GameManager.BuildType.STANDALONE, false, ScenePty.Name.CANYON_PART_2, ScenePty.Name.TRAIN_PART_1, false, "2_canyon_part1_transition 2_canyon_part2 2_canyon_part2_transition (3_train_part1)")]
	[InlineData(GameManager.BuildType.DEMO, false, ScenePty.Name.CANYON_PART_1, ScenePty.Name.EMPTY, true, "1_hub 1_transition_canyon 2_canyon_part1 2_canyon_part1_transition 2_canyon_ride_transition")]
	public void RequiredLevelBringsItsScenes(GameManager.BuildType build, bool riding, ScenePty.Name level, ScenePty.Name forcedMemory, bool reloadsRiding, string scenes) {
		GameScenes.Boot(build);
		Engine.Step();
		IngameStateManager.script.SetRidingPhase(riding);
		bool reloaded = false;
		GameEventManager.ReloadRidingLevel reload = () => reloaded = true;
		// Subscribed only around the CallRequiredLevel call, so reloaded records only a
		// ReloadRidingLevel raised during that call.
		GameEventManager.OnReloadRidingLevel += reload;
		GameEventManager.CallRequiredLevel(ScenePty.Get(level).GetLevelToLoad(), ScenePty.Get(forcedMemory).GetLevelToLoad());
		GameEventManager.OnReloadRidingLevel -= reload;
		// 40 frames let the loads finish before the list is read.
		Engine.Run(40);
		Assert.Equal(scenes, Streamed());
		Assert.Equal(reloadsRiding, reloaded);
	}
}
