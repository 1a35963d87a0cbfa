/*
 * Drives a first-person player body through a state machine of walking, falling, hovering, grapple
 * pulling and hanging, rail riding and debug flying, all on one Rigidbody and Rewired input.
 * Update reads input into a shared KeyRequest, turns the camera and eases the field of view.
 * FixedUpdate first turns the contacts gathered by the collision callbacks into a grounded flag,
 * then aims the grapnel, runs the current state's physics, and finally clears the one-shot
 * triggers and the collision data for the next step. Velocities are mostly handled relative to the
 * Rigidbody the player stands on or hangs from, found by walking up the parent chain. SetState is
 * where state changes happen; it recomputes the air speed cap, gravity and kinematic mode, counts
 * grapnels and raises GameEventManager events.
 */
#pragma warning disable 108, 114, 618, 169
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Rewired;

public class PlayerRigidbodyMove : MonoBehaviour {

    /// <summary>
    /// Fetched once in Awake as Rewired player 0; every axis and button read below goes through it.
    /// </summary>
    private Player player; // The Rewired Player

    /// <summary>
    /// This transform only pitches; its parent yaws and rolls, and Awake places the parent relative
    /// to the capsule's height.
    /// </summary>
    public Transform cameraTransform; 
    public float rotMouseSpeed;
    /// <summary>
    /// The joystick speed is scaled by Time.deltaTime * 60 in RotateView, so it is a per-frame
    /// amount at 60 fps; the mouse speed is not scaled by time.
    /// </summary>
    public float rotJoystickSpeed;



    [System.Serializable]
    public class MovementSettings
    {
        public float floorForce = 200.0f; // force used for moving the player when he's grounded
        /// <summary>
        /// Drag is applied as an acceleration against the relative velocity, so the steady floor
        /// speed is about force / drag: 200 / 20 = 10 units/s walking, 20 units/s at the full run
        /// multiplier.
        /// </summary>
        public float floorDrag = 20.0f;
        /// <summary>
        /// Applied as a velocity change along the negative ground normal, scaled from 20% at rest
        /// up to full at relative speed 8.5.
        /// </summary>
        public float floorStuckForce = 50.0f; // force used for staying on floors
        public float airForce = 5.0f; // force used for moving the player when he's in the air
        /// <summary>
        /// The two air caps are picked by SetAirVelocityMax, depending on whether the player left
        /// the floor or a grabbed hold, or came from any other state.
        /// </summary>
        public float airMaxVelocityCapFromFloor = 5.0f; // max speed used to cap the velocity in the air
        public float airMaxVelocityCapFromAir = 15.0f; // max speed used to cap the velocity in the air
        public float hoverMaxVelocityCap = 10.0f; // max speed used to cap the velocity while hovering
        public float runMultiplier = 2.0f; // force multiplicator used for moving the player when he's runnning
        public float jumpForce = 30.0f; // force used for jumping
        /// <summary>
        /// Used only while hovering, against the vertical world velocity.
        /// </summary>
        public float plannerDrag = 20.0f;
        public float attachMaxSpeed = 80.0f; // max speed used for attaching to a point
        public float railMaxSpeed = 200.0f; // max speed used for riding a rail
        /// <summary>
        /// Rotated into the rail's frame with LookRotation of the rail direction before it is added
        /// to rail positions.
        /// </summary>
        public Vector3 railOffset = Vector3.zero; // offset of the player from the rail
        public float colliderContactOffset = 0.01f;
		/// <summary>
		/// When set, the view yaw follows the yaw of the Rigidbody the player stands on or hangs
		/// from.
		/// </summary>
		public bool rotateWithPlatform;
    }
    public MovementSettings movementSettings = new MovementSettings();

    [System.Serializable]
    public class DebugBypass {
        public bool A;
        public bool B;
        public bool C;
        public bool D;
        public bool E;
    }

    /// <summary>
    /// Read at four places: A skips the floor drag in Move, B skips the post-jump upward damping, C
    /// skips the horizontal speed cap, D skips the stuck-on-floor force in the ON_FLOOR state.
    /// </summary>
    public DebugBypass debugBypass;

    /// <summary>
    /// Multiplies only the floor walking force; air, hover and rail movement ignore it.
    /// </summary>
    private float speedFactor = 1.0f;

    /// <summary>
    /// Both goals are created on first use by their getters. lastAttachGoal follows the latest
    /// valid aim point and is parented to the hit Rigidbody so it moves with it; attachGoal copies
    /// it when the grapnel is fired.
    /// </summary>
    Transform attachGoal;
    Transform lastAttachGoal;
    public Transform grappleWorldTransform;
    public Transform grappleGraphicsTransform;
    public Transform grappleGrabbedTransform;

    private float hoverTimer;
    /// <summary>
    /// Hover length in seconds; hoverTimer counts down from it and the remaining fraction is sent
    /// to the HUD.
    /// </summary>
    private const float HOVER_PERIOD = 2;
    /// <summary>
    /// Allows one hover per stretch of air time; SetState sets it back to zero on entering ON_FLOOR
    /// or RIDE.
    /// </summary>
    private int hoverCount;
    /// <summary>
    /// Raised by one on each entry into ABOUT_TO_ATTACH and set back to zero by the reload in
    /// FixedUpdate.
    /// </summary>
    private int grapnelCount;
    private const float GRAPNEL_DIST_WARN = 60;
    /// <summary>
    /// grabPercent = Clamp01(3 - distance / 20): full at 40 units or closer, 0.5 at 50, zero at 60,
    /// the range of the aim ray.
    /// </summary>
    private const float GRAPNEL_DIST_OK = 40;
    private const float SHOOT_RADIUS_CONE_START = 0.2f;
    /// <summary>
    /// Cone radii at the start and at the far end of the aim cast, multiplied by coneHelp (3 when
    /// the last controller is not the mouse).
    /// </summary>
    private const float SHOOT_RADIUS_CONE_END = 1.5f;
    /// <summary>
    /// Obstacle rays are shortened by this much so the surface at the target itself is not taken as
    /// something in the way.
    /// </summary>
    private const float OBSTACLE_OFFSET = 0.1f;
    /// <summary>
    /// Seconds spent on the floor or on a rail, with no state change, before the used grapnels come
    /// back.
    /// </summary>
    private const float RELOAD_THRESHOLD = 0.3f;
    private float rotSpeed;
    private static float FOV = 70.0f;
    /// <summary>
    /// Base field of view is 70; FixedUpdate widens the goal up to 80 with speed while not on the
    /// floor.
    /// </summary>
    float FOVgoal = FOV; // field of view
    float yInvertFact;

    /// <summary>
    /// Vangle is yaw, wrapped to -180..180; Hangle is pitch, clamped to ±88; Zangle is camera roll.
    /// </summary>
    private float Vangle, Hangle, Zangle = 0f;
    private Rigidbody playerRigidbody;
    public enum State {
        /// <summary>
        /// ABOUT_TO_ATTACH waits after the grapnel is fired and changes to ATTACHED only when the
        /// OnIsAttach event calls IsAttached.
        /// </summary>
        ON_FLOOR, IN_AIR, ATTACHED, ATTACHED_GRABBED, HOVER, DEBUG, RIDE, ABOUT_TO_ATTACH
    }
    private State state = State.IN_AIR;
    /// <summary>
    /// Held values (move, run, focus, debugUp) are overwritten each Update. The one-shot flags are
    /// OR-ed in every Update and cleared only at the end of FixedUpdate, so a press made between
    /// physics steps is still seen by the next one.
    /// </summary>
    public class KeyRequest {
        public Vector3 inputMove;
        public bool debugUp;

        public bool jumpDown;
        public bool interactionDown;
        public bool run;
        public bool attach;
        public bool detach;
        public bool detachDirect;
        public bool focus;
        public bool debugFly;
        public Controller controller;

