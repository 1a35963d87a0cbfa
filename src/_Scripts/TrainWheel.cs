/*
 * Spins this object about its local X axis at a constant 500 degrees per second.
 */
using UnityEngine;

public class TrainWheel : MonoBehaviour
{
    public Rigidbody parentRigidbody;
    
    const float speed = 50;

    float rotation;

    void Start()
    {

    }
    
    void Update()
    {
        rotation += speed * 10 * Time.deltaTime;
        transform.localRotation = Quaternion.Euler(rotation, 0, 0);
    }
}
