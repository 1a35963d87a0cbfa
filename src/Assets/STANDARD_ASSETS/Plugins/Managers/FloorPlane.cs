/*
 * Each frame after movement, casts a ray down from above the player. If it lands on a fairly flat
 * surface with no Rigidbody in its hierarchy, the plane object is placed on that point and tilted
 * to the surface; otherwise the plane is hidden. The last hit is kept for GetFloorTag.
 */
using UnityEngine;

public class FloorPlane : MonoBehaviour
{
    public static FloorPlane script;
    public GameObject plane;
    private static Vector3 scale = new Vector3(0.2f, 1, 0.2f);
    private const float HEIGHT_FLOOR = 0.3f;
    private RaycastHit hitMem;
    private float factor;
    private float lerpFactor;
    private Vector3 newPos;
    private Quaternion newRot;
    private int mask;

    void Start()
    {
        if (script == null) script = this;

        mask = LayerHandler.Mask("AirFloor");
        LayerHandler.Mask(ref mask, "Player");
    }

    void LateUpdate()
    {
        if (PlayerHandler.script == null) return;

        bool hidePlane = true;
        // The ray starts 0.5 units above the player's position and reaches 4 units, so it finds
        // surfaces up to 3.5 units below that position.
        if (Physics.Raycast(PlayerHandler.script.transform.position + Vector3.up * 0.5f,Vector3.down,out hitMem, 4f, mask, QueryTriggerInteraction.Ignore))
        {
            if (hitMem.normal.y > 0.75f && !HasRigidbody(hitMem.collider.transform))
            {
                // Maps normal.y from the 0.75..1 range to 0..1: a flat floor (1) gives 1 and
                // normal.y 0.875 gives 0.5, so steeper slopes get a lower and smaller plane.
                factor = Mathf.Clamp01(hitMem.normal.y*4 - 3);
                // Snaps in one step when the plane was hidden, otherwise eases at 20 per second.
                lerpFactor = plane.activeSelf ? 20 * Time.deltaTime: 1;
                hidePlane = false;
                newPos = hitMem.point + Vector3.up * HEIGHT_FLOOR * factor;
                // The cross product is zero when the normal points straight up, so that case uses
                // a fixed forward instead.
                if (Vector3.up != hitMem.normal)
                {
                    newRot = Quaternion.LookRotation(Vector3.Cross(Vector3.up, hitMem.normal), hitMem.normal);
                }
                else
                {
                    newRot = Quaternion.LookRotation(Vector3.forward, hitMem.normal);
                }

                plane.transform.position = new Vector3(newPos.x, Mathf.Lerp(plane.transform.position.y, newPos.y, lerpFactor), newPos.z);
                plane.transform.rotation = Quaternion.Lerp(plane.transform.rotation, newRot, lerpFactor);
                plane.transform.localScale = Vector3.Lerp(plane.transform.localScale, Vector3.Lerp(Vector3.zero, scale, factor), lerpFactor);
                plane.SetActive(true);
            }
        }
        if (hidePlane)
        {
            plane.SetActive(false);
        }
    }

    /// <summary>
    /// Walks up from the hit collider through each parent, so a collider under a moving body also
    /// counts; it returns false once past the root with none found.
    /// </summary>
    private bool HasRigidbody(Transform transformObj)
    {
        while ( transformObj != null && transformObj.GetComponent<Rigidbody>() == null)
        {
            transformObj = transformObj.parent;    
        }

        return transformObj != null && transformObj.GetComponent<Rigidbody>() != null;
    }

    public string GetFloorTag()
    {
        if (hitMem.collider == null) return string.Empty;
        return hitMem.collider.tag;
    }
}
