/*
 * Drives a reveal mask for the first line of the next page, as a three-state machine. State 0 is
 * idle. OnSwitchToLastLine sets state 1 and sizes the mask to that line's height at zero width,
 * with the line's texture inside. When the cursor passes a threshold, OpenLine sets state 2, and
 * the width tweens open while the edge texture follows it. OnSwitchToFirstLine returns everything
 * to state 0.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PLineMaskBehaviour : MonoBehaviour
{
	public int State = 0;

	public RectTransform Me;
	public RawImage LineInside;
	public RectTransform PCursor, EdgeTexture;

	public void OnSwitchToFirstLine()
	{
		EdgeTexture.GetComponent<RawImage>().enabled = false;
		LineInside.texture = null;
		// An opening still under way is ended first, so that it no longer widens the hidden mask.
		Me.DOComplete();
		Me.sizeDelta = new Vector2(0, 0);
		State = 0;
	}

	public void OnSwitchToLastLine(PPageBehaviour curPage, PPageBehaviour nextPage)
	{
		if (nextPage.ScoreLinesInside.Count == 0) return;

		State = 1;

		RectTransform myPage = curPage.GetComponent<RectTransform>();
		Me.sizeDelta = myPage.sizeDelta;
		Me.anchoredPosition = myPage.anchoredPosition + new Vector2(0, myPage.sizeDelta.y / 2);

		// A zero width hides the line until OpenLine widens it.
		Me.sizeDelta = new Vector2(0, nextPage.ScoreLinesInside[0].GetComponent<RectTransform>().sizeDelta.y);
		LineInside.GetComponent<RectTransform>().sizeDelta = new Vector2(myPage.sizeDelta.x, Me.sizeDelta.y);
		LineInside.texture = nextPage.ScoreLinesInside[0].GetComponent<RawImage>().texture;
	}

	private void OpenLine()
	{
		State = 2;
		EdgeTexture.GetComponent<RawImage>().enabled = true;
		EdgeTexture.sizeDelta = new Vector2(200, Me.sizeDelta.y);
		EdgeTexture.anchoredPosition = Me.anchoredPosition;
		Me.DOSizeDelta(new Vector2(SETTINGS.SCORE_IMAGE_WIDTH / 2, Me.sizeDelta.y), 0.75f);
	}

	private IEnumerator PauseInFrameCoroutine()
	{
		yield return null;
		yield return null;
		Debug.Break();
	}

	void Update()
	{
		if (State == 1)
		{
			// The threshold is 0.675 of the score width from the mask's X. For a width of 1000,
			// that is 675.
			if (PCursor.anchoredPosition.x - Me.anchoredPosition.x > SETTINGS.SCORE_IMAGE_WIDTH / 4 * 2.7f)
			{
				OpenLine();
			}
		}
		else if (State == 2)
		{
			// The edge is kept at the mask's current right end while the width tween grows it.
			EdgeTexture.anchoredPosition = Me.anchoredPosition + new Vector2(Me.sizeDelta.x, 0);
		}
	}
}
