/*
 * Swaps two material slots on a skinned mesh to the infected head and body materials once the
 * in-game state reports the train door opened. The check runs at start, on enable and on every
 * state update.
 */
using UnityEngine;

public class LanaBody : MonoBehaviour
{
	public Material LanaInfectedHead;
	public int headMatIndex;

	public Material LanaInfectedBody;
	public int bodyMatIndex;

	public SkinnedMeshRenderer bodyMeshRenderer;

	// Use this for initialization
	void Start()
	{
		CheckMaterials();
	}

	void OnEnable()
	{
		GameEventManager.OnIngameStateUpdate += OnIngameStateUpdate;
		CheckMaterials();
	}

	void OnDisable()
	{
		GameEventManager.OnIngameStateUpdate -= OnIngameStateUpdate;
	}

	void OnIngameStateUpdate()
	{
		CheckMaterials();
	}

	public void CheckMaterials()
	{
		if (IngameStateManager.script.GetState().trainDoorOpened)
		{
			// sharedMaterials returns an array copy, so the edited array has to be written back to
			// the renderer below before the change takes effect.
			Material[] newMats = bodyMeshRenderer.sharedMaterials;

			newMats[headMatIndex] = LanaInfectedHead;
			newMats[bodyMatIndex] = LanaInfectedBody;

			bodyMeshRenderer.materials = newMats;
		}
	}
}
