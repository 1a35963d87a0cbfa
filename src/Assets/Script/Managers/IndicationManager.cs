/*
 * Shows short on-screen indications from the SetDisplayIndication event: either an information
 * text or the checkpoint marker. Each information call cancels the pending Hide and schedules a
 * new one 0.1 s later, so the text stays up only while calls keep arriving. When Hide fires, it
 * also hides the checkpoint object.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_indication : MonoBehaviour {

    public enum Type { INFORMATION, CHECKPOINT }

    [Header("Information")]
    public GameObject informationObj;
    public TextMeshProUGUI informationText;

    [Header("Checkpoint")]
    public GameObject checkpointObj;
    
    void Awake () {
        Hide();
    }

    void Start () {
	
	}

    private void OnEnable() {
        GameEventManager.OnSetDisplayIndication += SetDisplayIndication;
    }

    private void OnDisable() {
        GameEventManager.OnSetDisplayIndication -= SetDisplayIndication;
    }

    private void SetDisplayIndication(Type type, string stringParam) {
        switch (type) {
            case Type.INFORMATION:
                informationObj.SetActive(true);
                informationText.text = stringParam;
                CancelInvoke();
                Invoke("Hide", 0.1f);
                break;

            case Type.CHECKPOINT:
                checkpointObj.SetActive(true);
                break;
        }
    }

    private void Hide() {
        informationObj.SetActive(false);
        checkpointObj.SetActive(false);
    }
}
