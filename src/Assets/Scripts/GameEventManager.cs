/*
 * Static publish-subscribe hub: each entry pairs a delegate type, a static event that components
 * add handlers to, and a Call method that raises it. Every Call method checks for null first, so
 * raising with no subscribers does nothing, and the three that return a value give false or null
 * instead. The events are static and outlive any one object, so the shown components add their
 * handlers in OnEnable and remove them in OnDisable, and a disabled object is not called. Bonus
 * pickup uses three of them: Bonus raises BonusTaken, then waits for ReleaseBonus or
 * ValidateBonus.
 */
using UnityEngine;

/// <summary>
/// Every member is static and no instance is ever needed; the nested delegate types give each event
/// its own signature.
/// </summary>
public class GameEventManager
{
	/// <summary>
	/// All seven values travel in a single raise, so a handler receives them together as one
	/// snapshot rather than through separate events.
	/// </summary>
	public delegate void SetCentralScreenState(bool canGrab, bool isPlanning, float plannerPercent, float grabPercent, int grapnelsTotal, int granelsAvailable, float reloadPercent);
	/// <summary>
	/// Declared with the event keyword, so code outside this class can only add or remove handlers;
	/// raising it has to go through the matching Call method, and the same holds for every event
	/// below.
	/// </summary>
	public static event SetCentralScreenState OnSetCentralScreenState;
	public static void CallSetCentralScreenState(bool canGrab, bool isPlanning, float plannerPercent, float grabPercent, int grapnelsTotal, int granelsAvailable, float reloadPercent)
	{
		// Handlers run in the order they were added; if one throws, the rest are skipped for this
		// raise and the exception reaches the caller of the Call method.
		if(OnSetCentralScreenState != null) OnSetCentralScreenState(canGrab, isPlanning, plannerPercent, grabPercent, grapnelsTotal, granelsAvailable, reloadPercent);
	}

	public delegate void SetDisplayIndication(UI_indication.Type type, string stringParam);
	public static event SetDisplayIndication OnSetDisplayIndication;
	/// <summary>
	/// stringParam defaults to null, so an indication that needs no text can be raised with its
	/// type alone and handlers then see a null string.
	/// </summary>
	public static void CallSetDisplayIndication(UI_indication.Type type, string stringParam = null)
	{
		if(OnSetDisplayIndication != null) OnSetDisplayIndication(type, stringParam);
	}

	/// <summary>
	/// Attach and AttachGrabbed below have the same signature but are separate events; a handler
	/// added to one is not run when the other is raised.
	/// </summary>
	public delegate void Attach(PlayerRigidbodyMove playerMove, Transform attachGoal);
	public static event Attach OnAttach;
	public static void CallAttach(PlayerRigidbodyMove playerMove, Transform attachGoal)
	{
		if(OnAttach != null) OnAttach(playerMove, attachGoal);
	}

	public delegate void GameFinished();
	public static event GameFinished OnGameFinished;
	public static void CallGameFinished()
	{
		if(OnGameFinished != null) OnGameFinished();
	}

	public delegate void NewCurrentLevel();
	public static event NewCurrentLevel OnNewCurrentLevel;
	public static void CallNewCurrentLevel()
	{
		if(OnNewCurrentLevel != null) OnNewCurrentLevel();
	}

	public delegate void AttachGrabbed(PlayerRigidbodyMove playerMove, Transform attachGoal);
	public static event AttachGrabbed OnAttachGrabbed;
	public static void CallAttachGrabbed(PlayerRigidbodyMove playerMove, Transform attachGoal)
	{
		if(OnAttachGrabbed != null) OnAttachGrabbed(playerMove, attachGoal);
	}

	public delegate void BonusManagerUpdated();
	public static event BonusManagerUpdated OnBonusManagerUpdated;
	public static void CallBonusManagerUpdated()
	{
		if(OnBonusManagerUpdated != null) OnBonusManagerUpdated();
	}

	public delegate void IsAttach();
	public static event IsAttach OnIsAttach;
	public static void CallIsAttach()
	{
		if(OnIsAttach != null) OnIsAttach();
	}

	public delegate void PlayerFall();
	public static event PlayerFall OnPlayerFall;
	public static void CallPlayerFall()
	{
		if(OnPlayerFall != null) OnPlayerFall();
	}

	public delegate void TimerInAir(float timerInSec);
	public static event TimerInAir OnTimerInAir;
	public static void CallTimerInAir(float timerInSec)
	{
		if(OnTimerInAir != null) OnTimerInAir(timerInSec);
	}

