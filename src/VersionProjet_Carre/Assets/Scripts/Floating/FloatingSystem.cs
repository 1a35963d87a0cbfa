/*
 * Makes a rigidbody float and drift down a river rail, and swaps it for a cheap kinematic glide
 * when it is far from the camera. Awake gives every FloatingElmt this component and the body.
 * While physical, FixedUpdate asks those elements whether any is underwater, then pushes the body
 * along the rail and toward its lane, or adds extra gravity. OptimizationRoutine and the respawn
 * event both call CheckOptimization, which toggles SetOptimization. In that mode the body is moved
 * along the rail with MovePosition at a slope-based speed and hops to a connected river at a
 * rail's end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FloatingSystem : MonoBehaviour
{
    /// <summary>
    /// Stored squared (500 units) so it can be compared with sqrMagnitude without a square root.
    /// </summary>
    private static float optimizationDist = Mathf.Pow(500f, 2);

    public float airGravityFactor = 1f;
    public float riverMiddleWidth = 1f;
    /// <summary>
    /// Square of riverMiddleWidth, computed once in Awake for the sqrMagnitude test in FixedUpdate,
    /// so later edits to riverMiddleWidth are not seen.
    /// </summary>
    private float riverMiddleWidth_2;

    public FloatingElmt[] floatingElmts;

    private Vector3 waterConstantForce;

    public bool noMove;

    private Rail riverRail;

    private bool inOptimization = false;
    private bool inOptimizationPrev = false;

    /// <summary>
    /// Pose and rail parameter used while kinematic: captured by SetOptimization, then advanced in
    /// FixedUpdate.
    /// </summary>
    private float t_opti;
    private Vector3 pos_opti;
    private Quaternion rot_opti;

    /// <summary>
    /// Seconds allowed with no element underwater before the object deactivates itself.
    /// </summary>
    private const float IN_AIR_THRESHOLD = 10f;
    private float inAirTimer = IN_AIR_THRESHOLD;

    private int riverLaneIndex = 1;

    private Coroutine optiRoutine = null;

    /// <summary>
    /// This step's and last step's underwater state; comparing them detects the step the object
    /// enters the water.
    /// </summary>
    private bool underwaterMem;
    private bool underwaterMemPrev;

    private Vector3 dirRail;
    private Vector3 dirMem;

    private float force;

    /// <summary>
    /// Time since Init, used to hold back splashes for the first 2 seconds after enabling.
    /// </summary>
    private float enableTimer;

    private void Awake()
    {
        riverMiddleWidth_2 = riverMiddleWidth * riverMiddleWidth;

        for (int i = 0; i < floatingElmts.Length; i++)
        {
            floatingElmts[i].Init(this, GetComponent<Rigidbody>(), floatingElmts.Length);
        }

    }

    private void Start()
    {
    }

    private void OnEnable()
    {
        StartCoroutine(Init());

        GameEventManager.OnRespawning += Respawning;
    }

    private void OnDisable()
    {
        GameEventManager.OnRespawning -= Respawning;
    }

    private void Respawning(Vector3 playerNewPos)
    {
        // Re-checks against the player's new position at once instead of waiting up to 10 seconds
        // for the next routine pass.
        CheckOptimization(playerNewPos);
    }

    /// <summary>
    /// Physics mode is restored immediately, but the distance loop and the starting velocity wait
    /// one frame.
    /// </summary>
    private IEnumerator Init()
    {
        inAirTimer = IN_AIR_THRESHOLD;

        SetOptimization(false);

        yield return null;

        // Drops any earlier loop handle so only one OptimizationRoutine is driven from this
        // component.
        if (optiRoutine != null)
        {
            StopCoroutine(optiRoutine);
        }

        optiRoutine = StartCoroutine(OptimizationRoutine());

        CheckInitSpeed();

        enableTimer = 0f;
    }

    public void FixedUpdate()
    {
        if (inOptimization)
        {
            if (!noMove)
            {
                // Step length is speed times the fixed step: facing a slope with forward y of
                // -0.15 gives 40.5 × 0.02 = 0.81 units per step.
                if (riverRail.GetNextTransfrom(ref t_opti, GetEquivalentSpeed(rot_opti * Vector3.forward) * Time.fixedDeltaTime, ref pos_opti, ref rot_opti, riverLaneIndex))
                {
                    GetComponent<Rigidbody>().MovePosition(pos_opti);
                }
                else if (riverRail.GetComponent<RiverConnection>() != null)
                {
                    // At the end of a rail that has a RiverConnection, the glide continues on the
                    // next river from parameter 0.5, and SetWater picks the nearest lane.
                    t_opti = 0.5f;
                    SetWater(riverRail.GetComponent<RiverConnection>().nextRiver, -1);
                }
                else
                {
                    gameObject.SetActive(false);
                }
            }
        }
        else
        {
            underwaterMem = false;
            for (int i = 0; i < floatingElmts.Length; i++)
            {
                if (floatingElmts[i].IsUnderwater())
                {
                    underwaterMem = true;
                    break;
                }
            }

            if (underwaterMem && riverRail != null)
            {
                dirRail = riverRail.GetDir(transform.position, 0f);
                force = GetForce(dirRail);
                // Above 15 units/s the push tilts downward: at 45 units/s, (45 - 15) / 30 = 1 adds
                // a full unit down before normalizing.
                dirMem = dirRail + Vector3.down * Mathf.Max(GetComponent<Rigidbody>().velocity.magnitude - 15f, 0f) / 30f;
                dirMem.Normalize();
                GetComponent<Rigidbody>().AddForce(dirMem * force * riverRail.forceFactor, ForceMode.Acceleration);

                //Constant middle lane force
                dirMem = riverRail.GetRiverPos(transform.position, riverLaneIndex) - transform.position;
                // Outside the middle band a fixed acceleration of 8, scaled by forceFactor, pulls
                // toward the lane centre; inside the band there is no pull.
                if (dirMem.sqrMagnitude > riverMiddleWidth_2)
                {
                    dirMem.Normalize();
                    GetComponent<Rigidbody>().AddForce(dirMem * 8 * riverRail.forceFactor, ForceMode.Acceleration);
                }
            }
            else
            {
                // Unity already applies gravity once, so this adds only the excess: a factor of 1
                // adds nothing and 2 doubles it. It also runs when underwater with no rail.
                GetComponent<Rigidbody>().AddForce(Physics.gravity * (airGravityFactor - 1f), ForceMode.Acceleration);
            }

            if (underwaterMem)
            {
                inAirTimer = IN_AIR_THRESHOLD;
            }
            else
            {
                // After 10 seconds with no element underwater the object disables itself.
                inAirTimer -= Time.fixedDeltaTime;
                if (inAirTimer <= 0f)
                {
                    gameObject.SetActive(false);
                }
            }

            // Splash only on the step of entering the water, not on the step after leaving
            // kinematic mode, after the 2-second grace, and where the last rail direction is
            // shallow (|y| under 0.3).
            if (!inOptimizationPrev && enableTimer > 2f && underwaterMem && !underwaterMemPrev && Mathf.Abs(dirRail.y) < 0.3f)
            {
                GameObject splash = Pool.script.Generate(PoolElmt.Name.SPLASH, transform.position + Vector3.down * 1.5f, Quaternion.identity, gameObject.scene);
                // Power follows vertical speed: falling at 5 units/s gives 0.5, and 10 or more
                // gives 1.
                splash.GetComponent<SplashHandler>().SetPower(Mathf.Clamp01(Mathf.Abs(GetComponent<Rigidbody>().velocity.y) / 10f));
            }

            underwaterMemPrev = underwaterMem;
        }

        // Inside FixedUpdate, Time.deltaTime returns the fixed step.
        enableTimer += Time.deltaTime;
        inOptimizationPrev = inOptimization;
    }

    public void SetWater(Rail riverRail, int laneIndex = -1)
    {
        this.riverRail = riverRail;
        // A rail with one lane or none uses lane 1. Otherwise an explicit index is used, and -1
        // picks the lane whose river point is closest by squared distance.
        if (riverRail.nbOfLanes <= 1)
        {
            riverLaneIndex = 1;
        }
        else if (laneIndex >= 0)
        {
            riverLaneIndex = laneIndex;
        }
        else
        {
            float sqrMax = 10000000000000f;
            float dist;
            for (int i = 0; i < riverRail.nbOfLanes; i++)
            {
                dist = (riverRail.GetRiverPos(transform.position, i) - transform.position).sqrMagnitude;
                if (dist < sqrMax)
                {
                    sqrMax = dist;
                    riverLaneIndex = i;
                }
            }
        }
    }

    public Rail GetWater()
    {
        return riverRail;
    }

    private float GetForce(Vector3 dir)
    {
        // Mathf.Lerp clamps t, so flat or uphill gives 3, forward y of -0.15 gives 13.25, and -0.3
        // or steeper gives 23.5.
        return Mathf.Lerp(3, 23.5f, -dir.y / 0.3f);
    }

    private float GetEquivalentSpeed(Vector3 dir)
    {
        // The same clamp gives 16 when flat or uphill, 40.5 at y of -0.15, and 65 at -0.3 or
        // steeper.
        return Mathf.Lerp(16, 65, -dir.y / 0.3f);
    }

    public static float GetDistanceFactor(float slope)
    {
        // A slope of 0.15 gives 2.
        return Mathf.Lerp(1, 3, slope / 0.3f);
    }

    private IEnumerator OptimizationRoutine()
    {
        while (true)
        {
            if (Camera.main != null)
            {
                CheckOptimization(Camera.main.transform.position);
            }
            // A random 5 to 10 second wait spreads the checks of many floating objects across
            // different frames.
            yield return new WaitForSeconds(5f + Random.value * 5);
        }
    }

    private void CheckOptimization(Vector3 playerPos)
    {
        // Goes kinematic only beyond 500 units, and only when there is a rail to follow or noMove
        // is set; otherwise physics is restored.
        if ((noMove || riverRail != null) && (transform.position - playerPos).sqrMagnitude > optimizationDist)
        {
            if (!inOptimization)
            {
                SetOptimization(true);
            }
        }
        else
        {
            if (inOptimization)
            {
                SetOptimization(false);
            }
        }
    }

    private void SetOptimization(bool inOptimizationParam)
    {
        // The flag is set even when the body is already in the requested state; the body and
        // elements change only on a real transition.
        inOptimization = inOptimizationParam;

        if (inOptimizationParam)
        {
            if (!GetComponent<Rigidbody>().isKinematic)
            {
                GetComponent<Rigidbody>().isKinematic = true;

                for (int i = 0; i < floatingElmts.Length; i++)
                {
                    floatingElmts[i].Activate(false);
                }

                if (!noMove)
                {
                    pos_opti = transform.position;
                    rot_opti = transform.rotation;
                    // Snapshot so the kinematic glide resumes from where the physical body was.
                    t_opti = riverRail.GetProjectedPercent(pos_opti);
                }
            }
        }
        else if (GetComponent<Rigidbody>().isKinematic)
        {
            for (int i = 0; i < floatingElmts.Length; i++)
            {
                floatingElmts[i].Activate(true);
            }

            GetComponent<Rigidbody>().isKinematic = false;
            // WakeUp makes a body that fell asleep while kinematic respond to forces again.
            GetComponent<Rigidbody>().WakeUp();
        }
    }

    private void CheckInitSpeed()
    {
        if (!inOptimization && !noMove && riverRail != null)
        {
            dirMem = riverRail.GetDir(transform.position, 0f);
            // Starts at the same speed the kinematic glide would use for this slope, so switching
            // modes does not jolt the speed.
            GetComponent<Rigidbody>().velocity = dirMem * GetEquivalentSpeed(dirMem) * riverRail.forceFactor;
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (!inOptimization)
        {
            // Impulse divided by the step approximates contact force; above 5000 a sound plays,
            // with volume rising linearly to full at 10000 (7500 gives 0.5).
            Vector3 dirSpeed = collision.impulse / Time.fixedDeltaTime;
            float speed = dirSpeed.magnitude;

            if (speed > 5000)
            {
                GameEventManager.CallPlayAudioVolume("crateImpact", transform.position, Mathf.Clamp01((speed - 5000) / 5000));
            }
        }
    }
}
