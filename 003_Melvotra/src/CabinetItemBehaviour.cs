using System;
using System.Collections.Generic;
using System.Linq;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One score in My Scores, at the root, in the recent row or inside a folder: cover, names,
/// download state, recordings button and the selection check used by edit mode.
/// </summary>
public class CabinetItemBehaviour : MonoBehaviour
{
    public ShoppingItem Item;

    public RawImage Image;
    public Text ComposerText;
    public Text SongNameText;
    public Text DetailsText;
    public GameObject DownloadIndicator;
    public GameObject DownloadingIndicator;
    public GameObject RecordingsButton;
    public Text RecordingsCountText;
    public ImageCheckerBehaviour SelectionChecker;

    public bool IsInFolder { get; private set; }
    /// <summary>
    /// Recent-row cells are selected separately from the same score in the list.
    /// </summary>
    public bool IsRecent { get; set; }
    /// <summary>
    /// Position of the score in its folder; folder drags move it up and down.
    /// </summary>
    public int IndexInFolder;

    /// <summary>
    /// The cover is filled separately, by the item's UpdateTexture.
    /// </summary>
    public void Set(ShoppingItem item, bool isInFolder)
    {
        Item = item;
        IsInFolder = isInFolder;

        ComposerText.text = item.ComposerName.Get();
        SongNameText.text = item.SongName.Get();
        if (DetailsText != null)
            DetailsText.text = item.Instrument.Get() + " · " + item.DifficultyLevelShort.Get();

        DownloadIndicator.SetActive(!item.IsProductDownloaded && !item.IsDownloadingNow);
        DownloadingIndicator.SetActive(item.IsDownloadingNow);

        int recordingsCount = item.RecordingsDatas.Count + item.VideosDatas.Count;
        RecordingsButton.SetActive(recordingsCount > 0);
        if (RecordingsCountText != null)
            RecordingsCountText.text = recordingsCount.ToString();
    }

    public void SetTexture(Texture2D texture)
    {
        Image.texture = texture;
        BasicObjects.Instance.FrameRateManager.RequestRender();
    }

    public void UpdateSelectionMode()
    {
        bool isSelecting = SelectCabinetSongsButtonBehaviour.CurrentlySelecting;
        SelectionChecker.gameObject.SetActive(isSelecting);
        if (isSelecting && Item != null)
        {
            var selectedIds = IsRecent ? SelectCabinetSongsButtonBehaviour.CurrentlySelectedRecents : SelectCabinetSongsButtonBehaviour.CurrentlySelectedIds;
            SelectionChecker.IsChecked = selectedIds.Contains(Item.SongId);
        }
    }

    /// <summary>
    /// Only acts while the cabinet is in edit mode.
    /// </summary>
    public void OnSelectClick()
    {
        if (!SelectCabinetSongsButtonBehaviour.CurrentlySelecting || Item == null)
            return;

        SelectCabinetSongsButtonBehaviour.ChangeSelectionForItem(Item.SongId, IsRecent);
        UpdateSelectionMode();
    }

    public void OnRecordingsClick()
    {
        var panel = BasicObjects.Instance.ScreenManager.RecordingsPanel;
        BasicObjects.Instance.ScreenManager.OpenPanel(panel, false, true);
        panel.Set(Item);
    }

    /// <summary>
    /// Opens the score in the studio. A score that is not downloaded starts downloading instead,
    /// and a score that came with a subscription opens only while the subscription is active.
    /// </summary>
    public void OnPlayClick()
    {
        if (SelectCabinetSongsButtonBehaviour.CurrentlySelecting)
        {
            OnSelectClick();
            return;
        }

        var downloader = PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance;

        if (Item.IsDownloadingNow)
        {
            NativeWrapper.ShowAlert(VOCABULARY.DownloadInProgressTitle.Get(), VOCABULARY.DownloadInProgressText.Get());
            return;
        }

        if (Item.BySubscription && !AccessManager.Instance.Subscription.IsSubscriptionActive)
        {
            NativeWrapper.ShowAlert(VOCABULARY.SubscriptionExpiredTitle.Get(), VOCABULARY.SubscriptionExpiredText.Get());
            BasicObjects.Instance.ScreenManager.Scores.OnGoPremiumClick(new PurchaseSource(UILocation.MyScores));
            return;
        }

        if (!Item.IsProductDownloaded || !downloader.CanPlaySong(Item.SongId))
        {
            downloader.DownloadFullSongAsync(Item.SongId);
            Set(Item, IsInFolder);
            return;
        }

        string scoreOpenEvent = Item.BySubscription ? "iLogSubscriptionScoreOpen" : "iLogScoreOpen";
        MelvotraWWWForm form = new MelvotraWWWForm(scoreOpenEvent);
        form.AddField("email", PlayerPrefs.GetString("UserEmail"));
        form.AddField("songId", Item.SongId);
        form.AddField("platform", MyPlatform.GetCurrentPlatformString());
        form.AddField("openFromFolder", IsInFolder, false);
        RoyaltyTrackerBehaviour.Instance.EndSession();
        RoyaltyTrackerBehaviour.Instance.SubmitScoreOpen(form, scoreOpenEvent);

        // A score opened inside a folder brings the folder back when the studio closes, and lets
        // the folder's auto-play continue with the next score.
        var cabinet = BasicObjects.Instance.ScreenManager.Scores;
        StudioDataHolderBehaviour.Instance.StartingSongFromFolderName = IsInFolder ? cabinet.ViewFolderPanel.CurrentFolderName : "";
        AddToRecent(Item.SongId);
        cabinet.SaveCabinetScrollViewPosition();

        downloader.PlaySong(Item.SongId, Item.BySubscription, InstrumentDataConverter.GetInstrumentId(Item.Instrument.English));
    }

    /// <summary>
    /// Puts the score first in the recent list, without duplicates, as "id|id|…".
    /// </summary>
    private static void AddToRecent(int songId)
    {
        var recent = PlayerPrefs.GetString("CabinetRecentSongs", "").Split(SETTINGS.Separator, StringSplitOptions.RemoveEmptyEntries).ToList();
        string id = songId.ToString();
        recent.Remove(id);
        recent.Insert(0, id);
        PlayerPrefs.SetString("CabinetRecentSongs", string.Join(new string(SETTINGS.Separator), recent));
        PlayerPrefs.Save();
    }
}
