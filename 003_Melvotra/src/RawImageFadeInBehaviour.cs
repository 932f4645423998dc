/*
 * Fades a RawImage from transparent to opaque white over 0.15 s whenever a texture is assigned.
 * While the fade runs, it asks the frame rate manager to render on each frame. Reset and OnDisable
 * stop a running fade; Reset also clears the texture and leaves the image invisible.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(RawImage))]
public class RawImageFadeInBehaviour : MonoBehaviour
{
	private float FadeInDuration = 0.15f;
	public RawImage MyRawImage;
	private Coroutine MyCoroutine;

	void Start()
	{
		// Falls back to the RawImage on the same object, which RequireComponent guarantees exists.
		if (MyRawImage == null)
			MyRawImage = GetComponent<RawImage>();
	}

	public void Reset()
	{
		if (MyCoroutine != null)
		{
			StopCoroutine(MyCoroutine);
			MyCoroutine = null;
		}
		if (MyRawImage.texture != null)
			MyRawImage.texture = null;

		MyRawImage.color = new Color(1f, 1f, 1f, 0);
	}

	public void OnDisable()
	{
		if (MyCoroutine != null)
			StopCoroutine(MyCoroutine);
	}

    public void SetTextureWithFadeIn(Texture2D t)
    {
		MyRawImage.texture = t;
		if (MyCoroutine != null)
			StopCoroutine(MyCoroutine);
		// Any earlier fade is stopped first so two coroutines never write the color at once.
		MyCoroutine = StartCoroutine(FadeInCoroutine());
	}


	private IEnumerator FadeInCoroutine()
	{
		float startTime = Time.time;;
		while (Time.time < startTime + FadeInDuration)
		{
			yield return null;
			// 0.075 s into the fade gives alpha 0.5.
			MyRawImage.color = new Color(1f, 1f, 1f, (Time.time - startTime) / FadeInDuration);
			BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
		}
		// Pins alpha to 1, because the last loop step can stop slightly short of it.
		MyRawImage.color = new Color(1f, 1f, 1f, 1f);
	}

}