	public delegate void LastJumpHeight(float value);
	public static event LastJumpHeight OnLastJumpHeight;
	public static void CallLastJumpHeight(float value)
	{
		if(OnLastJumpHeight != null) OnLastJumpHeight(value);
	}

	public delegate void Detach();
	public static event Detach OnDetach;
	public static void CallDetach()
	{
		if(OnDetach != null) OnDetach();
	}

	/// <summary>
	/// Zone, fall count and timer arrive in one raise, so a handler gets them as a matching set.
	/// </summary>
	public delegate void EndZoneParams(ScenePty.Zone zone, int zoneFallCount, float zoneTimerSec);
	public static event EndZoneParams OnEndZoneParams;
	public static void CallEndZoneParams(ScenePty.Zone zone, int zoneFallCount, float zoneTimerSec)
	{
		if(OnEndZoneParams != null) OnEndZoneParams(zone, zoneFallCount, zoneTimerSec);
	}

	/// <summary>
	/// Only the new state is passed; a handler that needs the previous one has to keep it itself.
	/// </summary>
	public delegate void PlayerNewState(PlayerRigidbodyMove.State state);
	public static event PlayerNewState OnPlayerNewState;
	public static void CallPlayerNewState(PlayerRigidbodyMove.State state)
	{
		if(OnPlayerNewState != null) OnPlayerNewState(state);
	}

	public delegate void RequiredLevel(string level, string forcedMemoryLevel);
	public static event RequiredLevel OnRequiredLevel;
	public static void CallRequiredLevel(string level, string forcedMemoryLevel)
	{
		if(OnRequiredLevel != null) OnRequiredLevel(level, forcedMemoryLevel);
	}

	public delegate void MemoryLevel(string level);
	public static event MemoryLevel OnMemoryLevel;
	public static void CallMemoryLevel(string level)
	{
		if(OnMemoryLevel != null) OnMemoryLevel(level);
	}

	/// <summary>
	/// The Call method adds a null default for actionTrigger that the delegate lacks. Since it
	/// always passes all five arguments on, the defaults written on the delegate itself only matter
	/// to code that invokes a LaunchCinematicsFade delegate directly.
	/// </summary>
	public delegate void LaunchCinematicsFade(bool fadeIn, UI_Cinematics.ActionTrigger actionTrigger, float timer = 0.2f, bool forceStart = false, float forceStartTimer = 0f);
	public static event LaunchCinematicsFade OnLaunchCinematicsFade;
	public static void CallLaunchCinematicsFade(bool fadeIn, UI_Cinematics.ActionTrigger actionTrigger = null, float timer = 0.2f, bool forceStart = false, float forceStartTimer = 0f)
	{
		if(OnLaunchCinematicsFade != null) OnLaunchCinematicsFade(fadeIn, actionTrigger, timer, forceStart, forceStartTimer);
	}

	public delegate void ShowLoadingUI(bool backFadeIn = true);
	public static event ShowLoadingUI OnShowLoadingUI;
	/// <summary>
	/// backFadeIn defaults to true, so a call with no argument passes true to every handler.
	/// </summary>
	public static void CallShowLoadingUI(bool backFadeIn = true)
	{
		if(OnShowLoadingUI != null) OnShowLoadingUI(backFadeIn);
	}

	public delegate void LoadingOver();
	public static event LoadingOver OnLoadingOver;
	public static void CallLoadingOver()
	{
		if(OnLoadingOver != null) OnLoadingOver();
	}

	public delegate void LaunchCinematicsStripes(bool isOn);
	public static event LaunchCinematicsStripes OnLaunchCinematicsStripes;
	public static void CallLaunchCinematicsStripes(bool isOn)
	{
		if(OnLaunchCinematicsStripes != null) OnLaunchCinematicsStripes(isOn);
	}

	public delegate void ReloadRidingLevel();
	public static event ReloadRidingLevel OnReloadRidingLevel;
	public static void CallReloadRidingLevel()
	{
		if(OnReloadRidingLevel != null) OnReloadRidingLevel();
	}

	/// <summary>
	/// Defaults to false; StartLift subscribes to this event and reacts only while the ingame state
	/// is SECRET_PATH_START.
	/// </summary>
	public delegate void Respawn(bool smoothRespawn = false);
	public static event Respawn OnRespawn;
	public static void CallRespawn(bool smoothRespawn = false)
	{
		if(OnRespawn != null) OnRespawn(smoothRespawn);
	}

