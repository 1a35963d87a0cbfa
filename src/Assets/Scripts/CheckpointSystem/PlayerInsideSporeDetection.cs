/*
 * Measures how long the player stays in spores, plays a first cough and then a second one together
 * with the death-by-coughing event. Each FixedUpdate reads and clears the static
 * SporeTrigger.hasPlayerInside flag, so triggers must set it again every physics step. Changes in
 * the flag raise InsideSpore events; leaving the spores or respawning resets the timer and
 * warnings.
 */
using UnityEngine;

public class PlayerInsideSporeDetection : MonoBehaviour
{
    bool insideSporeMem;

    float timer;
    bool warningTrigger;
    bool warningDeath;

    void Start()
    {
        Init();
    }

    void OnEnable()
    {
        GameEventManager.OnRespawning += Respawning;
    }

    void OnDisable()
    {
        GameEventManager.OnRespawning -= Respawning;
    }

    void Respawning(Vector3 newPos)
    {
        Init();
    }

    void Init()
    {
        timer = 0f;
        warningTrigger = false;
        warningDeath = false;
    }

    void FixedUpdate()
    {
        if (SporeTrigger.hasPlayerInside)
        {
            SporeReaction();

            if (!insideSporeMem)
                GameEventManager.CallInsideSpore(true);
        }
        else
        {
            if (insideSporeMem)
            {
                GameEventManager.CallInsideSpore(false);
                Init();
            }
        }
        insideSporeMem = SporeTrigger.hasPlayerInside;
        // Clearing the flag here means presence lasts one step unless a trigger sets it again.
        SporeTrigger.hasPlayerInside = false;
    }


    void SporeReaction()
    {
        // An infected state is immune to spores.
        if (IngameStateManager.script.GetState().infected)
            return;

        // Final-infection spores only act in the Minos room state.
        if (SporeTrigger.isMinosFinalInfection && IngameStateManager.script.GetStateName() != IngameState.State.HEART_INSIDE_MINOS_ROOM)
            return;

        // The timer counts seconds spent inside: the first cough comes after 0.5 s, the second
        // cough and death event after 3.5 s, each once until Init.
        timer += Time.deltaTime;

        if (!warningTrigger && timer > 0.5f)
        {
            warningTrigger = true;
            GameEventManager.CallPlayAudio("cough1", Vector3.zero);
        }

        if (!warningDeath && timer > 3.5f)
        {
            warningDeath = true;
            GameEventManager.CallPlayAudio("cough2", Vector3.zero);
            GameEventManager.CallDyeCoughing(SporeTrigger.isMinosFinalInfection);
        }
    }
}
