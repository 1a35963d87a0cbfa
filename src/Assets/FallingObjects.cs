/*
 * Keeps a fixed set of 24 children copied from objRef. Once the game state reports minosDestroyed,
 * it re-places one copy every period seconds at a random point within radius R, with a random
 * rotation and scale and a downward speed of 2. Init builds the set only once, so later calls from
 * Start, OnEnable and respawn do nothing. Before activation, the copies begin stacked below their
 * random start points.
 */
using UnityEngine;

public class FallingObjects : MonoBehaviour {

    public float period = 2.0f;
    public float R = 5.0f;
    public float scaleMin = 1.0f;
    public float scaleMax = 1.0f;
    public GameObject objRef;
    public bool isInteraction;
    private float timer = 0;

    private GameObject[] objs;
    private int index;

	// Use this for initialization
	void Start () {
        Init(Vector3.zero);
	}

    private void OnEnable() {
        GameEventManager.OnRespawning += Init;
        Init(Vector3.zero);
    }

    private void OnDisable() {
        GameEventManager.OnRespawning -= Init;
    }

    private void Init(Vector3 newPos) {
        if (objs != null) { return; }

        objs = new GameObject[24];
        for (int i = 0; i < objs.Length; i++) {
            objs[i] = Instantiate(objRef);
            objs[i].transform.SetParent(transform);
            InitializeObj(objs[i]);
            // Copy i is pushed 10*(24−i) units further down; for example, copy 0 drops by 240 and
            // copy 23 by 10.
            objs[i].transform.localPosition += Vector3.down * 10 * (objs.Length - i);
        }
    }
	
    private void Update() {
        if (objs == null || !IngameStateManager.script.GetState().minosDestroyed) { return; }

        // timer starts at 0, so the first copy is recycled on the first frame that minosDestroyed
        // is true.
        timer -= Time.deltaTime;
        if (timer <= 0) {
            timer = period;
            Generate();
        }
    }

    private void Generate() {
        // index is incremented before use, so the first recycled copy is index 1, and after 23 it
        // wraps to 0.
        index += 1;
        if (index >= objs.Length) { index = 0; }
        InitializeObj(objs[index]);
    }

    private void InitializeObj(GameObject obj) {
        obj.transform.localPosition = Random.insideUnitSphere * R;
        obj.transform.localRotation = Random.rotation;
        // Uniform scale picked between scaleMin and scaleMax; with both at their default of 1, the
        // scale is always 1.
        obj.transform.localScale = Vector3.one * Mathf.Lerp(scaleMin, scaleMax, Random.value);
        obj.GetComponent<Rigidbody>().velocity = Vector3.down * 2.0f;
        // With isInteraction set, the current spin is left untouched.
        if (!isInteraction) {
            obj.GetComponent<Rigidbody>().angularVelocity = Random.insideUnitSphere;
        }
    }

    private void OnDrawGizmos() {
        if (isInteraction) {
            Gizmos.color = Color.green;
        }
        else {
            Gizmos.color = Color.red;
        }
        
        Gizmos.DrawWireSphere(transform.position, R);
    }
}
