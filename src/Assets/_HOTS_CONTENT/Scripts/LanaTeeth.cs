/*
 * Places this object between a closed and an open transform, following the current weight of a
 * named blend shape; it also runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LanaTeeth : MonoBehaviour
{
	public SkinnedMeshRenderer blendShapeSkinned;
	public string blendShapeName;
	public Transform closedTransform;
	public Transform openTransform;

	private int blendShapeIndex;
	private float blendShapePercent;

	// Use this for initialization
	void Start()
	{
		// The name is looked up only once, so renaming the shape afterwards needs a restart.
		blendShapeIndex = blendShapeSkinned.sharedMesh.GetBlendShapeIndex(blendShapeName);
	}

	void LateUpdate()
	{
		// Blend shape weights run 0–100; a weight of 40 puts the object 40% of the way from closed
		// to open.
		blendShapePercent = blendShapeSkinned.GetBlendShapeWeight(blendShapeIndex) / 100f;
		transform.position = Vector3.Lerp(closedTransform.position, openTransform.position, blendShapePercent);
		transform.rotation = Quaternion.Lerp(closedTransform.rotation, openTransform.rotation, blendShapePercent);
	}
}
