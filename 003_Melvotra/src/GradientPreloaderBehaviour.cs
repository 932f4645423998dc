/*
 * Loading indicator that slides an image sideways in a repeating loop and can fade itself out
 * before deactivating. Each enable restores full opacity, resets the position and starts the loop
 * at a random phase. Update then turns elapsed time into an offset between 0 and half the image
 * width.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class GradientPreloaderBehaviour : MonoBehaviour
{
    private float ScrollStartTime;
    [Range(0.1f, 5f)]
    public float ScrollDuration = 1f;

    private float HalfWidth;

    public RectTransform ScrollingImageRect;
    public Image MyImage;
    private float PreloaderFadeOutDuration = 0.3f;
    
    private bool FadeOutInProgress;

    public void Start()
    {
        // Measured once in Start, so later size changes do not alter the travel distance.
        HalfWidth = ScrollingImageRect.rect.width / 2;
    }

    public Coroutine FadeOutAndDisable()
    {
        // Returns null instead of a coroutine when the object is already off, or when a hidden
        // parent blocks coroutines; in the second case it is just switched off with no fade.
        if (!gameObject.activeSelf)
        {
            return null;
        }

        if (!gameObject.activeInHierarchy)
        {
            gameObject.SetActive(false);
            return null;
        }
        return StartCoroutine(FadeOutCoroutine());
    }

    private IEnumerator FadeOutCoroutine()
    {
        FadeOutInProgress = true;
        float startTime = Time.time;
        while (Time.time < startTime + PreloaderFadeOutDuration)
        {
            float progress = (Time.time - startTime) / PreloaderFadeOutDuration;
            yield return null;
            MyImage.color = new Color(MyImage.color.r, MyImage.color.g, MyImage.color.b, 1 - progress);
        }

        FadeOutInProgress = false;
        gameObject.SetActive(false);
    }

    public void OnEnable()
    {
        MyImage.color = new Color(MyImage.color.r, MyImage.color.g, MyImage.color.b, 1f);
        ScrollingImageRect.anchoredPosition = Vector2.zero;

        ScrollStartTime = Random.Range(0f, ScrollDuration);
    }

    public void OnDisable()
    {
        // Unity stops this object's coroutines on disable, so an interrupted fade clears its flag
        // here.
        if (FadeOutInProgress)
        {
            gameObject.SetActive(false);
            FadeOutInProgress = false;
        }
    }
        
    private void Update()
    {
        // Example: duration 1, start 0.4 and time 2.9 give progress 0.5, so X is half of
        // HalfWidth.
        float progress = ((Time.time - ScrollStartTime) / ScrollDuration) % 1;
        ScrollingImageRect.anchoredPosition = new Vector2(HalfWidth * progress, 0);
    }
}
