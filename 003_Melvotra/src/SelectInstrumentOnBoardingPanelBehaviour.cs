/*
 * Onboarding panel for choosing an instrument. Opening it resets and lays out the selection
 * controller and logs an analytics event. The next button swaps to the user-level panel, and
 * UpdateSubInstrument stores the chosen ids on the registration object.
 */
using Melvotra;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;

public class SelectInstrumentOnBoardingPanelBehaviour : PanelBase
{
    public CompleteRegistrationBehaviour CompleteRegistration;
    public PanelBase SelectUserLevel;
    public SelectInstrumentControllerBehaviour Controller;

    public override void OnOpened()
    {
        base.OnOpened();

        Controller.ResetState();
        Controller.UpdateLayout();

        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.OnBoardingInstrumnetSelectionShown);
    }

    public override void UpdateLayout(bool hasResolutionChanged, bool hasOrientationChanged = false)
    {
        base.UpdateLayout(hasResolutionChanged, hasOrientationChanged);
        Controller.UpdateLayout();
    }

    public void OnNextClicked()
    {
        SwapPanel(SelectUserLevel);
    }

    public void UpdateSubInstrument(int instrumentId, int subIsntrumentId, bool isFinal)
    {
        // Each call overwrites both ids, so the latest choice is kept.
        CompleteRegistration.SelectedInstrumentId = instrumentId;
        CompleteRegistration.SelectedSubInstrumentId = subIsntrumentId;
    }
}
