/*
 * Holds one picked-up bonus until a checkpoint confirms it or a respawn releases it, and keeps a
 * list of taken memorials plus the farthest zone reached and a finished flag drawn from the save
 * slots. OnEnable binds its handlers to GameEventManager events, so a pending bonus moves from
 * OnBonusTaken to either ValidateCheckpoint or Respawn through those events. UpdateMenuData
 * rebuilds the menu-related data whenever files load or the menu state changes, then raises
 * BonusManagerUpdated so readers can refresh.
 */
using System.Collections.Generic;
using UnityEngine;

public class BonusManager : MonoBehaviour {

    public static BonusManager script;

    private List<MemorialData> memorialDatas = new List<MemorialData>();
    /// <summary>
    /// Null when no bonus is pending; at most one bonus can be held at a time.
    /// </summary>
    private Bonus bonusToValidate;
    private ScenePty.Zone farestZone;
    private bool gameIsFinished;

    private void Awake() {
        script = this;
        bonusToValidate = null;

        // Récupère les data présentes dans la save en cours
        if (SaveSystem.GetCurrentSaveSlot() != null) {
            // Only the current slot's memorials are used here; with no current slot the list stays
            // empty until UpdateMenuData runs.
            memorialDatas = SaveSystem.GetCurrentSaveSlot().GetMemorialDatas();
        }
    }

    private void OnEnable() {
        GameEventManager.OnBonusTaken += OnBonusTaken;
        GameEventManager.OnRespawning += Respawn;
        GameEventManager.OnValidateCheckpoint += ValidateCheckpoint;

        GameEventManager.OnFilesLoaded += UpdateMenuData;
        GameEventManager.OnMenuStateChanged += UpdateMenuData;
    }

    private void OnDisable() {
        GameEventManager.OnBonusTaken -= OnBonusTaken;
        GameEventManager.OnRespawning -= Respawn;
        GameEventManager.OnValidateCheckpoint -= ValidateCheckpoint;

        GameEventManager.OnFilesLoaded -= UpdateMenuData;
        GameEventManager.OnMenuStateChanged -= UpdateMenuData;
    }

    private void UpdateMenuData() {
        // Mise à jour des datas des memorials
        memorialDatas = new List<MemorialData>();
        for (int i = 0; i < SaveSystem.GetSaveSlots().Count; i++) {
            // En jeu, seulement ceux de la partie en cours
            if (!GameManager.script.InMainMenu() && SaveSystem.GetSaveSlots()[i] != SaveSystem.GetCurrentSaveSlot()) continue;
            for (int j = 0; j < SaveSystem.GetSaveSlots()[i].GetMemorialDatas().Count; j++) {
                // The linear scan with IsEqual keeps each memorial once even when several slots
                // hold the same one.
                bool exist = false;
                for (int k = 0; k < memorialDatas.Count; k++) {
                    if (memorialDatas[k].IsEqual(SaveSystem.GetSaveSlots()[i].GetMemorialDatas()[j])) {
                        exist = true; break;
                    }
                }
                if (!exist) {
                    memorialDatas.Add(SaveSystem.GetSaveSlots()[i].GetMemorialDatas()[j]);
                }
            }
        }

        // Mise à jour de la zone la plus loin atteinte
        farestZone = ScenePty.Zone.NONE;
        // Starts at NONE and keeps the highest zoneId over every slot, current or not; for slots
        // with zoneId 2 and 5 the result is the zone whose value is 5, and with no slots it stays
        // NONE.
        for (int i = 0; i < SaveSystem.GetSaveSlots().Count; i++) {
            if ((int)farestZone < SaveSystem.GetSaveSlots()[i].zoneId) {
                farestZone = (ScenePty.Zone)SaveSystem.GetSaveSlots()[i].zoneId;
            }
        }

        // Mise à jour du statut de finition du jeu
        gameIsFinished = false;
        // True as soon as any slot reports the game finished; false when there are no slots.
        for (int i = 0; i < SaveSystem.GetSaveSlots().Count; i++) {
            if (SaveSystem.GetSaveSlots()[i].GetGameFinished()) {
                gameIsFinished = true; break;
            }
        }

        GameEventManager.CallBonusManagerUpdated();
    }

    public bool OnBonusTaken(Bonus bonus) {
        // A second pickup while one is pending is refused and returns false, so the caller must
        // not treat that bonus as taken.
        if (bonusToValidate == null) {
            bonusToValidate = bonus;
            GameEventManager.CallBonusTakenConfirmed(bonusToValidate);
            GameEventManager.CallPlayAudio("bonusTaken", Vector3.zero);
            return true;
        } else {
            return false;
        }
    }

    public void Respawn(Vector3 pos) {
        // Respawning before a checkpoint hands the pending bonus back through ReleaseBonus; the
        // position argument is not used.
        if (bonusToValidate != null) {
            GameEventManager.CallReleaseBonus(bonusToValidate);
            bonusToValidate = null;
        }
    }

    public void ValidateCheckpoint(bool newCheckpoint) {
        // The newCheckpoint flag is ignored: any checkpoint validation commits the pending bonus
        // and frees the slot for the next pickup.
        if (bonusToValidate != null) {
            GameEventManager.CallValidateBonus(bonusToValidate);
            GameEventManager.CallPlayAudio("bonusValidate", Vector3.zero);
            bonusToValidate = null;
        }
    }

    public List<MemorialData> GetMemorialDatas() {
        // Returns the field itself, so entries added by SetMemorialTaken show up for every holder
        // until UpdateMenuData assigns a new list.
        return memorialDatas;
    }

    public int GetNbMemorials(ScenePty.Zone zone) {
        int cpt = 0;
        for (int i = 0; i < memorialDatas.Count; i++) {
            if (memorialDatas[i].zone.Equals(zone)) {
                cpt++;
            }
        }
        return cpt;
    }
    
    public bool IsMemorialTaken(Vector3 position, ScenePty.Zone zone) {
        for (int i = 0; i < memorialDatas.Count; i++) {
            if (zone.Equals(memorialDatas[i].zone)) {
                // A memorial matches when it is in the same zone and each axis differs by less
                // than 10 units, a box test rather than a distance; with a stored x of 100, a
                // query x of 109 matches and 110 does not.
                if (Mathf.Abs(position.x - memorialDatas[i].id_X) < 10 &&
                    Mathf.Abs(position.y - memorialDatas[i].id_Y) < 10 &&
                    Mathf.Abs(position.z - memorialDatas[i].id_Z) < 10) {
                    return true;
                }
            }
        }
        return false;
    }

    public void SetMemorialTaken(Vector3 position, ScenePty.Zone zone) {
        // Nothing checks IsMemorialTaken first, so calling this twice for one spot stores two
        // entries and GetNbMemorials counts both.
        memorialDatas.Add(new MemorialData(position, zone));
    }

    public bool GetGameFinished() {
        return gameIsFinished;
    }

    public ScenePty.Zone GetFarestZone() {
        return farestZone;
    }
}
