/*
 * Chooses the music for the heart and Minos states of the game. It reacts to state updates and
 * riding-phase changes by fading tracks in and out through AudioPty handles. Each handle is kept,
 * so a track already playing is not started twice, and later calls can fade it out. The last
 * handled state and riding flag are stored so repeat events do nothing.
 */
using UnityEngine;

public class MusicManager : MonoBehaviour {
  private AudioPty minosEnding;
  private AudioPty epicIntro;
  private AudioPty epicFull;
  private IngameState.State stateMem;
  private bool ridingMem;

  void Start() {
  }

  void OnEnable() {
    GameEventManager.OnIngameStateUpdate += CheckMusic;
    GameEventManager.OnChangeRidingPhase += CheckMusic;

    // Runs once on enable so the music matches the state that is already current.
    CheckMusic();
  }

  void OnDisable() {
    GameEventManager.OnIngameStateUpdate -= CheckMusic;
    GameEventManager.OnChangeRidingPhase -= CheckMusic;
  }

  private void CheckMusic() {
    // Skips when the state is unchanged. The one exception is HEART_MINOS_DESTROYED_LEAVING, which
    // is handled again if the riding flag has flipped.
    if(stateMem == IngameStateManager.script.GetStateName()
      && (ridingMem == IngameStateManager.script.IsRidingPhase() || stateMem != IngameState.State.HEART_MINOS_DESTROYED_LEAVING)) return;

    switch(IngameStateManager.script.GetStateName()) {
      case IngameState.State.HEART_INSIDE_INFECTED:
      case IngameState.State.HEART_INSIDE_MINOS_ROOM:
        Play("minosEnding", ref minosEnding);
        break;
      case IngameState.State.HEART_MINOS_DESTROYED:
        Stop(ref minosEnding);
        Play("epicIntro", ref epicIntro);
        break;
      case IngameState.State.HEART_MINOS_DESTROYED_LEAVING:
        if(IngameStateManager.script.IsRidingPhase()) {
          Stop(ref epicIntro, 1f);
          // The whoosh plays at once. The full track starts 0.8 s later through Invoke, with a
          // short 0.2 s fade-in.
          GameEventManager.CallPlayAudio("epic whoosh intro", Vector3.zero);
          Invoke("PlayEpicFullDelayed", 0.8f);
        } else {
          Stop(ref epicFull);
        }
        break;
      case IngameState.State.HEART_MINOS_DESTROYED_LEAVING_DONE:
        Stop(ref epicFull, 6f);
        break;
      default:
         Stop(ref minosEnding, 1f);
         Stop(ref epicIntro, 1f);
         Stop(ref epicFull, 1f);
        break;
    }

    // Stored only after the switch runs, so the early-return check compares against the last state
    // that was handled.
    stateMem = IngameStateManager.script.GetStateName();
    ridingMem = IngameStateManager.script.IsRidingPhase();
  }

  private void PlayEpicFullDelayed() {
    Play("epicFull", ref epicFull, 0.2f);
  }

  /// <summary>
  /// Starts a new instance only when there is no handle or the old one has stopped, so repeated
  /// calls do not layer copies. The handle is replaced by the new one, which fades in over
  /// fadeinTimer seconds (4 by default).
  /// </summary>
  private void Play(string clipName, ref AudioPty audioPty, float fadeinTimer = 4f) {
    if(audioPty == null || !audioPty.GetAudioSource().isPlaying) {
      audioPty = GameEventManager.CallPlayAudio(clipName, Vector3.zero);
      audioPty.FadeIn(fadeinTimer);
    }
  }

  /// <summary>
  /// Fades out but keeps the handle. A later Play sees the source is no longer playing and starts a
  /// fresh one.
  /// </summary>
  private void Stop(ref AudioPty audioPty, float fadeoutTimer = 4f) {
    if(audioPty != null) {
      audioPty.FadeOut(fadeoutTimer);
    }
  }
}
