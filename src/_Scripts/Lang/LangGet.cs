/*
 * Fills the Text or TextMeshPro component on this object with the translation for dataRef, on
 * enable and whenever the language update event fires.
 */
using UnityEngine;
using UnityEngine.UI;

public class LangGet : MonoBehaviour
{
    public string dataRef;

    void OnEnable()
    {
        UpdateText();
        GameEventManager.OnLangSystemUpdate += UpdateText;
    }

    void OnDisable()
    {
        GameEventManager.OnLangSystemUpdate -= UpdateText;
    }

    void UpdateText()
    {
        // Skipped while no LangSystem instance is set, leaving the text unchanged until the next
        // update.
        if (LangSystem.script != null)
        {
            if (GetComponent<Text>() != null)
                GetComponent<Text>().text = LangSystem.script.Get(dataRef);
            if (GetComponent<TMPro.TextMeshProUGUI>() != null)
                GetComponent<TMPro.TextMeshProUGUI>().text = LangSystem.script.Get(dataRef);
        }
    }
}
