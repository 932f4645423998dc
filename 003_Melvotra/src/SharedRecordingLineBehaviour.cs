/*
 * Shows one shared recording as a list row and plays it through the shared preview player. Set
 * fills the labels from a SharedRecordingData and resets the row to not playing. OnPlayClick
 * toggles playback and passes this row as the IPreviewPlayerClient, whose StartedLoading,
 * StartedPlaying and StoppedPlaying methods keep MyPlayingState and the button visuals in step.
 * Delete goes to the connection panel or to the studio initializer, and open goes to the
 * downloader or the shop.
 */
using System;
using System.Globalization;
using TMPro;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class SharedRecordingLineBehaviour : MonoBehaviour, IPreviewPlayerClient
{
    public ConnectionDetailsPanelBehaviour ConnectionDetailsPanel;
    public StudioInitializerBehaviour StudioInitializer;
    public SharedRecordingData MyData;
    public RectTransform MyRect;
    public Animator PlayButtonAnimator;
    public TMP_Text RecordingNameText;
    public TMP_Text SongNameText;
    public Text DateText;
    public GameObject OpenButton;

    /// <summary>
    /// Only RedesignLoading is null-checked before both objects are toggled, so RedesignPause must
    /// be assigned whenever RedesignLoading is.
    /// </summary>
    public GameObject RedesignLoading;
    public GameObject RedesignPause;

    /// <summary>
    /// Drives the play toggle, the stop calls on delete and unload, the visual restore in OnEnable
    /// and the render requests in Update.
    /// </summary>
    public PlayingState MyPlayingState;

    public void Set(
        SharedRecordingData myData,
        ConnectionDetailsPanelBehaviour connectionDetailsPanel,
        StudioInitializerBehaviour studioInitializer = null)
    {
        MyData = myData;
        ConnectionDetailsPanel = connectionDetailsPanel;
        StudioInitializer = studioInitializer;

        if (RedesignLoading != null)
        {
            RedesignLoading.SetActive(false);
            RedesignPause.SetActive(false);
        }

        // Underscores become spaces, so a title of "My_Take_1" shows as "My Take 1";
        // RecordingTitle must not be null.
        RecordingNameText.text = MyData.RecordingTitle.Replace("_", " ");

        // Whether DateText is assigned picks the layout: with a date field the row shows composer,
        // song and date, and without one it shows the share email instead.
        if (DateText != null)
        {
            SongNameText.text = MyData.ComposerName + " - " + MyData.SongName;
            DateTime dt;
            // The date must match SETTINGS.DATE_FORMAT exactly; when parsing fails, the stored
            // date string is shown as it is.
            if (DateTime.TryParseExact(MyData.Date, SETTINGS.DATE_FORMAT, null, DateTimeStyles.None, out dt))
            {
                DateText.text = ConnectionDetailsPanel.GetSharedElementDateString(dt);
            }
            else
            {
                DateText.text = MyData.Date;
            }
        }
        else
        {
            SongNameText.text = myData.ShareEmail;
        }
        StoppedPlaying();

        MyPlayingState = PlayingState.NotPlaying;
    }

    public void OnPlayClick()
    {
        // A flag is stored per recording; for id 42 the key is "RecordingStreamedWithId42", with a
        // value of 1, and it is saved at once.
        PlayerPrefs.SetInt("RecordingStreamedWithId" + MyData.RecordingId.ToString(), 1);
        PlayerPrefs.Save();

        Debug.Log("SharedRecordingLineBehaviour OnPlayClick " + gameObject.name);
        // In the studio, any current preview is stopped and every local recording row is reset to
        // not playing with its default play texture before this row acts.
        if (StudioInitializer != null)
        {
            PreviewPlayerBehaviour.Stop();

            for (int i=0; i<StudioInitializer.LocalRecBehaviours.Count; i++)
            {
                StudioInitializer.LocalRecBehaviours[i].MyPlayingState = PlayingState.NotPlaying;
                StudioInitializer.LocalRecBehaviours[i].PlayButton.texture = StudioInitializer.LocalRecBehaviours[i].PlayButtonTexture;
            }
        }

        // A row that is already playing stops the player; in any other state, the click starts
        // streaming.
        if (MyPlayingState == PlayingState.Playing)
        {
            PreviewPlayerBehaviour.Stop();
        }
        else
        {
            // An empty stream address is reported to the user as a network error rather than
            // attempted.
            if (!string.IsNullOrEmpty(MyData.StreamURL))
            {
                Debug.Log("Started Streaming...");
                Debug.Log("MyData.RecordingId=" + MyData.RecordingId.ToString());
                Debug.Log("MyData.RecordingTitle=" + MyData.RecordingTitle);
                Debug.Log("MyData.StreamURL=" + MyData.StreamURL);
                string streamURL = MyData.StreamURL;
                // Links stored under the "melvotra-s3" name are rewritten to "melvotra-recordings"
                // before signing, so older share entries still resolve to the bucket that holds
                // the recordings.
                if (streamURL.Contains("melvotra-s3"))
                {
                    streamURL = streamURL.Replace("melvotra-s3", "melvotra-recordings");
                }
                Debug.Log("streamURL=" + streamURL);
                // The URL is signed after the rewrite, using the region and bucket name from
                // AWSS3Manager.
                string url = AWSPresignedURLGenerator.GenerateWithURI(AWSS3Manager.bucketRegion, AWSS3Manager.bucketName, streamURL);

                Debug.Log("Computed presigned url");
                // The player receives the stored StreamURL, the signed URL and this row as the
                // client.
                PreviewPlayerBehaviour.Instance.Play(MyData.StreamURL, this, url);
            }
            else
            {
                NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.NoInternetConnection.Get());
            }
        }
    }

    public void StartedLoading()
    {
        Debug.Log("SharedRecordingLineBehaviour StartedLoading " + gameObject.name);
        MyPlayingState = PlayingState.Loading;
        if (PlayButtonAnimator != null)
        {
            PlayButtonAnimator.SetBool("Playing", false);
            PlayButtonAnimator.SetBool("Paused", false);
            PlayButtonAnimator.SetBool("Loading", true);
        }
        if (RedesignLoading != null)
        {
            RedesignLoading.SetActive(true);
            RedesignPause.SetActive(false);
        }

    }

    /// <summary>
    /// A successful load changes nothing here; the switch to playing visuals happens in
    /// StartedPlaying.
    /// </summary>
    void IPreviewPlayerClient.LoadingSuccessful()
    {

    }

    public void StartedPlaying()
    {
        Debug.Log("SharedRecordingLineBehaviour StartedPlaying " + gameObject.name);
        MyPlayingState = PlayingState.Playing;
        if (PlayButtonAnimator != null)
        {
            PlayButtonAnimator.SetBool("Playing", true);
            PlayButtonAnimator.SetBool("Paused", false);
            PlayButtonAnimator.SetBool("Loading", false);
        }

        if (RedesignLoading != null)
        {
            RedesignLoading.SetActive(false);
            RedesignPause.SetActive(true);
        }
    }

    public void StoppedPlaying()
    {
        MyPlayingState = PlayingState.NotPlaying;
        if (PlayButtonAnimator != null)
        {
            PlayButtonAnimator.SetBool("Playing", false);
            PlayButtonAnimator.SetBool("Paused", true);
            PlayButtonAnimator.SetBool("Loading", false);
        }
        if (RedesignLoading != null)
        {
            RedesignLoading.SetActive(false);
            RedesignPause.SetActive(false);
        }
    }

    /// <summary>
    /// In the studio, a row that is re-enabled while loading or playing reapplies those visuals, so
    /// they match the stored state.
    /// </summary>
    public void OnEnable()
    {
        if (StudioInitializer != null)
        {
            if (MyPlayingState == PlayingState.Loading)
            {
                StartedLoading();
            }
            else if (MyPlayingState == PlayingState.Playing)
            {
                StartedPlaying();
            }
        }
    }

    /// <summary>
    /// A row that is loading or playing stops the player first. If ConnectionDetailsPanel is set,
    /// it deletes by recording id; otherwise the studio initializer receives the row itself.
    /// </summary>
    public void OnDeleteClick()
    {
        if (MyPlayingState != PlayingState.NotPlaying)
        {
            PreviewPlayerBehaviour.Stop();
        }

        if (ConnectionDetailsPanel != null)
        {
            ConnectionDetailsPanel.DeleteSharedRecording(MyData.RecordingId);
        }
        else
        {
            if (StudioInitializer != null)
            {
                StudioInitializer.OnDeleteSharedRecording(this);
            }
        }
    }

    /// <summary>
    /// For a song that is already downloaded, the score id is set to open automatically and
    /// playback starts. Otherwise a download starts unless one is already running, and the cabinet
    /// focuses on the item. A song unknown to the downloader opens its shop page instead.
    /// </summary>
    public void OnOpenClick()
    {
        var item = PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.GetShoppingItem(MyData.SongId);
        if (item != null)
        {
            if (item.IsProductDownloaded)
            {
                ChooseLevelControllerBehaviour.AutoOpenScoreId = MyData.ScoreId;
                BasicObjects.Instance.ScreenManager.Scores.ClickPlayOnExistingOrCreated(item.SongId);
                return;
            }

            if (!item.IsDownloadingNow)
                PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.DownloadFullSongAsync(MyData.SongId);
            BasicObjects.Instance.ScreenManager.Scores.FocusCabinetOnItem(item.SongId);
        }
        else
        {
            BasicObjects.Instance.Shop.OpenScoreDetailsById(MyData.SongId, ShopStateBehaviour.ScoreType.Unknown, MyData.InstrumentId, new PurchaseSource(UILocation.SharedRecording));
        }
    }

    /// <summary>
    /// Stops this row's coroutines, and also stops the shared player when this row is loading or
    /// playing.
    /// </summary>
    public void Unload()
    {
        StopAllCoroutines();

        if (MyPlayingState != PlayingState.NotPlaying)
        {
            PreviewPlayerBehaviour.Stop();
        }
    }

    /// <summary>
    /// Render requests continue every frame while loading, so the loading visuals keep updating.
    /// </summary>
    public void Update()
    {
        if (MyPlayingState == PlayingState.Loading)
            BasicObjects.Instance.FrameRateManager.RequestRender(0.1f);
    }
}
