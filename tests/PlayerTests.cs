/*
 * Tests player movement in a running game. Ingame registers builders for the audio, main and level
 * scenes, activates a GameManager forced into the SECRET_PATH level with a chosen story state, and
 * waits until the player's world position is set. Play does the physics engine's work for floors
 * each frame: it sends floor contacts before the engine step, then lifts feet that sank into a
 * floor and clears their downward speed. RunUntil and Press go through Play, so every frame they
 * run gets that floor handling. BuildMain and Ingame set the shared fields player, move, body,
 * hand, cam and start, which tests here and in derived classes read.
 */
using System;
using UnityEngine;
using UnityEngine.PostProcessing;
using Xunit;

// The game running in a level with the player as the game holds it: the boot object forced into the first level,
// the ui and audio scenes, the main scene (camera, player, rope, floor plane) and the level's objects.
public abstract class PlayerWorldTest : WorldTest {
	protected GameObject player;
	protected PlayerRigidbodyMove move;
	protected Rigidbody body;
	protected Animator hand;
	protected Transform cam;
	protected Checkpoint start;

	// Boots into the level in that story state; the level holds a floor and a start checkpoint on it, and what `build` adds.
	protected void Ingame(IngameState.State state, Action build = null, bool riding = false, bool startCheckpoint = true, GameManager.BuildType buildType = GameManager.BuildType.STANDALONE) {
		// The riding flag is applied after boot. startCheckpoint false lets a test place its own
		// start checkpoints, and buildType is passed to the GameManager.
		GameScenes.Register();
		Engine.RegisterScene("audio", s => GameScenes.Audio(new[] { "hover", "Action High", "ambient_windBreeze", "ambient_cave", "jump1", "whip" }));
		Engine.RegisterScene("main", s => BuildMain());
		Engine.RegisterScene(ScenePty.Get(ScenePty.Name.SECRET_PATH).GetLevelToLoad(), s => {
			// The floor's top is at y = 0 and it reaches ±100 in x and z, so a player walking past
			// x = 100 leaves it.
			Box("Floor", new Vector3(0, -0.5f, 0), new Vector3(200, 1, 200));
			// The field start is set only here; when startCheckpoint is false it stays unset.
			if (startCheckpoint) start = MakeCheckpoint("Start", Vector3.zero, c => c.startLevel = true);
			build?.Invoke();
		});
		GameObject boot = GameScenes.Make("GameManager");
		boot.Add<SteamManager>();
		boot.Add<Achievements>();
		boot.Add<GameManager>(g => { g.buildType = buildType; g.forceParams = true; g.initLevel = ScenePty.Name.SECRET_PATH; g.ingameState = state; g.expirationDate = new GameManager.FullDate(); });
		IngameStateManager stateManager = boot.Add<IngameStateManager>();
		boot.SetActive(true);
		// The phase is set before the wait below, during which the player is first placed, so the
		// first checkpoint chosen follows it.
		stateManager.SetRidingPhase(riding);
		// player is set by BuildMain when the main scene loads, so a non-null player means that
		// scene has been built.
		Assert.True(Engine.RunUntil(() => player != null && PlayerHandler.WORLD_POS_SET, 200));
	}

