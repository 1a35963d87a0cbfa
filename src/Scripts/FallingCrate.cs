/*
 * Raises a rigidbody's drag and angular drag tenfold while a player is attached and restores the
 * values read in Start on detach, so Start must run before PlayerAttached.
 */
using UnityEngine;

public class FallingCrate : MonoBehaviour
{
	private float naturalDrag;
	private float naturalAngularDrag;

	void Start()
	{
		naturalDrag = GetComponent<Rigidbody>().drag;
		naturalAngularDrag = GetComponent<Rigidbody>().angularDrag;
	}

	public void PlayerAttached()
	{
		GetComponent<Rigidbody>().drag = naturalDrag*10;
		GetComponent<Rigidbody>().angularDrag = naturalAngularDrag*10;
	}

	public void PlayerDettached()
	{
		GetComponent<Rigidbody>().drag = naturalDrag;
		GetComponent<Rigidbody>().angularDrag = naturalAngularDrag;
	}
}
