/*
 * Checks the player statistics that GameEventManager events carry: falls and time per zone, which
 * are also written to the save, and the air time and height of a jump. Each test subscribes
 * recorder delegates to static events and removes them in finally, so later tests don't feed these
 * lists.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class StatsTests : PlayerWorldTest {
	// Falls and time are counted per zone and kept in the save; a checkpoint of another zone closes the zone's figures.
	[Fact]
	public void FallsAndTimePerZoneAreKeptInTheSave() {
		List<string> ended = new List<string>();
		// Records the zone, the falls and only whether the time passed 3 seconds, which keeps the
		// string the same from run to run.
		GameEventManager.EndZoneParams end = (zone, falls, time) => ended.Add(zone + " " + falls + " " + (time > 3));
		GameEventManager.OnEndZoneParams += end;
		try {
			SaveSystem.LaunchNewSlot();
			Ingame(IngameState.State.SECRET_PATH_ESCAPE);
			// A teleport to x = 300 drops the player; getting back to x = 0 on the ground means a
			// respawn at the checkpoint, which counts one fall.
			move.Teleport(new Vector3(300, 0, 0), Quaternion.identity);
			Assert.True(RunUntil(() => player.transform.position.x == 0 && move.OnGround(), 400));
			Assert.Equal(1, PlayerStats.script.GetLastZoneFallCount());
			// Reloading the files reads the slot from disk rather than from memory.
			SaveSystem.LoadFiles();
			SaveSlot slot = SaveSystem.GetSaveSlots()[0];
			Assert.Equal(1, slot.lastZoneFallCount);
			Assert.True(slot.lastZoneTimerSec > 3);
			// The player is still in the same zone, so the zone has not ended.
			Assert.Empty(ended);

			string canyon = ScenePty.Get(ScenePty.Name.CANYON_PART_1).GetLevelToLoad();
			Engine.RegisterScene(canyon, s => {
				Box("Canyon floor", new Vector3(0, -0.5f, 0), new Vector3(200, 1, 200));
				MakeCheckpoint("Canyon", new Vector3(0, 0, 0));
			});
			GameEventManager.CallRequiredLevel(canyon, "");
			Assert.True(RunUntil(() => PlayerHandler.script.GetLastCheckpoint() != null && PlayerHandler.script.GetLastCheckpoint().name == "Canyon", 300));
			// The canyon checkpoint ends the secret path zone with its one fall and more than 3
			// seconds, resets the counter and saves the slot under the canyon zone.
			Assert.Equal(new[] { "SECRET_PATH 1 True" }, ended);
			Assert.Equal(0, PlayerStats.script.GetLastZoneFallCount());
			SaveSystem.LoadFiles();
			Assert.Equal((int)ScenePty.Zone.CANYON, SaveSystem.GetSaveSlots()[0].zoneId);
			Assert.Equal(0, SaveSystem.GetSaveSlots()[0].lastZoneFallCount);
			Assert.Empty(Engine.errors);
		} finally {
			GameEventManager.OnEndZoneParams -= end;
		}
	}

	// Landing reports the time spent in the air and the height climbed since leaving the floor, except just after a respawn.
	[Fact]
	public void LandingReportsTimeInAirAndJumpHeight() {
		List<float> airTimes = new List<float>(), heights = new List<float>();
		GameEventManager.TimerInAir air = t => airTimes.Add(t);
		GameEventManager.LastJumpHeight height = h => heights.Add(h);
		GameEventManager.OnTimerInAir += air;
		GameEventManager.OnLastJumpHeight += height;
		try {
			// The box spans z from 5 to 205 with its top at y = 3, so running forward and jumping
			// lands on a step 3 units high once z is past 5.
			Ingame(IngameState.State.SECRET_PATH_ESCAPE, () => Box("Step", new Vector3(0, 1.5f, 105), new Vector3(200, 3, 200)));
			Play(20);
			// The spawn landing during those 20 frames reports no air time.
			Assert.Empty(airTimes);
			Key(KeyCode.W, true);
			Press(KeyCode.Space);
			float start = Time.time;
			Assert.True(RunUntil(() => move.OnGround(), 1000));
			Assert.True(player.transform.position.z > 5);
			Assert.Single(airTimes);
			Assert.Equal(Time.time - start, airTimes[0], 1);
			// Only the last height is compared with the 3-unit step.
			Assert.Equal(3, heights[heights.Count - 1], 1);
			Assert.Empty(Engine.errors);
		} finally {
			GameEventManager.OnTimerInAir -= air;
			GameEventManager.OnLastJumpHeight -= height;
		}
	}
}
