/*
 * Shows one shared annotation sheet as a list row and handles its open and delete buttons. Set
 * must run first: it fills the texts and stores the data and the owning
 * ConnectionDetailsPanelBehaviour, which both click handlers use.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class SharedAnnotationSheetLineBehaviour : MonoBehaviour
{
    public ConnectionDetailsPanelBehaviour ConnectionDetailsPanel;
    public SharedAnnotationSheetData MyData;
    public TMP_Text SheetName;
    public TMP_Text SongName;
    public Text Date;
    public Text SharingStatus;


    public void Set(SharedAnnotationSheetData myData, ConnectionDetailsPanelBehaviour connectionDetailsPanel)
    {
        MyData = myData;
        ConnectionDetailsPanel = connectionDetailsPanel;

        SheetName.text = MyData.SheetName;
        SongName.text = MyData.ComposerName + " - " + MyData.SongName;
        
        DateTime dt;
        // The date must match SETTINGS.DATE_FORMAT exactly. On success the panel formats it;
        // otherwise the raw string is shown.
        bool isParsed = DateTime.TryParseExact(MyData.Date, SETTINGS.DATE_FORMAT, null, System.Globalization.DateTimeStyles.None, out dt);
        if (isParsed)
        {
            Date.text = ConnectionDetailsPanel.GetSharedElementDateString(dt);
        }
        else
        {
            Debug.Break();
            Date.text = MyData.Date;
        }

        // Only status 1 reads as shared by me; any other value reads as shared with me.
        SharingStatus.text = myData.SharingStatus == 1 ? VOCABULARY.SharedByMe.Get() : VOCABULARY.SharedWithMe.Get();
    }

    /// <summary>
    /// Three cases by song. A downloaded product opens with AutoOpenScoreId set first, so the
    /// chosen score opens. A known product that is not downloaded starts a download unless one is
    /// already running, and the cabinet focuses on it. A song unknown to the downloader opens its
    /// shop details.
    /// </summary>
    public void OnOpenClick()
    {
        ShoppingItem item = Melvotra.Framework.PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.GetShoppingItem(MyData.SongId);
        if (item != null)
        {
            if (item.IsProductDownloaded)
            {

                ChooseLevelControllerBehaviour.AutoOpenScoreId = MyData.ScoreId;
                BasicObjects.Instance.ScreenManager.Scores.ClickPlayOnExistingOrCreated(item.SongId);
            }
            else
            {
                if (!item.IsDownloadingNow)
                {
                    Melvotra.Framework.PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.DownloadFullSongAsync(MyData.SongId);
                }
                BasicObjects.Instance.ScreenManager.Scores.FocusCabinetOnItem(item.SongId);
            }
            
        }
        else
        {
            BasicObjects.Instance.Shop.OpenScoreDetailsById(MyData.SongId, ShopStateBehaviour.ScoreType.Unknown, MyData.InstrumentId, new PurchaseSource(UILocation.SharedAnnotation, false));
        }
    }

    public void OnDeleteClick()
    {
        // Deletion is handed to the panel with both the sheet id and its song id.
        ConnectionDetailsPanel.DeleteSharedAnnotationSheet(MyData.SheetId, MyData.SongId);
    }
}
