/*
 * Hides every direct child of this object as soon as any cinematic starts playing; this class does
 * not re-enable them.
 */
using UnityEngine;
using UnityEngine.UI;

public class CinematicsDisactive : MonoBehaviour
{
	
	void Start()
	{

	}

	void OnEnable()
	{
		GameEventManager.OnCinematicPlay += PlayCinematics;
	}

	void OnDisable()
	{
		GameEventManager.OnCinematicPlay -= PlayCinematics;
	}

	public void PlayCinematics(string clipName)
	{
		// Iterating a Transform visits its direct children only, so grandchildren keep their own
		// active flag.
		foreach(Transform t in transform)
		{
			t.gameObject.SetActive(false);
		}

	}
}
