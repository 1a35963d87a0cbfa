/*
 * Runs the end credits: it fades in from black, reports the game as finished, saves, then scrolls
 * the credits panel upward at a fixed speed. Scroll progress picks which ending picture is shown,
 * with a cross-fade through black on each change. When the panel reaches scrollEndingY the next
 * scene is loaded.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class CreditsHandler : MonoBehaviour
{
	public Image creditImg = null;
	public Image fadeImg = null;

	public Sprite[] endingImgs=null;
	public RectTransform scrollPanelTransform=null;

	public float scrollSpeed = 10;
	public float scrollEndingY = 2000;

	private Vector3 pos;
	private float start;
	private float percent;

	private int spriteIndex;
	private int currentIndex;

	void Start()
	{
		start = scrollPanelTransform.localPosition.y;

		currentIndex = 0;
		creditImg.sprite = endingImgs[0];

		GameEventManager.CallLaunchCinematicsFade(false,null, 0.2f, false);
		StartCoroutine(FadeIn());

		GameEventManager.CallGameFinished();

		SaveSystem.Save();
	}
	
	void Update()
	{
		pos = scrollPanelTransform.localPosition;
		pos.y += Time.deltaTime * scrollSpeed;
		scrollPanelTransform.localPosition = pos;

		// Progress from the starting height to scrollEndingY. Example: start 0, end 2000 and speed
		// 10 take 200 seconds to reach 1.
		percent = (pos.y - start) / (scrollEndingY - start);

		// Example: with 4 images, progress 0.3 gives floor(1.2) = 1; the clamp keeps progress 1
		// and above on the last image.
		spriteIndex = Mathf.Clamp(Mathf.FloorToInt(percent * endingImgs.Length), 0, endingImgs.Length - 1);

		if (spriteIndex != currentIndex)
		{
			currentIndex = spriteIndex;
			StartCoroutine(ChangePicture(currentIndex));
		}

		if(percent>=1)
			if (GameManager.script != null)
				GameManager.script.LoadInitLevel(ScenePty.Get(ScenePty.Name.MEMORIAL_WARNING).GetLevelToLoad());
	}


	/// <summary>
	/// Darkens the picture to black over about one second, swaps the sprite at black, then
	/// brightens it back over about one second.
	/// </summary>
	private IEnumerator ChangePicture(int newIndex)
	{
		for (float t = 1; t > 0; t -= Time.deltaTime)
		{
			creditImg.color = Color.Lerp(Color.black, Color.white, t);
			yield return null;
		}

		creditImg.color = Color.black;
		creditImg.sprite = endingImgs[spriteIndex];

		yield return null;

		for (float t = 0; t < 1; t += Time.deltaTime)
		{
			creditImg.color = Color.Lerp(Color.black, Color.white, t);
			yield return null;
		}

		creditImg.color = Color.white;
	}

	private IEnumerator FadeIn()
	{
		for (float t = 1; t >= 0; t -= Time.deltaTime)
		{
			fadeImg.color = new Color(0,0,0,t);
			yield return null;
		}
		fadeImg.color = new Color(0, 0, 0, 0);
	}
	
}
