using System.Collections.Generic;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Picks scores from My Scores to put into a folder: every score not yet in it, with a check
/// toggle each. Confirming adds the checked ones and syncs the folder.
/// </summary>
public class AddToFolderPanelBehaviour : PanelBase
{
    public Text TitleText;
    public RectTransform Content;
    /// <summary>
    /// Line whose label shows "Composer - Title"; the toggle marks the score.
    /// </summary>
    public Toggle ScoreLinePrefab;
    public GameObject AddButton;

    private string folderName = "";
    private readonly Dictionary<Toggle, int> lines = new Dictionary<Toggle, int>();

    public void FillPopUp(string folderName)
    {
        this.folderName = folderName;
        TitleText.text = FolderNode.GetShortFolderName(folderName).Replace('_', ' ');

        TransformUtils.DestroyChildren(Content, true);
        lines.Clear();

        float top = 0;
        foreach (var item in PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.GetCabinetItems())
        {
            if (item.CheckIfInFolder(folderName))
                continue;

            var line = Instantiate(ScoreLinePrefab, Content);
            line.GetComponentInChildren<Text>().text = ShoppingItemBehaviour.CombineTitle(item.ComposerName.Get(), item.SongName.Get());
            line.SetIsOnWithoutNotify(false);
            line.onValueChanged.AddListener(_ => UpdateAddButton());
            lines.Add(line, item.SongId);

            var rect = line.GetRectTransform();
            rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, -top);
            top += rect.rect.height;
        }

        Content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, top);
        UpdateAddButton();
    }

    private void UpdateAddButton()
    {
        bool hasChecked = false;
        foreach (var line in lines.Keys)
            hasChecked |= line.isOn;
        AddButton.SetActive(hasChecked);
    }

    public void OnAddClick()
    {
        var songIds = new HashSet<int>();
        foreach (var line in lines)
        {
            if (line.Key.isOn)
                songIds.Add(line.Value);
        }

        if (songIds.Count > 0)
        {
            var foldersManager = BasicObjects.Instance.FoldersManager;
            PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.AddStoredSongsToFolder(songIds, folderName);
            foldersManager.SendFolderUpdateRequest(folderName);

            // The cabinet list changes too, so it is rebuilt when the folder view closes.
            foldersManager.ViewFolderMenu.NeedCabinetReload = true;
            if (ScreenManager.IsOpened(foldersManager.ViewFolderMenu))
                foldersManager.ViewFolderMenu.FillPopUp(folderName);
        }

        BasicObjects.Instance.ScreenManager.ClosePanel(this);
    }

    public void OnCloseClick()
    {
        BasicObjects.Instance.ScreenManager.ClosePanel(this);
    }
}
