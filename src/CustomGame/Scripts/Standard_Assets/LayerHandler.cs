using UnityEngine;

// Layer masks by layer name, for the physics casts.
public static class LayerHandler
{
	// Every layer but that one
	public static int Mask(string layerName)
	{
		return ~LayerMask.GetMask(layerName);
	}

	// Takes that layer out of the mask
	public static void Mask(ref int mask, string layerName)
	{
		mask &= ~LayerMask.GetMask(layerName);
	}

	// That layer alone
	public static int MaskAllBut(string layerName)
	{
		return LayerMask.GetMask(layerName);
	}

	public static bool Equals(int layer, string layerName)
	{
		return layer == LayerMask.NameToLayer(layerName);
	}
}
