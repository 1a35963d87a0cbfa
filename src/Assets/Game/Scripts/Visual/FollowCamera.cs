/*
 * Copies the main camera's position onto this object each frame after updates, leaving rotation
 * alone.
 */
using UnityEngine;

public class FollowCamera : MonoBehaviour {
    void Start () {
    
    }
    
    void LateUpdate () {
        transform.position = Camera.main.transform.position;
    }
}
