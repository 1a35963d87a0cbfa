/*
 * Stops a HuntSystem when a collider enters whose parent transform carries one, so the hunter's
 * collider has to sit on a direct child.
 */
using UnityEngine;

public class StopHuntingTrigger : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{
		
	}

	void OnTriggerEnter(Collider other)
	{
		if(other.transform.parent != null && other.transform.parent.GetComponent<HuntSystem>() != null)
		{
			other.transform.parent.GetComponent<HuntSystem>().StopHunting();
		}
	}
}
