// Stand-in for Steamworks.NET's SteamManager and the game's Steam achievements component (Steam is not
// available here): plain Behaviours on the boot object, switched off outside STEAM builds.
using UnityEngine;

public class SteamManager : MonoBehaviour { }
public class Achievements : MonoBehaviour { }
