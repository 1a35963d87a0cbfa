/*
 * Drives world objects through a stepped engine and checks where they end up, whether they are
 * active, and whether pooled instances are reused. Each test builds its objects with
 * `GameScenes.Make` and `Add` configure lambdas, activates them, and then advances time with
 * `Engine.Step`, `Run` or `RunUntil`. From the platform test, 50 steps make one second, and the
 * other step counts here are read that way. Several tests also fire `GameEventManager` events or
 * set the `IngameStateManager` state. Some finish by asserting that `Engine.errors` stayed empty.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Job 21: the pool, rivers and floating objects, moving platforms and trains, crates and chains.
public class WorldObjectsTests : WorldTest {
	/// <summary>
	/// Builds a pool from the given entries and activates it only after `poolList` is assigned, so
	/// the list is already in place when activation runs.
	/// </summary>
	static Pool MakePool(params PoolElmt[] elmts) {
		GameObject obj = GameScenes.Make("Pool");
		Pool pool = obj.Add<Pool>(p => p.poolList = elmts);
		obj.SetActive(true);
		return pool;
	}

	/// <summary>
	/// Makes a splash prefab whose `SplashHandler` gets its own `AudioSource` and the "Particles"
	/// child as its particle parent.
	/// </summary>
	static GameObject Splash() {
		GameObject splash = GameScenes.Make("Splash");
		GameObject particles = GameScenes.Make("Particles", splash.transform);
		splash.Add<SplashHandler>(s => { s.soundFx = splash.Add<AudioSource>(); s.particleParent = particles.transform; });
		return splash;
	}

	// A straight rail along +z, one node every 50 units.
	static Rail MakeRail(GameObject obj, int nodes, bool isWater) {
		return obj.Add<Rail>(r => {
			// Node i sits at z = 50·i, so three nodes span z 0 to 100 and five nodes span z 0 to
			// 200.
			r.controlNodes = Enumerable.Range(0, nodes).Select(i => new Node(new Vector3(0, 0, 50 * i), Quaternion.identity, 50f / 3, 1f)).ToList();
			r.nodeLength = 50f;
			r.isWater = isWater;
			r.perlinHeight = 0f;
		});
	}

	[Fact]
	public void RiverCarriesPooledCratesDownstreamAndTheDestructorHandsThemBack() {
		GameObject crate = GameScenes.Make("Crate");
		crate.Add<Rigidbody>();
		crate.Add<BoxCollider>();
		// A single underwater check point at the crate's own origin.
		FloatingElmt floater = GameScenes.Make("Floater", crate.transform).Add<FloatingElmt>(f => f.posUnderwaterCheck = new[] { Vector3.zero });
		crate.Add<FloatingSystem>(f => f.floatingElmts = new[] { floater });
		Pool pool = MakePool(new PoolElmt { name = PoolElmt.Name.RIVER_CRATE, prefab = crate },
			new PoolElmt { name = PoolElmt.Name.SPLASH, prefab = Splash(), lifeTime = 1f });

		GameObject river = GameScenes.Make("River");
		Rail rail = MakeRail(river, 3, true);
		GameObject water = GameScenes.Make("Water", river.transform);
		water.layer = LayerMask.NameToLayer("Water");
		// The box is 1 high and centred at y -0.5, so the water's top is at y 0. Its 200 length
		// centred on z 75 covers z -25 to 175, which is the whole rail and more.
		water.Add<BoxCollider>(b => { b.center = new Vector3(0, -0.5f, 75); b.size = new Vector3(40, 1, 200); });
		river.Add<RigidbodyGenerator>(g => { g.prefabName = PoolElmt.Name.RIVER_CRATE; g.period = RigidbodyGenerator.Period.SEC_2; });
		GameObject end = GameScenes.Make("End", river.transform);
		end.transform.position = new Vector3(0, 0, 145);
		// Placed at z 145 with depth 10, this trigger covers z 140 to 150 near the rail's last
		// node at 100.
		end.Add<BoxCollider>(b => { b.isTrigger = true; b.size = new Vector3(40, 20, 10); });
		end.Add<RigidbodyDestructor>();
		river.SetActive(true);
		Engine.Step();

		List<FloatingSystem> crates = pool.GetComponentsInChildren<FloatingSystem>(true).ToList();
		Assert.True(crates.Count(c => c.gameObject.activeSelf) >= 3); // the river is prewarmed
		// This runs over inactive pooled crates as well, so every crate is tied to this rail.
		Assert.All(crates, c => Assert.Same(rail, c.GetWater()));
		FloatingSystem first = crates.OrderBy(c => c.transform.position.z).First(c => c.gameObject.activeSelf);
		float z = first.transform.position.z;
		Engine.Run(100);
		Assert.True(first.transform.position.z > z + 20f);
		// The water surface is at y 0, so staying within ±2 means the crate neither sank nor flew
		// off.
		Assert.InRange(first.transform.position.y, -2f, 2f); // floats
		Assert.True(Engine.RunUntil(() => !first.gameObject.activeSelf, 1000)); // taken back at the end of the river
		// A crate that reaches the end trigger is returned to the pool and later generated again
		// near the river's start.
		Assert.True(Engine.RunUntil(() => first.gameObject.activeSelf, 1000)); // handed out again at the start
		Assert.True(first.transform.position.z < 40f);
		Engine.Run(1000);
		// 1000 steps are 20 s of spawning every two seconds; the small bound holds only if
		// returned crates are reused instead of new ones being made.
		Assert.True(pool.GetComponentsInChildren<FloatingSystem>(true).Length <= 8);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void UnloadingASceneReturnsWhatItAskedFromThePool() {
		GameObject fog = GameScenes.Make("Fog");
		fog.Add<ParticleSystem>();
		Pool pool = MakePool(new PoolElmt { name = PoolElmt.Name.FOG, prefab = fog, count = 1 });
		// Taken for the active scene before the level loads, so it must survive that level's
		// unload.
		GameObject kept = pool.Generate(PoolElmt.Name.FOG, Vector3.zero, Quaternion.identity, SceneManager.GetActiveScene());
		Engine.RegisterScene("level", scene => {
			GameObject spot = GameScenes.Make("Fog spot");
			spot.transform.position = new Vector3(5, 0, 5);
			spot.transform.localScale = new Vector3(100, 20, 200);
			spot.Add<FogSpot>();
			spot.SetActive(true);
		});
		SceneManager.LoadSceneAsync("level", LoadSceneMode.Additive);
		Engine.Run(6);

		GameObject[] fogs = pool.GetComponentsInChildren<ParticleSystem>(true).Select(p => p.gameObject).ToArray();
		// The entry holds one instance and `kept` already has it, so the fog spot's request made
		// the pool grow to two.
		Assert.Equal(2, fogs.Length);
		GameObject asked = fogs.Single(f => f != kept);
		Assert.True(asked.activeSelf);
		// The generated fog takes the spot's position and scale.
		Assert.Equal(new Vector3(5, 0, 5), asked.transform.position);
		Assert.Equal(new Vector3(100, 20, 200), asked.transform.localScale);

		SceneManager.UnloadSceneAsync("level");
		Engine.Run(2);
		Assert.False(asked.activeSelf);
		Assert.True(kept.activeSelf);
		// `Assert.Same` shows the instance freed by the unload is the one handed out next.
		Assert.Same(asked, pool.Generate(PoolElmt.Name.FOG, Vector3.one, Quaternion.identity, SceneManager.GetActiveScene()));
	}

	[Fact]
	public void PlatformsRunFromStartToEndSpacedByTheirDistanceAndAreReused() {
		GameObject platform = GameScenes.Make("Platform");
		platform.Add<Rigidbody>();
		platform.Add<MoveSystem>(m => m.type = MoveSystem.Type.STRAIGHT);
		GameObject line = GameScenes.Make("Line");
		Transform start = GameScenes.Make("Start", line.transform).transform, end = GameScenes.Make("End", line.transform).transform;
		end.position = new Vector3(0, 0, 100);
		// At 10 units a second and a 2 s period, platforms are spaced 20 apart. A
		// `prewarmDelayPercent` of 0.35 shifts the first launch by 0.7 s.
		line.Add<MoveSystemHandler>(h => { h.movingPrefab = platform; h.start = start; h.end = end; h.distance = MoveSystemHandler.Distance.DIST_0; h.speed = MoveSystem.Speed.CRATE_SPEED; h.prewarmDelayPercent = 0.35f; });
		line.SetActive(true);
		Engine.Step();

		MoveSystem[] platforms = line.GetComponentsInChildren<MoveSystem>(true);
		// Reads only active platforms, sorted by z.
		float[] Zs() { return platforms.Where(p => p.gameObject.activeSelf).Select(p => p.transform.position.z).OrderBy(v => v).ToArray(); }
		float[] zs = Zs();
		Assert.True(zs.Length >= 4); // prewarmed along the line
		for (int i = 1; i < zs.Length; i++) Assert.Equal(20f, zs[i] - zs[i - 1], 1);
		// The active platform with the lowest z, which is the most recently started one.
		MoveSystem last = platforms.OrderBy(p => p.transform.position.z).First(p => p.gameObject.activeSelf);
		float z = last.transform.position.z;
		Engine.Run(50);
		Assert.Equal(z + 10f, last.transform.position.z, 0); // 10 units a second
		Engine.Run(20);
		// By then 70 steps, or 1.4 s, have passed. A new platform starts at 2 − 0.7 = 1.3 s and
		// moves 0.1 s × 10 = 1 unit, which lands in 0 to 2.
		Assert.InRange(Zs()[0], 0f, 2f); // the next one came 2 s less the prewarm delay (0.35 of the 2 s period) after the start
		Engine.Run(500);
		// The count of platform objects is unchanged, so arrivals were restarted rather than new
		// ones created.
		Assert.Equal(platforms.Length, line.GetComponentsInChildren<MoveSystem>(true).Length); // arrived ones start again
		Assert.All(Zs(), v => Assert.InRange(v, 0f, 100f));
	}

	[Fact]
	public void CrateBreaksWhenThePlayerLetsGoAndComesBackOnRespawn() {
		GameObject debris = GameScenes.Make("Debris");
		// Without gravity, any later speed of this piece can only come from the blow-apart.
		Rigidbody piece = GameScenes.Make("Piece", debris.transform).Add<Rigidbody>(r => r.useGravity = false);
		Pool pool = MakePool(new PoolElmt { name = PoolElmt.Name.CRATE_DEBRIS, prefab = debris });
		GameObject crate = GameScenes.Make("Crate");
		crate.transform.position = new Vector3(3, 4, 5);
		crate.transform.localScale = Vector3.one * 2f;
		GameObject mesh = GameScenes.Make("Mesh", crate.transform);
		DestroyItem direct = crate.Add<DestroyItem>(d => { d.type = DestroyItem.Type.DIRECT_DESTROY; d.poolName = PoolElmt.Name.CRATE_DEBRIS; });
		Rigidbody body = crate.Add<Rigidbody>(r => { r.drag = 0.5f; r.angularDrag = 0.1f; });
		FallingCrate falling = crate.Add<FallingCrate>();
		crate.SetActive(true);
		Engine.Step();

		falling.PlayerAttached();
		Assert.Equal(5f, body.drag);
		// Holding the crate raises drag from 0.5 to 5 and angular drag from 0.1 to 1, both
		// tenfold. Letting go restores the drag.
		Assert.Equal(1f, body.angularDrag, 4);
		falling.PlayerDettached();
		Assert.Equal(0.5f, body.drag);
		direct.PlayerDettached();
		Assert.False(mesh.activeSelf);
		Rigidbody[] pieces = pool.GetComponentsInChildren<Rigidbody>();
		Assert.Single(pieces);
		// The debris parent takes the crate's position and scale.
		Assert.Equal(crate.transform.position, pieces[0].transform.parent.position);
		Assert.Equal(Vector3.one * 2f, pieces[0].transform.parent.localScale);
		Engine.Step();
		Assert.True(pieces[0].velocity.magnitude > 1f); // blown apart at the physics step

		GameEventManager.CallRespawnOver();
		Assert.True(mesh.activeSelf);

		direct.type = DestroyItem.Type.TIMER;
		direct.PlayerDettached();
		// The timer has not fired after 3 s. A restart would therefore need over 3 s more, and the
		// mesh would still be up after the next 1.2 s.
		Engine.Run(150);
		direct.PlayerDettached(); // a second let-go does not restart the timer
		Assert.True(mesh.activeSelf);
		Engine.Run(60);
		Assert.False(mesh.activeSelf);
	}

	[Fact]
	public void ChainsRunTheirDistanceOnceTheCounterweightFalls() {
		GameObject chains = GameScenes.Make("Chains");
		chains.Add<Rigidbody>(r => r.isKinematic = true);
		Chains chain = chains.Add<Chains>(c => { c.finalSpeed = 20f; c.finalDistance = 300f; c.dir = new Vector3(0, -2, 0); });
		chains.SetActive(true);
		Engine.Step();

		GameEventManager.CallInteractionTrigger(Interaction.Type.TAKE);
		Engine.Run(10);
		Assert.Equal(Vector3.zero, chains.transform.position);
		GameEventManager.CallInteractionTrigger(Interaction.Type.COUNTERWEIGHT);
		// Going linearly from 0 to 20 over 5 s covers 0.5 × 20 × 5 = 50, hence y ≈ -50.
		Engine.Run(250); // 5 s to reach full speed
		Assert.InRange(chains.transform.position.y, -51f, -49f);
		// After the ramp, the chain keeps moving at full speed until it has run `finalDistance`
		// 300 downward.
		Assert.True(Engine.RunUntil(() => chain.Arrived(), 10000));
		Assert.InRange(chains.transform.position.y, -300f, -299f);
		Engine.Run(50);
		Assert.InRange(chains.transform.position.y, -300f, -299f); // stopped

		// Respawning puts the chain back at its start.
		GameEventManager.CallRespawning(Vector3.zero);
		Assert.Equal(Vector3.zero, chains.transform.position);

		// Booting provides `IngameStateManager.script`, which the state-dependent respawn below
		// reads.
		GameScenes.Boot();
		IngameStateManager.script.SetState(IngameState.State.RIVER_TRAIN_DOOR_READY);
		chain.riverToHubChain = true;
		GameEventManager.CallRespawning(Vector3.zero); // the train door is open: the chain waits at its end
		GameEventManager.CallInteractionTrigger(Interaction.Type.COUNTERWEIGHT);
		Engine.Run(50);
		Assert.InRange(chains.transform.position.y, -300f, -299f);
	}

	[Fact]
	public void EscapeTrainWaitsAtItsStateStopAndDrivesToTheNext() {
		GameScenes.Boot();
		GameObject track = GameScenes.Make("Track");
		Rail rail = MakeRail(track, 5, false);
		track.SetActive(true);
		GameObject train = GameScenes.Make("Train");
		Rigidbody[] carts = new[] { 0f, -10f }.Select(z => {
			GameObject cart = GameScenes.Make("Cart", train.transform);
			cart.transform.localPosition = new Vector3(0, 0, z);
			return cart.Add<Rigidbody>();
		}).ToArray();
		MoveSystem move = train.Add<MoveSystem>(m => { m.type = MoveSystem.Type.TRAIN_SYSTEM; m.rail = rail; m.carts = carts; });
		GameObject escape = GameScenes.Make("Escape train");
		AudioSource rumble = escape.Add<AudioSource>();
		Transform wheel = GameScenes.Make("Wheel", train.transform).transform;
		escape.Add<EscapeTrain>(e => {
			e.audioSources = new[] { rumble };
			e.wheels = new[] { wheel };
			e.trainMoveSystem = move;
			e.speedCurve = AnimationCurve.Linear(0, 0, 1, 1);
			// The t values index the rail: t 1 is z 50, t 3 is z 150 and t 4 is z 200.
			e.escapeTrainParams = new[] { new EscapeTrainParams { state = IngameState.State.TRAIN_READY, t = 1f }, new EscapeTrainParams { state = IngameState.State.DIA_RIVER_DOOR, t = 3f },
				new EscapeTrainParams { state = IngameState.State.RIVER_TRAIN_DOOR_READY, t = 4f } };
			e.speed = 0.5f;
		});
		train.SetActive(true);
		escape.SetActive(true);
		Engine.Step();
		Assert.False(train.activeSelf); // no stop in this state

		IngameStateManager.script.SetState(IngameState.State.TRAIN_READY);
		Engine.Run(5);
		Assert.True(train.activeSelf); // shown at its stop
		// The front cart stands at t 1 (z 50), and the second cart keeps its -10 offset.
		Assert.Equal(50f, carts[0].transform.position.z, 1);
		Assert.Equal(40f, carts[1].transform.position.z, 1);
		Assert.Equal(0f, rumble.volume);
		Assert.Equal(0.5f, rumble.pitch);

		IngameStateManager.script.SetState(IngameState.State.DIA_RIVER_DOOR);
		// From t 1 to t 3 is 100 units in 4 s, giving 25 units a second. After 2 s the front cart
		// is around z 100.
		Engine.Run(100); // 2 s of the 4 the drive takes, at 25 m/s
		Assert.InRange(carts[0].transform.position.z, 80f, 120f);
		Assert.Equal(25f, carts[0].velocity.magnitude, 1);
		// This traces the formulas volume = 0.2·v/30 and pitch = 0.5 + 0.5·v/30 with v = 25. At
		// rest they give 0 and 0.5, as asserted at the stop.
		Assert.Equal(0.2f * 25f / 30f, rumble.volume, 3); // the rumble and the wheels follow the speed
		Assert.Equal(0.5f + 0.5f * 25f / 30f, rumble.pitch, 3);
		Assert.NotEqual(0f, wheel.localEulerAngles.x);
		Assert.True(Engine.RunUntil(() => carts[0].transform.position.z > 149.9f, 2000));
		// The front cart stopped at z 150, with the second cart 10 behind.
		Assert.Equal(140f, carts[1].transform.position.z, 1);
		Engine.Run(2);
		Assert.Equal(0f, rumble.volume); // stopped

		IngameStateManager.script.SetState(IngameState.State.RIVER_TRAIN_DOOR_READY);
		Engine.Run(5); // drives on from where it stands
		// The next stop is t 4, so in 5 steps, or 0.1 s, the train has just left z 150.
		Assert.InRange(carts[0].transform.position.z, 150f, 155f);
		Assert.Empty(Engine.errors);
	}

	// Spores rise over 6 s; a new call fades on from where they stand and ends at its goal.
	[Fact]
	public void SporesRiseAndSinkProgressively() {
		GameObject spores = GameScenes.Make("Spores");
		Transform moving = GameScenes.Make("Moving", spores.transform).transform;
		spores.Add<SporeGeneration>(g => g.moveParent = moving);
		spores.SetActive(true);
		Engine.Step();
		Assert.False(moving.gameObject.activeSelf);

		GameEventManager.CallSporeGeneration(true);
		Engine.Run(150);
		// 150 steps are 3 s, halfway through the 6 s rise.
		Assert.InRange(moving.localPosition.y, -16f, -14f);
		GameEventManager.CallSporeGeneration(false);
		Engine.Run(2);
		// Two steps after the opposite call, the spores are still where they stood, so the sink
		// starts from there instead of jumping.
		Assert.InRange(moving.localPosition.y, -16f, -14f);
		Engine.Run(300);
		// 300 steps are 6 s, the full sink, after which the moving part is hidden.
		Assert.False(moving.gameObject.activeSelf);
	}

	// A rotating part turns its body, here that of its child.
	[Fact]
	public void RotatingPartTurnsTheBodyOnItsChild() {
		GameObject part = GameScenes.Make("Rotating part");
		Rigidbody body = GameScenes.Make("Body", part.transform).Add<Rigidbody>();
		part.Add<MoveSystem>(m => { m.type = MoveSystem.Type.ROTATE; m.rotAxis = Vector3.up; });
		part.SetActive(true);
		Engine.Run(10);
		// After 10 steps, the child body's forward direction has turned more than a degree about
		// the up axis.
		Assert.True(Vector3.Angle(Vector3.forward, body.rotation * Vector3.forward) > 1f);
		Assert.Empty(Engine.errors);
	}

	// Level meshes combined in parts under the 16-bit vertex limit: each part's collider takes that part's mesh.
	[Fact]
	public void CombinedCollidersTakeTheirPartsMesh() {
		GameObject[] rocks = new GameObject[3];
		for (int i = 0; i < 3; i++) {
			rocks[i] = GameScenes.Make("Rock " + i);
			// Three meshes of 30000 vertices make 90000 in all. Two fit under the 16-bit limit of
			// 65535 (60000), and the third needs its own part, so two parts result.
			Mesh mesh = new Mesh { vertices = new Vector3[30000] };
			rocks[i].Add<MeshFilter>(f => f.sharedMesh = mesh);
			rocks[i].Add<MeshCollider>(c => c.sharedMesh = mesh);
		}
		MeshCombiner.Combine(rocks);
		MeshCollider[] colliders = Object.FindObjectsOfType<MeshCollider>();
		// Only the two part colliders are expected to be found after combining.
		Assert.Equal(2, colliders.Length);
		Assert.All(colliders, c => Assert.Same(c.GetComponent<MeshFilter>().sharedMesh, c.sharedMesh));
	}
}