        /// <summary>
        /// Clears only the one-shot flags; inputMove, run, focus and debugUp keep their values
        /// until the next Update.
        /// </summary>
        public void ResetTriggers() {
            jumpDown = false;
            attach = false;
            detach = false;
            debugFly = false;
            detachDirect = false;
            interactionDown = false;
        }
    }
    private KeyRequest keyRequest = new KeyRequest();
    /// <summary>
    /// isColliding is set by the contact callbacks and cleared in ResetCollision each step;
    /// isCollidingFrameSafe holds the previous step's value so InCollision stays true across one
    /// step without contacts.
    /// </summary>
    private bool isGrounded, isColliding, isCollidingFrameSafe;
    /// <summary>
    /// Holds the most upward contact normal seen this step; ResetCollision sets it to down so that
    /// any real contact replaces it.
    /// </summary>
    private Vector3 groundContactNormal;
    /// <summary>
    /// Cap on horizontal speed in the air, hover and grapple pull, recomputed by SetAirVelocityMax
    /// on every SetState call.
    /// </summary>
    private float airVelocityMax;
    /// <summary>
    /// Ramps the floor force between 1 and runMultiplier so running speeds up gradually.
    /// </summary>
    private float smoothRunFactor;
    /// <summary>
    /// Ramping speed for the grapple pull and for rail riding.
    /// </summary>
    private float attachedSpeed;
    /// <summary>
    /// Nearest Rigidbody at or above the attached object; its point velocity is the frame that the
    /// relative velocity helpers measure against.
    /// </summary>
    private Rigidbody attachedRigibody;

    /// <summary>
    /// The collision that gave the highest contact normal; its object becomes the floor the player
    /// is attached to.
    /// </summary>
    private Collision possibleGroundCollision;

    /// <summary>
    /// Set after a jump; Move damps upward speed until vertical velocity stops being positive.
    /// </summary>
    bool jumpDrag;

    /// <summary>
    /// Filled with every RideSystem in the loaded scenes each time a scene is loaded or unloaded.
    /// </summary>
    List<RideSystem> sceneRideSystems = new List<RideSystem>();
    RideSystem rideSystem;
    /// <summary>
    /// Set to 0.3 s when leaving RIDE; SetRiding refuses to start a new ride until it runs out.
    /// </summary>
    float noRideTimer;
    /// <summary>
    /// Seconds in ATTACHED with almost no relative movement; over 0.2 s the player hangs on.
    /// </summary>
    float stuckTimer;

    /// <summary>
    /// Set when entering IN_AIR or DEBUG so the next ApplyCollisionResult treats the player as
    /// ungrounded once, even if the old floor contact is still reported.
    /// </summary>
    bool noGroundFrameSafe;
    int isGroundedSafety;

    /// <summary>
    /// Together with groundContactNormalLastFrame this makes the grounded flag change only after
    /// the same result is seen in two steps in a row.
    /// </summary>
    bool isGroundedLastFrame;

    Vector3 groundContactNormalLastFrame;


    /// <summary>
    /// Counts steps spent colliding close to the grapple goal; at two the player changes to
    /// ATTACHED_GRABBED.
    /// </summary>
    int attachSafety;

    GameObject attachedObj;

    /// <summary>
    /// Last seen yaw of the attached Rigidbody; applyRigidbodyRotY is false on the first step after
    /// attaching so no jump in yaw is added.
    /// </summary>
    float attachedRigidbodyRotY;
    bool applyRigidbodyRotY;

    /// <summary>
    /// Set from outside through SetInRideArea and cleared at the end of every FixedUpdate.
    /// </summary>
    bool inRideArea;

    /// <summary>
    /// Pull speed at the moment of firing; on release MultiplyGlobalVelocityMaxed keeps the speed
    /// at least this high.
    /// </summary>
    float startAttachSpeed;


    bool woodObjTargetted;

    float reloadTimer;

    /// <summary>
    /// Platform velocity at the moment of a jump, so the jump damping acts on upward speed relative
    /// to it.
    /// </summary>
    private Vector3 jumpAttachedRigVelocity;

    /// <summary>
    /// Widens the aim cone threefold for any controller other than the mouse.
    /// </summary>
    float coneHelp;


    /// <summary>
    /// When an audio clip of this name ends, walk-only mode is turned off.
    /// </summary>
    private string stopWalkClipName;


    /// <summary>
    /// While set, running, jumping and grapnel aiming are blocked and IsWalking reports running as
    /// walking.
    /// </summary>
    private bool WALK_ONLY = false;


    /// <summary>
    /// Set every frame spent in the menu so the first frame after it reads no game input.
    /// </summary>
    private bool menuSafeFrame = false;

    private bool canGrabMem;
    private bool canGrabVisuallyMem;
    /// <summary>
    /// After a full-grab aim, firing still attaches to lastHit for 0.75 s as long as the aim stays
    /// within 3 degrees of that point.
    /// </summary>
    private float grabHelpTimer;
    /// <summary>
    /// hitMem is reused by the aim casts and by CableObstacleExists; lastHit keeps the last
    /// full-grab hit.
    /// </summary>
    private RaycastHit hitMem, interactionHit, lastHit;


    private float deltaTime;

    private float grabPercent;
    private bool raycastResult, raycastInteractionResult;
    /// <summary>
    /// Sideways part of the velocity at attach time; it is added to the pull and decays by a factor
    /// 1/1.15 each step.
    /// </summary>
    private Vector3 attachedVelocity;
    private bool stuckOnFloor;
    /// <summary>
    /// Horizontal velocity of the attached Rigidbody, used when choosing air caps.
    /// </summary>
    private Vector3 platformVelocityMem;
    private float distMem;
    private Vector3 dirMem;
    /// <summary>
    /// The rail direction of this step and of the step before; their difference drives camera roll
    /// and yaw.
    /// </summary>
    private Vector3 railDir, railDirMem;
    private float angleTmp;
    /// <summary>
    /// True on the first ride step, when railDirMem still holds an old direction, so the camera
    /// turn is skipped.
    /// </summary>
    private bool startRide;
    private Vector3 railGlobalOffset;
    private Vector3 nextRailPos;
    private float compensatePlatformSpeedMem;
    private Vector3 initDirToObj;


    Vector3 shakeEffect;
    /// <summary>
    /// Set through SetShakeEffect; zero turns the shake off.
    /// </summary>
    float camShakePercent = 0;


    /// <summary>
    /// Flattened look direction and direction to the grapple goal, compared to release the pull
    /// when the goal is behind the view.
    /// </summary>
    private Vector3 dirA, dirB;

    void Awake () {
        player = ReInput.players.GetPlayer(0);

        playerRigidbody = GetComponent<Rigidbody>();
        // Drag is applied by the movement code itself as accelerations, so the Rigidbody's own
        // drag is kept at zero.
        playerRigidbody.drag = 0;

        // Places the camera pivot 0.4 below the top of the capsule: with a height of 2 it sits 0.6
        // above the center.
        cameraTransform.parent.localPosition = Vector3.up * (GetComponent<CapsuleCollider>().height / 2 - 0.4f);

        Camera.main.fieldOfView = FOV;

        GetComponent<Collider>().contactOffset = movementSettings.colliderContactOffset;
    }

    void OnEnable()
    {
        // Every handler added here is removed in OnDisable.
        GameEventManager.OnIsAttach += IsAttached;
        SceneManager.sceneLoaded += OnSceneLoaded;
        SceneManager.sceneUnloaded += OnSceneUnloaded;
        GameEventManager.OnAudioEnd += OnAudioEnd;
        GameEventManager.OnCinematicPlay += CinematicsPlay;

        // FOVgoal is reset with the camera so the Update easing does not pull the view back to an
        // old goal.
        Camera.main.fieldOfView = FOV;
        FOVgoal = FOV;
    }

    void OnDisable()
    {
        GameEventManager.OnIsAttach -= IsAttached;
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
        GameEventManager.OnAudioEnd -= OnAudioEnd;
        GameEventManager.OnCinematicPlay -= CinematicsPlay;
    }

