/*
 * Moves a kinematic rigidbody, on this object or on its first child when this object has none,
 * along the path chosen by Type: a line between two transforms, a Bezier curve over a rope, a spin
 * about an axis, a rail, or a chain of carts sharing one rail. ROPE moves nothing and only scrolls
 * a texture in Update. Init runs once, from Start or any earlier call, and sets up the bodies,
 * path, facing offset and starting progress. FixedTick then advances progress each physics step
 * unless SetLockUpdate has locked it, and ResetPosition teleports back to a given progress.
 */
using UnityEngine;

public class MoveSystem : MonoBehaviour
{
    public enum Type
    {
        STRAIGHT,
        FOLLOW_ROPE,
        ROPE,
        ROTATE,
        FOLLOW_RAILS,
        TRAIN_SYSTEM
    }

    public MoveSystem.Type type;

    //Straight and Rope
    public Transform start;
    public Transform end;
    public bool keepPosOffset;

    public enum Speed
    {
        SPEED_0,
        SPEED_1,
        CRATE_SPEED,
        CRATE_SPEED_2,
        CART_SPEED,
        TRAIN_SPEED,
        SPEED_6,
        SPEED_7
    }

    public MoveSystem.Speed speed = MoveSystem.Speed.CRATE_SPEED;

    public enum Timeline
    {
        BEGIN_AT_START,
        CURRENT_TIME
    }

    public MoveSystem.Timeline timeline = MoveSystem.Timeline.CURRENT_TIME;

    public enum Period
    {
        ONCE,
        LOOP
    }

    public MoveSystem.Period period = MoveSystem.Period.LOOP;

    public enum ForwardAxis
    {
        X,
        MINUS_X,
        Y,
        MINUS_Y,
        Z,
        MINUS_Z,
    }

    public MoveSystem.ForwardAxis forwardAxis = MoveSystem.ForwardAxis.Z;
    /// <summary>
    /// Composed after the path rotation so the chosen local axis points along the path; Z gives
    /// identity.
    /// </summary>
    private Quaternion forwardRot = Quaternion.identity;
    private Quaternion dirRot = Quaternion.identity;

    //FOLLOW_ROPE
    public RopeConnection ropeConnection;

    //ROTATE
    public Vector3 rotAxis;

    //FOLLOW_RAILS
    public Rail rail;
    private float tRail;
    private Vector3 railPos;
    private Quaternion railRot;
    /// <summary>
    /// Current rail speed, eased each step toward a target that depends on the slope.
    /// </summary>
    private float speedSlope = 0f;

    //TRAIN_SYSTEM
    private bool rigidbodyOnChild = false;

    public Rigidbody[] carts;
    /// <summary>
    /// Rail parameter for each cart, in the same order as carts.
    /// </summary>
    private float[] tCarts;
    /// <summary>
    /// Each cart's local z offset from cart 0, measured once in Init and passed to the rail's
    /// GetNextTimer to keep the carts spaced.
    /// </summary>
    private float[] initCartDistance;

    //Internals
    private float lerpFactor;
    private Vector3 dir;
    private Vector3 posOffset;
    private float totalDist;
    private float speedValue;
    private BezierCurve bezierCurve;
    private Material ropeMat;
    private bool initDone = false;
    private bool lockUpdate = false;
    private bool onRail = false;

    private void Awake()
    {
        // When there is no Rigidbody here, GetMoveRigidbody and GetMoveTransform use the first
        // child instead.
        rigidbodyOnChild = GetComponent<Rigidbody>() == null;
    }

    private void Start()
    {
        Init();
    }

