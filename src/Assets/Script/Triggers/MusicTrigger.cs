/*
 * Switches the background music when the player enters the trigger. The handle of the playing
 * track is static, so every MusicTrigger fades out whatever track any of them started before
 * playing its own. Start and each respawn event fade the current track out and re-arm this
 * trigger.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Cinemachine;

public class MusicTrigger : MonoBehaviour {

    public string musicName;
    public bool stopCurrentMusic = false;

    /// <summary>
    /// Shared by every MusicTrigger, so the most recently started track is the one the next trigger
    /// will stop.
    /// </summary>
    private static AudioPty musicPty;

    private bool trigger = false;

	void Start()
	{
		Init();
	}

	void OnEnable()
	{
		GameEventManager.OnRespawning += Respawn;
	}

	void OnDisable()
	{
		GameEventManager.OnRespawning -= Respawn;
	}

	private void Init()
	{		
			Stop();

		trigger = false;
	}

	private void Respawn(Vector3 pos)
	{
		Init();
	}

	void OnTriggerStay(Collider other)
    {
		if (!trigger && other.transform.GetComponent<PlayerRigidbodyMove>() != null)
        {
			trigger = true;
			

			// A stop trigger only fades the shared track out; otherwise the old track fades out
			// over 10 while the new one fades in over 2.
			if (stopCurrentMusic)
			{
				Stop();
			}
			else
			{
				Stop();

				musicPty=GameEventManager.CallPlayAudio(musicName, Vector3.zero);
				musicPty.FadeIn(2);
			}	
		}
    }
	
	private void Stop()
	{
		if(musicPty!=null)
			musicPty.FadeOut(10);
	}
}
