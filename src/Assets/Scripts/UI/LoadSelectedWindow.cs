/*
 * Detail panel for one save slot. Init fills it and shows the main buttons, Load shows the loading
 * screen and loads the slot, Delete swaps to a yes/no confirmation group, and Cancel sends the
 * load system back to slot selection.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class LoadSelectedWindow : MonoBehaviour
{
    public TextMeshProUGUI descriptionText;
    public Image previewImg;

    public TextMeshProUGUI titleText;

    public Button loadButton;
    public Button deleteButton;
    public Button deleteYesButton;
    public Button deleteNoButton;
    public Button cancelButton;
    public GameObject mainButtonParent;
    public GameObject confirmButtonParent;

    /// <summary>
    /// Slot passed to Init; every action below uses it, so Init must run before the buttons are
    /// used.
    /// </summary>
    int saveSlotId = 0;

    
	// Use this for initialization
	void Start ()
    {
        loadButton.onClick.AddListener(delegate { Load(); });
        deleteButton.onClick.AddListener(delegate { Delete(); });
        deleteYesButton.onClick.AddListener(delegate { DeleteYes(); });
        deleteNoButton.onClick.AddListener(delegate { DeleteNo(); });
        cancelButton.onClick.AddListener(delegate { Cancel(); });
	}

    public void Init(int saveSlotId, string description, Sprite previewSprite, ScenePty.Zone zone)
    {
        this.saveSlotId = saveSlotId;
        
        previewImg.sprite = previewSprite;

        // The title comes from the localization key built from the zone name, "menu.zone."
        // followed by the zone.
        titleText.text = LangSystem.script.Get("menu.zone." + zone.ToString());

        descriptionText.text = description;



        SetButtons(false);
    }

    void Load()
    {
        GameEventManager.CallPlayAudio("click", Vector3.zero);

        GameEventManager.CallShowLoadingUI(true);
        SaveSystem.Load(saveSlotId);
    }

    void Delete()
    {
        GameEventManager.CallPlayAudio("click", Vector3.zero);

        SetButtons(true);
    }

    void DeleteYes()
    {
        GameEventManager.CallPlayAudio("click", Vector3.zero);

        // After removing the slot, the display-refresh event lets listeners redraw the slot list;
        // this window does not change its own buttons here.
        SaveSystem.Remove(saveSlotId);
        GameEventManager.CallUpdateSaveSlotDisplay();
    }

    void DeleteNo()
    {
        GameEventManager.CallPlayAudio("click", Vector3.zero);

        SetButtons(false);
    }

    void Cancel()
    {
        GameEventManager.CallPlayAudio("click", Vector3.zero);

        GameEventManager.CallLoadSystemState(saveSlotId, LoadSystem.State.SELECTION);
    }

    /// <summary>
    /// Exactly one group is shown: the main buttons when confirm is false, the yes/no pair when
    /// true.
    /// </summary>
    void SetButtons(bool confirm = false)
    {
        mainButtonParent.SetActive(!confirm);
        confirmButtonParent.SetActive(confirm);
    }
}
