/*
 * Checks the options menu. It builds settings panels from GeneralSettingsButton,
 * GraphicsSettingsButton and ResetButton, moves sliders and clicks buttons. It then checks the
 * labels, Screen, QualitySettings, AudioParams and the camera effects, and that the values survive
 * a restart. SliderOf and the other helpers create each control under a panel that OpenPanel
 * supplies. Tests that change global state (SystemInfo memory sizes, Screen.resolutions,
 * AudioListener.volume) put it back in a finally block, so later tests start from the same values.
 */
using System;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Xunit;
using E = QualityHandler.ElmtType;
using P = QualityHandler.PrefabType;

public class SettingsTests : MenuWorldTest {
	/// <summary>
	/// wholeNumbers is on only when maxValue &gt; 1, so the preset (0 to 4) and shadow (0 to 3)
	/// sliders move in steps while volume sliders stay continuous from 0 to 1. The Slider is added
	/// before T, so T's object already has its slider when T is added.
	/// </summary>
	static Slider SliderOf<T>(Transform panel, Action<T> init, float maxValue = 1) where T : Component {
		GameObject obj = GameScenes.Make(typeof(T).Name, panel);
		Slider slider = obj.Add<Slider>(s => { s.maxValue = maxValue; s.wholeNumbers = maxValue > 1; });
		obj.Add<T>(init);
		return slider;
	}

	static Slider Volume(Transform panel, AudioParams.VolumeType volumeType) {
		return SliderOf<GeneralSettingsButton>(panel, b => { b.type = GeneralSettingsButton.Type.SLIDER; b.sliderVolumeType = volumeType; });
	}

	static GeneralSettingsButton General(Transform panel, GeneralSettingsButton.Type type) {
		return LabelledButton<GeneralSettingsButton>(panel, b => b.type = type);
	}

	static QualityHandler Quality() {
		GameObject obj = GameScenes.Make("Quality");
		QualityHandler quality = obj.Add<QualityHandler>();
		obj.SetActive(true);
		return quality;
	}

