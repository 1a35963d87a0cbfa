/*
 * Breakable crate. When PlayerDettached is called, its children are hidden and a pooled broken
 * version is spawned at the same pose and scale, with random impulses on that version's rigidbody
 * children. DIRECT_DESTROY breaks at once and TIMER breaks 4 seconds later. On enable and on each
 * respawn-over event, the children are shown again, the latch is cleared and any pending countdown
 * is stopped. NONE ignores both paths.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DestroyItem : MonoBehaviour {
    public enum Type { DIRECT_DESTROY, TIMER, NONE }

    public Type type;
    public PoolElmt.Name poolName;
    private bool trigger;

	// Use this for initialization
	void Start () {
        trigger = false;
	}

    private void OnEnable() {
        GameEventManager.OnRespawnOver += Respawn;
        Respawn();
    }

    private void OnDisable() {
        GameEventManager.OnRespawnOver -= Respawn;
    }

    private void Respawn() {
        if (type == Type.NONE) { return; }

        SetActive(true);
        trigger = false;
        StopAllCoroutines();
    }

    public void PlayerDettached() {
        // A TIMER crate that is already counting down ignores further calls, so a second countdown
        // is not started.
        if (type == Type.NONE || (type == Type.TIMER && trigger)) { return; }

        trigger = true;

        switch (type) {
            case Type.DIRECT_DESTROY:
                BreakCrate();
                break;
            case Type.TIMER:
                StartCoroutine(DestroyTimer(4));
                break;
            default:
                break;
        }
    }

    private IEnumerator DestroyTimer(float time) {
        float timer = time;
        while (timer > 0) {
            // Counts down by frame time, so StopAllCoroutines in Respawn can cancel it before
            // BreakCrate runs.
            timer -= Time.deltaTime;
            yield return null;
        }
        BreakCrate();
    }

    private void SetActive(bool active) {
        // Only direct children are toggled; the crate's own object stays active and keeps
        // receiving events.
        foreach (Transform t in transform) {
            t.gameObject.SetActive(active);
        }
    }

    private void BreakCrate() {
        SetActive(false);
        // RoundToInt(1 + Random.value * 3) yields 1 to 4; for example, 0.6 gives 2.8 and rounds to
        // 3, so the clip is one of woodBreak1 to woodBreak4.
        GameEventManager.CallPlayAudio("woodBreak" + Mathf.RoundToInt(1 + Random.value * 3), transform.position);

        GameObject go = Pool.script.Generate(poolName, transform.position, transform.rotation, gameObject.scene); ;
        go.transform.localScale = transform.localScale;

        // Only direct children with a Rigidbody get a random impulse and torque of magnitude 10.
        foreach (Transform t in go.transform) {
            if (t.GetComponent<Rigidbody>() != null) {
                t.GetComponent<Rigidbody>().AddForce(Random.onUnitSphere * 10, ForceMode.Impulse);
                t.GetComponent<Rigidbody>().AddTorque(Random.onUnitSphere * 10, ForceMode.Impulse);
            }
        }
    }
}