	void BuildMain() {
		GameObject root = GameScenes.Make("Main");
		GameObject camObj = GameScenes.Make("Main Camera", root.transform);
		camObj.tag = "MainCamera";
		camObj.Add<Camera>();
		GameScenes.Make("Hand Camera", camObj.transform).Add<Camera>();
		GameObject light = GameScenes.Make("Point Light", camObj.transform);

		player = GameScenes.Make("Player", root.transform);
		player.tag = "Player";
		player.layer = LayerMask.NameToLayer("Player");
		body = player.Add<Rigidbody>();
		// A capsule 2 high has its centre one unit above the feet, which is the offset Feet uses.
		player.Add<CapsuleCollider>(c => { c.height = 2; c.radius = 0.5f; });
		Transform pivot = GameScenes.Make("Pivot", player.transform).transform;
		cam = GameScenes.Make("Player Camera", pivot).transform;
		Transform grapple = GameScenes.Make("Grapple", cam).transform;
		hand = GameScenes.Make("Hand", cam).Add<Animator>();
		// All three grapple transforms share the Grapple object under the player camera.
		move = player.Add<PlayerRigidbodyMove>(m => { m.cameraTransform = cam; m.rotMouseSpeed = m.rotJoystickSpeed = 2; m.grappleWorldTransform = m.grappleGraphicsTransform = m.grappleGrabbedTransform = grapple; });
		player.Add<PlayerHandler>();
		player.Add<PlayerAnimation>(a => {
			a.handAnim = hand;
			a.handGrapnel1 = GameScenes.Make("Grapnel 1", hand.transform);
			a.handGrapnel2 = GameScenes.Make("Grapnel 2", hand.transform);
			a.handGrapnel3 = GameScenes.Make("Grapnel 3", hand.transform);
			a.springHookObj = GameScenes.Make("Spring Hook", hand.transform);
			a.armBalanceSpeedThreshold = 20;
			a.headBobX = a.fallingAnim = a.dyingAnimX = a.dyingAnimY = AnimationCurve.Linear(0, 0, 1, 0.1f);
			a.postProscessBehavior = camObj.Add<PostProcessingBehaviour>(p => p.profile = new PostProcessingProfile());
		});
		player.Add<PlayerSounds>();
		player.Add<PlayerStats>();
		player.Add<PlayerUnderwaterDetection>();
		player.Add<PlayerInsideSporeDetection>();
		// GetChild(0) is the Hand Camera because it is made before the Point Light under camObj;
		// reordering those two lines would hand the light to handCamTransform.
		camObj.Add<MainCameraSystem>(m => { m.PlayerCamTransform = cam; m.handCamTransform = camObj.transform.GetChild(0); m.pointLight = light.transform; });

		GameObject rope = GameScenes.Make("Rope", root.transform);
		rope.Add<Rope>(r => {
			r.ropeObj = GameScenes.Make("Rope Mesh", rope.transform);
			r.ropeRenderer = r.ropeObj.Add<Renderer>(x => x.sharedMaterial = new Material(Shader.Find("Rope")));
			r.ropeGrapnel = GameScenes.Make("Rope Grapnel", rope.transform);
		});
		root.Add<BonusManager>();
		GameObject impact = GameScenes.Make("Floor Impact");
		// The pool holds a single floor-impact object that lasts one second.
		root.Add<Pool>(p => p.poolList = new[] { new PoolElmt { name = PoolElmt.Name.FLOOR_IMPACT, prefab = impact, count = 1, lifeTime = 1 } });
		GameObject floorPlane = GameScenes.Make("Floor Plane", root.transform);
		floorPlane.Add<FloorPlane>(f => f.plane = GameScenes.Make("Plane", floorPlane.transform));
		root.SetActive(true);
	}

	protected static BoxCollider Box(string name, Vector3 position, Vector3 size, bool trigger = false) {
		// A new GameObject is active at once. The default trigger false makes the box solid, which
		// Floors requires.
		GameObject obj = new GameObject(name);
		obj.transform.position = position;
		return obj.Add<BoxCollider>(b => { b.size = size; b.isTrigger = trigger; });
	}

	protected static Checkpoint MakeCheckpoint(string name, Vector3 position, Action<Checkpoint> init = null) {
		// The trigger is 10×4×10 centred on the position, spanning y ±2 and ±5 in x and z. init
		// runs after restartTransform is set, so a test can override it.
		GameObject obj = GameScenes.Make(name);
		obj.transform.position = position;
		obj.Add<BoxCollider>(b => { b.size = new Vector3(10, 4, 10); b.isTrigger = true; });
		Checkpoint checkpoint = obj.Add<Checkpoint>(c => { c.restartTransform = GameScenes.Make("Restart", obj.transform).transform; init?.Invoke(c); });
		obj.SetActive(true);
		return checkpoint;
	}

	// Frames of play. The physics engine's part: a floor under the player's feet holds him on it and sends its contact.
	protected void Play(int frames) {
		for (int i = 0; i < frames; i++) {
			// Contacts are sent before the step, so the movement code sees the player grounded
			// during that step.
			foreach (BoxCollider f in Floors())
				player.SendMessage("OnCollisionStay", new Collision { collider = f, contacts = new[] { new ContactPoint { point = player.transform.position + Vector3.down, normal = Vector3.up } } });
			Engine.Step();
			foreach (BoxCollider f in Floors()) {
				// Example: with a floor top at 0 and feet at -0.2 after a fall, the player rises
				// by 0.2, and only a negative vertical speed is zeroed.
				if (Feet() >= f.bounds.max.y) continue;
				player.transform.position += Vector3.up * (f.bounds.max.y - Feet());
				if (body.velocity.y < 0) body.velocity = new Vector3(body.velocity.x, 0, body.velocity.z);
			}
		}
	}

	/// <summary>
	/// The capsule is 2 high, so the feet sit one unit below the transform's centre.
	/// </summary>
	float Feet() { return player.transform.position.y - 1; }

