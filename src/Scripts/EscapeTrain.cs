/*
 * Moves a train along a rail to the t listed for the current ingame state, using the first
 * matching entry. Each state change starts a new leg from the train's current spot; FixedUpdate
 * eases along it with speedCurve and sets sound and wheel spin from the first cart's speed. States
 * without an entry hide the train.
 */
using UnityEngine;

[System.Serializable]
public class EscapeTrainParams
{
	public IngameState.State state;
	public float t;
}

public class EscapeTrain : MonoBehaviour
{
	public MoveSystem trainMoveSystem;
	private float t_start;
	private float t_end;
	public EscapeTrainParams[] escapeTrainParams;
	public float speed = 10f;
	private float time;
	private float percent;
	public AnimationCurve speedCurve;
	private float speedPercent;
	public AudioSource[] audioSources;
	public Transform[] wheels;
	private float wheelRot;

	void Start()
	{
		// Attached TrainWheel scripts are disabled so that only FixedUpdate here sets the wheel
		// rotation.
		for(int i = 0; i < wheels.Length; i++)
		{
			if(wheels[i].GetComponent<TrainWheel>() != null)
			{
				wheels[i].GetComponent<TrainWheel>().enabled = false;
			}
		}
		trainMoveSystem.gameObject.SetActive(false);
		trainMoveSystem.SetLockUpdate(true);
		OnIngameStateUpdate();
	}

	void OnEnable()
	{
		GameEventManager.OnIngameStateUpdate += OnIngameStateUpdate;
	}
	
	void OnDisable()
	{
		GameEventManager.OnIngameStateUpdate -= OnIngameStateUpdate;
	}

	void FixedUpdate()
	{
		if(trainMoveSystem.gameObject.activeSelf)
		{
			// Progress per second is speed divided by the leg length; speed 10 and a leg from t 2
			// to 7 add 2 per second, so the leg lasts half a second.
			time += Time.fixedDeltaTime * speed / Mathf.Abs(t_start - t_end);
			time = Mathf.Clamp01(time);
			percent = speedCurve.Evaluate(time);
			// A zero-length leg makes the step above infinite, which Clamp01 caps at 1; the
			// position is then set directly.
			if(t_start == t_end) trainMoveSystem.SetPositionRailT(t_start);
			else trainMoveSystem.SetPositionRailT(Mathf.Lerp(t_start, t_end, percent));

			// Speed is scaled against 30: a cart at 15 gives 0.5, so volume 0.1 and pitch 0.75.
			speedPercent = Mathf.Clamp01(trainMoveSystem.carts[0].velocity.magnitude/30f);
			for(int i = 0; i < audioSources.Length; i++)
			{
				audioSources[i].volume = Mathf.Lerp(0f, 0.2f, speedPercent);
				audioSources[i].pitch = Mathf.Lerp(0.5f, 1f, speedPercent);
			}

			wheelRot += 1000f * speedPercent * Time.fixedDeltaTime;
			for(int i = 0; i < wheels.Length; i++)
			{
				wheels[i].localRotation = Quaternion.Euler(wheelRot, 0, 0);
			}
		}
	}

	void OnIngameStateUpdate()
	{
		int index = GetStateIndex();
		if(index >= 0)
		{
			time = 0f;
			// The new leg starts where the previous one had reached, so a state change mid-leg
			// continues without a jump.
			t_start = Mathf.Lerp(t_start, t_end, percent);
			t_end = escapeTrainParams[index].t;
			// A hidden train appears directly at the target instead of travelling there.
			if(!trainMoveSystem.gameObject.activeSelf) t_start = t_end;
			trainMoveSystem.gameObject.SetActive(true);
		}
		else
		{
			trainMoveSystem.gameObject.SetActive(false);
		}
	}

	int GetStateIndex()
	{
		for(int i = 0; i < escapeTrainParams.Length; i++)
		{
			if(escapeTrainParams[i].state == IngameStateManager.script.GetStateName()) return i;
		}
		return -1;
	}
}
