/*
 * Plays the opening lift ride once the ingame state is SECRET_PATH_START and scenes are ready:
 * enables the animator, starts music and a looping lift sound, then uses Invoke timers to fade the
 * loop and open the door, which sets isOver. A respawn in that state rewinds the animation and
 * reschedules the door; other states start with isOver true.
 */
using UnityEngine;

public class StartLift : MonoBehaviour
{
	public static StartLift script;

	public AnimationClip animClipRef;
	private bool trigger;
	private AudioPty liftLoopAudio;
	public float animStopLoopEndOffset = 3f;
	[HideInInspector]
	public bool isOver;

	void Awake()
	{
		// The static field points to the instance whose Awake ran last.
		script = this;
		trigger = false;
		isOver = IngameStateManager.script.GetStateName() != IngameState.State.SECRET_PATH_START;
		GetComponent<Animator>().enabled = false;
	}

	void Start()
	{
	
	}

	void OnEnable()
	{
		GameEventManager.OnRespawn += OnRespawning;
	}
	
	void OnDisable()
	{
		GameEventManager.OnRespawn -= OnRespawning;
	}

	void Update()
	{
		// The trigger flag makes the ride start only once, even though Update keeps checking the
		// state.
		if(!trigger && IngameStateManager.script.GetStateName() == IngameState.State.SECRET_PATH_START && GameManager.script.ScenesAreReady())
		{
			trigger = true;
			GameEventManager.CallPlayAudio("liftDoorClosing", Vector3.zero);
			StartLiftMove();
		}
	}

	void StartLiftMove()
	{
		GetComponent<Animator>().enabled = true;
		GameEventManager.CallPlayAudio("mainThemeStart", Vector3.zero);
		liftLoopAudio = GameEventManager.CallPlayAudio("liftLoop", Vector3.zero);
		liftLoopAudio.FadeIn(0.5f);
		// Both timers count back from the clip end; a 10 s clip with the 3 s offset fades the loop
		// at 7 s and opens the door at 8.5 s.
		Invoke("StopLiftLoopAudio", animClipRef.length - animStopLoopEndOffset);
		Invoke("DoorOpening", animClipRef.length - animStopLoopEndOffset + 1.5f);
	}

	void StopLiftLoopAudio()
	{
		liftLoopAudio.FadeOut(0.5f);
	}

	void DoorOpening()
	{
		GameEventManager.CallPlayAudio("liftDoorOpening", Vector3.zero);
		isOver = true;
	}

	private void OnRespawning(bool smooth)
	{
		if(IngameStateManager.script.GetStateName() == IngameState.State.SECRET_PATH_START)
		{
			// Rewinds the animation; the door is rescheduled only if the ride had already begun,
			// and the loop sound is left as it is.
			GetComponent<Animator>().Play(0, -1, 0);
			isOver = false;
			if(trigger)
			{
				CancelInvoke("DoorOpening");
				Invoke("DoorOpening", animClipRef.length - animStopLoopEndOffset + 1.5f);
			}
		}
	}
}