    void Update() {

        // While in a menu only Escape is read; all game input and the camera easing are skipped.
        if (GameManager.script.InMenu())
        {
            menuSafeFrame = true;
            if (player.GetButtonDown("Escape"))
            {
                GameManager.script.SwitchIngameMenu();
            }
            
            return;
        }

        if (!menuSafeFrame)
        {
            // --- Update of Key Request Status ---
            keyRequest.controller = player.controllers.GetLastActiveController();

            // The view is turned before the move is computed, so the move below uses this frame's
            // camera yaw.
            RotateView();

            keyRequest.inputMove = Vector3.zero;
            keyRequest.inputMove += Vector3.forward * player.GetAxis("Move Straight");
            keyRequest.inputMove += Vector3.right * player.GetAxis("Move Side");
            // --- Escape system ---
            if (player.GetButtonDown("Escape"))
            {
                // Escape opens the in-game menu and also calls the screenshot switch with true;
                // the Screenshot Mode button calls it with false.
                GameManager.script.SwitchIngameMenu();
                GameManager.script.SwitchScreenshotMode(true);

            }
            // --- Screenshot system, reactivates interface after being deactivated ---
            if (player.GetButtonDown("Screenshot Mode"))
            {
                GameManager.script.SwitchScreenshotMode(false);
            }

            // Make input move relative to camera orientation
            keyRequest.inputMove.Normalize();
            // Only the camera's yaw is used, so looking up or down never tilts the move direction.
            keyRequest.inputMove = Quaternion.Euler(0, cameraTransform.rotation.eulerAngles.y, 0) * keyRequest.inputMove;


            // Keeps track of jump, glide, aim and release inputs
            keyRequest.debugUp = player.GetButton("Jump");
            keyRequest.run = player.GetButton("Run");
            // Focus reads the right mouse button through UnityEngine.Input, not Rewired, and only
            // with the focus capacity.
            if (GetComponent<PlayerHandler>().GetCapacities().focus)
            {
                keyRequest.focus = Input.GetMouseButton(1);
            }
            else
            {
                keyRequest.focus = false;
            }


            // Jump sets both jumpDown and detach; the current state decides which one acts.
            keyRequest.jumpDown |= player.GetButtonDown("Jump");
            keyRequest.attach |= player.GetButtonDown("Fire");
            keyRequest.detach |= player.GetButtonDown("Jump");
            keyRequest.detachDirect |= player.GetButtonDown("Run");
            keyRequest.interactionDown |= player.GetButtonDown("Interaction");



            // Debugging
            if (GameManager.script.flyCapacity)
            {
                keyRequest.debugFly |= player.GetButtonDown("Fly");
            }
        }
        menuSafeFrame = false;



        // --- Camera ---
        if (Camera.main.fieldOfView > FOVgoal)
        {
            Camera.main.fieldOfView = Mathf.Lerp(Camera.main.fieldOfView, FOVgoal, Time.deltaTime / 0.3f);
        }
        else
        {
            Camera.main.fieldOfView = Mathf.Lerp(Camera.main.fieldOfView, FOVgoal, Time.deltaTime / 1f);
        }
    }

