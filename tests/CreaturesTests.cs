/*
 * Checks creatures and characters built by hand: MinosSystem drawing its swarm from a Pool,
 * HuntSystem chasing and stopping, Lana's materials, teeth and eye, CharacterAI walking a
 * MovePath, and a Bird leaving its BirdSpot. Player builds a player whose movement, sound and
 * handler components are disabled, so tests move it by setting its position. Trigger builds box
 * trigger zones for callers to finish and activate. Tests that use story states or game events
 * call GameScenes.Boot first, and time passes in Engine steps.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Job 20: the Minos swarm through the pool, the hunt, Lana, walking characters and the guide bird.
public class CreaturesTests : WorldTest {
	// The player as the level holds it: body on the Player layer, the main camera in its head.
	static GameObject Player(Vector3 position) {
		GameObject player = GameScenes.Make("Player");
		player.layer = LayerMask.NameToLayer("Player");
		player.transform.position = position;
		// Kinematic, so physics leaves the body where the test puts it.
		player.Add<Rigidbody>(r => r.isKinematic = true);
		player.Add<CapsuleCollider>();
		GameObject head = GameScenes.Make("Head", player.transform);
		GameObject cam = GameScenes.Make("Camera", head.transform);
		cam.tag = "MainCamera";
		cam.Add<Camera>();
		player.Add<PlayerRigidbodyMove>(p => { p.cameraTransform = cam.transform; p.enabled = false; });
		player.Add<PlayerSounds>(p => p.enabled = false);
		player.Add<PlayerHandler>(p => p.enabled = false);
		player.SetActive(true);
		player.GetComponent<CapsuleCollider>().enabled = true; // as the first respawn does
		return player;
	}

	/// <summary>
	/// The box is a trigger of the given size; the caller adds its component and then activates it.
	/// </summary>
	static GameObject Trigger(string name, Vector3 position, Vector3 size) {
		GameObject obj = GameScenes.Make(name);
		obj.transform.position = position;
		obj.Add<BoxCollider>(b => { b.isTrigger = true; b.size = size; });
		return obj;
	}

	[Fact]
	public void MinosSystemFillsItsSwarmFromThePool() {
		GameObject minos = GameScenes.Make("Minos");
		minos.Add<Rigidbody>();
		minos.Add<MinosAI>();
		GameObject pool = GameScenes.Make("Pool");
		// The pool starts with 2 Minos but the swarm asks for 5, and all 5 end up under the pool.
		pool.Add<Pool>(p => p.poolList = new[] { new PoolElmt { name = PoolElmt.Name.MINOS, prefab = minos, count = 2 } });
		pool.SetActive(true);
		Vector3 centre = new Vector3(0, 20, 0);
		GameObject swarm = GameScenes.Make("Swarm");
		swarm.transform.position = centre;
		swarm.Add<MinosSystem>(m => { m.prefabName = PoolElmt.Name.MINOS; m.qty = 5; m.R = 6f; });
		swarm.SetActive(true);
		Engine.Run(100);

		MinosAI[] swarmAIs = pool.GetComponentsInChildren<MinosAI>();
		Assert.Equal(5, swarmAIs.Length);
		Vector3[] before = swarmAIs.Select(m => m.transform.position).ToArray();
		Engine.Run(50);
		for (int i = 0; i < swarmAIs.Length; i++) {
			Assert.True(swarmAIs[i].gameObject.activeSelf);
			// Each member stays within 12 of the centre, twice the radius R of 6, and has moved
			// during the last 50 steps.
			Assert.True((swarmAIs[i].transform.position - centre).magnitude < 12f);
			Assert.NotEqual(before[i], swarmAIs[i].transform.position);
		}
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void HuntChasesThePlayerStopsAtTheStopTriggerAndRestartsOnRespawn() {
		GameScenes.Boot();
		GameObject player = Player(new Vector3(0, 0, 40));
		GameObject hunter = GameScenes.Make("Hunter");
		hunter.Add<Rigidbody>(r => r.isKinematic = true);
		// The trigger box spans z 0 to 60 ahead of the hunter, so the player at z 40 is in sight
		// from the start.
		hunter.Add<BoxCollider>(b => { b.isTrigger = true; b.size = new Vector3(4, 4, 60); b.center = new Vector3(0, 0, 30); });
		GameObject body = GameScenes.Make("Body", hunter.transform);
		body.Add<BoxCollider>();
		HuntSystem hunt = hunter.Add<HuntSystem>(h => h.speed = 10f);
		// The stop trigger is a wall 1 unit thick across the hunter's path at z 20.
		Trigger("Stop", new Vector3(0, 0, 20), new Vector3(10, 10, 1)).Add<StopHuntingTrigger>().gameObject.SetActive(true);
		hunter.SetActive(true);
		Engine.Run(50);

		Assert.True(hunter.transform.position.z > 5f); // the player in sight starts the hunt
		// The hunt ends by switching the body off, after which the hunter holds its position short
		// of z 22.
		Assert.True(Engine.RunUntil(() => !body.activeSelf, 200));
		float stoppedAt = hunter.transform.position.z;
		Engine.Run(20);
		Assert.Equal(stoppedAt, hunter.transform.position.z);
		Assert.True(stoppedAt < 22f);

		player.transform.position = new Vector3(0, 0, -100); // back at the checkpoint
		// Respawning puts the hunter back at its start and shows the body. With the player at z
		// -100, outside the sight box, the hunter waits.
		GameEventManager.CallRespawning(player.transform.position);
		Assert.Equal(Vector3.zero, hunter.transform.position);
		Assert.True(body.activeSelf);
		Engine.Run(20);
		Assert.Equal(Vector3.zero, hunter.transform.position); // waits for the player
		player.transform.position = new Vector3(0, 0, 40);
		Engine.Run(20);
		Assert.True(hunter.transform.position.z > 0f);
	}

	[Fact]
	public void LanaIsInfectedOnceTheTrainDoorOpensAndHerEyeAndTeethFollow() {
		GameScenes.Boot();
		Material head = new Material(Shader.Find("Standard")) { name = "Head" }, bodyMat = new Material(Shader.Find("Standard")) { name = "Body" };
		Material infectedHead = new Material(head) { name = "Infected head" }, infectedBody = new Material(head) { name = "Infected body" };
		Mesh mesh = new Mesh();
		// One blend shape frame at weight 100, so the weight of 50 set below is halfway.
		mesh.AddBlendShapeFrame("Jaw", 100f, new Vector3[0], new Vector3[0], new Vector3[0]);
		GameObject lana = GameScenes.Make("Lana");
		SkinnedMeshRenderer skin = lana.Add<SkinnedMeshRenderer>(s => { s.sharedMaterials = new[] { head, bodyMat }; s.sharedMesh = mesh; });
		lana.Add<LanaBody>(b => { b.bodyMeshRenderer = skin; b.LanaInfectedHead = infectedHead; b.headMatIndex = 0; b.LanaInfectedBody = infectedBody; b.bodyMatIndex = 1; });
		GameObject closed = GameScenes.Make("Closed", lana.transform), open = GameScenes.Make("Open", lana.transform);
		// Open sits 2 below closed, so at half weight the teeth are expected at y -1.
		open.transform.localPosition = new Vector3(0, -2, 0);
		GameObject teeth = GameScenes.Make("Teeth", lana.transform);
		teeth.Add<LanaTeeth>(t => { t.blendShapeSkinned = skin; t.blendShapeName = "Jaw"; t.closedTransform = closed.transform; t.openTransform = open.transform; });
		GameObject eye = GameScenes.Make("Eye", lana.transform);
		eye.Add<LanaEye>();
		lana.SetActive(true);
		Engine.Run(2);
		Assert.Equal("Head", skin.sharedMaterials[0].name);

		// The material swap happens within SetState, before any step.
		IngameStateManager.script.SetState(IngameState.State.RIVER_TRAIN_DOOR_READY);
		Assert.Same(infectedHead, skin.sharedMaterials[0]);
		Assert.Same(infectedBody, skin.sharedMaterials[1]);

		skin.SetBlendShapeWeight(0, 50f);
		Engine.Step();
		Assert.Equal(-1f, teeth.transform.localPosition.y, 3);

		// IS_PLAYING is static and set by hand here, so the finally clears it even when an assert
		// fails, and no later test finds it set.
		CinematicsManager.IS_PLAYING = true;
		try {
			GameEventManager.CallCinematicsLookAt(new Vector3(10, 0, 0), false, false);
			Engine.Run(100);
			Assert.True(Vector3.Angle(eye.transform.forward, Vector3.right) < 1f);
		} finally { CinematicsManager.IS_PLAYING = false; }
		// Once no cinematic plays, the eye turns back to forward.
		Engine.Run(100);
		Assert.True(Vector3.Angle(eye.transform.forward, Vector3.forward) < 1f);
	}

	[Fact]
	public void CharacterWalksItsPathAfterTheDelayAndIdlesAtTheEnd() {
		GameObject path = GameScenes.Make("Path");
		// The character waits 1 s, walks, and is teleported to the first point when the walk
		// starts.
		path.Add<MovePath>(p => { p.delayInSec = 1f; p.speed = MovePath.Speed.WALK; p.teleportStart = true; });
		foreach (Vector3 point in new[] { new Vector3(0, 0, 10), new Vector3(0, 0, 20), new Vector3(10, 0, 20) })
			GameScenes.Make("Point", path.transform).transform.position = point;
		path.SetActive(true);
		GameObject character = GameScenes.Make("Character");
		Animator anim = character.Add<Animator>();
		character.Add<CharacterAnim>(c => c.anim = anim);
		CharacterAI ai = character.Add<CharacterAI>(c => c.idleAction = CharacterAI.IdleAction.SITTING_ON_FLOOR);
		character.SetActive(true);
		// One step lets the character's components start before the path is handed over.
		Engine.Step();
		ai.setMovePath(path.GetComponent<MovePath>());
		// 40 steps fall within the 1 s delay, so the character is still at the origin and sitting.
		Engine.Run(40);
		Assert.Equal(Vector3.zero, character.transform.position);
		Assert.True(anim.GetBool("Idle Sitting On Floor"));

		Engine.Run(20);
		Assert.True(anim.GetBool("Move State"));
		Assert.True((character.transform.position - new Vector3(0, 0, 10)).magnitude < 1.5f); // teleported to the start
		Engine.Run(100);
		// While walking, the Speed parameter is expected near 2.
		Assert.Equal(2f, anim.GetFloat("Speed"), 1); // walking speed
		Assert.True(Engine.RunUntil(() => anim.GetBool("Idle State"), 1000));
		Assert.True((character.transform.position - new Vector3(10, 0, 20)).magnitude < 1f);
	}

	[Fact]
	public void BirdWaitsOnItsSpotAndFliesOffWhenThePlayerComes() {
		GameScenes.Boot();
		GameObject spot = Trigger("Bird spot", new Vector3(0, 0, 50), new Vector3(6, 6, 6));
		GameObject leaving = GameScenes.Make("Leaving", spot.transform);
		leaving.transform.position = new Vector3(0, 30, 100);
		// The single leaving point at (0, 30, 100) is where the bird heads once it flies off.
		spot.Add<BirdSpot>(s => { s.stateName = IngameState.State.START; s.leavingPos = new[] { leaving.transform }; });
		spot.SetActive(true);
		GameObject bird = GameScenes.Make("Bird");
		bird.Add<Rigidbody>(r => r.isKinematic = true);
		GameObject birdObj = GameScenes.Make("Model", bird.transform);
		GameObject wing = GameScenes.Make("Wing", birdObj.transform);
		Animator animator = birdObj.Add<Animator>();
		bird.Add<Bird>(b => { b.birdObj = birdObj; b.birdAnimator = animator; b.birdWings = new[] { wing }; b.flyingY = new AnimationCurve(); });
		bird.SetActive(true);
		GameObject player = Player(Vector3.zero);
		// The player at the origin is outside the 6-unit spot around z 50, so the bird stays
		// grounded with its wings hidden.
		Engine.Run(10);

		Assert.Equal(spot.transform.position, bird.transform.position);
		Assert.True(animator.GetBool("OnGround"));
		Assert.False(wing.activeSelf);

		// Putting the player inside the spot trigger makes the bird take off and show its wings.
		player.transform.position = spot.transform.position;
		Engine.Run(10);
		Assert.False(animator.GetBool("OnGround"));
		Assert.True(wing.activeSelf);
		Assert.True(bird.transform.position.z > 50f);
		Assert.True(Engine.RunUntil(() => !birdObj.activeSelf, 1000)); // gone once past its leaving point
		Assert.True((bird.transform.position - leaving.transform.position).magnitude < 1.5f);
	}
}
