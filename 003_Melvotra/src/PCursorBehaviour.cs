/*
 * Mirrors the cursor from the continuous score layout (OldCursor) onto the paged layout (Me) on
 * every frame while the studio player is playing. TranslateCursorAnchoredPosToPages finds the line
 * that holds the cursor's Y, then the page that holds that line. It then shifts and scales the
 * position using the Scroller's page heights and scale. While recording with the webcam video
 * shown, it also retweens the on-score camera screen's transparency when the cursor reaches a line
 * near it. Start must run first, because it sums FullScoreHeight.
 */
using DG.Tweening;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;

public class PCursorBehaviour : MonoBehaviour
{
	public PScrollerBehaviour Scroller;
	public RecordingSettingsBehaviour RecordingSettings;

	public RectTransform OldCursor, Me;

	/// <summary>
	/// This is the sum of all line heights. FullScoreHeight - pos.y turns the cursor's Y into a
	/// distance from the top.
	/// </summary>
	private float FullScoreHeight;

	private void Start()
	{
		FullScoreHeight = 0;
		for (int i = 0; i < SETTINGS.SCORE_IMAGE_HEIGHTS.Count; i++)
			FullScoreHeight += SETTINGS.SCORE_IMAGE_HEIGHTS[i];
	}

	public float CursorPageScale = 1;
	private float AnchoredPosYChecked = -100000;

	public Vector2 TranslateCursorAnchoredPosToPages(Vector2 pos)
	{
		float height = 0;
		int lineId = -1;
		for (int i = 0; i < SETTINGS.SCORE_IMAGE_HEIGHTS.Count; i++)
		{
			if (FullScoreHeight - pos.y < height + SETTINGS.SCORE_IMAGE_HEIGHTS[i] +
			    SETTINGS.SCORE_IMAGE_HEIGHTS[i < SETTINGS.SCORE_IMAGE_HEIGHTS.Count - 1 ? i + 1 : i] / 2)
			{
				lineId = i;
				break;
			}

			height += SETTINGS.SCORE_IMAGE_HEIGHTS[i];
		}

		int pageId = -1;
		int linesInPreviousPages = 0;
		for (int i = 0; i < Scroller.NumberOfLinesInPages.Count; i++)
		{
			if (lineId < Scroller.NumberOfLinesInPages[i] + linesInPreviousPages)
			{
				pageId = i;
				break;
			}

			linesInPreviousPages += Scroller.NumberOfLinesInPages[i];
		}

		float newAnchoredPosX = pageId * SETTINGS.SCORE_IMAGE_WIDTH + pos.x;
		float newAnchoredPosY = pos.y;
		// Subtracts the unscaled heights of this page and of every later page.
		for (int i = Scroller.NumberOfLinesInPages.Count - 1; i >= pageId; i--)
			newAnchoredPosY -= Scroller.PageContainerUnscaledHeight[i];

		float offsetY = 0;
		var page = Scroller.GetPage(pageId);
		
		if (page != null)
		{
			CursorPageScale = page.ContainerScale;
			offsetY = page.ScalableContainer.sizeDelta.y * page.ScalableContainer.localScale.y;
		}
		else
		{
			CursorPageScale = Scroller.CurrentScale;
			offsetY = Mathf.Max(Scroller.PageContainerUnscaledHeight[pageId] * Scroller.CurrentScale,
				Scroller.OnePageHeight);
		}
		
		// Corrects X for the page scale with a margin of width × (1 − scale) / 2. This margin is
		// added at x = 0, falls linearly to 0 at mid-width, and is subtracted at full width. With
		// a width of 1000 and a scale of 0.8, the margin is 100, so x = 0 gets +100 and x = 1000
		// gets −100.
		float realPageWidth = SETTINGS.SCORE_IMAGE_WIDTH * (1 - CursorPageScale) / 2;
		float offsetX = -2f * realPageWidth * pos.x / SETTINGS.SCORE_IMAGE_WIDTH + realPageWidth;

		newAnchoredPosX += offsetX;
		newAnchoredPosY *= CursorPageScale;
		newAnchoredPosY += offsetY / 2;
		return new Vector2(newAnchoredPosX, newAnchoredPosY);
	}

	public void UpdateCursorPosition()
	{
		Me.anchoredPosition = TranslateCursorAnchoredPosToPages(OldCursor.localPosition);
		// The cursor's size is scaled by the same page scale, and it is assigned only when it
		// differs.
		if (OldCursor.sizeDelta * CursorPageScale != Me.sizeDelta) Me.sizeDelta = OldCursor.sizeDelta * CursorPageScale;
	}

	private bool NeedToHideScreenOnThisLine = false;
	
	private void CheckForWebCamScreenTransparency()
	{
		// Re-evaluates only after the cursor's Y has moved more than 2 units since the last check,
		// as on a line change. It then tests whether the cursor's bottom corner lies below the
		// screen's top plus 50, and it always tweens the transparency with 1.
		if (Mathf.Abs(AnchoredPosYChecked - Me.anchoredPosition.y) > 2)
		{
			AnchoredPosYChecked = Me.anchoredPosition.y;
			Vector3[] CursorCorners = new Vector3[4];
			Me.GetWorldCorners(CursorCorners);
			Vector3[] ImageRectCorners = new Vector3[4];
			RecordingSettings.WebCamStreamScreenOnScoresRect.GetWorldCorners(ImageRectCorners);
			NeedToHideScreenOnThisLine = CursorCorners[0].y < ImageRectCorners[1].y + 50;
			RecordingSettings.WebCamStreamScreenOnScoresRect.GetComponent<ScreenOnScoresBehaviour>().TweenScreenTransparency(1f, 0.25f);
		}
		else if (NeedToHideScreenOnThisLine)
		{
			// Once the cursor passes half the camera screen's width, it tweens with 0 once and
			// clears the flag until the next line change.
			if (OldCursor.localPosition.x > SETTINGS.CAMERA_SCREEN_WIDTH / 2)
			{
				NeedToHideScreenOnThisLine = false;
				RecordingSettings.WebCamStreamScreenOnScoresRect.GetComponent<ScreenOnScoresBehaviour>().TweenScreenTransparency(0, 0.25f);
			}
		}
		
	}
	
	void Update()
	{
		if (SingletonMonoBehavior<StudioPlayerBehaviour>.Instance.IsPlaying)
		{
			UpdateCursorPosition();
			if (RecordingSettingsBehaviour.ShowVideoWhileRecording && BasicObjects.Instance.WebCamManager.IsRecording)
			{
				CheckForWebCamScreenTransparency();
			}
		}
	}
}
