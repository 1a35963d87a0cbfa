/*
 * Marks an entry or exit point for the ride world, and can tell the ride scene trigger which scene
 * to require next. An entry marker that wakes during the riding phase, or after a counterweight
 * return, moves the ride world and the player onto itself. A marker with a required scene rewrites
 * the trigger after every scene load and riding-level reload.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class RideTransform : MonoBehaviour
{
    public enum RideType
    {
        ENTER_LEVEL,
        EXIT_LEVEL
    }
    
    public RideType rideType;

    [Header("Must be 0 or 1 scene")]
    public ScenePty.Name[] scenesRequiredAfterRide;

    void Awake()
    {
        // The counterweight flag is cleared before the move, so it applies to one load only.
        if (IngameStateManager.script.IsRidingPhase() || IngameStateManager.script.IsComingFromCounterWeight())
        {
            if (rideType == RideType.ENTER_LEVEL)
            {
                IngameStateManager.script.SetComeFromCounterWeight(false);
                RideWorld ride = (RideWorld)FindObjectOfType(typeof(RideWorld));
                if (ride != null)
                {
                    ride.Teleport(transform, true);
                }
            }
        }
    }

    void OnEnable()
    {
        // Subscribing only when a scene is listed must stay matched by the same test in OnDisable.
        if (scenesRequiredAfterRide.Length > 0)
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
            GameEventManager.OnReloadRidingLevel += UpdateSceneRequired;
        }
    }

    void OnDisable()
    {
        if (scenesRequiredAfterRide.Length > 0)
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            GameEventManager.OnReloadRidingLevel -= UpdateSceneRequired;
        }
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        UpdateSceneRequired();
    }

    void UpdateSceneRequired()
    {
        SceneTrigger[] sceneTriggers = (SceneTrigger[])FindObjectsOfType(typeof(SceneTrigger));
        for (int i = 0; i < sceneTriggers.Length; i++)
        {
            // Only the first ride trigger found gets the scene, and only element 0 of the list is
            // used.
            if (sceneTriggers[i].rideTrigger)
            {
                sceneTriggers[i].sceneRequired = scenesRequiredAfterRide[0];
                break;
            }
        }
    }
}
