/*
 * Plays the player's sounds and tracks how open the space around the camera is. Event handlers
 * start one-shot and looping sounds for state changes, jumps, landings and zone changes. Update
 * handles footsteps, the water loop's volume and the end of the action music. Two coroutines turn
 * nine raycasts into a smoothed outside ratio that GetOutsidePercent exposes statically. Loops
 * that must stop later are kept in the AudioPty fields and faded out when their state ends or the
 * component is disabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class PlayerSounds : MonoBehaviour
{
    public static PlayerSounds script;
    public AudioMixer audioMixer;

    SoundAreaRay[] rays;
    static float outsidePercent;
    static float outsidePercentGoal;

    /// <summary>
    /// ZERO and ONE bound the raw ratio that GetOutsidePercent maps onto 0..1; A and B are that
    /// line's slope and offset, computed in Start.
    /// </summary>
    const float ZERO = 0.3f;
    const float ONE = 0.6f;
    static float A;
    static float B;

    AudioPty ambientSounds;
    ScenePty.Zone lastAudioZoneLoaded;
    const float WATER_SOUND_DIST_MAX = 60f;
    bool isWalking;
    float distDelta;
    float walkDist;
    float runFact;
    Vector3 lastPos;
    const float WALK_STEP_DIST = 5f;
    float floorFallingSafeTimer;
    AudioPty grappleAudioPty;
    AudioPty metalSlidePty;
    AudioPty waterCalmPty;
    AudioPty playerWindPty;
    AudioPty hoverPty;
    AudioPty actionPty;
    PlayerUnderwaterDetection underwaterDetection;
    int jumpIndex;
    float ambientFxTimer;

    private void Awake()
    {
        script = this;
    }

    void Start()
    {
        underwaterDetection = GetComponent<PlayerUnderwaterDetection>();

        outsidePercent = 0f;
        outsidePercentGoal = 0f;
        // With ZERO 0.3 and ONE 0.6, A is about 3.33 and B is -1.
        A = (1f / (ONE - ZERO));
        B = (-ZERO / (ONE - ZERO));

        // Nine directions: straight up, the four horizontal axes and the four horizontal
        // diagonals.
        rays = new SoundAreaRay[9];
        rays[0] = new SoundAreaRay(new Vector3(0, 1, 0));
        rays[1] = new SoundAreaRay(new Vector3(1, 0, 0));
        rays[2] = new SoundAreaRay(new Vector3(-1, 0, 0));
        rays[3] = new SoundAreaRay(new Vector3(0, 0, 1));
        rays[4] = new SoundAreaRay(new Vector3(0, 0, -1));
        rays[5] = new SoundAreaRay(new Vector3(1, 0, 1));
        rays[6] = new SoundAreaRay(new Vector3(1, 0, -1));
        rays[7] = new SoundAreaRay(new Vector3(-1, 0, 1));
        rays[8] = new SoundAreaRay(new Vector3(-1, 0, -1));
        StartCoroutine(UpdateRays());
        StartCoroutine(SmoothOutsidePercent());

        StartCoroutine(LaunchLoopSounds());
    }

    IEnumerator LaunchLoopSounds()
    {
        // Polls once per frame and starts the wind and water loops only after the audio system
        // reports ready.
        while (!AudioSystem.IS_READY)
        {
            yield return null;
        }
        
        playerWindPty = GameEventManager.CallPlayAudio("playerWind", Vector3.zero);
        waterCalmPty = GameEventManager.CallPlayAudio("waterCalm", Vector3.zero);
        CheckAmbientSounds();
    }

    void OnEnable()
    {
        GameEventManager.OnPlayerNewState += OnPlayerNewState;
        GameEventManager.OnIsUnderwater += OnIsUnderwater;
        GameEventManager.OnIngameStateUpdate += CheckAmbientSounds;
        GameEventManager.OnPlayerJump += PlayerJump;
        GameEventManager.OnValidateCheckpoint += OnValidateCheckpoint;
    }

    void OnDisable()
    {
        GameEventManager.OnPlayerNewState -= OnPlayerNewState;
        GameEventManager.OnIsUnderwater -= OnIsUnderwater;
        GameEventManager.OnIngameStateUpdate -= CheckAmbientSounds;
        GameEventManager.OnPlayerJump -= PlayerJump;
        GameEventManager.OnValidateCheckpoint -= OnValidateCheckpoint;

        // Passing ON_FLOOR runs the fade-out branches for the grapple, slide and hover loops,
        // since none of them belongs to that state.
        OnPlayerNewState(PlayerRigidbodyMove.State.ON_FLOOR);

        if (ambientSounds != null)
        {
            ambientSounds.Stop();
        }

        if (playerWindPty != null)
        {
            playerWindPty.Stop();
        }

        if (waterCalmPty != null)
        {
            waterCalmPty.Stop();
        }
    }

    void OnPlayerNewState(PlayerRigidbodyMove.State newState)
    {
        isWalking = false;

        // Each loop is faded over 0.2 s and its handle dropped as soon as the player leaves the
        // state that started it.
        if (newState != PlayerRigidbodyMove.State.ATTACHED && grappleAudioPty != null)
        {
            grappleAudioPty.FadeOut(0.2f);
            grappleAudioPty = null;
        }

        if (newState != PlayerRigidbodyMove.State.RIDE && metalSlidePty != null)
        {
            metalSlidePty.FadeOut(0.2f);
            metalSlidePty = null;
        }

        if (newState != PlayerRigidbodyMove.State.HOVER && hoverPty != null)
        {
            hoverPty.FadeOut(0.2f);
            hoverPty = null;
        }

        switch (newState)
        {
            case PlayerRigidbodyMove.State.ABOUT_TO_ATTACH:
                GameEventManager.CallPlayAudio("whip", Vector3.zero);
                break;

            case PlayerRigidbodyMove.State.ATTACHED:
                grappleAudioPty = GameEventManager.CallPlayAudio("grapple_roller", Vector3.zero);
                break;

            case PlayerRigidbodyMove.State.ATTACHED_GRABBED:
                GameEventManager.CallPlayAudio("attached", Vector3.zero);
                break;

            case PlayerRigidbodyMove.State.ON_FLOOR:
                isWalking = true;
                break;

            case PlayerRigidbodyMove.State.RIDE:
                GameEventManager.CallPlayAudio("rideStart", Vector3.zero);
                metalSlidePty = GameEventManager.CallPlayAudio("playerMetalSlide", Vector3.zero);

                // The action music starts only when none is playing and not during the two
                // heart-destroyed states; Update fades it out when the riding phase ends.
                if(IngameStateManager.script.GetStateName() != IngameState.State.HEART_MINOS_DESTROYED && IngameStateManager.script.GetStateName() != IngameState.State.HEART_MINOS_DESTROYED_LEAVING && actionPty == null)
                {
                    actionPty = GameEventManager.CallPlayAudio("Action High", Vector3.zero);
                    actionPty.FadeIn(2f);
                }
                break;

            case PlayerRigidbodyMove.State.HOVER:
                GameEventManager.CallPlayAudio("hoverStart", Vector3.zero);
                hoverPty = GameEventManager.CallPlayAudio("hover", Vector3.zero);
                hoverPty.FadeIn(0.2f);
                // Starts the hover loop at a random point in its clip.
                hoverPty.SetTimePercent(Random.value);
                break;
        }
    }

    void OnValidateCheckpoint(bool newCheckpoint)
    {
        if(newCheckpoint == true)
        {
            CheckAmbientSounds();
        }
    }

    void CheckAmbientSounds()
    {
        if (ScenePty.GetName(GameManager.script.GetCurrentLevelName()) == ScenePty.Name.HUB)
        {
            // In the hub the breeze starts when nothing plays or the last zone was none, secret
            // path or heart; storing CANYON marks the breeze as loaded so later calls leave it
            // alone.
            if (ambientSounds == null || lastAudioZoneLoaded == ScenePty.Zone.NONE || lastAudioZoneLoaded == ScenePty.Zone.SECRET_PATH || lastAudioZoneLoaded == ScenePty.Zone.HEART)
            {
                lastAudioZoneLoaded = ScenePty.Zone.CANYON; // a zone of the wind breeze
                StartCoroutine(ChangeAmbientSound("ambient_windBreeze"));
            }
        }
        else
        {
            // Outside the hub the ambience changes only when the last checkpoint's zone differs
            // from the loaded one; secret path and heart get the cave sound, every other zone the
            // breeze.
            if ((int)lastAudioZoneLoaded != PlayerHandler.script.GetLastCheckpointZoneId())
            {
                lastAudioZoneLoaded = (ScenePty.Zone)PlayerHandler.script.GetLastCheckpointZoneId();
                switch (lastAudioZoneLoaded)
                {
                    case ScenePty.Zone.SECRET_PATH:
                    case ScenePty.Zone.HEART:
                        StartCoroutine(ChangeAmbientSound("ambient_cave"));
                        break;

                    default:
                        StartCoroutine(ChangeAmbientSound("ambient_windBreeze"));
                        break;
                }
            }
        }

        
    }

    IEnumerator ChangeAmbientSound(string newAudioFile)
    {
        if (ambientSounds != null)
        {
            // The old ambience fades for 4 s before the new one is created and faded in over
            // another 4 s, so a switch takes about 8 s.
            ambientSounds.FadeOut(4f);
            yield return new WaitForSeconds(4f);
        }

        ambientSounds = GameEventManager.CallPlayAudio(newAudioFile, Vector3.zero);
        ambientSounds.FadeIn(4f);
    }

    void PlayerJump(bool wasAttached, bool wasRiding)
    {
        if(GetComponent<PlayerRigidbodyMove>().IsWalkOnly() == false)
        {
            // Adds 1 or 2 and wraps above 5 to 1, so the sound cycles through jump1 to jump5 and
            // never repeats the previous one; from 4, adding 2 gives 6, which becomes 1.
            jumpIndex += 1 + Mathf.RoundToInt(Random.value);
            if(jumpIndex > 5)
            {
                jumpIndex = 1;
            }

            GameEventManager.CallPlayAudio("jump" + jumpIndex, Vector3.zero);
        }
    }

    void Update()
    {
        if(actionPty != null && IngameStateManager.script.IsRidingPhase() == false)
        {
            actionPty.FadeOut(2f);
            actionPty = null;
        }

        if (isWalking)
        {
            // Distance covered this frame from the relative speed; a step is due every 5 units, or
            // 7 when running.
            distDelta = GetComponent<PlayerRigidbodyMove>().GetRelativeVelocity().magnitude * Time.deltaTime;
            runFact = GetComponent<PlayerRigidbodyMove>().IsRunning() ? 1.4f : 1f;

            walkDist += distDelta;
            if (walkDist > WALK_STEP_DIST * runFact)
            {
                walkDist -= WALK_STEP_DIST * runFact;
                // The remainder carries into the next step, but an overshoot of more than a full
                // step is dropped instead of carried.
                if (walkDist > WALK_STEP_DIST)
                {
                    walkDist = 0f;
                }

                if (underwaterDetection.WalkInWater())
                {
                    GameEventManager.CallPlayAudio("footStep_water", Vector3.zero);
                }
                else
                {
                    if (FloorPlane.script.GetFloorTag().Equals("Wood"))
                    {
                        GameEventManager.CallPlayAudio("footStep_wood", Vector3.zero);
                    }
                    else if (FloorPlane.script.GetFloorTag().Equals("Metal"))
                    {
                        GameEventManager.CallPlayAudio("footStep_metal", Vector3.zero);
                    }
                    else
                    {
                        GameEventManager.CallPlayAudio("footStep_default", Vector3.zero);
                    }
                }
            }
            else if (distDelta == 0)
            {
                // Standing still primes the counter at half a step, so the first footstep after
                // moving off comes after 2.5 units, or 4.5 when running.
                walkDist = WALK_STEP_DIST * 0.5f;
            }
        }

        if (waterCalmPty != null)
        {
            Collider waterCollider;
            float distRatio;
            float pattern;

            // Volume falls with the square of the distance to the nearest water: at 30 units the
            // ratio is 0.5, squared 0.25. With no water in range the distance is 100000 and the
            // ratio clamps to 0.
            distRatio = Mathf.Clamp01((WATER_SOUND_DIST_MAX - GetWaterDistance(out waterCollider)) / WATER_SOUND_DIST_MAX);
            distRatio *= distRatio;

            if (waterCollider != null && waterCollider.transform.parent != null && waterCollider.transform.parent.GetComponent<Rail>() != null)
            {
                // A rail parent sets the level to half its forceFactor, kept within 0.1..0.3; a
                // forceFactor of 0.4 gives 0.2, so at 30 units the volume is 0.05.
                pattern = Mathf.Clamp(waterCollider.transform.parent.GetComponent<Rail>().forceFactor * 0.5f, 0.1f, 0.3f);
            }
            else
            {
                pattern = 0.1f;
            }
            waterCalmPty.SetVolume(distRatio * pattern);
        }
    }

    IEnumerator UpdateRays()
    {
        while (true)
        {
            // One ray is cast per frame, so a sweep takes nine frames plus one more before the
            // next, spreading the raycast cost.
            for (int a = 0; a < rays.Length; a++)
            {
                rays[a].Calculate();
                yield return null;
            }

            outsidePercentGoal = 0f;
            for (int a = 0; a < rays.Length; a++)
            {
                outsidePercentGoal += rays[a].GetPercent();
            }
            // The goal is the mean of the nine ray percents, each 1 when its ray hits nothing in
            // range.
            outsidePercentGoal /= rays.Length;

            yield return null;
        }
    }

    IEnumerator SmoothOutsidePercent()
    {
        while (true)
        {
            float dir;
            float offset;

            dir = outsidePercentGoal - outsidePercent;
            // outsidePercent moves toward the goal at 0.3 per second and snaps to it once the gap
            // is smaller than one frame's step.
            offset = Mathf.Sign(dir) * Time.deltaTime * 0.3f;
            if (Mathf.Abs(offset) < Mathf.Abs(dir))
            {
                outsidePercent += offset;
            }
            else
            {
                outsidePercent = outsidePercentGoal;
            }

            yield return null;
        }
    }

    public void FloorFalling(float ySpeed)
    {
        // Impacts are limited to one per 0.5 s of real time; volume is the downward speed over 30,
        // clamped, so a ySpeed of -15 plays at 0.5.
        if (Time.realtimeSinceStartup - floorFallingSafeTimer > 0.5f)
        {
            floorFallingSafeTimer = Time.realtimeSinceStartup;
            if (underwaterDetection.WalkInWater())
            {
                GameEventManager.CallPlayAudioVolume("floorImpact_water", Vector3.zero, Mathf.Clamp01(-ySpeed / 30f));
            }
            else
            {
                if (FloorPlane.script.GetFloorTag().Equals("Wood"))
                {
                    GameEventManager.CallPlayAudioVolume("floorImpact_wood", Vector3.zero, Mathf.Clamp01(-ySpeed / 30f));
                }
                else if (FloorPlane.script.GetFloorTag().Equals("Metal"))
                {
                    GameEventManager.CallPlayAudioVolume("floorImpact_metal", Vector3.zero, Mathf.Clamp01(-ySpeed / 30f));
                }
                else
                {
                    GameEventManager.CallPlayAudioVolume("floorImpact_default", Vector3.zero, Mathf.Clamp01(-ySpeed / 30f));
                }
            }
        }
    }

    public static float GetOutsidePercent()
    {
        // Ratios of 0.3 and below give 0 and 0.6 and above give 1; 0.45 gives 3.33 * 0.45 - 1 =
        // 0.5.
        return Mathf.Clamp01(A * outsidePercent + B);
    }

    void OnIsUnderwater()
    {
        GameEventManager.CallPlayAudio("playerUnderwater", Vector3.zero);
    }

    float GetWaterDistance(out Collider collider)
    {
        Collider[] cols;
        int index;
        Vector3 point;
        float dist;
        float minDist;

        // Gathers colliders within 60 units that match the LayerHandler mask, triggers included,
        // and keeps the one whose closest point is nearest by squared distance.
        cols = Physics.OverlapSphere(transform.position, WATER_SOUND_DIST_MAX, LayerHandler.MaskAllBut("Water"), QueryTriggerInteraction.Collide);
        index = -1;
        minDist = 10000000000f;
        for (int a = 0; a < cols.Length; a++)
        {
            point = Physics.ClosestPoint(transform.position, cols[a], cols[a].transform.position, cols[a].transform.rotation);
            dist = (transform.position - point).sqrMagnitude;
            if (minDist > dist)
            {
                minDist = dist;
                index = a;
            }
        }

        // When nothing is found the collider stays null and the initial minDist makes the returned
        // distance 100000.
        collider = null;
        if (index >= 0)
        {
            collider = cols[index];
        }

        return Mathf.Sqrt(minDist);
    }
}
