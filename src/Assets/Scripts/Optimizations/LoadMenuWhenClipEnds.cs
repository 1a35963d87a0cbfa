/*
 * Waits for the intro video to end, or for an image to show for six seconds. It then requests the
 * loading UI and loads the menu level one second later. On the Linux player the video wait is
 * skipped and this sequence starts at once.
 */
using System;
using UnityEngine;
using UnityEngine.Video;

public class LoadMenuWhenClipEnds : MonoBehaviour
{
    public enum Type { VIDEO, IMAGE };
    public Type type;
    public VideoPlayer videoPlayer;

    private void Start()
    {
        switch (type)
        {
            case Type.VIDEO:
                if(Application.platform == RuntimePlatform.LinuxPlayer)
                {
                    Over();
                }
                else
                {
                    videoPlayer.loopPointReached += EndVideo;
                }
                break;
            case Type.IMAGE:
                // For images, the cinematics fade event is raised with false before the six-second
                // timer starts.
                GameEventManager.CallLaunchCinematicsFade(false);
                Invoke(nameof(Over), 6);
                break;
        }
    }

    void EndVideo(VideoPlayer vp)
    {
        Over();
    }

    void Over()
    {
        GameEventManager.CallShowLoadingUI(true);
        Invoke(nameof(LoadMenu), 1);
    }

    void LoadMenu()
    {
        GameManager.script.LoadInitLevel(ScenePty.Get(ScenePty.Name.MENU).GetLevelToLoad());
    }
}
