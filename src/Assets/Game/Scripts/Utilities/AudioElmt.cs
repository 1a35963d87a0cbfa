using UnityEngine;
using System.Collections.Generic;

// A sound of the game: its clips (each played by its name) and the group that plays them.
[System.Serializable]
public class AudioElmt {
	public List<AudioClip> clips = new List<AudioClip>();
	public int groupIndex;
	public bool adjustVolumeToSpeed;
	public bool adjustVolumeToEnv;
}
