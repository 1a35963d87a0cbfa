/*
 * Pickup with a three-state cycle: a player touching it asks GameEventManager whether it is
 * accepted and hides it as TAKEN; ReleaseBonus then restores it, or ValidateBonus records it with
 * BonusManager so it starts hidden later. Only the children are toggled, so this component keeps
 * listening while hidden.
 */
using UnityEngine;

public class Bonus : MonoBehaviour
{
	private enum State
	{
		EXIST,
		TAKEN,
		VALIDATED,
	}

	private State state;
	private ScenePty.Zone zone;

	void Start()
	{
		// The zone comes from the scene this object belongs to and, with the position, keys the
		// BonusManager record.
		zone = ScenePty.Get(ScenePty.GetName(gameObject.scene.name)).GetZone();
		if(BonusManager.script) SetState(BonusManager.script.IsMemorialTaken(transform.position, zone) ? State.VALIDATED : State.EXIST);
		else SetState(State.EXIST);
	}

	void OnEnable()
	{
		GameEventManager.OnReleaseBonus += OnReleaseBonus;
		GameEventManager.OnValidateBonus += OnValidateBonus;
	}
	
	void OnDisable()
	{
		GameEventManager.OnReleaseBonus -= OnReleaseBonus;
		GameEventManager.OnValidateBonus -= OnValidateBonus;
	}

	void OnTriggerEnter(Collider other)
	{
		// Only EXIST reacts, so a taken or validated bonus cannot be picked up again.
		if(state == State.EXIST && other.GetComponent<PlayerHandler>() != null)
		{
			if(GameEventManager.CallBonusTaken(this)) SetState(State.TAKEN);
		}
	}

	private void OnReleaseBonus(Bonus bonus)
	{
		if(bonus == this)
		{
			SetState(State.EXIST);
		}
	}

	private void OnValidateBonus(Bonus bonus)
	{
		if(bonus == this)
		{
			SetState(State.VALIDATED);
			if(BonusManager.script) BonusManager.script.SetMemorialTaken(transform.position, zone);
		}
	}

	private void SetState(State newState)
	{
		state = newState;
		switch(state)
		{
			case State.EXIST: SetActive(true); break;
			case State.TAKEN: SetActive(false); break;
			case State.VALIDATED: SetActive(false); break;
		}
	}

	private void SetActive(bool active)
	{
		foreach(Transform child in transform) child.gameObject.SetActive(active);
	}
}
