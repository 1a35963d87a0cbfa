/*
 * Places the main camera each frame after updates. It starts from the player camera's pose, or
 * from an environment transform when detached. Outside cinematics it then adds offsets that other
 * scripts set: a general offset, shake and head bob, plus rotation and rotation-shake offsets. The
 * hand camera, which is the first child, is shifted to partly cancel the shake and bob. A point
 * light follows above the camera.
 */
using UnityEngine;
using System.Collections;

public class MainCameraSystem : MonoBehaviour {
    /// <summary>
    /// Static handle; the first instance to wake keeps it.
    /// </summary>
    public static MainCameraSystem script;

    public Transform PlayerCamTransform; // Player cam
    public Transform handCamTransform;
    public Transform pointLight;
    public float pointLightHeight = 6f;

    private bool attachToPlayer = true;
    private Transform envTransform;
    private Vector3 offset = Vector3.zero;
    private Vector3 shakeOffset = Vector3.zero;
    private Vector3 headBobOffset = Vector3.zero;
    private Quaternion rotOffset = Quaternion.identity;
    private Quaternion rotShakeOffset = Quaternion.identity;
    /// <summary>
    /// The hand camera's original culling mask, saved in Start so SetHandVisibles can restore it.
    /// </summary>
    private int handCamCullingMask = 0;

    void Awake() {
        if(script == null) {
            script = this;
        }

        attachToPlayer = true;
    }

    void Start() {
        handCamCullingMask = GetHandCamTransform().GetComponent<Camera>().cullingMask;
        StartCoroutine(WaitForLighting());
    }

    IEnumerator WaitForLighting() {
        while(LightingManager.script == null) {
            yield return null;
        }
    }

    void LateUpdate() {
        // When detached with no environment transform, the base pose from the last frame is kept.
        if(attachToPlayer) {
            transform.position = PlayerCamTransform.position;
            transform.rotation = PlayerCamTransform.rotation;
        } else if(envTransform != null) {
            transform.position = envTransform.position;
            transform.rotation = envTransform.rotation;
        }

        // During cinematics the FOV is fixed at 50 and none of the offsets are applied.
        if(CinematicsManager.IS_PLAYING) {
            GetComponent<Camera>().fieldOfView = 50f;
            handCamTransform.localPosition = Vector3.zero;
        } else {
            transform.position += offset + shakeOffset;
            transform.position += headBobOffset;
            transform.rotation *= rotOffset * rotShakeOffset;

            // Moves the hand camera against the bob and shake, in the camera's local space. A bob
            // of (0, 0.1, 0) shifts the hands by 0.08 down in world terms, so they lag behind the
            // head motion.
            handCamTransform.localPosition = Quaternion.Inverse(transform.rotation) * (-headBobOffset * 0.8f - shakeOffset * 0.7f);
        }

        // The light stays pointLightHeight units straight above the final camera position.
        pointLight.position = transform.position + Vector3.up * pointLightHeight;
    }

    /// <summary>
    /// Switching targets resets the general and rotation offsets, but the shake and head-bob
    /// offsets are kept.
    /// </summary>
    public void AttachTo(bool attachToPlayer, Transform envTransform) {
        this.attachToPlayer = attachToPlayer;
        this.envTransform = envTransform;
        offset = Vector3.zero;
        rotOffset = Quaternion.identity;
    }

    public void SetHandVisibles(bool visible) {
        if(visible)  GetHandCamTransform().GetComponent<Camera>().cullingMask = handCamCullingMask;
        else GetHandCamTransform().GetComponent<Camera>().cullingMask = 0;
    }
    public Transform GetHandCamTransform() { return transform.GetChild(0); }

    public void SetOffset(Vector3 offset) { this.offset = offset; }
    public void SetShakeOffset(Vector3 shakeOffset) { this.shakeOffset = shakeOffset; }
    public void SetHeadBobOffset(Vector3 headBobOffset) { this.headBobOffset = headBobOffset; }
    public void SetRotOffset(Quaternion rotOffset) { this.rotOffset = rotOffset; }
    public void SetRotShakeOffset(Quaternion rotShakeOffset) { this.rotShakeOffset = rotShakeOffset; }
}