	[Fact]
	public void GeneralSettingsAreSavedAndReappliedAtTheNextStart() {
		GeneralSettingsButton resolution = null, window = null, subtitles = null;
		Slider effects = null;
		// build runs each time the panel is opened, including after the restart, and reassigns the
		// captured variables to the new controls.
		Action<Transform> build = panel => {
			resolution = General(panel, GeneralSettingsButton.Type.RESOLUTION);
			window = General(panel, GeneralSettingsButton.Type.WINDOW);
			subtitles = General(panel, GeneralSettingsButton.Type.SUBTITLES);
			effects = Volume(panel, AudioParams.VolumeType.EFFECTS);
		};
		OpenMenu();
		OpenPanel(MainMenu.State.OPTIONS_LANGUAGE, build);
		Assert.Equal(("1920 x 1080", "Off", "On", 1f), (Label(resolution), Label(window), Label(subtitles), effects.value));
		// Each click steps the resolution down one mode and toggles window mode and subtitles.
		Click(resolution.gameObject);
		Click(window.gameObject);
		Click(subtitles.gameObject);
		effects.value = 0.5f;
		// The labels change at once, but the screen mode is applied only when leaving through
		// Back; window mode On means not full screen.
		Assert.Equal(("1600 x 900", "On", "Off"), (Label(resolution), Label(window), Label(subtitles)));
		Assert.False(GameManager.SUBTITLES);
		Click(backButton);
		Assert.Equal((1600, 900, false), (Screen.width, Screen.height, Screen.fullScreen));

		// After the restart, subtitles and the effects volume come back from the saved settings,
		// while resolution and window mode are again 1920 x 1080 full screen.
		RestartToMenu();
		OpenPanel(MainMenu.State.OPTIONS_LANGUAGE, build);
		Assert.False(GameManager.SUBTITLES);
		Assert.Equal(("1920 x 1080", "Off", "Off", 0.5f), (Label(resolution), Label(window), Label(subtitles), effects.value));
		Assert.Equal(0.5f, AudioParams.script.GetVolume(AudioParams.VolumeType.EFFECTS));
		Assert.Equal((1920, 1080, true), (Screen.width, Screen.height, Screen.fullScreen));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void VolumeSliderSetsTheVolumeOfWhatPlays() {
		Slider effects = null, master = null;
		OpenMenu();
		OpenPanel(MainMenu.State.OPTIONS_LANGUAGE, panel => {
			effects = Volume(panel, AudioParams.VolumeType.EFFECTS);
			master = Volume(panel, AudioParams.VolumeType.MASTER);
		});
		// The story clip plays at 0.8, so an effects volume of 0.5 gives 0.8 × 0.5 = 0.4 on its
		// source.
		AudioPty story = GameEventManager.CallPlayAudioVolume("storyBegins", Vector3.zero, 0.8f);
		AudioSource playing = story.GetComponent<AudioSource>();

		effects.value = 0.5f;
		Assert.Equal(0.5f, AudioParams.script.GetVolume(AudioParams.VolumeType.EFFECTS));
		Assert.Equal(0.4f, playing.volume, 4);
		// A fade started after the change aims at 0.4, not at the unscaled 0.8.
		story.FadeIn(0.1f);
		Engine.Run(10);
		Assert.Equal(0.4f, playing.volume, 4); // a fade aims at the new level
		// A clip started afterwards at its default level 1 plays at 1 × 0.5 = 0.5.
		Assert.Equal(0.5f, GameEventManager.CallPlayAudio("click", Vector3.zero).GetComponent<AudioSource>().volume, 4);
		try {
			// Master volume goes to AudioListener.volume and leaves each source's own volume at
			// 0.4; the listener is global, so finally sets it back to 1.
			master.value = 0.25f;
			Assert.Equal(0.25f, AudioParams.script.GetVolume(AudioParams.VolumeType.MASTER));
			Assert.Equal(0.25f, AudioListener.volume);
			Assert.Equal(0.4f, playing.volume, 4);
		} finally {
			AudioListener.volume = 1;
		}
		Assert.Empty(Engine.errors);
	}

	[Theory]
	[InlineData(4096, "1920 x 1080", "1600 x 900")]
	[InlineData(3000, "1024 x 768", "1920 x 1080")] // 800 x 600 is left out; the step down wraps round
	public void ResolutionStartsFromTheGraphicsMemoryAndStepsDown(int graphicsMemory, string start, string next) {
		try {
			// With 4096 the start is 1920 x 1080 and one step down is 1600 x 900; with 3000 it
			// starts at 1024 x 768 and the step down wraps to 1920 x 1080.
			SystemInfo.graphicsMemorySize = graphicsMemory;
			ResolutionManager.Init();
			Assert.Equal(start, ResolutionManager.GetResString(true));
			ResolutionManager.ChangeResolution();
			Assert.Equal(next, ResolutionManager.GetResString(false));
			ResolutionManager.ApplySelection();
			// In full screen the largest mode is applied whatever is selected; only after
			// switching to windowed does the selected mode reach the screen.
			Assert.Equal("1920 x 1080", Screen.width + " x " + Screen.height); // full screen: the largest mode
			ResolutionManager.ChangeFullScreen();
			ResolutionManager.ApplySelection();
			Assert.Equal(next, Screen.width + " x " + Screen.height);
		} finally {
			SystemInfo.graphicsMemorySize = 4096;
			ResolutionManager.Init();
		}
	}

	[Fact]
	public void ResolutionKeepsTheCurrentModeWhenNoneIsTallerThan600() {
		try {
			// No mode is taller than 600 here, so Init keeps the current 800 x 600 instead of
			// choosing another mode.
			Screen.resolutions = new[] { new Resolution { width = 640, height = 480 }, new Resolution { width = 800, height = 600 } };
			Screen.SetResolution(800, 600, true);
			ResolutionManager.Init();
			Assert.Equal("800 x 600", ResolutionManager.GetResString(true));
			Assert.Equal("800 x 600", Screen.width + " x " + Screen.height);
		} finally {
			Screen.resolutions = null;
			ResolutionManager.Init();
		}
	}

	[Fact]
	public void GraphicsPresetSliderSetsTheQualityAndCamQualityAppliesIt() {
		Slider preset = null, shadows = null;
		OpenMenu();
		GameObject camera = GameScenes.Make("Camera");
		Camera cam = camera.Add<Camera>();
		SunShafts sunShafts = camera.Add<SunShafts>();
		PostProcessingProfile profile = new PostProcessingProfile();
		// CamQuality gets the sun shafts, a post-processing profile and both effect flags, so the
		// preset can switch them on and off.
		camera.Add<CamQuality>(c => { c.sunshaftEffect = sunShafts; c.highPostProcessing = profile; c.setAmbientOcclusion = true; c.setMotionBlur = true; });
		Quality();
		camera.SetActive(true);
		OpenPanel(MainMenu.State.OPTIONS_GRAPHICS, panel => {
			preset = SliderOf<GraphicsSettingsButton>(panel, b => b.type = GraphicsSettingsButton.Type.GLOBAL_QUALITY, 4);
			shadows = SliderOf<GraphicsSettingsButton>(panel, b => b.type = GraphicsSettingsButton.Type.SHADOW_QUALITY, 3);
		});
		Assert.Equal((int)P.MAX, preset.value);
		Assert.True(sunShafts.enabled && profile.motionBlur.enabled && profile.ambientOcclusion.enabled);
		// At MAX the first cull distance is 450; LOW lowers it to 270 and the Grass layer to 120.
		Assert.Equal(450f, cam.layerCullDistances[0]);

		preset.value = (int)P.LOW;
		// The LOW preset also moves the shadow slider, to OFF.
		Assert.Equal((int)E.OFF, shadows.value);
		Assert.Equal((ShadowQuality.Disable, 0f), (QualitySettings.shadows, QualitySettings.shadowDistance));
		Assert.False(sunShafts.enabled || profile.motionBlur.enabled || profile.ambientOcclusion.enabled);
		Assert.Equal(270f, cam.layerCullDistances[0]);
		Assert.Equal(120f, cam.layerCullDistances[LayerMask.NameToLayer("Grass")], 3);
		Engine.Step();
		// Changing one setting after a preset turns the preset slider to CUSTOM, and HIGH shadows
		// mean all shadows up to 350.
		shadows.value = (int)E.HIGH;
		Assert.Equal((int)P.CUSTOM, preset.value);
		Assert.Equal((ShadowQuality.All, 350f), (QualitySettings.shadows, QualitySettings.shadowDistance));
		Click(backButton);

		// A fresh start: the engine is reset and the settings reloaded, and shadows are forced off
		// so that All at 350 can only come from the saved settings.
		Engine.Reset();
		SaveSystem.Init();
		QualitySettings.shadows = ShadowQuality.Disable;
		camera = GameScenes.Make("Camera");
		cam = camera.Add<Camera>();
		camera.Add<CamQuality>();
		Assert.Equal(P.CUSTOM, Quality().GetPrefabQuality());
		camera.SetActive(true);
		Assert.Equal((ShadowQuality.All, 350f), (QualitySettings.shadows, QualitySettings.shadowDistance));
		// The view distance of LOW (270) is still in force, since only the shadows changed after
		// the preset.
		Assert.Equal(270f, cam.layerCullDistances[0]);
		Assert.Empty(Engine.errors);
	}

	// The preset that the machine's memory chooses at the first start, and its single settings (vegetation and
	// shadows, view distance, ssao, motion blur, sun shafts).
	[Theory]
	[InlineData(2048, 4096, P.LOW, E.OFF, 0, "000", ShadowQuality.Disable, 0)]
	[InlineData(3500, 4096, P.MEDIUM, E.LOW, 1, "010", ShadowQuality.HardOnly, 100)]
	[InlineData(8192, 2048, P.MEDIUM, E.LOW, 1, "010", ShadowQuality.HardOnly, 100)]
	[InlineData(8192, 3072, P.HIGH, E.MEDIUM, 2, "111", ShadowQuality.All, 250)]
	[InlineData(8192, 4096, P.MAX, E.HIGH, 2, "111", ShadowQuality.All, 350)]
	public void QualityPresetsSetTheirSettingsAndASingleChangeMakesItCustom(int systemMemory, int graphicsMemory, P expected, E vegAndShadows,
		int viewDistance, string effects, ShadowQuality shadows, float shadowDistance) {
		try {
			SystemInfo.systemMemorySize = systemMemory;
			SystemInfo.graphicsMemorySize = graphicsMemory;
			// The handler is created after the memory sizes are set, so its first-start preset
			// follows them: 2048 system memory gives LOW, 2048 graphics memory caps it at MEDIUM,
			// 3072 gives HIGH and 4096 gives MAX.
			QualityHandler quality = Quality();
			Assert.Equal(expected, quality.GetPrefabQuality());
			Assert.Equal((vegAndShadows, vegAndShadows, (QualityHandler.ElmtType2)viewDistance), (quality.GetVegDensity(), quality.GetShadowQuality(), quality.GetViewDist()));
			// The digits are SSAO, motion blur and sun shafts in that order, so "010" means only
			// motion blur is on.
			Assert.Equal(effects, "" + (int)quality.GetSsao() + (int)quality.GetMotionBlur() + (int)quality.GetSunshaft());
			Assert.Equal((shadows, shadowDistance), (QualitySettings.shadows, QualitySettings.shadowDistance));

			// Setting SSAO to the value it already has still makes the preset CUSTOM; choosing the
			// preset again restores it.
			quality.SetSsao((int)quality.GetSsao());
			Assert.Equal(P.CUSTOM, quality.GetPrefabQuality());
			quality.SetPrefabQuality((int)expected);
			Assert.Equal(expected, quality.GetPrefabQuality());
		} finally {
			SystemInfo.systemMemorySize = 16384;
			SystemInfo.graphicsMemorySize = 4096;
		}
	}

	[Fact]
	public void ResetPutsTheSettingsBack() {
		GeneralSettingsButton subtitles = null, language = null;
		Slider effects = null, preset = null;
		GameObject reset = null;
		OpenMenu();
		Quality();
		OpenPanel(MainMenu.State.OPTIONS_LANGUAGE, panel => {
			language = General(panel, GeneralSettingsButton.Type.LANGUAGE);
			subtitles = General(panel, GeneralSettingsButton.Type.SUBTITLES);
			effects = Volume(panel, AudioParams.VolumeType.EFFECTS);
			preset = SliderOf<GraphicsSettingsButton>(panel, b => b.type = GraphicsSettingsButton.Type.GLOBAL_QUALITY, 4);
			// The reset button needs no setup, so its init is null.
			reset = LabelledButton<ResetButton>(panel, null).gameObject;
		});
		Click(language.gameObject);
		Click(subtitles.gameObject);
		effects.value = 0.2f;
		preset.value = (int)P.LOW;

		Click(reset);
		// Reset brings back English, subtitles on, full effects volume and the MAX preset, and
		// also resets the global subtitle flag and the audio volume.
		Assert.Equal(("English", "On", 1f, (float)P.MAX), (Label(language), Label(subtitles), effects.value, preset.value));
		Assert.True(GameManager.SUBTITLES);
		Assert.Equal(1f, AudioParams.script.GetVolume(AudioParams.VolumeType.EFFECTS));
		Assert.Empty(Engine.errors);
	}
}
