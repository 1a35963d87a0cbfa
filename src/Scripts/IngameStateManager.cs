/*
 * Holds the current story state and a riding-phase flag, turning a State value into its
 * IngameState entry on each SetState. Each state change can raise IngameStateUpdate, and it starts
 * a coroutine that fades the global shader float _MinosDeadGlobal toward 1 or 0 according to the
 * entry's minosDestroyed flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IngameStateManager : MonoBehaviour {

    public static IngameStateManager script;

    private IngameState.State currentState;
    private bool ridingPhase;
    private bool comeFromCounterWeight;
    private IngameState currentStateObj;

    private void Awake() {
        if (script == null) {
            script = this;
        }
        // START is set silently first, so GetState is never null. GameManager.script must already
        // be assigned here, and with forceParams the inspector state is applied with the event.
        SetState(IngameState.State.START, false);

        if (GameManager.script.forceParams) {
            SetState(GetComponent<GameManager>().ingameState);
        }
    }

    public IngameState GetState() {
        return currentStateObj;
    }

    public IngameState.State GetStateName() {
        return currentState;
    }

    public void SetState(IngameState.State state, bool warnEvent = true) {
        currentState = state;
        currentStateObj = IngameState.Get(currentState);
        if (warnEvent) GameEventManager.CallIngameStateUpdate();

        StartCoroutine(MinosDeadGlobal(currentStateObj.minosDestroyed ? 1f : 0f));
    }

    public bool IsRidingPhase() {
        return ridingPhase;
    }

    public void SetRidingPhase(bool ridingPhase) {
        this.ridingPhase = ridingPhase;
        GameEventManager.CallChangeRidingPhase();
    }

    public bool IsComingFromCounterWeight() {
        return comeFromCounterWeight;
    }

    public void SetComeFromCounterWeight(bool comeFromCounterWeight) {
        this.comeFromCounterWeight = comeFromCounterWeight;
    }

    private IEnumerator MinosDeadGlobal(float goalPercent) {
        float start = Shader.GetGlobalFloat("_MinosDeadGlobal");

        // i grows by frame time, so the fade takes about one second at any frame rate; the last
        // set pins the exact goal.
        for (float i = 0; i <= 1; i += Time.deltaTime) {
            Shader.SetGlobalFloat("_MinosDeadGlobal", Mathf.Lerp(start, goalPercent, i));
            yield return null;
        }
        Shader.SetGlobalFloat("_MinosDeadGlobal", goalPercent);
    }

}
