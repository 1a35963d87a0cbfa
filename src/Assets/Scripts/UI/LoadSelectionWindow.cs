/*
 * Scrolls the save-slot list to follow the gamepad selection, doing nothing in keyboard mode.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadSelectionWindow : MonoBehaviour
{
    public Scrollbar scrollbar;
    public Transform listParent;

	void Start ()
    {
        
	}

    void Update()
    {
        if (EventSystemControls.IsUsingKeyboard())
        {
            return;
        }

        int selectedIndex = 0;
        int activeCount = 0;
        for(int i=0; i<listParent.childCount; i++)
        {
            if(listParent.GetChild(i).gameObject.activeSelf && listParent.GetChild(i).GetComponent<Button>() != null)
            {
                if(listParent.GetChild(i).gameObject == EventSystemControls.script.GetSelectedObj())
                {
                    selectedIndex = activeCount;
                }
                activeCount++;
            }
        }

        // The selection's position among active button children becomes a 0 to 1 ratio; with five
        // entries and the third selected, it is 0.5.
        float ratio = activeCount > 1 ? (float)selectedIndex / (activeCount - 1) : 0f;
        // Inverting the ratio maps the first entry to 1, and the scrollbar eases toward that
        // target at ten times frame time.
        scrollbar.value = Mathf.Lerp(scrollbar.value, 1 - Mathf.Clamp01(ratio), Time.deltaTime * 10f);
    }
}
