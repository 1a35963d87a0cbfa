/*
 * Starts a dialog, a walking conversation or a cinematic the first time the player is inside the
 * trigger while the in-game state equals ingameStateCondition. Audio and subtitles go out as
 * GameEventManager events using clipName with "_theo" and "_lana" suffixes. Optional music picks a
 * track, with a static counter cycling the numbered variants. The follow-up state change can come
 * from a timer, from the cinematic-end event for clipName, or from the end of the "_theo" audio;
 * the event path is guarded so it applies once.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Cinemachine;

public class DialogTrigger : MonoBehaviour
{

	public enum Type { BACK_TALKING, WALK_TALKING, CINEMATICS};
	public Type type;

	public string clipName;
	public bool bypassFloorControl = false;

	//ingame state check
	public IngameState.State ingameStateCondition = IngameState.State.NONE;
	/// <summary>
	/// When true, CinematicEnd or OnAudioEnd sets endingNewState once, whichever of the two arrives
	/// first for this clip.
	/// </summary>
	public bool changeIngameStateAtEnd = false;
	/// <summary>
	/// Delay in seconds before ChangeIngameState runs; zero or below disables the timer path.
	/// </summary>
	public float changeIngameStateTimer = -1;
	public IngameState.State endingNewState = IngameState.State.NONE;

	public bool playMusic = false;
	public enum MusicType { EMPATHY, SERIOUS, DISCOVERY, MINOS_CALM };
	public MusicType musicType;

	/// <summary>
	/// Shared by every DialogTrigger and by both numbered music types. It cycles 1, 2, 3, 4, 1:
	/// from 0 it becomes 1, and after 4 the increment gives 5, which is reset to 1.
	/// </summary>
	private static int nb = 0;
	/// <summary>
	/// Start lowers both latches to false, so the trigger is armed only after Start has run.
	/// </summary>
	private bool trigger = true;
	private bool endEventTrigger = true;



	void Start()
	{
		trigger = false;
		endEventTrigger = false;
	}

	void OnEnable()
	{
		GameEventManager.OnCinematicEnd += CinematicEnd;
		GameEventManager.OnAudioEnd += OnAudioEnd;
	}

	void OnDisable()
	{
		GameEventManager.OnCinematicEnd -= CinematicEnd;
		GameEventManager.OnAudioEnd -= OnAudioEnd;
	}

	void OnTriggerStay(Collider other)
	{
		if (!trigger && other.transform.GetComponent<PlayerRigidbodyMove>() != null)
		{
			
			// Unless bypassed, the player must be touching the floor; the dialog can fire on any
			// later frame of the stay once that is true.
			if (bypassFloorControl ||other.transform.GetComponent<PlayerRigidbodyMove>().HasFloorControl(false))
			{
				if(IngameStateManager.script.GetStateName() == ingameStateCondition)
				{
					switch (type)
					{
						case Type.BACK_TALKING:
							PlayDialogTrack(clipName);
							break;

						case Type.WALK_TALKING:
							PlayDialogTrack(clipName);

							// Limits the player to walking and asks the movement script to lift
							// that when the "_theo" audio of this clip ends.
							other.transform.GetComponent<PlayerRigidbodyMove>().SetWalkOnly(true);
							other.transform.GetComponent<PlayerRigidbodyMove>().SetStopWalkAtClipEnd(clipName + "_theo");
							break;

						case Type.CINEMATICS:
							GameEventManager.CallCinematicPlay(clipName);
							// For cinematics only subtitles are launched here, since audio=false
							// skips both voice tracks.
							PlayDialogTrack(clipName, false);
							break;
					}

					if (playMusic)
					{
						switch (musicType)
						{
							case MusicType.EMPATHY:
								nb++;
								if (nb >= 5)
									nb = 1;

								// Example: a first trigger gives nb = 1 and plays "Empathy_01";
								// the fifth play wraps to "Empathy_01" again.
								GameEventManager.CallPlayAudio("Empathy_0" + nb, Vector3.zero);
								break;

							case MusicType.SERIOUS:
								nb++;
								if (nb >= 5)
									nb = 1;

								GameEventManager.CallPlayAudio("Serious_0" + nb, Vector3.zero);
								break;

							case MusicType.DISCOVERY:
								GameEventManager.CallPlayAudio("DiscoveryTheme", Vector3.zero);
								break;

							case MusicType.MINOS_CALM:
								GameEventManager.CallPlayAudio("MinosCalm", Vector3.zero);
								break;
						}
					}

					if (changeIngameStateTimer > 0)
					{
						Invoke("ChangeIngameState", changeIngameStateTimer);
					}

					trigger = true;
				}
				
			}
		}
	}

	/// <summary>
	/// Static so other scripts can start a dialog; both voice tracks are started together, and the
	/// subtitle event uses the bare clip name.
	/// </summary>
	public static void PlayDialogTrack(string clipName, bool audio = true, bool subtitles = true)
	{
		if (audio)
		{
			GameEventManager.CallPlayAudio(clipName + "_theo", Vector3.zero);
			GameEventManager.CallPlayAudio(clipName + "_lana", Vector3.zero);
		}

		if (subtitles)
		{
			GameEventManager.CallLaunchSubtitle(clipName);
		}
	}


	private void CinematicEnd(string clipName)
	{
		// Compares this trigger's clipName with the event's clip name, so a trigger only reacts to
		// the end of its own cinematic.
		if (changeIngameStateAtEnd && !endEventTrigger && this.clipName.Equals(clipName))
		{
			IngameStateManager.script.SetState(endingNewState, true);
			endEventTrigger = true;
		}
	}

	private void OnAudioEnd(string audioFileName)
	{
		if (changeIngameStateAtEnd && !endEventTrigger && audioFileName.Equals(clipName+"_theo"))
		{
			IngameStateManager.script.SetState(endingNewState, true);
			endEventTrigger = true;
		}
	}

	/// <summary>
	/// Called by name through Invoke; unlike the event handlers it has no latch and sets the state
	/// each time it runs.
	/// </summary>
	private void ChangeIngameState()
	{
		IngameStateManager.script.SetState(endingNewState, true);
	}

	void OnDrawGizmos()
	{
		Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.localScale);

		Gizmos.color = new Color(0, 0, 1, 0.5f);
		Gizmos.DrawWireCube(Vector3.zero, GetComponent<BoxCollider>().size);
	}

}
