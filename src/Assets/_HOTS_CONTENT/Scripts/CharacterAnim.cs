/*
 * Feeds an Animator in two ways. Each frame it sets a "Speed" float measured from how far the
 * transform moved, and on request it sets the state booleans chosen from CharacterAI's behaviour
 * and idle action.
 */
using UnityEngine;

public class CharacterAnim : MonoBehaviour
{
	public Animator anim;
	private Vector3 prevPos;

	/******** INTERNE ********/
	void Start()
	{
	}

	void OnEnable()
	{
		prevPos = transform.position;
	}

	void Update()
	{
		// Skips frames with zero delta time to avoid dividing by zero; for example, moving 0.1
		// units in 0.05 s gives a speed of 2.
		if(Time.deltaTime > 0f)
		{
			anim.SetFloat("Speed", (transform.position - prevPos).magnitude / Time.deltaTime);
			prevPos = transform.position;
		}
	}

	public void setGlobalState(CharacterAI.Behavior behavior, CharacterAI.IdleAction idleAction)
	{
		anim.SetBool("Move State", behavior == CharacterAI.Behavior.MOVE);
		anim.SetBool("Idle State", behavior == CharacterAI.Behavior.IDLE);
		anim.SetBool("Cinematic State", behavior == CharacterAI.Behavior.CINEMATIC);

		if (behavior == CharacterAI.Behavior.IDLE)
		{
			anim.SetBool("Idle Digging", idleAction == CharacterAI.IdleAction.DIGGING);
			anim.SetBool("Idle Sitting On Floor", idleAction == CharacterAI.IdleAction.SITTING_ON_FLOOR);

			AnimatorStateInfo stateInfo = anim.GetCurrentAnimatorStateInfo(0);
			// Restarts the current layer-0 state at a random normalized time, so idle characters
			// entering the same state start at different points in the clip.
			anim.Play(stateInfo.shortNameHash, -1, Random.value);
		}
	}
}
