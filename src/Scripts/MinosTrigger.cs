/*
 * Activates an animator object once, when a player body with floor control stays in the trigger. A
 * respawn event hides it again and re-arms the trigger.
 */
using UnityEngine;

public class MinosTrigger : MonoBehaviour
{
	public GameObject animatorObj;

	private bool trigger = true;
	
	void Awake()
	{
		// Init clears trigger on Awake, so the true initializer is always overwritten before any
		// trigger callback.
		Init();
	}

	// Use this for initialization
	void Init()
	{
		animatorObj.SetActive(false);
		trigger = false;
	}

	void OnEnable()
	{
		GameEventManager.OnRespawning += Respawn;
	}

	void OnDisable()
	{
		GameEventManager.OnRespawning -= Respawn;
	}

	void Respawn(Vector3 newPos)
	{
		Init();
	}

	void OnTriggerStay(Collider other)
	{
		if(!trigger)
		{
			if ((other.transform.GetComponent<PlayerRigidbodyMove>() != null) && other.transform.GetComponent<PlayerRigidbodyMove>().HasFloorControl(false))
			{
				trigger = true;
				animatorObj.SetActive(true);
			}
		}
	}
}
