/*
 * Raises and lowers a spore object and toggles its particle system. It sets the start state
 * instantly at Start and eases between states over about six seconds when the spore generation
 * event fires.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SporeGeneration : MonoBehaviour
{
	public bool startVisible;
	public Transform moveParent;
	public ParticleSystem fxParent;

	private float currentPercent;

	// Use this for initialization
	void Start()
	{
		if(startVisible)
		{
			currentPercent = 1f;
		}
		else
		{
			currentPercent = 0f;
		}

		SetVisible(currentPercent, currentPercent > 0f);
	}

	void OnEnable()
	{
		GameEventManager.OnSporeGeneration += SporeGenerate;
	}

	void OnDisable()
	{
		GameEventManager.OnSporeGeneration -= SporeGenerate;
	}

	void SporeGenerate(bool visible)
	{
		StopAllCoroutines();
		// A new event cancels any running transition, and the next one starts from currentPercent,
		// so reversals mid-way stay continuous.
		StartCoroutine(VisibleProgressive(visible ? 1 : 0));
	}

	IEnumerator VisibleProgressive(float goalPercent)
	{
		float t = 0f;
		float startPercent = currentPercent;
		float percent = currentPercent;

		while(t <= 1f)
		{
			percent = Mathf.Lerp(startPercent, goalPercent, t);
			currentPercent = percent;
			SetVisible(percent, goalPercent > 0f);

			yield return null;

			// t grows by deltaTime / 6, so every transition takes about 6 s however far it has to
			// go; starting at 0.5 toward 1 still takes 6 s at half the rate.
			t += Time.deltaTime / 6f;
		}

		// t can end just past 1 without hitting the goal exactly, so the final value is set
		// explicitly.
		currentPercent = goalPercent;
		SetVisible(goalPercent, goalPercent > 0f);
	}

	void SetVisible(float percent, bool fxOn)
	{
		if (moveParent != null)
		{
			moveParent.gameObject.SetActive(percent > 0f);
			// A percent of 0 sits 30 units below the local origin and 1 sits at it; 0.5 gives -15.
			moveParent.localPosition = Vector3.Lerp(Vector3.up * -30f, Vector3.up * 0f, percent);
		}
		
		if(fxParent != null)
		{
			if(fxOn)
			{
				// Play is called only when the system is not already playing, since this runs
				// every frame of a transition.
				if (!fxParent.isPlaying)
				{
					fxParent.Play();
				}
			}
			else
			{
				fxParent.Stop();
			}
		}
	}
}