	public delegate void SwitchScreenshotMode();
	public static event SwitchScreenshotMode OnSwitchScreenshotMode;
	public static void CallSwitchScreenshotMode()
	{
		if(OnSwitchScreenshotMode != null) OnSwitchScreenshotMode();
	}

	public delegate void IsUnderwater();
	public static event IsUnderwater OnIsUnderwater;
	public static void CallIsUnderwater()
	{
		if(OnIsUnderwater != null) OnIsUnderwater();
	}

	/// <summary>
	/// Carries a position, unlike Respawn, which carries only the smooth flag.
	/// </summary>
	public delegate void Respawning(Vector3 playerNewPos);
	public static event Respawning OnRespawning;
	public static void CallRespawning(Vector3 playerNewPos)
	{
		if(OnRespawning != null) OnRespawning(playerNewPos);
	}

	public delegate void RespawnOver();
	public static event RespawnOver OnRespawnOver;
	public static void CallRespawnOver()
	{
		if(OnRespawnOver != null) OnRespawnOver();
	}

	public delegate void TestFeedback(string msg);
	public static event TestFeedback OnTestFeedback;
	public static void CallTestFeedback(string msg)
	{
		if(OnTestFeedback != null) OnTestFeedback(msg);
	}

	public delegate void ValidateCheckpoint(bool newCheckpoint);
	public static event ValidateCheckpoint OnValidateCheckpoint;
	public static void CallValidateCheckpoint(bool newCheckpoint)
	{
		if(OnValidateCheckpoint != null) OnValidateCheckpoint(newCheckpoint);
	}

	public delegate void SetEyeBlood(bool visible);
	public static event SetEyeBlood OnSetEyeBlood;
	public static void CallSetEyeBlood(bool visible)
	{
		if(OnSetEyeBlood != null) OnSetEyeBlood(visible);
	}

	public delegate void InteractionTrigger(Interaction.Type type);
	public static event InteractionTrigger OnInteractionTrigger;
	public static void CallInteractionTrigger(Interaction.Type type)
	{
		if(OnInteractionTrigger != null) OnInteractionTrigger(type);
	}

	public delegate void UpdateUI();
	public static event UpdateUI OnUpdateUI;
	public static void CallUpdateUI()
	{
		if(OnUpdateUI != null) OnUpdateUI();
	}

	public delegate void GameStateChanged();
	public static event GameStateChanged OnGameStateChanged;
	public static void CallGameStateChanged()
	{
		if(OnGameStateChanged != null) OnGameStateChanged();
	}

	public delegate void MenuStateChanged();
	public static event MenuStateChanged OnMenuStateChanged;
	public static void CallMenuStateChanged()
	{
		if(OnMenuStateChanged != null) OnMenuStateChanged();
	}

	public delegate void LangSystemUpdate();
	public static event LangSystemUpdate OnLangSystemUpdate;
	public static void CallLangSystemUpdate()
	{
		if(OnLangSystemUpdate != null) OnLangSystemUpdate();
	}

	public delegate void PlayerJump(bool wasAttached, bool wasRiding);
	public static event PlayerJump OnPlayerJump;
	public static void CallPlayerJump(bool wasAttached, bool wasRiding)
	{
		if(OnPlayerJump != null) OnPlayerJump(wasAttached, wasRiding);
	}

	/// <summary>
	/// One of three events here that return a value. With several handlers all of them run, but
	/// only the last one's return value reaches the caller, so earlier handlers cannot veto the
	/// pickup through it.
	/// </summary>
	public delegate bool BonusTaken(Bonus bonus);
	public static event BonusTaken OnBonusTaken;
	public static bool CallBonusTaken(Bonus bonus)
	{
		if(OnBonusTaken != null) return OnBonusTaken(bonus);
		// With no subscriber nobody accepts the pickup, so Bonus gets false and stays in EXIST.
		return false;
	}

	public delegate void BonusTakenConfirmed(Bonus bonus);
	public static event BonusTakenConfirmed OnBonusTakenConfirmed;
	public static void CallBonusTakenConfirmed(Bonus bonus)
	{
		if(OnBonusTakenConfirmed != null) OnBonusTakenConfirmed(bonus);
	}

	/// <summary>
	/// Every subscribed Bonus receives this call and compares the argument with itself, so only the
	/// matching one returns to EXIST and shows its children again.
	/// </summary>
	public delegate void ReleaseBonus(Bonus bonus);
	public static event ReleaseBonus OnReleaseBonus;
	public static void CallReleaseBonus(Bonus bonus)
	{
		if(OnReleaseBonus != null) OnReleaseBonus(bonus);
	}

