/*
 * Full-screen preloader that stays up for at least three frames and MinPreloaderTime seconds from
 * Start. It then fades every listed RawImage out over FadeOutTime and deactivates its GameObject.
 * Independently, once the first frame ends, it scales the cover image so its height fills this
 * object's height, except in phone mode. OnEnable restores full alpha to the images, so
 * reactivating the object shows them again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LagTrackingPreloaderBehaviour : MonoBehaviour
{
    public float MinPreloaderTime = 0.5f;
    public float FadeOutTime = 0.5f;

    public List<RawImage> MyRawImages;
    public RectTransform MyCoverImage;

    private void Start()
    {
        StartCoroutine(AdjustCoverImageCoroutine());
        TrackLag(Time.time);
    }

    private IEnumerator AdjustCoverImageCoroutine()
    {
        // Waits for layout so both rect heights are final before they are compared.
        yield return new WaitForEndOfFrame();

        if (!SETTINGS.PhoneMode)
        {
            // A 1920-high panel over a 1080-high cover gives a uniform scale of about 1.78.
            float scaleCoefficient = this.GetRectTransform().rect.height / MyCoverImage.rect.height;
            MyCoverImage.localScale = new Vector3(scaleCoefficient, scaleCoefficient, 1);
        }
    }

    public void OnEnable()
    {
        foreach (RawImage i in MyRawImages)
        {
            i.color = new Color(i.color.r, i.color.g, i.color.b, 1);
        }
    }

    public void TrackLag(float startTime)
    {
        StartCoroutine(TrackLagCoroutine(startTime));
    }

    private IEnumerator TrackLagCoroutine(float startTime)
    {
        // Three rendered frames pass first, so slow startup frames count toward the elapsed time.
        yield return null;
        yield return null;
        yield return null;

        // Waits only for the remainder: start 1.0, minimum 0.5, now 1.3 waits 0.2 s; none if
        // already past.
        if (startTime + MinPreloaderTime - Time.time > 0)
        {
            yield return new WaitForSeconds(startTime + MinPreloaderTime - Time.time);
        }

        yield return StartCoroutine(FadeOutCoroutine(MyRawImages, FadeOutTime));
        gameObject.SetActive(false);
    }

    private IEnumerator FadeOutCoroutine(List<RawImage> rawImags, float duration)
    {
        float startTime = Time.time;
        while (Time.time < startTime + duration)
        {
            // Progress is sampled before the yield, so each frame applies the value from the frame
            // before.
            float progress = (Time.time - startTime) / duration;
            yield return null;

            foreach (RawImage i in rawImags)
            {
                i.color = new Color(i.color.r, i.color.g, i.color.b, (1 - progress));
            }
        }
    }

    private void Update()
    {
    }
}
