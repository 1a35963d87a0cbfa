/*
 * When a collider carrying PlayerHandler enters this trigger, raises the event that reloads the
 * riding level.
 */
using UnityEngine;

public class SceneReloadRiding : MonoBehaviour
{
    private void Start ()
    {
	
	}

    private void OnTriggerEnter(Collider other)
    {
        if (other.GetComponent<PlayerHandler>() != null)
        {
            GameEventManager.CallReloadRidingLevel();
        }
    }
}
