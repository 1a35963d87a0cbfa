/*
 * One entry in the save-slot list. Init fills the title from the localized zone name, plus the
 * description and preview. A click raises the event that switches LoadSystem to the detail view
 * for this slot.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SaveSlotButton : MonoBehaviour
{
    public TextMeshProUGUI titleText;
    public TextMeshProUGUI descriptionText;
    public Image previewImg;
    private int saveSlotId;

    void Start()
    {
        
    }

    void OnEnable()
    {
        // Clickable only while the load system is in selection state; this is checked on each
        // enable.
        if (LoadSystem.script != null)
            GetComponent<Button>().interactable = (LoadSystem.script.GetState() == LoadSystem.State.SELECTION);
    }

    public void Init(int saveSlotId, string description, Sprite previewSprite, ScenePty.Zone zone)
    {
        this.saveSlotId = saveSlotId;
        descriptionText.text = description;
        previewImg.sprite = previewSprite;
        // The key is built from the enum name, for example "menu.zone.CANYON".
        titleText.text = LangSystem.script.Get("menu.zone." + zone.ToString());

        GetComponent<Button>().onClick.AddListener(CheckSaveFile);
    }

    void CheckSaveFile()
    {
        GameEventManager.CallPlayAudio("click", Vector3.zero);
        GameEventManager.CallLoadSystemState(saveSlotId, LoadSystem.State.SELECTED);
    }
}
