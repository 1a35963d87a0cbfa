/*
 * Scene-wide entry point to a set of PoolElmt entries. Awake publishes the instance and
 * initializes each entry. Generate forwards to the entry with a matching name, and every frame
 * tick and scene unload is passed on to each entry.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Pool : MonoBehaviour
{
    public static Pool script;
    public PoolElmt[] poolList;

    private void Awake()
    {
        script = this;
        foreach(PoolElmt elmt in poolList)
        {
            elmt.Init();
        }
    }

    void OnEnable()
    {
        SceneManager.sceneUnloaded += SceneUnloaded;
    }
    void OnDisable()
    {
        SceneManager.sceneUnloaded -= SceneUnloaded;
    }

    public GameObject Generate(PoolElmt.Name name, Vector3 position, Quaternion rotation, Scene scene)
    {
        for (int i = 0; i < poolList.Length; i++)
        {
            if (poolList[i] != null && poolList[i].name == name)
            {
                // The first entry with a matching name wins, and null is returned when none
                // matches. This object's transform is passed along with the position, rotation and
                // target scene.
                return poolList[i].Generate(transform, position, rotation, scene);
            }
        }
        return null;
    }

    void Update()
    {
        for (int i = 0; i < poolList.Length; i++)
        {
            poolList[i].Tick();
        }
    }

    void SceneUnloaded(Scene scene)
    {
        foreach (PoolElmt elmt in poolList)
        {
            elmt.SceneUnloaded(scene);
        }
    }
}
