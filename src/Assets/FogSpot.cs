/*
 * Spawns a pooled fog particle system at this object's pose and scale on Start, with an emission
 * rate proportional to the scale volume, and draws that volume as a translucent box in the editor.
 */
using UnityEngine;

public class FogSpot : MonoBehaviour {

	// Use this for initialization
	void Start () {
        GameObject go = Pool.script.Generate(PoolElmt.Name.FOG, transform.position, transform.rotation, gameObject.scene); ;
        go.transform.localScale = transform.localScale;
        ParticleSystem.EmissionModule emission = go.GetComponent<ParticleSystem>().emission;
        // 3 particles per second per 400000 cubic units of scale; for example, 100×40×100 gives 3.
        emission.rateOverTime = 3.0f * (transform.localScale.x * transform.localScale.y * transform.localScale.z) / 400000.0f;
	}

    private void OnDrawGizmos() {
        Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
        Gizmos.color = new Color(0, 0, 1.0f, 0.5f);
        Gizmos.DrawCube(Vector3.zero, transform.localScale);
    }
}
