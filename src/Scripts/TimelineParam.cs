using UnityEngine.Playables;

// A cutscene of CinematicsManager: its timeline (played by its name), its music, and how it ends.
[System.Serializable]
public class TimelineParam
{
	public enum EndType { SMOOTH_PLAYER_CONTROL, LOAD_SCENE }

	public PlayableAsset timeline;
	public string musicName;
	public IngameState.State endState; // set by a skip
	public EndType endType;
	public ScenePty.Name sceneName; // loaded at the end when LOAD_SCENE
}
