/*
 * Fades a light and an audio source when this object enters trigger zones tagged as train sensors.
 * An In zone fades both to zero, and an Out zone restores the values recorded at start. Each fade
 * starts from the current values, so a new zone interrupts a running fade without a jump.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TrainSensor : MonoBehaviour
{
    public Light lightObj;
    float startIntensity;
    public AudioSource audioSource;
    float startVolume;

    private void Start()
    {
        // These start values are the targets of every Out fade.
        if (lightObj != null)
            startIntensity = lightObj.intensity;
        if (audioSource != null)
            startVolume = audioSource.volume;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject != null)
        {
            if (other.gameObject.tag == "Train Sensor In")
            {
                SetOutside(false);
            }
            else if (other.gameObject.tag == "Train Sensor Out")
            {
                SetOutside(true);
            }
        }
    }

    void SetOutside(bool isOutside)
    {
        // Stops the running fade first so that two fades never fight over the same values.
        StopAllCoroutines();
        StartCoroutine(SetOutsideCoroutine(isOutside));
    }

    IEnumerator SetOutsideCoroutine(bool isOutside)
    {
        float lastIntensity = 0;
        float lastVolume = 0;
        if (lightObj != null)
            lastIntensity = lightObj.intensity;
        if (audioSource != null)
            lastVolume = audioSource.volume;
        // t rises by twice the frame time, so a fade lasts about half a second, roughly 30 frames
        // at 60 fps.
        for (float t = 0; t < 1 + Time.deltaTime * 2; t += Time.deltaTime * 2) // the last pass, at t >= 1, sets the goal values
        {
            if (isOutside)
            {
                if (lightObj != null) lightObj.intensity = Mathf.Lerp(lastIntensity, startIntensity, t);
                if (audioSource != null) audioSource.volume = Mathf.Lerp(lastVolume, startVolume, t);
            }
            else
            {
                if (lightObj != null) lightObj.intensity = Mathf.Lerp(lastIntensity, 0, t);
                if (audioSource != null) audioSource.volume = Mathf.Lerp(lastVolume, 0, t);
            }
            yield return null;
        }
    }
}
