/*
 * Sets a flag whenever a collision starts or continues. The flag stays set after contact ends
 * until a caller clears it with ResetCollision, and IsColliding reads it.
 */
using UnityEngine;

public class PlayerCapsuleCollider : MonoBehaviour
{
    private bool colliding;

    // Use this for initialization
    void Start()
    {
        colliding = false;
    }

    void OnCollisionEnter(Collision collision)
    {
        colliding = true;
    }

    void OnCollisionStay(Collision collision)
    {
        colliding = true;
    }

    void OnCollisionExit(Collision collision)
    {
    }

    public void ResetCollision()
    {
        colliding = false;
    }

    public bool IsColliding()
    {
        return colliding;
    }
}
