/*
 * Moves the ride world object onto marker transforms found in the loaded scenes, optionally
 * carrying the player along. On wake, it keeps searching every frame until an exit marker exists
 * and then snaps there without the player. A river counterweight world does the same for an entry
 * marker. A riding-level reload snaps it to the exit marker again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RideWorld : MonoBehaviour
{
    public bool isRiverCounterWeight;

    void Awake()
    {
        // StartCoroutine runs each coroutine up to its first yield at once, so when both markers
        // already exist, the entry search, started second, sets the final position.
        StartCoroutine(TeleportWhenLoaded());
        if (isRiverCounterWeight)
            StartCoroutine(TeleportWhenEnterLoaded());
    }

    //wait destination
    IEnumerator TeleportWhenLoaded()
    {
        while (!TeleportToExit())
        {
            yield return null;
        }
    }

    //wait destination
    IEnumerator TeleportWhenEnterLoaded()
    {
        while (!TeleportToEnter(false))
        {
            yield return null;
        }
    }

    void OnEnable()
    {
        GameEventManager.OnReloadRidingLevel += OnReloadRidingLevel;
    }

    void OnDisable()
    {
        GameEventManager.OnReloadRidingLevel -= OnReloadRidingLevel;
    }

    public void Teleport(Transform teleportGoal, bool teleportPlayer)
    {
        GameObject lastRotationHandler = null;
        GameObject player = null;
        if (teleportPlayer)
        {
            player = GameObject.FindGameObjectWithTag("Player");
            lastRotationHandler = new GameObject("Empty");
            lastRotationHandler.transform.position = player.transform.position;
            // The helper copies the player's pose and is parented to this world before the move,
            // so it travels with the world and ends at the player's matching place at the goal.
            lastRotationHandler.transform.rotation = player.GetComponent<PlayerRigidbodyMove>().GetRot();
            lastRotationHandler.transform.parent = GetComponent<Transform>();
        }
        transform.position = teleportGoal.transform.position;
        transform.rotation = teleportGoal.transform.rotation;

        if (teleportPlayer && player != null && lastRotationHandler != null)
        {
            Vector3 lastPlayerPos = player.transform.position;
            player.GetComponent<PlayerRigidbodyMove>().Teleport(lastRotationHandler.transform, false);
            // The height change from the move is passed on: a move from y 10 to y 4 adds -6.
            player.GetComponent<PlayerHandler>().AddLastFellHeight(lastRotationHandler.transform.position.y - lastPlayerPos.y);

            Destroy(lastRotationHandler);
        }
    }

    void OnReloadRidingLevel()
    {
        TeleportToExit();
    }

    bool TeleportToExit()
    {
        RideTransform[] rideTransforms = (RideTransform[])FindObjectsOfType(typeof(RideTransform));
        // Uses the first exit marker returned, and reports false while none is loaded, which keeps
        // the wake-up coroutine polling.
        for (int i = 0; i < rideTransforms.Length; i++)
        {
            if (rideTransforms[i].rideType == RideTransform.RideType.EXIT_LEVEL)
            {
                Teleport(rideTransforms[i].transform, false);
                return true;
            }
        }
        return false;
    }

    bool TeleportToEnter(bool teleportPlayer = true)
    {
        RideTransform[] rideTransforms = (RideTransform[])FindObjectsOfType(typeof(RideTransform));
        for (int i = 0; i < rideTransforms.Length; i++)
        {
            if (rideTransforms[i].rideType == RideTransform.RideType.ENTER_LEVEL)
            {
                Teleport(rideTransforms[i].transform, teleportPlayer);
                return true;
            }
        }
        return false;
    }
}
