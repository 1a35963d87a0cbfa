/*
 * Sets an Animator trigger named after the current in-game state's animation cycle. It sets the
 * trigger again on enable, on every in-game state update and whenever a cinematic ends.
 */
using UnityEngine;

public class CharacAnimHandler : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{
	}

	void OnEnable()
	{
		GameEventManager.OnIngameStateUpdate += OnIngameStateUpdate;
		GameEventManager.OnCinematicEnd += OnCinematicEnd;
		CheckLanaIdle();
	}

	void OnDisable()
	{
		GameEventManager.OnIngameStateUpdate -= OnIngameStateUpdate;
		GameEventManager.OnCinematicEnd -= OnCinematicEnd;
	}

	void OnCinematicEnd(string name)
	{
		CheckLanaIdle();
	}

	void OnIngameStateUpdate()
	{
		CheckLanaIdle();
	}

	public void CheckLanaIdle()
	{
		// Needs an Animator on this object and a live IngameStateManager.script; the trigger name
		// comes straight from the state data.
		GetComponent<Animator>().SetTrigger(IngameStateManager.script.GetState().animCycleName);
	}
}