    public void Init()
    {
        // Later calls return at once, so calling Init before Start is harmless.
        if (initDone)
        {
            return;
        }
        initDone = true;

        if (GetMoveRigidbody() != null)
        {
            InitRigidbody(GetMoveRigidbody());
        }

        if (carts != null && carts.Length > 0)
        {
            for (int i = 0; i < carts.Length; i++)
            {
                InitRigidbody(carts[i].GetComponent<Rigidbody>());
            }
        }

        switch (forwardAxis)
        {
            case MoveSystem.ForwardAxis.X:
                forwardRot = Quaternion.LookRotation(new Vector3(-1f, 0f, 0f));
                break;
            case MoveSystem.ForwardAxis.MINUS_X:
                forwardRot = Quaternion.LookRotation(new Vector3(1f, 0f, 0f));
                break;
            case MoveSystem.ForwardAxis.Y:
                forwardRot = Quaternion.LookRotation(new Vector3(0f, -1f, 0f));
                break;
            case MoveSystem.ForwardAxis.MINUS_Y:
                forwardRot = Quaternion.LookRotation(new Vector3(0f, 1f, 0f));
                break;
            case MoveSystem.ForwardAxis.Z:
                forwardRot = Quaternion.LookRotation(new Vector3(0f, 0f, 1f));
                break;
            case MoveSystem.ForwardAxis.MINUS_Z:
                forwardRot = Quaternion.LookRotation(new Vector3(0f, 0f, -1f));
                break;
        }

        Vector3 ref1 = Vector3.zero;
        Vector3 ref2 = Vector3.zero;

        // Only STRAIGHT and FOLLOW_ROPE fill ref1 and ref2; every other type leaves both zero, so
        // totalDist is 0 and dirRot stays identity.
        switch (type)
        {
            case MoveSystem.Type.STRAIGHT:
                ref1 = start.position;
                ref2 = end.position;
                break;
            case MoveSystem.Type.FOLLOW_ROPE:
                ref1 = ropeConnection.transform.position;
                ref2 = ropeConnection.connectedTo.position;
                bezierCurve = new BezierCurve(ref1, ref2, ropeConnection.curvePower);
                break;
            case MoveSystem.Type.ROPE:

                // Takes the material of the first child tagged "Rope"; Update needs it for ROPE.
                foreach (Transform elmt in transform)
                {
                    if (elmt.tag == "Rope")
                    {
                        ropeMat = elmt.GetComponent<Renderer>().material;
                        break;
                    }
                }

                break;
            case MoveSystem.Type.ROTATE:
                // The local axis is turned into world space once, so later rotation of the object
                // does not change the spin axis.
                rotAxis = transform.rotation * rotAxis;
                rotAxis.Normalize();
                break;
            case MoveSystem.Type.FOLLOW_RAILS:

                if (timeline == MoveSystem.Timeline.CURRENT_TIME)
                {
                    // CURRENT_TIME starts from wherever the body already sits, projected onto the
                    // rail.
                    tRail = rail.GetProjectedPercent(GetMoveTransform().position);
                }

                break;
            case MoveSystem.Type.TRAIN_SYSTEM:
                tCarts = new float[carts.Length];
                initCartDistance = new float[carts.Length];
                for(int i = 0; i < initCartDistance.Length; i++)
                {
                    // For example, carts at local z 0, -6 and -12 give offsets 0, -6 and -12.
                    initCartDistance[i] = carts[i].transform.localPosition.z - carts[0].transform.localPosition.z;
                }

                // Places every cart at the rail start using the offsets just measured.
                ResetPosition();

                break;
        }

        dir = (ref2 - ref1).normalized;
        totalDist = (ref2 - ref1).magnitude;
        if (totalDist > 0)
        {
            // start.forward serves as the up vector, so start must be assigned whenever the two
            // points differ.
            dirRot = Quaternion.LookRotation(dir, start.forward);
        }

        Vector3 refProj = Vector3.Project(GetMoveTransform().position - ref1, dir);
        switch (timeline)
        {
            case MoveSystem.Timeline.BEGIN_AT_START:
                lerpFactor = 0;
                break;
            case MoveSystem.Timeline.CURRENT_TIME:
                // A line from 0 to 20 with the body 5 along it gives 0.25; the projection's length
                // is unsigned.
                lerpFactor = refProj.magnitude / totalDist;
                break;
        }

        speedValue = GetSpeed(speed);
        speedSlope = speedValue;

        if (keepPosOffset)
        {
            // Keeps the body's sideways offset from the line; only STRAIGHT's GetPos adds it back.
            posOffset = GetMoveTransform().position - ref1 - refProj;
        }
        else
        {
            posOffset = Vector3.zero;
        }
    }

    void FixedUpdate()
    {
        if (lockUpdate)
        {
            return;
        }

        FixedTick(Time.fixedDeltaTime);
    }
    
