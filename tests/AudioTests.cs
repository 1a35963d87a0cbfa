using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class AudioTests : WorldTest {
	// An AudioSystem with one group of `players` players and, for each name, a clip of `seconds` seconds.
	public static AudioSystem Sounds(int players, float seconds, params string[] names) {
		GameObject obj = GameScenes.Make("AudioSystem");
		AudioSystem audioSystem = obj.Add<AudioSystem>(a => {
			a.audioGroups = new List<AudioGroup> { new AudioGroup { name = "Sounds", size = players } };
			// Each clip is mono at 44100 Hz with seconds * 44100 samples, so a 5 s clip has 220500
			// samples and lasts 5 s of game time.
			a.audioElmts = new List<AudioElmt> { new AudioElmt { clips = names.Select(n => AudioClip.Create(n, (int)(seconds * 44100), 1, 44100, false)).ToList() } };
		});
		obj.SetActive(true);
		return audioSystem;
	}

	public static AudioSource Playing(string clipName) {
		// Null when no playing source has that clip, which is how a test checks that music has not
		// started.
		return Object.FindObjectsOfType<AudioSource>().FirstOrDefault(s => s.isPlaying && s.clip.name == clipName);
	}

	[Fact]
	public void SoundPlayedByNameReturnsItsPlayerAndNoticesItsEnd() {
		GameScenes.Audio(new[] { "click", "whip" });
		Engine.Step();
		List<string> ended = new List<string>();
		// The time is kept to one decimal, so the end can be compared as text with the expected
		// time.
		GameEventManager.AudioEnd onEnd = n => ended.Add(n + "@" + Time.time.ToString("0.0"));
		GameEventManager.OnAudioEnd += onEnd;
		float start = Time.time;

		AudioPty whip = GameEventManager.CallPlayAudio("whip", new Vector3(1, 2, 3));
		Assert.Equal("whip", whip.GetAudioSource().clip.name);
		Assert.True(whip.GetAudioSource().isPlaying);
		Assert.Equal(new Vector3(1, 2, 3), whip.transform.position);
		// An unknown clip name yields no player at all.
		Assert.Null(GameEventManager.CallPlayAudio("no such clip", Vector3.zero));
		Engine.RunUntil(() => ended.Count > 0, 200);
		GameEventManager.OnAudioEnd -= onEnd;

		// One end event only, two seconds of game time after the play, which is the whip clip's
		// length in this scene.
		Assert.Equal(new[] { "whip@" + (start + 2f).ToString("0.0") }, ended);
		Assert.False(whip.GetAudioSource().isPlaying);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void GroupPlaysOnAFreePlayerElseOnTheQuietest() {
		AudioSystem audioSystem = Sounds(2, 5f, "a", "b", "c", "d");
		AudioPty a = audioSystem.Play("a", Vector3.zero);
		AudioPty b = audioSystem.PlayVolume("b", Vector3.zero, 0.3f);
		Assert.NotSame(a, b);
		AudioPty c = audioSystem.PlayVolume("c", Vector3.zero, 0.8f);
		// With both players busy, c takes b's player, the quieter at 0.3, and its volume becomes
		// 0.8.
		Assert.Same(b, c);
		Assert.Equal("a", a.GetAudioSource().clip.name);
		Assert.Equal(0.8f, c.GetAudioSource().volume);

		audioSystem.Stop("a");
		// Stopping a frees its player, so d goes there while c keeps playing on the other.
		Assert.Same(a, audioSystem.Play("d", Vector3.zero));
		Assert.Equal("c", c.GetAudioSource().clip.name);
	}

	[Fact]
	public void SoundsPauseInTheInGameMenuAndStopInTheMainMenu() {
		GameManager gameManager = BootToMenu();
		gameManager.LoadInitLevel(ScenePty.Get(ScenePty.Name.SECRET_PATH).GetLevelToLoad());
		Engine.Run(5);
		AudioSource source = GameEventManager.CallPlayAudio("storyBegins", Vector3.zero).GetAudioSource();
		Engine.Run(10);

		gameManager.SwitchIngameMenu();
		Engine.Run(10);
		// The paused position is kept to check that the resume continues from it rather than
		// restarting.
		float time = source.time;
		Assert.False(source.isPlaying);
		Assert.True(time > 0);
		GameEventManager.CallPlayAudio("click", Vector3.zero);
		gameManager.SwitchIngameMenu();
		Engine.Step();
		Assert.True(source.isPlaying);
		// The click played during the menu took another player, so the music source still holds
		// its clip.
		Assert.Equal("storyBegins", source.clip.name);
		Assert.True(source.time > time);

		gameManager.LoadInitLevel(ScenePty.Get(ScenePty.Name.MENU).GetLevelToLoad());
		Engine.Step();
		Assert.False(source.isPlaying);
		// Going to the main menu stops the source and rewinds it to 0.
		Assert.Equal(0f, source.time);
		gameManager.LoadInitLevel(ScenePty.Get(ScenePty.Name.SECRET_PATH).GetLevelToLoad());
		Engine.Step();
		// Loading the level again does not restart the stopped sound.
		Assert.False(source.isPlaying);
	}

	[Fact]
	public void MusicFollowsTheStoryStateWithFades() {
		GameScenes.Boot();
		Sounds(4, 60f, "minosEnding", "epicIntro", "epic whoosh intro", "epicFull");
		GameScenes.Make("Music").Add<MusicManager>().gameObject.SetActive(true);
		Engine.Step();
		Assert.Null(Playing("minosEnding"));

		IngameStateManager.script.SetState(IngameState.State.HEART_INSIDE_INFECTED);
		AudioSource minosEnding = Playing("minosEnding");
		Engine.Run(100);
		// The ranges put the fade at about Run(200): near half after Run(100), full after a
		// further Run(110).
		Assert.InRange(minosEnding.volume, 0.4f, 0.6f);
		Engine.Run(110);
		Assert.Equal(1f, minosEnding.volume);

		IngameStateManager.script.SetState(IngameState.State.HEART_MINOS_DESTROYED);
		AudioSource epicIntro = Playing("epicIntro");
		Engine.Run(100);
		Assert.InRange(minosEnding.volume, 0.4f, 0.6f);
		Assert.InRange(epicIntro.volume, 0.4f, 0.6f);
		Engine.Run(110);
		// The old music fades out over the same span as the new one fades in.
		Assert.Equal(0f, minosEnding.volume);
		Assert.Equal(1f, epicIntro.volume);

		IngameStateManager.script.SetState(IngameState.State.HEART_INSIDE_INFECTED); // back: the faded-out music plays again
		Engine.Run(210);
		Assert.Equal(1f, Playing("minosEnding").volume);
		IngameStateManager.script.SetState(IngameState.State.HEART_MINOS_DESTROYED_LEAVING);
		IngameStateManager.script.SetRidingPhase(true); // riding out starts the full epic music
		Engine.Run(50);
		Assert.NotNull(Playing("epicFull"));
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void PlayerWindQuietsWhenStillAndMusicTriggersFadeTheMusicInAndOut() {
		StoryRig.Boot(IngameState.State.SECRET_PATH_GRAPPLE);
		AudioSystem audioSystem = Sounds(4, 60f, "musicA", "waterCalm");
		// Added after Sounds built the system, with adjustVolumeToSpeed set, so its volume follows
		// the player's speed; it is near silent while the player stands still.
		audioSystem.audioElmts.Add(new AudioElmt { clips = { AudioClip.Create("playerWind", 60 * 44100, 1, 44100, false) }, adjustVolumeToSpeed = true });
		PlayerRigidbodyMove player = StoryRig.Player();
		Engine.Run(2);
		AudioSource wind = Playing("playerWind");
		Assert.Equal(0f, Playing("waterCalm").volume); // no water near
		Engine.Run(50);
		Assert.InRange(wind.volume, 0f, 0.05f);

		GameObject[] triggers = new GameObject[2];
		for (int t = 0; t < 2; t++) {
			triggers[t] = GameScenes.Make("Music trigger");
			// Each trigger sits at the player with a 4-unit box, so the player is inside it once
			// it is active.
			triggers[t].transform.position = player.transform.position;
			triggers[t].Add<BoxCollider>(b => { b.isTrigger = true; b.size = new Vector3(4, 4, 4); });
			triggers[t].Add<MusicTrigger>(m => { m.musicName = "musicA"; m.stopCurrentMusic = t == 1; });
		}
		triggers[0].SetActive(true);
		Engine.Run(52);
		AudioSource music = Playing("musicA");
		Assert.InRange(music.volume, 0.4f, 0.6f);
		Engine.Run(60);
		Assert.Equal(1f, music.volume);
		triggers[1].SetActive(true);
		// The second trigger stops the current music, and musicA is about halfway through its fade
		// out.
		Engine.Run(252);
		Assert.InRange(music.volume, 0.4f, 0.6f);
		Assert.Empty(Engine.errors);
	}
}
