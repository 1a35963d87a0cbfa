/*
 * Shows or hides the direct children of this object depending on whether the current in-game state
 * is activeState or one of otherActiveStates, refreshed at Start and on each state update event;
 * invertActivation flips the result for the children only.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Cinemachine;

public class IngameStateActive : MonoBehaviour
{

	public IngameState.State activeState;
	public IngameState.State[] otherActiveStates;

	public bool invertActivation = false;
	

	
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

	

	private void OnIngameStateUpdate()
	{
		bool active = IngameStateManager.script.GetStateName() == activeState;

		
		if(otherActiveStates != null)
		{
			for(int i=0; i<otherActiveStates.Length; i++)
			{
				// Leaves the loop at the first match; a null or empty array leaves the result as
				// the activeState test alone.
				if(active)
					break;

				active = active || IngameStateManager.script.GetStateName() == otherActiveStates[i];
			}
		}


		foreach (Transform t in transform)
		{
			if(invertActivation)
				t.gameObject.SetActive(!active);
			else
				t.gameObject.SetActive(active);
		}
			
		// Follows the uninverted result, so with invertActivation the DestroyItem is enabled while
		// the children are hidden.
		if (GetComponent<DestroyItem>() != null)
			GetComponent<DestroyItem>().enabled = active;
	}
}
