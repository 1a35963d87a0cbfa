/*
 * Shows or hides content, or drives an Animator, from a set of in-game progress flags. At Start
 * and on every OnIngameStateUpdate event it reads the flags chosen by the check booleans from
 * IngameStateManager, joins them with OR, and flips the result when whenState is FALSE.
 * ONLY_ACTIVE_CHILDREN sets the active flag of each direct child to that result; PLAY_ANIM writes
 * it to the Animator bool "IsOn" when an Animator is present.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Cinemachine;

public class IngameStateAction : MonoBehaviour
{

	/// <summary>
	/// ONLY_ACTIVE_CHILDREN toggles direct children; PLAY_ANIM writes to an Animator on this
	/// object.
	/// </summary>
	public enum ActionToPerform { ONLY_ACTIVE_CHILDREN, PLAY_ANIM};
	public ActionToPerform actionToPerform;
	
	public bool checkLiftDown;
	public bool checkCanyonDoorReady;
	public bool checkEnergyRestored;
	public bool checkRailsReady;
	public bool checkTrainDoorReady;
	public bool checkTrainReady;
	public bool checkRiverDoorReady;
	public bool checkTrainDoorOpened;
	public bool checkTrainInHeart;
	public bool checkInfected;
	public bool checkMinosDestroyed;

	/// <summary>
	/// TRUE acts when any checked flag is set; FALSE acts when none is set.
	/// </summary>
	public enum ActionWhen { TRUE, FALSE};
	public ActionWhen whenState;

	void Start()
	{
		// Applies the current state at once, since the update event may already have fired before
		// this object existed.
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



	private void OnIngameStateUpdate()
	{
		bool stateOK = StateOK();

		switch (actionToPerform)
		{
			case ActionToPerform.ONLY_ACTIVE_CHILDREN:
				foreach (Transform t in transform)
					t.gameObject.SetActive(stateOK);
				break;

			case ActionToPerform.PLAY_ANIM:
				if (GetComponent<Animator>() != null)
					GetComponent<Animator>().SetBool("IsOn", stateOK);
				break;
		}
	}

	private bool StateOK()
	{
		// With no check box ticked, ok stays false, so TRUE mode yields false and FALSE mode
		// yields true.
		bool ok = false;

		if (checkLiftDown)
		{
			ok = ok || IngameStateManager.script.GetState().liftDown;
		}
		if (checkCanyonDoorReady)
		{
			ok = ok || IngameStateManager.script.GetState().canyonDoorReady;
		}
		if (checkEnergyRestored)
		{
			ok = ok || IngameStateManager.script.GetState().energyRestored;
		}
		if (checkRailsReady)
		{
			ok = ok || IngameStateManager.script.GetState().railsReady;
		}
		if (checkTrainDoorReady)
		{
			ok = ok || IngameStateManager.script.GetState().trainDoorReady;
		}
		if (checkTrainReady)
		{
			ok = ok || IngameStateManager.script.GetState().trainReady;
		}
		if (checkRiverDoorReady)
		{
			ok = ok || IngameStateManager.script.GetState().riverDoorReady;
		}
		if (checkTrainDoorOpened)
		{
			ok = ok || IngameStateManager.script.GetState().trainDoorOpened;
		}
		if (checkTrainInHeart)
		{
			ok = ok || IngameStateManager.script.GetState().trainInHeart;
		}
		if (checkInfected)
		{
			ok = ok || IngameStateManager.script.GetState().infected;
		}
		if (checkMinosDestroyed)
		{
			ok = ok || IngameStateManager.script.GetState().minosDestroyed;
		}


		if (whenState == ActionWhen.TRUE)
			return ok;
		else
			return !ok;
	}
}
