/*
 * Sets the AudioSource playback position, in seconds, on Awake.
 */
using UnityEngine;

public class AudioStartTime : MonoBehaviour
{
    public float startTime;

    void Awake()
    {
        GetComponent<AudioSource>().time = startTime;
    }
}
