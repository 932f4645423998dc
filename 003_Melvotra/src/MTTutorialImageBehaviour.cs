/*
 * Switches a tutorial image between its laid-out size and a full-screen view. Start caches the
 * image's size and anchored position, and OnFullScreenClick restores those values when leaving
 * full screen, so Start must run before the first toggle. Entering full screen hides the exit
 * button and pins, shows a backdrop and swaps the icon texture.
 */
using UnityEngine;
using UnityEngine.UI;


public class MTTutorialImageBehaviour : MonoBehaviour
{
    public Texture2D FullScreenOn;
    public Texture2D FullScreenOff;
    [SerializeField] private RawImage _mainImage;
    [SerializeField] private GameObject _fullscreenImageBackground;
    [SerializeField] private AspectRatioFitter _imageAspectRationFitter;
    
    public GameObject ExitTutorialButton;
    public GameObject PinsContainer;
    public RawImage FullScreenIcon;
    public bool IsFullScreen;

    Vector2 OriginalSize;
    Vector2 OriginalAnPos;
    
	public RectTransform ImageTransform;
	
	private void Start()
	{
	    OriginalSize=ImageTransform.sizeDelta;
	    OriginalAnPos=ImageTransform.anchoredPosition;
	    _fullscreenImageBackground.SetActive(false);
	}
	public void OnFullScreenClick()
	{
		if(IsFullScreen)
		{
			FullScreenIcon.texture = FullScreenOn;
		    ImageTransform.sizeDelta=OriginalSize;
		    ImageTransform.anchoredPosition=OriginalAnPos;
		    PinsContainer.SetActive(true);
		    ExitTutorialButton.SetActive(true);
		    IsFullScreen=false;
		    _fullscreenImageBackground.SetActive(false);
		}
		else
		{
		    ExitTutorialButton.SetActive(false);
		    ImageTransform.anchoredPosition=Vector2.zero;
		    // Width is the reference screen width divided by the parent's x scale, so the image
		    // still spans it after the parent scales it. Height follows the screen's aspect ratio:
		    // a parent scale of 0.5 doubles the width, and a 2000×1000 screen makes the height
		    // half that width.
		    float parentScale=ImageTransform.parent.localScale.x;
		    float originalWidth=SETTINGS.RETINA_SCREEN_WIDTH/parentScale;
		    float originalHeight=originalWidth/Screen.width *Screen.height;
		    ImageTransform.sizeDelta=new Vector2(originalWidth,originalHeight);
		    _imageAspectRationFitter.aspectRatio = (float) _mainImage.mainTexture.width / (float) _mainImage.mainTexture.height;
		    PinsContainer.SetActive(false);
		   
		    _fullscreenImageBackground.SetActive(true);
		    IsFullScreen=true;
		    FullScreenIcon.texture = FullScreenOff;
		}
	}
}
