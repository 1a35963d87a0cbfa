/*
 * Projects a world position onto the Rail on this object and answers queries about that rail
 * point: its distance, its forward direction, and a point stepped along it. Each query goes
 * through GetTransform, which reads the rail pose at the projected percent and applies railOffset.
 * reversed flips the direction of the step.
 */
using UnityEngine;

public class RideSystem : MonoBehaviour
{
    Rail rail;
    public bool reversed = false;
    public float railOffset = 0f;

    void Awake()
    {
        rail = this.GetComponent<Rail>();
    }

    //state independant, works everywhere
    public float DistanceFromCable(Vector3 position)
    {
        Vector3 tPos;
        Quaternion tRot;

        GetTransform(position, out tPos, out tRot);

        return (tPos - position).magnitude;
    }

    public Vector3 GetPos(Vector3 position)
    {
        // A zero step returns the projected, offset rail point itself.
        return GetNextPos(position, 0f);
    }

    public Vector3 GetDir(Vector3 position)
    {
        Vector3 tPos;
        Quaternion tRot;

        GetTransform(position, out tPos, out tRot);

        return tRot * Vector3.forward;
    }
    
    public Vector3 GetNextPos(Vector3 position, float speedDeltaTime)
    {
        Vector3 tPos;
        Quaternion tRot;

        GetTransform(position, out tPos, out tRot);

        //moving offset
        if (reversed)
            return tPos - tRot * Vector3.forward * speedDeltaTime;
        else
            return tPos + tRot * Vector3.forward * speedDeltaTime;
    }
    
    public bool InsideRail(Vector3 currentPos)
    {
        return rail.InsideRail(rail.GetProjectedPercent(currentPos));
    }

    void GetTransform(Vector3 currentPos, out Vector3 railPos, out Quaternion railRot)
    {
        //return result in world space
        float projPercent = rail.GetProjectedPercent(currentPos);

        railPos = Vector3.zero;
        railRot = Quaternion.identity;

        rail.GetTransfrom(projPercent, ref railPos, ref railRot, -1);

        //orientation
        if (railOffset != 0f)
        {
            // Shifts along the rail's local right axis; 2 places the point 2 units right of the
            // rail, and negative values go left.
            railPos += railRot * Vector3.right * railOffset;
        }

        return;
    }
}
