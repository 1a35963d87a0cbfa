/*
 * Shows this object's Image and direct children only while the main menu is in the target state.
 * It re-checks on every menu-state event while enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuDisplayCondition : MonoBehaviour
{
    public MainMenu.State stateTarget;

    void Start()
    {
        ChangeState();
    }
    void OnEnable()
    {
        GameEventManager.OnMenuStateChanged += ChangeState;
        ChangeState();
    }
    void OnDisable()
    {
        GameEventManager.OnMenuStateChanged -= ChangeState;
    }

    void ChangeState()
    {
        // The object itself stays active, and only its Image and children toggle, so it keeps
        // receiving state events.
        bool active = (stateTarget == MainMenu.script.GetState());
        if(GetComponent<Image>() != null)
            GetComponent<Image>().enabled = active;
        foreach (Transform o in transform)
        {
            o.gameObject.SetActive(active);
        }
    }
}
