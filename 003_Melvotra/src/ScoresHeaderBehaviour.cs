/*
 * Header of the scores screen, made of a main row and an optional expandable part with sort and
 * view buttons. SetCollapsed and SetEditMode switch which buttons are visible and then call
 * UpdateLayout. UpdateLayout stretches the search field up to the right-hand button, moves the
 * main row below the safe-zone top padding and sets the header's height. A sort click highlights
 * its option and raises onSortingChanged, while a view click only raises onViewChanged.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class ScoresHeaderBehaviour : MonoBehaviour
{
    public SafeZoneBehaviour SafeZone;
    public GameObject Blur;

    public RectTransform MainPart;

    public GameObject NewFolderButton;
    public GameObject SyncButton;
    public GameObject EditButton;
    public GameObject TunerButton;
    public RectTransform SettingsButton;
    public GameObject FinishEditButton;

    public float SearchSpacing;
    public RectTransform Search;
    public RectTransform SortButton;
    public RectTransform CloseButton;

    public RectTransform MorePart;
    public CabinetSortingButtonBehaviour[] SortButtons;

    public VisualButtonBehaviour ListViewButton;
    public VisualButtonBehaviour GridViewButton;

    [Header("Expand")]
    [SerializeField] private bool isCollapsed = true;

    /// <summary>
    /// Height of the main row alone. UpdateLayout sets it even when the header is expanded.
    /// </summary>
    public float CollapsedHeaderHeight { get; private set; }

    private bool _isTunerEnabled;
    public bool IsTunerEnabled
    {
        get { return _isTunerEnabled; }
        set
        {
            _isTunerEnabled = value;
            UpdateTunerVisibility();
        }
    }

    public CabinetSortEvent onSortingChanged;
    public BoolUnityEvent onViewChanged;

    [ContextMenu("UpdateLayout")]
    public void UpdateLayout()
    {
        // The search field ends at the sort button when collapsed and at the close button when
        // expanded. It falls back to the settings button when that reference is empty.
        RectTransform rectForSearch = isCollapsed ? SortButton : CloseButton;
        if (rectForSearch == null)
            rectForSearch = SettingsButton;

        if (rectForSearch.gameObject.TryGetComponent(out TranslateBehaviour translate))
            translate.Awake();

        float searchRightPadding = default;
        // A visible button leaves a gap: with offsetMin.x -120 and SearchSpacing 10, the search
        // field's right edge goes to -130. A hidden button gives its own right edge instead.
        if (rectForSearch.gameObject.activeSelf)
            searchRightPadding = rectForSearch.offsetMin.x - SearchSpacing;
        else
            searchRightPadding = rectForSearch.offsetMax.x;

        Search.GetRectTransform().offsetMax = Search.GetRectTransform().offsetMax.GetChanged(xValue: searchRightPadding);

        if (SafeZone != null)
        {
            // The top safe-zone padding is negated to push the main row down, e.g. 44 becomes -44.
            float safeHeight = -SafeZone.LocalSafeZonePaddings.top;
            MainPart.anchoredPosition = new Vector2(MainPart.anchoredPosition.x, safeHeight);
        }

        CollapsedHeaderHeight = -MainPart.offsetMin.y;
        float height = CollapsedHeaderHeight;

        // When expanded, the more part sits right under the main row, and its bottom edge sets the
        // total height.
        if (MorePart != null && !isCollapsed)
        {
            MorePart.anchoredPosition = new Vector2(MorePart.anchoredPosition.x, MainPart.offsetMin.y);
            height = -MorePart.offsetMin.y;
        }

        this.GetRectTransform().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
    }

    public void SetEditMode(bool state)
    {
        if (FinishEditButton != null)
            FinishEditButton.SetActive(state);

        SettingsButton.gameObject.SetActive(!state);

        // The tuner also depends on edit selection, so its visibility is worked out again here.
        UpdateTunerVisibility();

        if (SortButton != null)
            SortButton.gameObject.SetActive(!state);

        UpdateLayout();

        if (EditButton != null)
            EditButton.SetActive(!state);
    }

    public void SetCollapsed(bool isCollapsed)
    {
        this.isCollapsed = isCollapsed;

        if (SortButton != null)
            SortButton.gameObject.SetActive(isCollapsed);

        CloseButton.gameObject.SetActive(!isCollapsed);

        if (SyncButton != null)
            SyncButton.SetActive(isCollapsed);

        if (EditButton != null)
            EditButton.SetActive(isCollapsed);

        UpdateTunerVisibility();

        if (SettingsButton != null)
            SettingsButton.gameObject.SetActive(isCollapsed);

        MorePart.gameObject.SetActive(!isCollapsed);

        if (Blur != null)
            Blur.SetActive(!isCollapsed);

        UpdateLayout();
    }

    private void UpdateTunerVisibility()
    {
        // Reads the static selection flag of SelectCabinetSongsButtonBehaviour, so the result
        // reflects that flag as of the last call.
        if (TunerButton != null)
            TunerButton.SetActive(IsTunerEnabled && !SelectCabinetSongsButtonBehaviour.CurrentlySelecting && isCollapsed);
    }

    public void OnSortClickHandler(CabinetSortingButtonBehaviour button)
    {
        HighlightSortOption(button.Sorting);

        onSortingChanged?.Invoke(button.Sorting);
    }

    public void HighlightSortOption(CABINET_SORTING sorting)
    {
        foreach (var button in SortButtons)
            button.MyState = button.Sorting == sorting ? VisualButtonBehaviour.State.Selected : VisualButtonBehaviour.State.Default;
    }

    public void OnViewModeClickHandler(bool isGrid)
    {
        onViewChanged?.Invoke(isGrid);
    }

    public void HighlightViewMode(bool isGrid = true)
    {
        ListViewButton.MyState = !isGrid ? VisualButtonBehaviour.State.Selected : VisualButtonBehaviour.State.Default;
        GridViewButton.MyState = isGrid ? VisualButtonBehaviour.State.Selected : VisualButtonBehaviour.State.Default;
    }

    [Serializable]
    public class CabinetSortEvent : UnityEvent<CABINET_SORTING>
    {
    }
}
