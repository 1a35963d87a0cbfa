/*
 * Has empty Start and OnEnable methods, so it adds no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class MemorialSystem : MonoBehaviour
{
    void Start()
    {
        
    }

    void OnEnable()
    {
        
    }
}
