/*
 * Shows one shared folder as a list row and handles opening and deleting it. Set fills the texts,
 * keeps the owning ConnectionDetailsPanelBehaviour for later clicks and records in PlayerPrefs
 * that this folder was shown. Opening either imports the folder into the cabinet and reports the
 * result through FolderImported, or jumps straight to a folder of the same name that is already
 * there.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SharedFolderLineBehaviour : MonoBehaviour
{
    public ConnectionDetailsPanelBehaviour ConnectionDetailsPanel;
    public SharedFolderData MyData;
    public TMP_Text FolderName;
    public Text Date;
    public TMP_Text NumberOfScores;

    public void Set(SharedFolderData myData, ConnectionDetailsPanelBehaviour connectionDetailsPanel)
    {
        MyData = myData;
        ConnectionDetailsPanel = connectionDetailsPanel;
        FolderName.text = MyData.FolderName;
        NumberOfScores.text = string.Format(VOCABULARY.TotalScores.Get(), myData.ScoresNumber);
        DateTime dt;
        bool isParsed = DateTime.TryParseExact(MyData.Date, SETTINGS.DATE_FORMAT, null, System.Globalization.DateTimeStyles.None, out dt);
        if (isParsed)
        {
            Date.text = ConnectionDetailsPanel.GetSharedElementDateString(dt);
        }
        else
        {
            Date.text = MyData.Date;
        }

        // The key is the prefix plus the id: folder 42 sets SharedFolderShownWithId42 to 1, and
        // Save writes it to disk at once.
        PlayerPrefs.SetInt("SharedFolderShownWithId"+myData.FolderId, 1);
        PlayerPrefs.Save();
    }

    public void OnDeleteClick()
    {
        // The folder is marked deleted in FoldersManager before the panel performs the deletion.
        BasicObjects.Instance.FoldersManager.MarkFolderAsDeletedOnServer(MyData.FolderId.ToString());
        ConnectionDetailsPanel.DeleteSharedFolder(MyData.FolderId, MyData.FolderName);
    }

    public void OnOpenClick()
    {
        // The cabinet check matches by folder name, not by id.
        bool isInCabinet = BasicObjects.Instance.FoldersManager.CheckIfThisFolderIsInCabinet(MyData.FolderName);
        if (!isInCabinet)
        {
            BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader, false, true);
            var importer = Melvotra.Framework.PersistentSingletonPrefab<SongImporterBehaviour>.Instance;
            List<int> scores = new List<int>();
            List<int> folders = new List<int>();
            folders.Add(MyData.FolderId);
            // Only this folder id is imported, with an empty score list; FolderImported runs when
            // the importer finishes.
            importer.ImportToCabinet(scores, folders, null, FolderImported);
        }
        else
        {
            // Both connection panels are closed before the scores screen opens on the folder.
            BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.Profile.MyConnectionsPanel.ConnectionDetailsPanel);
            BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.Profile.MyConnectionsPanel);
            BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Scores, true, false);
            BasicObjects.Instance.FoldersManager.OpenFolder(MyData.FolderName);
        }
        
    }
    
    public void FolderImported()
    {
        BasicObjects.Instance.ScreenManager.Scores.Reload();
        BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.UniversalPopup, false, true);
        BasicObjects.Instance.ScreenManager.UniversalPopup.SetData(
            VOCABULARY.FolderImportedTitle.Get(), 
            VOCABULARY.FolderImportedText.Get());
    }
}
