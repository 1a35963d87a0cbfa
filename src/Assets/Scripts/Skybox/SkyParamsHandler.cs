using UnityEngine;

[System.Serializable]
public class SkyParams
{
    public int skyMaterialIndex;

    public Color fogHorizonColor;
    public float fogLightHorIntensity    = 0.06f;
    public float fogHorExp              = 5f;
    public float fogHeightDensity       = 0.02f;
}

/// <summary>
/// Holds data only; Start and Update do nothing.
/// </summary>
public class SkyParamsHandler : MonoBehaviour
{
    public Material[] skyMaterials;
    public SkyParams skyParams;
    
    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
