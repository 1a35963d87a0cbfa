/*
 * Merges the meshes of several scene objects into new combined objects, then destroys the
 * originals. Combine(objs) walks the objects from last to first, collecting each mesh with its
 * world matrix. When the next mesh would bring the batch to 65536 vertices or more, it emits a
 * combined copy of the first object and starts a new batch. MeshInfo holds an object's world-space
 * axis-aligned bounds and tests whether two bounds lie within a gap on every axis.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class MeshCombiner
{
    public static void Combine(GameObject[] objs, bool generateUV2 = true)
    {
        // Zero or one object leaves nothing to merge.
        if (objs.Length <= 1)
            return;

        // Collider use and submesh count are read from the first object only.
        bool isMeshCollider = objs[0].GetComponent<MeshCollider>() != null;
        int subMeshCount = objs[0].GetComponent<MeshFilter>().sharedMesh.subMeshCount;
        int totalVertCount = 0;

        if (subMeshCount > 1)
        {
            Debug.LogWarning("Mesh has more than 1 submesh! only use 1 submesh.");
            return;
        }

        List<CombineInstance> combine = new List<CombineInstance>();
        for (int i = objs.Length - 1; i >= 0; i--)
        {
            // Keeps each batch under the 16-bit index limit. With 60000 vertices batched and a
            // next mesh of 6000, the total of 66000 is at least 65536, so the batch is flushed and
            // that mesh starts the next one.
            if (totalVertCount + objs[i].GetComponent<MeshFilter>().sharedMesh.vertexCount >= 65536)
            {
                GameObject part = Combine(objs[0], combine.ToArray(), generateUV2);
                if (isMeshCollider)
                {
                    part.GetComponent<MeshCollider>().sharedMesh = part.GetComponent<MeshFilter>().sharedMesh;
                }

                combine.Clear();
                totalVertCount = 0;
            }

            CombineInstance c;
            c = new CombineInstance();
            c.mesh = objs[i].GetComponent<MeshFilter>().sharedMesh;
            c.transform = objs[i].transform.localToWorldMatrix;

            totalVertCount += objs[i].GetComponent<MeshFilter>().sharedMesh.vertexCount;

            combine.Add(c);
        }

        GameObject result = Combine(objs[0], combine.ToArray(), generateUV2);

        if (isMeshCollider)
        {
            result.GetComponent<MeshCollider>().sharedMesh = result.GetComponent<MeshFilter>().sharedMesh;
        }

        // The originals, including the template objs[0], are destroyed only after every combined
        // copy exists.
        for (int i = objs.Length - 1; i >= 0; i--)
        {
            MonoBehaviour.DestroyImmediate(objs[i]);
        }
    }

    public static GameObject Combine(GameObject template, CombineInstance[] combine, bool generateUV2 = true)
    {
        // The clone sits at the world origin with unit scale because CombineMeshes bakes each
        // world matrix into the vertices. SetParent with worldPositionStays true keeps that
        // placement.
        GameObject combinedMesh = MonoBehaviour.Instantiate(template, Vector3.zero, Quaternion.identity);
        combinedMesh.transform.localScale = Vector3.one;
        combinedMesh.transform.SetParent(template.transform.parent, true);
        combinedMesh.name += " Combined";

        combinedMesh.GetComponent<MeshFilter>().sharedMesh = new Mesh();
        // Arguments: merge submeshes, apply the matrices, and no lightmap data.
        combinedMesh.GetComponent<MeshFilter>().sharedMesh.CombineMeshes(combine, true, true, false);
        combinedMesh.gameObject.SetActive(true);
        return combinedMesh;
    }
}

public class MeshInfo
{
    public GameObject obj;
    public Vector3 mins;
    public Vector3 maxs;
    public bool isCombined = false;

    public MeshInfo(GameObject obj, Mesh mesh)
    {
        this.obj = obj;
        this.isCombined = false;
        // The bounds use rotation and position only; scale is not applied.
        this.mins = obj.transform.rotation * mesh.vertices[0];
        this.maxs = obj.transform.rotation * mesh.vertices[0];

        for (int i = 1; i < mesh.vertices.Length; i++)
        {
            mins = Vector3.Min(mins, obj.transform.rotation * mesh.vertices[i]);
            maxs = Vector3.Max(maxs, obj.transform.rotation * mesh.vertices[i]);
        }
        mins = mins + obj.transform.position;
        maxs = maxs + obj.transform.position;
    }

    /// <summary>
    /// True when the boxes overlap or are separated by at most gap on every axis. With maxs.x 10,
    /// other mins.x 12 and gap 3, the difference of 2 passes.
    /// </summary>
    public bool InCombinationZone(MeshInfo meshinfo, float gap)
    {
        if (meshinfo.mins.x - maxs.x > gap) return false;
        if (meshinfo.mins.y - maxs.y > gap) return false;
        if (meshinfo.mins.z - maxs.z > gap) return false;
        if (mins.x - meshinfo.maxs.x > gap) return false;
        if (mins.y - meshinfo.maxs.y > gap) return false;
        if (mins.z - meshinfo.maxs.z > gap) return false;

        return true;
    }
}
