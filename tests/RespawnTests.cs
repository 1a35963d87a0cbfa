using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class RespawnTests : PlayerWorldTest {
	UnityEngine.UI.Image overlay;
	float darkest;

	// Once the boot's fade is over.
	void Ready() {
		overlay = UnityEngine.Object.FindObjectOfType<UI_Cinematics>().fullscreenImg;
		// Fifty frames are left for the boot's fade to end.
		Play(50);
		Assert.Equal(0, overlay.color.a);
	}

	// Plays until the player is back at that point, noting how dark the screen got.
	void RespawnsAt(Vector3 point, int frames = 100) {
		darkest = 0;
		// The darkest overlay alpha is tracked while waiting for the player to come within 0.5 of
		// the point.
		Assert.True(RunUntil(() => { darkest = Mathf.Max(darkest, overlay.color.a); return (player.transform.position - point).magnitude < 0.5f; }, frames), "at " + player.transform.position);
		Play(20);
		Assert.Equal(0, overlay.color.a);
	}

	// A checkpoint entered on the floor becomes the respawn point and shows its hint; falling below its fall height
	// fades to black and back at it; F5 brings the player back at once.
	[Fact]
	public void FallingRespawnsAtTheLastCheckpoint() {
		Checkpoint ledge = null;
		List<string> hints = new List<string>();
		GameEventManager.SetDisplayIndication hint = (type, text) => hints.Add(type + " " + text);
		// The event is static, so the handler is removed in finally, or it would outlive the test.
		GameEventManager.OnSetDisplayIndication += hint;
		try {
			Ingame(IngameState.State.SECRET_PATH_ESCAPE, () => {
				ledge = MakeCheckpoint("Ledge", new Vector3(0, 0, 80));
				ledge.gameObject.AddComponent<CheckpointEffect>().showIndication = CheckpointEffect.ShowIndication.JUMPING;
			});
			Ready();
			Assert.Same(start, PlayerHandler.script.GetLastCheckpoint());
			Press(KeyCode.W);
			// Placed 0.5 above the ledge's floor, he is inside its trigger but not yet on the
			// floor. The hint shows at once, while the checkpoint takes hold only after he lands.
			move.Teleport(new Vector3(0, 1.5f, 80), Quaternion.identity, false);
			Play(2);
			Assert.Same(start, PlayerHandler.script.GetLastCheckpoint());
			Assert.Contains("INFORMATION Press Space to jump", hints);
			Play(20);
			Assert.Same(ledge, PlayerHandler.script.GetLastCheckpoint());
			Assert.Contains("CHECKPOINT ", hints);

			Key(KeyCode.W, true);
			// Walking forward from z = 80, he leaves the floor's edge at z = 100 and falls.
			Assert.True(RunUntil(() => !move.OnGround(), 300));
			Key(KeyCode.W, false);
			RespawnsAt(new Vector3(0, 1, 80), 300);
			Assert.Equal(1, darkest);
			Assert.True(move.OnGround());

			move.Teleport(new Vector3(0, 0, 60), Quaternion.identity);
			Play(5);
			Key(KeyCode.F5, true);
			Play(1);
			Assert.Equal(new Vector3(0, 1, 80), player.transform.position);
			Assert.Empty(Engine.errors);
		} finally {
			GameEventManager.OnSetDisplayIndication -= hint;
		}
	}

	// A dead zone, water over the head and spores (after the cough and the dying fall) each send the player back.
	[Theory]
	[InlineData("dead zone", 100)]
	[InlineData("water", 100)]
	[InlineData("spores", 400)]
	public void HazardsSendThePlayerBack(string hazard, int frames) {
		Ingame(IngameState.State.SECRET_PATH_ESCAPE, () => {
			// The 10 × 3 × 10 trigger spans y 0 to 3 at z = 20, so the player teleported there is
			// inside it.
			BoxCollider box = Box(hazard, new Vector3(0, 1.5f, 20), new Vector3(10, 3, 10), true);
			if (hazard == "dead zone") box.gameObject.AddComponent<DeadZone>().checkOnFloor = true;
			if (hazard == "water") box.gameObject.layer = LayerMask.NameToLayer("Water");
			if (hazard == "spores") box.gameObject.AddComponent<SporeTrigger>();
		});
		Ready();
		move.Teleport(new Vector3(0, 0, 20), Quaternion.identity);
		// Spores take 400 frames, for the cough and the dying fall.
		RespawnsAt(new Vector3(0, 1, 0), frames);
		Assert.Equal(1, darkest);
		Assert.True(move.enabled);
		Play(50);
		Assert.True(move.OnGround());
		Assert.Empty(Engine.errors);
	}

	// The first respawn point: the saved checkpoint nearest the saved place, else in a demo the demo start, else the
	// first start checkpoint whose state condition holds, always of the current phase (riding or not).
	[Theory]
	[InlineData(IngameState.State.SECRET_PATH_ESCAPE, false, GameManager.BuildType.STANDALONE, false, "Start")]
	[InlineData(IngameState.State.SECRET_PATH_GRAPPLE, false, GameManager.BuildType.STANDALONE, false, "Grapple start")]
	[InlineData(IngameState.State.SECRET_PATH_GRAPPLE, true, GameManager.BuildType.STANDALONE, false, "Ride start")]
	[InlineData(IngameState.State.SECRET_PATH_ESCAPE, false, GameManager.BuildType.DEMO, false, "Demo start")]
	[InlineData(IngameState.State.SECRET_PATH_ESCAPE, false, GameManager.BuildType.DEMO, true, "Saved")]
	public void FirstRespawnPointFollowsSaveBuildStateAndPhase(IngameState.State state, bool riding, GameManager.BuildType buildType, bool saved, string expected) {
		if (saved) {
			SaveSystem.LaunchNewSlot();
			SaveSlot slot = SaveSystem.GetCurrentSaveSlot();
			slot.checkpointOk = true;
			// z = 49 is nearest the Saved checkpoint at 50; Demo start at 40 is further away.
			slot.checkpointZ = 49;
		}
		Ingame(state, () => {
			MakeCheckpoint("Grapple start", new Vector3(0, 0, 10), c => { c.startLevel = true; c.hasStartStateCondition = true; c.startStateCondition = IngameState.State.SECRET_PATH_GRAPPLE; });
			MakeCheckpoint("Start", new Vector3(0, 0, 20), c => c.startLevel = true);
			MakeCheckpoint("Ride start", new Vector3(0, 0, 30), c => { c.startLevel = true; c.riding = true; });
			MakeCheckpoint("Demo start", new Vector3(0, 0, 40), c => c.startLevelDemo = true);
			MakeCheckpoint("Saved", new Vector3(0, 0, 50));
		}, riding, false, buildType);
		Assert.Equal(expected, PlayerHandler.script.GetLastCheckpoint().name);
		Assert.Equal(riding, IngameStateManager.script.IsRidingPhase());
	}
}
