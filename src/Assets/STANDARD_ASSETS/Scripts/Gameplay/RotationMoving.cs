/*
 * Each physics step, turns the rigidbody about its local z axis by speed degrees per second.
 */
using UnityEngine;

public class RotationMoving : MonoBehaviour
{
    public float speed;
    void Start ()
    {
		
	}
	
	void FixedUpdate ()
    {
        GetComponent<Rigidbody>().MoveRotation(transform.rotation * Quaternion.Euler((Vector3.forward * Time.fixedDeltaTime) * speed));
    }
}
