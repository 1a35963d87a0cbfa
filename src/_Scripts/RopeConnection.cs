/*
 * Inspector data for a rope link: the target transform, a material index and a curve power limited
 * to 0–1 in the inspector.
 */
using UnityEngine;

public class RopeConnection : MonoBehaviour
{
    public Transform connectedTo;
    public int materialIndex;
    [Range(0, 1)]
    public float curvePower = 0.5f;
}
