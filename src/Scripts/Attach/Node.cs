/*
 * Serializable path control point holding a local position, rotation, tangent and width strength,
 * converted to world space against a parent transform on request.
 */
using System;
using UnityEngine;

[Serializable]
public class Node
{
	public Vector3 pos;
	public Quaternion rot;
	public float tangentPower;
	public float widthPower = 1f;
	public bool useSupport;
	public int supportIndex;
	public Quaternion smoothedStartRot;

	public Node(Vector3 pos, Quaternion rot, float tangentPower, float widthPower)
	{
		this.pos = pos;
		this.rot = rot;
		this.tangentPower = tangentPower;
		this.widthPower = widthPower;
		useSupport = false;
		smoothedStartRot = Quaternion.identity;
	}

	public Node Copy()
	{
		// Copies only the constructor fields; useSupport and supportIndex reset and
		// smoothedStartRot becomes identity.
		return new Node(pos, rot, tangentPower, widthPower);
	}

	public Vector3 GetBezierPoint(bool isP1)
	{
		// Handles lie tangentPower on either side of pos along the rotated forward axis; identity
		// rotations and tangentPower 2 at the origin give (0,0,2) for P1 and (0,0,-2) otherwise.
		if(isP1) return pos + rot*smoothedStartRot*Vector3.forward * tangentPower;
		return pos - rot*smoothedStartRot*Vector3.forward * tangentPower;
	}

	public Vector3 GetPos(Transform parentTransform)
	{
		// Parent rotation is applied to the offset before adding the parent position; parent scale
		// is not applied.
		return parentTransform.position + parentTransform.rotation*pos;
	}
	
	public Quaternion GetRot(Transform parentTransform)
	{
		return parentTransform.rotation*rot;
	}
}
