/*
 * Spawns pooled prefabs near a point on the Rail of this object, or near the object itself when
 * there is no rail. Each spawn gets the rail and lane for its FloatingSystem. Update counts down
 * the period, consults the optional fillSystem pattern, and schedules Generate after a random
 * delay. At Start, Prewarm walks the rail and any rivers chained through RiverConnection, spawning
 * objects at a spacing derived from the period.
 */
using UnityEngine;

public class RigidbodyGenerator : MonoBehaviour
{
    /// <summary>
    /// Enum order is not numeric; GetPeriod maps each name explicitly and returns 0 for any other
    /// value.
    /// </summary>
    public enum Period
    {
        SEC_2,
        SEC_4,
        SEC_6,
        SEC_1,
        SEC_3
    }
    public PoolElmt.Name    prefabName;
    public Period           period;
    public int              riverLaneIndex;
    
    [Header("Generation")]
    public Vector3 genOffset;

    [Header("Empty Generations")]
    public bool useEmptyGen;
    public bool[] fillSystem;

    

    float timer;

    int index;
    
    const float OFFSET_R = 4f;

    Vector3 pos;
    Quaternion q;

    GameObject obj;

    // Use this for initialization
    void Start ()
    {
        timer = GetPeriod();
        index = 0;
        Prewarm();
    }
	
	// Update is called once per frame
	void Update ()
    {
        timer -= Time.deltaTime;
        if (timer <= 0f)
        {
            if (ToGen())
            {
                GenerateWithTimer();
            }
            // Reset to a full period rather than added to, so the overshoot is dropped.
            timer = GetPeriod();
        }
    }

    void GenerateWithTimer ()
    {
        // The delay is up to 40% of the period; a 4-second period gives 0 to 1.6 seconds.
        Invoke ("Generate", GetOffsetCumulMax());
    }

    void Generate()
    {
        Generate(GetGeneratePos(), this.GetComponent<Rail>());
    }

    void Generate (Vector3 centerPos, Rail riverRail)
    {
        obj = Pool.script.Generate(prefabName, centerPos + GetRandomOffset(), GetRandomRot(), this.gameObject.scene);

        if (riverRail != null)
        {
            obj.GetComponent<FloatingSystem>().SetWater(riverRail, riverLaneIndex);
        }
    }

    bool ToGen()
    {
        if (useEmptyGen)
        {
            // The index advances on every call, including those from Prewarm, so Update continues
            // the pattern where prewarm left off.
            bool gen = fillSystem[index];
            index++;
            if (index >= fillSystem.Length)
            {
                index = 0;
            }

            return gen;
        }

        return true;
    }

    void Prewarm ()
    {
        Rail    platform    = this.GetComponent<Rail>();
        float   d           = 0.5f;
        Vector3 generatePos = Vector3.zero;
        Quaternion rot      = Quaternion.identity;
        float f             = 0f;

        // Steps along the rail while GetNextTransfrom succeeds; on failure it moves to the next
        // river, restarting at 0.5, and it ends when there is no connection.
        while(platform != null)
        {
                             // The slope comes from the previous step's rotation, and the first
                             // step uses identity, which gives 0. The step is 15 × period ×
                             // factor, so with period 2 and factor 1 it is 30.
                             f  = Mathf.Abs((rot * Vector3.forward).y);
            if (platform.GetNextTransfrom(ref d, 15f * GetPeriod() * FloatingSystem.GetDistanceFactor(f), ref generatePos, ref rot, riverLaneIndex))
            {
                if (ToGen())
                {
                    Generate(generatePos, platform);
                }
            }
            else if(platform.GetComponent<RiverConnection>() != null)
            {
                platform    = platform.GetComponent<RiverConnection>().nextRiver;
                d           = 0.5f;
            }
            else
            {
                platform = null;
            }
        }

        // Zero makes the first Update generate immediately.
        timer = 0f;
    }

    float GetOffsetCumulMax ()
    {
        return Random.value * GetPeriod() * 0.4f;
    }

    float GetPeriod ()
    {
        switch (period)
        {
            case Period.SEC_1:
                return      1f;

            case Period.SEC_2:
                return      2f;

            case Period.SEC_4:
                return      4f;

            case Period.SEC_6:
                return      6f;

            case Period.SEC_3:
                return      3f;

            default:
                return      0f;
        }
    }

    Vector3 GetGeneratePos ()
    {
        // Uses the lane pose at 0.5 when a rail answers, otherwise this position; genOffset is
        // always rotated by this object's rotation.
        if (this.GetComponent<Rail>() != null && this.GetComponent<Rail>().GetTransfrom(0.5f, ref pos, ref q, riverLaneIndex))
        {
            return pos + transform.rotation * genOffset;
        }
        else
        {
            return transform.position + transform.rotation * genOffset;
        }
    }

    Vector3 GetRandomOffset ()
    {
        // Each of X and Z gets 0 to 4 units in the positive direction only.
        return new Vector3(Random.value, 0f, Random.value) * OFFSET_R;
    }

    Quaternion GetRandomRot ()
    {
        return Quaternion.Euler(0f, Random.value * 360f, 0f);
    }
    
    void OnDrawGizmos()
    {
        Gizmos.color    = Color.white;
        Gizmos.DrawSphere(GetGeneratePos(), OFFSET_R);
    }
}
