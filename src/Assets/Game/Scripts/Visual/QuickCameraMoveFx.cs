/*
 * Moves this object's local position and rotation from the start pose to the end pose at a
 * constant speed, then jumps back to the start and repeats.
 */
using UnityEngine;

public class QuickCameraMoveFx : MonoBehaviour {
  public Vector3 startPos;
  public Quaternion startRot;
  public float speed = 10f;
  public Vector3 endPos;
  public Quaternion endRot;

  float timer;
  float timerEnd;
  
  void Start() {

  }
  
  void Update() {
    // Duration is distance / speed, e.g. 5 units at speed 10 takes 0.5 s. Epsilon keeps the
    // division valid when start equals end.
    timerEnd = Mathf.Max((startPos - endPos).magnitude / speed, Mathf.Epsilon);
    timer += Time.deltaTime;
    if(timer > timerEnd) timer = 0f;

    transform.localPosition = Vector3.Lerp(startPos, endPos, timer / timerEnd);
    transform.localRotation = Quaternion.Lerp(startRot, endRot, timer / timerEnd);
  }
}
