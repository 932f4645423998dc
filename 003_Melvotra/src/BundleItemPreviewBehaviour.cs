/*
 * Set activates the object, fills the two texts, hands the audio URL to the button and starts one
 * score download. A second Set stops a download still running, so an older image cannot land over
 * the newer song's. The download clears the previous texture and shows the preloader until the
 * request ends, whether it succeeded or not.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Preview of one bundle song inside a details popup: its names, score image and audio preview.
/// </summary>
public class BundleItemPreviewBehaviour : MonoBehaviour
{
    public Text Title;
    public Text Composer;
    public RawImage ScorePreview;
    public GameObject ScorePreloader;
    public AudioStreamButtonWithProgressBehaviour AudioButton;

    private Coroutine imageCoroutine;

    public void Set(BundleItemData data)
    {
        // Activated first: Unity cannot start a coroutine on an inactive GameObject.
        gameObject.SetActive(true);
        Title.text = data.Title;
        Composer.text = data.Composer;

        if (imageCoroutine != null)
            StopCoroutine(imageCoroutine);
        imageCoroutine = StartCoroutine(DownloadPreviewCoroutine(data.ScorePreviewURL));

        AudioButton.SetAudioURL(data.AudioURL, true);
    }

    public void OnCloseClick()
    {
        PreviewPlayerBehaviour.Stop();
        gameObject.SetActive(false);
    }

    private IEnumerator DownloadPreviewCoroutine(string url)
    {
        ScorePreview.texture = null;
        ScorePreloader.SetActive(true);

        var tr = new TextureRequest(this, url);
        yield return tr.coroutine;

        // On failure the texture stays null, so no stale image from an earlier song is shown.
        if (tr.Result == UnityWebRequest.Result.Success)
            ScorePreview.texture = tr.Texture;
        ScorePreloader.SetActive(false);
        BasicObjects.Instance.FrameRateManager.RequestRender();
        // Cleared so the next Set has nothing left to stop.
        imageCoroutine = null;
    }
}
