/*
 * Drives one interactable object. While unused, each Tick shows a prompt for the last used input
 * device; when interact is true, it runs the effect for its type, can change the game state and
 * play a dialog or cinematic, then locks itself. The trigger flag is the lock. Init clears it on
 * start and on every respawn, except that an animation interaction whose target state is already
 * active comes back switched on. Electric panel and counterweight types light their lamp half a
 * second after use.
 */
using UnityEngine;
using Rewired;

public class Interaction : MonoBehaviour
{
    public enum Type
    {
        TAKE,
        PLAY_ANIM,
        COUNTERWEIGHT,
        MINOS_DESTRUCTION,
        ELECTRIC_PANEL,
    }

    public Type type;

    public bool hasIngameStateCondition;
    public IngameState.State ingameStateCondition;

    public bool changeIngameState;
    public IngameState.State newIngameState;

    public bool launchBackDialog;
    public bool launchCinematic;

    public string clipName;

    public MeshRenderer lampMeshRenderer;
    public GameObject lampLight;
    public ParticleSystem particleSystem;

    bool trigger;
    Color lampInitColor;

    bool useGamepad;

    void Start()
    {
        // Init runs first, so the lamp is only blacked out when the interaction was not restored
        // as used.
        Init(Vector3.zero);
        if (lampMeshRenderer != null)
        {
            // The authored emission colour is kept so ElectricPanelEffects can restore it after it
            // is set to black.
            lampInitColor = lampMeshRenderer.material.GetColor("_EmissionColor");
            if (!trigger)
                lampMeshRenderer.material.SetColor("_EmissionColor", Color.black);
        }
        if (lampLight != null && !trigger)
            lampLight.SetActive(false);
    }

    private void OnEnable()
    {
        // A respawn resets the interaction, so a used object can be used again unless Init
        // restores it as done.
        GameEventManager.OnRespawning += Init;
    }

    private void OnDisable()
    {
        GameEventManager.OnRespawning -= Init;
    }

    void Init(Vector3 playerNewPos)
    {
        trigger = false;
        // If the game is already in the state this animation would set, it is shown as done
        // instead of offered again.
        if (type == Type.PLAY_ANIM && changeIngameState && IngameStateManager.script.GetStateName() == newIngameState)
        {
            trigger = true;
            SetAnim();
        }
    }

    // Triggered when player inside trigger
    public void Tick(bool interact)
    {
        if (!trigger)
        {
            // No prompt is shown while the required game state is inactive or while HeartBeat
            // audio is playing.
            if (hasIngameStateCondition && IngameStateManager.script.GetStateName() != ingameStateCondition)
                return;

            if (HeartBeat.CURRENTLY_PLAYING_AUDIO)
                return;
            //handle control choice
            useGamepad = true;
            // Gamepad text is the default; only a keyboard or mouse as player 0's last active
            // controller switches to the text with the ControlSettings name of the Interaction
            // action filled into $var0.
            if (ReInput.players != null && ReInput.players.GetPlayer(0) != null && ReInput.players.GetPlayer(0).controllers.GetLastActiveController() != null)
            {
                switch (ReInput.players.GetPlayer(0).controllers.GetLastActiveController().type)
                {
                    case ControllerType.Keyboard:
                    case ControllerType.Mouse:
                        useGamepad = false;
                        break;
                    default:
                        break;
                }
            }

            switch (type)
            {
                case Type.TAKE:
                    GameEventManager.CallSetDisplayIndication(UI_indication.Type.INFORMATION, useGamepad ? (LangSystem.script.Get("information.take.gamepad")) : (LangSystem.script.Get("information.take", ControlSettings.GetName("Interaction", false))));
                    if (interact)
                    {
                        GameEventManager.CallInteractionTrigger(type);
                        // Deactivating the taken object also runs OnDisable, which drops the
                        // respawn subscription.
                        gameObject.SetActive(false);
                    }
                    break;
                case Type.PLAY_ANIM:
                    GameEventManager.CallSetDisplayIndication(UI_indication.Type.INFORMATION, useGamepad ? (LangSystem.script.Get("information.open.gamepad")) : (LangSystem.script.Get("information.open", ControlSettings.GetName("Interaction", false))));
                    if (interact)
                    {
                        if (GetComponent<Animation>() != null)
                            GetComponent<Animation>().Play();
                        SetAnim();
                    }
                    break;
                case Type.ELECTRIC_PANEL:
                    GameEventManager.CallSetDisplayIndication(UI_indication.Type.INFORMATION, useGamepad ? (LangSystem.script.Get("information.open.gamepad")) : (LangSystem.script.Get("information.open", ControlSettings.GetName("Interaction", false))));
                    if (interact)
                    {
                        SetAnim();
                        // Called by method name, so renaming ElectricPanelEffects silently stops
                        // the delayed effect.
                        Invoke("ElectricPanelEffects", 0.5f);
                    }
                    break;
                case Type.COUNTERWEIGHT:
                    GameEventManager.CallSetDisplayIndication(UI_indication.Type.INFORMATION, useGamepad ? LangSystem.script.Get("information.open.gamepad") : LangSystem.script.Get("information.open", ControlSettings.GetName("Interaction", false)));
                    if (interact)
                    {
                        if (GetComponent<Animation>() != null)
                            GetComponent<Animation>().Play();
                        SetAnim();
                        Invoke("ElectricPanelEffects", 0.5f);

                        GameEventManager.CallInteractionTrigger(type);
                    }
                    break;
                case Type.MINOS_DESTRUCTION:
                    GameEventManager.CallSetDisplayIndication(UI_indication.Type.INFORMATION, useGamepad ? (LangSystem.script.Get("information.destroy.gamepad")) : (LangSystem.script.Get("information.destroy", ControlSettings.GetName("Interaction", false))));
                    if (interact)
                    {
                        // Needs a HeartBeat component on the same object.
                        GetComponent<HeartBeat>().SetDestroyed(true);
                        if (changeIngameState)
                        {
                            GameEventManager.CallSporeGeneration(false);
                        }
                    }
                    break;
                default:
                    break;
            }

            if (interact && changeIngameState)
            {
                IngameStateManager.script.SetState(newIngameState, true);
            }
            // The same clipName feeds both the back dialog and the cinematic.
            if (interact && launchBackDialog)
            {
                DialogTrigger.PlayDialogTrack(clipName, true);
            }
            if (interact && launchCinematic)
            {
                GameEventManager.CallCinematicPlay(clipName);
                DialogTrigger.PlayDialogTrack(clipName, false);
            }
            if (interact)
            {
                // Once set, Tick does nothing until Init clears it again.
                trigger = true;
            }
        }
    }

    void SetAnim()
    {
        if (GetComponent<Animator>() != null)
        {
            GetComponent<Animator>().SetBool("IsOn", true);
        }
    }

    void ElectricPanelEffects()
    {
        // Uses lampMeshRenderer, particleSystem and lampLight directly, so panel and counterweight
        // interactions need all three assigned.
        GameEventManager.CallPlayAudio("electricSpark", Vector3.zero);
        lampMeshRenderer.material.SetColor("_EmissionColor", lampInitColor);
        particleSystem.Play();
        lampLight.SetActive(true);
    }
}
