using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SaveSlot {

    // On sauvegarde la position en x, y, z plutôt que le vecteur car lorsque que l'on charge depuis le fichier,
    // cela provoque un bug si le transform n'a pas été instancié (principalement à l'initialisation du jeu)
    public int             versionControl;                  // A number we change each time we modify the levels so the game does not load old incompatible saves
    /// <summary>
    /// Stays false until GatherData finds a player.
    /// </summary>
    public bool            checkpointOk;                    // If the game had a checkpoint
    public float           checkpointX;                     // X position of the checkpoint
    public float           checkpointY;                     // Y position of the checkpoint
    public float           checkpointZ;                     // Z position of the checkpoint
    public bool            checkpointRiding;                // Was the player riding
	public int             levelId;                         // The level to load
	public int             stateId;                         // The saved state
    public int             zoneId;                          // The zone of the checkpoint

    public List<MemorialData> memorialDatas;                // The segments looked during this play, to regenerate "collected memorials"
    public bool            gameFinished;                    // If the game has been won once (at least)

    public int             lastZoneFallCount;               // Number of fall counted in the last zone
    public float           lastZoneTimerSec;                // Time spent in the last zone

    public int             minSpent;                        // The total of minutes you spent in game

    public DateTime        dateTime;                        // The saving date & time

    /// <summary>
    /// Not written to the file. LoadFiles restores it from the name of the file on disk.
    /// </summary>
    [NonSerialized]
    private string fileName;

    // Creates a null SaveSlot object
    public SaveSlot()
    {
        // The name comes from seconds elapsed since a fixed UTC epoch.
        GenerateFileName();
        checkpointOk = false;
        // These defaults describe the very start of the game.
        levelId = (int)ScenePty.Name.SECRET_PATH;
        stateId = (int)IngameState.State.START;
        zoneId = (int)ScenePty.Zone.SECRET_PATH;
        versionControl = SaveSystem.CURRENT_VERSION_CONTROL;
        dateTime = DateTime.Now;
        gameFinished = false;
        memorialDatas = new List<MemorialData>();
        minSpent = 0;
        lastZoneFallCount = 0;
        lastZoneTimerSec = 0;
	}

    // Gathers player's data
    public bool GatherData() {
        // The |= means that once the game is finished, the flag stays true even if later checks
        // report false.
        gameFinished |= GameManager.script.GameIsFinished();
        // try to do it only if player is available
        if (PlayerHandler.script != null) {

            // Player data
            checkpointX = PlayerHandler.script.GetLastCheckpointPos().x;
            checkpointY = PlayerHandler.script.GetLastCheckpointPos().y;
            checkpointZ = PlayerHandler.script.GetLastCheckpointPos().z;
            checkpointRiding = PlayerHandler.script.GetLastCheckpointRiding();
            levelId = PlayerHandler.script.GetLastCheckpointLevelId();
			stateId = PlayerHandler.script.GetLastCheckpointStateId();
			zoneId = PlayerHandler.script.GetLastCheckpointZoneId();
            memorialDatas = BonusManager.script.GetMemorialDatas();
            checkpointOk = true;
            versionControl = SaveSystem.CURRENT_VERSION_CONTROL;
            // Gives the total minutes, including time from earlier sessions, because the load
            // clock is shifted back.
            minSpent = SaveSystem.GetMinSpent();
            dateTime = DateTime.Now;
            lastZoneFallCount = PlayerStats.script.GetLastZoneFallCount();
            lastZoneTimerSec = PlayerStats.script.GetLastZoneTimerSec();

            return true;
		}
		return false;
	}

    void GenerateFileName() {
        int timeStampSec = (int)(DateTime.UtcNow - new DateTime (2017, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        fileName = "saveData_" + timeStampSec + ".sav";
    }

    public void SetFileName(string fileName) {
        this.fileName = fileName;
    }

    public string GetFileName() {
        return fileName;
    }

    public Vector3 GetCheckpointPos() {
        return new Vector3(checkpointX, checkpointY, checkpointZ);
    }

    /// <summary>
    /// Returns the live list, not a copy.
    /// </summary>
    public List<MemorialData> GetMemorialDatas() {
        return memorialDatas;
    }

    public bool GetGameFinished() {
        return gameFinished;
    }

}
