using UnityEngine;

public class CinematicsFade: MonoBehaviour
{
	public bool fadeIn;

	public bool hasSpecialTimer;
	public float specialTimer;

	private bool firstTrigger;

    // Dont call this on an object that is currently in a cinematic if you dont want it to be affected by the cinematic, i.e. cinematics use this object wether its active or not and cinematic probably needs the transform of that object.
	public bool canBeUsedOutOfCinematics;

	// Use this for initialization
	void Start()
	{
		// OnEnable runs before Start. That first enable only sets firstTrigger, then the object is
		// disabled, and later enables launch the fade.
		gameObject.SetActive(false);
	}

	void OnEnable()
	{
		if (firstTrigger)
		{
			if ((canBeUsedOutOfCinematics || CinematicsManager.IS_PLAYING))
			{
				if (hasSpecialTimer)
				{
					GameEventManager.CallLaunchCinematicsFade(fadeIn, null, specialTimer, false, 0f);
				}
				else
				{
					// The default fade lasts 0.2 s.
					GameEventManager.CallLaunchCinematicsFade(fadeIn, null, 0.2f, false, 0f);
				}
			}
		}

		firstTrigger = true;
	}
}
