/*
 * Shows this object's direct children only while the current level is the hub's level. It checks
 * every frame and toggles all children only when the result changes; isActive starts true, so the
 * children are taken to be active at Awake.
 */
using UnityEngine;

public class SceneHub : MonoBehaviour
{
    bool isActive = false;

    void Awake()
	{
        isActive = true;
        CheckDisplay();
    }

    void Update()
	{
        CheckDisplay();
    }

    void CheckDisplay()
	{
        Activate( GameManager.script.GetCurrentLevelName().Equals( ScenePty.Get( ScenePty.Name.HUB ).GetLevelToLoad() ) );
    }

    void Activate( bool activate )
	{
        if( activate == isActive ) { return; }

        foreach( Transform t in transform )
        {
            t.gameObject.SetActive( activate );
        }

        isActive = activate;
    }
}
