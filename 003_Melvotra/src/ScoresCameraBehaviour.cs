using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Renders the scores camera into a texture the size of the screen, shown through ScoresDisplay.
/// </summary>
public class ScoresCameraBehaviour : MonoBehaviour
{
	public RenderTexture MyRenderTexture;
	public RawImage ScoresDisplay;

	Vector2 adjustedScreenSize;
	ScreenOrientation adjustedOrientation;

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
		// is not released here.
		MyRenderTexture = new RenderTexture(Screen.width, Screen.height, 0);
		GetComponent<Camera>().targetTexture = MyRenderTexture;
		ScoresDisplay.texture = MyRenderTexture;
	}

	void Update()
    {
    	if(Screen.width != Mathf.RoundToInt(adjustedScreenSize.x) || Screen.height != Mathf.RoundToInt(adjustedScreenSize.y) || Screen.orientation != adjustedOrientation)
    	{
    		UpdateRenderTexture();
    	}
    }
}
