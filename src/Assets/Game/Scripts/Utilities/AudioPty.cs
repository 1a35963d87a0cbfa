/*
 * Wraps one AudioSource and steers its volume and pitch with coroutines: fades, volume and pitch
 * that follow player speed, volume that follows how far outside the player is, and an end-of-clip
 * event. SetParams records the source's current volume and pitch as the ceiling and base that the
 * fades and checks scale against, so it has to run before FadeIn or the checks use them. Every
 * control call first stops all running coroutines, so a fade cancels any speed, environment or end
 * watch, and SetParams cancels a running fade. Menu changes pause or stop the clip unless
 * mainMenuAudio is set.
 */
using UnityEngine;
using System.Collections;

public class AudioPty : MonoBehaviour {
  public bool mainMenuAudio = false;
  private AudioSource audioSource;
  /// <summary>
  /// Ceiling volume: taken from the source in SetParams or set by SetVolumeMax, then used as the
  /// fade-in target and the top of the speed and environment ranges.
  /// </summary>
  private float volume = 0;
  private float pitch = 0;
  private bool warnWhenOver = false;
  private bool isPaused = false;

  void Awake() {
    audioSource = GetComponent<AudioSource>();
  }

  void Start() {
  }

  void OnEnable() {
    GameEventManager.OnMenuStateChanged += OnMenuStateChanged;
  }

  void OnDisable() {
    GameEventManager.OnMenuStateChanged -= OnMenuStateChanged;
  }

  /// <summary>
  /// Only clips already playing when a menu opens are touched. In the main menu the clip is stopped
  /// and isPaused is cleared, so leaving the menu does not resume it. In other menus it is paused
  /// and resumes when play returns.
  /// </summary>
  void OnMenuStateChanged() {
    if(mainMenuAudio) return;

    if(GameManager.script.InMenu()) {
      if(audioSource.isPlaying) {
        if(GameManager.script.InMainMenu()) {
          isPaused = false;
          audioSource.Stop();
        } else {
          isPaused = true;
          audioSource.Pause();
        }
      }
    } else {
      if(isPaused) {
        isPaused = false;
        audioSource.UnPause();
      }
    }
  }

  public void SetParams(AudioElmt audioElmt, bool warnWhenOver) {
    volume = audioSource.volume;
    pitch = audioSource.pitch;
    // Rewinds so a reused source starts again from the beginning of its clip.
    audioSource.time = 0;

    // Clears watches left over from the previous clip before new ones are chosen from the
    // element's flags.
    StopAllCoroutines();
    if(audioElmt.adjustVolumeToSpeed) {
      StartCoroutine(SpeedCheck());
    }
    if(audioElmt.adjustVolumeToEnv) {
      StartCoroutine(EnvCheck());
    }
    if(warnWhenOver) {
      StartCoroutine(CheckWhenOver());
    }
  }

  public void Stop() {
    FadeOut(0);
  }
  
  public void FadeOut(float timer) {
    StopAllCoroutines();
    StartCoroutine(ApplyFadeOut(timer));
  }

  public void FadeIn(float timer) {
    StopAllCoroutines();
    StartCoroutine(ApplyFadeIn(timer));
  }

  public void SetTimePercent(float percent) {
    // percent is a fraction of the clip length, e.g. 0.5 on a 120 s clip seeks to 60 s.
    audioSource.time = audioSource.clip.length * percent;
  }

  public AudioSource GetAudioSource() { return audioSource; }

  public float GetVolumeMax() { return volume; }
  public void SetVolumeMax(float volume) { this.volume = volume; }
  public void SetVolume(float volume) {
    audioSource.volume = volume;
  }

  private IEnumerator ApplyFadeOut(float timer) {
    float startVolume = audioSource.volume;
    // f grows by deltaTime/timer, so the fade lasts about timer seconds. With timer 0 the step is
    // infinite, so Stop lets one frame pass at the start volume and then silences.
    for(float f = 0; f <= 1; f += Time.deltaTime / timer) {
      audioSource.volume = Mathf.Lerp(startVolume, 0, f);
      yield return null;
    }
    // The loop can end with f just under 1, so volume is forced to exactly 0 before stopping.
    audioSource.volume = 0;
    audioSource.Stop();
  }

  private IEnumerator ApplyFadeIn(float timer) {
    float startVolume = 0;
    // Always starts from silence rather than the current volume, and rises to the stored ceiling.
    for(float f = 0; f <= 1; f += Time.deltaTime / timer) {
      audioSource.volume = Mathf.Lerp(startVolume, volume, f);
      yield return null;
    }
    audioSource.volume = volume;
  }

  private IEnumerator SpeedCheck() {
    float goalVolume = 0f;
    float goalPitch = 1f;
    Rigidbody playerRigidbody = null;
    yield return null;

    // The watch ends for good once the source stops playing, including when it is paused.
    while(audioSource.isPlaying) {
      if(playerRigidbody == null) {
        if(PlayerHandler.script != null) {
          playerRigidbody = PlayerHandler.script.GetComponent<Rigidbody>();
        }
      } else {
        if(PlayerHandler.script.gameObject.activeSelf) {
          // Below 20 speed the goal is almost silent; at 50 and above it is full volume, e.g. 35
          // gives half of the ceiling. Pitch goes from 1.2 to 1.4 times the base pitch between
          // speeds 20 and 70, e.g. 45 gives 1.3 times.
          goalVolume = Mathf.Lerp(0.001f, volume, Mathf.Clamp01((playerRigidbody.velocity.magnitude - 20) / 30));
          goalPitch = Mathf.Lerp(pitch * 1.2f, pitch * 1.4f, Mathf.Clamp01((playerRigidbody.velocity.magnitude - 20) / 50));
          // Moves a share of 5 × deltaTime toward the goals each frame, so changes ease in over a
          // fraction of a second.
          audioSource.volume = Mathf.Lerp(audioSource.volume, goalVolume, 5 * Time.deltaTime);
          audioSource.pitch = Mathf.Lerp(audioSource.pitch, goalPitch, 5 * Time.deltaTime);
        } else {
          // An inactive player object silences the clip at once.
          audioSource.volume = 0;
        }
      }

      yield return null;
    }
  }

  private IEnumerator EnvCheck() {
    yield return null;

    while(audioSource.isPlaying) {
      if(PlayerSounds.script != null) {
        // An outside percent of 0 plays at half the ceiling and 1 plays at the full ceiling.
        audioSource.volume = Mathf.Lerp(volume * 0.5f, volume, PlayerSounds.GetOutsidePercent());
      }
      yield return null;
    }
  }

  private IEnumerator CheckWhenOver() {
    yield return null;

    while(audioSource.isPlaying) {
      yield return null;
    }

    Debug.Log("END OF FILE: " + audioSource.clip.name);
    // Raised once, after isPlaying turns false, with the clip name so listeners can tell which
    // sound ended.
    GameEventManager.CallAudioEnd(audioSource.clip.name);
  }
}
