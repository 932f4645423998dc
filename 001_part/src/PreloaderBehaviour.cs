/*
 * Draws a loading bar whose cursor slides across 423 units, a rounded percentage label and a
 * free-text line, all driven by SetProgress and SetExtraText.
 */
using UnityEngine;
using UnityEngine.UI;
public class PreloaderBehaviour : MonoBehaviour
{
	public RectTransform Cursor;

	public Text ProgressText;

	public Text ExtraText;

	private float lastProgress;

	private void Start()
	{
	}

	private void DrawProgress(float progress)
	{
		Cursor.anchoredPosition = new Vector2(423f * progress, 0f);
		lastProgress = progress;
		// The label strips "..." from the localized loading word; for example, 0.97 shows 97% with
		// the cursor near 410.
		ProgressText.text = VOCABULARY.Loading.Get().Replace("...", "") + " " + Mathf.RoundToInt(progress * 100f).ToString() + "%";
	}

	public void SetExtraText(string text)
	{
		ExtraText.text = text;
	}

	public void SetProgress(float progress)
	{
		DrawProgress(progress);
	}

	private void Update()
	{
	}
}
