using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class WaterDepthGrab : MonoBehaviour
{
	CommandBuffer bufferIngame;                                     // The buffer that is used to render the depth grab

	public Mesh aroundCamMesh;                                     // The mesh that will be rendered
	public Material effectMat;                                     // The material used for rendering
    public Material depthToBufferMat;                       // The material used to generate the depth texture
    /// <summary>
    /// Set in Awake, so the last instance to wake is the one referenced.
    /// </summary>
    public static WaterDepthGrab script;

    RenderTexture depthTex;


    void Awake()
    {
        script = this;
    }


    void Start () {
        Clear();
	}

    void OnDisable() {
        Clear();
    }

    public void GetDepth()
    {
    }

    public void OnPreRender() {
        PreRenderCheck();
    }

    void PreRenderCheck() {
        bufferIngame = SetCommandBuffer(GetComponent<Camera>(), bufferIngame);
    }

    /// <summary>
    /// The buffer is attached only once and recorded again every frame.
    /// </summary>
    CommandBuffer SetCommandBuffer(Camera cam, CommandBuffer buffer) {
        if (buffer == null) {
            buffer = new CommandBuffer();
            buffer.name = "Show Depth Effect: " + cam.name;

            cam.AddCommandBuffer(CameraEvent.BeforeLighting, buffer);

        } else {
            buffer.Clear();
        }

        // Get a temporary rendertexture for the depth texture call
        int texId = Shader.PropertyToID("_DepthCopy");
        buffer.GetTemporaryRT(texId, -1, -1);

        

        // Draw a mesh around the camera to gather the depth texture on it
        buffer.DrawMesh(aroundCamMesh, cam.transform.localToWorldMatrix, depthToBufferMat);

        return buffer;
    }

    /// <summary>
    /// Removed from the same event it was added to.
    /// </summary>
    void Clear() {
        if (bufferIngame != null) {
            GetComponent<Camera>().RemoveCommandBuffer(CameraEvent.BeforeLighting, bufferIngame);
            bufferIngame.Clear();
            bufferIngame = null;
        }
    }
}
