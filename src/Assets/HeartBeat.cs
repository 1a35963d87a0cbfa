/*
 * Drives a pulsing heart material. Every frame a dead factor eases toward 0 once destroyed, or
 * toward 1 otherwise, and sets offset, emission, beat amplitude and a dead value on this renderer,
 * plus the dead value on child renderers. On the frame the destroyed flag changes, child particle
 * systems play and a sound is requested. A static count shared by all hearts orders destructions:
 * the first two start dialog tracks, and the third stops spores and records HEART_MINOS_DESTROYED.
 * The static audio flag clears when one of three named clips ends.
 */
using UnityEngine;

public class HeartBeat : MonoBehaviour
{
    public AnimationCurve beatAnimCurve;
    public float beatMaxValue = 1.0f;
    public float period = 1.0f;
    private float globalOffset = 1.0f;
    private float emissiveFactor = 1.0f;
    private float deadFactor = 1.0f;
    private float timer;

    private bool isDestroyed;
    private bool isDestroyedMem;

    private static int HEART_INDEX;

    public static bool CURRENTLY_PLAYING_AUDIO;

    private void Start() {
        CURRENTLY_PLAYING_AUDIO = !IngameStateManager.script.GetState().infected;
        // Each instance resets the shared count to 0 in its own Start.
        HEART_INDEX = 0;
    }

    private void OnEnable() {
        GameEventManager.OnAudioEnd += OnAudioEnd;
    }

    private void OnDisable() {
        GameEventManager.OnAudioEnd -= OnAudioEnd;
    }

    // Update is called once per frame
    void Update() {
        timer = Time.time;
        float targetFactor = isDestroyed ? 0.0f : 1.0f;
        // Exponential easing: at 60 fps each frame closes 1% of the gap, so going from 1 toward 0
        // leaves about 0.55 after one second.
        deadFactor = Mathf.Lerp(deadFactor, targetFactor, Time.deltaTime * 0.6f);

        globalOffset = Mathf.Lerp(0.0f, 1.0f, deadFactor);
        emissiveFactor = Mathf.Lerp(0.0f, 3.0f, deadFactor);

        GetComponent<MeshRenderer>().material.SetFloat("_GlobalOffset", globalOffset);
        GetComponent<MeshRenderer>().material.SetFloat("_EmissiveFactor", emissiveFactor);
        // Beat phase is Time.time divided by period, modulo 1; for example, period 1 at time 3.25
        // samples the curve at 0.25.
        GetComponent<MeshRenderer>().material.SetFloat("_BeatFactor", beatAnimCurve.Evaluate((timer / period) % 1) * beatMaxValue * deadFactor);
        GetComponent<MeshRenderer>().material.SetFloat("_Dead", 1.0f - deadFactor);

        foreach (Transform t in transform) {
            if (t.GetComponent<MeshRenderer>() != null) {
                t.GetComponent<MeshRenderer>().material.SetFloat("_Dead", 1.0f - deadFactor);
            }

            // Fires on a change in either direction, including un-destroying.
            if (isDestroyedMem != isDestroyed) {
                if (t.GetComponent<ParticleSystem>() != null) {
                    t.GetComponent<ParticleSystem>().Play();
                }
            }
        }

        if (isDestroyedMem != isDestroyed) {
            GameEventManager.CallPlayAudio("minosDestroy", transform.position);
        }
        isDestroyedMem = isDestroyed;
    }

    public void SetDestroyed(bool isDestroyed) {
        this.isDestroyed = isDestroyed;
        if (isDestroyed) {
            // Every call with true advances the count, even for the same heart, and counts above 3
            // do nothing.
            HEART_INDEX += 1;
            switch (HEART_INDEX) {
                case 1:
                    DialogTrigger.PlayDialogTrack("ID_26_02", true, true);
                    CURRENTLY_PLAYING_AUDIO = true;
                    break;
                case 2:
                    DialogTrigger.PlayDialogTrack("ID_26_03", true, true);
                    CURRENTLY_PLAYING_AUDIO = true;
                    break;
                case 3:
                    GameEventManager.CallSporeGeneration(false);
                    IngameStateManager.script.SetState(IngameState.State.HEART_MINOS_DESTROYED, true);
                    break;
            }

        }
    }

    private void OnAudioEnd(string clipName) {
        if (clipName.Equals("ID_26_01_lana") || clipName.Equals("ID_26_02_lana") || clipName.Equals("ID_26_03_theo")) {
            CURRENTLY_PLAYING_AUDIO = false;
        }
    }
}
