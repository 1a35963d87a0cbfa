/*
 * Estimates the water surface under the player each physics step. When the head sinks below that
 * surface it requests a respawn and raises the underwater event, then pauses until the next
 * respawn. The same surface height answers WalkInWater for the feet.
 */
using UnityEngine;

public class PlayerUnderwaterDetection : MonoBehaviour
{
    public float headOffset = 0.8f;
    public float feetOffset = -0.5f;
    bool trigger;
    float waterHeight;
    RaycastHit hitInfo;
    Transform waterParent;

    void Start()
    {
        trigger = false;
    }

    void OnEnable()
    {
        GameEventManager.OnRespawning += Respawned;
    }

    void OnDisable()
    {
        GameEventManager.OnRespawning -= Respawned;
    }

    void Respawned(Vector3 newPos)
    {
        trigger = false;
    }

    void FixedUpdate()
    {
        // Reset every step, so WalkInWater is false whenever no surface is found or detection is
        // paused.
        waterHeight = -10000000000f;
        // The ray starts 10 units above the player and runs 30, so it finds surfaces up to 20
        // units below.
        if (!trigger && Physics.Raycast(transform.position + Vector3.up * 10, Vector3.down, out hitInfo, 30, LayerHandler.MaskAllBut("Water"), QueryTriggerInteraction.Collide))
        {

            waterParent = hitInfo.transform.parent;
            if(waterParent != null && waterParent.GetComponent<Rail>() != null && waterParent.GetComponent<Rail>().isWater == true)
            { 
                // Water rails add Perlin noise, sampled at the player's x and z times perlinScale
                // and scaled by perlinHeight, to the hit height.
                waterHeight = hitInfo.point.y + Mathf.PerlinNoise(transform.position.x* waterParent.GetComponent<Rail>().perlinScale,transform.position.z* waterParent.GetComponent<Rail>().perlinScale)* waterParent.GetComponent<Rail>().perlinHeight;


                UnderwaterCheck();
            }
            else
            {
                waterHeight = hitInfo.point.y;
                UnderwaterCheck();
            }
        }
    }

    void UnderwaterCheck()
    {
        if (transform.position.y + headOffset < waterHeight)
        {
            GameEventManager.CallRespawn(true);
            GameEventManager.CallIsUnderwater();
            // trigger stops further checks until OnRespawning clears it.
            trigger = true;
        }
    }

    public bool WalkInWater()
    {
        return transform.position.y + feetOffset < waterHeight;
    }
}
