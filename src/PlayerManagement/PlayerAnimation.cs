/*
 * Drives first-person hand animation, camera effects and the death and respawn sequences from the
 * PlayerRigidbodyMove state on the same object. FixedUpdate samples the rigidbody velocity. It
 * pushes Animator bools when the movement state changes, detects landings to run a camera bounce,
 * and updates chromatic aberration and shake. Update handles head bob. Game events trigger the
 * respawn reset, the dying coroutines and cinematic cleanup. The *Mem fields, resetTimer and
 * justRespawned carry state between fixed steps, so FixedUpdate records the current values only
 * after every comparison.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.PostProcessing;

public class PlayerAnimation : MonoBehaviour
{
	public Animator handAnim;
	public GameObject handGrapnel1;
	public GameObject handGrapnel2;
	public GameObject handGrapnel3;

	private PlayerRigidbodyMove.State stateMem;

	public float armBalanceSpeedThreshold;
	/// <summary>
	/// Squared thresholds are compared against sqrMagnitude, so no square root is needed each step.
	/// </summary>
	private float armBalanceSpeedThreshold_2;

	private int nbOfGrapnelLeft;

	//Camera shake
	[Header("Camera Shake")]
	public float shakeSpeedThresholdMin = 30f;
	private float shakeSpeedThresholdMin_2;
	public float shakeSpeedThresholdMax = 60f;
	private float shakeSpeedThresholdMax_2;

	//Player speed thresholds
	private float playerSpeed_2;

	[Header("Camera Speed")]
	public PostProcessingBehaviour postProscessBehavior;
	private bool armBalanceTrigger;
	private float armBalanceTimer;

	//Falling anim
	[Header("Falling Animation")]
	public AnimationCurve fallingAnim;

	public float fallingAnimSpeedMin = 10f;
	/// <summary>
	/// a and b map speed linearly to a 0-1 percent for the falling bounce. With the defaults 10 and
	/// 40, a = 1/30 and b = -1/3, so a landing at 25 gives 0.5. Mathf.Lerp clamps the percent, so
	/// speeds above the maximum use the maximum factor and period.
	/// </summary>
	private float a;
	private float b;
	public float fallingAnimFactorMin = 1f;
	public float fallingAnimPeriodMin = 0.7f;

	public float fallingAnimSpeedMax = 40f;
	public float fallingAnimFactorMax = 2f;
	public float fallingAnimPeriodMax = 1.5f;

	private Vector3 velocity;
	private Vector3 velocityMem;
	private float speed;


	private bool inCollisionMem;


	//Dying anim
	[Header("Dying Animation")]
	public AnimationCurve dyingAnimY;
	public AnimationCurve dyingAnimX;

	/// <summary>
	/// Target chromatic aberration intensity that ApplySpeedEffect eases toward.
	/// </summary>
	private float goal;

	//Hook anim
	[Header("Hook Animation")]
	public GameObject springHookObj;

	/// <summary>
	/// While positive, FixedUpdate holds the Animator in its Reset pose instead of updating it.
	/// </summary>
	private float resetTimer;

	private bool dialogTrigger;

	//Head bobing

	[Header("Head Bob")]
	public AnimationCurve headBobX;

	public float headBobXamp = 1f;

	public float headBobYamp = 1f;

	private float headBobTimer;

	private float headBobFact;
	private Vector3 headBobOffset;

	/// <summary>
	/// Forces the state-change block to run on the next fixed step even if the movement state did
	/// not change.
	/// </summary>
	private bool justRespawned;

	/// <summary>
	/// Roll and pitch targets used by GetUpInfected. DyingAnim declares locals with the same
	/// values.
	/// </summary>
	private Quaternion lookDownOffset = Quaternion.Euler(30f, 0f, 0f);
	private Quaternion onFloorOffset = Quaternion.Euler(0f, 0f, 90f);

	void Start()
    {
		// The squares and the falling coefficients are computed once here. Editing the public
		// thresholds after Start has no effect.
		armBalanceSpeedThreshold_2 = Mathf.Pow(armBalanceSpeedThreshold, 2f);
		shakeSpeedThresholdMin_2 = Mathf.Pow(shakeSpeedThresholdMin, 2f);
		shakeSpeedThresholdMax_2 = Mathf.Pow(shakeSpeedThresholdMax, 2f);

		a = 1f / (fallingAnimSpeedMax - fallingAnimSpeedMin);
		b = -fallingAnimSpeedMin * a;

		justRespawned = true;
    }

	private void OnEnable()
	{
		GameEventManager.OnRespawning += Respawning;
		GameEventManager.OnDyeCoughing += DyeCoughing;
		GameEventManager.OnCinematicPlay += CinematicsPlay;
	}

	private void OnDisable()
	{
		GameEventManager.OnRespawning -= Respawning;
		GameEventManager.OnDyeCoughing -= DyeCoughing;
		GameEventManager.OnCinematicPlay -= CinematicsPlay;
	}

	private void Respawning(Vector3 newPos)
	{
		ResetParams();
	}

	private void ResetParams()
    {
		// Holds the reset pose for 0.3 s, then lets normal animation resume with the state-change
		// block re-run.
		resetTimer = 0.3f;
		MainCameraSystem.script.SetOffset(Vector3.zero);
		MainCameraSystem.script.SetRotOffset(Quaternion.identity);
		GetComponent<PlayerRigidbodyMove>().enabled = true;
		handAnim.gameObject.SetActive(true);
		justRespawned = true;
	}

	void FixedUpdate()
    {
		velocityMem = velocity;
		velocity = GetComponent<Rigidbody>().velocity;
		playerSpeed_2 = velocity.sqrMagnitude;
		speed = velocity.magnitude;

		// The hands are hidden while riding. This also stops the else-if branch below from
		// updating the Animator.
		handAnim.gameObject.SetActive(GetComponent<PlayerRigidbodyMove>().GetState() != PlayerRigidbodyMove.State.RIDE);

		if (resetTimer > 0f)
        {
			resetTimer -= Time.fixedDeltaTime;

			// Clears every bool and trigger parameter, then sets Reset, on each fixed step of the
			// reset window.
			foreach (var param in handAnim.parameters)
            {
				if(param.type == AnimatorControllerParameterType.Trigger || param.type == AnimatorControllerParameterType.Bool)
                {
					handAnim.SetBool(param.name, false);
				}
            }

			handAnim.SetBool("Reset", true);
		}
		else if (handAnim.gameObject.activeInHierarchy)
        {


			// Runs only on a state change or right after respawn. Shoot is set only when entering
			// an attach state from a non-attach state. In Air End is set when the previous state
			// was IN_AIR.
			if (justRespawned || stateMem != GetComponent<PlayerRigidbodyMove>().GetState())
			{
				// Re-arms the arm balance so it can fire once per state.
				armBalanceTrigger = true;
				if (!IsShootAnim(stateMem) && IsShootAnim(GetComponent<PlayerRigidbodyMove>().GetState()))
				{
					handAnim.SetBool("Shoot", true);
				}

				handAnim.SetBool("Attached", GetComponent<PlayerRigidbodyMove>().GetState() == PlayerRigidbodyMove.State.ATTACHED);
				handAnim.SetBool("AttachedGrabbed", GetComponent<PlayerRigidbodyMove>().GetState() == PlayerRigidbodyMove.State.ATTACHED_GRABBED);
				handAnim.SetBool("In Air End", stateMem == PlayerRigidbodyMove.State.IN_AIR);

				handAnim.SetBool("Reloading", GetComponent<PlayerRigidbodyMove>().IsReloading());
				handAnim.SetBool("OnFloor", GetComponent<PlayerRigidbodyMove>().GetState() == PlayerRigidbodyMove.State.ON_FLOOR);
				handAnim.SetBool("Hover", GetComponent<PlayerRigidbodyMove>().GetState() == PlayerRigidbodyMove.State.HOVER);
				handAnim.SetBool("In Air Start", GetComponent<PlayerRigidbodyMove>().GetState() == PlayerRigidbodyMove.State.IN_AIR);

				springHookObj.SetActive(GetComponent<PlayerRigidbodyMove>().GetState() == PlayerRigidbodyMove.State.ATTACHED_GRABBED);
			}

			handAnim.SetFloat("Speed", speed);

			//Player touch floor (falling animation)
			if (!inCollisionMem && GetComponent<PlayerRigidbodyMove>().InCollision())
			{
				StartCoroutine(FallingAnim(velocityMem.y));
				GetComponent<PlayerSounds>().FloorFalling(velocityMem.y);

				if(velocityMem.y < -25f)
                {
					Pool.script.Generate(PoolElmt.Name.FLOOR_IMPACT, transform.position, Quaternion.LookRotation(Vector3.up), gameObject.scene);
				}
			}

			// The player must stay in the air above the speed threshold for 0.5 s in a row. Any
			// break resets the timer.
			if (armBalanceTrigger && DoArmBalance() && GetComponent<PlayerRigidbodyMove>().GetState() == PlayerRigidbodyMove.State.IN_AIR)
			{
				armBalanceTimer += Time.fixedDeltaTime;
				if (armBalanceTimer >= 0.5f)
				{
					handAnim.SetBool("Arm Balance Start", true);
					armBalanceTrigger = false;
					armBalanceTimer = 0f;
				}
			}
			else
			{
				armBalanceTimer = 0f;
			}

			handAnim.SetBool("IsRunning", GetComponent<PlayerRigidbodyMove>().IsRunning());

			//Hand grapnels
			nbOfGrapnelLeft = GetComponent<PlayerHandler>().GetCapacities().nbGrapnelToBeUsed - GetComponent<PlayerRigidbodyMove>().GetNbOfGrapnelUsed();

			handGrapnel1.SetActive(nbOfGrapnelLeft >= 1);
			handGrapnel2.SetActive(nbOfGrapnelLeft >= 2);
			handGrapnel3.SetActive(nbOfGrapnelLeft >= 3);

		}



		// These run even during the reset window or while the hands are hidden.
		ApplySpeedEffect(GetComponent<PlayerRigidbodyMove>().GetState() == PlayerRigidbodyMove.State.ATTACHED);
		// The shake amount is a 0-1 ramp on squared speed. With the defaults 30 and 60, a speed of
		// 45 gives (2025 - 900) / (3600 - 900) ≈ 0.42.
		GetComponent<PlayerRigidbodyMove>().SetShakeEffect(Mathf.Clamp01((playerSpeed_2 - shakeSpeedThresholdMin_2) / (shakeSpeedThresholdMax_2 - shakeSpeedThresholdMin_2)));


		// These are recorded last so the comparisons above saw the previous step's values.
		stateMem = GetComponent<PlayerRigidbodyMove>().GetState();
		inCollisionMem = GetComponent<PlayerRigidbodyMove>().InCollision();
		justRespawned = false;
	}

    private void Update()
    {
		float fact = 0f;

		if(GetComponent<PlayerRigidbodyMove>().IsWalking())
        {
			fact = 1f;
        }

		if(GetComponent<PlayerRigidbodyMove>().IsRunning())
        {
			fact = 1.4f;
        }

		// Eases the bob weight toward 1 while walking or running and toward 0 otherwise. Running
		// advances the cycle 1.4 times faster.
		headBobFact = Mathf.Lerp(headBobFact, fact > 0f ? 1 : 0, Time.deltaTime * 10f);

		if(headBobFact > 0f)
        {
			// The bob cycle wraps so it stays in the 0-1 range.
			headBobTimer = (headBobTimer + Time.deltaTime * fact) % 1f;

			// The horizontal offset follows the curve's sign. The vertical offset uses its
			// absolute value, so it never goes below the resting height.
			MainCameraSystem.script.SetHeadBobOffset((Camera.main.transform.right * headBobX.Evaluate(headBobTimer) * headBobXamp + Camera.main.transform.up * Mathf.Abs(headBobX.Evaluate(headBobTimer) * headBobYamp)) * headBobFact);
		}
	}

	private bool DoArmBalance()
    {
		return playerSpeed_2 > armBalanceSpeedThreshold_2;
	}

	private bool IsShootAnim(PlayerRigidbodyMove.State state)
    {
		return (state == PlayerRigidbodyMove.State.ABOUT_TO_ATTACH || state == PlayerRigidbodyMove.State.ATTACHED);
	}

	private void CinematicsPlay(string name)
    {
		ApplySpeedEffect(false);
		// The settings are copied, edited and assigned back so the profile takes the change.
		ChromaticAberrationModel.Settings settings = postProscessBehavior.profile.chromaticAberration.settings;
		settings.intensity = 0f;
		postProscessBehavior.profile.chromaticAberration.settings = settings;
	}

	private void ApplySpeedEffect(bool isAttached)
    {
		ChromaticAberrationModel.Settings settings = postProscessBehavior.profile.chromaticAberration.settings;
		

		if (isAttached)
		{
			goal = 4f;
		}
		else
		{
			goal = 0f;
		}


		// The intensity rises at rate 5 and falls at rate 20, so the effect fades out faster than
		// it builds.
		if (goal > settings.intensity)
		{
			settings.intensity = Mathf.Lerp(settings.intensity, goal, Time.fixedDeltaTime * 5f);
		}
		else
		{
			settings.intensity = Mathf.Lerp(settings.intensity, goal, Time.fixedDeltaTime * 20f);
		}

		postProscessBehavior.profile.chromaticAberration.settings = settings;

		
		
	}


	/// <summary>
	/// When the infection ending is signalled, this only turns on the eye blood effect and plays
	/// the dialog track the first time, then returns. Only the other case starts DyingAnim here.
	/// </summary>
	private void DyeCoughing(bool minosInfectionEnding)
    {
		if (minosInfectionEnding)
		{
			GameEventManager.CallSetEyeBlood(true);
			if(!dialogTrigger)
            {
				DialogTrigger.PlayDialogTrack("ID_26_01", true, true);
			}
			dialogTrigger = true;
            return;
        }
		
		
		
		StartCoroutine(DyingAnim(minosInfectionEnding));
	}

	/// <summary>
	/// Runs only for landings faster than fallingAnimSpeedMin. t advances by deltaTime/period, so
	/// the bounce lasts about the chosen period. The hand camera moves half as far as the main
	/// camera offset, and both return to zero afterwards.
	/// </summary>
	private IEnumerator FallingAnim(float ySpeed)
    {
		if (MainCameraSystem.script != null)
		{
			if(ySpeed < -fallingAnimSpeedMin)
            {
				float percent = a * Mathf.Abs(ySpeed) + b;
				float factor =	Mathf.Lerp(fallingAnimFactorMin, fallingAnimFactorMax, percent);
				float perdiod = Mathf.Lerp(fallingAnimPeriodMin, fallingAnimPeriodMax, percent);

				for (float t = Time.deltaTime / perdiod; t < 1f; t += Time.deltaTime / perdiod)
				{
					MainCameraSystem.script.GetHandCamTransform().localPosition = Vector3.up * fallingAnim.Evaluate(t) * factor * 0.5f;

					MainCameraSystem.script.SetOffset(Vector3.up * fallingAnim.Evaluate(t) * factor);

					yield return null;
				}
				MainCameraSystem.script.GetHandCamTransform().localPosition = Vector3.zero;

				MainCameraSystem.script.SetOffset(Vector3.zero);
			}
		}
	}

	/// <summary>
	/// Over 3 s, this stops horizontal motion and disables movement and the hands. The camera then
	/// slides sideways and down, rolls toward 90° and pitches toward 30°, while the blur follows t.
	/// In the infected case it fades out at t ≥ 0.9, runs the timed fades, then starts
	/// GetUpInfected and changes the ingame state. Otherwise it respawns the player.
	/// </summary>
	private IEnumerator DyingAnim(bool minosInfectionEnding)
    {
		if(MainCameraSystem.script != null)
        {
			float perdiod = 3f;
			Vector3 side = -MainCameraSystem.script.transform.right;
			Quaternion lookDownOffset = Quaternion.Euler(30f, 0f, 0f);
			Quaternion onFloorOffset = Quaternion.Euler(0f, 0f, 90f);

			GetComponent<Rigidbody>().velocity = new Vector3(0f, GetComponent<Rigidbody>().velocity.y, 0f);
			GetComponent<PlayerRigidbodyMove>().enabled = false;
			handAnim.gameObject.SetActive(false);
			bool fadeTrigger = false;

			for (float t = Time.deltaTime / perdiod; t < 1f; t += Time.deltaTime / perdiod)
            {
				float valueX = dyingAnimX.Evaluate(t);
				float valueY = dyingAnimY.Evaluate(t);
				MainCameraSystem.script.SetOffset(side * valueX * 1f + Vector3.up * valueY * 2.3f);
				// Roll is weighted by |valueX| and pitch by |valueY| × 2, clamped to 1.
				MainCameraSystem.script.SetRotOffset(	Quaternion.Lerp(Quaternion.identity, onFloorOffset, Mathf.Abs(valueX)) * 
														Quaternion.Lerp(Quaternion.identity, lookDownOffset, Mathf.Clamp01(Mathf.Abs(valueY * 2f))));
				GameEventManager.CallSetBlur(true, t);

				if (minosInfectionEnding && !fadeTrigger && t >= 0.9f)
                {
					GameEventManager.CallLaunchCinematicsFade(true, null, 2f);
					fadeTrigger = true;
				}

				yield return null;
            }


			if (minosInfectionEnding)
			{

				yield return new WaitForSeconds(3f);

				GameEventManager.CallLaunchCinematicsFade(false, null, 1f);

				yield return new WaitForSeconds(1f);
				GameEventManager.CallLaunchCinematicsFade(true, null, 1f);

				yield return new WaitForSeconds(2f);

				StartCoroutine(GetUpInfected(side));
				IngameStateManager.script.SetState(IngameState.State.HEART_INSIDE_INFECTED, true);
			}
            else
			{
				GetComponent<PlayerHandler>().Respawn(true);
			}
		}
	}
	
	/// <summary>
	/// Plays the dying curves backward from t = 1 to 0 over 8 s, then clears the blur. ResetParams
	/// then re-enables movement and the hands.
	/// </summary>
	private IEnumerator GetUpInfected(Vector3 side)
    {
		if (MainCameraSystem.script != null)
		{
			float perdiod = 8f;

			GameEventManager.CallLaunchCinematicsFade(false, null, 0.2f);
			for (float t = 1f; t >= 0f; t -= Time.deltaTime / perdiod)
			{
				float valueX = dyingAnimX.Evaluate(t);
				float valueY = dyingAnimY.Evaluate(t);
				MainCameraSystem.script.SetOffset(side * valueX * 1f + Vector3.up * valueY * 2.3f);
				MainCameraSystem.script.SetRotOffset(	Quaternion.Lerp(Quaternion.identity, onFloorOffset, Mathf.Abs(valueX)) *
														Quaternion.Lerp(Quaternion.identity, lookDownOffset, Mathf.Clamp01(Mathf.Abs(valueY * 2f))));
				GameEventManager.CallSetBlur(true, t);

				yield return null;
			}
			GameEventManager.CallSetBlur(false, 0f);

			ResetParams();
		}
	}
}
