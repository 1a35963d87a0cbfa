/*
 * Toggles the underwater overlay from game events. It is hidden at start and on each respawn
 * event, and shown on each underwater event.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_SpecialEffects : MonoBehaviour {

    public GameObject underwaterParent;

    void Start () {
        SetUnderwaterVisible(false);
    }

    private void OnEnable() {
        GameEventManager.OnRespawning += Respawned;
        GameEventManager.OnIsUnderwater += IsUnderwater;
    }

    private void OnDisable() {
        GameEventManager.OnRespawning -= Respawned;
        GameEventManager.OnIsUnderwater -= IsUnderwater;
    }

    public void Respawned(Vector3 newpos) {
        SetUnderwaterVisible(false);
    }

    public void IsUnderwater() {
        SetUnderwaterVisible(true);
    }

    private void SetUnderwaterVisible(bool visible) {
        underwaterParent.SetActive(visible);
    }
}
