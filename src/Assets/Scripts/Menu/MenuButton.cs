/*
 * On click, plays the click sound, switches the main menu to the configured target state, and then
 * saves settings if the flag is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuButton : MonoBehaviour
{
    public MainMenu.State stateTarget;

    public bool saveSettingsOnClick = false;
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(TaskOnClick);
    }

    void TaskOnClick()
    {
        GameEventManager.CallPlayAudio("click", Vector3.zero);
        MainMenu.script.SetState(stateTarget);
        if(saveSettingsOnClick)
            SaveSystem.SaveSettings();
    }
}
