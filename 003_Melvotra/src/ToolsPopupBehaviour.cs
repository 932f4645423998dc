/*
 * Fits the tools pop-up below a top margin each time it is enabled: the margin is 108 units, or 72
 * when the screen is wider than it is tall, and the content is shrunk uniformly if it is taller
 * than the canvas height minus that margin.
 */
using UnityEngine;


public class ToolsPopupBehaviour : MonoBehaviour 
{
	public RectTransform Content;
	public RectTransform DarkBackground;
	public RectTransform MainCanvas;

    private void OnEnable()
    {
		// The scale is reset first, so an earlier shrink is not compounded.
		Content.localScale = new Vector3(1, 1);

		float topMargin = 48 * 2.25f;

		

		if (Screen.width > Screen.height)
		{
			topMargin /= 1.5f;
		}
			
	
		

		float screenHeight = MainCanvas.rect.height;	
		 
        if (Content.sizeDelta.y > screenHeight- topMargin)
		{
			// For example, a canvas of 800, a margin of 108 and content of 1000 give a scale of
			// 0.692.
			float scaleK = (screenHeight - topMargin) / (Content.sizeDelta.y);


			Debug.Log("screenHeight = " + screenHeight);
			Debug.Log("Content.sizeDelta.y = " + Content.sizeDelta.y);
			Debug.Log("topMargin = " + topMargin);
			Debug.Log("scaleK = " + scaleK);

			Content.localScale = new Vector3(scaleK, scaleK);
		}
		DarkBackground.offsetMax = new Vector2(DarkBackground.offsetMax.x, -topMargin);
		Content.anchoredPosition = new Vector2(Content.anchoredPosition.x, -topMargin);
	}


}
