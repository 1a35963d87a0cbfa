/*
 * Sets the animator's Open flag each frame to whether the sibling MoveSystem reports arrival.
 */
using UnityEngine;

public class ElevatorMine : MonoBehaviour
{
	public Animator anim;

	void Update()
	{
		anim.SetBool("Open", GetComponent<MoveSystem>().Arrived());
	}
}
