/*
 * Checkpoint trigger volumes that record where the player restarts and switch the game between its
 * riding and on-foot phases. Every enabled instance registers itself in the shared static list.
 * While the player stays inside, the phase from IngameStateManager, the player's move state and
 * its floor contact decide among recording the checkpoint, entering or leaving the riding phase,
 * or respawning the player. ValidateCheckpoint passes the checkpoint to PlayerHandler and can set
 * a new in-game state. Respawn and GetFellHeight are read back when the player restarts here.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Cinemachine;

public class Checkpoint : MonoBehaviour
{
	/// <summary>
	/// Shared registry of every enabled checkpoint, filled in OnEnable and emptied in OnDisable.
	/// </summary>
	public static List<Checkpoint> checkpoints = new List<Checkpoint>();

	private static Coroutine fogCoroutine = null;

	public Transform restartTransform = null;
	/// <summary>
	/// Vertical offset from this checkpoint's height to the height below which the player counts as
	/// fallen; see GetFellHeight.
	/// </summary>
	public float fallingOffset = -80;
	public bool startLevel = false;
	public bool riding = false;
	public bool debugStart = false;
	public bool bypassFloorTest = false;

	[Header("On Train")]
	public bool isOnTrain = false;
	public GameObject railObj = null;

	[Header("Rigidbody validation")]
	public bool rigidbodyValidation = false;


	[Header("Ride")]
	public bool rideToFloor = false;
	public bool floorToRide = false;
	public IngameState.State rideStateCondition = IngameState.State.NONE;


	//ingame state check
	[Header("State Start Level Condition")]
	public bool hasStartStateCondition = false;
	public IngameState.State startStateCondition = IngameState.State.NONE;

	[Header("New State")]
	public bool hasNewStateCondition = false;
	public IngameState.State newState = IngameState.State.NONE;

	[Header("Demo")]
	public bool startLevelDemo = false;
	public bool endDemo = false;

	void OnEnable()
	{
		checkpoints.Add(this);
	}

	void OnDisable()
	{
		// Walks backwards so RemoveAt does not shift entries that are still to be checked, and
		// removes every copy of this instance.
		for (int i = checkpoints.Count - 1; i >= 0; i--)
		{
			if (checkpoints[i] == this)
				checkpoints.RemoveAt(i);
		}
	}

	/// <summary>
	/// Latch that stops the checkpoint from validating again on every frame of the stay;
	/// OnTriggerExit clears it.
	/// </summary>
	private bool trigger = false;
	void OnTriggerStay(Collider other)
	{
		// Keeps marking the player as inside the ride area on each frame while the in-game state
		// equals rideStateCondition.
		if (floorToRide && other.transform.GetComponent<PlayerRigidbodyMove>() != null && IngameStateManager.script.GetStateName() == rideStateCondition)
		{
			other.transform.GetComponent<PlayerRigidbodyMove>().SetInRideArea(true);
		}

		if (!trigger && other.transform.GetComponent<PlayerRigidbodyMove>() != null)
		{
			// Records the checkpoint when its kind matches the phase: a riding checkpoint needs
			// the riding phase and a player in RIDE state; a floor checkpoint needs the on-foot
			// phase and floor control. The floor test receives true only when the checkpoint is
			// neither on a train nor set for rigidbody validation.
			if ((IngameStateManager.script.IsRidingPhase() && riding == true && other.transform.GetComponent<PlayerRigidbodyMove>().GetState() == PlayerRigidbodyMove.State.RIDE) ||
				(!IngameStateManager.script.IsRidingPhase() && riding == false && (bypassFloorTest || other.transform.GetComponent<PlayerRigidbodyMove>().HasFloorControl(!isOnTrain && !rigidbodyValidation))))
			{
				ValidateCheckpoint(other);
				trigger = true;
			}

			// A floor checkpoint reached with floor control during the riding phase either ends
			// riding here (rideToFloor) or sends the player back to the last checkpoint.
			if (IngameStateManager.script.IsRidingPhase() && riding == false)
			{
				if (bypassFloorTest || other.transform.GetComponent<PlayerRigidbodyMove>().HasFloorControl(!isOnTrain && !rigidbodyValidation))
				{
					if (rideToFloor)
					{
						ValidateCheckpoint(other, true);
						IngameStateManager.script.SetRidingPhase(false);
					}
					else
					{
						other.transform.GetComponent<PlayerHandler>().Respawn(true);
					}
					trigger = true;
				}
			}
		}

		// Not held back by the latch: while the player rides inside a floorToRide checkpoint in
		// the matching state, the checkpoint is recorded and the riding phase is started on each
		// frame.
		if (other.transform.GetComponent<PlayerRigidbodyMove>() != null && floorToRide && other.transform.GetComponent<PlayerRigidbodyMove>().GetState() == PlayerRigidbodyMove.State.RIDE && IngameStateManager.script.GetStateName() == rideStateCondition)
		{
			ValidateCheckpoint(other, true);
			IngameStateManager.script.SetRidingPhase(true);
		}
	}

	void OnTriggerExit(Collider other)
	{
		trigger = false;
	}

	void OnDrawGizmos()
	{
		Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.localScale);

		if (debugStart)
			Gizmos.color = new Color(1, 0, 0, 1);
		else if (startLevel)
			Gizmos.color = new Color(1, 1, 1, 1);
		else
			Gizmos.color = new Color(0, 1, 0, 0.5f);

		Gizmos.DrawWireCube(Vector3.zero, GetComponent<BoxCollider>().size);

		// The 40x5x40 slab is centred 2.5 below the fall height, so its top face sits exactly at
		// GetFellHeight.
		Gizmos.matrix = Matrix4x4.TRS(transform.position + Vector3.up * (fallingOffset - 2.5f), Quaternion.identity, Vector3.one);
		Gizmos.color = new Color(1, 0, 0, 0.5f);
		Gizmos.DrawCube(Vector3.zero, new Vector3(40, 5, 40));

		// The first child, when present, is drawn as a sphere with a smaller sphere two units
		// along its forward axis to show its facing.
		if (transform.childCount > 0)
		{
			Gizmos.matrix = Matrix4x4.TRS(transform.GetChild(0).position, Quaternion.identity, Vector3.one);
			Gizmos.color = new Color(0, 1, 0, 0.5f);
			Gizmos.DrawSphere(Vector3.zero, 2);
			Gizmos.DrawSphere(transform.GetChild(0).forward * 2, 1);
		}
	}


	/// <summary>
	/// Example: a checkpoint at y = 10 with the default offset of -80 gives a fall height of -70.
	/// </summary>
	public float GetFellHeight()
	{
		return transform.position.y + fallingOffset;
	}

	/// <summary>
	/// On a train, projects the restart point onto the rail, moves that rail position on with
	/// GetNextTimer(f, 50), and resets the train there. Off a train it does nothing.
	/// </summary>
	public void Respawn()
	{
		if (isOnTrain)
		{
			float f = railObj.GetComponent<Rail>().GetProjectedPercent(restartTransform.position);
			f = railObj.GetComponent<Rail>().GetNextTimer(f, 50);
			railObj.GetComponent<MoveSystemHandler>().ResetTrain(f);
		}
	}

	private void ValidateCheckpoint(Collider other, bool bypassRidingCheck = false)
	{
		// An end-of-demo checkpoint loads the ending demo scene and returns before any checkpoint
		// or state is recorded.
		if (endDemo)
		{
			GameManager.script.LoadInitLevel(ScenePty.Get(ScenePty.Name.ENDING_DEMO).GetLevelToLoad());
			return;
		}

		other.transform.GetComponent<PlayerHandler>().SetLastCheckpoint(this, bypassRidingCheck);
		if (hasNewStateCondition)
		{
			IngameStateManager.script.SetState(newState, true);
		}
	}
}
