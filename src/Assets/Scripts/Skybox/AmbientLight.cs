/*
 * Drives a three-band ambient rig: one sky light, any number of equator lights and one ground
 * light. SetAmbient applies a parameter set and records it as current. SetAmbientLerp blends two
 * sets without changing currentAmbientParams.
 */
using UnityEngine;

public class AmbientLight : MonoBehaviour
{
    public AmbientLightParams currentAmbientParams;
    public Light skyLight;
    public Light[] equatorLights;
    public Light groundLight;
    
    // Use this for initialization
    void Start ()
    {
		
	}
	
	// Update is called once per frame
	void Update ()
    {
		
	}

    public void SetAmbient (AmbientLightParams ambientParams)
    {
        skyLight.color = ambientParams.sky;
        skyLight.intensity = ambientParams.skyIntensity;
        for (int i = 0; i < equatorLights.Length; i++)
        {
            equatorLights[i].color = ambientParams.equator;
            equatorLights[i].intensity = ambientParams.equatorIntensity;
        }
        groundLight.color = ambientParams.ground;
        groundLight.intensity = ambientParams.groundIntensity;
        // Stores the same object, not a copy, since AmbientLightParams is a class.
        currentAmbientParams = ambientParams;
    }

    /// <summary>
    /// Color.Lerp and Mathf.Lerp clamp lerp to 0..1, so 0.25 goes a quarter of the way from A to B
    /// and 1.5 acts as 1.
    /// </summary>
    public void SetAmbientLerp (AmbientLightParams ambientA, AmbientLightParams ambientB, float lerp)
    {
        skyLight.color = Color.Lerp(ambientA.sky, ambientB.sky, lerp);
        skyLight.intensity = Mathf.Lerp (ambientA.skyIntensity, ambientB.skyIntensity, lerp);
        for (int i = 0; i < equatorLights.Length; i++)
        {
            equatorLights[i].color = Color.Lerp(ambientA.equator, ambientB.equator, lerp);
            equatorLights[i].intensity = Mathf.Lerp (ambientA.equatorIntensity, ambientB.equatorIntensity, lerp);
        }
        groundLight.color = Color.Lerp(ambientA.ground, ambientB.ground, lerp);
        groundLight.intensity = Mathf.Lerp (ambientA.groundIntensity, ambientB.groundIntensity, lerp);
    }
}

/// <summary>
/// One colour and intensity per band, serializable for editing in the Inspector.
/// </summary>
[System.Serializable]
public class AmbientLightParams
{
    public Color sky;
    public float skyIntensity;
    
    public Color equator;
    public float equatorIntensity;
    
    public Color ground;
    public float groundIntensity;
}
