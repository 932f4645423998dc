/*
 * Settings panel of the scores screen. On opening it requests rendering, collapses the auto-sync
 * line, sets that line's toggle from the auto-sync manager without notifying, lays itself out and
 * logs an analytics event. The action buttons close this panel before opening the purchases popup,
 * folder creation or the scores screen's edit mode. Toggling auto-sync logs the new value and
 * stores it through the auto-sync manager.
 */
using Melvotra;
using Melvotra.Framework;
using UnityEngine;

public class MyScoresSettingsBehaviour : PanelBase
{
    public SoloChildContentFitter MyContentFitter;
    public LayoutBuilderBehaviour MyLayoutBuilder;

    public FolderSettingsToggleLineBehaviour AutoSynchToggleLine;

    public override void OnOpened()
    {
        base.OnOpened();

        BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);

        AutoSynchToggleLine.SetExpanded(false);
        // Set without notify, so restoring the saved value neither logs an event nor writes the
        // value back.
        AutoSynchToggleLine.AdvancedToggle.SetIsOnWithoutNotify(BasicObjects.Instance.AutoSynchManager.IsAutoSynch());

        UpdateLayout(false);

        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.MyScoresSettings);
    }

    public void OnSynchClick()
    {
        OnCloseClickHandler();

        BasicObjects.Instance.ScreenManager.Scores.OpenAllPurchasesPopup();
    }

    public void OnCreateFolderClick()
    {
        OnCloseClickHandler();

        BasicObjects.Instance.FoldersManager.OnOpenFolderCreationClick(true);
    }

    public void OnEditScoresClick()
    {
        OnCloseClickHandler();

        BasicObjects.Instance.ScreenManager.Scores.GetComponent<SelectCabinetSongsButtonBehaviour>().OnClick();
    }

    public void OnAutoSynchToggledHandler(bool state)
    {
        // The value goes out as "True" or "False", from bool.ToString().
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.AutoSynchSet, new System.Collections.Generic.Dictionary<string, string>()
        {
            { "Value", state.ToString()}
        });

        BasicObjects.Instance.AutoSynchManager.SetAutoSynch(state);
    }

    public void OnAutoSynchHintClickHandler()
    {
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.UniversalPopup, false, true);
        BasicObjects.Instance.ScreenManager.UniversalPopup.SetData(VOCABULARY.AutoSynchModeTitle.Get(), VOCABULARY.AutoSynchModeText.Get());
    }

    public override void UpdateLayout(bool hasResolutionChanged, bool hasOrientationChanged = false)
    {
        base.UpdateLayout(hasResolutionChanged, hasOrientationChanged);
        // Children are laid out first and the fitter runs after, so its size follows their new
        // heights.
        MyLayoutBuilder.UpdateAllChildren();
        MyContentFitter.UpdateSize();
    }

    public void OnCloseClickHandler()
    {
        BasicObjects.Instance.ScreenManager.ClosePanel(this);
    }
}
