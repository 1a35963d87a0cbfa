/*
 * Draws a screen marker over the whistling bird. Each LateUpdate projects the bird's world
 * position to the screen and shows two images there only while the bird's whistle effect is
 * active, the camera exists, no cinematic or screenshot mode runs, and the bird is in front of the
 * camera. The marker fades with camera distance, and the blink image grows and fades as
 * whistleFxParam rises.
 */
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Cinemachine;

public class UI_Bird : MonoBehaviour
{
	public Image indicationImg;
    public Image indicationBlinkImg;
    public Color color;

	private Vector3 screenPos;
	private Vector3 scaleMem;
	private float alpha;

	void Start()
	{
		scaleMem = indicationBlinkImg.rectTransform.localScale;
	}

	void LateUpdate()
	{
		if (Bird.script != null && !GameManager.SCREENSHOT_MODE && !CinematicsManager.IS_PLAYING && Camera.main != null && Bird.script.whistleFxActive)
		{
			screenPos = Camera.main.WorldToScreenPoint(Bird.script.transform.position);

            // A screen z of zero or less means the bird is behind the camera, where the projected
            // position would be misleading.
            if (screenPos.z > 0)
            {
                SetActive(true);

                // Fully opaque up to 100 units away and invisible from 130; at 115 units alpha is
                // 1 - 15/30 = 0.5.
                alpha = 1 - Mathf.Clamp01(((Camera.main.transform.position - Bird.script.transform.position).magnitude - 100f) / 30f);

                indicationImg.rectTransform.position = screenPos + Vector3.up * indicationImg.rectTransform.sizeDelta.y;
                indicationImg.color = new Color(color.r, color.g, color.b, alpha);

                indicationBlinkImg.rectTransform.position = indicationImg.rectTransform.position;
                // Grows from the size kept at Start to three times it as whistleFxParam runs from
                // 0 to 1, while its alpha falls to zero.
                indicationBlinkImg.rectTransform.localScale = Vector3.Lerp(scaleMem, scaleMem * 3, Bird.script.whistleFxParam);
                indicationBlinkImg.color = new Color(color.r, color.g, color.b, (1 - Bird.script.whistleFxParam) * alpha);
            }
            else
            {
                SetActive(false);
            }	
		}
		else
		{
			SetActive(false);
		}
	}
	
	private void SetActive(bool isActive)
	{
        indicationImg.gameObject.SetActive(isActive);
        indicationBlinkImg.gameObject.SetActive(isActive);
    }

}
