/*
 * Draws this object's mesh through a command buffer on the main camera before lighting, instead of
 * through its MeshRenderer, which stays disabled.
 */
using UnityEngine;
using UnityEngine.Rendering;


public class WaterDepthRenderer : MonoBehaviour {

    public Mesh mesh;
    public Material mat;

    CommandBuffer buffer;
    Camera cam;

	void Start ()
    {
        mesh = GetComponent<MeshFilter>().mesh;
        mat = GetComponent<MeshRenderer>().material;
        GetComponent<MeshRenderer>().enabled = false;
	}
	
	void Update ()
    {
        if (buffer == null)
        {
            buffer = new CommandBuffer();
            buffer.name = "Water Command";

            cam = Camera.main;
            cam.AddCommandBuffer(CameraEvent.BeforeLighting, buffer);
            GetComponent<MeshRenderer>().enabled = false;
        }
        else
        {
            buffer.Clear();
        }

        // The buffer is cleared and filled again every frame, so the draw follows the current
        // transform.
        buffer.DrawMesh(mesh, this.transform.localToWorldMatrix, mat);

    }

	void OnDisable ()
    {
        if (buffer != null && cam != null)
        {
            cam.RemoveCommandBuffer(CameraEvent.BeforeLighting, buffer);
        }
        // Setting the buffer to null lets Update create and attach a new one if the component is
        // enabled again.
        buffer = null;
    }
}
