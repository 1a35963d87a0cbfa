/*
 * Sways a kinematic rigidbody around its starting rotation, by up to 2.5 degrees on X and 5
 * degrees on Z.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class ElectricIsolation : MonoBehaviour
{
    Quaternion startRotation;

    float swingSpeed = 0.75f;
    float swingtAmp = 5;

    void Awake()
    {
        gameObject.isStatic = false;
        GetComponent<Rigidbody>().interpolation = RigidbodyInterpolation.Interpolate;
        GetComponent<Rigidbody>().collisionDetectionMode = CollisionDetectionMode.Discrete;
        GetComponent<Rigidbody>().useGravity = false;
        // Kinematic, so MoveRotation drives it each physics step without gravity or forces moving
        // it.
        GetComponent<Rigidbody>().isKinematic = true;
    }

    void Start()
    {
        startRotation = transform.rotation;
    }

    private void FixedUpdate()
    {
        // X and Z use different rates, so the two swings drift in and out of step.
        GetComponent<Rigidbody>().MoveRotation(Quaternion.Euler(
            startRotation.eulerAngles.x + Mathf.Cos(Time.time * swingSpeed * 0.895f) * swingtAmp * 0.5f,
            startRotation.eulerAngles.y,
            startRotation.eulerAngles.z + Mathf.Sin(Time.time * swingSpeed * 1.132f) * swingtAmp));
    }
}
