using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One target folder in the copy/move panel, indented by its depth. A click checks or unchecks
/// it through the panel; folders that cannot be targets hide their checker.
/// </summary>
public class ChooseFolderLineBehaviour : MonoBehaviour
{
    public Text NameText;
    public ImageCheckerBehaviour ImageChecker;
    /// <summary>
    /// Indent per folder level below the top.
    /// </summary>
    public float LevelIndent = 60f;

    public string FolderName { get; private set; } = "";

    private CopyToFolderPanelBehaviour panel;

    public bool IsCheckerVisible
    {
        get => ImageChecker.gameObject.activeSelf;
        set => ImageChecker.gameObject.SetActive(value);
    }

    public void Set(FolderNode folderNode, CopyToFolderPanelBehaviour panel)
    {
        this.panel = panel;
        FolderName = folderNode.Key;
        NameText.text = FolderNode.GetShortFolderName(folderNode.Key).Replace('_', ' ');

        var nameRect = NameText.rectTransform;
        nameRect.offsetMin = new Vector2(nameRect.offsetMin.x + (FolderNode.GetFolderLevel(folderNode.Key) - 1) * LevelIndent, nameRect.offsetMin.y);

        ImageChecker.IsChecked = false;
        IsCheckerVisible = true;
    }

    /// <summary>
    /// The panel's fixed cabinet line is never Set, so it finds its panel among its parents.
    /// </summary>
    public void OnClick()
    {
        if (panel == null)
            panel = GetComponentInParent<CopyToFolderPanelBehaviour>();
        panel.OnFolderClick(this);
    }
}