    /// <summary>
    /// Public so a caller can step the motion with its own delta while SetLockUpdate holds off
    /// FixedUpdate.
    /// </summary>
    public void FixedTick(float fixedDeltaTime)
    {
        switch (type)
        {
            case MoveSystem.Type.STRAIGHT:
            case MoveSystem.Type.FOLLOW_ROPE:

                // Progress grows by speed over distance: 10 units/s over 200 units with a 0.02
                // step adds 0.001, so the trip takes 20 seconds.
                lerpFactor += speedValue / totalDist * fixedDeltaTime;
                lerpFactor = Mathf.Clamp01(lerpFactor);
                GetMoveRigidbody().MovePosition(GetPos());
                GetMoveRigidbody().MoveRotation(GetRot());

                if (lerpFactor >= 1f)
                {
                    switch (period)
                    {
                        case MoveSystem.Period.ONCE:
                            gameObject.SetActive(false);
                            break;
                        case MoveSystem.Period.LOOP:
                            ResetPosition();
                            break;
                    }
                }

                break;
            case MoveSystem.Type.ROTATE:

                // Quaternion.Euler takes degrees, so the negated world axis is scaled by speed and
                // step into angles. Multiplying on the left applies the turn in world space.
                GetMoveRigidbody().MoveRotation(Quaternion.Euler(-rotAxis * fixedDeltaTime * speedValue) * GetMoveTransform().rotation);

                break;
            case MoveSystem.Type.FOLLOW_RAILS:

                // Signed pitch picks a target from 0.5× to 1.5× speed: 0° gives 1×, +15° or more
                // (nose down) gives 1.5×, and -15° or less gives 0.5×. speedSlope then moves a 2 ×
                // step fraction toward it, using last step's railRot.
                speedSlope = Mathf.Lerp(speedSlope, Mathf.Lerp(speedValue * 0.5f, speedValue * 1.5f, Mathf.Clamp01(0.5f + Mathf.DeltaAngle(0, railRot.eulerAngles.x) / 30f)), 2f * fixedDeltaTime);
                // A false result means the end of the rail was reached, which marks arrival.
                if (rail.GetNextTransfrom(ref tRail, speedSlope * fixedDeltaTime, ref railPos, ref railRot))
                {
                    GetMoveRigidbody().MovePosition(railPos);
                    GetMoveRigidbody().MoveRotation(railRot * forwardRot);
                    lerpFactor = 0f;
                }
                else
                {
                    lerpFactor = 1f;
                    if (period == MoveSystem.Period.LOOP)
                    {
                        ResetPosition();
                    }
                }

                break;
            case MoveSystem.Type.TRAIN_SYSTEM:

                for(int i = 0; i < tCarts.Length; i++)
                {
                    // Every cart moves the same distance, keeping their spacing; carts that stop
                    // early stay put, and only the last cart stopping counts as arrival.
                    if (rail.GetNextTransfrom(ref tCarts[i], speedValue * fixedDeltaTime, ref railPos, ref railRot))
                    {
                        carts[i].MovePosition(railPos);
                        carts[i].MoveRotation(railRot * forwardRot);
                    }
                    else
                    {
                        if(i == tCarts.Length - 1)
                        {
                            lerpFactor = 1f;
                            if (period == MoveSystem.Period.LOOP)
                            {
                                ResetPosition();
                            }
                        }
                    }
                }

                break;
        }
    }

    private void Update()
    {
        if (lockUpdate)
        {
            return;
        }

        switch (type)
        {
            case MoveSystem.Type.ROPE:

                // The offset grows with time × speed × vertical tiling, so the scroll rate follows
                // the texture scale.
                ropeMat.SetTextureOffset("_MainTex", new Vector2(0f, -Time.time * speedValue * ropeMat.GetTextureScale("_MainTex").y));

                break;
        }
    }

    /// <summary>
    /// lerpFactor reaching 1 means the path is done; rail types set it to exactly 0 or 1.
    /// </summary>
    public bool Arrived()
    {
        return lerpFactor >= 1f;
    }

    public void SetLockUpdate(bool lockUpdate)
    {
        this.lockUpdate = lockUpdate;
    }

    public void ResetPosition(float criticalFactor = 0f)
    {
        // The object stays inactive while the pose is set, and both the body and its transform are
        // written so they agree.
        gameObject.SetActive(false);

        switch (type)
        {
            case MoveSystem.Type.STRAIGHT:
            case MoveSystem.Type.FOLLOW_ROPE:
                lerpFactor = criticalFactor;
                GetMoveRigidbody().position = GetPos();
                GetMoveRigidbody().rotation = GetRot();
                GetMoveTransform().position = GetMoveRigidbody().position;
                GetMoveTransform().rotation = GetMoveRigidbody().rotation;
                break;
            case MoveSystem.Type.FOLLOW_RAILS:
                tRail = criticalFactor;
                // A zero-length step just samples the pose at tRail; if it fails, lerpFactor is
                // set to 1.
                onRail = rail.GetNextTransfrom(ref tRail, 0f, ref railPos, ref railRot);
                GetMoveRigidbody().position = railPos;
                GetMoveRigidbody().rotation = railRot * forwardRot;
                GetMoveTransform().position = GetMoveRigidbody().position;
                GetMoveTransform().rotation = GetMoveRigidbody().rotation;
                lerpFactor = onRail ? 0 : 1;
                break;
            case MoveSystem.Type.TRAIN_SYSTEM:
                
                for(int i = 0; i < tCarts.Length; i++)
                {
                    // Each cart is placed its measured offset away from criticalFactor; the last
                    // cart's onRail result sets lerpFactor.
                    tCarts[i] = rail.GetNextTimer(criticalFactor, initCartDistance[i]);
                    onRail = rail.GetNextTransfrom(ref tCarts[i], 0f, ref railPos, ref railRot);
                    carts[i].position = railPos;
                    carts[i].rotation = railRot * forwardRot;
                    carts[i].transform.position = railPos;
                    carts[i].transform.rotation = railRot * forwardRot;
                }
                lerpFactor = onRail ? 0 : 1;
                break;
        }

        gameObject.SetActive(true);
    }

