using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

// A kind of pooled object: its instances, switched off while free, and the scene that asked for each.
[System.Serializable]
public class PoolElmt
{
	public enum Name { FOG, SPLASH, FLOOR_IMPACT, MINOS, RIVER_CRATE, CRATE_DEBRIS }

	public Name name;
	public GameObject prefab;
	public int count; // made at start
	public float lifeTime; // > 0: switched off after that time (for what no caller switches off)

	private List<GameObject> objs = new List<GameObject>();
	private List<Scene> scenes = new List<Scene>();
	private List<float> startTimes = new List<float>();

	public void Init()
	{
		for (int i = 0; i < count; i++)
		{
			Add(Pool.script.transform);
		}
	}

	public GameObject Generate(Transform parent, Vector3 position, Quaternion rotation, Scene scene)
	{
		int i = objs.FindIndex(o => !o.activeSelf);
		if (i < 0)
		{
			i = objs.Count;
			Add(parent);
		}

		GameObject obj = objs[i];
		// back to the prefab's pose (debris pieces were moved by physics)
		for (int c = 0; c < obj.transform.childCount; c++)
		{
			obj.transform.GetChild(c).localPosition = prefab.transform.GetChild(c).localPosition;
			obj.transform.GetChild(c).localRotation = prefab.transform.GetChild(c).localRotation;
		}
		obj.transform.position = position;
		obj.transform.rotation = rotation;
		scenes[i] = scene;
		startTimes[i] = Time.time;
		obj.SetActive(true);
		return obj;
	}

	public void Tick()
	{
		if (lifeTime <= 0) return;

		for (int i = 0; i < objs.Count; i++)
		{
			if (objs[i].activeSelf && Time.time - startTimes[i] >= lifeTime)
			{
				objs[i].SetActive(false);
			}
		}
	}

	public void SceneUnloaded(Scene scene)
	{
		for (int i = 0; i < objs.Count; i++)
		{
			if (objs[i].activeSelf && scenes[i] == scene)
			{
				objs[i].SetActive(false);
			}
		}
	}

	private void Add(Transform parent)
	{
		GameObject obj = Object.Instantiate(prefab, parent);
		obj.SetActive(false);
		objs.Add(obj);
		scenes.Add(new Scene());
		startTimes.Add(0f);
	}
}
