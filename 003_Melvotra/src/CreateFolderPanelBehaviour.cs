/*
 * Panel that clears and focuses a folder-name field when opened, then passes the typed name to the
 * folders manager on confirm.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreateFolderPanelBehaviour : PanelBase
{
    public InputField FolderNameIF;

    public override void OnOpened()
    {
        base.OnOpened();

        // The field is cleared first so it never shows an earlier name; Select plus
        // ActivateInputField then puts the caret in it.
        FolderNameIF.text = "";

        FolderNameIF.Select();
        FolderNameIF.ActivateInputField();
    }

    public void OnCloseClickHandler()
    {
        BasicObjects.Instance.ScreenManager.ClosePanel(this);
    }

    public virtual void OnConfirmedHandler()
    {
        BasicObjects.Instance.FoldersManager.OnCreateFolderClick(FolderNameIF.text);
    }
}
