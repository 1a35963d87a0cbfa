/*
 * Holds the data for one CharacterAI route: the waypoints are this object's children in order,
 * plus the speed, start delay, looping and teleport-to-start settings.
 */
using UnityEngine;

public class MovePath : MonoBehaviour
{
	public enum Speed
	{
		WALK,
		RUN
	}

	public Speed speed;
	
	public float delayInSec;
	public bool loop;
	
	[Header("Teleport params")]
	public bool teleportStart;
}
