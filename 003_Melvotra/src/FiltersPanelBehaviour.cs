/*
 * Drives a search filters panel: marker dots and Clear All buttons follow the selections reported
 * by the search screen's FiltersManager, a second row of filters can be expanded or collapsed, and
 * at most one filter view is open at a time. Start refreshes the markers and then sets the first
 * expanded state. SetExpanded, EnableAdvancedFilters and UpdateExpandButton share CurrentState,
 * areAdvancedEnabled and isCollapseEnabled to decide the panel height and which expand icon shows.
 * OpenFilter and CloseCurrentFilter track the open view and its marked button, and closing ends
 * with a marker refresh. SetBottomRowLayout lays out the bottom row for three or four buttons, in
 * pixels on phones and in anchor fractions on tablets.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FiltersPanelBehaviour : MonoBehaviour
{
    public enum State
    {
        Collapsed,
        Animating,
        Expanded
    }

    /// <summary>
    /// ToggleExpanded ignores calls while this is Animating, and GetPanelHeight treats any value
    /// other than Expanded as collapsed.
    /// </summary>
    public State CurrentState { get; private set; }

    [Header("Markers")]
    public GameObject ComposerPhoneButtonMarker;
    public GameObject MusicStylePhoneButtonMarker;
    public GameObject LevelPhoneButtonMarker;
    public GameObject AccompanimentPhoneButtonMarker;
    /// <summary>
    /// The last four markers (TomFilter, Duration, Tempo, Key) form the bottom-row group that
    /// CheckHasAnyBottomMarker checks.
    /// </summary>
    public GameObject TomFilterPhoneButtonMarker;
    public GameObject DurationPhoneButtonMarker;
    public GameObject TempoPhoneButtonMarker;
    public GameObject KeyPhoneButtonMarker;

    [Space]
    public GameObject[] ClearAllButtons;

    public RectTransform MyTransform;
    public RectTransform[] Filters;
    List<float> XPositions = new List<float>();
    List<float> YPositions = new List<float>();
    List<Vector2> Sizes = new List<Vector2>();

    public bool PortraitMode = true;

    /// <summary>
    /// The view opened by OpenFilter, or null; only one is open at a time because OpenFilter closes
    /// the previous one first.
    /// </summary>
    GameObject CurrentlyOpenedFilter;
    /// <summary>
    /// Only the most recently marked button is kept, so CloseCurrentFilter restores the unmarked
    /// colours on that one alone.
    /// </summary>
    Image CurrentlyOpenedFilterButton;

    public GameObject CloseFiltersButton;

    //new for expansion/collapsing behaviour
    [Header("Expandable")]
    [SerializeField] bool isCollapseEnabled = true;
    /// <summary>
    /// The expand button is offered only when advanced filters are enabled and collapsing is
    /// allowed; after EnableAdvancedFilters(false) this is false whatever isCollapseEnabled holds.
    /// </summary>
    bool IsExpandButtonEnabled => areAdvancedEnabled && isCollapseEnabled;
    public GameObject ExpandingRow;
    /// <summary>
    /// Starts true, is changed only by EnableAdvancedFilters, and is read by SetExpanded's guard.
    /// </summary>
    bool areAdvancedEnabled = true;
    public GameObject ExpandButton;
    public Image ExpandButtonIcon;
    public Image ExpandButtonIconHighlighted;
    public List<RectTransform> BottomRowKeys;
    public RectTransform DurationDropdown;
    public RectTransform TempoDropdown;
    Color MarkedButtonBackgroundColor = new Color(0.57254905f, 0.62352943f, 0.6666667f);

    Color UnmarkedButtonTextPhoneColor = new Color(0.40784314f, 0.40784314f, 0.40784314f);

    Color UnmarkedButtonTextTabletColor = new Color(0.19607843f, 0.19607843f, 0.19607843f);




    /// <summary>
    /// Phone pixel rects for a three-button bottom row, with a 25 inset and a 7 gap. The third x is
    /// 25 + 2 × 198.67 + 2 × 7 = 436.34, which puts its right edge at 635.01. That matches the
    /// four-button row, whose last button ends at 487.75 + 147.25 = 635.
    /// </summary>
    private List<Rect> PhoneThreeButtonLayout = new List<Rect>()
    {
         new Rect(25f, 0, 198.67f, 70), //x, y, width, height
         new Rect(25f+ 198.67f + 7, 0, 198.67f, 70),
         new Rect(25f + (198.67f * 2) + (7 * 2), 0, 198.67f, 70),
     };

    private List<Rect> PhoneFourButtonLayout = new List<Rect>()
    {
         new Rect(25f, 0, 147.25f, 70), //x, y, width, height
         new Rect(25f+ 147.25f + 7f, 0, 147.25f, 70),
         new Rect(25f + (147.25f * 2) + (7f * 2), 0, 147.25f, 70),
         new Rect(25f + (147.25f * 3) + (7f * 3), 0, 147.25f, 70),
     };

    /// <summary>
    /// For each tablet button, x,y are applied as anchorMin and z,w as anchorMax, so the button
    /// stretches between those fractions of its parent.
    /// </summary>
    private List<Vector4> TabletThreeButtonLayout = new List<Vector4>()
    {
        new Vector4(0.02465104f, 0.2015071f, 0.3339858f, 0.9007214f),
        new Vector4(0.3455816f,  0.2015071f, 0.6548142f, 0.9007214f),
        new Vector4(0.6661631f,  0.2015071f, 0.9753489f, 0.9007214f),
    };

    private List<Vector4> TabletFourButtonLayout = new List<Vector4>()
    {
        new Vector4(0.02465104f, 0.2015071f, 0.2537532f,     0.9007214f),
        new Vector4(0.265349f,   0.2015071f, 0.494349f,     0.9007214f),
        new Vector4(0.5056979f,  0.2015071f, 0.7346511f,     0.9007214f),
        new Vector4(0.7462467f,  0.2015071f, 0.975349f,     0.9007214f),
    };

    /// <summary>
    /// x and y become the horizontal anchors of the Duration and Tempo dropdowns in the four-button
    /// tablet layout.
    /// </summary>
    private Vector2 TabletFourButtonContainerLayouts = new Vector2(0.3723021f, 0.6226041f);

    void Start()
    {
        if (CloseFiltersButton != null)
            CloseFiltersButton.SetActive(false);

        for (int i = 0; i < Filters.Length; i++)
        {
            XPositions.Add(Filters[i].anchoredPosition.x);
            YPositions.Add(Filters[i].anchoredPosition.y);
            Sizes.Add(new Vector2(Filters[i].sizeDelta.x, Filters[i].sizeDelta.y));
        }

        // Markers are refreshed before the expanded state is set, so the UpdateExpandButton call
        // inside SetExpanded sees current marker flags.
        UpdatePhoneFilterButtons();

        // With collapsing enabled the panel starts collapsed. Otherwise it starts expanded, and
        // SetExpanded(true) passes its guard because areAdvancedEnabled starts true.
        if (isCollapseEnabled)
            SetExpanded(false);
        else
        {
            SetExpanded(state: true);
            UpdateExpandButton();
        }
    }

    /// <summary>
    /// Nothing happens when the mode is unchanged. On tablets an open filter view is deactivated
    /// and then reactivated, which runs OnDisable and then OnEnable on its components; on phones
    /// only the flag changes.
    /// </summary>
    public void SetMode(bool portrait)
    {
        if (PortraitMode == portrait)
            return;

        PortraitMode = portrait;

        if (!SETTINGS.PhoneMode)
            if (CurrentlyOpenedFilter != null)
            {
                CurrentlyOpenedFilter.SetActive(false);
                CurrentlyOpenedFilter.SetActive(true);
            }
    }


    public void ToggleExpanded()
    {
        // Ignored mid-animation; otherwise a collapsed panel expands and an expanded one
        // collapses.
        if (CurrentState == State.Animating)
            return;
        SetExpanded(state: CurrentState == State.Collapsed);
    }

    public void SetExpanded(bool state)
    {
        // Two requests are refused: expanding while advanced filters are disabled, and collapsing
        // while advanced filters are enabled but collapsing is not. Collapsing with advanced
        // filters disabled goes through, and that is the path EnableAdvancedFilters(false) takes.
        if (state && !areAdvancedEnabled || !state && areAdvancedEnabled && !isCollapseEnabled) 
            return;

        // CurrentState must be set before GetPanelHeight and UpdateExpandButton, because both read
        // it; the search layout is refreshed last, after the panel height has changed.
        CurrentState = state ? State.Expanded : State.Collapsed;
        ExpandingRow.SetActive(state);
        this.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, GetPanelHeight());
        ExpandButtonIcon.transform.localRotation = Quaternion.Euler(0, 0, state ? 180 : 0);
        UpdateExpandButton();
        BasicObjects.Instance.ScreenManager.Search.UpdateLayout();
    }

    /// <summary>
    /// Enabling refreshes the expand button only when the panel is collapsed and leaves an expanded
    /// panel as it is. Disabling forces a collapse and then refreshes the button, which ends up
    /// hidden because IsExpandButtonEnabled is false.
    /// </summary>
    public void EnableAdvancedFilters(bool doEnable)
    {
        areAdvancedEnabled = doEnable;

        if (doEnable)
        {
            if (CurrentState != State.Collapsed)
                return;

            UpdateExpandButton();
        }
        else
        {
            SetExpanded(false);
            UpdateExpandButton();
        }
    }


    /// <summary>
    /// BottomRowKeys needs at least four entries, and the fourth is the one hideKey hides. Phones
    /// place buttons in pixels through anchoredPosition and sizeDelta, tablets through anchor
    /// fractions, and on tablets the Duration and Tempo dropdowns are re-anchored to match.
    /// </summary>
    public void SetBottomRowLayout(bool hideKey)
    {
        //hide key or not
        BottomRowKeys[3].gameObject.SetActive(!hideKey);

        if (hideKey)
        {
            if (SETTINGS.PhoneMode)
            {
                for(int i = 0; i < 3; i++)
                {

                    BottomRowKeys[i].anchoredPosition = new Vector2(PhoneThreeButtonLayout[i].x, PhoneThreeButtonLayout[i].y);
                    BottomRowKeys[i].sizeDelta = new Vector2(PhoneThreeButtonLayout[i].width, PhoneThreeButtonLayout[i].height);
                }
            }
            else
            {
                for (int i = 0; i < 3; i++)
                {
                    BottomRowKeys[i].anchorMin = new Vector2(TabletThreeButtonLayout[i].x, TabletThreeButtonLayout[i].y);
                    BottomRowKeys[i].anchorMax = new Vector2(TabletThreeButtonLayout[i].z, TabletThreeButtonLayout[i].w);
                }

                DurationDropdown.anchorMin = new Vector2(0.5f, 0);
                DurationDropdown.anchorMax = new Vector2(0.5f, 0);
                // With a top-right pivot on an anchor at x = 1, Tempo's right edge lines up with
                // the parent's right edge.
                TempoDropdown.pivot = new Vector2(1f, 1f);
                TempoDropdown.anchorMin = new Vector2(1f, 0);
                TempoDropdown.anchorMax = new Vector2(1f, 0);
            }
        }
        else //show all four
        {
            if (SETTINGS.PhoneMode)
            {
                for (int i = 0; i < 4; i++)
                {

                    BottomRowKeys[i].anchoredPosition = new Vector2(PhoneFourButtonLayout[i].x, PhoneFourButtonLayout[i].y);
                    BottomRowKeys[i].sizeDelta = new Vector2(PhoneFourButtonLayout[i].width, PhoneFourButtonLayout[i].height);
                }
            }
            else
            {
                for (int i = 0; i < 4; i++)
                {
                    BottomRowKeys[i].anchorMin = new Vector2(TabletFourButtonLayout[i].x, TabletFourButtonLayout[i].y);
                    BottomRowKeys[i].anchorMax = new Vector2(TabletFourButtonLayout[i].z, TabletFourButtonLayout[i].w);
                }

                DurationDropdown.anchorMin = new Vector2(TabletFourButtonContainerLayouts.x, 0);
                DurationDropdown.anchorMax = new Vector2(TabletFourButtonContainerLayouts.x, 0);
                // With a top-centre pivot, Tempo is centred on the anchor taken from
                // TabletFourButtonContainerLayouts.y.
                TempoDropdown.pivot = new Vector2(0.5f, 1f);
                TempoDropdown.anchorMin = new Vector2(TabletFourButtonContainerLayouts.y, 0);
                TempoDropdown.anchorMax = new Vector2(TabletFourButtonContainerLayouts.y, 0);
            }
        }
    }

    /// <summary>
    /// Acts only when the highlighted icon is assigned. At most one icon is active, and both are
    /// hidden when the expand button is not offered.
    /// </summary>
    void UpdateExpandButton()
    {
        //if collapsed and a bottom row filter is marked - show the highlighted icon, otherwise the normal one
        bool currentViewHasMarker = CurrentState == State.Collapsed && CheckHasAnyBottomMarker();

        if (ExpandButtonIconHighlighted != null)
        {
            ExpandButton.gameObject.SetActive(IsExpandButtonEnabled);
            ExpandButtonIcon.gameObject.SetActive(!currentViewHasMarker && IsExpandButtonEnabled);
            ExpandButtonIconHighlighted.gameObject.SetActive(currentViewHasMarker && IsExpandButtonEnabled);
        }
    }

    /// <summary>
    /// Fixed heights are used: on phones 167 expanded and 90 otherwise, on tablets 241.66 expanded
    /// and 158 otherwise.
    /// </summary>
    public float GetPanelHeight()
    {
        if (SETTINGS.PhoneMode)
        {
            if(CurrentState == State.Expanded)
                return 167f;
            else 
                return 90f;

        }
        else
        {
            if (CurrentState == State.Expanded)
                return 241.66f;
            else
                return 158f;
        }
    }


    /// <summary>
    /// Each marker mirrors FiltersManager.HasSelectedItems for its filter type. All markers must be
    /// set before CheckHasAnyMarker reads their activeSelf flags to decide the Clear All buttons.
    /// </summary>
    public void UpdatePhoneFilterButtons()
    {
        ComposerPhoneButtonMarker.SetActive(BasicObjects.Instance.ScreenManager.Search.FiltersManager.HasSelectedItems(FilterType.Composers));
        MusicStylePhoneButtonMarker.SetActive(BasicObjects.Instance.ScreenManager.Search.FiltersManager.HasSelectedItems(FilterType.MusicStyles));
        LevelPhoneButtonMarker.SetActive(BasicObjects.Instance.ScreenManager.Search.FiltersManager.HasSelectedItems(FilterType.Difficulty));
        AccompanimentPhoneButtonMarker.SetActive(BasicObjects.Instance.ScreenManager.Search.FiltersManager.HasSelectedItems(FilterType.Accompaniments));
        TomFilterPhoneButtonMarker.SetActive(BasicObjects.Instance.ScreenManager.Search.FiltersManager.HasSelectedItems(FilterType.TomFilters));
        DurationPhoneButtonMarker.SetActive(BasicObjects.Instance.ScreenManager.Search.FiltersManager.HasSelectedItems(FilterType.Duration));
        TempoPhoneButtonMarker.SetActive(BasicObjects.Instance.ScreenManager.Search.FiltersManager.HasSelectedItems(FilterType.Tempo));
        KeyPhoneButtonMarker.SetActive(BasicObjects.Instance.ScreenManager.Search.FiltersManager.HasSelectedItems(FilterType.Key));

        if (CheckHasAnyMarker())
        {
            foreach (GameObject b in ClearAllButtons)
                b.SetActive(true);
        }
        else
        {
            foreach (GameObject b in ClearAllButtons)
                b.SetActive(false);
        }

        UpdateExpandButton();
    }

    /// <summary>
    /// activeSelf reads each marker's own flag, so the result follows the last refresh even while a
    /// parent object is inactive.
    /// </summary>
    public bool CheckHasAnyMarker()
    {
        return ComposerPhoneButtonMarker.activeSelf || MusicStylePhoneButtonMarker.activeSelf ||
            LevelPhoneButtonMarker.activeSelf || AccompanimentPhoneButtonMarker.activeSelf || CheckHasAnyBottomMarker();
    }

    public bool CheckHasAnyBottomMarker()
    {
        return TomFilterPhoneButtonMarker.activeSelf || DurationPhoneButtonMarker.activeSelf ||
            TempoPhoneButtonMarker.activeSelf || KeyPhoneButtonMarker.activeSelf;
    }

    /// <summary>
    /// Colours the button as opened; CloseCurrentFilter later resets it to white with the phone or
    /// tablet text colour.
    /// </summary>
    public void MarkOpenedFilterButton(Image button)
    {
        button.color = MarkedButtonBackgroundColor;
        button.GetComponentInChildren<Text>().color = Color.white;
        CurrentlyOpenedFilterButton = button;
    }

    /// <summary>
    /// Closing first keeps a single view open and restores the previous button. The expand button
    /// is hidden afterwards because the refresh inside CloseCurrentFilter can turn it back on.
    /// </summary>
    public void OpenFilter(GameObject filter)
    {
        CloseCurrentFilter();
        filter.SetActive(true);
        CurrentlyOpenedFilter = filter;

        CloseFiltersButton.SetActive(true);
        ExpandButton.SetActive(false);
    }

    /// <summary>
    /// Works with nothing open, since each step checks for null. The close button is hidden, then
    /// the markers, Clear All buttons and expand button are refreshed, so selections made inside
    /// the filter show once it closes.
    /// </summary>
    public void CloseCurrentFilter()
    {
        if (CurrentlyOpenedFilter != null)
        {
            CurrentlyOpenedFilter.SetActive(false);
            CurrentlyOpenedFilter = null;
        }

        if (CurrentlyOpenedFilterButton != null)
        {
            CurrentlyOpenedFilterButton.color = Color.white;
            CurrentlyOpenedFilterButton.GetComponentInChildren<Text>().color = SETTINGS.PhoneMode ? UnmarkedButtonTextPhoneColor : UnmarkedButtonTextTabletColor ;
        }

        CloseFiltersButton.SetActive(false);
        UpdatePhoneFilterButtons();
        UpdateExpandButton();
    }
}
