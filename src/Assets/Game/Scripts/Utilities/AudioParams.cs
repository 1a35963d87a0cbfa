/*
 * At Awake it becomes the shared instance and applies each kind's saved volume, or 1 when none is
 * saved; while enabled it also takes GameEventManager.OnSetVolume, storing each value and pushing
 * any non-MASTER one to the groups of that kind in every active AudioSystem.
 */
using UnityEngine;

// The volume settings: MASTER is the listener's volume, the others scale the groups of their kind.
public class AudioParams : MonoBehaviour {
	public static AudioParams script;

	public enum VolumeType { MASTER, MUSIC, EFFECTS }

	private float[] volumes = new float[3];

	void Awake() {
		script = this;
		foreach(VolumeType volumeType in System.Enum.GetValues(typeof(VolumeType))) {
			object saved = SaveSystem.GetSettings(volumeType.ToString());
			SetVolume(volumeType, saved != null ? (float)saved : 1f);
		}
	}

	void OnEnable() {
		GameEventManager.OnSetVolume += SetVolume;
	}

	void OnDisable() {
		GameEventManager.OnSetVolume -= SetVolume;
	}

	public float GetVolume(VolumeType volumeType) {
		return volumes[(int)volumeType];
	}

	void SetVolume(VolumeType volumeType, float percent) {
		volumes[(int)volumeType] = percent;
		if(volumeType == VolumeType.MASTER) {
			AudioListener.volume = percent;
			return;
		}
		// Groups made later are not reached here; AudioGroup.Init reads GetVolume for itself.
		foreach(AudioSystem audioSystem in FindObjectsOfType<AudioSystem>()) {
			foreach(AudioGroup audioGroup in audioSystem.audioGroups) {
				if(audioGroup.volumeType == volumeType) audioGroup.SetVolume(percent);
			}
		}
	}
}
