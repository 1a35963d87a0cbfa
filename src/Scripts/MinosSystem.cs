/*
 * Spawns qty pooled prefabs at this position and gives each one's MinosAI the centre, radius R and
 * speed. In debug builds with updateParams set, it pushes these values again every frame so
 * inspector changes apply live; the gizmo shows R.
 */
using UnityEngine;

public class MinosSystem : MonoBehaviour
{
	public PoolElmt.Name prefabName;

	public int qty = 10;
	public float R = 3f;
	public float speed = 20f;

	public bool updateParams;

	private GameObject[] minosObjs;

	// Use this for initialization
	void Start()
	{
		minosObjs = new GameObject[qty];
		// Without a Pool the array stays full of nulls, which the null check in Update tolerates.
		if (Pool.script != null)
		{
			for (int i = 0; i < qty; i++)
			{
				minosObjs[i] = Pool.script.Generate(prefabName, transform.position, Quaternion.identity, gameObject.scene);
	    	    minosObjs[i].GetComponent<MinosAI>().Init(transform.position, R, speed);
			}
		}
	}

	void Update()
	{
		if (Debug.isDebugBuild)
		{
			if(this.updateParams)
			{
				for (int i = 0; i < qty; i++)
				{
					if (minosObjs[i] != null) minosObjs[i].GetComponent<MinosAI>().Init(transform.position, R, speed);
				}
			}
		}
	}

	void OnDrawGizmos()
	{
		Gizmos.color = new Color(1f, 0f, 0f, 0.5f);
		Gizmos.DrawSphere(transform.position, this.R);
	}
}
