/*
 * Shows one song row of a music theory bundle: Set fills the title and free marker and starts the
 * cover download, and the try-for-free button downloads, warns, plays, or first saves the song to
 * the cabinet.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;

public class MusicTheorySongLineBehaviour : MonoBehaviour {

    public MusicTheoryDetailsPopupBehaviour DetailsPopup;
    public TMP_Text Title;
    public RawImageFadeInBehaviour Cover;
    public Text TryForFreeTxt;
    public GameObject FreeIndicator;

    string CoverURL;
    int SongId;
    bool Purchased;

    void Start()
    {
        Cover.Reset();
    }

    public void Set(BundleItemData bid, string shortSongName, bool purchased)
    {
        // Removes the "shortSongName : " prefix, e.g. "Scales : Major" with "Scales" becomes
        // "Major".
        Title.text = bid.Title.Replace(shortSongName + " : ", "");
        SongId = bid.SongId;
        Purchased = purchased;
        FreeIndicator.SetActive(bid.SongId == FreeScoresManager.FreeMusicTheorySongId);

        CoverURL = bid.CoverImageURL;
        if (!string.IsNullOrEmpty(CoverURL))
        {
            StartCoroutine(DownloadCoverCoroutine());
        }
    }

    IEnumerator DownloadCoverCoroutine()
    {
        MelvotraRequest tr = new TextureRequest(this, CoverURL, "DownloadCover");
        yield return tr.coroutine;

        yield return null;

        if (tr.Result != UnityWebRequest.Result.Success)
        {
            Debug.Log("MusicTheoryDetailsPopupBehaviour DownloadCoverCoroutine: WWW error: " + tr.Error);
            yield break;
        }

        // Guards against the cover object having been destroyed while the download was pending.
        if (Cover != null)
        {
            Cover.SetTextureWithFadeIn(tr.Texture);

            BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);
        }
    }

    public void OnTryForFreeClick()
    {
        if(ProductDownloaderBehaviour.Instance.CheckIfThisItemIsStored(SongId))
        {
            // -1 starts the download, values below 100 show an in-progress alert, and anything
            // else plays the stored song.
            int progress = ProductDownloaderBehaviour.Instance.CheckIfThisItemIsInCabinetAndGetDownloadProgress(SongId);
            if(progress == -1)
            {
                ProductDownloaderBehaviour.Instance.DownloadFullSongAsync(SongId);
            }
            else if(progress < 100)
            {
                NativeWrapper.ShowAlert(VOCABULARY.DownloadInProgressTitle.Get(), VOCABULARY.DownloadInProgressText.Get());
            }
            else
            {
                UnityEngine.Object.FindObjectOfType<MyCabinetMenuBehaviour>().ClickPlayButtonOnCabinetItem(SongId);
            }
        }
        else
        {
            // The preloader stays open until OnShoppingItemAddedToCabinet closes it, whatever the
            // outcome.
            BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader, false, true);
            ProductDownloaderBehaviour.Instance.SaveSongToCabinet(SongId, false, OnShoppingItemAddedToCabinet);
        }
    }

    public void OnShoppingItemAddedToCabinet(bool success, bool isBundle, int songId)
    {
        BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
        if (success)
        {
            // Downloads only after a successful save, using the ID passed back by the callback.
            ProductDownloaderBehaviour.Instance.DownloadFullSongAsync(songId);
        }
    }
}
