/*
 * Shows or hides the player's hand objects according to the current in-game state, reapplying the
 * choice at start and on every state update event.
 */
using UnityEngine;

public class PlayerStateParamsHandler : MonoBehaviour
{
    public Transform headTransform;
    public GameObject[] handObjs;
    public PlayerStateParams[] playerStateParams;

    void Start()
    {
        StateUpdate();
    }

    void OnEnable()
    {
        GameEventManager.OnIngameStateUpdate += StateUpdate;
    }

    void OnDisable()
    {
        GameEventManager.OnIngameStateUpdate -= StateUpdate;
    }

    void StateUpdate()
    {
        // The first entry whose state list contains the current state decides; when no entry
        // matches, the hands are shown.
        for (int a = 0; a < playerStateParams.Length; a++)
        {
            for (int b = 0; b < playerStateParams[a].states.Length; b++)
            {
                if (playerStateParams[a].states[b] == IngameStateManager.script.GetStateName())
                {
                    SetPlayerStateParams(playerStateParams[a]);
                    return;
                }
            }
        }

        SetDisplayHands(true);
    }

    void SetPlayerStateParams(PlayerStateParams playerParams)
    {
        SetDisplayHands(playerParams.handActive);
    }

    /// <summary>
    /// All hand objects are switched together, so they are always either all shown or all hidden.
    /// </summary>
    public void SetDisplayHands(bool visible)
    {
        for (int a = 0; a < handObjs.Length; a++)
        {
            handObjs[a].SetActive(visible);
        }
    }
}

/// <summary>
/// Pairs a set of in-game states with whether the hands are visible during them; serializable so
/// lists can be filled in the inspector.
/// </summary>
[System.Serializable]
public class PlayerStateParams
{
    public IngameState.State[] states;
    public bool handActive;
}