	// The solid boxes whose top the feet touch or have just passed through.
	System.Collections.Generic.IEnumerable<BoxCollider> Floors() {
		// A box counts as floor when it is solid and enabled, the player's x and z lie inside its
		// footprint, and the feet are between 0.05 above its top and 3 below it. With a top at 0,
		// feet at 0.03 and at -2.9 both count, but feet at -3 do not. Triggers such as checkpoints
		// and hazards are never floors.
		Vector3 p = player.transform.position;
		foreach (BoxCollider f in UnityEngine.Object.FindObjectsOfType<BoxCollider>()) {
			Bounds b = f.bounds;
			if (!f.isTrigger && f.enabled && Feet() <= b.max.y + 0.05f && Feet() > b.max.y - 3 && p.x >= b.min.x && p.x <= b.max.x && p.z >= b.min.z && p.z <= b.max.z) yield return f;
		}
	}

	protected bool RunUntil(Func<bool> cond, int frames) {
		// The condition is checked before each frame and once after the last, so it gets frames +
		// 1 chances. Each frame runs through Play, unlike Engine.RunUntil.
		for (int i = 0; i < frames; i++) { if (cond()) return true; Play(1); }
		return cond();
	}

	protected static void Near(Vector3 expected, Vector3 actual, float within) { Assert.True((expected - actual).magnitude < within, expected + " ~ " + actual); }

	protected static void Key(KeyCode key, bool down) { Input.SetKey(key, down); }

	// A key pressed for a frame, then two frames of play.
	protected void Press(KeyCode key) {
		// The release is followed by two frames, so the test reads state after the press has been
		// handled.
		Key(key, true);
		Play(1);
		Key(key, false);
		Play(2);
	}
}

public class PlayerTests : PlayerWorldTest {
	// Issue 7: the walk keys move the player where he looks; the mouse turns and tilts the view.
	[Fact]
	public void WalkKeysMoveThePlayer() {
		Ingame(IngameState.State.SECRET_PATH_ESCAPE);
		Play(5);
		Assert.Equal(PlayerRigidbodyMove.State.ON_FLOOR, move.GetState());

		Key(KeyCode.W, true);
		Play(30);
		Assert.True(body.velocity.z > 5 && Mathf.Abs(body.velocity.x) < 0.1f);
		Assert.Equal(body.velocity.magnitude, hand.GetFloat("Speed"), 1); // the walking speed: the push onto the floor lands at the physics step
		Assert.True(move.IsWalking());

		// With rotMouseSpeed 2, a Mouse X of 45 for one frame turns the view by 90°, so walking
		// forward changes from +z to +x. The tilt from Mouse Y 100 stops between -89° and -87°.
		Input.SetAxisRaw("Mouse X", 45);
		Input.SetAxisRaw("Mouse Y", 100);
		Play(1);
		Input.SetAxisRaw("Mouse X", 0);
		Input.SetAxisRaw("Mouse Y", 0);
		Play(30);
		Assert.True(body.velocity.x > 5 && Mathf.Abs(body.velocity.z) < 0.1f);
		Assert.InRange(Mathf.DeltaAngle(0, cam.localEulerAngles.x), -89, -87);

		Key(KeyCode.W, false);
		// Facing +x, strafing left with A moves along +z.
		Key(KeyCode.A, true);
		Play(30);
		Assert.True(body.velocity.z > 5);
		move.SetRot(Quaternion.Euler(-10, 30, 0)); // a view set looking slightly up stays so
		Play(1);
		Assert.Equal(-10f, Mathf.DeltaAngle(0, cam.localEulerAngles.x), 1);
		Assert.Empty(Engine.errors);
	}

