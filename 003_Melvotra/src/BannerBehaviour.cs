/*
 * Displays a banner whose image is downloaded from a URL. Either Set overload stores the banner's
 * id, filters, redirect URL, section and poster info, clears the shown texture, then starts a
 * coroutine. The coroutine waits on a TextureRequest and passes it to OnImageLoaded, which assigns
 * the texture on success or clears it on failure.
 */
using System.Collections;
using System.Collections.Generic;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class BannerBehaviour : MonoBehaviour, IView<Melvotra.Discover.BannerData> {

    public int BannerId;

    public Dictionary<string, string> Filters;
    public RawImage Image;

    public SHOP_SECTION Section;

    public PosterData PosterInfo; 

    public string RedirectionURL; 
    public string BannerImageUrl; 

    public void Set(int id, string imageUrl, Dictionary<string, string> filters, string section, PosterData posterInfo, string redirectionURL)
    {
        BannerId = id;
        Filters = filters;
        RedirectionURL = redirectionURL;
        BannerImageUrl = imageUrl;
        // Section "0" maps to All and "1" to Collections; any other string, null included, also
        // falls back to All.
        switch(section)
        {
            case "0": Section = SHOP_SECTION.All; break;
            case "1": Section = SHOP_SECTION.Collections; break;
            default: Section = SHOP_SECTION.All; break;
        }
        PosterInfo = posterInfo;
        Image.texture = null;
        DownloadBannerImage();
    }


    public void Set(Melvotra.Discover.BannerData data)
    {
        // A null or non-numeric Id leaves id at 0, and the banner is set with section "0", no
        // filters or poster, and an empty redirect.
        int.TryParse(data.Id, out int id);
        Set(id, data.ImageUrl, null, "0", null, "");
    }

    public void DownloadBannerImage()
    {
        StartCoroutine(DownloadImage(BannerImageUrl));
    }

    IEnumerator DownloadImage(string imageUrl)
    {
        var tr = new TextureRequest(this, imageUrl);
        yield return tr.coroutine;

        OnImageLoaded(tr);
    }   

    public void ClearImage()
    {
        Image.texture = null;
    }

    public void OnImageLoaded(MelvotraRequest tr)
    {
        if (tr.Result == UnityWebRequest.Result.Success)
        {
            if (Image != null)
            {
                try
                {
                    // A render is requested before the texture is swapped; an exception from
                    // either step is logged rather than propagated.
                    BasicObjects.Instance.FrameRateManager.RequestRender();
                    Image.texture = tr.Texture;
                }
                catch (System.Exception ex)
                {
                    Debug.Log("ERROR: BannerBehaviour OnImageLoaded Exception: " + ex);
                }
            }
        }
        else{
            Debug.Log("BannerBehaviour ERROR: " + tr.Error);
            Image.texture = null;
        }
    }
}
