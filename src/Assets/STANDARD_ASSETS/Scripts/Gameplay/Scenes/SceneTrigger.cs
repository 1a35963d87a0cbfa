/*
 * When the player enters this trigger, it first flags a counter-weight arrival if set. It then
 * requests the sceneRequired scene by its level name, optionally with forcedMemScene's level name
 * as the scene to remember.
 */
using UnityEngine;

public class SceneTrigger : MonoBehaviour
{
    public ScenePty.Name sceneRequired;
    public bool rideTrigger;
    public bool forceSceneMemoryTrigger = false;
    public ScenePty.Name forcedMemScene;
    public bool comeFromCounterWeight = false;
	
	void Start ()
    {
		
	}

    private void OnTriggerEnter(Collider other)
    {
        if(other.GetComponent<PlayerHandler>() != null)
        {
            if(comeFromCounterWeight)
            {
                IngameStateManager.script.SetComeFromCounterWeight(true);
            }

            GameEventManager.CallRequiredLevel(ScenePty.Get(sceneRequired).GetLevelToLoad(), forceSceneMemoryTrigger ? ScenePty.Get(forcedMemScene).GetLevelToLoad() : string.Empty);
        }
    }
}
