/*
 * Shows or hides each MenuButton child. The choice depends on whether the game is at the main
 * menu, whether save slots are available and whether a cinematic is playing. It runs on start and
 * on every enable, so visibility matches the situation when the menu opens.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuButtonHandler : MonoBehaviour
{
    void Start()
    {
        UpdateButtons();
    }
    void OnEnable()
    {
        UpdateButtons();
    }

    void UpdateButtons()
    {
        // Without a GameManager instance, the children keep their current active flags.
        if (GameManager.script == null)
            return;

        // Only direct children are visited. Children without a MenuButton, and target states not
        // listed below, keep their active flag.
        foreach (Transform child in transform)
        {
            if (child.GetComponent<MenuButton>() != null)
            {
                switch (child.GetComponent<MenuButton>().stateTarget)
                {
                    case MainMenu.State.NEW_GAME:
                        child.gameObject.SetActive(GameManager.script.InMainMenu());
                        break;

                    case MainMenu.State.RESUME:
                        // In game, Resume always shows; at the main menu it shows only when a save
                        // slot can be resumed.
                        if (!GameManager.script.InMainMenu())
                        {
                            child.gameObject.SetActive(true);
                        }
                        else
                        {
                            child.gameObject.SetActive(SaveSystem.HasAvailableSaveSlots());
                        }
                        break;

                    case MainMenu.State.LOAD:
                        child.gameObject.SetActive(GameManager.script.InMainMenu() && SaveSystem.HasAvailableSaveSlots());

                        break;

                    case MainMenu.State.QUIT:
                        child.gameObject.SetActive(GameManager.script.InMainMenu());
                        break;

                    case MainMenu.State.INGAME_QUIT:
                        child.gameObject.SetActive(!GameManager.script.InMainMenu());
                        break;
                    case MainMenu.State.RESPAWN:
                        // In game, exactly one of Respawn and Skip Cinematics is shown, depending
                        // on whether a cinematic is playing.
                        child.gameObject.SetActive(!GameManager.script.InMainMenu() && !CinematicsManager.IS_PLAYING);
                        break;
                    case MainMenu.State.SKIP_CINEMATICS:
                        child.gameObject.SetActive(!GameManager.script.InMainMenu() && CinematicsManager.IS_PLAYING);
                        break;
                }
            }
        }
    }
}
