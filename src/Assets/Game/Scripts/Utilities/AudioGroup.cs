using UnityEngine;
using System.Collections.Generic;

// A set of players (AudioSource + AudioPty) under the AudioSystem that play the sounds of a kind.
[System.Serializable]
public class AudioGroup {
	public string name;
	public int size = 1;
	public bool loop;
	public AudioParams.VolumeType volumeType; // MASTER: the listener's volume only

	private List<AudioPty> players = new List<AudioPty>();
	private List<float> volumes = new List<float>();
	private float percent = 1f;

	public void Init(Transform parent) {
		if(AudioParams.script != null && volumeType != AudioParams.VolumeType.MASTER) percent = AudioParams.script.GetVolume(volumeType);
		for(int i = 0; i < size; i++) {
			GameObject obj = new GameObject(name + " " + i);
			obj.transform.SetParent(parent);
			AudioSource audioSource = obj.AddComponent<AudioSource>();
			audioSource.playOnAwake = false;
			audioSource.loop = loop;
			players.Add(obj.AddComponent<AudioPty>());
			volumes.Add(0);
		}
	}

	public AudioPty Play(AudioElmt audioElmt, int clipIndex, Vector3 position, float volume) {
		// a free player (a paused one, in the in-game menu, keeps its place), else the quietest one
		int p = 0;
		for(int i = 0; i < players.Count; i++) {
			if(!players[i].GetAudioSource().isPlaying && players[i].GetAudioSource().time == 0) {
				p = i;
				break;
			}
			if(players[i].GetAudioSource().volume < players[p].GetAudioSource().volume) p = i;
		}

		AudioSource audioSource = players[p].GetAudioSource();
		players[p].transform.position = position;
		audioSource.clip = audioElmt.clips[clipIndex];
		audioSource.volume = volume * percent;
		audioSource.pitch = 1;
		volumes[p] = volume;
		audioSource.Play();
		players[p].SetParams(audioElmt, true);
		return players[p];
	}

	public void Stop(string clipName) {
		for(int i = 0; i < players.Count; i++) {
			AudioSource audioSource = players[i].GetAudioSource();
			if(audioSource.isPlaying && audioSource.clip.name.Equals(clipName)) {
				audioSource.Stop();
			}
		}
	}

	// The settings changed the volume of this group's kind: rescales what plays (or is paused) now
	public void SetVolume(float percent) {
		for(int i = 0; i < players.Count; i++) {
			AudioSource audioSource = players[i].GetAudioSource();
			audioSource.volume = this.percent > 0 ? audioSource.volume / this.percent * percent : volumes[i] * percent;
			players[i].SetVolumeMax(volumes[i] * percent); // what its fades and checks aim at
		}
		this.percent = percent;
	}
}
