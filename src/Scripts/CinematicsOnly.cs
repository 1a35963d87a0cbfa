/*
 * Keeps an object hidden outside cinematics: Start deactivates it, and the end of any cinematic
 * deactivates it again while it is active.
 */
using UnityEngine;

public class CinematicsOnly : MonoBehaviour
{
	void Start()
	{
		gameObject.SetActive(false);
	}

	void OnEnable()
	{
		GameEventManager.OnCinematicEnd += CinematicEnd;
	}

	void OnDisable()
	{
		GameEventManager.OnCinematicEnd -= CinematicEnd;
	}

	void CinematicEnd(string name)
	{
		gameObject.SetActive(false);
	}
}
