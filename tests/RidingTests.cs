/*
 * Tests rails, rope followers and ride worlds. The rail-geometry and rope tests build their
 * objects and step the engine directly. The riding tests boot with Ingame in the riding phase, put
 * rails from MakeRail under a ride world, and rely on PlayerWorldTest's Play for floors and input.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class RidingTests : PlayerWorldTest {
	// A straight rail along +z, 10 m between nodes, under a ride world.
	static Rail MakeRail(Transform parent, Vector3 position, int nodes) {
		// Nodes lie 10 apart along local +z from the given position, so 60 nodes give a rail 590
		// long. A RideSystem is added on the same object.
		GameObject obj = GameScenes.Make("Rail", parent);
		obj.transform.position = position;
		Rail rail = obj.Add<Rail>(r => { r.nodeLength = 10; r.controlNodes = new List<Node>(); });
		for (int i = 0; i < nodes; i++) rail.controlNodes.Add(new Node(new Vector3(0, 0, 10 * i), Quaternion.identity, 3, 1));
		obj.Add<RideSystem>();
		return rail;
	}

	// In the riding phase the player starts on the nearest rail and rides it; he jumps off and catches it again.
	[Fact]
	public void PlayerRidesTheRailInTheRidingPhase() {
		Ingame(IngameState.State.DIA_RAILS_IN_PLACE, () => {
			GameObject world = GameScenes.Make("Ride World");
			MakeRail(world.transform, new Vector3(0, 10, 0), 60);
			world.SetActive(true);
			// The checkpoint is 1 off the rail in x, and the player is expected to start snapped
			// onto the rail at (0, 10, 5).
			MakeCheckpoint("Ride start", new Vector3(1, 10, 5), c => { c.startLevel = true; c.riding = true; });
		}, true);
		Near(new Vector3(0, 10, 5), player.transform.position, 1);
		Assert.True(move.IsRiding());
		Play(50);
		// After 50 frames the player has ridden past z = 30 while staying on the rail's line, x =
		// 0.
		Assert.True(player.transform.position.z > 30 && Mathf.Abs(player.transform.position.x) < 0.1f);
		Assert.False(hand.gameObject.activeSelf);

		Press(KeyCode.Space);
		Assert.Equal(PlayerRigidbodyMove.State.IN_AIR, move.GetState());
		Assert.True(body.velocity.y > 20);
		// After jumping off, the player catches the rail again within 500 frames, within 2.5 of
		// its height of 10.
		Assert.True(RunUntil(() => move.IsRiding(), 500));
		Assert.True(Mathf.Abs(player.transform.position.y - 10) < 2.5f);
		Assert.Empty(Engine.errors);
	}

	// Issue 5: a Rail gives the positions and directions of the cubic curves between its control nodes, in its own space.
	[Fact]
	public void RailGivesPositionsAndDirectionsAlongItsControlNodes() {
		GameObject obj = GameScenes.Make("Rail");
		obj.transform.position = new Vector3(5, 2, 0);
		// A rotation of 90° about y maps local +x to world -z and local +z to world +x. World
		// applies the same position and rotation to the expected local points.
		obj.transform.rotation = Quaternion.Euler(0, 90, 0);
		Rail rail = obj.Add<Rail>(r => {
			r.nodeLength = 10;
			r.controlNodes = new List<Node> { new Node(Vector3.zero, Quaternion.identity, 4, 1), new Node(new Vector3(10, 0, 10), Quaternion.Euler(0, 90, 0), 4, 1), new Node(new Vector3(20, 0, 10), Quaternion.Euler(0, 90, 0), 4, 1) };
		});
		obj.SetActive(true);
		Vector3 pos = Vector3.zero;
		Quaternion rot = Quaternion.identity;
		Vector3 World(Vector3 local) { return obj.transform.position + obj.transform.rotation * local; }

		Assert.True(rail.GetTransfrom(1, ref pos, ref rot));
		Near(World(new Vector3(10, 0, 10)), pos, 1e-3f);
		Near(obj.transform.rotation * Vector3.right, rot * Vector3.forward, 1e-3f);
		Assert.True(rail.GetTransfrom(0.5f, ref pos, ref rot));
		// Halfway between the first two nodes the curve passes local (3.5, 0, 6.5), not the
		// straight midpoint (5, 0, 5), and its direction there is the diagonal (1, 0, 1).
		Near(World(new Vector3(3.5f, 0, 6.5f)), pos, 1e-3f);
		Near(obj.transform.rotation * new Vector3(1, 0, 1).normalized, rot * Vector3.forward, 1e-3f);

		// A percent counts nodes. Local (15, 1, 10) lies midway between the nodes at x = 10 and x
		// = 20, so it projects to 1.5, and the extra height of 1 does not change that.
		Assert.Equal(1.5f, rail.GetProjectedPercent(World(new Vector3(15, 1, 10))), 3);
		// A point 5 past the last node still lies inside the rail, one 15 past does not, and
		// GetTransfrom at 3.5 returns false.
		Assert.True(rail.InsideRail(rail.GetProjectedPercent(World(new Vector3(25, 0, 10)))));
		Assert.False(rail.InsideRail(rail.GetProjectedPercent(World(new Vector3(35, 0, 10)))));
		Assert.False(rail.GetTransfrom(3.5f, ref pos, ref rot));
	}

	// Issue 5: a MoveSystem following a rope moves its body along the rope's hanging curve, and loops.
	[Fact]
	public void MoveSystemFollowsItsRopeCurve() {
		GameObject root = GameScenes.Make("Cable car");
		GameObject anchor = GameScenes.Make("Anchor", root.transform);
		anchor.transform.position = new Vector3(0, 10, 0);
		Transform end = GameScenes.Make("End", root.transform).transform;
		end.position = new Vector3(20, 10, 0);
		// The rope runs 20 along x from the anchor at (0, 10, 0) to the end at (20, 10, 0), with a
		// curvePower of 0.5.
		RopeConnection rope = anchor.Add<RopeConnection>(r => { r.connectedTo = end; r.curvePower = 0.5f; });
		GameObject car = GameScenes.Make("Car", root.transform);
		Rigidbody body = car.Add<Rigidbody>();
		car.Add<MoveSystem>(m => { m.type = MoveSystem.Type.FOLLOW_ROPE; m.ropeConnection = rope; m.start = anchor.transform; m.timeline = MoveSystem.Timeline.BEGIN_AT_START; });
		root.SetActive(true);

		Engine.Run(50);
		Assert.True(body.isKinematic);
		// After 50 steps the car is at the middle (x = 10), below y = 9, and facing +x.
		// Twenty-five steps later it is past x = 14 and climbing. After 50 more it is back below x
		// = 5, so it loops.
		Assert.Equal(10, car.transform.position.x, 1);
		Assert.True(car.transform.position.y < 9);
		Near(Vector3.right, car.transform.forward, 0.01f);
		Engine.Run(25);
		Assert.True(car.transform.position.x > 14 && car.transform.forward.y > 0.1f);
		Engine.Run(50);
		Assert.True(car.transform.position.x < 5);
	}

	// A ride world goes to the ride transform where the level exits, and takes the riding player along to a level's entry.
	[Fact]
	public void RideWorldMovesToTheLevelsRideTransformsWithThePlayer() {
		GameObject world = null;
		Ingame(IngameState.State.DIA_RAILS_IN_PLACE, () => {
			GameObject exit = GameScenes.Make("Exit");
			exit.transform.position = new Vector3(0, 0, 500);
			exit.Add<RideTransform>(r => r.rideType = RideTransform.RideType.EXIT_LEVEL);
			exit.SetActive(true);
			world = GameScenes.Make("Ride World");
			world.Add<RideWorld>();
			MakeRail(world.transform, new Vector3(0, 10, 0), 60);
			world.SetActive(true);
			MakeCheckpoint("Ride start", new Vector3(0, 10, 505), c => { c.startLevel = true; c.riding = true; });
		}, true);
		// At load the world has been moved onto the EXIT_LEVEL transform at (0, 0, 500).
		Assert.Equal(new Vector3(0, 0, 500), world.transform.position);
		Play(5);
		Assert.True(move.IsRiding());
		// The player's offset from the world is recorded to check that the player moves with it.
		Vector3 onWorld = player.transform.position - world.transform.position;

		GameObject enter = GameScenes.Make("Enter");
		enter.transform.position = new Vector3(100, 50, 0);
		enter.Add<RideTransform>(r => r.rideType = RideTransform.RideType.ENTER_LEVEL);
		enter.SetActive(true);
		// Enabling an ENTER_LEVEL transform moves the world there at once, and the riding player
		// keeps the same offset from it.
		Assert.Equal(new Vector3(100, 50, 0), world.transform.position);
		Near(world.transform.position + onWorld, player.transform.position, 0.01f);
		Play(20);
		Assert.True(move.IsRiding());

		GameEventManager.CallReloadRidingLevel();
		// Reloading the riding level puts the world back at the exit.
		Assert.Equal(new Vector3(0, 0, 500), world.transform.position);
		GameObject counterweight = GameScenes.Make("Counterweight ride world");
		counterweight.Add<RideWorld>(r => r.isRiverCounterWeight = true);
		counterweight.SetActive(true);
		Engine.Run(2); // the river counterweight's world ends at the level's entry
		Assert.Equal(new Vector3(100, 50, 0), counterweight.transform.position);
		Assert.Empty(Engine.errors);
	}
}
