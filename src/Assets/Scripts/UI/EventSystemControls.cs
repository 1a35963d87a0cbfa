/*
 * Drives menu navigation for a gamepad by keeping its own list of active buttons and sliders and
 * an index into it, while leaving keyboard and mouse to Unity's built-in event system navigation.
 * Each frame Update reads the last active controller through Rewired and sets the cursor lock. In
 * a menu it also rebuilds the list when the selected element goes away, moves the index with
 * GetNextIndex on directional input, acts on select, and places a highlight over the selected
 * element. Other scripts read the selection through GetSelectedObj and the input mode through the
 * static IsUsingKeyboard.
 */
using UnityEngine;
using System.Collections.Generic;
using Rewired;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class EventSystemControls : MonoBehaviour
{
    /// <summary>
    /// Static handle to the instance; Awake overwrites it, so the last instance to wake is the one
    /// other scripts reach.
    /// </summary>
    public static EventSystemControls script = null;

    public GameObject gamepadHighlight;

    /// <summary>
    /// Every Button and Slider object found by the last rebuild, usable or not.
    /// </summary>
    List<GameObject> allInteractions = new List<GameObject>();
    /// <summary>
    /// Buttons that are active in the hierarchy and interactable, followed by active sliders; index
    /// points into this list, and -1 means it is empty.
    /// </summary>
    List<GameObject> activeInteractions = new List<GameObject>();
    int index = 0;
    Player player;
    Controller currentController;
    /// <summary>
    /// Static so that IsUsingKeyboard can answer without an instance; it keeps its last value on
    /// frames where no controller is reported.
    /// </summary>
    static bool usingKeyboard = false;



    void Awake()
    {
        script = this;
    }

    void Start()
    {
        player = ReInput.players.GetPlayer(0);
        UpdateListOfButtons();
    }

    void Update()
    {
        if (usingKeyboard)
        {
            gamepadHighlight.SetActive(false);
        }

        currentController = ReInput.players.GetPlayer(0).controllers.GetLastActiveController();
        if (currentController != null)
        {
            // Mouse counts as keyboard, so any key or mouse input switches to keyboard mode and
            // any other controller type switches to gamepad mode.
            usingKeyboard = currentController.type == ControllerType.Keyboard || currentController.type == ControllerType.Mouse ? true : false;
        }

        // The cursor is free and visible only when keyboard or mouse is used inside a menu; in
        // gameplay or with a gamepad it is locked and hidden.
        if (usingKeyboard && GameManager.script.InMenu())
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        else
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }

        if (!GameManager.script.InMenu())
        {
            return;
        }

        // Unity's own navigation runs only in keyboard mode, so gamepad input moves the selection
        // solely through index and does not also drive the event system.
        GetComponent<EventSystem>().sendNavigationEvents = usingKeyboard;

        // Update list on first start-up and of GameObj is destroyed/hided
        if (index < 0 || activeInteractions[index] == null || !activeInteractions[index].gameObject.activeInHierarchy)
        {
            // Rebuilding resets index to 0, so losing the selected element sends the selection to
            // the first element found.
            UpdateListOfButtons();
        }


        if (index >= 0)
        {
            // Gamepad
            if (!usingKeyboard)
            {
                // Each frame every other button is deselected and the indexed one selected, so the
                // visible selected state follows index even if something else changed it.
                for (int i = 0; i < activeInteractions.Count; i++)
                {
                    if (activeInteractions[i] == null)
                    {
                        continue;
                    }

                    if (i != index)
                    {
                        if (activeInteractions[i].GetComponent<Button>() != null)
                        {
                            activeInteractions[i].GetComponent<Button>().OnDeselect(null);
                        }
                    }
                    else
                    {
                        if (activeInteractions[i].GetComponent<Button>() != null)
                        {
                            activeInteractions[i].GetComponent<Button>().Select();
                            activeInteractions[i].GetComponent<Button>().OnSelect(null);
                        }
                    }

                }
            }


            // Up Down
            if (player.GetButtonDown("Menu Up"))
            {
                // Up and Down move the selection for both buttons and sliders, while Left and
                // Right below are taken by sliders to change their value.
                index = GetNextIndex(Vector2.up);
            }
            if (player.GetButtonDown("Menu Down"))
            {
                index = GetNextIndex(Vector2.down);
            }


            // Check button type
            if (activeInteractions[index].GetComponent<Button>() != null)
            {
                // Left Right
                if (player.GetButtonDown("Menu Right"))
                {
                    index = GetNextIndex(Vector2.right);
                }
                if (player.GetButtonDown("Menu Left"))
                {
                    index = GetNextIndex(Vector2.left);
                }

                // Active
                if (player.GetButtonDown("Menu Select"))
                {
                    activeInteractions[index].GetComponent<Button>().onClick.Invoke();
                }
            }
            else
            {
                // Left Right Slider
                if (player.GetButtonDown("Menu Right"))
                {
                    // Whole-number sliders step by 1, others by 0.1; for example a slider at 0.5
                    // becomes 0.6 on Menu Right.
                    activeInteractions[index].GetComponent<Slider>().value += activeInteractions[index].GetComponent<Slider>().wholeNumbers ? 1f : 0.1f;
                }
                if (player.GetButtonDown("Menu Left"))
                {
                    activeInteractions[index].GetComponent<Slider>().value -= activeInteractions[index].GetComponent<Slider>().wholeNumbers ? 1f : 0.1f;
                }
            }


            // Done
            if (player.GetButtonDown("Menu Done"))
            {
                // Menu Done returns the main menu to its MAIN state whichever element is selected.
                MainMenu.script.SetState(MainMenu.State.MAIN);
            }



            // Gamepad cursor / highlight
            if (!usingKeyboard)
            {
                // The highlight is switched off while it is moved so it is not seen in a
                // half-updated place.
                gamepadHighlight.SetActive(false);
                gamepadHighlight.transform.SetParent(activeInteractions[index].transform.parent);
                // As the next sibling of the selected element it draws right after that element,
                // on top of it, within the same parent.
                gamepadHighlight.transform.SetSiblingIndex(activeInteractions[index].transform.GetSiblingIndex() + 1);
                gamepadHighlight.GetComponent<RectTransform>().position = activeInteractions[index].GetComponent<RectTransform>().position;
                gamepadHighlight.GetComponent<RectTransform>().sizeDelta = activeInteractions[index].GetComponent<RectTransform>().sizeDelta;
                gamepadHighlight.SetActive(true);
            }
        }
    }


    /// <summary>
    /// Rebuilds both lists from every Button and Slider found in the scene; sliders are kept when
    /// active even if not interactable, and index becomes 0 when anything was found or -1
    /// otherwise.
    /// </summary>
    void UpdateListOfButtons()
    {
        activeInteractions.Clear();
        allInteractions.Clear();

        Button[] buttons = GameObject.FindObjectsOfType<Button>();
        for (int i = 0; i < buttons.Length; i++)
        {
            allInteractions.Add(buttons[i].gameObject);
            if (buttons[i].gameObject.activeInHierarchy && buttons[i].interactable)
            {
                activeInteractions.Add(buttons[i].gameObject);
            }
        }

        Slider[] sliders = GameObject.FindObjectsOfType<Slider>();
        for (int i = 0; i < sliders.Length; i++)
        {
            allInteractions.Add(sliders[i].gameObject);
            if (sliders[i].gameObject.activeInHierarchy)
            {
                activeInteractions.Add(sliders[i].gameObject);
            }
        }

        if (activeInteractions.Count > 0)
        {
            index = 0;
        }
        else
        {
            index = -1;
        }
    }


    // Calculate closest screen adjacent button
    int GetNextIndex(Vector2 offset)
    {
        Vector2 currentPos = GetScreenPos(activeInteractions[index]);

        // For a horizontal direction this swaps to the vertical axis, e.g. right (1,0) gives
        // (0,1), so the second dot product reads the vertical offset.
        Vector2 nextOffset = new Vector2(offset.y, offset.x); // Perpendicular offset
        Vector2 currentOffset;
        float currentDist;
        float subDotDist;
        // Large starting score so that any forward candidate replaces it.
        float minScore = 100000000f;
        int returnIndex = index;
        for (int i = 0; i < activeInteractions.Count; i++)
        {
            // Skip current index button
            if (i == index)
            {
                continue;
            }

            // Get offset position of an index
            currentOffset = GetScreenPos(activeInteractions[i]) - currentPos;

            // Calculate distance to particlular direction
            currentDist = Vector2.Dot(currentOffset, offset);

            // Check wether or not, button is valid for up, down
            if (currentDist > 0f)
            {
                // Force up / down
                if (offset.y == 0)
                {
                    // Calculate left or right on vertical (is left/right) vectors
                    subDotDist = Vector2.Dot(currentOffset, nextOffset);
                    if (Mathf.Abs(subDotDist) > 0.5f)
                    {
                        continue;
                    }
                }

                // Calculate score
                float newscore = currentDist;

                if (newscore < minScore)
                {
                    minScore = newscore;
                    returnIndex = i;
                }
            }
        }

        return returnIndex;
    }

    // Get screen position of an interation item
    Vector2 GetScreenPos(GameObject obj)
    {
        // Uses the RectTransform's world position and drops z, so the 0.5 row tolerance is in
        // world units.
        Vector3 worldPos = obj.GetComponent<RectTransform>().position;
        return new Vector2(worldPos.x, worldPos.y);
    }

    // Get current selected object
    public GameObject GetSelectedObj()
    {
        // Returns null when the list is empty or the index is out of range, including the -1
        // state.
        if (activeInteractions == null || index >= activeInteractions.Count || index < 0)
        {
            return null;
        }
        return activeInteractions[index];
    }

    // Check if user is using keyboard to control cursor
    public static bool IsUsingKeyboard()
    {
        return usingKeyboard;
    }
}
