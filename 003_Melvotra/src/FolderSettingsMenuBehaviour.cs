/*
 * Settings panel for the folder currently shown by the view-folder panel. On opening it logs an
 * analytics event, scrolls to the top, shows or hides the sub-folder and share buttons, and loads
 * both toggle lines from per-folder PlayerPrefs without firing their handlers, then sizes itself.
 * Most action handlers close this panel first and then pass the work to the view-folder panel, the
 * folders manager or the edit manager. The toggle handlers ignore the new state and call the
 * view-folder panel's matching click method, which performs the change.
 */
using Melvotra;
using Melvotra.Framework;
using UnityEngine;

public class FolderSettingsMenuBehaviour : PanelBase
{
    [Header("References")]
    public SelectCabinetSongsButtonBehaviour EditManager;
    public ViewFolderPanelBehaviour ViewFolderMenu;

    [Header("UI")]
    public SoloChildContentFitter BottomPanel;
    public ScrollableContentBehaviour ScrollableConent;
    public LayoutBuilderBehaviour ItemsLayoutBuilder;

    public RectTransform CreateSubFolderButton;
    public RectTransform ShareFolderButton;
    public FolderSettingsToggleLineBehaviour PlaylistToggleLine;
    public FolderSettingsToggleLineBehaviour AutoplayToggleLine;

    [Header("Settings")]
    public float MinVerticalPanelPadding = 200;

    /// <summary>
    /// UpdateLayout picks one of these two values as the bottom panel's bottom padding, depending
    /// on whether the autoplay line's hint is expanded.
    /// </summary>
    public int BottomOffsetCollapsed;
    public int BottomOffsetExpanded;

    public override void OnOpened()
    {
        base.OnOpened();

        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.FolderSettings);

        ScrollableConent.Scroll.verticalNormalizedPosition = 1;

        // Sub-folders can be created only while the current folder's level is below 3; a level of
        // 3 or deeper hides the button.
        CreateSubFolderButton.gameObject.SetActive(FolderNode.GetFolderLevel(ViewFolderMenu.CurrentFolderName) < 3);

        bool teacherUI = AccessManager.Instance.UserType == AccessManager.UserTypes.TeacherVerified;
        bool studentUI = AccessManager.Instance.UserType == AccessManager.UserTypes.Student;

        // Only verified teachers and students see the share button.
        ShareFolderButton.gameObject.SetActive(teacherUI || studentUI);

        BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);

        PlaylistToggleLine.SetExpanded(false);
        // SetIsOnWithoutNotify keeps the restored value from reaching
        // OnPlaylistModeToggledHandler, which would flip the mode again. The key is the prefix
        // plus the folder name, and a missing key reads as 0, which means off.
        PlaylistToggleLine.AdvancedToggle.SetIsOnWithoutNotify(PlayerPrefs.GetInt("AutoPlayForFolder" + ViewFolderMenu.CurrentFolderName, 0) == 1);

        AutoplayToggleLine.SetExpanded(false);
        AutoplayToggleLine.AdvancedToggle.SetIsOnWithoutNotify(PlayerPrefs.GetInt("AutoPlayStartForFolder" + ViewFolderMenu.CurrentFolderName, 0) == 1);

        // Runs after both lines are collapsed, so the layout measures their collapsed heights.
        UpdateLayout();
    }

    [ContextMenu("UpdateLayout")]
    public override void UpdateLayout(bool hasResolutionChanged = false, bool hasOrientationChanged = false)
    {
        base.UpdateLayout(hasResolutionChanged, hasOrientationChanged);
        // Children are laid out before the bottom panel is resized, so the fitter works from their
        // current heights.
        ItemsLayoutBuilder.UpdateAllChildren();

        float parentHeight = this.GetRectTransform().parent.GetRectTransform().rect.height;
        BottomPanel.MaxDimmensions = new Vector2(0, parentHeight - MinVerticalPanelPadding);
        var padding = BottomPanel.Paddings;
        // Only the autoplay line decides this padding. Expanding the playlist line changes that
        // line's own height but not the padding.
        padding.bottom = AutoplayToggleLine.IsExpanded ? BottomOffsetExpanded : BottomOffsetCollapsed;
        BottomPanel.Paddings = padding;

        BottomPanel.UpdateSize();
    }

    public void OnPlaylistModeToggledHandler(bool state)
    {
        // The new state is not read; the view-folder panel's click method makes the change.
        ViewFolderMenu.OnAutoPlayClick();
    }

    public void OnPlaylistHintClickHandler()
    {
        // The popup is opened first, and SetData then fills in the localized title and text.
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.UniversalPopup, false, true);
        BasicObjects.Instance.ScreenManager.UniversalPopup.SetData(VOCABULARY.PlaylistModeTitle.Get(), VOCABULARY.PlaylistModeText.Get());
    }

    public void OnAutoplayToggledHandler(bool state)
    {
        ViewFolderMenu.OnAutoPlayStartClick();
    }

    public void OnAutoplayHintClickHandler()
    {
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.UniversalPopup, false, true);
        BasicObjects.Instance.ScreenManager.UniversalPopup.SetData(VOCABULARY.AutoPlayModeTitle.Get(), VOCABULARY.AutoPlayModeText.Get());
    }

    public void OnEditModeClickHandler()
    {
        // Closing first means edit mode starts with this panel already off screen.
        BasicObjects.Instance.ScreenManager.ClosePanel(this);
        EditManager.OnClick();
    }

    public void OnRenameFolderHandler()
    {
        BasicObjects.Instance.ScreenManager.ClosePanel(this);

        BasicObjects.Instance.FoldersManager.OnOpenRenameFolderClick();
    }

    public void OnCreateSubfolderHandler()
    {
        BasicObjects.Instance.ScreenManager.ClosePanel(this);

        BasicObjects.Instance.FoldersManager.OnOpenFolderCreationClick();
    }

    public void OnShareClickHandler()
    {
        BasicObjects.Instance.ScreenManager.ClosePanel(this);

        ViewFolderMenu.OnShareFolderClick();
    }

    public void OnAddToFolderClickHandler()
    {
        BasicObjects.Instance.ScreenManager.ClosePanel(this);

        ViewFolderMenu.OnAddToFolderClick();
    }

    public void OnSortByClick()
    {
        BasicObjects.Instance.ScreenManager.ClosePanel(this);
        ViewFolderMenu.OpenSortings();
    }

    public void OnCloseClickHandler()
    {
        BasicObjects.Instance.ScreenManager.ClosePanel(this);
    }
}
