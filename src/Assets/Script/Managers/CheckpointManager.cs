/*
 * Fades its image from opaque to transparent over PERIOD (1.5 s) and then deactivates itself;
 * OnEnable resets the timer, so each reactivation replays the fade.
 */
using UnityEngine;

public class UI_checkpoint : MonoBehaviour {

    private float timer;
    private const float PERIOD = 1.5f;


    void Start () {
        Init();
	}

    void OnEnable() {
        Init();
    }

    void Init() {
        timer = PERIOD;
    }

    void Update () {
        GetComponent<UnityEngine.UI.Image>().color = new Color(1, 1, 1, Mathf.Clamp01(timer / PERIOD));
        if (timer <= 0) {
            gameObject.SetActive(false);
        }
        timer -= Time.deltaTime;
    }
}
