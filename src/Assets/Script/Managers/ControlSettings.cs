/*
 * Handles keyboard and mouse rebinding for player 0 through Rewired's InputMapper, reached through
 * the static script instance. A ControlSettingsButton calls ChangeControl and the mapper waits for
 * the next input. A mapping or a timeout then raises UpdateUI so the buttons redraw their labels.
 * Only a successful mapping or a reset is saved to PlayerPrefs. GetName gives the label for an
 * action's current binding.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;

public class ControlSettings : MonoBehaviour {

    /// <summary>
    /// The first instance to wake becomes the shared one; later instances leave it unchanged.
    /// </summary>
    public static ControlSettings script;
    public Rewired.Data.UserDataStore_PlayerPrefs userDataStore_PlayerPrefs;
    public GameObject keyboardPart;
    public GameObject controllerPart;
    private InputMapper inputMapper; // gets elements that are input
    private ControlSettingsButton currentButton;

    private bool isUsingKeyboard;
    
    private void Awake() {
        if (script == null) {
            script = this;
        }
        inputMapper = new InputMapper();
        // Listening gives up after 5 s, and mouse movement is never taken as a binding. A modifier
        // key alone may be bound but key combinations may not. A key already used elsewhere is
        // added alongside the existing binding instead of replacing it.
        inputMapper.options.timeout = 5f;
        inputMapper.options.ignoreMouseXAxis = true;
        inputMapper.options.ignoreMouseYAxis = true;
        inputMapper.options.allowKeyboardModifierKeyAsPrimary = true;
        inputMapper.options.allowKeyboardKeysWithModifiers = false;
        inputMapper.InputMappedEvent += OnInputMapped;
        inputMapper.TimedOutEvent += OnTimeoutEvent;
        inputMapper.options.defaultActionWhenConflictFound = InputMapper.ConflictResponse.Add;
    }

    private void OnEnable() {
        GameEventManager.OnResetMenu += ResetMenu;
    }

    private void OnDisable() {
        GameEventManager.OnResetMenu -= ResetMenu;
    }

    void Update () {
        // Shows either the keyboard panel or the controller panel each frame, depending on the
        // current input device.
        keyboardPart.SetActive(EventSystemControls.IsUsingKeyboard());
        controllerPart.SetActive(!EventSystemControls.IsUsingKeyboard());
    }

    void ResetMenu() {
        Rewired.Player player = ReInput.players.GetPlayer(0); // get the Player
        player.controllers.maps.LoadDefaultMaps(ControllerType.Keyboard);
        player.controllers.maps.LoadDefaultMaps(ControllerType.Mouse);
        GameEventManager.CallUpdateUI();
        userDataStore_PlayerPrefs.Save();
    }
    
    public void ChangeControl(int actionId, int controllerMapId, int actionElementId, AxisRange axisRange) {
        // Cancels any listen already in progress so that only one remap is pending.
        inputMapper.Stop(); // stop listening
        Rewired.ControllerMap map = ReInput.players.GetPlayer(0).controllers.maps.GetMap(controllerMapId);

        // The element at actionElementId in that map is replaced by whatever input comes next, for
        // the given action range.
        inputMapper.Start(
            new InputMapper.Context() {
                actionId = actionId,
                controllerMap = map,
                actionRange = axisRange,
                actionElementMapToReplace = map.GetElementMap(actionElementId)
            }
        );
    }

    private void OnInputMapped(InputMapper.InputMappedEventData data) {
        GameEventManager.CallUpdateUI();
        userDataStore_PlayerPrefs.Save();
    }

    private void OnTimeoutEvent(InputMapper.EventData data) {
        GameEventManager.CallUpdateUI();
    }

    /// <summary>
    /// Returns the first keyboard binding of the action; for an axis, it takes the one whose pole's
    /// descriptive name matches axisDescriptiveName. It falls back to the first mouse element, and
    /// returns an empty string if nothing is bound.
    /// </summary>
    public static string GetName(string actionName, bool isAxis = false, string axisDescriptiveName = null) {
        Rewired.Player player = ReInput.players.GetPlayer(0);
        IEnumerable<ActionElementMap> aems = player.controllers.maps.ButtonMapsWithAction(ControllerType.Keyboard, actionName, true);

        foreach (ActionElementMap aem in aems) {
            if (isAxis) {
                InputAction action = ReInput.mapping.GetAction(aem.actionId);
                if (aem.axisContribution == Pole.Positive) {
                    if (action.positiveDescriptiveName == axisDescriptiveName)
                        return aem.keyCode.ToString();
                }
                else if (action.negativeDescriptiveName == axisDescriptiveName) {
                    return aem.keyCode.ToString();
                }
            }
            else {
                return aem.keyCode.ToString();
            }
        }

        aems = player.controllers.maps.ElementMapsWithAction(ControllerType.Mouse, actionName, true);

        foreach (ActionElementMap aem in aems) {
            return aem.elementIdentifierName.ToString();
        }

        return string.Empty;
    }

}
