using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Full-screen preloader: an opaque background plus an image preloader whose alpha is capped, shown
/// after a chosen delay and faded out on request.
/// </summary>
public class PreloaderWithDelayBehaviour : MonoBehaviour
{
    public Image MyBackground;
    [Range(0, 1)]
    public float PreloaderFadeOutDuration = .15f;
    public ImagePreloaderBehaviourWithAphaLimitBehaviour MyImagePreloaderBehaviourWithAphaLimit;

    public static float DefaultInitialDelay = .4f;
    public static float DefaultFadeOutDuration = .15f;


    /// <summary>
    /// Each activation restores full opacity to the background and the image cap, because a
    /// finished fade leaves both near zero.
    /// </summary>
    public void OnEnable()
    {
        MyBackground.color = new Color(MyBackground.color.r, MyBackground.color.g, MyBackground.color.b, 1);
        MyImagePreloaderBehaviourWithAphaLimit.AlphaLimit = 1;
    }

    public void SetInactive()
    {
        Debug.Log("PreloaderWithDelayBehaviour.activeSelf = " + gameObject.activeSelf);
        gameObject.SetActive(false);
        Debug.Log("PreloaderWithDelayBehaviour.activeSelf = " + gameObject.activeSelf);
    }


    /// <summary>
    /// With the default 0.4s, Short gives 0.4s, Medium 0.6s and Long 0.8s; any other value leaves
    /// no delay.
    /// </summary>
    public void StartWithDelay(PreloaderDelayType preloaderDelay)
    {
        float initialDelay = 0;
        if(preloaderDelay == PreloaderDelayType.ShortDelay)
        {
            initialDelay = PreloaderWithDelayBehaviour.DefaultInitialDelay;
        } 
        else if(preloaderDelay == PreloaderDelayType.MediumDelay)
        {
            initialDelay = PreloaderWithDelayBehaviour.DefaultInitialDelay * 1.5f;
        }
        else if(preloaderDelay == PreloaderDelayType.LongDelay)
        {
            initialDelay = PreloaderWithDelayBehaviour.DefaultInitialDelay * 2f;
        }

        MyImagePreloaderBehaviourWithAphaLimit.InitialDelay = initialDelay;

        gameObject.SetActive(true);
    }

    public void Disable()
    {
        gameObject.SetActive(false);
    }


    /// <summary>
    /// Returns null when already inactive, so a caller yielding on the result continues at once.
    /// </summary>
    public Coroutine FadeOutAndDisable()
    {
        if (!gameObject.activeSelf)
            return null;

        return StartCoroutine(this.FadeOutCoroutine());
    }

    private System.Collections.IEnumerator FadeOutCoroutine()
    {
        var startTime = Time.time;
        // With a zero duration the loop is skipped and the object is disabled immediately.
        while (Time.time < startTime + PreloaderFadeOutDuration)
        {
            // Progress is read before the yield and applied a frame later. With 0.15s, at 0.05s
            // progress is 0.33, giving background alpha 0.67 and image cap 0.
            var progress = (Time.time - startTime) / PreloaderFadeOutDuration;

            yield return null;

            MyBackground.color = new Color(MyBackground.color.r, MyBackground.color.g, MyBackground.color.b, 1 - progress);
            MyImagePreloaderBehaviourWithAphaLimit.AlphaLimit = Mathf.Max(0, 1 - progress * 3);
        }

        gameObject.SetActive(false);
    }
}
