/*
 * Requests the named cinematic and plays its dialogue track whenever the in-game state equals the
 * configured condition. The check runs at Start, so a state reached before subscribing still
 * counts, and on every state update.
 */
using UnityEngine;

public class AutoLaunchCinematics : MonoBehaviour
{
	public IngameState.State ingameStateCondition;
	public string clipName;

	// Use this for initialization
	void Start()
	{
		OnIngameStateUpdate();
	}

	void OnEnable()
	{
		GameEventManager.OnIngameStateUpdate += OnIngameStateUpdate;
	}

	void OnDisable()
	{
		GameEventManager.OnIngameStateUpdate -= OnIngameStateUpdate;
	}

	void OnIngameStateUpdate()
	{
		if(IngameStateManager.script.GetStateName() == ingameStateCondition)
		{
			GameEventManager.CallCinematicPlay(this.clipName);
			DialogTrigger.PlayDialogTrack(clipName, false, true);
		}
	}
}