    void FixedUpdate () {
        // Must run first: it uses the contacts gathered by OnCollisionEnter/Stay during the
        // previous physics step.
        ApplyCollisionResult();



        // --- Camera ---
        if (state != State.ON_FLOOR)
        {
            // Example: at 25 units/s the blend is (25 - 5) / 40 = 0.5, giving 75; Lerp clamps, so
            // at 5 or less the goal is 70 and at 45 or more it is 80.
            FOVgoal = Mathf.Lerp(FOV, FOV + 10, (playerRigidbody.velocity.magnitude - 5) / 40f);
        }
        else
        {
            FOVgoal = FOV;
        }





        coneHelp = 1;
        if (keyRequest.controller != null && keyRequest.controller.type != ControllerType.Mouse)
		{
            coneHelp = 3;
        }
        // --- Grapnel shoot - Raycast ---
        canGrabMem = false;
        canGrabVisuallyMem = false;
        grabHelpTimer -= Time.fixedDeltaTime;
        grabPercent = 0;
        woodObjTargetted = false;
        // Direct aim ray up to GRAPNEL_DIST_WARN; its hit is replaced by the cone cast below when
        // it misses wood.
        raycastResult = Physics.Raycast(cameraTransform.position, cameraTransform.forward, out hitMem, GRAPNEL_DIST_WARN, LayerHandler.Mask("Player"), QueryTriggerInteraction.Ignore);
        // A sphere of radius 1 cast up to 5 units finds interactables, which get a Tick with this
        // step's interaction press.
        raycastInteractionResult = Physics.SphereCast(cameraTransform.position, 1, cameraTransform.forward, out interactionHit, 5, LayerHandler.MaskAllBut("Interaction"), QueryTriggerInteraction.Ignore);
        if (raycastInteractionResult && interactionHit.collider != null && interactionHit.collider.gameObject.GetComponent<Interaction>() != null)
        {
            interactionHit.collider.gameObject.GetComponent<Interaction>().Tick(keyRequest.interactionDown);
        }
        // Aiming runs only when not already grappling, not walk-only and with grapnels left.
        if (state != State.ABOUT_TO_ATTACH && state != State.ATTACHED && !WALK_ONLY
            && grapnelCount < GetComponent<PlayerHandler>().GetCapacities().nbGrapnelToBeUsed)// grapnels still available
        {
            // --- Grapnel can catch ---
            // Always can catch if the crosshair is over a stick
            if (raycastResult && hitMem.collider.gameObject.tag == "Wood")
            {
                woodObjTargetted = true;
                // Worked example: hit at 30 units gives 30 / -20 + 3 = 1.5, clamped to 1; at 55
                // units it gives 0.25.
                grabPercent = Mathf.Clamp01(hitMem.distance * 1 / (-GRAPNEL_DIST_OK / 2) - (-3f));
            }
            // Can catch if any wood objects in a cone-shaped cast around the aim
            if (!woodObjTargetted && ConeRaycast(cameraTransform.position + cameraTransform.forward * 0.12f, SHOOT_RADIUS_CONE_START * coneHelp, SHOOT_RADIUS_CONE_END * coneHelp, cameraTransform.forward, out hitMem, GRAPNEL_DIST_WARN, LayerHandler.Mask("Player"), QueryTriggerInteraction.Ignore)
                && hitMem.collider.gameObject.tag == "Wood")
            {
                grabPercent = Mathf.Clamp01(hitMem.distance * 1 / (-GRAPNEL_DIST_OK / 2) - (-3f));
            }

            // Full grab: the point is stored in lastAttachGoal, parented (keeping world position)
            // to the hit's Rigidbody ancestor so it moves with moving objects, and the 0.75 s
            // grace starts.
            if (grabPercent >= 1)
            {
                canGrabMem = true;
                canGrabVisuallyMem = true;
            
                lastHit = hitMem;
                GetLastAttachGoal().position = lastHit.point;
                GetLastAttachGoal().SetParent(GetRigidbodyTransform(lastHit.transform), true);
                grabHelpTimer = 0.75f;
            }
            else if (grabHelpTimer > 0 && Vector3.Angle(cameraTransform.forward, lastHit.point - cameraTransform.position) < 3)
            {
                canGrabMem = true;
                
            }
            // --- Grapnel shoot - Attach State ---
            if (canGrabMem && keyRequest.attach)
            {
                GetAttachGoal().position = GetLastAttachGoal().position;
                GetAttachGoal().SetParent(GetLastAttachGoal().parent, true);
                SetAttached(lastHit.collider.gameObject.transform);
                SetState(State.ABOUT_TO_ATTACH);

                // startAttachSpeed
                Vector3 tmp = GetAttachedVelDir();
                // Start speed is the part of the relative velocity toward the goal, clamped to
                // 0..attachMaxSpeed: 30 units/s at 60 degrees off the goal gives 15.
                startAttachSpeed = Mathf.Clamp(Vector3.Dot(GetRelativeVelocity(), tmp.normalized), 0, movementSettings.attachMaxSpeed);
                attachedSpeed = startAttachSpeed;

                GameEventManager.CallAttach(this, GetAttachGoal());
            }
        }

        // Sends the HUD the grab state, hover fraction, grab percent, grapnels allowed, grapnels
        // left and reload fraction.
        GameEventManager.CallSetCentralScreenState(canGrabVisuallyMem, state == State.HOVER, hoverTimer / HOVER_PERIOD, grabPercent, GetComponent<PlayerHandler>().GetCapacities().nbGrapnelToBeUsed, GetComponent<PlayerHandler>().GetCapacities().nbGrapnelToBeUsed - (grapnelCount), reloadTimer / RELOAD_THRESHOLD);
		
        // --- Debugging ---
        if (keyRequest.debugFly) {
            if (state != State.DEBUG) {
                SetState(State.DEBUG);
            } else {
                SetState(State.IN_AIR);
            }
        }

        if (noRideTimer > 0)
        {
            noRideTimer -= Time.fixedDeltaTime;
        }

        // SetState sets reloadTimer to zero on every call, so the reload needs 0.3 s on floor or
        // rail with no state change.
        if(IsReloading())
        {
            reloadTimer += Time.fixedDeltaTime;
            if (reloadTimer > RELOAD_THRESHOLD)
            {
                reloadTimer = 0;
                grapnelCount = 0;
            }
        }


        switch (state) {
            case State.ON_FLOOR:
                // Defaults to true each step; a jump or losing the floor clears it so no downward
                // force is added then.
                stuckOnFloor = true;

                if (!WALK_ONLY && keyRequest.run)
                {
                    // Running ramps up at 3 per second (1 to 2 in about 0.33 s) and drops at 20
                    // per second (2 to 1 in 0.05 s).
                    smoothRunFactor += Time.fixedDeltaTime * 3f;
                }
                else
                {
                    smoothRunFactor -= Time.fixedDeltaTime * 20;
                }
                smoothRunFactor = Mathf.Clamp(smoothRunFactor, 1, movementSettings.runMultiplier);

                Move(keyRequest.inputMove, movementSettings.floorForce * smoothRunFactor * speedFactor, movementSettings.floorDrag);

                if (keyRequest.jumpDown) {

                    // A floor jump first boosts the relative velocity by 20%, then adds 1.5 ×
                    // jumpForce (45 with the default 30) upward.
                    MultiplyRelativeVelocity(1.2f);

                    Jump(1.5f);
                    SetJumpDrag();

                    stuckOnFloor = false;

                    GameEventManager.CallPlayerJump(true, false);
                }

                // Losing the floor sends the player to IN_AIR.
                if (!HasFloorControl()) {
                    SetState(State.IN_AIR);

                    stuckOnFloor = false;
                }

                if(stuckOnFloor && !debugBypass.D)
                {
                    ApplyStuckOnFloorForce();
                }
                break;
            case State.IN_AIR:

                // While touching anything this step or the last, air control drops to 20%.
                if (!InCollision())
                {
                    Move(keyRequest.inputMove, movementSettings.airForce, 0, airVelocityMax);
                }
                else
                {
                    Move(keyRequest.inputMove, movementSettings.airForce * 0.2f, 0, airVelocityMax);
                }

                // One hover per stretch of air time, and only with the hover capacity.
                if (keyRequest.jumpDown && hoverCount < 1 && GetComponent<PlayerHandler>().GetCapacities().hasHover)
                {
                    hoverCount++;

                    hoverTimer = HOVER_PERIOD;
                    SetState(State.HOVER);
                }

                CheckRiding();
            
                break;
            case State.HOVER:
                // Another jump press or the end of the timer ends the hover.
                hoverTimer -= Time.fixedDeltaTime;

                if (keyRequest.jumpDown || hoverTimer <= 0)
                {
                    SetState(State.IN_AIR);
                }
                else
                {
                    smoothRunFactor += Time.fixedDeltaTime * 0.5f;
                    Move(keyRequest.inputMove, movementSettings.airForce, 0, airVelocityMax);
                    // Vertical drag on the world velocity; with a downward gravity g, the fall
                    // speed settles near g / 20, about 0.49 units/s for 9.81.
                    SetVerticalDrag(movementSettings.plannerDrag, true);
                }

                CheckRiding();
                break;

            case State.ABOUT_TO_ATTACH:

                break;
            case State.ATTACHED:

                if (GetRelativeVelocity().sqrMagnitude < 0.1f)
                {
                    stuckTimer += Time.fixedDeltaTime;
                }
                else
                {
                    stuckTimer = 0;
                }

                // Heights are removed so only the horizontal look and goal directions are
                // compared.
                dirA = cameraTransform.forward;
                dirB = attachGoal.position - transform.position;
                dirA.y = 0;
                dirB.y = 0;

                // The order matters: hanging on when stuck wins over dropping for an obstacle,
                // which wins over releasing when the goal is behind the view.
                if (stuckTimer > 0.2f)
                {
                    // Stuck automatically
                    SetState(State.ATTACHED_GRABBED);
                }
                else if (CableObstacleExists() || AttachedToEmpty())
                {
                    SetState(State.IN_AIR);
                }
                else if (Vector3.Dot(dirA, dirB) < -0.1f)
                {
                    // Too far away
                    MultiplyGlobalVelocityMaxed(0.6f, startAttachSpeed);
                    SetState(State.IN_AIR);
                }
                else
                {
                        // Reaches the cap of 1.4 × airVelocityMax in 0.2 s: with a cap of 80 that
                        // is 112, gaining 560 per second.
                        attachedSpeed += 1.4f * airVelocityMax * Time.fixedDeltaTime / 0.2f;
                        attachedSpeed = Mathf.Clamp(attachedSpeed, 0, 1.4f * airVelocityMax);

                        // The step is limited to the remaining distance so the last step lands on
                        // the goal: 0.5 units left at 112 units/s and 0.02 s steps gives 0.5, not
                        // 2.24.
                        distMem = Mathf.Min(GetAttachedVelDir().magnitude, attachedSpeed * Time.fixedDeltaTime);
						
						// The velocity is set relative to the platform's point velocity at the
						// goal, so the pull follows a moving or turning target.
						SetRelativeVelocity(attachedVelocity + GetAttachedVelDir().normalized * distMem / Time.fixedDeltaTime, attachGoal.position);
						
                        // After 10 steps the sideways part is about a quarter of its start value.
                        attachedVelocity = attachedVelocity / 1.15f;

                    if (keyRequest.detach)
                    {
                        MultiplyGlobalVelocityMaxed(0.6f, startAttachSpeed);
                        // Detaching jumps with 2.7 × jumpForce after keeping at least the start
                        // speed.
                        Jump(2.7f);
                        GameEventManager.CallPlayerJump(true, false);
                        SetJumpDrag();
                    }
                }
            break;
            case State.ATTACHED_GRABBED:
                // Gravity is off in this state and the relative velocity is zero, so the player
                // moves with the held object.
                SetRelativeVelocity(Vector3.zero);

                // Jump detaches with a small hop; Run or a lost hold just drops into IN_AIR.
                if(keyRequest.detach)
                {
                    Jump(1f);
                    SetJumpDrag();
                }
                else if (keyRequest.detachDirect || CableObstacleExists() || AttachedToEmpty())
                {
                    SetState(State.IN_AIR);
                    
                }
                
                break;
            case State.DEBUG: // No gravity and clipping
                // Debug flight changes inputMove, which the next Update overwrites; the kinematic
                // body is moved at 100 units/s.
                if (keyRequest.debugUp) {
                    keyRequest.inputMove += new Vector3(0, 1, 0);
                }
                if (keyRequest.run) {
                    keyRequest.inputMove += new Vector3(0, -1, 0);
                }

                playerRigidbody.MovePosition(transform.position + keyRequest.inputMove * 100 * Time.fixedDeltaTime);
                break;
            case State.RIDE:
                // Rail speed ramps by railMaxSpeed / 5 per second: with 200, it climbs 40 per
                // second and reaches the cap in 5 s from zero.
                attachedSpeed += movementSettings.railMaxSpeed * Time.fixedDeltaTime / 5;
                attachedSpeed = Mathf.Clamp(attachedSpeed, 0, movementSettings.railMaxSpeed);

                railDir = rideSystem.GetDir(transform.position);
                railGlobalOffset = Quaternion.LookRotation(railDir) * movementSettings.railOffset;
                // The offset is removed before asking the rail for its next point and added back
                // after, so the player stays at the same offset from the cable.
                nextRailPos = rideSystem.GetNextPos(transform.position - railGlobalOffset, attachedSpeed) + railGlobalOffset;
                // The offset to the next rail point is used directly as the velocity.
                SetRelativeVelocity(nextRailPos - transform.position);

                if (!startRide)
                {
                    // Signed angle of the rail's turn since the last step, scaled by 100 and eased
                    // into the roll.
                    angleTmp = Vector3.Angle(railDir, railDirMem);
                    if (Vector3.Cross(railDir, railDirMem).y < 0) angleTmp = -angleTmp;
                    Zangle = Mathf.LerpAngle(Zangle, angleTmp*100, Time.fixedDeltaTime * 1.2f);
                    // The roll is blended toward its negative by how the view yaw faces the rail:
                    // facing along it keeps the roll, facing backward flips it, facing sideways
                    // gives Lerp(-Z, Z, 0.5) = 0.
                    Zangle =  Mathf.Lerp(-Zangle, Zangle, Vector3.Dot(railDir.normalized, Quaternion.Euler(0, Vangle, 0) * Vector3.forward) * 0.5f + 0.5f);

                    angleTmp = Vector3.Angle(new Vector3(railDir.x, 0, railDir.z), new Vector3(railDirMem.x, 0, railDirMem.z));
                    if (Vector3.Cross(railDir, railDirMem).y < 0) angleTmp = -angleTmp;
                    // The view yaw turns with the rail's horizontal turn so the camera follows
                    // curves.
                    Vangle -= angleTmp;
                }
                railDirMem = railDir;

                if (keyRequest.detach) {
                    
                    MultiplyGlobalVelocity(0.8f);
                    Jump(2);
                    SetJumpDrag();

                    GameEventManager.CallPlayerJump(false, true);
                }

                // The ride ends when the player is outside the rail or more than 2.5 from the
                // cable.
                if(!rideSystem.InsideRail(transform.position) || rideSystem.DistanceFromCable(transform.position - movementSettings.railOffset) > 2.5f)
                {
                    SetState(State.IN_AIR);
                }

                startRide = false;
                break;
        }

        // Clears the one-shot inputs only after every state has seen them.
        keyRequest.ResetTriggers();

        ResetCollision();
        // Cleared each step; it stays true only if SetInRideArea(true) is called again.
        inRideArea = false;
    }
    private void Move(Vector3 requiredDir, float force, float drag, float maxHorSpeed = -1) {
        // Acceleration mode, so the force does not depend on the Rigidbody's mass.
        playerRigidbody.AddForce(requiredDir * force, ForceMode.Acceleration);

        // A drag of zero means none; the air and hover calls pass zero.
        if (drag != 0 && !debugBypass.A)
        {
            playerRigidbody.AddForce(-GetRelativeVelocity() * drag, ForceMode.Acceleration);
        }
		
        if (jumpDrag && !debugBypass.B) {
            if (GetGlobalVelocity().y <= 0)
            {
                jumpDrag = false;
            }
            else
            {
                // Damps only the upward speed above the platform's at jump time, clamped to 0..20
                // and tripled: rising at 30 with a still platform gives 60 of downward
                // acceleration.
                playerRigidbody.AddForce(-Vector3.up * Mathf.Clamp(GetGlobalVelocity().y - jumpAttachedRigVelocity.y, 0, 20) * 3, ForceMode.Acceleration);
            }
        }

        // A negative cap, the default, means no limit; only the horizontal part is capped and the
        // vertical speed is kept.
        if (maxHorSpeed > 0 && !debugBypass.C)
        {
            Vector3 tmp = GetGlobalVelocity();
            tmp.y = 0;
            tmp = tmp.normalized * Mathf.Min(tmp.magnitude, maxHorSpeed);
            SetGlobalVelocity(new Vector3(tmp.x, GetGlobalVelocity().y, tmp.z));
        }
    }