	// Run, jump and hover by the story state's move limit and capacities.
	[Theory]
	[InlineData(IngameState.State.START, false, false)]
	[InlineData(IngameState.State.SECRET_PATH_ESCAPE, true, false)]
	[InlineData(IngameState.State.DIA_HOVER, true, true)]
	public void RunJumpAndHoverFollowTheStoryState(IngameState.State state, bool canRunAndJump, bool canHover) {
		Ingame(state);
		Play(5);
		Key(KeyCode.W, true);
		Play(40);
		float walk = body.velocity.magnitude;
		Key(KeyCode.LeftShift, true);
		Play(40);
		// Running counts only when the speed exceeds 1.5 times the walking speed measured after 40
		// frames of W.
		Assert.Equal(canRunAndJump, body.velocity.magnitude > 1.5f * walk);
		Assert.Equal(canRunAndJump, hand.GetBool("IsRunning"));
		Key(KeyCode.LeftShift, false);
		Key(KeyCode.W, false);

		Press(KeyCode.Space);
		// A jump is accepted as IN_AIR with an upward speed above 20.
		Assert.Equal(canRunAndJump, move.GetState() == PlayerRigidbodyMove.State.IN_AIR && body.velocity.y > 20);
		if (!canRunAndJump) return;
		Assert.True(hand.GetBool("In Air Start"));

		// The second Space comes only once the player falls faster than 1 downward, so hover is
		// tried on the way down. It holds for 50 frames, is over after 60 more, and a further
		// Space does not start it again.
		Assert.True(RunUntil(() => body.velocity.y < -1, 500));
		Press(KeyCode.Space);
		Assert.Equal(canHover, move.GetState() == PlayerRigidbodyMove.State.HOVER);
		if (!canHover) return;
		Assert.True(hand.GetBool("Hover"));
		Play(50);
		Assert.True(body.velocity.y > -1);
		Play(60);
		Assert.Equal(PlayerRigidbodyMove.State.IN_AIR, move.GetState());
		Press(KeyCode.Space);
		Assert.Equal(PlayerRigidbodyMove.State.IN_AIR, move.GetState());
		Assert.True(RunUntil(() => move.OnGround(), 1000));
		Assert.Empty(Engine.errors);
	}

	// The floor: a contact grounds the player only when it faces up and its object is not on "Physics No Ground";
	// leaving the floor's edge puts him in the air.
	[Fact]
	public void OnlyFloorContactsGroundThePlayer() {
		BoxCollider noGround = null, wall = null;
		Ingame(IngameState.State.SECRET_PATH_ESCAPE, () => {
			// The pipe's top is at y = 5. After the teleport to y = 5 the feet are at 4, so Floors
			// finds the pipe, and Play lifts the player and sends its contact. Because of the
			// pipe's layer, the player still stays IN_AIR.
			noGround = Box("Pipe", new Vector3(50, 4.5f, 0), new Vector3(4, 1, 4));
			noGround.gameObject.layer = LayerMask.NameToLayer("Physics No Ground");
			wall = Box("Wall", new Vector3(0, 20, 50), new Vector3(10, 40, 1));
		});
		Play(5);
		Assert.True(move.OnGround());

		move.Teleport(new Vector3(50, 5, 0), Quaternion.identity);
		Play(10);
		Assert.True(move.InCollision());
		Assert.Equal(PlayerRigidbodyMove.State.IN_AIR, move.GetState());

		move.Teleport(new Vector3(0, 10, 49), Quaternion.identity, false);
		// Engine.Step is used here instead of Play, so only the sideways wall contact reaches the
		// player, whose feet are 9 above the floor.
		for (int i = 0; i < 10; i++) {
			player.SendMessage("OnCollisionStay", new Collision { collider = wall, contacts = new[] { new ContactPoint { point = player.transform.position, normal = -Vector3.forward } } });
			Engine.Step();
		}
		Assert.True(move.InCollision());
		Assert.Equal(PlayerRigidbodyMove.State.IN_AIR, move.GetState());

		// Placed at x = 98 facing +x, two metres from the floor's edge at 100, so walking forward
		// soon leaves every floor's footprint.
		move.Teleport(new Vector3(98, 0, 0), Quaternion.Euler(0, 90, 0));
		Play(5);
		Assert.True(move.OnGround());
		Key(KeyCode.W, true);
		Assert.True(RunUntil(() => !move.OnGround(), 100));
		Assert.True(player.transform.position.x > 100);
		Assert.Empty(Engine.errors);
	}

	// Issue 5: the interaction cast (Interaction layer alone) finds the object through what stands before it.
	[Fact]
	public void InteractionCastFindsTheObjectOnTheInteractionLayer() {
		GameObject item = null;
		Ingame(IngameState.State.SECRET_PATH_ESCAPE, () => {
			// The glass stands between the player and the lamp on the default layer. Only the lamp
			// is on Interaction, so E takes it and deactivates it.
			Box("Glass", new Vector3(0, 1.6f, 1.8f), new Vector3(2, 2, 0.2f));
			item = Box("Lamp", new Vector3(0, 1.6f, 3.5f), Vector3.one).gameObject;
			item.layer = LayerMask.NameToLayer("Interaction");
			item.AddComponent<Interaction>().type = Interaction.Type.TAKE;
		});
		Play(5);
		Press(KeyCode.E);
		Assert.False(item.activeSelf);
		Assert.Empty(Engine.errors);
	}
}
