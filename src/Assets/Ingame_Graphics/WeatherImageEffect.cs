using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class WeatherImageEffect : MonoBehaviour {

	CommandBuffer bufferIngame;                                     // The buffer that is used to render the weather effect

	public Mesh aroundCamMesh;                                     // The mesh that will be rendered
	public Material effectMat;                                     // The material used for rendering

	public Mesh cubeMesh;                                           // Mesh of the exclusions
	public Material exclusionMat;                                  // Material used to write in the exclusion buffer

	public float snowFactor = 1f;                                   // The percentage of snow on the grass

    /// <summary>
    /// Static, so one list serves every camera with this effect. WeatherExclusion instances add
    /// themselves here on enable and remove themselves on disable.
    /// </summary>
    static List<WeatherExclusion> exclusionInstances = new List<WeatherExclusion>();


	/// <summary>
	/// Clear does nothing while no buffer has been created.
	/// </summary>
	void Start () {
        Clear();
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

    /// <summary>
    /// The buffer is created and attached only once. On later frames it is cleared and recorded
    /// again, because the exclusions, their transforms and the camera matrix can change every
    /// frame.
    /// </summary>
    CommandBuffer SetCommandBuffer(Camera cam, CommandBuffer buffer) {
        if (buffer == null) {
            buffer = new CommandBuffer();
            buffer.name = "Weather Image Effect: " + cam.name;

            cam.AddCommandBuffer(CameraEvent.BeforeLighting, buffer);

        } else {
            buffer.Clear();
        }

		// Sets a first render texture that has the content of the exclusion texture
		int texNameId = Shader.PropertyToID("_ExclusionMap");
		// A width and height of -1 give a texture at the camera's pixel size.
		buffer.GetTemporaryRT(texNameId, -1, -1, 0, FilterMode.Bilinear, RenderTextureFormat.ARGB32);
		// The exclusion map is the colour target, paired with the camera's own depth buffer.
		buffer.SetRenderTarget(texNameId, BuiltinRenderTextureType.CameraTarget);

		// For each exclusion, draw the cube mesh shaped in the buffer
		for (int i = 0; i < exclusionInstances.Count; i++) {
            MaterialPropertyBlock exclusionProps = new MaterialPropertyBlock();
            exclusionProps.SetFloat("_Smoothness", exclusionInstances[i].smoothness);
            // The exclusion's full matrix places the cube, so the object's scale sets the size of
            // the box. This is the same matrix WeatherExclusion uses for its gizmo.
            buffer.DrawMesh(cubeMesh, exclusionInstances[i].transform.localToWorldMatrix, exclusionMat, 0, -1, exclusionProps);
        }




		// This part of the function is the blit that stores the previous MRT into actual RTs so they can be used in the camera image effect
		// Store each buffer into a new Render Texture to be able to use each one as a texture in the following effect
		int diffNameId = Shader.PropertyToID("_DiffuseCopy");
		int specNameId = Shader.PropertyToID("_SpecSmoothCopy");
		int normNameId = Shader.PropertyToID("_NormalsCopy");
		int depthNameId = Shader.PropertyToID("_DepthCopy");
		buffer.GetTemporaryRT(diffNameId, -1, -1, 0, FilterMode.Bilinear, RenderTextureFormat.ARGB32);
		buffer.GetTemporaryRT(specNameId, -1, -1, 0, FilterMode.Bilinear, RenderTextureFormat.ARGB32);
		buffer.GetTemporaryRT(normNameId, -1, -1, 0, FilterMode.Bilinear, RenderTextureFormat.ARGB32);
		buffer.GetTemporaryRT(depthNameId, -1, -1, 0, FilterMode.Bilinear, RenderTextureFormat.ARGB32);

        // The copies are taken here, before the GBuffers are bound as targets again below. This
        // lets effectMat read the original surfaces while writing new ones.
        buffer.Blit(BuiltinRenderTextureType.GBuffer0, diffNameId);
        buffer.Blit(BuiltinRenderTextureType.GBuffer1, specNameId);
        buffer.Blit(BuiltinRenderTextureType.GBuffer2, normNameId);
        buffer.Blit(BuiltinRenderTextureType.ResolvedDepth, depthNameId);

        // Writing to the three GBuffers at once replaces diffuse, specular/smoothness and normals
        // for the lighting pass.
        RenderTargetIdentifier[] mrt = { BuiltinRenderTextureType.GBuffer0, BuiltinRenderTextureType.GBuffer1, BuiltinRenderTextureType.GBuffer2 };
        buffer.SetRenderTarget(mrt, BuiltinRenderTextureType.CameraTarget);



        // Draw a mesh around the camera to make sure every pixel is modified
        effectMat.SetFloat("_SnowFact", snowFactor);
		buffer.DrawMesh(aroundCamMesh, cam.transform.localToWorldMatrix, effectMat);


		return buffer;        
    }

    void Clear() {
        if (bufferIngame != null) {
            GetComponent<Camera>().RemoveCommandBuffer(CameraEvent.BeforeLighting, bufferIngame);
            bufferIngame.Clear();
            bufferIngame.Release();
            bufferIngame = null;
        }
    }

    /// <summary>
    /// Duplicates are ignored, so enabling an exclusion twice never draws it twice.
    /// </summary>
    public static void AddExclusion(WeatherExclusion weatherExclusion) {
        int index = GetExclusionIndex(weatherExclusion);

        if (index < 0) {
            exclusionInstances.Add(weatherExclusion);
        }
    }

    /// <summary>
    /// Does nothing when the exclusion is not in the list.
    /// </summary>
    public static void RemoveExclusion(WeatherExclusion weatherExclusion) {
        int index = GetExclusionIndex(weatherExclusion);

        if (index >= 0) {
            exclusionInstances.RemoveAt(index);
        }
    }

    /// <summary>
    /// Compares references. Returns -1 when the exclusion is absent.
    /// </summary>
    private static int GetExclusionIndex(WeatherExclusion weatherExclusion) {
        for (int i = 0; i < exclusionInstances.Count; i++) {
            if (exclusionInstances[i] == weatherExclusion) {
                return i;
            }
        }

        return -1;
    }
}
