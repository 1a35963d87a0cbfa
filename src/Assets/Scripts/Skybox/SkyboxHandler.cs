/*
 * Exposes the most recently awakened instance through the static field.
 */
using UnityEngine;

public class SkyboxHandler : MonoBehaviour
{
    public static SkyboxHandler script;

    void Awake()
    {
        script = this;
    }
}
