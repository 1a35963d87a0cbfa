/*
 * Spawns copies of movingPrefab at a fixed time interval and binds each one to the start–end line
 * and to any RopeConnection or Rail on this object. Instances that have arrived or been
 * deactivated are reused. Init turns the Distance choice into a spacing and divides it by the
 * speed to get the spawn period. Tick counts a timer down and calls GenerateObj once per period,
 * optionally filtered by the fillSystem pattern. Prewarm fills the route before play, either by
 * replaying saved per-object params or by simulating half-second ticks. Init must run before Tick
 * or GenerateObj so that period is set and movingObjs exists.
 */
using System.Collections.Generic;
using UnityEngine;

public class MoveSystemHandler : MonoBehaviour
{
    [HideInInspector] public List<Node> controlNodes;
    [HideInInspector] public float nodeLength;

    CubicBezierCurve cubicBezierCurve;
	
	public GameObject movingPrefab;

	[Header("Straight Params")]
	public Transform start;
	public Transform end;

    [Header("Empty Generations")]
    public bool useEmptyGen;
    public bool[] fillSystem;

    [Header("Prewarm")]
    public bool bypassPrewarm = false;
    [Range(0, 1)] public float prewarmDelayPercent;
    /// <summary>
    /// Step size of the simulated prewarm; the main loop stops at 100 simulated seconds, so it runs
    /// at most 200 steps.
    /// </summary>
    private const float PREWARM_TICK = 0.5f;

    [Header("Prewarm Internal Params")]
    public List<float> prewarmCriticalParams;
    public float prewarmInitTimer;

    public enum Distance
    {
        DIST_0,
        STANDARD_DIST,
        DIST_2,
        DIST_3,
        TRAIN_DIST,
        DIST_5
    }
    public Distance   distance  = Distance.STANDARD_DIST;
	public MoveSystem.Speed   speed     = MoveSystem.Speed.CRATE_SPEED;
    /// <summary>
    /// dist is the spacing in units, period is the number of seconds between spawns, and timer
    /// counts down to the next spawn.
    /// </summary>
    float dist, period, timer;
    
    private List<GameObject> movingObjs;
    int index;

    bool generationFull;

    bool inPrewarm;

    private void Start()
    {
        Init();

        if(!bypassPrewarm)
            Prewarm();
    }

    private void Init()
    {
        switch(distance)
        {
            case Distance.DIST_0:
                dist = 20f;
                break;

            case Distance.STANDARD_DIST:
                dist = 35f;
                break;

            case Distance.DIST_2:
                dist = 80f;
                break;

            case Distance.DIST_3:
                dist = 160f;
                break;

            case Distance.TRAIN_DIST:
                dist = 320f;
                break;

            case Distance.DIST_5:
                dist = 640f;
                break;
        }

        // Gives the travel time of one spacing: with STANDARD_DIST (35) and a speed of 7, a spawn
        // happens every 5 seconds.
        period = dist / MoveSystem.GetSpeed(speed);

        //existing moving objs list will not change
        if (movingObjs == null)
        {
            movingObjs = new List<GameObject>();
        }
    }

    void Update () 
	{
        Tick(Time.deltaTime);
    }
    
    public void Tick(float deltaTime)
    {
        timer -= deltaTime;
        if (timer <= 0f)
        {
            // Adding the period instead of resetting keeps the overshoot, so spawns stay evenly
            // spaced; one call spawns at most once even if deltaTime spans several periods.
            timer += period;

            if (useEmptyGen)
            {
                // With an empty or null pattern nothing spawns while useEmptyGen is set; the index
                // advances each period, so {true, false, false} spawns on every third period.
                if (fillSystem != null && fillSystem.Length > 0)
                {
                    //generate
                    if (fillSystem[index])
                    {
                        generationFull = GenerateObj();
                    }

                    //indexing
                    index++;
                    if (index >= fillSystem.Length)
                    {
                        index = 0;
                    }
                }
            }
            else
            {
                generationFull = GenerateObj();
            }
        }
    }

    /// <summary>
    /// Needs a Rail on this object. After Prewarm, tTrain is wrapped by the rail's one-spacing
    /// value, and object i is placed at that value advanced by i spacings.
    /// </summary>
    public void ResetTrain(float tTrain)
    {
        Prewarm();
        Rail train = this.GetComponent<Rail>();

        float cycleInLength = train.GetNextTimer(0f, dist);
        for (int i = 0; i < movingObjs.Count; i++)
        {
            movingObjs[i].GetComponent<MoveSystem>().ResetPosition(train.GetNextTimer(tTrain % cycleInLength, dist * (i)));
        }
    }
    
