/*
 * Drives a two-view load menu: a list of save-slot buttons and a detail window for one chosen
 * slot. Enabling the component returns it to the list view. GameEventManager events either refresh
 * the display or switch the view with a chosen save id, and SaveSlotButton raises the switch.
 * SetState toggles the two windows and then rebuilds their content. Dates are formatted in the
 * language system's culture, or en-US when there is no language system.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using System.Globalization;

public class LoadSystem : MonoBehaviour
{
    public enum State { SELECTION, SELECTED }
    /// <summary>
    /// Static instance set in Awake; a later LoadSystem that wakes overwrites it. SaveSlotButton
    /// reads the current state through it.
    /// </summary>
    public static LoadSystem script;
    private State state;

    /// <summary>
    /// Hidden template: clones go under its parent, so that parent is the list container, and the
    /// template itself is skipped when the list is cleared.
    /// </summary>
    public GameObject LoadButtonTemplate;
    public GameObject selectionWindow;
    public GameObject selectedWindow;
    /// <summary>
    /// Indexed by zoneId - 1, so zone 1 uses element 0.
    /// </summary>
    public Sprite[] previewImgPrefabs;

    /// <summary>
    /// Read only in SELECTED state; written by OnLoadSystemState.
    /// </summary>
    private int selectedSaveId;

    void Awake()
    {
        script = this;
    }

    void OnEnable()
    {
        SetState(State.SELECTION);
        UpdateDisplay();

        // Subscriptions are removed in OnDisable, so a hidden menu ignores these events.
        GameEventManager.OnUpdateSaveSlotDisplay += UpdateDisplay;
        GameEventManager.OnLoadSystemState += OnLoadSystemState;
    }
    void OnDisable()
    {
        GameEventManager.OnUpdateSaveSlotDisplay -= UpdateDisplay;
        GameEventManager.OnLoadSystemState -= OnLoadSystemState;
    }

    private void SetState(State state)
    {
        this.state = state;
        switch (state)
        {
            case State.SELECTION:
                selectionWindow.SetActive(true);
                selectedWindow.SetActive(false);
                break;

            case State.SELECTED:
                selectionWindow.SetActive(false);
                selectedWindow.SetActive(true);
                break;
        }

        UpdateDisplay();
    }

    private void UpdateDisplay()
    {
        Transform loadButtonParent = LoadButtonTemplate.transform.parent;
        CultureInfo cultureInfo = new CultureInfo("en-US");
        if (LangSystem.script != null)
            cultureInfo = new CultureInfo(LangSystem.script.Get("developer.cultureInfo").Split(null)[0]);

        switch (state)
        {
            case State.SELECTION:
                LoadButtonTemplate.SetActive(false);
                // Removes every earlier clone and keeps only the template child.
                for (int i = loadButtonParent.childCount - 1; i >= 0; i--)
                {
                    if (loadButtonParent.GetChild(i) != LoadButtonTemplate.transform)
                    {
                        Destroy(loadButtonParent.GetChild(i).gameObject);
                    }
                }
                // Walks from the last slot to the first, and SetParent appends each clone as the
                // last child, so the highest slot index is listed first. Finished games get no
                // button.
                for (int i = SaveSystem.GetSaveSlots().Count - 1; i >= 0; i--)
                {
                    if (SaveSystem.GetSaveSlots()[i].GetGameFinished())
                        continue;
                    GameObject loadButton = Instantiate(LoadButtonTemplate);
                    loadButton.transform.SetParent(LoadButtonTemplate.transform.parent);
                    loadButton.SetActive(true);
                    // i is the index into the full slot list, so skipped finished slots do not
                    // shift the ids the buttons carry.
                    SetSlot(loadButton, i, cultureInfo);
                }
                break;

            case State.SELECTED:
                SetSlot(selectedWindow, selectedSaveId, cultureInfo);
                break;
        }
    }


    /// <summary>
    /// Stores the id before SetState so that the SELECTED refresh reads the new slot.
    /// </summary>
    private void OnLoadSystemState(int saveId, State newState)
    {
        selectedSaveId = saveId;
        SetState(newState);
    }

    /// <summary>
    /// Fills whichever of SaveSlotButton or LoadSelectedWindow the object carries. A slot with
    /// zoneId 0 or less is left untouched. With zoneId 3, the preview is previewImgPrefabs[2] and
    /// the zone is ScenePty.Zone value 3.
    /// </summary>
    private void SetSlot(GameObject button, int slotId, CultureInfo cultureInfo)
    {
        if (SaveSystem.GetSaveSlots()[slotId].zoneId > 0)
        {
            Sprite previewSprite = previewImgPrefabs[SaveSystem.GetSaveSlots()[slotId].zoneId - 1];
            if (button.GetComponent<SaveSlotButton>() != null)
            {
                button.GetComponent<SaveSlotButton>().Init(slotId, SaveSystem.GetSaveSlots()[slotId].dateTime.ToString(cultureInfo), previewSprite, (ScenePty.Zone)SaveSystem.GetSaveSlots()[slotId].zoneId);
            }
            if (button.GetComponent<LoadSelectedWindow>() != null)
            {
                button.GetComponent<LoadSelectedWindow>().Init(slotId, SaveSystem.GetSaveSlots()[slotId].dateTime.ToString(cultureInfo), previewSprite, (ScenePty.Zone)SaveSystem.GetSaveSlots()[slotId].zoneId);
            }
        }
    }

    public State GetState()
    {
        return state;
    }

    public int GetSelectedSaveId()
    {
        return selectedSaveId;
    }
}
