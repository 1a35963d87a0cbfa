/*
 * Plays a named music track each time the object is enabled while a cinematic runs. The first
 * enable, which comes before Start deactivates the object, only sets firstTrigger.
 */
using UnityEngine;

public class CinematicsMusic : MonoBehaviour
{
	public string musicName;

	private bool firstTrigger;

	// Use this for initialization
	void Start()
	{
		gameObject.SetActive(false);
	}

	void OnEnable()
	{
		if (firstTrigger)
		{
			if(CinematicsManager.IS_PLAYING)
			{
				GameEventManager.CallPlayAudio(this.musicName, Vector3.zero);
			}
		}

		firstTrigger = true;
	}
}
