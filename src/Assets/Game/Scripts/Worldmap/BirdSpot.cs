/*
 * Marks a bird perch for one ingame state. When the player stays inside its trigger during that
 * state, and during the riding phase if triggerCheckRiding is set, it raises the bird-move event.
 */
using UnityEngine;

public class BirdSpot : MonoBehaviour {
  public IngameState.State stateName;
  public Transform[] leavingPos;
  public bool triggerCheckRiding;

  /// <summary>
  /// Never reset, so each spot raises the event at most once.
  /// </summary>
  private bool trigger = false;

  private void OnTriggerStay(Collider other) {
    if(!trigger && other != null) {
      if(other.GetComponent<PlayerHandler>() != null) {
        if(stateName == IngameStateManager.script.GetStateName()) {
          if(!triggerCheckRiding || IngameStateManager.script.IsRidingPhase()) {
            GameEventManager.CallBirdMove();
            trigger = true;
          }
        }
      }
    }
  }
}
