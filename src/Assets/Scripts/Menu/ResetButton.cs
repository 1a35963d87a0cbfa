/*
 * On click, raises the reset-menu event and then plays the click sound.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResetButton : MonoBehaviour
{
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(TaskOnClick);
    }

    void TaskOnClick()
    {
        GameEventManager.CallResetMenu();
        GameEventManager.CallPlayAudio("click", Vector3.zero);
    }
}
