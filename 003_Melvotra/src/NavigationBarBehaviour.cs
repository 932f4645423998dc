/*
 * Bottom tab bar that highlights the current tab and opens the matching panel through the screen
 * manager. Tapping a tab whose panel is already the only open tab panel scrolls that panel to the
 * top instead. When the shop instrument is the music-theory one, Discover leads to the
 * music-theory panel and Search is disabled. UpdateMusicTheoryMode switches between the two modes
 * and moves the user off a panel that the new mode hides.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class NavigationBarBehaviour : MonoBehaviour
{
    public NavigationButtonBehaviour DiscoverButton;
    public NavigationButtonBehaviour SearchButton;
    public NavigationButtonBehaviour ScoresButton;
    public NavigationButtonBehaviour ProfileButton;

    public ControlButtonsBehaviour ControlButtons;

    /// <summary>
    /// Starts false, so the UpdateMusicTheoryMode call in Start only acts when music theory is
    /// already the shop instrument.
    /// </summary>
    private bool isMusicTheoryMode;

    public void Awake()
    {
        // Done in Awake so the control buttons are ready before any Start runs.
        if (ControlButtons != null)
            ControlButtons.Initialize();
    }

    public void Start()
    {
        UpdateMusicTheoryMode();
    }

    public void HighlightTab(NavigationTab tab)
    {
        DiscoverButton.SetHighlighted(tab == NavigationTab.Discover);
        SearchButton.SetHighlighted(tab == NavigationTab.Search);
        ScoresButton.SetHighlighted(tab == NavigationTab.Scores);
        ProfileButton.SetHighlighted(tab == NavigationTab.Profile);
    }

    public void OnDiscoverClick()
    {
        if (isMusicTheoryMode)
        {
            OpenOrGoToTop(BasicObjects.Instance.ScreenManager.MusicTheory);
            return;
        }

        OpenOrGoToTop(BasicObjects.Instance.ScreenManager.Discover);
    }

    public void OnSearchClick()
    {
        // The Search tab does nothing in music-theory mode.
        if (isMusicTheoryMode)
            return;

        OpenOrGoToTop(BasicObjects.Instance.ScreenManager.Search);
    }

    public void OnScoresClick()
    {
        OpenOrGoToTop(BasicObjects.Instance.ScreenManager.Scores);
    }

    public void OnProfileClick()
    {
        OpenOrGoToTop(BasicObjects.Instance.ScreenManager.Profile);
    }

    /// <summary>
    /// When the panel is already shown (open, with no other tab's panel open), a tap scrolls it to
    /// the top instead of opening it again.
    /// </summary>
    private void OpenOrGoToTop<T>(T panel) where T : PanelBase, IGoToTop
    {
        ScreenManager screens = BasicObjects.Instance.ScreenManager;
        // Counts the open tab panels. If Scores is open alone the count is 1, so it scrolls to the
        // top. If Scores is open together with Discover the count is 2, so the panel is opened
        // again.
        if (ScreenManager.IsOpened(panel) && new PanelBase[] { screens.Discover, screens.Search, screens.Scores, screens.Profile, screens.MusicTheory }.Count(ScreenManager.IsOpened) == 1)
        {
            panel.GoToTop();
            return;
        }

        BasicObjects.Instance.ScreenManager.OpenPanel(panel, true);
    }

    public enum NavigationTab
    {
        Discover,
        Search,
        Scores,
        Profile
    }

    public void UpdateMusicTheoryMode()
    {
        bool newMusicTheoryMode = BasicObjects.Instance.SettingsManager.GetShopInstrumentId() == InstrumentDataConverter.MusicTheoryID;

        // Only a change of mode acts, so repeated calls for the same instrument do nothing.
        if (isMusicTheoryMode != newMusicTheoryMode)
        {
            isMusicTheoryMode = newMusicTheoryMode;

            SearchButton.SetEnabled(!isMusicTheoryMode);

            if (isMusicTheoryMode)
            {
                // Search is redirected too, because it is disabled in this mode.
                if (ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.Discover) ||
                    ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.Search))
                {
                    OpenOrGoToTop(BasicObjects.Instance.ScreenManager.MusicTheory);
                }
            }
            else
            {
                if (ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.MusicTheory))
                {
                    OpenOrGoToTop(BasicObjects.Instance.ScreenManager.Discover);
                }
            }
        }
    }

    public void OnShopInstrumentChanged()
    {
        UpdateMusicTheoryMode();
    }
}
