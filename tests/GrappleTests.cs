/*
 * Drives the grapple through simulated mouse and keyboard input on a player built by
 * PlayerWorldTest. Fire clicks for one frame and Turn swings the view for one frame. Each test
 * places tagged wood boxes as grapple targets, then watches the movement state, the velocity and
 * the hand's grapnel markers.
 */
using UnityEngine;
using Xunit;

public class GrappleTests : PlayerWorldTest {
	Rope rope;

	BoxCollider Wood(Vector3 position) {
		// A 10 by 10 by 1 box centred at `position`, so its near face is half a unit before it
		// along z.
		BoxCollider wood = Box("Wood", position, new Vector3(10, 10, 1));
		wood.tag = "Wood";
		return wood;
	}

	void Turn(float degrees) {
		// Held for a single played frame then reset to zero, so the view turns once instead of
		// spinning on.
		Input.SetAxisRaw("Mouse X", degrees / 2);
		Play(1);
		Input.SetAxisRaw("Mouse X", 0);
		Play(1);
	}

	void Fire() {
		Input.SetMouseButton(0, true);
		Play(1);
		Input.SetMouseButton(0, false);
		Play(1);
	}

	// Aim at wood, fire: the rope flies and attaches, the player is pulled, grabs the wood, jumps off; the grapnel
	// reloads once he is back on the floor.
	[Fact]
	public void GrappleAttachesPullsGrabsAndReloads() {
		// Wood centred at z 20 with depth 1 has its near face at z 19.5, where the grapnel is
		// expected to stick.
		Ingame(IngameState.State.SECRET_PATH_GRAPPLE, () => Wood(new Vector3(0, 1.6f, 20)));
		rope = Object.FindObjectOfType<Rope>();
		Play(20);
		Assert.False(rope.ropeObj.activeSelf);
		Assert.True(hand.transform.Find("Grapnel 1").gameObject.activeSelf);

		Fire();
		Assert.Equal(PlayerRigidbodyMove.State.ABOUT_TO_ATTACH, move.GetState());
		Assert.True(rope.ropeObj.activeSelf && rope.ropeGrapnel.activeSelf);
		Assert.True(RunUntil(() => move.GetState() == PlayerRigidbodyMove.State.ATTACHED, 10));
		Near(new Vector3(0, 1.6f, 19.5f), rope.ropeGrapnel.transform.position, 0.2f);
		Play(3);
		Assert.True(body.velocity.z > 10);
		Assert.True(hand.GetBool("Attached"));
		Assert.False(hand.transform.Find("Grapnel 1").gameObject.activeSelf);

		Assert.True(RunUntil(() => move.GetState() == PlayerRigidbodyMove.State.ATTACHED_GRABBED, 100));
		Assert.True(player.transform.position.z > 19);
		Play(2);
		Assert.True(hand.GetBool("AttachedGrabbed"));
		Assert.True(rope.ropeObj.activeSelf);

		Press(KeyCode.Space);
		Assert.Equal(PlayerRigidbodyMove.State.IN_AIR, move.GetState());
		Assert.True(body.velocity.y > 20);
		Assert.False(rope.ropeObj.activeSelf);
		// Landing alone does not reload: one grapnel is still counted on the ground, and the count
		// drops to zero only after more frames.
		Assert.True(RunUntil(() => move.OnGround(), 1000));
		Assert.Equal(1, move.GetNbOfGrapnelUsed());
		Play(20);
		Assert.Equal(0, move.GetNbOfGrapnelUsed());
		Assert.True(hand.transform.Find("Grapnel 1").gameObject.activeSelf);
		Assert.Empty(Engine.errors);
	}

	// Each attach uses a grapnel; in the air they run out (looking away from the wood lets go); on the floor they reload.
	[Theory]
	[InlineData(IngameState.State.SECRET_PATH_GRAPPLE, 1)]
	[InlineData(IngameState.State.DIA_GRAPPLE_3, 3)]
	public void GrapnelsRunOutInTheAirAndReloadOnTheFloor(IngameState.State state, int grapnels) {
		Ingame(state, () => { Wood(new Vector3(0, 40, 20)); Wood(new Vector3(0, 40, -20)); });
		Play(20);
		// Teleported to height 40, high above the floor and between the boards at z 20 and z -20,
		// so each attach happens in the air.
		move.Teleport(new Vector3(0, 40, 0), Quaternion.identity, false);
		for (int i = 0; i < grapnels; i++) {
			Fire();
			Assert.True(RunUntil(() => move.GetState() == PlayerRigidbodyMove.State.ATTACHED, 10));
			// Looking away lets go of the rope, leaving him in the air for the next shot.
			Turn(180);
			Assert.Equal(PlayerRigidbodyMove.State.IN_AIR, move.GetState());
		}
		Assert.False(hand.transform.Find("Grapnel 1").gameObject.activeSelf);
		// With every grapnel spent, firing again leaves him in the air.
		Fire();
		Assert.Equal(PlayerRigidbodyMove.State.IN_AIR, move.GetState());

		Assert.True(RunUntil(() => move.OnGround(), 1000));
		Play(20);
		Assert.Equal(0, move.GetNbOfGrapnelUsed());
		Assert.Equal(grapnels == 3, hand.transform.Find("Grapnel 3").gameObject.activeSelf);
		Assert.Empty(Engine.errors);
	}

	// The grapnel catches wood within 40 m with nothing between; jumping while pulled lets go with a boost.
	[Theory]
	[InlineData(20, "Wood", false, true)]
	[InlineData(45, "Wood", false, false)]
	[InlineData(20, "Untagged", false, false)]
	[InlineData(20, "Wood", true, false)]
	public void GrappleCatchesWoodInRangeOnly(float distance, string tag, bool obstacle, bool attaches) {
		Ingame(IngameState.State.SECRET_PATH_GRAPPLE, () => {
			// The cases: wood at 20 attaches; at 45 it is beyond the 40 m range; untagged wood is
			// ignored; a rock at z 10 between blocks the line.
			Wood(new Vector3(0, 1.6f, distance)).tag = tag;
			if (obstacle) Box("Rock", new Vector3(0, 1.6f, 10), new Vector3(2, 4, 2));
		});
		Play(20);
		Fire();
		Assert.Equal(attaches, RunUntil(() => move.GetState() == PlayerRigidbodyMove.State.ATTACHED, 10));
		if (!attaches) return;
		Play(3);
		Press(KeyCode.Space);
		Assert.Equal(PlayerRigidbodyMove.State.IN_AIR, move.GetState());
		Assert.True(body.velocity.y > 2 * 30);
		Assert.Empty(Engine.errors);
	}
}
