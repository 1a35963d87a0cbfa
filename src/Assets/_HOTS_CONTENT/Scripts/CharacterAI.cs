/*
 * Drives a character along a MovePath. setMovePath schedules a delayed start, Update steps toward
 * the current waypoint while in MOVE, and checkMoveDestination walks the path's children in order,
 * wrapping when the path loops and falling back to IDLE otherwise. Every behaviour change is
 * passed on to the sibling CharacterAnim so the animator flags match.
 */
using UnityEngine;

public class CharacterAI : MonoBehaviour
{
	public enum Behavior
	{
		IDLE,
		MOVE,
		CINEMATIC
	}

	public enum IdleAction
	{
		DIGGING,
		SITTING_ON_FLOOR
	}

	private Behavior behavior = Behavior.IDLE;
	public IdleAction idleAction = IdleAction.DIGGING;

	private MovePath movePath;
	private int movePathIndex;
	private Vector3 moveGoalPos;
	private Vector3 dir;
	private Vector3 tmp;

	/******** INTERNE ********/
	void Start()
	{
		setBehaviorState( Behavior.IDLE );
	}

	void Update()
	{
		switch ( behavior )
		{
			case Behavior.MOVE:
			{
				dir = moveGoalPos - transform.position;
				dir.Normalize();

				transform.position += dir * getSpeed() * Time.deltaTime;
				transform.rotation = Quaternion.Euler(0f, Quaternion.LookRotation(dir).eulerAngles.y, 0f);

				checkMoveDestination();
				break;
			}
			case Behavior.IDLE:{break;}
			case Behavior.CINEMATIC:{break;}
		}
	}

	public void setMovePath(MovePath movePath)
	{
		this.movePath = movePath;
		this.movePathIndex = 0;

		// The behaviour stays as it was until the path's delay runs out, because the move is
		// started by method name through Invoke.
		Invoke("startMovingPath", movePath.delayInSec);
	}

	private void startMovingPath()
	{
		setBehaviorState(Behavior.MOVE);

		// Waypoints are the path's children; with teleportStart the character lands on child 0, so
		// the check below immediately advances to child 1.
		moveGoalPos = movePath.transform.GetChild(0).position;

		if (movePath.teleportStart)
		{
			transform.position = moveGoalPos;
		}

		checkMoveDestination();
	}

	private void checkMoveDestination()
	{
		tmp = transform.position - moveGoalPos;
		tmp.y = 0f;
		// Height is ignored, and arrival means being within 1 unit horizontally (squared distance
		// below 1).
		if (tmp.sqrMagnitude < 1f)
		{
			movePathIndex++;
			if (movePathIndex >= movePath.transform.childCount)
			{
				if (movePath.loop)
				{
					movePathIndex = 0;
				}
				else
				{
					setBehaviorState(Behavior.IDLE);
					return;
				}
			}

			moveGoalPos = movePath.transform.GetChild(movePathIndex).position;
		}
	}

	private float getSpeed()
	{
		switch (movePath.speed)
		{
			case MovePath.Speed.WALK: return 2f;
			case MovePath.Speed.RUN: return 4f;
		}
		// Any speed value other than WALK or RUN gives 0, so the character stops in place.
		return 0f;
	}

	private void setBehaviorState(Behavior behavior)
	{
		this.behavior = behavior;
		GetComponent<CharacterAnim>().setGlobalState(behavior, this.idleAction);
	}
}
