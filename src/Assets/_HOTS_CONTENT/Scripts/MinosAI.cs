/*
 * Floats a kinematic rigidbody around a centre point set by Init. Every second, or sooner once the
 * steering direction is short, it picks a goal from three cosines of time using a random phase and
 * frequency factor per instance, steers a smoothed direction toward it, and turns to face its
 * velocity.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class MinosAI : MonoBehaviour
{
	public enum State
	{
		IDLE,
		ATTACK
	}

	private State state;

	private Vector3 currentPosition;
	private Vector3 goalPos;
	private Vector3 dir;
	private Vector3 centerPos;
	private float offsetPhase;
	private float f_factor;
	private float R;

	private Coroutine moveCoroutine;

	private float timer;

	private float speed;

	// Use this for initialization
	void Start()
	{
		GetComponent<Rigidbody>().isKinematic = true;
		currentPosition = this.transform.position;
		offsetPhase = UnityEngine.Random.value * Mathf.PI * 2f;
		f_factor = 0.5f + UnityEngine.Random.value;
		timer = UnityEngine.Random.value;
	}

	public void Init(Vector3 centerPos, float R, float speed)
	{
		this.centerPos = centerPos;
		this.R = R;
		this.speed = speed;
	}

	void OnEnable()
	{
		currentPosition = this.transform.position;
	}

	void FixedUpdate()
	{
		switch (state)
		{
			case State.IDLE:
			{
				timer -= Time.fixedDeltaTime;

				if(timer <= 0f)
				{
					timer = 1f;
					// Each axis lies in [-1, 1] scaled by R × 0.5, so goals stay in a box of
					// half-size R/2 around centerPos; for example, R = 3 gives ±1.5.
					goalPos = centerPos + new Vector3(Mathf.Cos(Time.time * 2.104f * f_factor + offsetPhase), Mathf.Cos(Time.time * 3.5161f * f_factor + offsetPhase), Mathf.Cos(Time.time * 2.261f * f_factor + offsetPhase)) * R * 0.5f;
				}

				// The direction drifts toward the goal offset by a small fraction each step
				// instead of jumping, which gives smooth turns.
				dir = Vector3.Lerp(dir, goalPos - this.transform.position, 0.4f * Time.fixedDeltaTime);
				// Once the direction is longer than 1 it is normalized, capping the step at speed;
				// while it is shorter, the timer is zeroed so a new goal is chosen on the next
				// step.
				if(dir.sqrMagnitude > 1f)
				{
					dir /= dir.magnitude;
				}
				else
				{
					timer = 0f;
				}

				// Inside FixedUpdate, Time.deltaTime returns the fixed timestep.
				currentPosition += dir * Time.deltaTime * speed;
				break;
			}
		}

		GetComponent<Rigidbody>().MovePosition(currentPosition);
		GetComponent<Rigidbody>().MoveRotation(Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(GetComponent<Rigidbody>().velocity), 10f * Time.fixedDeltaTime));
	}
}
