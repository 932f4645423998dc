/*
 * Downloads a zip of tutorial videos, unpacks it into a local folder and reports progress to the
 * product downloader on the same object, but only for songs whose instrument matches instrument
 * 291. DownloadingTutorialVideosForSongId serves as the shared busy flag. The coroutine sets it
 * when it starts, each exit path puts it back to -1, and both the storage check and the start
 * method read it. The in-flight web request is kept in activeUWR so that the no-internet handler
 * can dispose it and stop the coroutine. Every completed run, failed or not, marks the item as
 * loaded and rewrites the shopping XML.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Melvotra.Framework;
using Melvotra.Utils;
using UnityEngine;
using UnityEngine.Networking;

public class MTTutorialVideoDownloaderBehaviour : MonoBehaviour, IInternetSensible {

    private string TutVideosURL = "https://content.example/MusicTheoryVideos/TutorialVideos.zip";

    private ProductDownloaderBehaviour ProductDownloader;

    string LocalVideosFolderName = "MTTutorialVideos";

    UnityWebRequest activeUWR;

    /// <summary>
    /// -1 means idle; any other value is the id of the song whose videos are being fetched.
    /// </summary>
    public int DownloadingTutorialVideosForSongId = -1;

    /// <summary>
    /// Static and shared by all instances; Start rewrites each entry in place into a full path
    /// under the local video folder.
    /// </summary>
    public static List<string> AllVideoNames = new List<string>() {"BeatEN.mp4" ,
    "BeatFR.mp4",
    "Poly1.mp4",
    "Poly2.mp4",
    "Read2.mp4",
    "Read11.mp4",
    "Read12.mp4",
    "Rythm.mp4",
    "Sing.mp4"};



    /// <summary>
    /// Mirrors the last progress value passed to the product downloader so it can be polled; it is
    /// not reset when a download ends.
    /// </summary>
    public float DownloadProgressOfCurrentDownload;

    void Start() {
        // Falls back to a ProductDownloaderBehaviour on the same GameObject; the coroutine calls
        // it without a null check.
        if (ProductDownloader == null) {
            ProductDownloader = GetComponent<ProductDownloaderBehaviour>();
        }
        for (int i = 0; i < AllVideoNames.Count; i++) {
            AllVideoNames[i] = Path.Combine(Path.Combine(FileUtils.GetRootAddress(), LocalVideosFolderName), AllVideoNames[i]);
        }

    }

    /// <summary>
    /// Returns true for any song that is not an instrument-291 item, including when no shopping
    /// item is found, because the flag then stays false. For a 291 item it returns false while a
    /// download runs, or when the folder or any listed video is missing.
    /// </summary>
    public bool CheckIfVideosAreStored(int songId) {
        bool isProductItemId291 = false;
        ShoppingItem shoppingItem = PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.GetShoppingItem(songId);
        if (shoppingItem != null) {
            if (shoppingItem.Instrument.English == InstrumentDataConverter.GetInstrumentName(291, LANGUAGE_CODE.En)) {
                isProductItemId291 = true;
            }
            else {
                return true;
            }
        }
        if (!isProductItemId291) {
            return true;
        }

        if (DownloadingTutorialVideosForSongId > 0) {
            Debug.Log("CheckIfVideosAreStored DownloadingTutorialVideosNow");
            return false;
        }
        //No downloads in progress
        string loaclVideosDir = Path.Combine(FileUtils.GetRootAddress(), LocalVideosFolderName);
        if (!Directory.Exists(loaclVideosDir)) {
            return false;
        }
        for (int i = 0; i < AllVideoNames.Count; i++) {
            // Path.Combine returns its second argument unchanged when that argument is rooted, so
            // this finds the file whether the entry is a bare name or already a full path from
            // Start.
            if (!File.Exists(Path.Combine(loaclVideosDir, AllVideoNames[i]))) {
                return false;
            }
        }
        return true;
    }
    
    public void DownloadTutorialVideos(int songId, float startProgress) {
        // Only one download runs at a time. A request made while busy shows a wait alert, and only
        // when the cabinet menu exists and the studio player is not playing.
        if (DownloadingTutorialVideosForSongId < 0) {
            StartCoroutine(DownloadTutorialVideosCoroutine(songId, startProgress));
        }
        else {
            if (FindObjectOfType<MyCabinetMenuBehaviour>() != null &&
                !StudioPlayerBehaviour.Instance.IsPlaying) {
                NativeWrapper.ShowAlert(VOCABULARY.PleaseWait.Get(), VOCABULARY.DownloadInProgressTitle.Get());
            }
        }
    }

    IEnumerator DownloadTutorialVideosCoroutine(int songId, float startProgress) {
        // Set before the first yield so that a call arriving mid-download sees the busy state.
        DownloadingTutorialVideosForSongId = songId;

        string loaclVideosDir = Path.Combine(FileUtils.GetRootAddress(), LocalVideosFolderName);
        // Old contents are wiped so that files left from an earlier partial extraction cannot pass
        // the storage check.
        if (Directory.Exists(loaclVideosDir)) {
            ProductDownloaderBehaviour.ClearInsideDirectory(loaclVideosDir);
        }
        else {
            Directory.CreateDirectory(loaclVideosDir);
        }
        ProductDownloader.MarkItemAsBeingDownloadedNow(songId);
        ProductDownloader.SetItemDownloadProgress(songId, startProgress);
        DownloadProgressOfCurrentDownload = startProgress;

        bool needZipRedownload = true;
        string zipName = Path.Combine(loaclVideosDir, "Tutorials.zip");
        // The whole request is repeated while the error text contains "timeout"; any other error
        // ends the coroutine.
        while (needZipRedownload) {
            using (var wwwr = new UnityWebRequest(TutVideosURL, UnityWebRequest.kHttpVerbGET)) {
                var dH = new DownloadHandlerFile(zipName);
                dH.removeFileOnAbort = true;
                wwwr.downloadHandler = dH;
                wwwr.disposeDownloadHandlerOnDispose = true;
                activeUWR = wwwr;
                var asyncOp = wwwr.SendWebRequest();
                needZipRedownload = false;
                while (!wwwr.isDone) {
                    // Web progress fills 90% of the range above startProgress: with startProgress
                    // 0.2 and half the bytes received, 0.2 + 0.8 × 0.5 × 0.9 = 0.56, topping out
                    // at 0.92.
                    ProductDownloader.SetItemDownloadProgress(songId, startProgress + (1 - startProgress) * wwwr.downloadProgress * 0.9f);
                    DownloadProgressOfCurrentDownload = startProgress + (1 - startProgress) * wwwr.downloadProgress * 0.9f;
                    yield return new WaitForSeconds(0.1f);
                }
                if (wwwr.result != UnityWebRequest.Result.Success) {
                    Debug.Log("Downloading zip error: " + wwwr.error);
                    if (wwwr.error.Contains("timeout")) {
                        Debug.Log("REDOWNLOADING ZIP");
                        needZipRedownload = true;
                    }
                    else {
                        // On a non-timeout failure the item is released, and the user is alerted
                        // only when the cabinet menu exists and the player is idle.
                        DownloadingTutorialVideosForSongId = -1;
                        ProductDownloader.MarkItemAsLoaded(songId);
                        ProductDownloader.UpdateXMLWithCurrentXMLShoppingItems();
                        if (FindObjectOfType<MyCabinetMenuBehaviour>() != null && !StudioPlayerBehaviour.Instance.IsPlaying) {
                            NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.NoInternetConnection.Get());
                        }
                        wwwr.Dispose();
                        yield return null;
                        Resources.UnloadUnusedAssets();
                        yield break;
                    }
                }
                wwwr.Dispose();

                activeUWR = null;


                yield return null;
            }
            yield return Resources.UnloadUnusedAssets();



        }
        //Loaded the zip

        while (StudioPlayerBehaviour.Instance != null && StudioPlayerBehaviour.Instance.IsPlaying) {
            // Extraction is held back, checked once per frame, until the studio player stops.
            yield return null;
        }

        //decompress
        int successfullExtraction = lzip.decompress_File(zipName, loaclVideosDir, new int[1], null, null, "ZIP_PASSWORD_PLACEHOLDER");

        // A negative result from decompress_File counts as failure, and the zip is then left in
        // the folder.
        if (successfullExtraction < 0) {
            //Failed to decompress
            DownloadingTutorialVideosForSongId = -1;
            ProductDownloader.MarkItemAsLoaded(songId);
            ProductDownloader.UpdateXMLWithCurrentXMLShoppingItems();
        }
        else {
            //Deleting the zipFile
            if (File.Exists(zipName)) {
                // The zip is removed only after a successful extraction, so only the unpacked
                // files remain.
                File.Delete(zipName);
            }
            yield return null;
            DownloadingTutorialVideosForSongId = -1;
            ProductDownloader.MarkItemAsLoaded(songId);
            ProductDownloader.UpdateXMLWithCurrentXMLShoppingItems();
        }
    }

    public void OnInternetNotAvailable() {
        OnInternetNotAvailableBool();
    }

    /// <summary>
    /// Disposes the tracked request and stops every coroutine on this behaviour. Returns true only
    /// when a download for a positive song id was under way and has now been released.
    /// </summary>
    public bool OnInternetNotAvailableBool() {
        Debug.Log("MTTutorialVideoDownloaderBehaviour: OnInternetNotAvailable StopAllCoroutines DownloadingTutorialVideosForSongId = " + DownloadingTutorialVideosForSongId);
        bool notAvailableNow = false;
        if (activeUWR != null) {
            activeUWR.Dispose();
            activeUWR = null;
        }
        StopAllCoroutines();
        if (DownloadingTutorialVideosForSongId > 0) {
            ProductDownloader.MarkItemAsLoaded(DownloadingTutorialVideosForSongId);
            ProductDownloader.UpdateXMLWithCurrentXMLShoppingItems();
            DownloadingTutorialVideosForSongId = -1;
            notAvailableNow = true;
        }

        return notAvailableNow;
    }

    public void OnInternetAvailable() {
       
    }
}
