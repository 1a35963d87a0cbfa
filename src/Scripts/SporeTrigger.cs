/*
 * While a player body stays inside, sets two static flags shared by all instances. The last zone
 * entered decides isMinosFinalInfection, and nothing here sets the flags back to false.
 */
using UnityEngine;

public class SporeTrigger : MonoBehaviour
{
	public bool minosInfectionEnding;

	public static bool hasPlayerInside;
	public static bool isMinosFinalInfection;

	// Use this for initialization
	void Start()
	{
		
	}

	void OnTriggerStay(Collider other)
	{
		if (other.transform.GetComponent<PlayerRigidbodyMove>() != null)
		{
			hasPlayerInside = true;
			isMinosFinalInfection = minosInfectionEnding;
		}
	}
}
