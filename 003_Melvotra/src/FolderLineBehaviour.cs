/*
 * Fills a purchased-folder row for the all-purchases panel and mirrors the row's selection into
 * the static AllPurchasesPanelBehaviour.SelectedFolderIds list, keyed by folder id.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FolderLineBehaviour : SynchronisationLineBehaviour
{

    public TextMeshProUGUI Name;
    public RawImage FolderIcon;

    public Texture2D SharedFolderIcon;

    public string FolderName;
    public int FolderId;
    public bool IsShared;
    public bool AlreadyImported;

    public void FillData(string folderName, int folderId, AllPurchasesPanelBehaviour allPurchasesPanel, bool isShared)
    {
        FolderName = folderName;
        FolderId = folderId;
        IsShared = isShared;

        this.allPurchasesPanel = allPurchasesPanel;

        // Only shared folders change the icon; for other folders it is not touched.
        if (IsShared)
        {
            FolderIcon.texture = SharedFolderIcon;
        }

        // Underscores in the stored name are displayed as spaces.
        Name.text = FolderName.Replace("_", " ");
    }

    public void FillData(PurchaseFolderData purchaseFolderData, AllPurchasesPanelBehaviour allPurchasesPanel)
    {
        FillData(purchaseFolderData.FolderName, purchaseFolderData.FolderId, allPurchasesPanel, purchaseFolderData.IsShared);
    }

    /// <summary>
    /// The Contains checks keep each id in the list at most once and make removal a no-op when the
    /// id is absent; the panel is notified either way.
    /// </summary>
    public override void UpdateSelectedList()
    {
        if (State == SelectState.Selected)
        {
            if (!AllPurchasesPanelBehaviour.SelectedFolderIds.Contains(FolderId))
            {
                AllPurchasesPanelBehaviour.SelectedFolderIds.Add(FolderId);
            }
        }
        else
        {
            if (AllPurchasesPanelBehaviour.SelectedFolderIds.Contains(FolderId))
            {
                AllPurchasesPanelBehaviour.SelectedFolderIds.Remove(FolderId);
            }
        }


        allPurchasesPanel.OnSelectedChanged();
    }
}
