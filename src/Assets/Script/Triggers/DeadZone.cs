/*
 * A kill volume that respawns the player through PlayerHandler while the player is inside it; a
 * latch lets it fire once per entry, and checkOnFloor makes it wait until the player touches the
 * floor.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Cinemachine;

public class DeadZone : MonoBehaviour {

    /// <summary>
    /// When true, a player still in the air passes through without dying until floor control is
    /// reported.
    /// </summary>
    public bool checkOnFloor = false; 
    private bool trigger = false;


	// Use this for initialization
	void Start () {
		
	}
	
    void OnTriggerStay(Collider other)
    {
        if (!trigger && other.transform.GetComponent<PlayerHandler>() != null)
        {
            // Returns before the latch is set, so the zone keeps testing on later frames and fires
            // once the player lands.
            if (checkOnFloor && !other.transform.GetComponent<PlayerRigidbodyMove>().HasFloorControl(false))
                return;

            other.transform.GetComponent<PlayerHandler>().Respawn(true);
            trigger = true;
        }
    }

	void OnTriggerExit(Collider other)
	{
        trigger = false;
	}

    void OnDrawGizmos()
    {
        Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.localScale);

        Gizmos.color = new Color(1, 0, 0, 0.5f);
        Gizmos.DrawCube(Vector3.zero, GetComponent<BoxCollider>().size);
    }

}
