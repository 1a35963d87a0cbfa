/*
 * Finds sounds by clip name and hands playback to the audio group that the matching element points
 * to. Groups are set up in Awake, and IS_READY is raised in Start after that. Play and PlayVolume
 * are also wired to the game event manager, so other code can play sounds through events.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioSystem : MonoBehaviour {
    /// <summary>
    /// Static flag, set in Start once every group has been set up in Awake.
    /// </summary>
    public static bool IS_READY = false;

    public List<AudioGroup> audioGroups = new List<AudioGroup>();
    public List<AudioElmt> audioElmts = new List<AudioElmt>();

    // Editor fields
    public bool groupsShowContent = false;
    public bool elmtsShowContent = false;
    // End of editor fields

    void Awake() {
        for(int f = 0; f < audioGroups.Count; f++) {
            audioGroups[f].Init(transform);
        }
    }

    void Start() {
        IS_READY = true;
    }

    void OnEnable() {
        GameEventManager.OnPlayAudio += Play;
        GameEventManager.OnPlayAudioVolume += PlayVolume;
    }

    void OnDisable() {
        GameEventManager.OnPlayAudio -= Play;
        GameEventManager.OnPlayAudioVolume -= PlayVolume;
    }

    public AudioPty Play(string audioFileName, Vector3 position) {
        return PlayVolume(audioFileName, position, 1f);
    }

    /// <summary>
    /// Scans every element's clips in order, and the first clip whose name matches wins. The
    /// element's groupIndex picks the group, and the clip's index within the element is passed
    /// along. Returns null when no clip matches.
    /// </summary>
    public AudioPty PlayVolume(string audioFileName, Vector3 position, float volume) {
        for(int a = 0; a < audioElmts.Count; a++) {
            for(int b = 0; b < audioElmts[a].clips.Count; b++) {
                if(audioElmts[a].clips[b].name.Equals(audioFileName)) {
                    return audioGroups[audioElmts[a].groupIndex].Play(audioElmts[a], b, position, volume);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Uses the same first-match search as PlayVolume, but only to find the group. It then stops by
    /// name and returns after the first match.
    /// </summary>
    public void Stop(string audioFileName) {
        for(int a = 0; a < audioElmts.Count; a++) {
            for(int b = 0; b < audioElmts[a].clips.Count; b++) {
                if(audioElmts[a].clips[b].name.Equals(audioFileName)) {
                    audioGroups[audioElmts[a].groupIndex].Stop(audioFileName);
                    return;
                }
            }
        }
    }
}
