/*
 * Estimates this object's speed from how far it moved since the previous frame. The speed
 * particles are shown only while that speed exceeds speedTrigger. In both branches the particles
 * are placed 5 units ahead along the movement direction.
 */
using UnityEngine;

public class CameraSpeedEffect : MonoBehaviour {

	public ParticleSystem speedParticles;
	public float speedTrigger = 20f;

	private Vector3 posMem;

	private Vector3 dir;
	private float speed;

	// Use this for initialization
	void Start () {
			
	}
	
	// Update is called once per frame
	void Update () {
		// posMem starts at the zero vector, so the first frame measures movement from the world
		// origin.
		dir = this.transform.position - posMem;
		
		// When deltaTime is zero, as while paused, the previous speed is kept, which avoids
		// dividing by zero.
		if (Time.deltaTime > 0f)
        {
			speed = dir.magnitude / Time.deltaTime;
		}

		
		if(speed > speedTrigger)
        {
			speedParticles.transform.position = this.transform.position + dir.normalized * 5f;
			speedParticles.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
			speedParticles.gameObject.SetActive(true);
		}
        else
        {
			speedParticles.transform.position = this.transform.position + dir.normalized * 5f;
			speedParticles.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
			speedParticles.gameObject.SetActive(false);
		}
		
		

		posMem = this.transform.position;
	}
}
