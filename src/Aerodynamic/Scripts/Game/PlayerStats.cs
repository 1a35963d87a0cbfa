/*
 * Collects player statistics and reports them through GameEventManager. Air time and jump height
 * come from state changes seen in FixedUpdate. Per-zone fall count and elapsed time are loaded
 * from the save slot, then sent and reset whenever a validated checkpoint lands in a different
 * zone. The static script field is set in Start.
 */
using UnityEngine;

public class PlayerStats : MonoBehaviour
{
    public static PlayerStats script;

    PlayerRigidbodyMove.State stateMem;
    float timerInAir;
    float resetTimer;
    float startFloorY;
    bool checkFloorY;
    int lastZoneFallCount;
    float lastZoneTimerSec;
    int lastCheckpointZoneIdMem;
    int currentZoneMem;

    void Start()
    {
        script = this;
        checkFloorY = false;
        // Without a save slot the zone id is -1, so the first zone change sends no end-of-zone
        // report.
        if (SaveSystem.GetCurrentSaveSlot() != null)
        {
            lastZoneFallCount = SaveSystem.GetCurrentSaveSlot().lastZoneFallCount;
            lastZoneTimerSec = SaveSystem.GetCurrentSaveSlot().lastZoneTimerSec;
            lastCheckpointZoneIdMem = SaveSystem.GetCurrentSaveSlot().zoneId;
        }
        else
        {
            lastCheckpointZoneIdMem = -1;
        }

    }

    void OnEnable()
    {
        GameEventManager.OnRespawnOver += OnRespawnOver;
        GameEventManager.OnPlayerFall += OnPlayerFall;
        GameEventManager.OnValidateCheckpoint += OnValidateCheckpoint;

    }

    void OnDisable()
    {
        GameEventManager.OnRespawnOver -= OnRespawnOver;
        GameEventManager.OnPlayerFall -= OnPlayerFall;
        GameEventManager.OnValidateCheckpoint -= OnValidateCheckpoint;
    }

    void FixedUpdate()
    {
        if (stateMem != GetComponent<PlayerRigidbodyMove>().GetState())
        {
            // Entering a grounded state ends the air timer; the time is reported only once the 0.3
            // s after a respawn has passed, and is reset either way.
            if (!InAirState(GetComponent<PlayerRigidbodyMove>().GetState()))
            {
                if (resetTimer <= 0)
                    SetLastTimerInAir(timerInAir);
                timerInAir = 0f;
            }

            // For jump height, attaching counts as leaving the air, so height runs from the last
            // ground or attach point to where the player next lands or attaches.
            if (InAirState(GetComponent<PlayerRigidbodyMove>().GetState(), false))
            {
                if (!InAirState(stateMem, false))
                {
                    startFloorY = transform.position.y;
                    checkFloorY = true;
                }
            }
            else
            {
                if (checkFloorY)
                {
                    LastJumpHeight(transform.position.y - startFloorY);
                }
                checkFloorY = false;
            }
        }
        else if (InAirState(GetComponent<PlayerRigidbodyMove>().GetState()))
        {
            timerInAir += Time.fixedDeltaTime;
        }


        stateMem = GetComponent<PlayerRigidbodyMove>().GetState();
        // resetTimer keeps counting down below zero until OnRespawnOver sets it back to 0.3.
        resetTimer -= Time.fixedDeltaTime;
        lastZoneTimerSec += Time.fixedDeltaTime;

    }

    void OnRespawnOver()
    {
        resetTimer = 0.3f;
    }

    void OnPlayerFall()
    {
        lastZoneFallCount += 1;
    }

    void OnValidateCheckpoint(bool newCheckpoint)
    {
        currentZoneMem = PlayerHandler.script.GetLastCheckpointZoneId();
        // The hub counts as zone -1, so entering it closes the previous zone's stats and leaving
        // it reports nothing for the hub.
        if(ScenePty.GetName(GameManager.script.GetCurrentLevelName()) == ScenePty.Name.HUB)
        {
            currentZoneMem = -1;
        }
        if (lastCheckpointZoneIdMem != currentZoneMem)
        {
            if (lastCheckpointZoneIdMem >= 0)
            {
                GameEventManager.CallEndZoneParams((ScenePty.Zone)lastCheckpointZoneIdMem, lastZoneFallCount, lastZoneTimerSec);
            }

            lastZoneFallCount = 0;
            lastZoneTimerSec = 0.0f;
            lastCheckpointZoneIdMem = currentZoneMem;
        }
    }

    /// <summary>
    /// attachIsAir decides whether ABOUT_TO_ATTACH and ATTACHED count as airborne; IN_AIR, HOVER
    /// and DEBUG always do.
    /// </summary>
    bool InAirState(PlayerRigidbodyMove.State state, bool attachIsAir = true)
    {
        return (state == PlayerRigidbodyMove.State.IN_AIR || state == PlayerRigidbodyMove.State.HOVER
            || state == PlayerRigidbodyMove.State.DEBUG
             || (attachIsAir && state == PlayerRigidbodyMove.State.ABOUT_TO_ATTACH) || (attachIsAir && state == PlayerRigidbodyMove.State.ATTACHED));
    }

    void SetLastTimerInAir(float valueInSec)
    {
        GameEventManager.CallTimerInAir(valueInSec);
    }

    void LastJumpHeight(float value)
    {
        GameEventManager.CallLastJumpHeight(value);
    }

    public int GetLastZoneFallCount()
    {
        return lastZoneFallCount;
    }

    public float GetLastZoneTimerSec()
    {
        return lastZoneTimerSec;
    }
}
