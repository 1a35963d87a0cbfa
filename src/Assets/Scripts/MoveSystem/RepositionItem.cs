/*
 * Records the local position and rotation at Start and restores both when GameEventManager raises
 * OnRespawning, which it listens for only while enabled.
 */
using UnityEngine;

public class RepositionItem : MonoBehaviour
{
    Vector3 startPos;
    Quaternion startRot;

	// Use this for initialization
	void Start ()
    {
        startPos = transform.localPosition;
        startRot = transform.localRotation;
	}

    void OnEnable ()
    {
        GameEventManager.OnRespawning += Respawn;
    }

    void OnDisable()
    {
        GameEventManager.OnRespawning -= Respawn;
    }

    void Respawn (Vector3 playerNewPos)
    {
        this.transform.localPosition = startPos;
        this.transform.localRotation = startRot;
    }
}
