/*
 * Fires spore generation with visible set to true whenever a player body enters the trigger while
 * the in-game state equals stateCondition; each entry fires it again.
 */
using UnityEngine;

public class SporeGenerationTrigger : MonoBehaviour
{
	public IngameState.State stateCondition;

	// Use this for initialization
	void Start()
	{
		
	}

	void OnTriggerEnter(Collider other)
	{
		if (other.transform.GetComponent<PlayerRigidbodyMove>() != null && IngameStateManager.script.GetStateName() == this.stateCondition)
		{
			GameEventManager.CallSporeGeneration(true);
		}
	}
}
