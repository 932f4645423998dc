using System.Collections;
using System.Collections.Generic;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Promotional poster over My Scores: a background, a picture and a banner text. Its button takes
/// the user to the shop section the poster targets. Show, button and close are tracked with the
/// poster's own properties.
/// </summary>
public class PosterBehaviour : PanelBase
{
    public RawImage Background;
    public RawImage Picture;
    public Text BannerText;
    public GameObject Preloader;

    private PosterData poster;
    private Dictionary<string, string> properties;

    /// <summary>
    /// The cabinet fills the poster fields in its own order: Title holds the picture URL,
    /// MainText the background URL, ImageUrl the banner text colour, ButtonCaption the tracking
    /// id, Section the target and LineSpacing the banner line spacing.
    /// </summary>
    public void SetPoster(PosterData poster, Dictionary<string, string> properties, string bannerText, bool isTrackingShow)
    {
        this.poster = poster;
        this.properties = properties ?? new Dictionary<string, string>();

        BannerText.text = bannerText;
        BannerText.lineSpacing = poster.LineSpacing;
        if (ColorUtility.TryParseHtmlString(poster.ImageUrl.StartsWith("#") ? poster.ImageUrl : "#" + poster.ImageUrl, out Color color))
            BannerText.color = color;

        StopAllCoroutines();
        StartCoroutine(LoadImagesCoroutine(poster.Title, poster.MainText));

        if (isTrackingShow)
            Track(MixPanelEvents.PosterShowed);
    }

    private IEnumerator LoadImagesCoroutine(string pictureUrl, string backgroundUrl)
    {
        Preloader.SetActive(true);
        Picture.texture = null;
        Background.texture = null;

        yield return LoadImage(Picture, pictureUrl);
        yield return LoadImage(Background, backgroundUrl);

        Preloader.SetActive(false);
        BasicObjects.Instance.FrameRateManager.RequestRender();
    }

    private IEnumerator LoadImage(RawImage image, string url)
    {
        if (string.IsNullOrEmpty(url))
            yield break;

        var tr = new TextureRequest(this, url);
        yield return tr.coroutine;
        if (tr.Result == UnityWebRequest.Result.Success)
            image.texture = tr.Texture;
    }

    private void Track(string eventName)
    {
        var parameters = new Dictionary<string, string>(properties)
        {
            ["Poster ID"] = poster.Id.ToString(),
            ["Poster Mixpanel ID"] = poster.ButtonCaption
        };
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(eventName, parameters);
    }

    /// <summary>
    /// Opens the shop on the targeted tab: collections or all scores.
    /// </summary>
    public void OnButtonClick()
    {
        Track(MixPanelEvents.PosterButtonClicked);
        BasicObjects.Instance.ScreenManager.ClosePanel(this);

        var search = BasicObjects.Instance.ScreenManager.Search;
        BasicObjects.Instance.ScreenManager.OpenPanel(search, true, false);
        search.SetCollectionsOnlyTab(poster.Section == SHOP_SECTION.Collections);
    }

    public void OnCloseClick()
    {
        Track(MixPanelEvents.PosterClosed);
        BasicObjects.Instance.ScreenManager.ClosePanel(this);
    }
}
