using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class FogImageEffect : MonoBehaviour
{
	CommandBuffer bufferIngame;                                     // The buffer that is used to render the weather effect

	public Mesh aroundCamMesh;                                     // The mesh that will be rendered
	public Material effectMat;                                     // The material used for rendering

    [Header("Sun Light Modification")]
    public Color modifSunColor;                                 // The sun color modification
    [Range(0f, 1f)]
    public float modifLerp = 0;                                  // The modification value

    public float fogDensity = 0.0015f;                              // How dense the fog is
    [Range(0.001f, 10)]
    public float heightDensity = 2f;                                // The thickness of the fog
    /// <summary>
    /// Eases toward the camera's y plus distFromPlayerY, so the fog layer lags behind vertical
    /// movement instead of snapping.
    /// </summary>
    float height = 1f;                                              // The height of the fog

    public float distFromPlayerY = 100;                             // The y relative position of the fog
    public float fogGradientExp = 4f;                               // The gradient of the fog
    public float fogLightIntensity = 1f;                            // The intensity of the light on the fog
    public float fogLightHorizonIntensity = 0.06f;                  // The intensity of the light on the fog near the horizon

	void Start() {
        Clear();

    }

    /// <summary>
    /// A factor of 1 makes Lerp jump straight to the target, so the fog starts in place on enable.
    /// </summary>
    void OnEnable() {
        SetHeight(1);
    }

    void Update() {
        // At 60 fps the factor is about 0.083, so roughly 8% of the remaining gap closes each
        // frame. Mathf.Lerp clamps factors above 1.
        SetHeight(5 * Time.deltaTime);
    }
    
    void SetHeight(float smoothFactor) {
        height = Mathf.Lerp(height, transform.position.y + distFromPlayerY, smoothFactor);
    }

	void OnDisable() {
        Clear();
    }

    public void OnPreRender() {
        PreRenderCheck();
    }

    void PreRenderCheck() {
        bufferIngame = SetCommandBuffer(GetComponent<Camera>(), bufferIngame);
    }

    CommandBuffer SetCommandBuffer(Camera cam, CommandBuffer buffer) {
        if (buffer == null) {
            buffer = new CommandBuffer();
            buffer.name = "Fog Image Effect: " + cam.name;

            cam.AddCommandBuffer(CameraEvent.AfterImageEffectsOpaque, buffer);

        } else {
            buffer.Clear();
        }

        SetParams();

        // Draw a mesh around the camera to make sure every pixel is modified
		buffer.DrawMesh(aroundCamMesh, cam.transform.localToWorldMatrix, effectMat);

        return buffer;        
    }

    void Clear() {
        if (bufferIngame != null) {
            GetComponent<Camera>().RemoveCommandBuffer(CameraEvent.AfterImageEffectsOpaque, bufferIngame);
            bufferIngame.Clear();
            bufferIngame.Release();
            bufferIngame = null;
        }
    }

    void SetParams() {

        // Set the params shared with uber camera shader file

        if (LightingManager.script != null) {
            // Both colours are in linear space. A modifLerp of 0 keeps the light's colour and 1
            // uses modifSunColor.
            Shader.SetGlobalColor("_SunLightColor", Color.Lerp(LightingManager.script.dirLight.color.linear, modifSunColor.linear, modifLerp));
        } else {
            // Used whenever LightingManager.script is null.
            Shader.SetGlobalColor("_SunLightColor", new Color(0.067f, 0.138f, 0.347f, 1));
        }

        Shader.SetGlobalFloat("_FogLightHorizonIntensity", fogLightHorizonIntensity);
        Shader.SetGlobalFloat("_FogGradientExp", fogGradientExp);
        Shader.SetGlobalFloat("_FogLightIntensity", fogLightIntensity);

		// Compute the frustum corners from the camera
		Camera cam = GetComponent<Camera>();
		Transform camtr = cam.transform;
		float camNear = cam.nearClipPlane;
		float camFar = cam.farClipPlane;
		float camFov = cam.fieldOfView;
		float camAspect = cam.aspect;

		Matrix4x4 frustumCorners = Matrix4x4.identity;

		float fovWHalf = camFov * 0.5f;

		Vector3 toRight = camtr.right * camNear * Mathf.Tan(fovWHalf * Mathf.Deg2Rad) * camAspect;
		Vector3 toTop = camtr.up * camNear * Mathf.Tan(fovWHalf * Mathf.Deg2Rad);

		Vector3 topLeft = (camtr.forward * camNear - toRight + toTop);
		float camScale = topLeft.magnitude * camFar / camNear;

		topLeft.Normalize();
		topLeft *= camScale;

		Vector3 topRight = (camtr.forward * camNear + toRight + toTop);
		topRight.Normalize();
		topRight *= camScale;

		Vector3 bottomRight = (camtr.forward * camNear + toRight - toTop);
		bottomRight.Normalize();
		bottomRight *= camScale;

		Vector3 bottomLeft = (camtr.forward * camNear - toRight - toTop);
		bottomLeft.Normalize();
		bottomLeft *= camScale;

		frustumCorners.SetRow(0, topLeft);
		frustumCorners.SetRow(1, topRight);
		frustumCorners.SetRow(2, bottomRight);
		frustumCorners.SetRow(3, bottomLeft);


		// Pass the params to the shader

		Vector3 cameraWS = camtr.position;
		// Zero or negative when the camera is at or below the fog height, which sets camBelowFog
		// to 1.
		float camHeight = cameraWS.y - height;
		float camBelowFog = (camHeight <= 0.0f) ? 1.0f : 0.0f;

		Shader.SetGlobalVector("_CameraWS", cameraWS);
		// The w component carries half of heightDensity.
		Shader.SetGlobalVector("_HeightParams", new Vector4(height, camHeight, camBelowFog, heightDensity * 0.5f));




		// Variables from render settings used for the fog render
		FogMode sceneMode = RenderSettings.fogMode;
		// Density comes from this component. Mode, start and end come from RenderSettings.
		float sceneDensity = fogDensity;
		float sceneStart = RenderSettings.fogStartDistance;
		float sceneEnd = RenderSettings.fogEndDistance;
		Vector4 sceneParams;
		bool linear = (sceneMode == FogMode.Linear);
		float diff = linear ? sceneEnd - sceneStart : 0.0f;
		// Avoids dividing by zero when start equals end, or when the mode is not linear (diff is
		// 0). In that case invDiff stays 0.
		float invDiff = Mathf.Abs(diff) > 0.0001f ? 1.0f / diff : 0.0f;
		sceneParams.x = sceneDensity * 1.2011224087f; // density / sqrt(ln(2)), used by Exp2 fog mode
		sceneParams.y = sceneDensity * 1.4426950408f; // density / ln(2), used by Exp fog mode
		// Together with w this gives a linear factor of (end - dist) / (end - start). For example,
		// with start 10 and end 110, invDiff is 0.01, so a distance of 60 gives 1.1 - 0.6 = 0.5.
		sceneParams.z = linear ? -invDiff : 0.0f;
		sceneParams.w = linear ? sceneEnd * invDiff : 0.0f;
		Shader.SetGlobalVector("_SceneFogParams", sceneParams);
		Shader.SetGlobalVector("_SceneFogMode", new Vector4((int)sceneMode, 0, 0, 0));
    }
}