    private void SetVerticalDrag(float drag, bool globalVelocity = false)
    {
        if (globalVelocity)
        {
            playerRigidbody.AddForce(-new Vector3(0, GetGlobalVelocity().y, 0) * drag, ForceMode.Acceleration);
        }
        else
        {
            playerRigidbody.AddForce(-new Vector3(0, GetRelativeVelocity().y, 0) * drag, ForceMode.Acceleration);
        }
    }


    /// <summary>
    /// In walk-only mode no jump happens, including the detaching jumps from grapple and rail.
    /// </summary>
    private void Jump(float jumpFactor = 1.0f) {
        if (WALK_ONLY)
        {
            return;
        }

        playerRigidbody.AddForce(Vector3.up * movementSettings.jumpForce * jumpFactor, ForceMode.VelocityChange);
        
        if (attachedRigibody != null)
        {
            // Read before SetAttached(null) below clears the Rigidbody.
            jumpAttachedRigVelocity = attachedRigibody.velocity;
        }
        else
        {
            jumpAttachedRigVelocity = Vector3.zero;
        }

        // Entering IN_AIR sets noGroundFrameSafe, so the floor still touching this step does not
        // ground the player again.
        SetState(State.IN_AIR);
        SetAttached(null);
    }

    private void SetJumpDrag() {
        jumpDrag = true;
    }