	/// <summary>
	/// Filtered the same way in Bonus; the matching one hides and stores its position and zone with
	/// BonusManager, so it starts hidden the next time its Start runs.
	/// </summary>
	public delegate void ValidateBonus(Bonus bonus);
	public static event ValidateBonus OnValidateBonus;
	public static void CallValidateBonus(Bonus bonus)
	{
		if(OnValidateBonus != null) OnValidateBonus(bonus);
	}

	/// <summary>
	/// Quality, vegetation quality and resolution changes are three separate events, so a handler
	/// subscribed to one is not told of the others.
	/// </summary>
	public delegate void QualityUpdate();
	public static event QualityUpdate OnQualityUpdate;
	public static void CallQualityUpdate()
	{
		if(OnQualityUpdate != null) OnQualityUpdate();
	}

	public delegate void VegQualityUpdate();
	public static event VegQualityUpdate OnVegQualityUpdate;
	public static void CallVegQualityUpdate()
	{
		if(OnVegQualityUpdate != null) OnVegQualityUpdate();
	}

	public delegate void ResolutionUpdate();
	public static event ResolutionUpdate OnResolutionUpdate;
	public static void CallResolutionUpdate()
	{
		if(OnResolutionUpdate != null) OnResolutionUpdate();
	}

	/// <summary>
	/// EscapeTrain looks up the current ingame state on each raise, so a state change only moves
	/// the train once this event is raised.
	/// </summary>
	public delegate void IngameStateUpdate();
	public static event IngameStateUpdate OnIngameStateUpdate;
	public static void CallIngameStateUpdate()
	{
		if(OnIngameStateUpdate != null) OnIngameStateUpdate();
	}

	public delegate void ChangeRidingPhase();
	public static event ChangeRidingPhase OnChangeRidingPhase;
	public static void CallChangeRidingPhase()
	{
		if(OnChangeRidingPhase != null) OnChangeRidingPhase();
	}

	public delegate void SetBlur(bool enabled, float sizePercent);
	public static event SetBlur OnSetBlur;
	public static void CallSetBlur(bool enabled, float sizePercent)
	{
		if(OnSetBlur != null) OnSetBlur(enabled, sizePercent);
	}

	/// <summary>
	/// CinematicPlay and CinematicEnd carry the clip name, while CinematicStartPlaying and
	/// CinematicSkip carry none, so handlers of those two must know the current clip on their own.
	/// </summary>
	public delegate void CinematicPlay(string clipName);
	public static event CinematicPlay OnCinematicPlay;
	public static void CallCinematicPlay(string clipName)
	{
		if(OnCinematicPlay != null) OnCinematicPlay(clipName);
	}

	public delegate void CinematicStartPlaying();
	public static event CinematicStartPlaying OnCinematicStartPlaying;
	public static void CallCinematicStartPlaying()
	{
		if(OnCinematicStartPlaying != null) OnCinematicStartPlaying();
	}

	public delegate void CinematicEnd(string clipName);
	public static event CinematicEnd OnCinematicEnd;
	public static void CallCinematicEnd(string clipName)
	{
		if(OnCinematicEnd != null) OnCinematicEnd(clipName);
	}

	public delegate void CinematicSkip();
	public static event CinematicSkip OnCinematicSkip;
	public static void CallCinematicSkip()
	{
		if(OnCinematicSkip != null) OnCinematicSkip();
	}

	public delegate void BirdMove();
	public static event BirdMove OnBirdMove;
	public static void CallBirdMove()
	{
		if(OnBirdMove != null) OnBirdMove();
	}

	public delegate void LaunchScene();
	/// <summary>
	/// The event is named OnLaunchFirstScene while its delegate and Call method use LaunchScene;
	/// subscribers add handlers under the event name.
	/// </summary>
	public static event LaunchScene OnLaunchFirstScene;
	public static void CallLaunchScene()
	{
		if(OnLaunchFirstScene != null) OnLaunchFirstScene();
	}

	public delegate void UpdateSaveSlotDisplay();
	public static event UpdateSaveSlotDisplay OnUpdateSaveSlotDisplay;
	public static void CallUpdateSaveSlotDisplay()
	{
		if(OnUpdateSaveSlotDisplay != null) OnUpdateSaveSlotDisplay();
	}

	/// <summary>
	/// The save id and the new state arrive together, so a handler can tell which slot changed.
	/// </summary>
	public delegate void LoadSystemState(int saveId, LoadSystem.State newState);
	public static event LoadSystemState OnLoadSystemState;
	public static void CallLoadSystemState(int saveId, LoadSystem.State newState)
	{
		if(OnLoadSystemState != null) OnLoadSystemState(saveId, newState);
	}

