using System.Collections.Generic;
using System.Globalization;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One song of a bundle (or one part of a band) in its details popup. A click shows the song in
/// the popup's preview.
/// </summary>
public class BundleItemLineBehaviour : MonoBehaviour
{
    public Text Title;
    public Text Composer;
    public GameObject Separator;

    private BundleItemData data;
    private BundleItemPreviewBehaviour preview;
    private UILocation location;

    /// <summary>
    /// The first line has no separator above it.
    /// </summary>
    public void SetData(BundleItemData data, bool isFirst, BundleItemPreviewBehaviour preview, UILocation location)
    {
        this.data = data;
        this.preview = preview;
        this.location = location;

        Title.text = data.Title;
        if (Composer != null)
            Composer.text = data.Composer;
        if (Separator != null)
            Separator.SetActive(!isFirst);
    }

    public void OnClick()
    {
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ShopBundleLineImage, new Dictionary<string, string>
        {
            { "Song ID", data.SongId.ToString(CultureInfo.InvariantCulture) },
            { "Song Name", data.Title },
            { "Location", location.ToString() }
        });

        preview.Set(data);
    }
}
