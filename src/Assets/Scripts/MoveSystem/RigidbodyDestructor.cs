/*
 * Deactivates any non-player object that enters this trigger. It walks up from the touched
 * collider to the nearest ancestor with a Rigidbody and switches that object off. Colliders with
 * no Rigidbody above them are ignored.
 */
using UnityEngine;

public class RigidbodyDestructor : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnTriggerEnter(Collider other)
    {
        if (!LayerHandler.Equals(other.gameObject.layer, "Player"))
        {
            Transform rbTrans = GetRigidbodyTransform(other.transform);
            if (rbTrans != null)
            {
                rbTrans.gameObject.SetActive(false);
            }
        }
    }

    Transform GetRigidbodyTransform (Transform transformObj)
    {
        while (transformObj != null && transformObj.GetComponent<Rigidbody>() == null)
        {
            transformObj = transformObj.parent;
        }
        return transformObj;
    }

    void OnDrawGizmos()
    {
        // Drawn in local space so that rotation and scale match the BoxCollider size; this needs a
        // BoxCollider on the object.
        Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.localScale);
        Gizmos.color = new Color(0f, 0f, 0f, 1f);
        Gizmos.DrawCube(Vector3.zero, GetComponent<BoxCollider>().size);
    }
}
