/*
 * Switches the scene's lighting to a preset chosen by the current in-game state. Start and every
 * in-game state event run a coroutine that waits until GameManager reports the scenes ready. It
 * then finds the state's entry in stateLightings and its LightSetting by index. The first change,
 * or any change to a different sky material, is applied at once by SetLighting. Otherwise
 * ChangeLighting blends from a GetLighting snapshot of the live values to the target over five
 * seconds, and a newer state stops the blend that is running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LightingManager : MonoBehaviour
{
    #region vars

    /// <summary>
    /// Awake sets this only when it is empty, so the first instance to wake keeps it.
    /// </summary>
    public static LightingManager script;

    public Light dirLight;

    public SkyParamsHandler skyParamsHandler;

    public AmbientLight ambientLight;

    AudioPty ambientAudioPty = null;

    [HideInInspector] public List<LightSetting> lightSettings = new List<LightSetting>();

    /// <summary>
    /// Links one in-game state to a preset by its position in lightSettings, so the index must lie
    /// inside that list.
    /// </summary>
    [System.Serializable]
    public class SceneLighting
    {
        public IngameState.State state;
        public int lightSettingsIndex;

        public SceneLighting( IngameState.State state, int lightSettingsIndex )
        {
            this.state = state;
            this.lightSettingsIndex = lightSettingsIndex;
        }
    }
    /// <summary>
    /// GetSceneLighting searches this in order, so with duplicate states the first entry wins. A
    /// state with no entry leaves the lighting unchanged.
    /// </summary>
    [HideInInspector] public List<SceneLighting> stateLightings = new List<SceneLighting>();
    
    Coroutine changeLightingCoroutine = null;
    /// <summary>
    /// Stays true until the first preset is applied, so that one snaps instead of blending from
    /// whatever the scene started with.
    /// </summary>
    bool firstLighting;

    #endregion

    #region core

    void Awake()
    {
        if( script == null )
        {
            script = this;
        }

        firstLighting = true;
    }

    void Start()
    {
        StateUpdate();
    }

    void OnEnable()
    {
        GameEventManager.OnIngameStateUpdate += StateUpdate;
    }

    void OnDisable()
    {
        GameEventManager.OnIngameStateUpdate -= StateUpdate;
    }

    #endregion

    void StateUpdate()
    {
        StartCoroutine( StateUpdateReady() );
    }

    IEnumerator StateUpdateReady()
    {
        // Polls once per frame so that no preset is applied before the scenes are ready.
        while( !GameManager.script.ScenesAreReady() )
        {
            yield return null;
        }

        SceneLighting sceneLighting = null;

        Debug.Log( IngameStateManager.script.GetStateName() );
        if( ( sceneLighting = GetSceneLighting( IngameStateManager.script.GetStateName() ) ) != null )
        {
            if( changeLightingCoroutine != null )
            {
                StopCoroutine( changeLightingCoroutine );
            }

            // A blend cannot cross sky materials, because LerpLighting never swaps the skybox
            // material, so a different material forces an instant change.
            bool sameSkyMaterial = true;
            if( GetLighting().skyParams.skyMaterialIndex != lightSettings[sceneLighting.lightSettingsIndex].skyParams.skyMaterialIndex )
            {
                sameSkyMaterial = false;
            }
            if( firstLighting || !sameSkyMaterial )
            {
                firstLighting = false;
                SetLighting( lightSettings[sceneLighting.lightSettingsIndex] );
            }
            else
            {
                // The start point is a snapshot of the live values, so a blend interrupted halfway
                // continues from where it stopped, not from the old preset.
                changeLightingCoroutine = StartCoroutine( ChangeLighting( GetLighting(), lightSettings[sceneLighting.lightSettingsIndex] ) );
            }
        }
    }

    IEnumerator ChangeLighting( LightSetting lightSettingA, LightSetting lightSettingB )
    {
        float time = 5f;
        // lerp grows by the frame time divided by five seconds. At 60 fps each step is about
        // 0.0033, so the loop runs for about 300 frames.
        for( float lerp = 0; lerp < 1f; lerp += Time.deltaTime / time )
        {
            LerpLighting( lightSettingA, lightSettingB, lerp );
            yield return null;
        }

        // The loop ends near but not exactly at 1, so the target is set exactly here. This is also
        // where the sky parameters and the skybox material change.
        SetLighting( lightSettingB );
    }

    public SceneLighting GetSceneLighting( IngameState.State state )
    {
        for( int i = 0; i < stateLightings.Count; ++i )
        {
            if( stateLightings[i].state == state )
            {
                return stateLightings[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Applies a preset instantly. The fog step runs only when a main camera exists, and the skybox
    /// material is picked by skyMaterialIndex only when a SkyboxHandler exists.
    /// </summary>
    public void SetLighting( LightSetting lightSetting )
    {
        dirLight.transform.rotation = lightSetting.rotation1;
        dirLight.color = lightSetting.color1;
        dirLight.intensity = lightSetting.intensity1;

        skyParamsHandler.skyParams = lightSetting.skyParams;

        if( Camera.main != null )
        {
            Camera.main.GetComponent<FogImageEffect>().fogLightHorizonIntensity = lightSetting.skyParams.fogLightHorIntensity;
            Camera.main.GetComponent<FogImageEffect>().heightDensity = lightSetting.skyParams.fogHeightDensity;
        }

        if( SkyboxHandler.script != null )
        {
            SkyboxHandler.script.GetComponent<MeshRenderer>().material = skyParamsHandler.skyMaterials[lightSetting.skyParams.skyMaterialIndex];
        }

        ambientLight.SetAmbient( lightSetting.ambientParams );
    }

    /// <summary>
    /// Sets the in-between state at lerp (0 is A, 1 is B) for the light, fog and ambient values
    /// only. The sky parameters wait for SetLighting.
    /// </summary>
    public void LerpLighting( LightSetting lightSettingA, LightSetting lightSettingB, float lerp )
    {
        dirLight.transform.rotation = Quaternion.Lerp( lightSettingA.rotation1, lightSettingB.rotation1, lerp );
        dirLight.color = Color.Lerp( lightSettingA.color1, lightSettingB.color1, lerp );
        dirLight.intensity = Mathf.Lerp( lightSettingA.intensity1, lightSettingB.intensity1, lerp );

        if( Camera.main != null )
        {
            Camera.main.GetComponent<FogImageEffect>().fogLightHorizonIntensity = Mathf.Lerp( lightSettingA.skyParams.fogLightHorIntensity, lightSettingB.skyParams.fogLightHorIntensity, lerp );
            Camera.main.GetComponent<FogImageEffect>().heightDensity = Mathf.Lerp( lightSettingA.skyParams.fogHeightDensity, lightSettingB.skyParams.fogHeightDensity, lerp );
        }

        ambientLight.SetAmbientLerp( lightSettingA.ambientParams, lightSettingB.ambientParams, lerp );
    }

    /// <summary>
    /// Builds a fresh LightSetting from the live values, leaving its name unset. It serves as the
    /// start point of blends and as the source of the current sky material index.
    /// </summary>
    public LightSetting GetLighting()
    {
        LightSetting lightSetting = new LightSetting();

        lightSetting.rotation1 = dirLight.transform.rotation;
        lightSetting.color1 = dirLight.color;
        lightSetting.intensity1 = dirLight.intensity;

        lightSetting.skyParams = skyParamsHandler.skyParams;

        lightSetting.ambientParams = ambientLight.currentAmbientParams;

        return lightSetting;
    }
}

/// <summary>
/// One lighting preset: directional light rotation, colour and intensity, plus sky and ambient
/// parameters.
/// </summary>
[System.Serializable]
public class LightSetting
{
    public string name;

    [Header( "Dir Light 1" )]
    public Quaternion rotation1;
	public Color color1;
    public float intensity1;

    [Header( "Sky" )]
    public SkyParams skyParams;

    [Header( "Ambient" )]
    public AmbientLightParams ambientParams;
}
