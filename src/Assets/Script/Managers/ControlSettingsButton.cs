/*
 * Drives one entry of the controls menu, chosen by type: a rebind button, a mouse or joystick
 * sensitivity slider, or the invert-Y toggle. The settings live in static fields shared by every
 * instance; Awake loads them from SaveSystem and each change saves them. A rebind button finds its
 * current binding in UpdateButtonKey and records its ids, then blinks on click while
 * ControlSettings listens. The UpdateUI event raised after a mapping or timeout calls
 * UpdateButtonKey again, which stops the blink and shows the new key.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Rewired;
using TMPro;

public class ControlSettingsButton : MonoBehaviour {

    public enum Type { BUTTON, MOUSE_SENSITIVITY, INVERT_Y_AXIS, JOYSTICK_SENSITIVITY };
    public static float MOUSE_SENSITIVITY = 1f;
    public static float JOYSTICK_SENSITIVITY = 1f;
    public static bool INVERT_Y = false;

    public Type type = Type.BUTTON;

    [Header("Button Params")]
    public string actionName;
    public bool isAxis;
    public string axisDescriptiveName;

    /// <summary>
    /// Identify the binding this button replaces, filled in by UpdateInfo; they keep their previous
    /// values (0 at first) when no binding is found.
    /// </summary>
    int actionId;
    int controllerMapId;
    int actionElementId;
    AxisRange axisRange;

    private void Awake() {
        if(type == Type.MOUSE_SENSITIVITY ||
            type == Type.JOYSTICK_SENSITIVITY) {
            // Settings are stored under the type's name, such as "MOUSE_SENSITIVITY", and the cast
            // expects the stored value to be a boxed float.
            object saved = SaveSystem.GetSettings(type.ToString());
            if(saved != null) {
                if (type == Type.MOUSE_SENSITIVITY)
                    MOUSE_SENSITIVITY = (float)saved;
                if (type == Type.JOYSTICK_SENSITIVITY)
                    JOYSTICK_SENSITIVITY = (float)saved;

                GetComponent<Slider>().value = (float)saved;
            }
        }
        else if (type == Type.INVERT_Y_AXIS) {
            object saved = SaveSystem.GetSettings(type.ToString());
            if (saved != null) {
                // Only the static is restored here; Start writes the label through
                // UpdateButtonKey.
                INVERT_Y = (bool)saved;
            }
        }
    }

    private void Start() {
        // Runs before the listeners are added, so setting a slider value here does not trigger
        // TaskOnClick.
        UpdateButtonKey();

        switch (type) {
            case Type.BUTTON:
                GetComponent<Button>().onClick.AddListener(TaskOnClick);
                break;

            case Type.INVERT_Y_AXIS:
                GetComponent<Button>().onClick.AddListener(TaskOnClick);
                break;

            case Type.MOUSE_SENSITIVITY:
                GetComponent<Slider>().onValueChanged.AddListener(delegate { TaskOnClick(); });
                break;

            case Type.JOYSTICK_SENSITIVITY:
                GetComponent<Slider>().onValueChanged.AddListener(delegate { TaskOnClick(); });
                break;
        }
    }

    void TaskOnClick() {
        GameEventManager.CallPlayAudio("click", Vector3.zero);
        switch(type) {
            case Type.BUTTON:
                // The blink runs until UpdateButtonKey stops all coroutines, which happens once
                // the remap ends in a mapping or a timeout.
                StartCoroutine(BlinkEffect());
                ControlSettings.script.ChangeControl(actionId, controllerMapId, actionElementId, axisRange);
                break;

            case Type.INVERT_Y_AXIS:
                // Flips the setting, relabels it from the language table and saves it at once.
                INVERT_Y = !INVERT_Y;
                transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = INVERT_Y ? LangSystem.script.Get("menu.controls.invertY.on") : LangSystem.script.Get("menu.controls.invertY.off");
                SaveSystem.SetSettings(type.ToString(), INVERT_Y);
                break;

            case Type.MOUSE_SENSITIVITY:
                MOUSE_SENSITIVITY = GetComponent<Slider>().value;
                SaveSystem.SetSettings(type.ToString(), MOUSE_SENSITIVITY);
                break;

            case Type.JOYSTICK_SENSITIVITY:
                JOYSTICK_SENSITIVITY = GetComponent<Slider>().value;
                SaveSystem.SetSettings(type.ToString(), JOYSTICK_SENSITIVITY);
                break;
        }
    }

    private void OnEnable() {
        GameEventManager.OnUpdateUI += UpdateButtonKey;
        GameEventManager.OnResetMenu += ResetMenu;
    }

    private void OnDisable() {
        GameEventManager.OnUpdateUI -= UpdateButtonKey;
        GameEventManager.OnResetMenu -= ResetMenu;
    }

    public void ResetMenu() {
        // Only the sensitivities go back to 1. UpdateButtonKey then moves the sliders, and a
        // slider whose value changes fires onValueChanged, which saves the new value through
        // TaskOnClick.
        MOUSE_SENSITIVITY = 1f;
        JOYSTICK_SENSITIVITY = 1f;
        UpdateButtonKey();
    }

    public void UpdateButtonKey() {
        // Stops any blink left over from a pending rebind before redrawing.
        StopAllCoroutines();
        switch (type) {
            case Type.BUTTON:
                Rewired.Player player = ReInput.players.GetPlayer(0);
                string txt = string.Empty;
                bool found = false;
                // Same search as ControlSettings.GetName, except it also records the found binding
                // so that a click replaces it. Axis buttons match the pole's descriptive name and
                // store a Positive or Negative range; other buttons take the first keyboard
                // binding with the Full range.
                foreach (ActionElementMap aem in player.controllers.maps.ButtonMapsWithAction(ControllerType.Keyboard, actionName, true)) {
                    if (isAxis) {
                        InputAction action = ReInput.mapping.GetAction(aem.actionId);
                        if (aem.axisContribution == Pole.Positive) {
                            if (action.positiveDescriptiveName == axisDescriptiveName) {
                                txt = aem.keyCode.ToString();
                                UpdateInfo(aem, AxisRange.Positive);
                                found = true;
                                break;
                            }
                        }
                        else if (action.negativeDescriptiveName == axisDescriptiveName) {
                            txt = aem.keyCode.ToString();
                            UpdateInfo(aem, AxisRange.Negative);
                            found = true;
                            break;
                        }
                    }
                    else {
                        txt = aem.keyCode.ToString();
                        UpdateInfo(aem, AxisRange.Full);
                        found = true;
                        break;
                    }
                }

                // With no keyboard match, the first mouse element is used; if there is none
                // either, the label is cleared.
                if (!found) {
                    foreach (ActionElementMap aem in player.controllers.maps.ElementMapsWithAction(ControllerType.Mouse, actionName, true)) {
                        txt = aem.elementIdentifierName.ToString();
                        UpdateInfo(aem, AxisRange.Full);
                        break;
                    }
                }
                SetText(txt);
                break;

            case Type.MOUSE_SENSITIVITY:
                // Setting the value fires onValueChanged when it differs, which saves it through
                // TaskOnClick.
                GetComponent<Slider>().value = MOUSE_SENSITIVITY;
                break;

            case Type.JOYSTICK_SENSITIVITY:
                GetComponent<Slider>().value = JOYSTICK_SENSITIVITY;
                break;

            case Type.INVERT_Y_AXIS:
                transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = INVERT_Y ? LangSystem.script.Get("menu.controls.invertY.on") : LangSystem.script.Get("menu.controls.invertY.off");
                break;
        }
    }

    IEnumerator BlinkEffect() {
        // The label is captured once, so each half-second blink alternates between '_' and the key
        // shown at the time of the click.
        string tmp = GetText();
        while (true) {
            SetText("_");
            yield return new WaitForSeconds(0.5f);
            SetText(tmp);
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// The label on the first child may be either a legacy Text or a TextMeshPro text; the legacy
    /// one is checked first.
    /// </summary>
    private string GetText() {
        if (transform.GetChild(0).GetComponent<Text>() != null) {
            return transform.GetChild(0).GetComponent<Text>().text;
        }
        if (transform.GetChild(0).GetComponent<TextMeshProUGUI>() != null) {
            return transform.GetChild(0).GetComponent<TextMeshProUGUI>().text;
        }
        return string.Empty;
    }

    private void SetText(string text) {
        if (transform.GetChild(0).GetComponent<Text>() != null) {
            transform.GetChild(0).GetComponent<Text>().text = text;
        }
        if (transform.GetChild(0).GetComponent<TextMeshProUGUI>() != null) {
            transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = text;
        }
    }

    private void UpdateInfo(ActionElementMap aem, AxisRange axisRange) {
        this.actionId = aem.actionId;
        this.controllerMapId = aem.controllerMap.id;
        this.actionElementId = aem.id;
        this.axisRange = axisRange;
    }
}
