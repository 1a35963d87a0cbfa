/*
 * Shows on-screen control hints while the player stands in this trigger. On each frame of the stay
 * it checks through Rewired whether the last active controller of player 0 was a keyboard or a
 * mouse, and if not, or if nothing is known, it assumes a gamepad. If there is no state condition,
 * or the current in-game state equals ingameStateCondition, it sends an INFORMATION indication
 * whose localized text depends on showIndication. Keyboard texts receive the name of the bound
 * action, such as Jump, Run or Fire, as a parameter; gamepad texts use their own keys. GRAPPLE_3
 * and the three ride hints have a single text for both devices, and NONE sends nothing.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Cinemachine;
using TMPro;
using Rewired;

public class CheckpointEffect : MonoBehaviour {

    /// <summary>
    /// Selects which hint to show; NONE matches no case in OnTriggerStay, so the trigger stays
    /// silent.
    /// </summary>
    public enum ShowIndication { NONE, JUMPING, RUNNING, GRAPPLE, GRAPPLE_JUMP, GRAPPLE_3, HOVER, RIDE_CANYON, RIDE_TRAIN, RIDE_RIVER };
    public ShowIndication showIndication;

    //ingame state check
    public bool hasIngameStateCondition;
    public IngameState.State ingameStateCondition;

    //bools
    private bool trigger;
    private bool useGamepad;

    void Start()
    {
        trigger = true;
    }

    void OnTriggerStay(Collider other)
    {
        // Starts from gamepad so that a missing player or an unknown last controller still
        // produces gamepad wording.
        useGamepad = true;
        if (ReInput.players != null && ReInput.players.GetPlayer(0) != null && ReInput.players.GetPlayer(0).controllers.GetLastActiveController() != null)
        {
            switch (ReInput.players.GetPlayer(0).controllers.GetLastActiveController().type)
            {
                // Keyboard and mouse share the keyboard wording; every other controller type keeps
                // useGamepad true.
                case ControllerType.Keyboard:
                case ControllerType.Mouse:
                    useGamepad = false;
                    break;
            }
        }

        if (other.transform.GetComponent<PlayerRigidbodyMove>() != null)
        {
            if (!hasIngameStateCondition || IngameStateManager.script.GetStateName()==ingameStateCondition)
            {
                switch (showIndication)
                {
                    case ShowIndication.JUMPING:
                        // The keyboard text takes the display name of the key bound to Jump, so
                        // the hint follows the player's rebinding.
                        GameEventManager.CallSetDisplayIndication(UI_indication.Type.INFORMATION, (useGamepad ? LangSystem.script.Get("information.jumping.gamepad") : LangSystem.script.Get("information.jumping", ControlSettings.GetName("Jump"))));
                        break;

                    case ShowIndication.RUNNING:
                        GameEventManager.CallSetDisplayIndication(UI_indication.Type.INFORMATION, (useGamepad ? LangSystem.script.Get("information.running.gamepad") : LangSystem.script.Get("information.running", ControlSettings.GetName("Run"))));
                        break;

                    case ShowIndication.GRAPPLE:
                        GameEventManager.CallSetDisplayIndication(UI_indication.Type.INFORMATION, (useGamepad ? LangSystem.script.Get("information.grapple.gamepad") : LangSystem.script.Get("information.grapple", ControlSettings.GetName("Fire"))));
                        break;

                    case ShowIndication.GRAPPLE_JUMP:
                        GameEventManager.CallSetDisplayIndication(UI_indication.Type.INFORMATION, (useGamepad ? LangSystem.script.Get("information.grappleJump.gamepad") : LangSystem.script.Get("information.grappleJump", ControlSettings.GetName("Jump"))));
                        break;

                    // From here on, hints have one localized text whatever the device, so
                    // useGamepad is not consulted.
                    case ShowIndication.GRAPPLE_3:
                        GameEventManager.CallSetDisplayIndication(UI_indication.Type.INFORMATION, LangSystem.script.Get("information.grapple3"));
                        break;

                    case ShowIndication.HOVER:
                        GameEventManager.CallSetDisplayIndication(UI_indication.Type.INFORMATION, (useGamepad ? LangSystem.script.Get("information.hover.gamepad") : LangSystem.script.Get("information.hover", ControlSettings.GetName("Jump"))));
                        break;

                    case ShowIndication.RIDE_CANYON:
                        GameEventManager.CallSetDisplayIndication(UI_indication.Type.INFORMATION, LangSystem.script.Get("information.rideCanyon"));
                        break;

                    case ShowIndication.RIDE_TRAIN:
                        GameEventManager.CallSetDisplayIndication(UI_indication.Type.INFORMATION, LangSystem.script.Get("information.rideTrain"));
                        break;

                    case ShowIndication.RIDE_RIVER:
                        GameEventManager.CallSetDisplayIndication(UI_indication.Type.INFORMATION, LangSystem.script.Get("information.rideRiver"));
                        break;
                }

                trigger = false;
            }
        }
    }

}