    public void SetPositionRailT(float t)
    {
        switch (type)
        {
            case MoveSystem.Type.TRAIN_SYSTEM:

                // tCarts exists only after Init, so an earlier call does nothing. MovePosition is
                // used here, so the move is interpolated rather than teleported.
                if(tCarts != null)
                {
                    for (int i = 0; i < tCarts.Length; i++)
                    {
                        tCarts[i] = rail.GetNextTimer(t, initCartDistance[i]);
                        onRail = rail.GetNextTransfrom(ref tCarts[i], 0f, ref railPos, ref railRot);
                        carts[i].MovePosition(railPos);
                        carts[i].MoveRotation(railRot * forwardRot);
                    }
                }

                break;
        }
    }

    /// <summary>
    /// The same table serves every type: units per second for paths, degree scale for ROTATE, and
    /// scroll rate for ROPE.
    /// </summary>
    public static float GetSpeed(MoveSystem.Speed speedParam)
    {
        switch (speedParam)
        {
            case MoveSystem.Speed.SPEED_0:
                return (1f);
            case MoveSystem.Speed.SPEED_1:
                return (3f);
            case MoveSystem.Speed.CRATE_SPEED:
                return (10f);
            case MoveSystem.Speed.CRATE_SPEED_2:
                return (15f);
            case MoveSystem.Speed.CART_SPEED:
                return (22f);
            case MoveSystem.Speed.TRAIN_SPEED:
                return (40f);
            case MoveSystem.Speed.SPEED_6:
                return (50f);
            case MoveSystem.Speed.SPEED_7:
                return (60f);
            default:
                return (0f);
        }
    }

    /// <summary>
    /// Returns progress in the form ResetPosition takes as criticalFactor. For TRAIN_SYSTEM that is
    /// the first cart's parameter, whose offset is 0.
    /// </summary>
    public float GetCriticalParam()
    {
        switch (type)
        {
            case MoveSystem.Type.FOLLOW_RAILS:
                return tRail;
            case MoveSystem.Type.TRAIN_SYSTEM:
                return tCarts[0];
            default:
                return lerpFactor;
        }
    }

    private Rigidbody GetMoveRigidbody()
    {
        if (rigidbodyOnChild)
        {
            return transform.GetChild(0).GetComponent<Rigidbody>();
        }
        return GetComponent<Rigidbody>();
    }

    private Transform GetMoveTransform()
    {
        if (rigidbodyOnChild)
        {
            return transform.GetChild(0).transform;
        }
        return transform;
    }

    private Vector3 GetPos()
    {
        switch (type)
        {
            case MoveSystem.Type.STRAIGHT:
                return Vector3.Lerp(start.position, end.position, lerpFactor) + posOffset;
            case MoveSystem.Type.FOLLOW_ROPE:
                return bezierCurve.Get(lerpFactor);
            default:
                // Types other than the two interpolated paths place their bodies elsewhere, so
                // they get zero here.
                return Vector3.zero;
        }
    }

    private Quaternion GetRot()
    {
        switch (type)
        {
            case MoveSystem.Type.STRAIGHT:
                return dirRot * forwardRot;
            case MoveSystem.Type.FOLLOW_ROPE:
                return Quaternion.LookRotation(bezierCurve.GetDir(lerpFactor)) * forwardRot;
            default:
                return Quaternion.identity;
        }
    }

    private void OnDrawGizmosSelected()
    {
        switch (type)
        {
            case MoveSystem.Type.ROTATE:
                Gizmos.color = Color.yellow;
                Gizmos.DrawLine(GetMoveTransform().position, GetMoveTransform().position + GetMoveTransform().rotation * rotAxis * 50);
                break;
        }
    }

    private void InitRigidbody(Rigidbody rigidbody)
    {
        // Interpolation smooths MovePosition steps between physics updates; being kinematic with
        // no gravity, the body moves only as this script directs.
        rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
        rigidbody.collisionDetectionMode = CollisionDetectionMode.Discrete;
        rigidbody.useGravity = false;
        rigidbody.isKinematic = true;
    }
}
