/*
 * Draws the grappling rope and grapnel between the player's hand and an attach target, driven by
 * GameEventManager attach, detach and attach-grabbed events. Attach starts the PROJECTED state,
 * where the grapnel travels from its start point to the target. On arrival it raises the is-attach
 * event and switches to STRAIGHTENED, where the rope's wobble fades out. AttachedGrabbed goes
 * straight to a taut rope drawn from a different hand origin, and Detach hides both objects. Every
 * visible frame, DisplayRope stretches the rope mesh from the hand to just behind the grapnel and
 * feeds the wobble shader.
 */
using UnityEngine;


public class Rope : MonoBehaviour
{
	public GameObject ropeObj;
	public Renderer ropeRenderer;
	public GameObject ropeGrapnel;
	private Transform handGrapnelOrigin;
	private PlayerRigidbodyMove playerMove;
	private Transform attachGoal;

	private State state;

	private float attachedPercent;
	private Vector3 initPos;
	private float dist;
	private float relaxedPercent;

	private Vector3 attachDir;
	private Vector3 ropeEndPos;



	private enum State
	{
		HIDDEN,
		PROJECTED,
		STRAIGHTENED,
		ATTACHED_GRABBED
	}

    // Use this for initialization
    void Start () {
		// The rope starts hidden until an attach event arrives.
		Detach();
	}

	private void OnEnable()
	{
		// Handlers are added here and removed in OnDisable, so a disabled rope ignores the events.
		GameEventManager.OnAttach += Attach;
		GameEventManager.OnDetach += Detach;
		GameEventManager.OnAttachGrabbed += AttachedGrabbed;
	}

	private void OnDisable()
	{
		GameEventManager.OnAttach -= Attach;
		GameEventManager.OnDetach -= Detach;
		GameEventManager.OnAttachGrabbed -= AttachedGrabbed;
	}

	// Update is called once per frame
	void Update () {
		switch(state)
		{
			case State.HIDDEN:
				break;

			case State.PROJECTED:

				if (attachedPercent < 1f)
                {
					// The fill rate per second is max(200/dist, 10). A 10-unit shot fills at 20
					// per second and arrives in 0.05 s. Any shot of 20 units or more fills at 10
					// per second and takes 0.1 s.
					attachedPercent += Time.deltaTime * Mathf.Max(200f / dist, 10f);
					attachedPercent = Mathf.Clamp01(attachedPercent);

					// This block runs on the single frame of arrival, because the state then
					// changes, so the is-attach event is raised once per shot.
					if(attachedPercent >= 1f)
                    {
						relaxedPercent = 1f;
						GameEventManager.CallIsAttach();
						SetState(State.STRAIGHTENED);
                    }
				}
				
				relaxedPercent = 1f;
				// The grapnel lerps along the straight line from the hand position captured at
				// shot time to the target's current position.
				ropeEndPos = Vector3.Lerp(initPos, attachGoal.position, attachedPercent);

				ropeGrapnel.transform.position = ropeEndPos;
				ropeGrapnel.transform.rotation = Quaternion.LookRotation(attachDir);

				// The rope ends 0.12 units behind the grapnel along its facing, so it meets the
				// grapnel's back rather than its tip.
				DisplayRope(handGrapnelOrigin.position, ropeEndPos - ropeGrapnel.transform.forward * 0.12f, relaxedPercent);



				break;

			case State.STRAIGHTENED:
				// The wobble decays from 1 to 0 over 0.1 s after arrival. The clamp keeps it at 0
				// afterwards.
				relaxedPercent -= Time.deltaTime / 0.1f;
				relaxedPercent = Mathf.Clamp01(relaxedPercent);
				ropeEndPos = attachGoal.position;
                ropeGrapnel.transform.position = ropeEndPos;
                ropeGrapnel.transform.rotation = Quaternion.LookRotation(attachDir); ;

                DisplayRope(handGrapnelOrigin.position, ropeEndPos - ropeGrapnel.transform.forward * 0.12f, relaxedPercent);


				break;


			case State.ATTACHED_GRABBED:
				// A grabbed attachment is always drawn fully taut.
				relaxedPercent = 0f;
				ropeEndPos = attachGoal.position;
				ropeGrapnel.transform.position = ropeEndPos;
				ropeGrapnel.transform.rotation = Quaternion.LookRotation(attachDir); ;

				DisplayRope(handGrapnelOrigin.position, ropeEndPos - ropeGrapnel.transform.forward * 0.12f, relaxedPercent);

				break;
		}
	}


	/// <summary>
	/// attachGoal must be non-null, because Update reads its position every frame. attachDir is
	/// fixed at shot time and keeps the grapnel's orientation for the whole attachment, even if the
	/// target moves.
	/// </summary>
	public void Attach(PlayerRigidbodyMove playerMove, Transform attachGoal)
	{
		this.playerMove = playerMove;
		this.attachGoal = attachGoal;
		SetState(State.PROJECTED);
		this.SetActive(true);

		handGrapnelOrigin = playerMove.GetGrappelGraphics();
		initPos = playerMove.GetGrappelGraphicsdPos();
		attachedPercent = 0f;

		attachDir = attachGoal.position - initPos;
		dist = attachDir.magnitude;
	}

	public void Detach()
    {
		SetState(State.HIDDEN);
		SetActive(false);
	}

	/// <summary>
	/// Unlike Attach, this does not recompute attachDir, so the grapnel keeps the direction from
	/// the previous Attach.
	/// </summary>
	public void AttachedGrabbed(PlayerRigidbodyMove playerMove, Transform attachGoal)
	{
		this.playerMove = playerMove;
		this.attachGoal = attachGoal;
		SetState(State.ATTACHED_GRABBED);
		this.SetActive(true);

		handGrapnelOrigin = playerMove.GetGrappelGrabbed();

	}




	private void SetState(State newState)
    {
		state = newState;
	}

	private void SetActive(bool active)
    {
		ropeObj.SetActive(active);
		ropeGrapnel.SetActive(active);
    }

	/// <summary>
	/// Builds two directions perpendicular to the rope (crossing it with world forward) and hands
	/// them to the shader as wobble axes. The wobble strength is 4 × relaxedPercent, so it ranges
	/// from 0 to 4. The mesh is anchored at the end point, faces back toward the start, and its
	/// local z is scaled to the start-to-end distance.
	/// </summary>
	private void DisplayRope(Vector3 start, Vector3 end, float relaxedPercent)
    {
		Vector3 dir = end - start;
		float dist = dir.magnitude;

		Vector3 fwd = dir.normalized;
		Vector3 up = Vector3.Cross(fwd, Vector3.forward).normalized;
		Vector3 right = Vector3.Cross(fwd, up).normalized;

		Vector3.OrthoNormalize(ref fwd, ref up, ref right);

		ropeRenderer.material.SetVector("RopeEffectDirA", new Vector4(up.x, up.y, up.z, 0f));
		ropeRenderer.material.SetVector("RopeEffectDirB", new Vector4(right.x, right.y, right.z, 0f));

		ropeRenderer.material.SetFloat("RopeEffectAmount", 4f * relaxedPercent);

		ropeObj.transform.position = end;
		ropeObj.transform.rotation = Quaternion.LookRotation(-dir);
		ropeObj.transform.localScale = new Vector3(1.1f, 1.1f, dist);
	}
}
