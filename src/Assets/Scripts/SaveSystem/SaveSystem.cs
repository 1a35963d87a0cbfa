/*
 * Keeps the save slots and the settings slot in static state, and reads and writes them as binary
 * files under the persistent data path. LoadFiles rebuilds the slot list sorted oldest first. Load
 * or LaunchNewSlot picks the current slot and starts the play-time clock, and Save gathers live
 * data into that slot before writing it. Init must run before the settings accessors, which use
 * the slot it creates. Reading goes through a binder that limits which types a file can rebuild.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public class SaveSystem
{

    /// <summary>
    /// LoadFiles drops from the list any slot read with a different versionControl value.
    /// </summary>
    public const int CURRENT_VERSION_CONTROL = 3;


    private static List<SaveSlot> saveSlots = new List<SaveSlot>();     // A list containing all the save slot
    private static int currentSlotId = -1;                              // The number of the current save slot

    /// <summary>
    /// Example: a slot with minSpent 10 loaded at 100 s stores -500, so at 400 s GetMinSpent gives
    /// (400 + 500) / 60 = 15.
    /// </summary>
    private static float currentSlotLoadSecondsTime;                    // The time at which the slot has been loaded, less the minutes it had been played

    private static SettingsSlot settingsSlot;

    // Only lets the save files rebuild the game's own data types
    private sealed class SaveBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Type.GetType returns null when the name cannot be resolved. That case and a rejected
            // type both end the whole deserialization with an exception, which the callers catch
            // for each file.
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !IsAllowed(type))
            {
                throw new SerializationException("Unexpected type in save file: " + typeName);
            }
            return type;
        }

        /// <summary>
        /// Arrays are judged by their element type and List&lt;&gt; by each type argument, so
        /// List&lt;MemorialData&gt; passes when MemorialData is in SaveSlot's assembly; any other
        /// generic fails.
        /// </summary>
        private static bool IsAllowed(Type type)
        {
            if (type.IsArray)
            {
                return IsAllowed(type.GetElementType());
            }
            if (type.IsGenericType)
            {
                if (type.GetGenericTypeDefinition() != typeof(List<>))
                {
                    return false;
                }
                foreach (Type argument in type.GetGenericArguments())
                {
                    if (!IsAllowed(argument))
                    {
                        return false;
                    }
                }
                return true;
            }
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(DateTime) || type.Assembly == typeof(SaveSlot).Assembly;
        }
    }

    public static void LaunchNewSlot()
    {

        saveSlots.Add(new SaveSlot());
        // The new slot becomes current at the end of the list, with its clock at zero minutes,
        // before the first write creates its file.
        currentSlotId = saveSlots.Count - 1;
        currentSlotLoadSecondsTime = Time.realtimeSinceStartup;
        Save();
    }

    public static void Save()
    {
        // If the save is not correctly set, stop here
        if (currentSlotId < 0)
        {
            return;
        }

        // Store the file on a global variable to be able to handle it if any issue happen
        try
        {
            string filePath = Application.persistentDataPath + "/" + saveSlots[currentSlotId].GetFileName();
            // GatherData refreshes the slot from the live game, including the minutes counted by
            // the clock, before serializing; File.Create overwrites a file of the same name.
            saveSlots[currentSlotId].GatherData();
            BinaryFormatter bf = new BinaryFormatter();
            FileStream file = File.Create(filePath);
            bf.Serialize(file, saveSlots[currentSlotId]);
            file.Close();
            Debug.Log("Saved File: " + filePath);
        }
        catch (System.Exception e)
        {
            Debug.LogError("Error while saving game file: " + e);
        }
	}

    public static void LoadFiles()
    {
        saveSlots.Clear();

        List<SaveSlot> all_saves = new List<SaveSlot>();
        FileStream fileRef = null;

        string[] filePaths = Directory.GetFiles(Application.persistentDataPath, "*.sav");
        for (int i = 0; i < filePaths.Length; i++)
        {
            if (File.Exists(filePaths[i]))
            {
                try
                {
                    // Open the save file
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Binder = new SaveBinder();
                    fileRef = File.Open(filePaths[i], FileMode.Open);
                    all_saves.Add((SaveSlot)bf.Deserialize(fileRef));
                    // The name is taken from the path on disk, because the slot's file name is not
                    // serialized.
                    all_saves[all_saves.Count - 1].SetFileName(Path.GetFileName(fileRef.Name));
                    // If there is no save or a wrong version control, delete the last save file
                    if ((all_saves[all_saves.Count - 1] == null) || (all_saves[all_saves.Count - 1].versionControl != CURRENT_VERSION_CONTROL))
                    {
                        // Slots with an old version are only dropped from the list; their files
                        // stay on disk.
                        all_saves.RemoveAt(all_saves.Count - 1);
                    }
                    else
                    {
                        Debug.Log("Loaded File: " + filePaths[i] + "\nlevel: " + (ScenePty.Name)all_saves[all_saves.Count - 1].levelId + ", state: " + (IngameState.State)all_saves[all_saves.Count - 1].stateId + ", zone: " + (ScenePty.Zone)all_saves[all_saves.Count - 1].zoneId);
                    }
					fileRef.Close();
                }
                catch (System.Exception e)
                {
                    Debug.LogWarning("Error while loading " + filePaths[i] + " save files:\n" + e);
                    if (fileRef != null)
                    {
                        fileRef.Close();
                    }
                }
            }
        }
            
        // Insertion sort by date, oldest first: with dates A=3, B=1, C=2 the list grows [A], [B,
        // A], [B, C, A]. Equal dates go after existing entries.
        for (int i = 0; i < all_saves.Count; i++)
        {
            bool inserted = false;
            for (int j = 0; j < saveSlots.Count; j++)
            {
                if (System.DateTime.Compare(all_saves[i].dateTime, saveSlots[j].dateTime) < 0)
                {
                    saveSlots.Insert(j, all_saves[i]);
                    inserted = true;
                    break;
                }
            }
            if (!inserted)
            {
                saveSlots.Add(all_saves[i]);
            }
        }

        GameEventManager.CallFilesLoaded();
    }

    // Load the last file
    public static void Resume() {
        // After LoadFiles the last slot is the most recent by date; an empty list would pass -1.
        Load(saveSlots.Count - 1);
    }

    public static void Load(int id) {
        currentSlotId = id;


        // Backdating the clock by the saved minutes lets GetMinSpent continue from the slot's
        // total.
        currentSlotLoadSecondsTime = Time.realtimeSinceStartup - GetCurrentSaveSlot().minSpent * 60f;

        // Load difficulty and ingame state
        Debug.Log((IngameState.State)GetCurrentSaveSlot().stateId);
		IngameStateManager.script.SetState((IngameState.State)GetCurrentSaveSlot().stateId, true);
        GameManager.script.LoadInitLevel(ScenePty.Get((ScenePty.Name)GetCurrentSaveSlot().levelId).GetLevelToLoad());
    }

    public static void Remove(int id)
    {
        // The list is read again from disk, so the indices of slots after the removed one shift
        // down by one.
        File.Delete(Application.persistentDataPath + "/" + saveSlots[id].GetFileName());
        LoadFiles();
    }

	public static void Init() {
		FileStream file = null;
		// This local hides the static field. It stays null when the file is missing or fails to
		// load, and in that case an empty SettingsSlot is used.
		SettingsSlot settingsSlot = null;

		string filePath = Application.persistentDataPath + Path.DirectorySeparatorChar + "settings.sav";
		if (File.Exists(filePath)) {
			try {
				// Opens the file
				BinaryFormatter bf = new BinaryFormatter();
				bf.Binder = new SaveBinder();
				file = File.Open(filePath, FileMode.Open);
				settingsSlot = (SettingsSlot)bf.Deserialize(file);
				file.Close();
				Debug.Log("Loaded File: " + filePath);
			} catch (System.Exception e) {
				Debug.LogWarning("Error while loading game save files: " + e);
				if (file != null) {
					file.Close();
				}
			}
		}

		// Set the settings
		if (settingsSlot != null) {
            SaveSystem.settingsSlot = settingsSlot;
		} else {
			SaveSystem.settingsSlot = new SettingsSlot();
		}
	}

	public static void SaveSettings() {
		// Store the file on a global variable to be able to handle it if any issue happen
		try {
			string filePath = Application.persistentDataPath + Path.DirectorySeparatorChar + "settings.sav";
			BinaryFormatter bf = new BinaryFormatter();
			FileStream file = File.Create(filePath);
			// Writes the static settings slot, so Init must have run first.
			bf.Serialize(file, settingsSlot);
			file.Close();
			Debug.Log("Saved File: " + filePath);
		} catch (System.Exception e) {
			Debug.LogError("Error while saving game file: " + e);
		}
	}

    public static void SetSettings(string name, object value) {
        SaveSystem.settingsSlot.Set(name, value);
    }

    public static object GetSettings(string name) {
        return SaveSystem.settingsSlot.Get(name);
    }

    public static SaveSlot GetCurrentSaveSlot() {
        if (currentSlotId >= 0 && currentSlotId < saveSlots.Count) {
            return saveSlots[currentSlotId];
        } else {
            return null;
        }
    }

    public static bool HasAvailableSaveSlots() {
        return saveSlots.Count > 0;
    }

    public static List<SaveSlot> GetSaveSlots() {
        return saveSlots;
    }

    public static int GetMinSpent() {
        // Rounds to the nearest minute since the clock start. Before any slot is loaded that start
        // is 0, so the count runs from application start.
        return Mathf.RoundToInt((Time.realtimeSinceStartup - currentSlotLoadSecondsTime) / 60f);
    }
}
