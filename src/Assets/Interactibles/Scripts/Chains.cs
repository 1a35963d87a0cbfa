/*
 * Moves a chain a distance of finalDistance along dir when a COUNTERWEIGHT event fires or a
 * PlayerHandler enters its trigger. Speed ramps up linearly toward finalSpeed, then falls linearly
 * to zero over the last 200 units. Init runs on Start and on each respawn, and returns the chain
 * at rest to its Awake position. The river-to-hub chain instead starts at its end once
 * trainDoorOpened is set. Movement uses MovePosition in FixedUpdate.
 */
using UnityEngine;

public class Chains : MonoBehaviour
{
    private Vector3 INIT_POS;

    public float finalSpeed;
    public Vector3 dir;
    public float finalDistance;
    public bool riverToHubChain;

    private float distance;
    private float decStartDist;
    private float speed;
    Vector3 startPos;
    Vector3 goalPos;

    private enum State { OFF, ACCELERATION, DECELERATION };
    State state;
    
	private void Awake() {
        INIT_POS = transform.localPosition;
    }

    void Start() {
        Init(Vector3.zero);
    }

    private void OnEnable() {
        GameEventManager.OnInteractionTrigger += InteractionTrigger;
        GameEventManager.OnRespawning += Init;
    }

    private void OnDisable() {
        GameEventManager.OnInteractionTrigger -= InteractionTrigger;
        GameEventManager.OnRespawning -= Init;
    }

    private void Init(Vector3 playerNewPos) {
        speed = 0;
        distance = 0;
        // Normalized in place so distance is measured in world units along dir.
        dir.Normalize();
        state = State.OFF;
        transform.localPosition = INIT_POS;

        if (riverToHubChain) {
            if (IngameStateManager.script.GetState().trainDoorOpened) {
                transform.localPosition += dir * finalDistance;
                distance = finalDistance;
            }
        }
    }


	// Update is called once per frame
	void FixedUpdate()
    {
        switch (state) {
            
            case State.ACCELERATION:
                // Reaches finalSpeed after 5 seconds; for example, finalSpeed 50 adds 10 per
                // second.
                speed += Time.fixedDeltaTime * finalSpeed / 5.0f;
                speed = Mathf.Clamp(speed, 0, finalSpeed);

                GetComponent<Rigidbody>().MovePosition(transform.position + dir * speed * Time.fixedDeltaTime);
                distance += speed * Time.fixedDeltaTime;

                // Deceleration begins once 200 units remain; with finalDistance of 200 or less, it
                // begins on the first step.
                if (distance > GetTransitionDist()) {
                    state = State.DECELERATION;
                    startPos = transform.position;
                    goalPos = transform.position + dir * (finalDistance - distance);
                    decStartDist = distance;
                }

                break;

            case State.DECELERATION:
                // Straight line from finalSpeed at decStartDist to 0 at finalDistance. For
                // example, 800, 1000 and 50 give a = −0.25 and b = 250, so the speed at 900 is 25.
                float a = - finalSpeed / (finalDistance - decStartDist);
                float b = - a * finalDistance;
                speed = a * distance + b;

                GetComponent<Rigidbody>().MovePosition(transform.position + dir * speed * Time.fixedDeltaTime);
                distance += speed * Time.fixedDeltaTime;

                if (Arrived()) {
                    state = State.OFF;
                }
                break;

            default:
                break;
        }
    }

    private void InteractionTrigger(Interaction.Type type) {
        // Starts only from rest when not yet at the end, and ignores other interaction types.
        if (state == State.OFF && !Arrived()) {
            if (type == Interaction.Type.COUNTERWEIGHT) {
                state = State.ACCELERATION;
            }
        }
    }

    private float GetTransitionDist() {
        return finalDistance - 200;
    }

    public bool Arrived() {
        // Speed shrinks toward zero near the goal, so the 0.5 tolerance lets the chain actually
        // stop.
        return distance >= finalDistance - 0.5f;
    }

    private void OnTriggerEnter(Collider other) {
        if (other != null) {
            if (other.GetComponent<PlayerHandler>() != null) {
                InteractionTrigger(Interaction.Type.COUNTERWEIGHT);
            }
        }
    }
}
