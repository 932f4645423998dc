/*
 * Points this object's Camera at a render texture the size of the screen and shows that texture
 * through ScoresDisplay. The texture is rebuilt whenever the screen size or orientation changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoresCameraBehaviour : MonoBehaviour
{
	public RenderTexture MyRenderTexture;
	public RawImage ScoresDisplay;

	Vector2 adjustedScreenSize;
	ScreenOrientation adjustedOrientation;
	RenderTexture createdTexture;

	void Start()
	{
		UpdateRenderTexture();
	}

	void UpdateRenderTexture()
	{
		Debug.Log("UpdateRenderTexture");
		adjustedScreenSize = new Vector2(Screen.width, Screen.height);
		adjustedOrientation = Screen.orientation;
		// A new texture is made whenever the screen size or orientation changes. The previous one
		// made here is destroyed once replaced.
		RenderTexture previousTexture = createdTexture;
		MyRenderTexture = new RenderTexture(Screen.width, Screen.height, 0);
		createdTexture = MyRenderTexture;
		GetComponent<Camera>().targetTexture = MyRenderTexture;
		ScoresDisplay.texture = MyRenderTexture;
		if (previousTexture != null)
		{
			Destroy(previousTexture);
		}
	}

	void Update()
    {
    	// The stored size is compared after rounding. Any change, such as a rotation, causes a
    	// rebuild on the next frame.
    	if(Screen.width != Mathf.RoundToInt(adjustedScreenSize.x) || Screen.height != Mathf.RoundToInt(adjustedScreenSize.y) || Screen.orientation != adjustedOrientation)
    	{
    		UpdateRenderTexture();
    	}
    }
}
