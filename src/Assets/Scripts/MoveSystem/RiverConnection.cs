/*
 * Links a river Rail to the next one; the prewarm in RigidbodyGenerator follows this link.
 */
using UnityEngine;

public class RiverConnection : MonoBehaviour
{
    public Rail nextRiver;
}
