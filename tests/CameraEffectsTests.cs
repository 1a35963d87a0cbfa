/*
 * Builds a main camera by hand and checks the effects on it against story states and game events.
 * These are the earthquake shake of MainCameraSystem and ShakeEffect, LightingManager blending
 * between light settings, the blur, spore, vein and bonus-frame post effects, distance fades for
 * lamps and water particles, and the command buffers for water depth and snow exclusions. The
 * tests that change story state call GameScenes.Boot first. Each step is then driven by SetState
 * or a GameEventManager call followed by a number of Engine steps. The asserted ranges assume
 * those steps add up to the seconds the effects use.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityStandardAssets.ImageEffects;
using Xunit;

// Job 22: the main camera, its shake, the lighting of each story state and the picture effects.
public class CameraEffectsTests : WorldTest {
	/// <summary>
	/// Tagged MainCamera so Unity's Camera.main finds it; callers add their effects before
	/// activating it.
	/// </summary>
	static GameObject MainCamera() {
		GameObject cam = GameScenes.Make("Main Camera");
		cam.tag = "MainCamera";
		cam.Add<Camera>();
		return cam;
	}

	[Fact]
	public void InAnEarthquakeStateTheShakeOffsetKeepsChanging() {
		GameScenes.Boot();
		GameObject player = GameScenes.Make("Player");
		// Gravity is off so the body holds still until the test gives it a velocity.
		Rigidbody body = player.Add<Rigidbody>(r => r.useGravity = false);
		Transform playerCam = GameScenes.Make("Player camera", player.transform).transform;
		playerCam.localPosition = new Vector3(0, 1.6f, 0);
		player.SetActive(true);
		GameObject cam = MainCamera();
		Transform hand = GameScenes.Make("Hand camera", cam.transform).transform;
		hand.gameObject.Add<Camera>();
		Transform pointLight = GameScenes.Make("Point light").transform;
		// MainCameraSystem keeps the main camera on the player camera and the point light above
		// it. ShakeEffect shakes in the states listed in stateConditions and, as the end of the
		// test shows, when the body moves fast.
		cam.Add<MainCameraSystem>(m => { m.PlayerCamTransform = playerCam; m.handCamTransform = hand; m.pointLight = pointLight; });
		cam.Add<ShakeEffect>(s => { s.playerRigidbody = body; s.stateConditions = new[] { IngameState.State.SECRET_PATH_ESCAPE }; });
		cam.SetActive(true);
		Engine.Run(5);

		// Steps one frame at a time and records the main camera's offset from the player camera,
		// so a steady follow gives all zeros and a shake gives changing values.
		List<Vector3> Offsets(int frames) {
			List<Vector3> offsets = new List<Vector3>();
			for (int i = 0; i < frames; i++) { Engine.Step(); offsets.Add(cam.transform.position - playerCam.position); }
			return offsets;
		}
		player.transform.position = new Vector3(10, 0, 10);
		Assert.All(Offsets(10), o => Assert.Equal(Vector3.zero, o)); // follows the player, steady
		// The point light is kept 6 units above the camera.
		Assert.Equal(cam.transform.position + Vector3.up * 6f, pointLight.position);

		// Two rounds check that the shake starts again after it has faded out once.
		for (int quake = 0; quake < 2; quake++) {
			IngameStateManager.script.SetState(IngameState.State.SECRET_PATH_ESCAPE);
			Engine.Run(60); // the shake fades in
			List<Vector3> offsets = Offsets(20);
			// At least 15 distinct offsets in 20 steps means the shake moves on nearly every
			// frame, while each offset stays within 0.3 of the player camera.
			Assert.True(offsets.Distinct().Count() >= 15);
			Assert.All(offsets, o => Assert.InRange(o.magnitude, 0f, 0.3f));
			Assert.NotEqual(Vector3.zero, hand.localPosition); // the hand camera takes part of the shake back
			IngameStateManager.script.SetState(IngameState.State.SECRET_PATH_GRAPPLE);
			Engine.Run(60); // and fades out
			Assert.All(Offsets(10), o => Assert.InRange(o.magnitude, 0f, 0.01f));
			IngameStateManager.script.SetState(IngameState.State.SECRET_PATH_GRAPPLE_DAY); // and stays out
			Assert.All(Offsets(10), o => Assert.InRange(o.magnitude, 0f, 0.01f));
		}

		body.velocity = Vector3.forward * 60f; // fast enough to shake
		// The state is now outside stateConditions, yet all 20 offsets differ, so the body's speed
		// alone drives this shake.
		Assert.Equal(20, Offsets(20).Distinct().Count());
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void LightingFollowsTheStoryState() {
		GameScenes.Boot();
		GameObject cam = MainCamera();
		FogImageEffect fog = cam.Add<FogImageEffect>();
		cam.SetActive(true);
		// A setting's skyMaterialIndex picks from this array: 0 gives Night and 1 gives Day.
		Material[] skies = { new Material(Shader.Find("Skybox")) { name = "Night" }, new Material(Shader.Find("Skybox")) { name = "Day" } };
		GameObject skybox = GameScenes.Make("Skybox");
		MeshRenderer skyRenderer = skybox.Add<MeshRenderer>();
		skybox.Add<SkyboxHandler>();
		skybox.SetActive(true);
		// Derives every value from one intensity so each can be checked. Setting(2, 0, 1) gives a
		// sun of intensity 2 turned 20 degrees about x, fog height density 2, fog horizon
		// intensity 0.2, the Night sky and ambient intensity 1.
		LightSetting Setting(float intensity, int sky, float ambient) {
			return new LightSetting {
				rotation1 = Quaternion.Euler(intensity * 10, 0, 0), color1 = new Color(intensity / 4, 0, 0, 1), intensity1 = intensity,
				skyParams = new SkyParams { skyMaterialIndex = sky, fogHeightDensity = intensity, fogLightHorIntensity = intensity / 10 },
				ambientParams = new AmbientLightParams { sky = Color.blue, skyIntensity = ambient, equator = Color.red, equatorIntensity = ambient, ground = Color.green, groundIntensity = ambient }
			};
		}
		GameObject lighting = GameScenes.Make("Lighting");
		Light sun = GameScenes.Make("Sun", lighting.transform).Add<Light>(l => l.type = LightType.Directional);
		Light skyLight = GameScenes.Make("Sky light", lighting.transform).Add<Light>();
		Light equator = GameScenes.Make("Equator", lighting.transform).Add<Light>();
		Light ground = GameScenes.Make("Ground", lighting.transform).Add<Light>();
		AmbientLight ambientLight = lighting.Add<AmbientLight>(a => { a.skyLight = skyLight; a.equatorLights = new[] { equator }; a.groundLight = ground; });
		SkyParamsHandler skyParams = lighting.Add<SkyParamsHandler>(s => s.skyMaterials = skies);
		lighting.Add<LightingManager>(l => {
			l.dirLight = sun; l.skyParamsHandler = skyParams; l.ambientLight = ambientLight;
			l.lightSettings = new List<LightSetting> { Setting(1, 0, 0.5f), Setting(2, 0, 1f), Setting(3, 1, 2f) };
			// START, SECRET_PATH_ESCAPE and FOUND_DIA take settings 0, 1 and 2; a state not listed
			// here keeps the lighting it has.
			l.stateLightings = new List<LightingManager.SceneLighting> {
				new LightingManager.SceneLighting(IngameState.State.START, 0),
				new LightingManager.SceneLighting(IngameState.State.SECRET_PATH_ESCAPE, 1),
				new LightingManager.SceneLighting(IngameState.State.FOUND_DIA, 2) };
		});
		lighting.SetActive(true);
		Engine.Run(10);

		Assert.Equal(1f, sun.intensity); // the first lighting at once
		Assert.Equal(0.5f, equator.intensity);
		Assert.Equal(1f, fog.heightDensity);
		Assert.Same(skies[0], skyRenderer.sharedMaterial);

		IngameStateManager.script.SetState(IngameState.State.SECRET_PATH_ESCAPE); // same sky: a 5 s blend
		// 125 steps are about half the blend. The sun goes from 1 toward 2, so about 1.5. The sky
		// light goes from 0.5 toward 1, so about 0.75. The fog density goes from 1 toward 2, so
		// about 1.5.
		Engine.Run(125);
		Assert.InRange(sun.intensity, 1.4f, 1.6f);
		Assert.InRange(skyLight.intensity, 0.7f, 0.8f);
		Assert.InRange(fog.heightDensity, 1.4f, 1.6f);
		// 130 more steps pass the end of the blend, leaving setting 1's exact values.
		Engine.Run(130);
		Assert.Equal(2f, sun.intensity);
		Assert.Equal(1f, ground.intensity);

		IngameStateManager.script.SetState(IngameState.State.SECRET_PATH_GRAPPLE); // no lighting of its own
		Engine.Run(10);
		Assert.Equal(2f, sun.intensity);

		IngameStateManager.script.SetState(IngameState.State.FOUND_DIA); // another sky: at once
		Engine.Run(2);
		// Setting 2 applies in full with no blend: sun 3 at 30 degrees, fog horizon 0.3, equator 2
		// and the Day sky.
		Assert.Equal(3f, sun.intensity);
		Assert.Equal(Quaternion.Euler(30, 0, 0), sun.transform.rotation);
		Assert.Equal(0.3f, fog.fogLightHorizonIntensity, 4);
		Assert.Equal(2f, equator.intensity);
		Assert.Same(skies[1], skyRenderer.sharedMaterial);
	}

	[Fact]
	public void PictureEffectsFollowTheirEvents() {
		GameScenes.Boot();
		// The effects write their values into these materials, and the test reads them back with
		// GetFloat.
		Material spores = new Material(Shader.Find("Spores")), veins = new Material(Shader.Find("Veins")), frame = new Material(Shader.Find("Frame"));
		GameObject cam = MainCamera();
		BlurOptimized blur = cam.Add<BlurOptimized>();
		cam.Add<CamBlurHandler>(c => c.blurScript = blur);
		cam.Add<InsideSporesPostEffect>(e => e.effect = spores);
		// The 0.9 to 1.1 check below rests on these values: half a period gives a curve value of
		// 0.5, and 0.5 times maxValue 2 is about 1.
		cam.Add<InfectionPostEffect>(e => { e.effect = veins; e.animCurve = AnimationCurve.Linear(0, 0, 1, 1); e.maxValue = 2f; e.period = 2f; });
		// The frame grows along frameAnim from 0 to 1 once a bonus is confirmed, then shrinks
		// along frameAnimOver from 1 to 0 once it is validated.
		cam.Add<BonusPostEffect>(e => { e.effect = frame; e.frameAnim = AnimationCurve.Linear(0, 0, 1, 1); e.frameAnimOver = AnimationCurve.Linear(0, 1, 1, 0); });
		cam.SetActive(true);
		Engine.Run(2);
		Assert.False(blur.enabled);

		// The blur event takes effect with no step before the check, and a respawn switches the
		// blur off again the same way.
		GameEventManager.CallSetBlur(true, 0.5f);
		Assert.True(blur.enabled && blur.blurSize == 2f);
		GameEventManager.CallRespawning(Vector3.zero);
		Assert.False(blur.enabled);

		GameEventManager.CallInsideSpore(true);
		// A fog factor near 0.5 after 25 steps and 1 after 55 means the spore fog fades in over
		// about a second.
		Engine.Run(25);
		Assert.InRange(spores.GetFloat("_FogFactor"), 0.4f, 0.6f);
		Engine.Run(30);
		Assert.Equal(1f, spores.GetFloat("_FogFactor"));
		// Leaving the spores fades the fog out; 60 steps later the effect no longer writes its
		// factor.
		GameEventManager.CallInsideSpore(false);
		Engine.Run(60);
		AssertNotDrawn(spores, "_FogFactor");

		GameEventManager.CallSetEyeBlood(true);
		Engine.Run(50); // half a period
		Assert.InRange(veins.GetFloat("_VeinsFact"), 0.9f, 1.1f);
		// The state change stops the veins without waiting for them to fade.
		IngameStateManager.script.SetState(IngameState.State.SECRET_PATH_ESCAPE);
		AssertNotDrawn(veins, "_VeinsFact");

		GameEventManager.CallBonusTakenConfirmed(null);
		Engine.Run(30);
		Assert.Equal(1f, frame.GetFloat("_WidthFact"));
		// Validation runs frameAnimOver from 1 toward 0: 5 steps in, the width lies between 0.3
		// and 0.9, and 20 more steps end the effect.
		GameEventManager.CallValidateBonus(null);
		Engine.Run(5);
		Assert.InRange(frame.GetFloat("_WidthFact"), 0.3f, 0.9f);
		Engine.Run(20);
		AssertNotDrawn(frame, "_WidthFact");
	}

	/// <summary>
	/// Writes -1 as a marker and steps 5 frames. If the parameter still reads -1, the effect has
	/// not set it again, so it is not being drawn.
	/// </summary>
	static void AssertNotDrawn(Material effect, string param) {
		effect.SetFloat(param, -1f);
		Engine.Run(5);
		Assert.Equal(-1f, effect.GetFloat(param));
	}

	[Fact]
	public void LightsAndWaterEffectsFadeWithTheCameraDistance() {
		GameObject quality = GameScenes.Make("Quality");
		// QualityHandler holds the view distance that sets the band over which the lamps fade.
		QualityHandler qualityHandler = quality.Add<QualityHandler>();
		quality.SetActive(true);
		GameObject cam = MainCamera();
		cam.SetActive(true);
		GameObject lamps = GameScenes.Make("Lamps");
		Light lamp = GameScenes.Make("Lamp", lamps.transform).Add<Light>(l => l.intensity = 2f);
		// A point light and a directional light both get a LightOptimizer; only the point light is
		// expected to dim.
		lamp.gameObject.Add<LightOptimizer>();
		Light sun = GameScenes.Make("Sun", lamps.transform).Add<Light>(l => { l.type = LightType.Directional; l.intensity = 2f; });
		sun.gameObject.Add<LightOptimizer>();
		GameObject fx = GameScenes.Make("Water fx", lamps.transform);
		ParticleSystem.MainModule main = fx.Add<ParticleSystem>().main;
		// The particles' start alpha of 0.8 is the value WaterFxFade lowers as the camera moves
		// away.
		main.startColor = new Color(1, 1, 1, 0.8f);
		fx.Add<WaterFxFade>();
		lamps.SetActive(true);
		Engine.Run(2);

		float Fx() { return main.startColor.color.a; }
		Assert.Equal(0.8f, Fx(), 4);
		cam.transform.position = new Vector3(0, 0, 225);
		Engine.Run(110); // checked every one to two seconds
		Assert.Equal(0.45f, Fx(), 3);
		cam.transform.position = new Vector3(0, 0, 500);
		Engine.Run(110);
		Assert.Equal(0f, Fx());

		qualityHandler.SetViewDist((int)QualityHandler.ElmtType2.HIGH); // lit up to 300, dark past 500
		// Here the respawn position, not the camera, gives the lamp's distance: the lamp sits at
		// the origin, and its intensity changes with no step after the event.
		GameEventManager.CallRespawning(new Vector3(0, 0, 100));
		Assert.Equal(2f, lamp.intensity);
		GameEventManager.CallRespawning(new Vector3(0, 0, 400));
		// 400 lies midway between 300 and 500, and the lamp keeps 1.125 of its 2.
		Assert.Equal(1.125f, lamp.intensity, 3);
		GameEventManager.CallRespawning(new Vector3(0, 0, 600));
		Assert.Equal(0f, lamp.intensity);
		qualityHandler.SetViewDist((int)QualityHandler.ElmtType2.LOW); // lit up to 150, dark past 250
		// 200 lies midway in the LOW band of 150 to 250 and gives the same 1.125, so the fade is
		// measured within the band, not in units.
		GameEventManager.CallRespawning(new Vector3(0, 0, 200));
		Assert.Equal(1.125f, lamp.intensity, 3);
		Assert.Equal(2f, sun.intensity); // a directional light is left alone
	}

	[Fact]
	public void WaterDepthDrawsOnTheMainCameraWhileEnabled() {
		Camera camera = MainCamera().GetComponent<Camera>();
		camera.gameObject.SetActive(true);
		GameObject water = GameScenes.Make("Water");
		water.Add<MeshFilter>(f => f.sharedMesh = new Mesh());
		water.Add<MeshRenderer>();
		WaterDepthRenderer depth = water.Add<WaterDepthRenderer>();
		water.SetActive(true);
		// Enabling adds the depth pass as one BeforeLighting command buffer and disabling removes
		// it; enabling again leaves one buffer, not two.
		foreach (bool on in new[] { true, false, true }) {
			depth.enabled = on;
			Engine.Step();
			Assert.Equal(on ? 1 : 0, camera.GetCommandBuffers(CameraEvent.BeforeLighting).Length);
		}
		// Destroying the water object also takes its buffer off the camera.
		UnityEngine.Object.Destroy(water);
		Engine.Step();
		Assert.Empty(camera.GetCommandBuffers(CameraEvent.BeforeLighting));
	}

	[Fact]
	public void SnowFallsInItsStates() {
		GameScenes.Boot();
		GameObject cam = MainCamera();
		WeatherImageEffect weather = cam.Add<WeatherImageEffect>(w => { w.effectMat = new Material(Shader.Find("Weather")); w.exclusionMat = new Material(Shader.Find("Exclusion")); });
		cam.Add<SnowSystem>();
		cam.SetActive(true);
		Engine.Run(2);
		Assert.Equal(0f, weather.snowFactor);

		// TRAIN_READY and DIA_RIVER_DOOR bring snow, DIA_HOVER and HEART_INSIDE clear it, and each
		// change shows after one step.
		foreach (var (state, snow) in new[] { (IngameState.State.TRAIN_READY, 1f), (IngameState.State.DIA_HOVER, 0f), (IngameState.State.DIA_RIVER_DOOR, 1f), (IngameState.State.HEART_INSIDE, 0f) }) {
			IngameStateManager.script.SetState(state);
			Engine.Step();
			Assert.Equal(snow, weather.effectMat.GetFloat("_SnowFact"));
		}
		Camera camera = cam.GetComponent<Camera>();
		float[] smoothness = { 0.2f, 0.9f }; // each exclusion is drawn with its own smoothness
		WeatherExclusion[] exclusions = smoothness.Select(s => GameScenes.Make("Exclusion").Add<WeatherExclusion>(e => e.smoothness = s)).ToArray();
		foreach (WeatherExclusion e in exclusions) e.gameObject.SetActive(true);
		Engine.Step();
		// Reads the DrawMesh calls that use the exclusion material from the first BeforeLighting
		// buffer. Each call's smoothness comes from its property block when one is passed, else
		// from the material, and the calls must follow the order in which the exclusions were
		// made.
		Assert.Equal(smoothness, camera.GetCommandBuffers(CameraEvent.BeforeLighting)[0].commands.Where(c => c.op == "DrawMesh" && c.args[2] == weather.exclusionMat)
			.Select(c => c.args[5] is MaterialPropertyBlock p ? p.GetFloat("_Smoothness") : weather.exclusionMat.GetFloat("_Smoothness")));
		foreach (WeatherExclusion e in exclusions) e.gameObject.SetActive(false);
		// With no exclusions left, the weather effect's own buffer stays on the camera.
		Assert.Single(camera.GetCommandBuffers(CameraEvent.BeforeLighting));
		weather.enabled = false; // switched off, the effect stays off
		Engine.Step();
		Assert.Empty(camera.GetCommandBuffers(CameraEvent.BeforeLighting));
	}
}
