/*
 * Runs a demo onboarding flow whose Open methods each ask the shared screen manager to show one of
 * the assigned panels; leaving the flow opens the Discover panel. Instrument and level choices act
 * as single-choice groups: the button whose Id matches is marked Selected, every other button is
 * set to Default, and then the button for the next step is revealed. At start only the level
 * buttons are reset to Default. The chosen ids are kept only in the buttons' states.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DemoOnboardingControllerBehaviour : MonoBehaviour
{
    public SelectInstrumentsMenuBehaviour SelectInstrumentsMenu;

    public PanelBase LoginPanel;
    public PanelBase CreateAccountPanel;
    public PanelBase SelectInstrumentPanel;
    public PanelBase SelectLevelPanel;
    public PanelBase SelectStylePanel;

    public RectTransform InstrumentsContent;
    public SelectOptionButtonBehaviour InstrumentPrefab;

    /// <summary>
    /// OnInstrumentSelected compares each button's Id with the incoming id, so ids should be unique
    /// within this list, or several buttons end up Selected.
    /// </summary>
    public List<SelectOptionButtonBehaviour> OnBoardingInstrumentButtons;
    public List<LevelButtonRedesignBehaviour> OnBoardingLevelButtons;

    public Text StyleSelectionText;

    public GameObject SelectLevelButton;
    public GameObject SelectStyleButton;
    public GameObject DoneButton;

    private void Start()
    {
        InitScreens();
    }

    private void InitScreens()
    {
        // Only the level buttons are reset here. An empty list leaves nothing to do.
        for (int i = 0; i < OnBoardingLevelButtons.Count; i++)
        {
            OnBoardingLevelButtons[i].MyState = VisualButtonBehaviour.State.Default;
        }
    }

    public void OpenSelectStylePage()
    {
        BasicObjects.Instance.ScreenManager.OpenPanel(SelectStylePanel);
    }

    public void OpenSelectLevelPage()
    {
        BasicObjects.Instance.ScreenManager.OpenPanel(SelectLevelPanel);
    }

    public void OpenSelectInstrumentPage()
    {
        BasicObjects.Instance.ScreenManager.OpenPanel(SelectInstrumentPanel);
    }

    public void OpenCreateAccountPage()
    {
        BasicObjects.Instance.ScreenManager.OpenPanel(CreateAccountPanel);
    }

    public void OpenLoginPage()
    {
        BasicObjects.Instance.ScreenManager.OpenPanel(LoginPanel);
    }

    public void CloseOnBoarding()
    {
        // Leaving onboarding opens the screen manager's Discover panel. No onboarding panel is
        // closed one by one here.
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Discover);
    }

    public void OnInstrumentSelected(int instrumentId)
    {
        for (int i = 0; i < OnBoardingInstrumentButtons.Count; i++)
        {
            // Example: with button Ids 1, 2 and 3 and instrumentId 2, only the second button
            // becomes Selected. An id that matches no button leaves all of them Default but still
            // shows the level button.
            OnBoardingInstrumentButtons[i].MyState = OnBoardingInstrumentButtons[i].Id == instrumentId ? VisualButtonBehaviour.State.Selected : VisualButtonBehaviour.State.Default;
        }

        SelectLevelButton.SetActive(true);
    }


    public void OnLevelSelected(int levelId)
    {
        for (int i = 0; i < OnBoardingLevelButtons.Count; i++)
        {
            OnBoardingLevelButtons[i].MyState = OnBoardingLevelButtons[i].Id == levelId ? VisualButtonBehaviour.State.Selected : VisualButtonBehaviour.State.Default;
        }

        // Calling again with another id moves the selection without hiding the style button.
        SelectStyleButton.SetActive(true);
    }
}
