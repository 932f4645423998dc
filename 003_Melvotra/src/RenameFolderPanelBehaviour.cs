/*
 * Rename variant of the folder creation panel. On opening it fills the name field and cover from
 * the folder currently viewed on the scores screen, and confirming hands the edited name to the
 * folders manager.
 */
using UnityEngine;

public class RenameFolderPanelBehaviour : CreateFolderPanelBehaviour
{
    public CabinetFolderIconCoverBehaviour Cover;

    public override void OnOpened()
    {
        base.OnOpened();

        SetFolder(BasicObjects.Instance.ScreenManager.Scores.ViewFolderPanel.CurrentFolderName);
    }

    public void SetFolder(string name)
    {
        SetFolder(FoldersManagerBehaviour.GetFolderNode(name));
    }

    public void SetFolder(FolderNode folderNode)
    {
        string name = folderNode.Key;

        // Shows the short name with underscores turned into spaces, e.g. a short name My_Songs
        // appears as My Songs.
        FolderNameIF.text = FolderNode.GetShortFolderName(name).Replace('_', ' ');
        Cover.SetFolderCovers(folderNode);
    }

    public override void OnConfirmedHandler()
    {
        BasicObjects.Instance.FoldersManager.OnRenameConfirmedHandler(FolderNameIF.text);
    }
}
