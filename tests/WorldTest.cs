using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test gets an empty world, a fresh persistent data folder and the game's statics as at start.
public abstract class WorldTest : IDisposable {
	/// <summary>
	/// There is a new folder per test instance, so saves never carry over between tests.
	/// </summary>
	readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	protected WorldTest() {
		Directory.CreateDirectory(dataPath);
		// This setting is process-wide, like the statics below, so tests must not run in parallel.
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataPath);
		Engine.Reset();
		// Statics outlive a test, so each is set back to its start value.
		GameManager.SUBTITLES = true;
		GameManager.SCREENSHOT_MODE = false;
		PlayerHandler.WORLD_POS_SET = false;
		SporeTrigger.hasPlayerInside = SporeTrigger.isMinosFinalInfection = false;
		CinematicsManager.IS_PLAYING = AudioSystem.IS_READY = HeartBeat.CURRENTLY_PLAYING_AUDIO = false;
		ControlSettingsButton.MOUSE_SENSITIVITY = ControlSettingsButton.JOYSTICK_SENSITIVITY = 1f;
		ControlSettingsButton.INVERT_Y = false;
		// No save slot is current, as at start
		typeof(SaveSystem).GetField("currentSlotId", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -1);
		// These run after the slot id is reset, so they start with no current slot.
		SaveSystem.Init();
		SaveSystem.LoadFiles();
	}

	public void Dispose() {
		Engine.Reset();
		Directory.Delete(dataPath, true);
	}

	protected string DataPath { get { return dataPath; } }

	// The main menu of the shipped start, with the ui, audio and menu scenes loaded.
	protected GameManager BootToMenu(GameManager.BuildType buildType = GameManager.BuildType.STANDALONE) {
		GameScenes.Register();
		GameManager gameManager = GameScenes.Boot(buildType);
		Assert.True(Engine.RunUntil(() => MainMenu.script != null && MainMenu.script.GetState() == MainMenu.State.MAIN && gameManager.ScenesAreReady(), 2000));
		return gameManager;
	}
}
