using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One folder in My Scores: its short name, score count and cover. A click opens it, or selects
/// it in edit mode.
/// </summary>
public class CabinetFolderBehaviour : MonoBehaviour
{
    public Text NameText;
    public Text CountText;
    public CabinetFolderIconCoverBehaviour Cover;
    public ImageCheckerBehaviour SelectionChecker;

    /// <summary>
    /// Full folder path, e.g. "A>B".
    /// </summary>
    public string FolderName { get; private set; }

    public void Set(FolderNode node)
    {
        FolderName = node.Key;
        // Only the short name is shown, with underscores as spaces.
        NameText.text = FolderNode.GetShortFolderName(node.Key).Replace('_', ' ');

        int count = 0;
        foreach (var scores in node.GetPlainData().Values)
            count += scores.Count;
        if (CountText != null)
            CountText.text = count.ToString();

        Cover.SetFolderCovers(node);
    }

    public void UpdateSelectionMode()
    {
        bool isSelecting = SelectCabinetSongsButtonBehaviour.CurrentlySelecting;
        SelectionChecker.gameObject.SetActive(isSelecting);
        if (isSelecting)
            SelectionChecker.IsChecked = SelectCabinetSongsButtonBehaviour.CurrentlySelectedFolders.Contains(FolderName);
    }

    public void OnSelectClick()
    {
        if (!SelectCabinetSongsButtonBehaviour.CurrentlySelecting)
            return;

        SelectCabinetSongsButtonBehaviour.ChangeSelectionForFolder(FolderName);
        UpdateSelectionMode();
    }

    public void OnClick()
    {
        if (SelectCabinetSongsButtonBehaviour.CurrentlySelecting)
            OnSelectClick();
        else
            BasicObjects.Instance.FoldersManager.OpenFolder(FolderName);
    }
}
