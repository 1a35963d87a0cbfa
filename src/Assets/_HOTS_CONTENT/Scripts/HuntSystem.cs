/*
 * Chases the player. When a player body enters the trigger while IDLE, a coroutine starts queueing
 * main-camera positions (up to 10), and Update moves at a fixed speed toward the oldest queued
 * spot, or straight at the camera when the queue is empty. A respawn event puts it back at its
 * start position, idle with children active; StopHunting hides the children and leaves it STOPPED
 * until then.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HuntSystem : MonoBehaviour
{
	private enum State
	{
		IDLE,
		HUNTING,
		STOPPED
	}

	public float speed = 10f;

	private Vector3 startPos;
	private Vector3 currentGoal;
	private Vector3 dir;
	private float magn;
	private List<Vector3> playerSpots = new List<Vector3>();

	private State state = State.IDLE;

	void Awake()
	{
		startPos = transform.position;
	}

	void OnEnable()
	{
		GameEventManager.OnRespawning += Respawn;
	}

	void OnDisable()
	{
		GameEventManager.OnRespawning -= Respawn;
	}

	IEnumerator RecordPlayerPos()
	{
		Vector3 checkPos;

		// Each pass spans two frames: the first may add a spot and the second may clear the whole
		// queue.
		while(true)
		{
			if(playerSpots.Count > 0)
			{
				checkPos = playerSpots[playerSpots.Count - 1];
			}
			else
			{
				checkPos = transform.position;
			}

			if(playerSpots.Count < 10)
			{
				// A spot is added only when a ray from the newest spot (or from this object)
				// toward the camera, limited to that distance and tested against the Player layer
				// only, hits something.
				if (Physics.Raycast(checkPos, Camera.main.transform.position - checkPos, (Camera.main.transform.position - checkPos).magnitude, LayerHandler.Mask("Player"), QueryTriggerInteraction.Ignore))
				{
					playerSpots.Add(Camera.main.transform.position);
				}
			}

			yield return null;

			if(playerSpots.Count > 0)
			{
				// When the ray from the current position no longer hits the Player layer, the
				// queue is cleared and Update goes back to heading for the camera directly.
				if (!Physics.Raycast(transform.position, Camera.main.transform.position - transform.position, (Camera.main.transform.position - transform.position).magnitude, LayerHandler.Mask("Player"), QueryTriggerInteraction.Ignore))
				{
					playerSpots.Clear();
				}
			}

			yield return null;
		}
	}

	void Update()
	{
		if (Camera.main == null){return;}

		switch (state)
		{
			case State.HUNTING:
			{
				if (playerSpots.Count == 0)
				{
					currentGoal = Camera.main.transform.position;
				}
				else
				{
					currentGoal = playerSpots[0];
				}

				dir = currentGoal - transform.position;
				magn = dir.magnitude;
				transform.position += (dir.normalized * speed * Time.deltaTime);

				// magn is measured before the move, so a spot is dropped once it was within one
				// frame's travel; for example, speed 10 at 0.02 s gives 0.2 units.
				if(playerSpots.Count > 0 && magn <= speed * Time.deltaTime)
				{
					playerSpots.RemoveAt(0);
				}
				break;
			}
		}
	}

	void OnTriggerEnter(Collider other)
	{
		if(state == State.IDLE)
		{
			if (other.transform.GetComponent<PlayerRigidbodyMove>() != null)
			{
				StartHunting();
			}
		}
	}

	public void StopHunting()
	{
		// Repeated calls return early, so children are only deactivated once per stop.
		if (state == State.STOPPED){return;}

		StopAllCoroutines();
		Activate(false);
		state = State.STOPPED;
	}

	void Respawn(Vector3 playerNewPos)
	{
		ResetHunting();
	}

	void ResetHunting()
	{
		transform.position = startPos;
		playerSpots.Clear();
		StopAllCoroutines();
		Activate(true);
		state = State.IDLE;
	}

	void StartHunting()
	{
		StartCoroutine(RecordPlayerPos());
		state = State.HUNTING;
	}

	void Activate(bool active)
	{
		foreach (Transform child in transform)
		{
			child.gameObject.SetActive(active);
		}
	}

}
