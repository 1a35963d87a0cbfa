/*
 * Moves a single bird through a queue of targets built from BirdSpot objects that match the
 * current ingame state. While the state still matches and no move is forced, the bird perches on
 * the head target and whistles at random intervals. When the state moves on, or a BirdMove event
 * forces it, the bird flies there with a bobbing motion and drops each target it reaches. The
 * queue is refilled on state updates and scene loads, and the static script field gives other code
 * access to it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

public class Bird : MonoBehaviour {
  public static Bird script;

  public GameObject birdObj;
  public Animator birdAnimator;
  public GameObject[] birdWings;
  public AnimationCurve flyingY;
  public bool whistleFxActive = false;
  public float whistleFxParam = 0f;

  [System.Serializable]
  public class Target {
    public Transform tranform;
    public IngameState.State state;
    public bool forceMove;
    public Target(Transform tranform, IngameState.State state) {
      this.tranform = tranform;
      this.state = state;
      forceMove = false;
    }
  }

  private Vector3 dir;
  private Vector3 smoothDir;
  private float t;
  private float dPercent;
  private float flyingY_t = 0f;
  /// <summary>
  /// The head entry is always the current target, and entries are removed only from the front.
  /// </summary>
  private List<Target> targetQueue = new List<Target>();

  void Awake() {
    script = this;
  }

  void Start() {
    CheckState();

    StartCoroutine(WhistleLoop());
  }

  void OnEnable() {
    GameEventManager.OnIngameStateUpdate += CheckState;
    SceneManager.sceneLoaded += SceneLoaded;

    GameEventManager.OnBirdMove += BirdMove;
  }

  void OnDisable() {
    GameEventManager.OnIngameStateUpdate -= CheckState;
    SceneManager.sceneLoaded -= SceneLoaded;

    GameEventManager.OnBirdMove -= BirdMove;
  }

  void FixedUpdate() {
    // With nothing queued the bird is hidden and stops whistling.
    if(targetQueue.Count == 0) {
      whistleFxActive = false;
      birdObj.SetActive(false);
      return;
    }
    // A target whose transform was destroyed, for example by a scene unload, is dropped for this
    // step.
    if(targetQueue[0].tranform == null) {
      targetQueue.RemoveAt(0);
      return;
    }

    birdObj.SetActive(true);

    // Flies when forced or when the state has moved on; otherwise it snaps to the target and
    // perches.
    if(targetQueue[0].forceMove || targetQueue[0].state != IngameStateManager.script.GetStateName()) {
      whistleFxActive = false;

      dir = targetQueue[0].tranform.position - transform.position;

      // smoothDir eases toward the raw direction and is capped at unit length, so horizontal
      // travel is at most 30 units per second.
      smoothDir = Vector3.Lerp(smoothDir, dir, Time.fixedDeltaTime * 0.5f);
      if(smoothDir.sqrMagnitude > 1.0f) smoothDir.Normalize();

      // Arrives within √1.5 ≈ 1.22 units, and the target is then removed from the queue.
      if(dir.sqrMagnitude< 1.5f) {
        targetQueue.RemoveAt(0);
      } else {
        // flyingY_t wraps from 0 to 1 every two thirds of a second, and the curve value is added
        // as a vertical step at each physics tick.
        flyingY_t = (flyingY_t + Time.fixedDeltaTime * 1.5f) % 1;
        GetComponent<Rigidbody>().MovePosition(transform.position + Vector3.up * flyingY.Evaluate(flyingY_t) + smoothDir * Time.fixedDeltaTime * 30);
      }

      // Faces along the body's current velocity.
      GetComponent<Rigidbody>().MoveRotation(Quaternion.LookRotation(GetComponent<Rigidbody>().velocity));
      birdAnimator.SetBool("OnGround", false);
      for(int a = 0; a < birdWings.Length; a++) {
        birdWings[a].SetActive(true);
      }
    } else {
      smoothDir = Vector3.zero;
      flyingY_t = 0f;

      GetComponent<Rigidbody>().MovePosition(targetQueue[0].tranform.position);
      GetComponent<Rigidbody>().MoveRotation(targetQueue[0].tranform.rotation);
      whistleFxActive = true;
      birdAnimator.SetBool("OnGround", true);
      for(int a = 0; a < birdWings.Length; a++) {
        birdWings[a].SetActive(false);
      }
    }
  }

  private IEnumerator WhistleLoop() {
    for(; ; ) {
      if(whistleFxActive && !CinematicsManager.IS_PLAYING) {
        // Picks a numbered canarySound clip starting from 1, played at the bird's position.
        string fileName = "canarySound" + (1 + Mathf.FloorToInt(Random.value * 6));
        GameEventManager.CallPlayAudio(fileName, transform.position);
        StartCoroutine(WhistleVisual());
      }
      // Waits between 0.8 and 3.8 s before checking again, so whistles come at uneven intervals.
      yield return new WaitForSeconds(0.8f + Random.value * 3f);
    }
  }

  private IEnumerator WhistleVisual() {
    // whistleFxParam rises from 0 to 1 over about a third of a second for each whistle.
    for(float f = 0f; f <= 1f; f += Time.deltaTime * 3f) {
      whistleFxParam = f;
      yield return null;
    }
    whistleFxParam = 1f;
  }

  /// <summary>
  /// Forces every queued target of the current state to be flown through, including the leaving
  /// positions.
  /// </summary>
  private void BirdMove() {
    for(int a = 0; a < targetQueue.Count; a++) {
      if(targetQueue[a].state == IngameStateManager.script.GetStateName()) {
        targetQueue[a].forceMove = true;
      }
    }
  }

  private void SceneLoaded(Scene scene, LoadSceneMode mode) {
    CheckState();
  }

  private void CheckState() {
    // For each spot of the current state that is not queued yet, the spot is added, then its
    // leaving positions in order. The bird therefore perches first and later flies out along those
    // positions.
    BirdSpot[] birdSpots = GameObject.FindObjectsOfType<BirdSpot>();
    for(int a = 0; a < birdSpots.Length; a++) {
      if(birdSpots[a].stateName == IngameStateManager.script.GetStateName()) {
        if(!targetQueue.Exists(target => target.tranform == birdSpots[a].transform)) {
          targetQueue.Add(new Target(birdSpots[a].transform, birdSpots[a].stateName));

          for(int b = 0; b < birdSpots[a].leavingPos.Length; b++) {
            targetQueue.Add(new Target(birdSpots[a].leavingPos[b], birdSpots[a].stateName));
          }
        }
      }
    }
  }
}
