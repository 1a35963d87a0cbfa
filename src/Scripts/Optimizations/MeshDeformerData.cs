/*
 * Serializable container holding one float array.
 */
using UnityEngine;

[System.Serializable]
public class MeshDeformerData
{
    public float[] slicePower;
}
