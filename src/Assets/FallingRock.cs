/*
 * Rock that stays kinematic until minosDestroyed is set and the main camera comes within
 * distPlayer. It then plays a start sound and, after delayInSec, becomes a dynamic body and falls.
 * Respawn cancels a pending fall and, one frame later, restores the starting local pose, makes the
 * rock kinematic again and rearms it. Collision sounds are limited to one per 1.5 seconds of
 * triggered time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class FallingRock : MonoBehaviour {

    public float distPlayer;
    private float distPlayer2;
    public float delayInSec;

    private Vector3 initPos;
    private Quaternion initRot;

    private bool trigger;
    private float currentDist2;
    private float soundTimer;

	// Use this for initialization
	void Awake () {
        trigger = false;
        initPos = transform.localPosition;
        initRot = transform.localRotation;
        // Squared radius lets Update compare against sqrMagnitude without a square root; for
        // example, distPlayer 20 gives 400. It is computed only here.
        distPlayer2 = distPlayer * distPlayer;
        // These physics settings are applied in code and replace any inspector values.
        GetComponent<Rigidbody>().mass = 1000;
        GetComponent<Rigidbody>().drag = 0.5f;
        GetComponent<Rigidbody>().angularDrag = 0.05f;
        GetComponent<Rigidbody>().interpolation = RigidbodyInterpolation.Interpolate;
        GetComponent<Rigidbody>().collisionDetectionMode = CollisionDetectionMode.Discrete;
        GetComponent<Rigidbody>().isKinematic = true;
    }

    private void OnEnable() {
        GameEventManager.OnRespawning += Respawn;
    }

    private void OnDisable() {
        GameEventManager.OnRespawning -= Respawn;
    }

    private void Update() {
        if (!trigger && IngameStateManager.script.GetState().minosDestroyed) {
            currentDist2 = (transform.position - Camera.main.transform.position).sqrMagnitude;

            if (currentDist2 <= distPlayer2) {
                trigger = true;
                StartCoroutine(Fall(delayInSec));
                GameEventManager.CallPlayAudio("rockStartFalling", transform.position);
            }
        }

        if (trigger) {
            // The collision throttle only runs down while triggered, so a value left from before a
            // respawn stays frozen until the rock triggers again.
            soundTimer -= Time.deltaTime;
        }
    }

    IEnumerator Fall(float timeToWait) {
        yield return new WaitForSeconds(timeToWait);
        GetComponent<Rigidbody>().isKinematic = false;
    }

    private void Respawn(Vector3 playerNewPos) {
        StopAllCoroutines();
        StartCoroutine(Reset());
    }

    private IEnumerator Reset() {
        // Pose reset waits one frame; trigger stays true until then, so Update cannot start a new
        // fall in between.
        yield return null;
        transform.localPosition = initPos;
        transform.localRotation = initRot;
        GetComponent<Rigidbody>().isKinematic = true;
        trigger = false;
    }

    private void OnDrawGizmosSelected() {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, distPlayer);
    }

    private void OnCollisionEnter(Collision collision) {
        // A contact point is needed to place the sound.
        if (soundTimer <= 0 && collision.contacts.Length > 0) {
            GameEventManager.CallPlayAudio("rockCollision", collision.contacts[0].point);
            soundTimer = 1.5f;
        }
    }
}
