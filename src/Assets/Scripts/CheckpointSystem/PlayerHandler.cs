/*
 * Tracks the player's current checkpoint and returns the player to it, either at once or behind a
 * short fade when the player drops below the checkpoint's fall height. At start a coroutine waits
 * until scenes are ready and checkpoints exist, then chooses a start checkpoint: a debug one in
 * the editor, else the one nearest the saved position with the saved riding flag, else a demo or
 * normal start checkpoint matching the riding phase and state. A respawn broadcasts Respawning,
 * runs the checkpoint's own Respawn and teleports to its restart transform. One frame after the
 * first Respawning, the static WORLD_POS_SET flag turns on the collider, sounds and fall check.
 * Accepting a checkpoint caches its position and its level, state and zone ids, then saves.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerHandler : MonoBehaviour
{
    /// <summary>
    /// Set in Awake so other code can reach the player handler; a later instance overwrites it.
    /// </summary>
    public static PlayerHandler script = null;

    Checkpoint lastCheckpoint;
    PlayerCapacities capacities;
    /// <summary>
    /// Latches after a fall so Update does not restart the fade every frame while it runs;
    /// FadeInOver clears it.
    /// </summary>
    bool fellTrigger;
    /// <summary>
    /// Height below which the player counts as fallen; copied from each newly accepted checkpoint
    /// and shifted by AddLastFellHeight.
    /// </summary>
    float lastFellHeight;

    /// <summary>
    /// False until one frame after the first Respawning event; while false the collider, sounds and
    /// fall check stay off, and Respawn may search the save slot for the nearest checkpoint.
    /// </summary>
    public static bool WORLD_POS_SET;

    Vector3 lastCheckpointPos;
    int lastCheckpointLevelId;
    int lastCheckpointStateId;
    int lastCheckpointZoneId;

    void Awake()
    {
        script = this;
        // Keeps collider and sounds off until the player has been placed.
        SetWorldPosSet(false);
    }

    void Start()
    {
        IngameStateUpdate();
        if (SaveSystem.GetCurrentSaveSlot() != null)
            lastCheckpointZoneId = SaveSystem.GetCurrentSaveSlot().zoneId;
        StartCoroutine(WaitForFirstRespawn());
    }

    void OnEnable()
    {
        GameEventManager.OnIngameStateUpdate += IngameStateUpdate;
        GameEventManager.OnRespawn += Respawn;
        GameEventManager.OnRespawning += Respawning;
    }

    void OnDisable()
    {
        GameEventManager.OnIngameStateUpdate -= IngameStateUpdate;
        GameEventManager.OnRespawn -= Respawn;
        GameEventManager.OnRespawning -= Respawning;
    }

    void Update()
    {
        // F5 forces an immediate respawn at the current checkpoint.
        if (Input.GetKeyDown(KeyCode.F5))
            Respawn();

        if (WORLD_POS_SET)
        {
            if (!fellTrigger)
            {
                if (transform.position.y < lastFellHeight)
                {
                    // A smooth respawn only starts a fade; the teleport happens later in
                    // FadeInOver.
                    Respawn(true);
                    GameEventManager.CallPlayerFall();
                    fellTrigger = true;
                }
            }
        }
    }

    IEnumerator WaitForFirstRespawn()
    {
        while (!CanRespawn())
            yield return null;
        Respawn();
    }

    /// <summary>
    /// Accepts only a checkpoint whose riding flag matches the current riding phase, unless
    /// bypassed as the start-selection paths do. Touching the current checkpoint again validates
    /// with false but still saves.
    /// </summary>
    public void SetLastCheckpoint(Checkpoint checkpoint, bool bypassRidingCheck = false)
    {
        if (checkpoint.riding == IngameStateManager.script.IsRidingPhase() || bypassRidingCheck)
        {
            if (lastCheckpoint != checkpoint)
            {
                lastCheckpoint = checkpoint;
                lastFellHeight = checkpoint.GetFellHeight();
                IngameStateManager.script.SetRidingPhase(checkpoint.riding);

                GameEventManager.CallSetDisplayIndication(UI_indication.Type.CHECKPOINT);

                lastCheckpointPos = lastCheckpoint.transform.position;
                // The level id is the enum value ScenePty maps the checkpoint's scene name to.
                lastCheckpointLevelId = (int)ScenePty.GetName(lastCheckpoint.gameObject.scene.name);
                lastCheckpointStateId = (int)IngameStateManager.script.GetStateName();
                // A zone of NONE is skipped, so the previous zone id is kept.
                if (ScenePty.Get(lastCheckpoint.gameObject.scene.name).GetZone() != ScenePty.Zone.NONE)
                    lastCheckpointZoneId = (int)ScenePty.Get(lastCheckpoint.gameObject.scene.name).GetZone();

                GameEventManager.CallValidateCheckpoint(true);
            }
            else
                GameEventManager.CallValidateCheckpoint(false);
            SaveSystem.Save();
        }
    }

    public void Respawn(bool smoothRespawn = false)
    {
        Debug.Log("Respawn Request (" + transform.position + " / " + lastFellHeight + ")");
        if (!smoothRespawn)
        {
            // Start selection runs only with no checkpoint, or one whose object is inactive in the
            // hierarchy; otherwise the current checkpoint is reused.
            if (lastCheckpoint == null || !lastCheckpoint.gameObject.activeInHierarchy)
            {
                if (Application.isEditor)
                {
                    for (int i = 0; i < Checkpoint.checkpoints.Count; i++)
                        if (Checkpoint.checkpoints[i].debugStart)
                        {
                            SetLastCheckpoint(Checkpoint.checkpoints[i], true);
                            // The goto skips the remaining fallbacks once a checkpoint is chosen.
                            goto EndStartCheckpointSelection;
                        }
                }

                // Before the first placement, picks among checkpoints with the saved riding flag
                // the one with the smallest squared distance to the saved position; with squared
                // distances 4 and 9 the first wins. If none has that riding flag, bestIndex stays
                // -1 and the next fallback runs.
                if (!WORLD_POS_SET && SaveSystem.GetCurrentSaveSlot() != null && SaveSystem.GetCurrentSaveSlot().checkpointOk)
                {
                    int bestIndex = -1;
                    float bestDist = 1e16f;
                    for (int i = 0; i < Checkpoint.checkpoints.Count; i++)
                        if (Checkpoint.checkpoints[i].riding == SaveSystem.GetCurrentSaveSlot().checkpointRiding)
                        {
                            float dist = (Checkpoint.checkpoints[i].transform.position - SaveSystem.GetCurrentSaveSlot().GetCheckpointPos()).sqrMagnitude;
                            if (dist < bestDist)
                            {
                                bestDist = dist;
                                bestIndex = i;
                            }
                        }
                    if (bestIndex >= 0)
                    {
                        SetLastCheckpoint(Checkpoint.checkpoints[bestIndex], true);
                        goto EndStartCheckpointSelection;
                    }
                }

                if (GameManager.script.buildType == GameManager.BuildType.DEMO)
                {
                    for (int i = 0; i < Checkpoint.checkpoints.Count; i++)
                        if (Checkpoint.checkpoints[i].startLevelDemo && Checkpoint.checkpoints[i].riding == IngameStateManager.script.IsRidingPhase())
                        {
                            // A checkpoint with a start-state condition qualifies only in that
                            // ingame state.
                            if ((!Checkpoint.checkpoints[i].hasStartStateCondition || Checkpoint.checkpoints[i].startStateCondition == IngameStateManager.script.GetStateName()))
                            {
                                SetLastCheckpoint(Checkpoint.checkpoints[i], true);
                                goto EndStartCheckpointSelection;
                            }
                        }
                }

                // The last fallback takes the first matching start-level checkpoint in list order;
                // if none matches, lastCheckpoint stays null and no teleport happens.
                for (int i = 0; i < Checkpoint.checkpoints.Count; i++)
                    if (Checkpoint.checkpoints[i].startLevel && Checkpoint.checkpoints[i].riding == IngameStateManager.script.IsRidingPhase())
                    {
                        if ((!Checkpoint.checkpoints[i].hasStartStateCondition || Checkpoint.checkpoints[i].startStateCondition == IngameStateManager.script.GetStateName()))
                        {
                            SetLastCheckpoint(Checkpoint.checkpoints[i], true);
                            break;
                        }
                    }
            }

        EndStartCheckpointSelection:

            if (lastCheckpoint != null)
            {
                // Respawning fires before the teleport with the target position; this class's own
                // listener starts the one-frame delay that sets WORLD_POS_SET.
                GameEventManager.CallRespawning(lastCheckpoint.restartTransform.position);
                lastCheckpoint.Respawn();
                GetComponent<PlayerRigidbodyMove>().Teleport(lastCheckpoint.restartTransform);
                GameEventManager.CallRespawnOver();
            }
        }
        else
        {
            GameEventManager.CallLaunchCinematicsFade(true, FadeInOver, 0.2f);
        }
    }

    bool CanRespawn()
    {
        // Respawn is possible once scenes are ready and either a checkpoint is held or the static
        // list has at least one entry.
        return GameManager.script.ScenesAreReady() && (lastCheckpoint != null || (Checkpoint.checkpoints != null && Checkpoint.checkpoints.Count > 0));
    }

    /// <summary>
    /// Called when the fade-out finishes: respawns behind the covered screen, fades back in and
    /// re-arms fall detection.
    /// </summary>
    void FadeInOver()
    {
        Respawn();
        GameEventManager.CallLaunchCinematicsFade(false, null, 0.2f);
        fellTrigger = false;
    }

    void IngameStateUpdate()
    {
        // Rebuilt on every state update from the current state's player capacities.
        capacities = new PlayerCapacities(IngameStateManager.script.GetState().playerCapacities);
        GetComponent<PlayerRigidbodyMove>().SetWalkOnly(IngameStateManager.script.GetState().playerMoveLimit == IngameState.PlayerMoveLimit.WALK_ONLY);
    }

    void Respawning(Vector3 newPos)
    {
        if (!WORLD_POS_SET)
        {
            StartCoroutine(WorldPosSetNextFrame());
        }
    }

    /// <summary>
    /// Waits a frame so the teleport is applied before the collider and sounds come on.
    /// </summary>
    IEnumerator WorldPosSetNextFrame()
    {
        yield return null;
        SetWorldPosSet(true);
    }

    void SetWorldPosSet(bool worldPosSet)
    {
        WORLD_POS_SET = worldPosSet;
        GetComponent<CapsuleCollider>().enabled = worldPosSet;
        GetComponent<PlayerSounds>().enabled = worldPosSet;
    }

    public PlayerCapacities GetCapacities()
    {
        return capacities;
    }

    /// <summary>
    /// The offset lasts until the next newly accepted checkpoint resets the fall height.
    /// </summary>
    public void AddLastFellHeight(float offset)
    {
        lastFellHeight += offset;
    }

    public Checkpoint GetLastCheckpoint()
    {
        return lastCheckpoint;
    }

    public Vector3 GetLastCheckpointPos()
    {
        return lastCheckpointPos;
    }

    public bool GetLastCheckpointRiding()
    {
        return lastCheckpoint.riding;
    }

    public int GetLastCheckpointLevelId()
    {
        return lastCheckpointLevelId;
    }

    public int GetLastCheckpointStateId()
    {
        return lastCheckpointStateId;
    }

    public int GetLastCheckpointZoneId()
    {
        return lastCheckpointZoneId;
    }

}
