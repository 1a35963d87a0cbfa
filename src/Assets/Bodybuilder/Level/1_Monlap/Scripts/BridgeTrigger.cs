/*
 * Collapses a bridge once per life: the first time a collider carrying PlayerRigidbodyMove stays
 * in this trigger, the animator's "Destroy" flag is set and an explosion sound is requested
 * audioTimer seconds later, 200 units above the animator. A respawn event clears the flag and the
 * latch.
 */
using UnityEngine;

public class BridgeTrigger : MonoBehaviour {

    public Animator animator;
    /// <summary>
    /// One-shot latch, because OnTriggerStay fires on every physics step while the player overlaps.
    /// </summary>
    private bool trigger;
    public float audioTimer = 1.0f;

	// Use this for initialization
	void Start () {
        Init();
	}
	
    private void Init() {
        animator.SetBool("Destroy", false);
        trigger = false;
    }

    private void OnEnable() {
        GameEventManager.OnRespawning += Respawn;
    }

    private void OnDisable() {
        GameEventManager.OnRespawning -= Respawn;
    }

    private void Respawn(Vector3 newPos) {
        Init();
    }

    private void OnTriggerStay(Collider other) {
        if (!trigger) {
            if (other.transform.GetComponent<PlayerRigidbodyMove>() != null) {
                trigger = true;
                animator.SetBool("Destroy", true);
                Invoke("PlayBridgeExplosion", audioTimer);
            }
        }
    }

    private void PlayBridgeExplosion() {
        Debug.Log("PLAY***************************************");
        GameEventManager.CallPlayAudio("bridgeExplosion", animator.transform.position + Vector3.up * 200);
    }
}
