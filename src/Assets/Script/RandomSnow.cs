/*
 * Sets the snow amount of the WeatherImageEffect on the same GameObject from the current in-game
 * state and level. The amount is recomputed once at start and whenever the state or level events
 * fire, then pushed to the effect every frame.
 */
using UnityEngine;

public class SnowSystem : MonoBehaviour
{
    private float snowPercent;
    private bool snowGradient;

    private void Start()
    {
    CheckState();
    }

    private void OnEnable()
    {
        // Subscriptions are removed in OnDisable, so a disabled object stops recomputing until it
        // is re-enabled.
        GameEventManager.OnIngameStateUpdate += CheckState;
        GameEventManager.OnNewCurrentLevel += CheckState;

    }
    
    private void OnDisable()
    {
        GameEventManager.OnIngameStateUpdate -= CheckState;
        GameEventManager.OnNewCurrentLevel -= CheckState;
    }

    private void Update()
    {
    GetComponent<WeatherImageEffect>().snowFactor = snowPercent;
    }


    void CheckState()
    {

        ScenePty.Name currentLevel = ScenePty.GetName(GameManager.script.GetCurrentLevelName());
        // Starting from zero means any state not matched below clears the snow; the result is
        // always either 0 or 1.
        snowPercent = 0f;

        // DIA_HOVER snows only in the six canyon parts, while TRAIN_READY and DIA_RIVER_DOOR snow
        // on any level.
        if (IngameStateManager.script.GetStateName() == IngameState.State.DIA_HOVER)
        {
            if (currentLevel == ScenePty.Name.CANYON_PART_1 ||
                currentLevel == ScenePty.Name.CANYON_PART_2 ||
                currentLevel == ScenePty.Name.CANYON_PART_3 ||
                currentLevel == ScenePty.Name.CANYON_PART_4 ||
                currentLevel == ScenePty.Name.CANYON_PART_5 ||
                currentLevel == ScenePty.Name.CANYON_PART_6)
            {
                snowPercent = 1.0f;
            }
        }

        if (IngameStateManager.script.GetStateName() == IngameState.State.TRAIN_READY)
        {
            snowPercent = 1.0f;
        }

        if (IngameStateManager.script.GetStateName() == IngameState.State.DIA_RIVER_DOOR)
        {
            snowPercent = 1.0f;
        }

    }

}
