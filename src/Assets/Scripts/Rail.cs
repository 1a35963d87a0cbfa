/*
 * Models a path through control nodes as a chain of cubic Bezier segments, and converts between
 * world positions and a rail parameter t. The integer part of t is a control node index and the
 * fraction is the position inside the segment that starts at that node. Callers either advance t
 * by a distance and sample it, or pass a world position that is projected onto the nearest node to
 * get t and then sampled. Each sample rebuilds the shared cubicBezierCurve field, and water rails
 * can shift results sideways into evenly spaced lanes. When the rail is selected, it draws its
 * path and a train-sized outline as gizmos.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Rail : MonoBehaviour
{
    [HideInInspector]
    public List<Node> nodes;

    [HideInInspector]
    public List<UnityEngine.Object> supportObjs;
    [HideInInspector]
    public UnityEngine.Object refObj;
    [HideInInspector]
    public bool edit;

    [HideInInspector]
    public bool autoGenerate;
    [HideInInspector]
    public bool combine = true;
    [HideInInspector]
    public int combinePack = 40;

    public float perlinScale = 1;
    public float perlinHeight = 10;
    public float forceFactor = 1;

    public bool isWater;
    public int nbOfLanes = 1;
    public float waterLaneOffset;

    [HideInInspector]
    public List<Node> controlNodes;
    [HideInInspector]
    public float nodeLength;

    /// <summary>
    /// Scratch curve overwritten by every GetTransfrom call, so it only reflects the latest sample.
    /// </summary>
    CubicBezierCurve cubicBezierCurve;
    Vector3 dir;

    private class DebugParams
    {
        public float trainHeight = 8;
        public float trainWidth = 6;
    }

    DebugParams debugParams = new DebugParams();

    void Start()
    {
    }

    public List<Node> GetControlNodes()
    {
        return controlNodes;
    }

    //renvoit le rang du noeud de contrôle le plus proche
    public float GetProjectedPercent(Vector3 posToCheck)
    {
        // Needs at least one control node. Picks the nearest node by squared distance, then
        // projects the offset onto the direction to the next node and adds it as a fraction of
        // nodeLength; with nodeLength 10, nearest node 3 and a projection of 4, t is 3.4.
        int minId = 0;
        float minDistSqr = (controlNodes[0].GetPos(transform) - posToCheck).sqrMagnitude;
        for (int i = 1; i < controlNodes.Count; i++)
        {
            float distSqr = (controlNodes[i].GetPos(transform) - posToCheck).sqrMagnitude;
            if (minDistSqr > distSqr)
            {
                minDistSqr = distSqr;
                minId = i;
            }
        }
        Vector3 toPos = posToCheck - controlNodes[minId].GetPos(transform);
        if (minId < controlNodes.Count - 1)
        {
            Vector3 dir = (controlNodes[minId + 1].GetPos(transform) - controlNodes[minId].GetPos(transform)).normalized;
            float dot = Vector3.Dot(toPos, dir);
            return minId + dot / nodeLength;
        }
        else if (minId >= 1)
        {
            // The last node has no next one, so the projection is taken toward the previous node
            // and subtracted: nearest node 5 and a projection of 2 give 4.8.
            Vector3 dir = (controlNodes[minId - 1].GetPos(transform) - controlNodes[minId].GetPos(transform)).normalized;
            float dot = Vector3.Dot(toPos, dir);
            return minId - dot / nodeLength;
        }

        // Only reached with a single control node, whose index 0 is returned.
        return minId;
    }

    //renvoit false si sort du rail
    public bool GetNextTransfrom(ref float t, float distance, ref Vector3 pos, ref Quaternion rot, int laneIndex = -1)
    {
        // Advances t in place before sampling, so the caller's timer moves even when the rail has
        // been left.
        t = GetNextTimer(t, distance);
        return GetTransfrom(t, ref pos, ref rot, laneIndex);
    }

    //renvoit false si sort du rail
    public bool GetTransfrom(float t, ref Vector3 pos, ref Quaternion rot, int laneIndex = -1)
    {
        // Inside the rail means 0 <= t < node count; a normal segment bends by this node's
        // outgoing handle and the next node's incoming one, while the unit past the last node runs
        // straight along its forward axis.
        if (t >= 0 && Mathf.FloorToInt(t) < controlNodes.Count)
        {
            if (Mathf.FloorToInt(t) < controlNodes.Count - 1)
                cubicBezierCurve = new CubicBezierCurve(controlNodes[Mathf.FloorToInt(t)].pos,
                    controlNodes[Mathf.FloorToInt(t)].GetBezierPoint(true),
                    controlNodes[Mathf.FloorToInt(t) + 1].GetBezierPoint(false),
                    controlNodes[Mathf.FloorToInt(t) + 1].pos);
            else
                cubicBezierCurve = new CubicBezierCurve(controlNodes[Mathf.FloorToInt(t)].pos,
                    controlNodes[Mathf.FloorToInt(t)].GetBezierPoint(true),
                    controlNodes[Mathf.FloorToInt(t)].pos + controlNodes[Mathf.FloorToInt(t)].rot * Vector3.forward * (nodeLength - 1),
                    controlNodes[Mathf.FloorToInt(t)].pos + controlNodes[Mathf.FloorToInt(t)].rot * Vector3.forward * nodeLength);

            // The curve is evaluated in the rail's local space with the fractional part of t, then
            // moved into world space; the rotation faces along the curve tangent.
            pos = transform.position + transform.rotation * cubicBezierCurve.Get(t % 1);
            rot = transform.rotation * Quaternion.LookRotation(cubicBezierCurve.GetDir(t % 1));

            // Only multi-lane water rails with a lane index of zero or more are shifted, so the
            // default -1 keeps the centre line.
            if (isWater && nbOfLanes > 1 && laneIndex >= 0)
            {
                pos += rot * Vector3.right * GetLaneOffset(laneIndex);
            }

            return true;
        }

        // Off the rail the result snaps to the nearest end node and uses that node's own rotation;
        // t = 4.2 with 4 nodes clamps to node 3.
        pos = transform.position + transform.rotation * controlNodes[Mathf.RoundToInt(Mathf.Clamp(t, 0, controlNodes.Count - 1))].pos;
        rot = transform.rotation * controlNodes[Mathf.RoundToInt(Mathf.Clamp(t, 0, controlNodes.Count - 1))].rot;

        if (isWater && nbOfLanes > 1 && laneIndex >= 0)
        {
            pos += rot * Vector3.right * GetLaneOffset(laneIndex);
        }

        // A t below zero still reports true; only running past the end reports false.
        return (t < 0);
    }

    public bool InsideRail(float t)
    {
        return t >= 0 && Mathf.FloorToInt(t) < controlNodes.Count;
    }

    public float GetNextTimer(float t, float distance)
    {
        // Converts distance with the fixed nodeLength whatever the real curve length: 5 units with
        // nodeLength 10 adds 0.5.
        return t + distance / nodeLength;
    }

    public void GetTransform(Vector3 currentPos, out Vector3 railPos, out Quaternion railRot, float railOffset = 0)
    {
        // The in-rail flag from GetTransfrom is ignored, so positions off either end get the
        // clamped end node pose.
        float t = GetProjectedPercent(currentPos);
        railPos = Vector3.zero;
        railRot = Quaternion.identity;
        GetTransfrom(t, ref railPos, ref railRot);

        if (railOffset != 0)
        {
            railPos += railRot * Vector3.right * railOffset;
        }
    }

    public Vector3 GetRiverPos(Vector3 position, int lane)
    {
        float t = GetProjectedPercent(position);
        Vector3 railPos = Vector3.zero;
        Quaternion railRot = Quaternion.identity;
        // Unlike GetTransform, passes the lane, so water rails return the lane position rather
        // than the centre line.
        GetTransfrom(t, ref railPos, ref railRot, lane);
        return railPos;

    }

    public float DistanceFromRail(Vector3 position, float railOffset = 0)
    {
        GetTransform(position, out Vector3 railPos, out Quaternion railRot, railOffset);
        return (railPos - position).magnitude;
    }

    public Vector3 GetPos(Vector3 position, float railOffset = 0)
    {
        // A zero step makes GetNextPos return the projected rail point itself.
        return GetNextPos(position, 0, railOffset);
    }

    public Vector3 GetDir(Vector3 position, float railOffset = 0)
    {
        GetTransform(position, out Vector3 railPos, out Quaternion railRot, railOffset);
        return railRot * Vector3.forward;
    }

    public Vector3 GetNextPos(Vector3 position, float speedDeltaTime, float railOffset = 0)
    {
        GetTransform(position, out Vector3 railPos, out Quaternion railRot, railOffset);
        // The step follows the tangent in a straight line, not the curve, so long steps on bends
        // land off the rail.
        return railPos + railRot * Vector3.forward * speedDeltaTime;
    }

    // Draw gizmos
    void OnDrawGizmosSelected()
    {
        if (controlNodes == null)
            return;

        Vector3 posA = Vector3.zero;
        Vector3 posB = Vector3.zero;
        Quaternion rotA = Quaternion.identity;
        Quaternion rotB = Quaternion.identity;

        // Walks each segment in steps of 0.1 in t and draws from the previous sample to the
        // current one; the run past the last node is not drawn.
        for (int i = 0; i < (controlNodes.Count - 1); i++)
        {
            for (float t = i; t < i + 1f; t = t + 0.1f)
            {
                GetTransfrom(t, ref posA, ref rotA);
                // The first sample has no previous point, so it is only stored; posB carries over
                // between segments so they join up.
                if (t > 0)
                {
                    if (isWater)
                    {
                        for (int j = 0; j < nbOfLanes; j++)
                        {
                            DrawGizmoElmt(posB, posA, rotA, GetLaneOffset(j));
                        }
                    }
                    else
                    {
                        DrawGizmoElmt(posB, posA, rotA, 0);
                    }
                }
                posB = posA;
                rotB = rotA;
            }
        }
    }

    float GetLaneOffset(int laneId)
    {
        // Centres the lanes on the rail: 3 lanes with waterLaneOffset 2 give -2, 0 and 2, and 2
        // lanes give -1 and 1.
        return ((laneId - ((nbOfLanes - 1) / 2f)) * waterLaneOffset);
    }

    void DrawGizmoElmt(Vector3 posA, Vector3 posB, Quaternion rot, float offset)
    {
        // Draws the centre line in white, plus two yellow lines trainHeight above it and half of
        // trainWidth to each side.
        posA += rot * Vector3.right * offset;
        posB += rot * Vector3.right * offset;

        Gizmos.color = Color.white;
        Gizmos.DrawLine(posA, posB);
        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(posA + (Vector3.up * debugParams.trainHeight) - rot * Vector3.right * (debugParams.trainWidth / 2),
            posB + (Vector3.up * debugParams.trainHeight) - rot * Vector3.right * (debugParams.trainWidth / 2));
        Gizmos.DrawLine(posA + (Vector3.up * debugParams.trainHeight) + rot * Vector3.right * (debugParams.trainWidth / 2),
            posB + (Vector3.up * debugParams.trainHeight) + rot * Vector3.right * (debugParams.trainWidth / 2));
    }
}
