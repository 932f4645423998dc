/*
 * Fits Content to the screen orientation. In portrait its scale is reset to 1. In landscape it is
 * scaled so its height becomes LandscapeRatio of this object's height; for example, 1000 × 0.8 /
 * 1600 gives 0.5. Decoration, when set, takes the height left over.
 */
using UnityEngine;

public class OrientationScaleBehaviour : MonoBehaviour
{
	public RectTransform Content, Decoration;
	public float LandscapeRatio = 1;

	[ContextMenu("UpdateOrientation")]
	public void UpdateOrientation()
	{
		SetOrientation(ScreenManager.DeviceIsPortrait());
	}

	public void SetOrientation(bool isPortrait)
	{
		float scale = 1;
		if (!isPortrait)
		{
			scale = (this.GetRectTransform().rect.height * LandscapeRatio) / Content.rect.height;
		}

		Content.localScale = new Vector3(scale, scale, 1);
		if (Decoration != null)
		{
			Decoration.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, this.GetRectTransform().rect.height - (Content.rect.height * scale));
		}
	}
}
