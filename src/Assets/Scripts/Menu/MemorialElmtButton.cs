/*
 * One chapter entry in the memorials menu for a single zone. Refresh runs on start, on enable and
 * on each bonus-manager update. It shows locked or unlocked art, colours the banners by memorial
 * count, and makes the button clickable only when the game is finished and the main menu is
 * active. A click rewrites a finished save slot to start at the chosen zone's entry state and
 * level, then loads that slot.
 */
using UnityEngine;
using UnityEngine.UI;

public class MemorialElmtButton : MonoBehaviour
{
    public ScenePty.Zone zone;
    public GameObject unlockedParent;
    public GameObject lockedParent;
    public Image[] banners;
    public Color bannerColor_OK;
    public Color bannerColor_KO;

    private void Start()
    {
        Refresh();
    }

    private void OnEnable()
    {
        GameEventManager.OnBonusManagerUpdated += Refresh;
        Refresh();
    }
    private void OnDisable()
    {
        GameEventManager.OnBonusManagerUpdated -= Refresh;
    }

    void Refresh()
    {
        if (BonusManager.script != null)
        {
            // Unlocked when the game is finished or the zone is at or before the farthest zone
            // reached, using the enum's underlying order.
            SetUnlocked((BonusManager.script.GetGameFinished()) || (zone <= BonusManager.script.GetFarestZone()));
        }
        else
        {
            SetUnlocked(false);
        }

        if (BonusManager.script != null)
        {
            for (int i = 0; i < banners.Length; i++)
            {
                // Banners fill from the left: with 2 memorials and 4 banners, indices 0 and 1 get
                // the OK colour and 2 and 3 get the KO colour.
                banners[i].color = ((i < BonusManager.script.GetNbMemorials(zone)) ? bannerColor_OK : bannerColor_KO);
            }
        }
        // Stays non-interactable when there is no BonusManager.
        GetComponent<Button>().interactable = false;
        if (BonusManager.script != null)
        {
            GetComponent<Button>().interactable = BonusManager.script.GetGameFinished() && GameManager.script.InMainMenu();
        }
        // Removing before adding keeps a single LoadChapter listener from this script across
        // repeated refreshes.
        GetComponent<Button>().onClick.RemoveListener(LoadChapter);
        GetComponent<Button>().onClick.AddListener(LoadChapter);
    }

    void LoadChapter()
    {
        int saveId = -1;
        // The loop runs from last to first without breaking, so saveId ends at the lowest index of
        // a finished slot. It stays -1 when no slot is finished, and the method then returns.
        for (int i = SaveSystem.GetSaveSlots().Count - 1; i >= 0; i--)
        {
            if (SaveSystem.GetSaveSlots()[i].gameFinished)
            {
                saveId = i;
            }
        }

        if (saveId < 0)
            return;


        // These defaults also apply to any zone not listed in the switch.
        IngameState.State stateToLoad = IngameState.State.SECRET_PATH_START;
        ScenePty.Name levelIdToLoad = ScenePty.Name.SECRET_PATH;
        switch (zone)
        {
            case ScenePty.Zone.SECRET_PATH:
                stateToLoad = IngameState.State.SECRET_PATH_START;
                levelIdToLoad = ScenePty.Name.SECRET_PATH;
                break;
            case ScenePty.Zone.CANYON:
                stateToLoad = IngameState.State.DIA_GRAPPLE_3;
                levelIdToLoad = ScenePty.Name.CANYON_PART_1;
                break;
            case ScenePty.Zone.TRAIN:
                stateToLoad = IngameState.State.DIA_HOVER;
                levelIdToLoad = ScenePty.Name.TRAIN_PART_1;
                break;
            case ScenePty.Zone.RIVER:
                stateToLoad = IngameState.State.DIA_RIVER_DOOR;
                levelIdToLoad = ScenePty.Name.RIVER_PART_1;
                break;
            case ScenePty.Zone.HEART:
                stateToLoad = IngameState.State.HEART_INSIDE;
                levelIdToLoad = ScenePty.Name.HEART_PART_1;
                break;
        }
        
        // The slot's stored progress is overwritten in memory. Fall count, timer and checkpoint
        // flag are reset so the chapter starts fresh.
        SaveSystem.GetSaveSlots()[saveId].stateId = (int)stateToLoad;
        SaveSystem.GetSaveSlots()[saveId].levelId = (int)levelIdToLoad;
        SaveSystem.GetSaveSlots()[saveId].lastZoneFallCount = 0;
        SaveSystem.GetSaveSlots()[saveId].lastZoneTimerSec = 0;
        SaveSystem.GetSaveSlots()[saveId].checkpointOk = false;

        GameEventManager.CallPlayAudio("click", Vector3.zero);
        GameEventManager.CallShowLoadingUI(true);
        SaveSystem.Load(saveId);
    }

    void SetUnlocked(bool unlocked)
    {
        unlockedParent.SetActive(unlocked);
        lockedParent.SetActive(!unlocked);
    }
}
