/*
 * Runs the move from the menu into the first scene when the launch event fires. It plays a sound,
 * and two seconds later it starts the camera animation and the first dialog track and requests the
 * menu and secret path levels. Timed calls measured from that point then fade out the camera
 * travel, play a whoosh and finally switch the state and request only the secret path level.
 */
using UnityEngine;

public class MenuSceneHandler : MonoBehaviour
{
    #region vars

    public GameObject menuCameraObj;
    public AudioPty loopAudioPty;

    public float timer_traveling;
    public float timer_whoosh;
    public float timer_loadScene;

    #endregion

    #region core

    void Start()
    {
        
    }

    void OnEnable()
    {
        GameEventManager.OnLaunchFirstScene += LaunchFirstScene;
    }

    void OnDisable()
    {
        GameEventManager.OnLaunchFirstScene -= LaunchFirstScene;
    }

    #endregion

    void LaunchFirstScene()
    {
        GameEventManager.CallPlayAudio( "storyBegins", Vector3.zero );

        // Invoke finds methods by their string names, so renaming any of these methods breaks the
        // chain.
        Invoke( "LaunchFirstSceneTimer", 2f );
    }

    void LaunchFirstSceneTimer()
    {
        menuCameraObj.GetComponent<Animator>().SetBool( "launchScene", true );

        DialogTrigger.PlayDialogTrack( "ID_01_00", true, true );

        GameEventManager.CallRequiredLevel( ScenePty.Get( ScenePty.Name.MENU ).GetLevelToLoad(), ScenePty.Get( ScenePty.Name.SECRET_PATH ).GetLevelToLoad() );

        Invoke( "SetEndTraveling", timer_traveling );

        Invoke( "LoadScene", timer_loadScene );

        Invoke( "PlayWhoosh", timer_whoosh );
    }

    void SetEndTraveling()
    {
        // The screen fade and the audio fade fill the gap until LoadScene. For example, with
        // traveling at 6 and loadScene at 9, both last 3 seconds.
        GameEventManager.CallLaunchCinematicsFade( true, null, timer_loadScene - timer_traveling, false, 0f );
        loopAudioPty.FadeOut( timer_loadScene - timer_traveling );
    }

    void LoadScene()
    {
        IngameStateManager.script.SetState( IngameState.State.SECRET_PATH_START, true );

        GameEventManager.CallRequiredLevel( ScenePty.Get( ScenePty.Name.SECRET_PATH ).GetLevelToLoad(), string.Empty );

        GameManager.script.CheckIngameScenes( ScenePty.Name.SECRET_PATH, true );
    }

    void PlayWhoosh()
    {
        GameEventManager.CallPlayAudio( "Main menu whoosh", Vector3.zero );
    }
}
