/*
 * Plays timeline cinematics by clip name. Play finds the matching TimelineParam, starts the
 * PlayableDirector, music and stripes, and schedules Ending for the clip's duration.
 * CameraSettings flips the static IS_PLAYING flag, the cinematics camera rig and the player
 * object, and when leaving it applies the param's end type. A skip jumps near the end and runs
 * Ending after half a second; opening the menu mid-cinematic pauses the director and parks the
 * main camera on a snapshot object.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;
using Rewired;

public class CinematicsManager : MonoBehaviour
{
	/// <summary>
	/// A static flag that other components read (LanaEye, CinematicsMusic, CinematicsFade) to tell
	/// whether a cinematic is running.
	/// </summary>
	public static bool IS_PLAYING = false;

	public GameObject cinematicsCamera;
	public Animator lanaAnimator;

	public TimelineParam[] timelineParams;

	private PlayableDirector playableDirector;

	/// <summary>
	/// Records whether cinematics mode is on, so the leaving branch of CameraSettings runs only
	/// once per play.
	/// </summary>
	private bool trigger;

	private int currentIndex;

	private AudioPty currentMusic;

	private Player player;

	/// <summary>
	/// Holds a frozen copy of the cinematics camera pose while the menu is open.
	/// </summary>
	private GameObject pauseCamObj;

	// Use this for initialization
	void Awake()
	{
		playableDirector = GetComponent<PlayableDirector>();

		if (cinematicsCamera.GetComponent<Camera>() != null)
		{
			cinematicsCamera.GetComponent<Camera>().enabled = false;
		}

		// The camera's parent rig starts inactive; CameraSettings turns it on and off.
		cinematicsCamera.transform.parent.gameObject.SetActive(false);
		cinematicsCamera.GetComponent<AudioListener>().enabled = false;

		pauseCamObj = new GameObject("pauseCamObj");
		pauseCamObj.transform.SetParent(transform);
	}

	// Use this for initialization
	void Start()
	{
	}

	void OnEnable()
	{
		GameEventManager.OnCinematicPlay += Play;
		GameEventManager.OnCinematicSkip += OnCinematicSkip;
		GameEventManager.OnMenuStateChanged += OnMenuStateChanged;
	}

	void OnDisable()
	{
		GameEventManager.OnCinematicPlay -= Play;
		GameEventManager.OnCinematicSkip -= OnCinematicSkip;
		GameEventManager.OnMenuStateChanged -= OnMenuStateChanged;
	}

	void Update()
	{
		if (IS_PLAYING)
		{
			player = ReInput.players.GetPlayer(0);
			// While a cinematic plays, Escape on Rewired player 0 toggles the in-game menu.
			if(player.GetButtonDown("Escape"))
			{
				GameManager.script.SwitchIngameMenu();
			}
		}
	}

	void OnCinematicSkip()
	{
		// Jumps to half a second before the end, matching the Ending(0.5f) delay below.
		playableDirector.time = playableDirector.playableAsset.duration - 0.5;
		StopAllCoroutines();
		GameEventManager.CallStopSubtitle();
		currentMusic.FadeOut(2f);
		// A skip applies the timeline's end state here; the normal Ending path does not set it.
		IngameStateManager.script.SetState(timelineParams[currentIndex].endState, true);
		GameEventManager.CallLaunchCinematicsFade(true, null, 0f, false, 0f);
		StartCoroutine(Ending(0.5f));
	}

	void OnMenuStateChanged()
	{
		if(IS_PLAYING)
		{
			if(GameManager.script.InMenu())
			{
				pauseCamObj.transform.position = cinematicsCamera.transform.position;
				pauseCamObj.transform.rotation = cinematicsCamera.transform.rotation;

				// The main camera follows the snapshot rather than the live cinematic camera, so
				// it holds still while the director is paused.
				if(MainCameraSystem.script != null)MainCameraSystem.script.AttachTo(false, pauseCamObj.transform);
				if (lanaAnimator != null)	lanaAnimator.enabled = false;

				playableDirector.Pause();
			}
			else
			{
				playableDirector.Resume();

				if (lanaAnimator != null)	lanaAnimator.enabled = true;
				if(MainCameraSystem.script != null)	MainCameraSystem.script.AttachTo(false, cinematicsCamera.transform);
			}
		}
	}

	public void Play(string clipName)
	{
		playableDirector.Stop();

		bool checkSuccess = false;
		for (int i = 0; i < timelineParams.Length; i++)
		{
			// Clips are matched by timeline asset name; an unknown name leaves everything as it
			// was, except that the director has been stopped.
			if (timelineParams[i].timeline.name.Equals(clipName))
			{
				currentIndex = i;
				playableDirector.playableAsset = timelineParams[i].timeline;
				checkSuccess = true;

				break;
			}
		}
		
		if(checkSuccess)
		{
			// CameraSettings(true) ends by stopping all coroutines, so any older pending Ending is
			// cancelled before the new one starts.
			CameraSettings(true);
			playableDirector.Play();
			// WaitForSeconds uses scaled time, which CameraSettings has just set to 1.
			StartCoroutine(Ending((float)playableDirector.playableAsset.duration));
			currentMusic = GameEventManager.CallPlayAudio(timelineParams[currentIndex].musicName, Vector3.zero);
			GameEventManager.CallLaunchCinematicsStripes(true);
		}
	}

	IEnumerator Ending(float seconds)
	{
		yield return new WaitForSeconds(seconds);

		CameraSettings(false);
	}

	public void CameraSettings(bool isCinematics)
	{
		// Entering always runs; leaving runs only while trigger is set, so a second Ending or a
		// skip does not repeat the end handling.
		if(isCinematics || trigger)
		{
			Time.timeScale = 1f;
			trigger = isCinematics;
			IS_PLAYING = isCinematics;

			cinematicsCamera.transform.parent.gameObject.SetActive(IS_PLAYING);

			if(MainCameraSystem.script != null) MainCameraSystem.script.AttachTo(!isCinematics, cinematicsCamera.transform);
			if(PlayerHandler.script != null) PlayerHandler.script.gameObject.SetActive(!isCinematics);

			if (!isCinematics)
			{
				switch (timelineParams[currentIndex].endType)
				{
					case TimelineParam.EndType.SMOOTH_PLAYER_CONTROL:
					// Puts the player 1.3 units below the cinematics camera with its rotation, so
					// control resumes from the final shot.
					if(PlayerHandler.script != null) PlayerHandler.script.GetComponent<PlayerRigidbodyMove>().Teleport(cinematicsCamera.transform.position + Vector3.down * 1.3f, cinematicsCamera.transform.rotation, false, false);
					
					break;
					case TimelineParam.EndType.LOAD_SCENE:
					GameManager.script.LoadInitLevel(ScenePty.Get(timelineParams[currentIndex].sceneName).GetLevelToLoad());
					break;
				}
			}

			if(!isCinematics)
			{
				// Moves the director to the end so the timeline's final frame is the one left
				// applied.
				playableDirector.time = playableDirector.playableAsset.duration;

				if (timelineParams[currentIndex].endType != TimelineParam.EndType.LOAD_SCENE)
				{
					// Scene loads get no fade-back here.
					GameEventManager.CallLaunchCinematicsFade(false, null, 1f, true, 0.7f);
				}

				GameEventManager.CallLaunchCinematicsStripes(false);
				GameEventManager.CallCinematicEnd(playableDirector.playableAsset.name);
			}
			if(IS_PLAYING)
			{
				GameEventManager.CallCinematicStartPlaying();
			}
			// Cancels a pending Ending, both after a natural end and when a new clip starts.
			StopAllCoroutines();
		}
	}
}
