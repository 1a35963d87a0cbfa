/*
 * Turns an eye during cinematics. A cinematics event stores the target, and each LateUpdate eases
 * the rotation toward the camera or the stored point, or back to rest (local identity); outside
 * cinematics it always eases back to rest.
 */
using UnityEngine;

public class LanaEye : MonoBehaviour
{
	private Vector3 lookAtPosition;
	private bool lookAtCamera;
	private bool lookForward;



	void Awake()
	{

	}

	void OnEnable()
	{
		GameEventManager.OnCinematicsLookAt += OnCinematicsLookAt;
	}

	void OnDisable()
	{
		GameEventManager.OnCinematicsLookAt -= OnCinematicsLookAt;
	}

	void OnCinematicsLookAt(Vector3 lookAtPosition, bool lookAtCamera, bool lookForward)
	{
		this.lookAtPosition = lookAtPosition;
		this.lookAtCamera = lookAtCamera;
		this.lookForward = lookForward;
	}

	// Update is called once per frame
	void LateUpdate()
	{
		// This runs in LateUpdate, after animation, so the eased rotation overrides the animated
		// pose for the frame.
		if (!CinematicsManager.IS_PLAYING)
		{
			SetRot(Quaternion.identity, false);
			return;
		}

		if (lookAtCamera)
		{
			LookAt(Camera.main.transform.position);
		}
		else if (lookForward)
		{
			SetRot(Quaternion.identity, false);
		}
		else
		{
			LookAt(lookAtPosition);
		}
	}

	void LookAt(Vector3 pos)
	{
		SetRot(Quaternion.LookRotation(pos - transform.position), true);
	}

	void SetRot(Quaternion newRot, bool worldRot = true)
	{
		if (worldRot)
		{
			// Lerping with t = deltaTime × 10 closes about 17% of the remaining angle per frame at
			// 60 fps; Lerp clamps t, so frames of 0.1 s or longer snap straight to the target.
			transform.rotation = Quaternion.Lerp(transform.rotation, newRot, Time.deltaTime * 10f);
		}
		else
		{
			transform.localRotation = Quaternion.Lerp(transform.localRotation, newRot, Time.deltaTime * 10f);
		}
	}
}
