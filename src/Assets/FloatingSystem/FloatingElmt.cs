/*
 * Buoyancy probe on a floating body. Each physics step it raycasts down from 30 units above itself
 * to find the water surface, marks itself underwater if any of its rotated local check points lies
 * below that height, and then pushes the parent rigidbody up at its own position. Init must be
 * called by the owning FloatingSystem before FixedUpdate runs; it supplies the rigidbody and the
 * 1/n share that splits the force across n probes. The surface can be raised by Perlin noise taken
 * from a Rail on the hit object's parent.
 */
using UnityEngine;

public class FloatingElmt : MonoBehaviour
{
    public float floatingOffset;
    public Vector3[] posUnderwaterCheck;
    public float bounceDrag = 0.1f;

    private Rigidbody rigidbodyParent;
    private FloatingSystem floatingSystem;
    private float nbOfElmtFactor;
    private int waterTriggers;

    private bool underwater;

    private Vector3 archimedeForce;

    private Transform waterParent;
    private float waterHeight;

    public float waterParam;

    // Use this for initialization
    void Start()
    {
        
    }

    public void Init(FloatingSystem floatingSystem, Rigidbody rigidbodyParent, int nbOfElmts) {
        this.floatingSystem = floatingSystem;
        this.rigidbodyParent = rigidbodyParent;
        // With 4 probes each applies a quarter of the force, so the total does not grow with the
        // probe count; nbOfElmts 0 gives an infinite factor.
        this.nbOfElmtFactor = 1.0f / nbOfElmts;
        this.waterTriggers = 0;
    }

    // Update is called once per frame
    void FixedUpdate()
    {
        waterHeight = GetWaterHeight();
        Debug.DrawLine(new Vector3(transform.position.x, waterHeight, transform.position.z), new Vector3(transform.position.x, waterHeight, transform.position.z) + Vector3.forward * 1.0f, Color.blue);

        underwater = false;
        for (int i = 0; i < posUnderwaterCheck.Length; i++)
        {
            // Check points are local offsets rotated with the probe, and the first one found below
            // the water ends the loop.
            if ((transform.position + transform.rotation * posUnderwaterCheck[i]).y < waterHeight)
            {
                // While a check point is under a Rail's water, that rail is passed to the floating
                // system with -1 on every such step.
                if (waterParent != null && waterParent.GetComponent<Rail>() != null) {
                    floatingSystem.SetWater(waterParent.GetComponent<Rail>(), -1);
                }

                underwater = true;
                break;
            }
        }

        if (IsUnderwater())
        {
            // The factor is 1 minus the height of the floating point above the water, clamped to
            // [-3, 3]. For example, 0.5 below gives 1.5, 0.5 above gives 0.5, and 2 above gives
            // -1, which pulls the body down.
            float archimedeFactor = Mathf.Clamp(1.0f - (GetFloatingHeight() - waterHeight), -3, 3);
            // Opposes gravity, scaled by the factor minus a damping term from the upward point
            // velocity. With gravity −9.81, factor 1.5, zero velocity and 4 probes, each probe
            // adds about 3.68 upward. Acceleration mode ignores mass.
            archimedeForce = -Physics.gravity * (archimedeFactor - GetVelocity().y * bounceDrag) * nbOfElmtFactor;
            rigidbodyParent.AddForceAtPosition(archimedeForce, transform.position, ForceMode.Acceleration);
        }
    }

    public bool IsUnderwater()
    {
        return underwater;
    }

    public void Activate(bool toActivate)
    {
        if (toActivate)
        {
            gameObject.SetActive(true);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    private float GetWaterHeight()
    {

        RaycastHit hit;
        // The ray spans from 30 units above the probe to 20 below it and ignores triggers.
        if (Physics.Raycast(transform.position + Vector3.up * 30.0f, Vector3.down, out hit, 50, LayerHandler.MaskAllBut("Water"), QueryTriggerInteraction.Ignore))
        {

            Debug.DrawLine(transform.position + Vector3.up * 30.0f, transform.position - Vector3.up * 20.0f, Color.green);
            waterParent = hit.transform.parent;
            
            // noMove, or a parent without a Rail, uses the flat hit height. Only a parent Rail
            // with isWater adds Perlin noise (about 0 to 1), sampled at world x,z times
            // perlinScale and multiplied by perlinHeight.
            if (floatingSystem.noMove || (waterParent != null && waterParent.GetComponent<Rail>() == null)) {
                return hit.point.y;
            }
            else if (waterParent != null && waterParent.GetComponent<Rail>() != null && waterParent.GetComponent<Rail>().isWater) {
                return  hit.point.y + 
                        Mathf.PerlinNoise(   transform.position.x * waterParent.GetComponent<Rail>().perlinScale,
                                            transform.position.z * waterParent.GetComponent<Rail>().perlinScale)
                                            * waterParent.GetComponent<Rail>().perlinHeight;
            }
            else {
                return hit.point.y;
            }
        }
        else
        {
            Debug.DrawLine(transform.position + Vector3.up * 30.0f, transform.position - Vector3.up * 20.0f, Color.red);
            // With no hit, the height is so low that no point counts as underwater and no force is
            // applied.
            return -1000000000;
        }
    }

    private float GetFloatingHeight()
    {
        return (transform.position + transform.up * floatingOffset).y;
    }

    private Vector3 GetVelocity() {
        return rigidbodyParent.GetPointVelocity(transform.position);
    }

    private void OnDrawGizmos() {
        if (IsUnderwater())
        {
            Gizmos.color = Color.red;
            Gizmos.DrawLine(transform.position, transform.position + archimedeForce * 0.05f);
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        for (int i = 0; i < posUnderwaterCheck.Length; i++)
        {
            Gizmos.DrawSphere(transform.position + transform.rotation * posUnderwaterCheck[i], 0.2f);
        }
    }
}