    /// <summary>
    /// Takes the first rail in the list within 2.5 of the player minus the offset, not the nearest
    /// one.
    /// </summary>
    private void CheckRiding()
    {
        // --- Ride ---
        if (CanRide())
        {
            
            for (int i = 0; i < sceneRideSystems.Count; ++i)
            {
                if (sceneRideSystems[i].DistanceFromCable(transform.position - movementSettings.railOffset) < 2.5f)
                {
                    SetRiding(sceneRideSystems[i]);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Takes the nearest rail at any distance, clears the ride cooldown and snaps the player onto
    /// it at speed 20.
    /// </summary>
    private void ForceRiding(Vector3 position)
    {
        if (CanRide())
        {
            float dist = 99999;
            float tmp;
            int idToRide = -1;
            for (int i = 0; i < sceneRideSystems.Count; ++i)
            {
                tmp = sceneRideSystems[i].DistanceFromCable(position - movementSettings.railOffset);
                if (tmp < dist)
                {
                    idToRide = i; dist = tmp;
                }
            }
            if (idToRide >= 0)
            {
                noRideTimer = 0;
                rideSystem = sceneRideSystems[idToRide];
                Vector3 railOffsetLocal = Quaternion.LookRotation(rideSystem.GetDir(position)) * movementSettings.railOffset;
                transform.position = playerRigidbody.position = rideSystem.GetPos(position - railOffsetLocal) + railOffsetLocal;
                attachedSpeed = 20;
                SetState(State.RIDE);
            }
        }
    }

    /// <summary>
    /// Called from SetState before the state changes, so the attached Rigidbody and velocity are
    /// those of the moment of change. Every branch keeps the cap at or above the current horizontal
    /// speed: a hover entered at 20 with a platform at 4 gets max(4 + 10, 20) = 20.
    /// </summary>
    private void SetAirVelocityMax(State prevState, State newState) {
        platformVelocityMem = GetAttachedRigidbodyVelocity();
        platformVelocityMem.y = 0;

        if (newState == State.HOVER) {
            airVelocityMax = Mathf.Max(platformVelocityMem.magnitude + movementSettings.hoverMaxVelocityCap, new Vector3(GetGlobalVelocity().x, 0, GetGlobalVelocity().z).magnitude);
        } else if (newState == State.ATTACHED) {
            // If the platform moves away from the goal, its speed in that direction is added to
            // the cap so the pull can still catch up.
            compensatePlatformSpeedMem = Mathf.Max(0, -Vector3.Dot(platformVelocityMem, GetAttachedVelDir().normalized));
            airVelocityMax = Mathf.Max(movementSettings.attachMaxSpeed + compensatePlatformSpeedMem, new Vector3(GetGlobalVelocity().x, 0, GetGlobalVelocity().z).magnitude);
        }else if (prevState == State.ON_FLOOR || prevState == State.ATTACHED_GRABBED) {
            airVelocityMax = Mathf.Max(platformVelocityMem.magnitude + movementSettings.airMaxVelocityCapFromFloor, new Vector3(GetGlobalVelocity().x, 0, GetGlobalVelocity().z).magnitude);
        }
        else
        {
            // From any other state the cap is at least airMaxVelocityCapFromAir.
            airVelocityMax = Mathf.Max(movementSettings.airMaxVelocityCapFromAir, new Vector3(GetGlobalVelocity().x, 0, GetGlobalVelocity().z).magnitude);
        }
    }

    private void SetGlobalVelocity(Vector3 velocity) {
        playerRigidbody.velocity = velocity;
    }

    public Vector3 GetGlobalVelocity() {
        return playerRigidbody.velocity;
    }

    private void MultiplyGlobalVelocity(float factor)
    {
        playerRigidbody.velocity = playerRigidbody.velocity * factor;
    }

    private void MultiplyGlobalVelocityMaxed(float factor, float maxSpeed)
    {
        // A zero velocity stays zero, since its normalized value is zero.
        playerRigidbody.velocity = playerRigidbody.velocity.normalized * Mathf.Max(playerRigidbody.velocity.magnitude * factor, maxSpeed);
    }

    private void SetRelativeVelocity(Vector3 velocity)
    {
        // Adds the platform's point velocity at the player's position.
        playerRigidbody.velocity = velocity + GetAttachedRigidbodyVelocity();
    }

    private void SetRelativeVelocity(Vector3 velocity, Vector3 center)
    {
        playerRigidbody.velocity = velocity + GetAttachedRigidbodyVelocity(center);
    }

    public Vector3 GetRelativeVelocity()
    {
        return playerRigidbody.velocity - GetAttachedRigidbodyVelocity();
    }

    private Vector3 GetAttachedRigidbodyVelocity()
    {
        return GetAttachedRigidbodyVelocity(transform.position);
    }

    private Vector3 GetAttachedRigidbodyVelocity(Vector3 center)
    {
        if (attachedRigibody != null)
        {
            // GetPointVelocity includes the platform's rotation, so a point far from its center
            // moves faster.
            return attachedRigibody.GetPointVelocity(center);
        }
        else
        {
            return Vector3.zero;
        }
    }

    private void MultiplyRelativeVelocity(float factor)
    {
        SetRelativeVelocity(GetRelativeVelocity() * factor);
    }

    private void OnCollisionEnter(Collision collision) {
        // Enter and Stay both feed CheckCollision; the results are used at the start of the next
        // FixedUpdate.
        CheckCollision(collision);
    }

    private void OnCollisionStay(Collision collision) {
        CheckCollision(collision);
    }

    private void ApplyCollisionResult() {
        // With no contact candidate, collision data is cleared and the player is ungrounded.
        if (possibleGroundCollision == null || possibleGroundCollision.collider == null)
        {
            ResetCollision();
            isGrounded = false;
        }

        if (noGroundFrameSafe)
        {
            isGrounded = false;
            isGroundedLastFrame = false;
            noGroundFrameSafe = false;
        }
        else
        {
            // Grounded means a contact normal steeper than about 60 degrees from vertical upward.
            // Example: the floor appears at step 1 (new true, last false), so only
            // isGroundedLastFrame changes; at step 2 both are true and isGrounded becomes true.
            bool tmp = groundContactNormal.y > 0.5f;
            if (isGroundedLastFrame == tmp)
            {
                isGrounded = tmp;
                groundContactNormalLastFrame = groundContactNormal;
            }
            else
            {
                isGroundedLastFrame = tmp;
                // While the flag is flipping the previous normal is kept, so the stuck force does
                // not follow a passing contact.
                groundContactNormal = groundContactNormalLastFrame;
            }
        }

        // Landing sets ON_FLOOR unless a grapple is running, and each step attaches the player to
        // the object underfoot.
        if (isGrounded && state != State.ATTACHED && state != State.ABOUT_TO_ATTACH)
        {
            if (state != State.ON_FLOOR) {
                SetState(State.ON_FLOOR);
            }
            SetAttached(possibleGroundCollision.gameObject.transform);
        }

        if (state == State.ATTACHED)
        {
            // Within about 1.73 units (square distance under 3) of the pulled-to point, landing
            // ends the pull with 20% of the relative speed.
            if (GetAttachedVelDir().sqrMagnitude < 3)
            {
                if (isGrounded)
                {
                    SetState(State.ON_FLOOR);
                    SetAttached(possibleGroundCollision.gameObject.transform);
                    MultiplyRelativeVelocity(0.2f);
                    SetJumpDrag();
                }
                else if (isColliding)
                {
                    // Touching something near the goal for two steps makes the player hang on.
                    attachSafety++;
                    if (attachSafety >= 2)
                    {
                        SetState(State.ATTACHED_GRABBED);
                    }
                }
            }
        }

        // Any collision while riding throws the player off the rail.
        if (isColliding && state == State.RIDE)
        {
            SetState(State.IN_AIR);
        }

        if (isGrounded && state == State.HOVER) {
            SetState(State.ON_FLOOR);
        }

    }

    private void ResetCollision() {
        // Pointing down means any real contact normal replaces it in CheckCollision.
        groundContactNormal = Vector3.down;
        isCollidingFrameSafe = isColliding;
        isColliding = false;
    }

    private void CheckCollision(Collision collision)
    {
        isColliding = true;
        // Objects on the "Physics No Ground" layer count as collisions but never as ground.
        if (!LayerHandler.Equals(collision.gameObject.layer, "Physics No Ground"))
        {
            for (int i = 0; i < collision.contacts.Length; ++i)
            {
                // Keeps the most upward normal over every contact of every collision this step.
                if (groundContactNormal.y < collision.contacts[i].normal.y)
                {
                    groundContactNormal = collision.contacts[i].normal;
                    possibleGroundCollision = collision;
                }
            }
        }
    }

    /// <summary>
    /// Tells a DestroyItem on the object or its parent, and a FallingCrate on the object, that the
    /// player let go.
    /// </summary>
    private void CheckPlayerDettached()
    {
        if (attachedObj != null)
        {
            if (attachedObj.GetComponent<DestroyItem>())
            {
                attachedObj.GetComponent<DestroyItem>().PlayerDettached();
            }

            if (attachedObj.transform.parent != null && attachedObj.transform.parent.GetComponent<DestroyItem>())
            {
                attachedObj.transform.parent.GetComponent<DestroyItem>().PlayerDettached();
            }

            if (attachedObj.GetComponent<FallingCrate>())
            {
                attachedObj.GetComponent<FallingCrate>().PlayerDettached();
            }
        }
    }

    private void CheckPlayerAttached()
    {
        if (attachedObj != null)
        {
            if (attachedObj.GetComponent<FallingCrate>())
            {
                attachedObj.GetComponent<FallingCrate>().PlayerAttached();
            }
        }
    }

    public bool InCollision()
    {
        // Counts a contact from this step or the previous one.
        return isColliding | isCollidingFrameSafe;
    }

    /// <summary>
    /// Handler for GameEventManager.OnIsAttach; this is how ABOUT_TO_ATTACH changes to ATTACHED.
    /// </summary>
    private void IsAttached()
    {
        SetState(State.ATTACHED);
    }

    private void OnAudioEnd(string audioFileName)
    {
        // With no clip name set, Equals returns false and walk-only stays on.
        if (audioFileName.Equals(stopWalkClipName))
        {
            SetWalkOnly(false);
        }
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        UpdateRideSystems();
    }

    private void OnSceneUnloaded(Scene scene)
    {
        UpdateRideSystems();
    }

    private void UpdateRideSystems()
    {
        sceneRideSystems.Clear();
        // The list is rebuilt from scratch, so rails from unloaded scenes are dropped.
        sceneRideSystems.AddRange((RideSystem[])GameObject.FindObjectsOfType(typeof(RideSystem)));
    }

    private void CinematicsPlay(string name)
    {
        SetState(State.ON_FLOOR);
    }

    public void Teleport(Transform teleTransform, bool putOnPlatform = true)
    {
        Teleport(teleTransform.position, teleTransform.rotation, putOnPlatform);
    }

    /// <summary>
    /// With putOnPlatform the player is placed on the ground found by a ray from 3 above down to 6
    /// units, or snapped to the nearest rail during the riding phase, and any attachment and
    /// velocity are cleared.
    /// </summary>
    public void Teleport(Vector3 position, Quaternion q, bool putOnPlatform = true, bool lookForward = true)
    {
        Debug.Log("Teleport player: " + position + ", putOnPlatform: " + putOnPlatform);

        if (putOnPlatform)
        {
            if (IngameStateManager.script.IsRidingPhase())
            {
                ForceRiding(position);
            }
            else
            {
                RaycastHit hit;
                if (Physics.Raycast(position + Vector3.up * 3, Vector3.down, out hit, 6, LayerHandler.Mask("Player"), QueryTriggerInteraction.Ignore))
                {
                    position = hit.point;
                }
                SetState(State.IN_AIR);
            }

            SetAttached(null);
            SetGlobalVelocity(Vector3.zero);

            if (lookForward)
            {
                // lookForward keeps only the yaw, so the view ends level.
                q = Quaternion.Euler(0, q.eulerAngles.y, 0);
            }
        }

        // In the riding phase with putOnPlatform the position was already set by ForceRiding.
        if (!IngameStateManager.script.IsRidingPhase() || !putOnPlatform)
        {

            playerRigidbody.position = position;
            transform.position = position;
            
            if (putOnPlatform)
            {
                // The ground point is where the feet go, so the center is raised by half the
                // capsule height.
                playerRigidbody.position += Vector3.up * GetComponent<CapsuleCollider>().height / 2;
                transform.position += Vector3.up * GetComponent<CapsuleCollider>().height / 2;
            }
        }
        playerRigidbody.velocity = Vector3.zero;
        Hangle = Mathf.DeltaAngle(0, q.eulerAngles.x);
        Vangle = Mathf.DeltaAngle(0, q.eulerAngles.y);

        // Marks the next ride step as the first, so no camera turn is taken from a stale rail
        // direction.
        startRide = true;

        // Applies the new angles without reading look input.
        RotateView(false);
    }

    public void SetRiding(RideSystem rideSystem)
    {
        if (state != State.RIDE && noRideTimer <= 0)
        {
            this.rideSystem = rideSystem;
            Vector3 railOffsetLocal = Quaternion.LookRotation(rideSystem.GetDir(transform.position)) * movementSettings.railOffset;
            playerRigidbody.MovePosition(rideSystem.GetPos(transform.position - railOffsetLocal) + railOffsetLocal);
            // Start speed keeps part of the incoming speed: arriving at 20 gives 20 × 0.75 + 10 =
            // 25.
            attachedSpeed = GetGlobalVelocity().magnitude * 0.75f + 10;
            SetState(State.RIDE);
        }
    }

    public Vector3 GetGrappleWorldPos()
    {
        return grappleWorldTransform.position;
    }

    public Transform GetGrappleWorld()
    {
        return grappleWorldTransform;
    }

    public Vector3 GetGrappelGraphicsdPos()
    {
        return grappleGraphicsTransform.position;
    }

    public Transform GetGrappelGraphics()
    {
        return grappleGraphicsTransform;
    }

    public Transform GetGrappelGrabbed()
    {
        return grappleGrabbedTransform;
    }

    public void SetSpeedFactor(float speedFactor)
    {
        this.speedFactor = speedFactor;
    }

    public float GetSpeedFactor()
    {
        return this.speedFactor;
    }

    public void SetWalkOnly(bool walkOnly)
    {
        this.WALK_ONLY = walkOnly;
    }

    public bool IsWalkOnly()
    {
        return WALK_ONLY;
    }

    public void SetStopWalkAtClipEnd(string stopWalkClipName)
    {
        this.stopWalkClipName = stopWalkClipName;
    }

    public State GetState()
    {
        return state;
    }

    public Quaternion GetRot()
    {
        return Quaternion.Euler(Hangle, Vangle, 0);
    }

    public void SetRot(Quaternion rot)
    {
        Hangle = Mathf.DeltaAngle(0, rot.eulerAngles.x);
        // Yaw is not wrapped here; RotateView wraps it to -180..180 next time it runs.
        Vangle = rot.eulerAngles.y;
    }

    public int GetNbOfGrapnelUsed()
    {
        return grapnelCount;
    }

    public bool OnGround()
    {
        return state == State.ON_FLOOR;
    }

    public bool IsRiding()
    {
        return state == State.RIDE;
    }

    public bool IsWalking()
    {
        // In walk-only mode a held run still counts as walking.
        return OnGround() && keyRequest.inputMove != Vector3.zero && (!keyRequest.run || WALK_ONLY);
    }

    public bool IsRunning()
    {
        return OnGround() && !WALK_ONLY && keyRequest.inputMove != Vector3.zero && keyRequest.run;
    }

    public bool CanRide()
    {
        return inRideArea || IngameStateManager.script.IsRidingPhase();
    }

    public void SetInRideArea(bool inRideArea)
    {
        this.inRideArea = inRideArea;
    }

    public bool IsReloading()
    {
        // Reloading needs at least one grapnel used and the player on the floor or a rail.
        return grapnelCount > 0 && (OnGround() || IsRiding());
    }

    /// <summary>
    /// Many steps run even when newState equals state: the air cap is recomputed, the reload timer
    /// is reset, and the detach event is raised for non-attached states.
    /// </summary>
    private void SetState(State newState) {
        if(state != newState)
        {
            if(newState == State.DEBUG)
            {
                MainCameraSystem.script.SetHandVisibles(false);
            }
            else if (state == State.DEBUG)
            {
                MainCameraSystem.script.SetHandVisibles(true);
            }
        }
        
        // Any call made while riding, even RIDE to RIDE, starts the 0.3 s ride cooldown.
        if (state == State.RIDE)
        {
            noRideTimer = 0.3f;
        }
        if (state == State.ATTACHED && newState != State.ATTACHED)
        {
            CheckPlayerDettached();
        }
        if (state != State.ATTACHED && newState == State.ATTACHED)
        {
            CheckPlayerAttached();
        }

        if (newState != State.ATTACHED && newState != State.ATTACHED_GRABBED)
        {
            GameEventManager.CallDetach();
        }
        
        // Must come before state is assigned so the old state picks the cap.
        SetAirVelocityMax(state, newState);

        if (newState != state)
        {
            GameEventManager.CallPlayerNewState(newState);
        }

        state = newState;
        // Kinematic only in DEBUG; gravity is off while riding, pulled and hanging.
        playerRigidbody.isKinematic = newState == State.DEBUG;
        playerRigidbody.useGravity = (newState != State.RIDE && newState != State.ATTACHED && newState != State.ATTACHED_GRABBED);

        if (newState == State.ATTACHED || newState == State.ABOUT_TO_ATTACH)
        {
            attachedVelocity = GetRelativeVelocity();
            Vector3 tmp = GetAttachedVelDir().normalized;
            // Removes the part toward the goal, leaving the sideways part: velocity (10, 0, 10)
            // with the goal along (1, 0, 0) leaves (0, 0, 10).
            attachedVelocity = attachedVelocity - tmp * Vector3.Dot(attachedVelocity, tmp);
            initDirToObj = tmp;

            if(newState == State.ABOUT_TO_ATTACH)
            {
                grapnelCount++;
            }
            attachSafety = 0;
        }

        if (newState == State.ON_FLOOR || newState == State.RIDE)
        {
            hoverCount = 0;
        }

        if(newState == State.ATTACHED_GRABBED)
        {
            GameEventManager.CallAttachGrabbed(this, GetAttachGoal());
        }
        if (newState == State.ON_FLOOR)
        {
            ApplyStuckOnFloorForce();
        }
        // Forces one ungrounded step so the contact just left does not ground the player again.
        if (newState == State.IN_AIR || newState == State.DEBUG)
        {
            noGroundFrameSafe = true;
        }

		reloadTimer = 0;
        // True only on entering RIDE; the RIDE branch clears it after its first step.
        startRide = newState == State.RIDE;

        stuckTimer = 0;
    }


    /// <summary>
    /// Finds the nearest wood hit inside a cone that widens from startRadius to endRadius along
    /// dir. A sphere of the end radius, started endRadius behind the origin, gathers candidates;
    /// each is then checked against the cone and for a clear line of sight. Returns true when any
    /// candidate passed, with hit set to the nearest.
    /// </summary>
    bool ConeRaycast(Vector3 origin, float startRadius, float endRadius, Vector3 dir, out RaycastHit hit, float distanceMax, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
    {
        hit = new RaycastHit();
        // Twice the range is a marker for no hit yet; any accepted hit lowers it.
        float distMaxTmp = distanceMax*2;

        dir.Normalize();

        RaycastHit[] hits = Physics.SphereCastAll(origin - dir * endRadius, endRadius, dir, distanceMax+endRadius, layerMask, queryTriggerInteraction);
        
        float radiusTmp;
        float distTmp;
        for (int i = 0; i < hits.Length; i++)
        {
            if (hits[i].collider.gameObject.tag != "Wood") continue;

            // Sphere casts report a zero point for colliders already overlapping at the start.
            if (hits[i].point == Vector3.zero) continue;

            if (hits[i].distance >= distMaxTmp) continue;

            // Hits behind the origin are skipped.
            if (Vector3.Dot(dir, hits[i].point - origin) < 0) continue;

            

            // The allowed radius grows with distance: at 30 of 60 with radii 0.2 and 1.5 it is
            // 0.85.
            radiusTmp = Mathf.Lerp(startRadius, endRadius, hits[i].distance / distanceMax);
            // With dir normalized, the cross product's length is the hit point's distance from the
            // aim line.
            distTmp = Vector3.Cross(dir, hits[i].point - origin).magnitude;
            if (distTmp > radiusTmp) continue;

            // A ray toward the point, shortened by OBSTACLE_OFFSET, rejects targets with something
            // in between.
            if (Physics.Raycast(origin, hits[i].point - origin, (hits[i].point - origin).magnitude - OBSTACLE_OFFSET, layerMask, queryTriggerInteraction))// If obstacle in between
                continue;

            hit = hits[i];
            distMaxTmp = hits[i].distance;
        }

        if (distMaxTmp < distanceMax*2)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Zero when the player's center sits height / 2.2 above the goal: with a height of 2, about
    /// 0.91 above. Also creates the goal if needed.
    /// </summary>
    public Vector3 GetAttachedVelDir()
    {
        return GetAttachGoal().position + Vector3.up * GetComponent<CapsuleCollider>().height / 2.2f - transform.position;
    }

    private void RotateView(bool getInput = true) {
        

        yInvertFact = ControlSettingsButton.INVERT_Y? -1 : 1;

        // With no controller seen yet, rotSpeed keeps its previous value, which starts at zero.
        if (keyRequest.controller != null)
        {
            switch (keyRequest.controller.type)
            {
                case ControllerType.Mouse:
                    rotSpeed = rotMouseSpeed * ControlSettingsButton.MOUSE_SENSITIVITY;
                    break;
                default:
                    rotSpeed = rotJoystickSpeed * ControlSettingsButton.JOYSTICK_SENSITIVITY;
                    // Joystick turning is 20% slower when not on the floor.
                    if (!OnGround()) rotSpeed *= 0.8f;
                    rotSpeed *= Time.deltaTime * 60;
                    break;
            }
        }

        if (state != State.RIDE)
        {
            // Outside rail riding the roll eases back to zero using unscaled time, so it still
            // works while time is slowed.
            Zangle = Mathf.LerpAngle(Zangle, 0, Time.unscaledDeltaTime * 10);
        }

		if(movementSettings.rotateWithPlatform)
		{
			// Adds the platform's yaw change since the last call; the first call after attaching
			// only records the yaw.
			if(attachedRigibody != null && (isGrounded || state == State.ATTACHED_GRABBED)) {
				if(applyRigidbodyRotY) {
					Vangle += Mathf.DeltaAngle(attachedRigidbodyRotY, attachedRigibody.transform.rotation.eulerAngles.y);
				}
				applyRigidbodyRotY = true;
				attachedRigidbodyRotY = attachedRigibody.transform.rotation.eulerAngles.y;
			}
			else {
				applyRigidbodyRotY = false;
			}
		}

        if (getInput)
        {
            // With time slowed or sped up, look input is turned down to 60%.
            if (Time.timeScale == 1)
            {
                Vangle += player.GetAxis("Look Horizontal") * rotSpeed;
                Hangle -= player.GetAxis("Look Vertical") * rotSpeed * yInvertFact;
            }
            else
            {
                Vangle += player.GetAxis("Look Horizontal") * rotSpeed * 0.6f;
                Hangle -= player.GetAxis("Look Vertical") * rotSpeed * 0.6f * yInvertFact;
            }
        }
        // Pitch stops at ±88 so the view never flips over the poles.
        Hangle = Mathf.Clamp(Hangle, -88, 88);
        Vangle = Mathf.DeltaAngle(0, Vangle);

        if (camShakePercent > 0)
        {
            // Perlin noise gives offsets between 0 and 1 on pitch and yaw, scaled by the shake
            // percent; the roll part is always zero.
            shakeEffect = new Vector3(Mathf.PerlinNoise(Time.time * 50, 0), Mathf.PerlinNoise(0, Time.time * 50), 0) * camShakePercent * 1;
        }
        else
        {
            shakeEffect = Vector3.zero;
        }

        // Pitch goes on the camera and yaw and roll on its parent, so pitch is applied after the
        // yaw turn.
        cameraTransform.localRotation = Quaternion.Euler(Hangle + shakeEffect.x, 0, 0);
        cameraTransform.parent.localRotation = Quaternion.Euler(0, Vangle + shakeEffect.y, Zangle + shakeEffect.z);
    }

    public void SetShakeEffect(float percent)
    {
        camShakePercent = percent;
    }

    public bool HasFloorControl(bool onStaticOnly = false)
    {
        if (onStaticOnly)
        {
            // onStaticOnly also requires that the floor has no Rigidbody above it.
            return isGrounded && attachedRigibody == null;
        }
        else
        {
            return isGrounded;
        }
    }

    /// <summary>
    /// attachedObj keeps the exact object; attachedRigibody is its nearest Rigidbody at or above
    /// it. Null clears both.
    /// </summary>
    private void SetAttached(Transform attachedParent)
    {
        if (attachedParent == null)
        {
            attachedObj = null;
        }
        else
        {
            attachedObj = attachedParent.gameObject;
        }

        attachedParent = GetRigidbodyTransform(attachedParent);
        if (attachedParent == null)
        {
            attachedRigibody = null;
        }
        else
        {
            attachedRigibody = attachedParent.GetComponent<Rigidbody>();
        }
    }

    private Transform GetRigidbodyTransform(Transform transformObj)
    {
        // Walks up the parents until one has a Rigidbody; returns null if none does.
        while (transformObj != null && transformObj.GetComponent<Rigidbody>() == null)
        {
            transformObj = transformObj.parent;
        }
        return transformObj;
    }

    private Transform GetAttachGoal()
    {
        if (attachGoal == null)
        {
            // Created as a new root object in the scene the first time it is needed.
            attachGoal = new GameObject("Attach Goal").transform;
        }
        return attachGoal;
    }

    private Transform GetLastAttachGoal()
    {
        if (lastAttachGoal == null)
        {
            lastAttachGoal = new GameObject("Last Attach Goal").transform;
        }
        return lastAttachGoal;
    }

    private void ApplyStuckOnFloorForce()
    {
        // Scaled from 20% at rest up to full at 8.5 units/s: at 4.25 units/s the factor is 0.6, a
        // velocity change of 30 with the default 50.
        playerRigidbody.AddForce(-groundContactNormal * movementSettings.floorStuckForce * Mathf.Clamp01(0.2f + 0.8f * GetRelativeVelocity().magnitude / 8.5f), ForceMode.VelocityChange);
    }

    private bool CableObstacleExists()
    {
        if (attachedObj == null)
        {
            return false;
        }
        else
        {
            dirMem = GetAttachGoal().position - GetGrappleWorldPos();
            // Casts from the grapple to the goal and then back from the goal, since a ray does not
            // hit a collider it starts inside; a hit on anything but the attached object means the
            // cable is blocked.
            if (Physics.Raycast(GetGrappleWorldPos(), dirMem, out hitMem, dirMem.magnitude - OBSTACLE_OFFSET, LayerHandler.Mask("Player"), QueryTriggerInteraction.Ignore)
                && hitMem.collider.gameObject != attachedObj)
            {
                return true;
            }

            if (Physics.Raycast(GetAttachGoal().position - dirMem.normalized * OBSTACLE_OFFSET, -dirMem, out hitMem, dirMem.magnitude - OBSTACLE_OFFSET, LayerHandler.Mask("Player"), QueryTriggerInteraction.Ignore)
                && hitMem.collider.gameObject != attachedObj)
            {
                return true;
            }
        }

        return false;
    }

    private bool AttachedToEmpty()
    {
        if (attachedObj == null)
        {
            return true;
        }

        // Checks only the object's own active flag, not its parents'.
        if (!attachedObj.activeSelf)
        {
            return true;
        }

        return false;
    }
}