    public void Prewarm (bool useCriticalParams = true)
    {
        //use prefab critical params
        if (useCriticalParams && prewarmCriticalParams != null && prewarmCriticalParams.Count > 0)
        {
            // Each saved param spawns or recycles one object and places it there; restoring
            // prewarmInitTimer keeps the next spawn in the same phase as when the params were
            // saved.
            for (int i = 0; i < prewarmCriticalParams.Count; i++)
            {
                GenerateObj();
                movingObjs[movingObjs.Count - 1].GetComponent<MoveSystem>().ResetPosition(prewarmCriticalParams[i]);
            }

            //init params gen
            timer = prewarmInitTimer;
        }
        else
        {
            // Called again so that period and movingObjs are ready even if Prewarm runs before
            // Start.
            Init();

            float tPrewarm = 0f;
            // While this is set, newly created objects get their update lock on and only advance
            // through the FixedTick calls below.
            inPrewarm = true;

            while (tPrewarm < 100f)
            {
                // Stops once an object has been recycled, which means one has arrived or gone
                // inactive; with useEmptyGen the loop runs the full 100 seconds.
                if (!useEmptyGen && generationFull)
                    break;

                tPrewarm += PREWARM_TICK;

                //gen new objs
                Tick(PREWARM_TICK);

                //move non locked objs
                for (int i = 0; i < movingObjs.Count; i++)
                {
                    movingObjs[i].GetComponent<MoveSystem>().FixedTick(PREWARM_TICK);
                }
            }

            //gen complete
            inPrewarm = false;
            for (int i = 0; i < movingObjs.Count; i++)
            {
                movingObjs[i].GetComponent<MoveSystem>().SetLockUpdate(false);
            }

            //wait for the prewarm delay
            tPrewarm = prewarmDelayPercent * period;
            // Only the spawn timer advances here and objects are not moved; with
            // prewarmDelayPercent 0.3 and period 4, the 1.2 seconds run as Tick(0.5), Tick(0.5),
            // Tick(0.2).
            while (tPrewarm > 0f)
            {
                Tick(Mathf.Min(tPrewarm, PREWARM_TICK));
                tPrewarm -= PREWARM_TICK;
            }
            
            // Saved so that a later Prewarm from critical params resumes with this timer.
            prewarmInitTimer    = timer;
        }
    }

    public void CopyMovingObjsToCritical()
    {
        prewarmCriticalParams = new List<float>();
        for (int i = 0; i < movingObjs.Count; i++)
        {
            prewarmCriticalParams.Add(movingObjs[i].GetComponent<MoveSystem>().GetCriticalParam());
        }
    }

    public void DestroyImmediateMovingObjs()
    {
        for (int i = 0; i < movingObjs.Count; i++)
        {
            DestroyImmediate(movingObjs[i]);
        }
        movingObjs.Clear();
        // Left null; Init or the simulation branch of Prewarm creates a fresh list.
        movingObjs = null;
    }

    /// <summary>
    /// Returns true after reactivating the first arrived or inactive object and resetting it to 0,
    /// and false after instantiating a new one. A new instance starts at the world origin with this
    /// rotation and keeps that pose when parented. It receives speed, line ends and any rope or
    /// rail before its Init is called.
    /// </summary>
    bool GenerateObj ()
    {
        //return true when generation is full

        for (int i = 0; i < movingObjs.Count; i++)
        {
            if (movingObjs[i].GetComponent<MoveSystem>().Arrived() || !movingObjs[i].activeSelf)
            {
                movingObjs[i].SetActive(true);
                movingObjs[i].GetComponent<MoveSystem>().ResetPosition(0f);
                return true;
            }
        }
        
        //generate
        movingObjs.Add(Instantiate(movingPrefab, Vector3.zero, this.transform.rotation));
		movingObjs[movingObjs.Count - 1].transform.SetParent(this.transform, true);

        //init params
        movingObjs[movingObjs.Count - 1].GetComponent<MoveSystem>().period = MoveSystem.Period.ONCE;
        movingObjs[movingObjs.Count - 1].GetComponent<MoveSystem>().speed = speed;
        movingObjs[movingObjs.Count - 1].GetComponent<MoveSystem>().timeline = MoveSystem.Timeline.BEGIN_AT_START;
        
        //bind straight line params
        movingObjs[movingObjs.Count - 1].GetComponent<MoveSystem>().start = start;
        movingObjs[movingObjs.Count - 1].GetComponent<MoveSystem>().end = end;
        
        //bind ride rope
        if (this.GetComponent<RopeConnection>())
        {
            movingObjs[movingObjs.Count - 1].GetComponent<MoveSystem>().ropeConnection = this.GetComponent<RopeConnection>();
        }

        //bind rail
        if(this.GetComponent<Rail>() != null)
        {
            movingObjs[movingObjs.Count - 1].GetComponent<MoveSystem>().rail = this.GetComponent<Rail>();
        }
        movingObjs[movingObjs.Count - 1].GetComponent<MoveSystem>().Init();

        movingObjs[movingObjs.Count - 1].GetComponent<MoveSystem>().ResetPosition(0f);
        movingObjs[movingObjs.Count - 1].GetComponent<MoveSystem>().SetLockUpdate(inPrewarm);
        
        return false;
	}
		
	void OnDrawGizmos ()
	{
		// Draws nothing unless both ends are assigned.
		if (start == null || end == null)
		{
			return;
		}

		//line from start to target
		Gizmos.color = Color.blue;
		Gizmos.DrawLine(start.position, end.position);
		Gizmos.DrawCube(start.position, Vector3.one * 5f);
	}
}