	public delegate void CinematicsLookAt(Vector3 position, bool lookAtCamera, bool lookForward);
	public static event CinematicsLookAt OnCinematicsLookAt;
	public static void CallCinematicsLookAt(Vector3 position, bool lookAtCamera, bool lookForward)
	{
		if(OnCinematicsLookAt != null) OnCinematicsLookAt(position, lookAtCamera, lookForward);
	}

	public delegate void DyeCoughing(bool minosInfectionEnding);
	public static event DyeCoughing OnDyeCoughing;
	public static void CallDyeCoughing(bool minosInfectionEnding)
	{
		if(OnDyeCoughing != null) OnDyeCoughing(minosInfectionEnding);
	}

	public delegate void InsideSpore(bool isInsideSpore);
	public static event InsideSpore OnInsideSpore;
	public static void CallInsideSpore(bool isInsideSpore)
	{
		if(OnInsideSpore != null) OnInsideSpore(isInsideSpore);
	}

	public delegate void ResetMenu();
	public static event ResetMenu OnResetMenu;
	public static void CallResetMenu()
	{
		if(OnResetMenu != null) OnResetMenu();
	}

	public delegate void SporeGeneration(bool visible);
	public static event SporeGeneration OnSporeGeneration;
	public static void CallSporeGeneration(bool visible)
	{
		if(OnSporeGeneration != null) OnSporeGeneration(visible);
	}

	public delegate void FilesLoaded();
	public static event FilesLoaded OnFilesLoaded;
	public static void CallFilesLoaded()
	{
		if(OnFilesLoaded != null) OnFilesLoaded();
	}

	/// <summary>
	/// The hub does no range check on percent; any clamping is left to the handlers.
	/// </summary>
	public delegate void SetVolume(AudioParams.VolumeType volumeType, float percent);
	public static event SetVolume OnSetVolume;
	public static void CallSetVolume(AudioParams.VolumeType volumeType, float percent)
	{
		if(OnSetVolume != null) OnSetVolume(volumeType, percent);
	}

	public delegate AudioPty PlayAudio(string audioFileName, Vector3 position);
	public static event PlayAudio OnPlayAudio;
	/// <summary>
	/// Returns the AudioPty built by the handler; with several handlers only the last one's result
	/// comes back.
	/// </summary>
	public static AudioPty CallPlayAudio(string audioFileName, Vector3 position)
	{
		if(OnPlayAudio != null) return OnPlayAudio(audioFileName, position);
		// With no handler the result is null; StartLift calls FadeIn on such a result, so that
		// path needs an audio handler subscribed first.
		return null;
	}

	public delegate AudioPty PlayAudioVolume(string audioFileName, Vector3 position, float volume);
	public static event PlayAudioVolume OnPlayAudioVolume;
	/// <summary>
	/// Same as CallPlayAudio with an explicit volume, including the null result when nobody is
	/// subscribed.
	/// </summary>
	public static AudioPty CallPlayAudioVolume(string audioFileName, Vector3 position, float volume)
	{
		if(OnPlayAudioVolume != null) return OnPlayAudioVolume(audioFileName, position, volume);
		return null;
	}

	/// <summary>
	/// LaunchSubtitle, StopAudio and AudioEnd, like PlayAudio, identify the sound by its audio file
	/// name string; StopSubtitle takes none.
	/// </summary>
	public delegate void LaunchSubtitle(string audioFileName);
	public static event LaunchSubtitle OnLaunchSubtitle;
	public static void CallLaunchSubtitle(string audioFileName)
	{
		if(OnLaunchSubtitle != null) OnLaunchSubtitle(audioFileName);
	}

	public delegate void StopSubtitle();
	public static event StopSubtitle OnStopSubtitle;
	public static void CallStopSubtitle()
	{
		if(OnStopSubtitle != null) OnStopSubtitle();
	}

	public delegate void StopAudio(string audioFileName);
	public static event StopAudio OnStopAudio;
	public static void CallStopAudio(string audioFileName)
	{
		if(OnStopAudio != null) OnStopAudio(audioFileName);
	}

	public delegate void AudioEnd(string audioFileName);
	public static event AudioEnd OnAudioEnd;
	public static void CallAudioEnd(string audioFileName)
	{
		if(OnAudioEnd != null) OnAudioEnd(audioFileName);
	}
}
