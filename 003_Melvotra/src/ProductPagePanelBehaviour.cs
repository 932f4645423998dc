/*
 * Drives a shop product page. Given a song id or a ShoppingItem, it fills the header (names, cover
 * image, free marker, wishlist toggle), the collapsed and expanded detail views, the bottom
 * buttons and a scrollable score preview, loading quick data, full details, images, audio and
 * containing bundles through coroutines. SetShoppingItem is the central entry point, and the
 * loaders feed their results back into it; a second call with isSecondary set refreshes only the
 * parts that depend on details. Layout is computed by hand: UpdatePanelLayout stacks the header
 * texts and records HeaderMaxHeight, and OnScrolled then sizes the header between HeaderMinHeight
 * and that maximum while fading the collapsed content. OnOpened and OnClosed reset the shared
 * state (current item, HasDetails, pending requests and coroutines) around the button handlers for
 * wishlist, purchase, premium, share and cabinet downloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Melvotra;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

public class ProductPagePanelBehaviour : PanelBase
{
    /// <summary>
    /// How far the header may shrink below its maximum height before the collapsed info is fully
    /// faded out; HideInfoHeaderHeight is derived from it.
    /// </summary>
    [Header("Parameters")]
    public float MaxInfoOverlap;
    /// <summary>
    /// When set, the panel skips header setup and manual layout and only rescales the preview;
    /// ContentExpanded is then shown or hidden directly instead of through ExpandedScroll.
    /// </summary>
    public bool IsCombinedPanel;
    /// <summary>
    /// Kind of item this panel instance is meant for; GetShoppingItemCoroutine asks the shop to
    /// reopen details with the right type when a fetched item's kind differs.
    /// </summary>
    public ShopStateBehaviour.ScoreType ScoreType;

    public PreloaderWithDelayBehaviour LocalPreloader;

    /// <summary>
    /// Lowest header height while scrolling: the full height minus the collapsed content group's
    /// height, so scrolling can hide exactly that group. With a maximum of 400 and a group 120 high
    /// this is 280.
    /// </summary>
    public float HeaderMinHeight => HeaderMaxHeight - TransformUtils.GetRectTransform(CollapsedContentGroup.gameObject).rect.height;
    /// <summary>
    /// Header height at which the collapsed content alpha reaches 0; with a maximum of 400 and
    /// MaxInfoOverlap of 60 this is 340.
    /// </summary>
    public float HideInfoHeaderHeight => HeaderMaxHeight - MaxInfoOverlap;
    /// <summary>
    /// Written only by UpdatePanelLayout from the header rect while collapsed, so scroll-driven
    /// sizing uses the value from the last layout pass.
    /// </summary>
    public float HeaderMaxHeight { get; private set; }

    /// <summary>
    /// True once the shown item carries full details; SetShoppingItem compares it against incoming
    /// items to skip rebuilding the same song.
    /// </summary>
    public bool HasDetails { get; private set; }

    [Header("Header")]
    public SafeZoneBehaviour SafeZone;
    public LayoutBuilderBehaviour Header;
    public LayoutBuilderBehaviour HeaderTopPart;
    public Text ComposerName;
    public Text SongName;
    public Text CombinedName;
    public RawImage SongImage;
    public GameObject ImagePreloader;
    public GameObject FreeScoreMarker;
    public RectTransform HeaderBottomPart;
    public ProductPageButtonsLayoutBehaviour ButtonsGroup;
    public GameObject ShareButton;
    public AdvancedToggleBehaviour WishlistToggle;

    [Header("Content")]
    public CanvasGroup CollapsedContentGroup;
    public ProductPageDetailsSmallBehaviour ContentCollapsed;
    public GameObject ExpandedScroll;
    public ProductPageDetailsBigBehaviour ContentExpanded;

    [Header("Expand")]
    public Text ExpandText;
    public Image ExpandIcon;

    [Header("Preview")]
    public ScrollRect Scroll;
    public RectTransform ScrollViewportMask;
    public RectOffset ScrollPreviewPaddings;
    public RawImage ScorePreviewImage;
    public GameObject ScorePreviewPreloader;

    [Header("Bundle")]
    public LayoutBuilderBehaviour BundleLinesLayout;
    public BundleItemLineRedesignBehaviour BundleLinePrefab;
    public RectTransform PreviewHeader;
    public float PreviewHeaderSpacing = 24;
    public TMPro.TextMeshProUGUI PreviewComposerText;
    public TMPro.TextMeshProUGUI PreviewSongNameText;

    [Space]
    public AudioStreamButtonWithProgressBehaviour AudioStreamButton;
    public ProductPageBottomButtonsBehaviour PPBottomButtons;

    /// <summary>
    /// Each of these is snapped back to the top whenever the panel opens.
    /// </summary>
    public ScrollRect[] ScrollRectsToReset;

    /// <summary>
    /// DownloadManager id of the pending cover-image download; OnDowloadCompleted sets it to -1,
    /// and a non-negative value is stopped before a new image download starts.
    /// </summary>
    int downloadId;
    /// <summary>
    /// Kept so OnClosed can dispose a preview texture request that is still pending.
    /// </summary>
    private TextureRequest ScorePreviewRequest;
    /// <summary>
    /// The item currently shown; it is null after OnClosed, and ClearUnsetInfo only blanks the view
    /// while it is null.
    /// </summary>
    public ShoppingItem CurrentShoppingItem;
    private DebugConfig debug = new DebugConfig(DebugConfig.VerboseMode.Enabled);
    /// <summary>
    /// The header starts collapsed; in the expanded state it is anchored down to the bottom buttons
    /// instead of following the scroll.
    /// </summary>
    private bool isHeaderCollapsed = true;
    /// <summary>
    /// Blocks overlapping wishlist requests. OnClosed resets it because StopAllCoroutines can end a
    /// request before the coroutine clears it itself.
    /// </summary>
    private bool isChangingWishlistRequest;

    /// <summary>
    /// What the scroll area shows: nothing, one score image, a bundle's song list, or one bundle
    /// song's image under a preview header.
    /// </summary>
    enum PreviewMode
    {
        None,
        SongPreview,
        BundleSongs,
        BundlePreview,
    }

    public bool IsDownloadingNow;

    /// <summary>
    /// Handle of the running preview download, so that starting a new preview or going back from a
    /// bundle preview can stop the previous one.
    /// </summary>
    protected Coroutine downloadPreviewCoroutine;

    [SerializeField]
    public BoolUnityEvent onLayoutUpdated;
    /// <summary>
    /// Ensures the header parts are added to the Header layout only once per instance.
    /// </summary>
    private bool isHeaderInited = false;
    /// <summary>
    /// Purchase source reported with the product-page-opened event; when null, it is filled from
    /// the item's behaviour or, failing that, from the screen manager's basic source, and it then
    /// stays set across items.
    /// </summary>
    public PurchaseSource Source;
    /// <summary>
    /// Recorded on open so the opened event can report the loading time in seconds.
    /// </summary>
    private float openTimestamp;

    /// <summary>
    /// Registers the top part and the collapsed content as items of the Header layout and reserves
    /// bottom padding equal to the bottom part's height, rounded to whole units, so stacked content
    /// ends above it. It runs once and never on combined panels.
    /// </summary>
    private void InitHeader()
    {
        if (!IsCombinedPanel && !isHeaderInited)
        {
            Header.Add(HeaderTopPart.GetRectTransform());
            Header.Add(CollapsedContentGroup.gameObject.GetRectTransform());
            Header.Paddings.bottom = Mathf.RoundToInt(HeaderBottomPart.rect.height);
            isHeaderInited = true;
        }
    }

    public override void OnOpened()
    {
        base.OnOpened();
        // OnOpened puts the page into an empty, collapsed, loading look before any data arrives.
        HasDetails = false;

        ComposerName.text = "";
        SongName.text = "";
        CombinedName.text = "";
        if (SongImage != null)
            SongImage.texture = null;
        if (ImagePreloader != null)
            ImagePreloader.SetActive(true);
        if (FreeScoreMarker != null)
            FreeScoreMarker.SetActive(false);
        if (Header != null)
        {
            // Collapsing also forces a layout pass, which now runs with the emptied names.
            SetCollapsedHeaderState(true);
        }

        // Sharing is offered only on iOS, Android and in the editor.
        ShareButton.SetActive(MyPlatform.IOS || MyPlatform.EDITOR || MyPlatform.ANDROID);

        foreach (var scroll in ScrollRectsToReset)
        {
            // A normalized vertical position of 1 is the top of the scroll.
            scroll.verticalNormalizedPosition = 1;
        }

        if (ButtonsGroup != null)
        {
            ButtonsGroup.gameObject.SetActive(false);
        }
        // This also returns the preview mode to None and the content height to 0.
        ClearBundleItems();

        // Measured against this value when the opened event is tracked in SetShoppingItem.
        openTimestamp = Time.realtimeSinceStartup;
    }

    public override void OnClosed()
    {
        // OnClosed stops every coroutine on this behaviour, disposes the pending preview request
        // and drops the current item, so a later open starts clean.
        base.OnClosed();
        IsDownloadingNow = false;
        if (Header != null)
        {
            UpdateExpandView();
        }
        StopAllCoroutines();
        isChangingWishlistRequest = false;

        if (ScorePreviewRequest != null)
        {
            ScorePreviewRequest.Dispose();
            ScorePreviewRequest = null;
        }
        ScorePreviewImage.texture = null;
        ContentExpanded.ClearInBundlesShoppingItems();
        // When a non-bundle item closes while the masterpiece details screen is open, playback is
        // handed to that screen's audio button with this button's state and URL, so the audio
        // continues there.
        if (!IsCombinedPanel && CurrentShoppingItem != null && !CurrentShoppingItem.IsBundle && ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.MasterpieceDetails))
        {
            PreviewPlayerBehaviour.Instance.ChangeClient(BasicObjects.Instance.ScreenManager.MasterpieceDetails.AudioStreamButton, AudioStreamButton.MyState);
            BasicObjects.Instance.ScreenManager.MasterpieceDetails.AudioStreamButton.SetAudioURL(AudioStreamButton.MyUrl, false);
        }
        else
        {
            // In every other case, any preview audio stops.
            PreviewPlayerBehaviour.Stop();
        }
        ClearBundleItems();
        CurrentShoppingItem = null;
        HasDetails = false;
    }

    /// <summary>
    /// Destroys the instantiated bundle line objects and clears the layout's list of them, then
    /// returns the preview area to an empty, zero-height state.
    /// </summary>
    private void ClearBundleItems()
    {
        TransformUtils.DestroyChildren(BundleLinesLayout.transform);
        BundleLinesLayout.Clear();

        SetPreviewMode(PreviewMode.None);
        Scroll.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0);
    }

    /// <summary>
    /// Parameterless overload for UI events; the position argument is not used by the other
    /// overload either.
    /// </summary>
    public void OnScrolled()
    {
        OnScrolled(Vector2.zero);
    }

    public void OnScrolled(Vector2 normalizedPosition)
    {
        if (Header != null)
        {
            if (isHeaderCollapsed)
            {
                // The negated top offset of the scroll rect minus the content's top offset gives
                // the room the header may take. For example, a scroll top at -400 with content
                // moved up by 50 gives 350, which is then clamped between HeaderMinHeight and
                // HeaderMaxHeight.
                var newHeaderHeight = -Scroll.GetRectTransform().offsetMax.y - Scroll.content.offsetMax.y;
                newHeaderHeight = Mathf.Max(newHeaderHeight, HeaderMinHeight);
                newHeaderHeight = Mathf.Min(newHeaderHeight, HeaderMaxHeight);

                // The header is only resized when the clamped height actually differs from its
                // current height.
                if (newHeaderHeight != Header.GetRectTransform().rect.height)
                {
                    Header.GetRectTransform().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeaderHeight);
                }

                // Alpha runs linearly from 0 at HideInfoHeaderHeight to 1 at HeaderMaxHeight. With
                // a maximum of 400 and an overlap of 60, a height of 370 gives (370-340)/60 = 0.5,
                // and any height under 340 clamps to 0.
                var composerAlpha = (newHeaderHeight - HideInfoHeaderHeight) / (HeaderMaxHeight - HideInfoHeaderHeight);
                composerAlpha = Mathf.Clamp01(composerAlpha);
                CollapsedContentGroup.alpha = composerAlpha;
                // The group is deactivated once fully transparent and reactivated as soon as it
                // becomes visible, but only while an item is shown.
                if (CurrentShoppingItem != null && (composerAlpha > 0) != (CollapsedContentGroup.gameObject.activeSelf))
                    CollapsedContentGroup.gameObject.SetActive(composerAlpha > 0);
            }
        }
    }

    void SetPreviewMode(PreviewMode previewMode)
    {
        // Both the single-song and the bundle-song modes show the score image; the preview header
        // appears only for a bundle song, and the line list only for BundleSongs.
        var songPreviewMode = previewMode == PreviewMode.BundlePreview || previewMode == PreviewMode.SongPreview;

        ScorePreviewImage.gameObject.SetActive(songPreviewMode);
        PreviewHeader.gameObject.SetActive(previewMode == PreviewMode.BundlePreview);
        BundleLinesLayout.gameObject.SetActive(previewMode == PreviewMode.BundleSongs);

        if (songPreviewMode)
        {
            // Image modes jump to the top and place the image below the preview header plus
            // spacing for a bundle song, or at the top padding for a single song.
            Scroll.verticalNormalizedPosition = 1.0f;
            ScorePreviewImage.rectTransform.anchoredPosition = new Vector2(ScorePreviewImage.rectTransform.anchoredPosition.x, previewMode == PreviewMode.BundlePreview ? (PreviewHeader.offsetMin.y - PreviewHeaderSpacing) : ScrollPreviewPaddings.top);
        }
        else
        {
            // Other modes size the content to the line list plus margins: with a list 600 high and
            // a top offset of -20, the height is 600 + 40 = 640. ClearBundleItems then sets the
            // height to 0 after choosing None.
            Scroll.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, BundleLinesLayout.GetRectTransform().rect.height - 2 * BundleLinesLayout.GetRectTransform().offsetMax.y);
        }
    }

    public void OnWishlistClick()
    {
        StartCoroutine(ToggleWishlistCoroutine());
    }

    /// <summary>
    /// The toggle is optimistic: the flag flips before the request and is reverted on any failure.
    /// A click during a running request only resyncs the toggle to the current flag.
    /// </summary>
    IEnumerator ToggleWishlistCoroutine()
    {
        if (isChangingWishlistRequest)
        {
            UpdateWishlistButton();
            yield break;
        }
        var isAdding = !CurrentShoppingItem.IsInWishlist;
        CurrentShoppingItem.IsInWishlist = isAdding;
        isChangingWishlistRequest = true;

        var action = isAdding ? "iAddToWishlist" : "iRemoveFromWishlist";

        MelvotraWWWForm form = new MelvotraWWWForm(action);
        form.AddField("email", BasicObjects.Instance.SettingsManager.GetUserEmail());
        form.AddField("scoreId", CurrentShoppingItem.SongId);
        // The action name is used both as the form's action and as the request's name.
        MelvotraRequest tr = new MelvotraRequest(this, form.Form, "", 5, action, true);

        if (debug.IsVerbose)
            Debug.Log(form.Serialize());
        // A first-time notice follows an add unless the user chose "do not show again", which
        // stores 1 under that PlayerPrefs key.
        if (isAdding && PlayerPrefs.GetInt("WishlistMessageDismissed", 0) == 0)
        {
            BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.UniversalPopup);
            BasicObjects.Instance.ScreenManager.UniversalPopup.SetData(
                VOCABULARY.AddedToWishlistTitle.Get(),
                VOCABULARY.AddedToWishlistText.Get(),
                new UniversalPopupBehaviour.ButtonData()
                {
                    caption = VOCABULARY.OK.Get(),
                    callback = BasicObjects.Instance.ScreenManager.UniversalPopup.DefaultCallback
                },
                new UniversalPopupBehaviour.ButtonData()
                {
                    caption = VOCABULARY.DoNotShowAgain.Get(),
                    isHighlighted = true,
                    callback = () =>
                    {
                        PlayerPrefs.SetInt("WishlistMessageDismissed", 1);
                        BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.UniversalPopup);
                    }
                }
            );
        }

        // A blocking preloader covers the whole duration of the request.
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader);

        yield return tr.coroutine;

        BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);

        bool success = true;
        // Success needs a successful transport result, parsed JSON without errors, and a first
        // element equal to 1; otherwise the second element is logged as the server's message.
        if (tr.Result != UnityWebRequest.Result.Success)
        {
            success = false;
            Debug.LogError(tr.Error);
        }

        string originalResponse;
        var jsonStatus = ProductDownloaderBehaviour.GetJSONObjectIfNoErrors(tr, out originalResponse, debug.IsVerbose);

        if (jsonStatus == null)
        {
            success = false;
        }
        else if (jsonStatus.list[0].n != 1)
        {
            success = false;
            Debug.LogError(jsonStatus.list[1].str);
        }

        if (success)
        {
            if (debug.IsVerbose)
                Debug.Log(action + " :\n" + originalResponse);

            // On success, cached shop pages are cleared and the discover wishlist section is
            // refreshed so that other screens pick up the change; the change is then tracked.
            Melvotra.Framework.PersistentSingletonPrefab<ShopStateBehaviour>.Instance.ClearPages();
            BasicObjects.Instance.ScreenManager.Discover.UpdateWishlistSection();
            Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(
            isAdding ? MixPanelEvents.AddedToWishlist : MixPanelEvents.RemovedFromWishlist,
                new Dictionary<string, string> { { "Email", BasicObjects.Instance.SettingsManager.GetUserEmail() }, { "Song Id", CurrentShoppingItem.SongId.ToString() } });

        }
        else
        {
            // Every failure restores the previous flag and resyncs the toggle.
            CurrentShoppingItem.IsInWishlist = !isAdding;
            UpdateWishlistButton();
        }

        // Released on both the success and the failure path.
        isChangingWishlistRequest = false;
    }

    public void UpdateWishlistButton()
    {
        if (WishlistToggle != null)
        {
            if (CurrentShoppingItem != null)
            {
                bool isPurchased = false;
                // The toggle is hidden for free scores and for songs that IAPManager.IsPurchased
                // reports, since those cannot usefully be wishlisted.
                var isCurrentFree = FreeScoresManager.CheckIfScoreIsFree(CurrentShoppingItem.SongId);
                var isPurchaseCanceled = IAPManager.IsPurchased(CurrentShoppingItem.SongId);
                if (isCurrentFree || isPurchased || isPurchaseCanceled)
                {
                    WishlistToggle.gameObject.SetActive(false);
                }
                else
                {
                    WishlistToggle.gameObject.SetActive(true);
                    // Sets the toggle through its no-notify setter to match the item's current
                    // wishlist flag.
                    WishlistToggle.SetIsOnWithoutNotify(CurrentShoppingItem.IsInWishlist);
                }
            }
            else
            {
                WishlistToggle.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Combined panels only rescale the preview, while others rerun the full layout. Both then
    /// raise the scroll's bottom edge above the bottom buttons and set the viewport mask's bottom
    /// offset to the negated value, so with buttons 120 high the scroll gets 120 and the mask gets
    /// -120.
    /// </summary>
    public override void UpdateLayout(bool hasResolutionChanged, bool hasOrientationChanged = false)
    {
        base.UpdateLayout(hasResolutionChanged, hasOrientationChanged);
        if (IsCombinedPanel)
            RescaleScorePreview();
        else
            UpdateAllLayout();

        Scroll.GetRectTransform().offsetMin = Scroll.GetRectTransform().offsetMin.GetChanged(y: PPBottomButtons.GetRectTransform().rect.height);
        if (ScrollViewportMask != null)
            ScrollViewportMask.offsetMin = ScrollViewportMask.offsetMin.GetChanged(y: -Scroll.GetRectTransform().offsetMin.y);
    }

    public void UpdateAllLayout()
    {
        // The expanded scroll is visible only while the header is expanded; after that, the header
        // stack and the preview are recomputed.
        ExpandedScroll.SetActive(!isHeaderCollapsed);

        UpdatePanelLayout();
        RescaleScorePreview();
    }

    public void UpdatePanelLayout()
    {
        if (isHeaderCollapsed)
        {
            InitHeader();

            // Texts are stacked top-down by hand: the position starts at the negated top padding
            // and drops by each visible text's preferred height. Either the combined name is
            // placed alone, or the composer name and then the song name with spacing before it.
            float currentPosition = -HeaderTopPart.Paddings.top;

            if (CombinedName != null && CombinedName.gameObject.activeSelf)
            {
                CombinedName.rectTransform.offsetMax = CombinedName.rectTransform.offsetMax.GetChanged(y: currentPosition);
                CombinedName.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, CombinedName.preferredHeight);
                currentPosition -= CombinedName.preferredHeight;
            }
            else
            {
                if (ComposerName != null && ComposerName.gameObject.activeSelf)
                {
                    ComposerName.rectTransform.offsetMax = ComposerName.rectTransform.offsetMax.GetChanged(y: currentPosition);
                    ComposerName.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, ComposerName.preferredHeight);
                    currentPosition -= ComposerName.preferredHeight;
                }
                if (SongName != null && SongName.gameObject.activeSelf)
                {
                    currentPosition -= HeaderTopPart.Spacings.y;
                    SongName.rectTransform.offsetMax = SongName.rectTransform.offsetMax.GetChanged(y: currentPosition);
                    SongName.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, SongName.preferredHeight);
                    currentPosition -= SongName.preferredHeight;
                }
            }
            // Example: top padding 20, composer 40, spacing 8, song 50 and bottom padding 16 end
            // at -134, so the top part becomes 134 high.
            currentPosition -= HeaderTopPart.Paddings.bottom;
            HeaderTopPart.GetRectTransform().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, -currentPosition);

            // The header's top padding follows the safe zone's top inset, or is 0 without a safe
            // zone.
            Header.Paddings.top = SafeZone != null ? SafeZone.LocalSafeZonePaddings.top : 0;
            // After the header items are re-laid out, the expanded scroll's top is aligned with
            // the collapsed content's top edge, and the header's resulting height becomes
            // HeaderMaxHeight.
            Header.UpdateAddedItems();

            ExpandedScroll.GetRectTransform().offsetMax = ExpandedScroll.GetRectTransform().offsetMax.GetChanged(y: CollapsedContentGroup.gameObject.GetRectTransform().offsetMax.y);

            HeaderMaxHeight = Header.GetRectTransform().rect.height;

            // The local preloader starts below the top part only when some name text is present;
            // with all names blank it starts at the top.
            var preloaderOffset = 0f;
            if (!string.IsNullOrWhiteSpace(ComposerName.text) || !string.IsNullOrWhiteSpace(SongName.text) || !string.IsNullOrWhiteSpace(CombinedName.text))
            {
                preloaderOffset = HeaderTopPart.GetRectTransform().offsetMin.y;
            }
            LocalPreloader.GetRectTransform().offsetMax = LocalPreloader.GetRectTransform().offsetMax.GetChanged(y: preloaderOffset);
        }

        // These two run in both header states.
        UpdateExpandView();
        UpdateScrollSize();
    }

    public void UpdateScrollSize()
    {
        // The scroll fills the space between the header's bottom and the top of the bottom
        // buttons, and the preview is then refitted to the new width.
        Scroll.GetRectTransform().offsetMax = new Vector2(Scroll.GetRectTransform().offsetMax.x, -Header.GetRectTransform().rect.height);
        Scroll.GetRectTransform().offsetMin = new Vector2(Scroll.GetRectTransform().offsetMin.x, PPBottomButtons.GetRectTransform().rect.height);
        RescaleScorePreview();
    }

    public void ToggleExpandHeader()
    {
        SetCollapsedHeaderState(!isHeaderCollapsed);
    }

    public void SetCollapsedHeaderState(bool isCollapsed)
    {
        isHeaderCollapsed = isCollapsed;

        var rectTransform = Header.GetRectTransform();
        // Collapsed: the bottom anchor moves to the top so the header's own height applies, and
        // the layout is forced. Expanded: the header stretches down to just above the bottom
        // buttons.
        if (isCollapsed)
        {
            rectTransform.anchorMin = new Vector2(rectTransform.anchorMin.x, 1);
            // ForceUpdateLayout also scrolls to the top and raises onLayoutUpdated with false.
            ForceUpdateLayout();
        }
        else
        {
            rectTransform.anchorMin = new Vector2(rectTransform.anchorMin.x, 0);
            rectTransform.offsetMin = new Vector2(rectTransform.offsetMin.x, PPBottomButtons.GetRectTransform().rect.height);
        }

        // Collapsed details show only while the header is collapsed and an item is present.
        ContentCollapsed.gameObject.SetActive(isHeaderCollapsed && CurrentShoppingItem != null);
        ExpandedScroll.SetActive(!isHeaderCollapsed);

        UpdateExpandView();
    }

    public void UpdateExpandView()
    {
        ExpandText.text = isHeaderCollapsed ? VOCABULARY.ShowMore.Get() : VOCABULARY.ShowLess.Get();
        // The icon is unrotated while collapsed and turned 180 degrees while expanded.
        ExpandIcon.transform.localRotation = Quaternion.Euler(0, 0, isHeaderCollapsed ? 0 : 180);
    }

    public void ClearUnsetInfo()
    {
        // This returns early while an item is shown, so only an empty panel gets the loading look;
        // it ends by raising the layout event with false and hiding the bottom buttons.
        if (CurrentShoppingItem != null)
            return;
        if (ContentCollapsed != null)
        {
            ContentCollapsed.gameObject.SetActive(false);
        }
        if (IsCombinedPanel)
        {
            ContentExpanded.gameObject.SetActive(false);
        }
        ContentExpanded.Clear();
        if (SongImage != null)
            SongImage.texture = null;
        if (ImagePreloader != null)
            ImagePreloader.SetActive(true);
        if (FreeScoreMarker != null)
            FreeScoreMarker.SetActive(false);
        if (WishlistToggle != null)
            WishlistToggle.gameObject.SetActive(false);
        if (ButtonsGroup != null)
        {
            ButtonsGroup.UpdateLayout();
        }
        ScorePreviewImage.texture = null;

        OnLayoutUpdated(false);
        PPBottomButtons.gameObject.SetActive(false);
    }

    public void SetShoppingItem(int songId)
    {
        // Skips when the same song is already shown with details. Otherwise it clears the page,
        // starts the preloader after a short delay, and fetches the quick item by id, which comes
        // back through the object overload.
        if (CurrentShoppingItem != null && CurrentShoppingItem.SongId == songId && HasDetails == true)
            return;
        ClearBundleItems();
        ClearUnsetInfo();

        if (LocalPreloader != null)
        {
            LocalPreloader.StartWithDelay(PreloaderDelayType.ShortDelay);
        }
        
        StartCoroutine(GetShoppingItemCoroutine(songId));
    }

    public virtual void SetShoppingItem(ShoppingItem shoppingItem, bool isSecondary = false)
    {
        // Decides whether this pass raises a final layout event and tracks the opening; it is
        // lowered below when more data is still to come.
        var hasDetails = shoppingItem != null && shoppingItem.HasDetails;

        // For the same song, the page is not rebuilt if details are already held or the incoming
        // item has none; only the layout event is re-raised.
        if (CurrentShoppingItem != null && CurrentShoppingItem.SongId == shoppingItem.SongId)
        {
            if (HasDetails || !shoppingItem.HasDetails)
            {
                OnLayoutUpdated(hasDetails);
                return;
            }
        }

        if (LocalPreloader != null)
        {
            if (hasDetails)
            {
                // The preloader fades out when details are present, or reappears after a short
                // delay otherwise.
                LocalPreloader.FadeOutAndDisable();
            }
            else
            {
                LocalPreloader.StartWithDelay(PreloaderDelayType.ShortDelay);
            }
        }

        ClearBundleItems();

        // Bundles that are not bands have no score preview or audio; they show their song list
        // instead.
        bool isPreviewDisabled = shoppingItem.IsBundle && !shoppingItem.IsBand;
        if (shoppingItem.IsMasterpiece)
        {
            // Masterpiece items are not kept as current: the name and image are shown, and the
            // item is fetched again by id, whose result re-enters this method.
            ClearUnsetInfo();
            SetNameAndImage(shoppingItem);
            ForceUpdateLayout(false);
            StartCoroutine(GetShoppingItemCoroutine(shoppingItem.SongId));
            return;
        }
        CurrentShoppingItem = shoppingItem;
        HasDetails = CurrentShoppingItem.HasDetails;

        // isSecondary marks the call back from DownloadDetailsCoroutine, which leaves the header,
        // wishlist, buttons, containing bundles and bottom-button visibility as they were.
        if (!isSecondary)
        {
            ContentExpanded.Clear();
            if (!IsCombinedPanel || shoppingItem.IsBundle && !shoppingItem.IsBand)
            {
                SetNameAndImage(shoppingItem);
            }

            if (FreeScoreMarker != null)
                FreeScoreMarker.SetActive(shoppingItem.IsFree);

            UpdateWishlistButton();

            if (ButtonsGroup != null)
            {
                ButtonsGroup.UpdateLayout();
            }

            ScorePreviewImage.texture = null;

            // Songs that belong to bundles load their containing bundles, and this pass is then
            // reported as not final and the opening is not tracked here.
            if (CurrentShoppingItem.IsPartOfBundle)
            {
                DownloadContainingBundles();
                hasDetails = false;
            }

            PPBottomButtons.gameObject.SetActive(true);
        }

        // Audio is set up only for non-bundles and bands.
        if (!CurrentShoppingItem.IsBundle || CurrentShoppingItem.IsBand)
        {
            UpdateAudioStream(isSecondary);
        }

        if(!IsCombinedPanel)
        {
            // Collapsed details stay hidden while the header has faded them out.
            ContentCollapsed.gameObject.SetActive(CollapsedContentGroup.alpha > 0);
            ContentCollapsed.SetData(shoppingItem);
        }
        PPBottomButtons.SetData(shoppingItem);

        if (!IsCombinedPanel)
        {
            ExpandedScroll.SetActive(true);
        }
        ContentExpanded.SetData(shoppingItem);
        if (IsCombinedPanel)
        {
            ContentExpanded.gameObject.SetActive(true);
        }

        if (ScorePreviewPreloader != null)
            ScorePreviewPreloader.SetActive(isPreviewDisabled);

        if (isPreviewDisabled)
        {
            PreviewPlayerBehaviour.Stop();
        }
        AudioStreamButton.gameObject.SetActive(!isPreviewDisabled);

        // With details, either a song preview download starts (replacing any running one) or the
        // bundle lines are built. Without details, the primary pass starts a details download that
        // calls back with isSecondary, and the layout is reported as not final.
        if (shoppingItem.HasDetails)
        {
            if (!isPreviewDisabled)
            {
                SetPreviewMode(PreviewMode.SongPreview);

                if (downloadPreviewCoroutine != null)
                    StopCoroutine(downloadPreviewCoroutine);
                downloadPreviewCoroutine = StartCoroutine(DownloadPreviewCoroutine(CurrentShoppingItem.ScoreImageUrl));
            }
            else
            {
                FillBundleLines();
            }
        }
        else if (!isSecondary)
        {
            StartCoroutine(DownloadDetailsCoroutine());
            hasDetails = false;
        }

        ForceUpdateLayout(hasDetails);

        // The opening is tracked only on non-combined panels in a final pass, with the loading
        // time in seconds since OnOpened formatted in the invariant culture.
        if (!IsCombinedPanel & hasDetails)
        {
            if (Source == null)
            {
                Source = CurrentShoppingItem != null && CurrentShoppingItem.ShoppingItemBeh != null ? CurrentShoppingItem.ShoppingItemBeh.GetPurchaseSource() : null;
                if(Source == null)
                {
                    Source = BasicObjects.Instance.ScreenManager.GetBasicPurchaseSource();

                }
            }
            Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ProductPageOpened,
                Source.AppendParameters(
                    new Dictionary<string, string>
                    {
                        ["Song ID"] = CurrentShoppingItem.SongId.ToString(),
                        ["Loading Time"] = (Time.realtimeSinceStartup - openTimestamp).ToString(CultureInfo.InvariantCulture)
                    },
                    "Source")
                    );
        }
    }

    private void SetNameAndImage(ShoppingItem shoppingItem)
    {
        // Non-band bundles show a single combined name; other items show separate composer and
        // song lines.
        var isBundle = shoppingItem.IsBundle && !shoppingItem.IsBand;
        CombinedName.gameObject.SetActive(isBundle);
        ComposerName.gameObject.SetActive(!isBundle);
        SongName.gameObject.SetActive(!isBundle);

        if (isBundle)
        {
            CombinedName.text = shoppingItem.SongName.Get();
        }
        else
        {
            ComposerName.text = shoppingItem.ComposerName.Get();
            SongName.text = shoppingItem.SongName.Get();
        }

        if (SongImage != null)
            DownloadImage(shoppingItem.ImageURL);
    }

    /// <summary>
    /// Also available from the component's context menu in the inspector.
    /// </summary>
    [ContextMenu(nameof(ForceUpdateLayout))]
    public void ForceUpdateLayout()
    {
        ForceUpdateLayout(false);
    }

    public void ForceUpdateLayout(bool isFinal)
    {
        // Non-combined panels recompute the whole layout and scroll to the top; every panel then
        // raises the layout event with isFinal.
        if (!IsCombinedPanel)
        {
            UpdateAllLayout();
            Scroll.verticalNormalizedPosition = 1;
        }
        OnLayoutUpdated(isFinal);
    }

    private void OnLayoutUpdated(bool isFinal)
    {
        onLayoutUpdated?.Invoke(isFinal);
    }

    public void DownloadImage(string imageUrl)
    {
        // A pending cover download is stopped while the id is non-negative, and the old texture
        // and preloader are cleared. A new download starts, with the preloader shown, only for a
        // non-empty URL, using the URL from MakeFriendlyURL.
        if (downloadId >= 0)
            Melvotra.Framework.PersistentSingletonPrefab<DownloadManager>.Instance.StopDownload(downloadId);
        SongImage.texture = null;
        if (ImagePreloader != null)
            ImagePreloader.SetActive(false);
        if (imageUrl != null)
        {
            string usedURl = DownloadManager.MakeFriendlyURL(imageUrl);

            if (!string.IsNullOrEmpty(imageUrl))
            {
                if (ImagePreloader != null)
                    ImagePreloader.SetActive(true);
                downloadId = Melvotra.Framework.PersistentSingletonPrefab<DownloadManager>.Instance.Download(usedURl, OnDowloadCompleted);
            }
        }
    }

    public void OnDowloadCompleted(Texture2D t)
    {
        // Marks that no download is pending, so the next DownloadImage call does not try to stop
        // one.
        downloadId = -1;
        SongImage.texture = t;
        if (ImagePreloader != null)
            ImagePreloader.SetActive(false);
        // Asks the frame rate manager for a render so the new texture gets drawn.
        BasicObjects.Instance.FrameRateManager.RequestRender();
    }

    void FillBundleLines()
    {
        ClearBundleItems();

        if (ScorePreviewPreloader != null)
            ScorePreviewPreloader.SetActive(false);

        // Each line is told whether another line follows it, so for three items the flags are
        // true, true, false. Clicking a line opens that song's preview.
        for (int i = 0; i < CurrentShoppingItem.BundleItemsData.Count; i++)
        {
            BundleItemData item = CurrentShoppingItem.BundleItemsData[i];

            var view = Instantiate(BundleLinePrefab, BundleLinesLayout.transform);
            view.SetData(item, i < CurrentShoppingItem.BundleItemsData.Count - 1);
            view.onClicked.AddListener(BundleLineClickHandler);
            BundleLinesLayout.Add(view.GetRectTransform(), false);
        }
        // The container is sized once, after all lines are added, and BundleSongs mode then sizes
        // the scroll content from it.
        BundleLinesLayout.UpdateContainerSize();

        SetPreviewMode(PreviewMode.BundleSongs);
    }

    IEnumerator GetShoppingItemCoroutine(int songId)
    {
        ShoppingItem shoppingItem = null;

        // The quick item arrives through the callback once the downloader's coroutine finishes.
        yield return BasicObjects.Instance.SongDetailsDownloader.GetQuickShoppingItem(songId, si => shoppingItem = si);

        // Band is checked before bundle, so an item that is both counts as Bands.
        var type = ShopStateBehaviour.ScoreType.Regular;
        if (shoppingItem.IsBand)
            type = ShopStateBehaviour.ScoreType.Bands;
        else if (shoppingItem.IsBundle)
            type = ShopStateBehaviour.ScoreType.Bundle;

        // On a mismatch the shop closes its details and reopens them by id with the matching type;
        // this panel still goes on to apply the item.
        if (ScoreType != type)
        {
            BasicObjects.Instance.Shop.CloseScoreDetails();
            BasicObjects.Instance.Shop.OpenScoreDetailsById(songId, type, Source);
        }
        SetShoppingItem(shoppingItem);
    }

    IEnumerator DownloadDetailsCoroutine()
    {
        // Details are loaded into the current item in place. The reapplied call passes the
        // same-song check because HasDetails is still false while the item now reports details.
        yield return StartCoroutine(BasicObjects.Instance.SongDetailsDownloader.DownloadShoppingItemDetailsCoroutine(CurrentShoppingItem));
        SetShoppingItem(CurrentShoppingItem, true);
    }

    void UpdateAudioStream(bool isSecondary)
    {
        // Skipped on a non-combined panel while masterpiece details is open, which keeps playing
        // its own audio; without a URL the button shows the loading state.
        if (IsCombinedPanel || !ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.MasterpieceDetails))
        {
            if (!string.IsNullOrEmpty(CurrentShoppingItem.AudioPreviewUrl))
            {
                AudioStreamButton.SetAudioURL(CurrentShoppingItem.AudioPreviewUrl);
            }
            else
            {
                AudioStreamButton.SetState(AudioButtonState.Loading);
            }
        }
    }

    protected IEnumerator DownloadPreviewCoroutine(string previewUrl)
    {
        // The image is cleared first, and an empty URL leaves it empty without a request.
        ScorePreviewImage.texture = null;

        if (!string.IsNullOrEmpty(previewUrl))
        {
            ScorePreviewRequest = new TextureRequest(this, previewUrl, "ScoreImagePreview");
            if (ScorePreviewPreloader != null)
                ScorePreviewPreloader.SetActive(true);
            yield return ScorePreviewRequest.coroutine;
            PreviewDownloadedHandler(ScorePreviewRequest);
        }
    }

    protected virtual void PreviewDownloadedHandler(TextureRequest data)
    {
        // Results that arrive after the panel has closed are ignored.
        if (!IsOpened || ScorePreviewImage == null)
            return;
        if (string.IsNullOrEmpty(data.Error))
        {
            if(ScorePreviewPreloader!=null)
            ScorePreviewPreloader.SetActive(false);
            try
            {
                ScorePreviewImage.gameObject.SetActive(true);
                ScorePreviewImage.texture = data.Texture;
                // Trilinear filtering is applied, then native size, and RescaleScorePreview fits
                // the image to the scroll width.
                ScorePreviewImage.texture.filterMode = FilterMode.Trilinear;
                ScorePreviewImage.SetNativeSize();
                RescaleScorePreview();
            }
            catch (Exception e)
            {
                Debug.Log("ProductPage OnTextureDownloaded Exception: " + e);
                return;
            }
        }
        else
        {
            // On error, only the message is logged and the preloader is left as it was.
            Debug.Log("Error: " + data.Error);
        }

    }

    public void RescaleScorePreview()
    {
        if (ScorePreviewImage == null || ScorePreviewImage.texture == null)
            return;

        var imageTransform = ScorePreviewImage.GetRectTransform();
        // Native size comes first so that the ratio reflects the texture's own proportions.
        ScorePreviewImage.SetNativeSize();

        var ratio = imageTransform.rect.height / imageTransform.rect.width;
        imageTransform.anchorMin = new Vector2(0, 1);
        imageTransform.anchorMax = new Vector2(1, 1);

        imageTransform.offsetMin = new Vector2(ScrollPreviewPaddings.left, ScrollPreviewPaddings.bottom);
        imageTransform.offsetMax = new Vector2(-ScrollPreviewPaddings.right, imageTransform.offsetMax.y);

        // The image keeps its aspect ratio at the padded width: a 1000x1400 texture gives a ratio
        // of 1.4, so a width of 700 yields a height of 980, and with a top offset of -24 and a
        // bottom padding of 24 the content becomes 1028.
        var height = imageTransform.rect.width * ratio;
        imageTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);

        Scroll.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, (-imageTransform.offsetMax.y) + height + ScrollPreviewPaddings.bottom);

    }

    public void DownloadContainingBundles()
    {
        StartCoroutine(DownloadContainingBundlesCoroutine());
    }

    protected IEnumerator DownloadContainingBundlesCoroutine()
    {
        // Only single songs that belong to a bundle need this lookup.
        if (CurrentShoppingItem.IsBundle || !CurrentShoppingItem.IsPartOfBundle)
        {
            yield break;
        }

        MelvotraWWWForm formData = new MelvotraWWWForm("iGetSongBundles");
        formData.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
        formData.AddField("id", CurrentShoppingItem.SongId);

        if (debug.IsVerbose)
            Debug.Log(formData.Serialize());

        MelvotraRequest tr = new MelvotraRequest(this, formData.Form, "", 35, "iGetSongBundles", true);

        yield return tr.coroutine;

        string originalResponse;
        var resultJson = ProductDownloaderBehaviour.GetJSONObjectIfNoErrors(tr, out originalResponse, debug.IsVerbose);

        // If parsing fails, the transport error is logged and the expanded content keeps its
        // previous bundle list.
        if (resultJson == null)
        {
            Debug.LogError("tr.www.error = " + tr.Error);

            yield break;
        }

        if (debug.IsVerbose)
            Debug.Log($"{"iGetSongBundles"} id={CurrentShoppingItem.SongId} \n{originalResponse}");

        // The response shape depends on the instrument: when the item's instrument equals the
        // current-language name for id 298, the whole response is the array; otherwise its second
        // element is.
        bool isDrums = CurrentShoppingItem.Instrument.Get() == InstrumentDataConverter.GetInstrumentName(298, VOCABULARY.GetCurrentLangCode());
        var jsonArray = isDrums ? resultJson : resultJson.list[1];
        var list = new List<ShoppingItem>();

        foreach (JSONObject container in jsonArray.list)
        {
            var item = ShoppingItem.FromIGetQuickSongs(container);
            list.Add(item);
        }

        // The parsed bundles are handed to the expanded details view.
        ContentExpanded.SetInBundles(list);
    }

    public void OnTagClick(KeyValuePair<string, string> tag)
    {
        // Search is opened with auto-search turned off, then searches by the tag's key and value.
        BasicObjects.Instance.ScreenManager.Search.IsAutoSearching = false;
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Search, true, false);

        BasicObjects.Instance.ScreenManager.Search.SearchByTag(tag.Key, tag.Value);
    }

    public void OnBackClicked()
    {
        BasicObjects.Instance.ScreenManager.ClosePanel(this);
    }

    public void OnShareClick()
    {

        // The instrument id is looked up from the English instrument name.
        BasicObjects.Instance.BackgroundCoroutines.OnSharePostClick(CurrentShoppingItem.SongId, InstrumentDataConverter.GetInstrumentId(CurrentShoppingItem.Instrument.English));
    }

    public void OnGoPremiumClick()
    {
        // Desktop and editor builds open the web premium page, passing the stored auth token and
        // the platform; other builds remember this panel to close after purchase and open the
        // in-app premium panel with a details-popup source.
        if(MyPlatform.PC || MyPlatform.MAC || MyPlatform.EDITOR)
        {
            var url = $"https://sheetmusic.example/{VOCABULARY.GetCurrentWebLangCode()}/desktop/login/?token={PlayerPrefs.GetString("AuthToken", "")}&platform={MyPlatform.GetCurrentPlatformString().ToLower()}&redirectUrl=premium";
            BasicObjects.Instance.BackgroundCoroutines.RedirectToWeb(url, true);
            return;
        }
        Melvotra.Framework.PersistentSingletonPrefab<IAPManager>.Instance.PanelToCloseAfterPurchase = this;
        GoPremiumPanelBehaviour.Source = BasicObjects.Instance.ScreenManager.GetBasicPurchaseSource();
        GoPremiumPanelBehaviour.Source.IsFromDetailsPopup = true;

        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.GoPremium);
    }

    public void OnBuyButtonClick()
    {

        var source = BasicObjects.Instance.ScreenManager.GetBasicPurchaseSource();
        source.IsFromDetailsPopup = true;
        // The click is tracked before any branch is taken.
        Melvotra.Framework.PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ShopBuyButton,
            source.AppendParameters(
        new Dictionary<string, string>
        {
            ["Song ID"] = CurrentShoppingItem.SongId.ToString(CultureInfo.InvariantCulture),
            ["Song Name"] = CurrentShoppingItem.SongName.Get(),
            ["Composer Name"] = CurrentShoppingItem.ComposerName.Get(),
            ["Instrument"] = CurrentShoppingItem.Instrument.Get()
        }, "Source"));

        // Items with price code "0", free scores, purchased songs, items covered by an active
        // subscription, and items already stored all go straight to the download flow.
        if (CurrentShoppingItem.PriceCode == "0" ||
                FreeScoresManager.CheckIfScoreIsFree(CurrentShoppingItem.SongId) ||
                IAPManager.IsPurchased(CurrentShoppingItem.SongId) ||
                AccessManager.Instance.Subscription.IsSubscriptionActive ||
                Melvotra.Framework.PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CheckIfThisItemIsStored(CurrentShoppingItem.SongId))
        {
            OnDownloadClick();
        }
        else
        {
            // Desktop and editor builds buy through the web shop; other builds start an in-app
            // consumable purchase labelled "composer - song" in English.
            if (MyPlatform.MAC || MyPlatform.PC || MyPlatform.EDITOR)
            {
                Melvotra.Framework.PersistentSingletonPrefab<IAPManager>.Instance.ClosePanelAfterPurchase();
                BasicObjects.Instance.BackgroundCoroutines.RedirectToWebShop(InstrumentDataConverter.GetInstrumentId(CurrentShoppingItem.Instrument.English).ToString(), CurrentShoppingItem.SongId);
            }
            else
            {
                Melvotra.Framework.PersistentSingletonPrefab<IAPManager>.Instance.BuyConsumable(CurrentShoppingItem.PriceCode, CurrentShoppingItem.SongId,
                                           InstrumentDataConverter.GetInstrumentId(CurrentShoppingItem.Instrument.Get()),
                                           CurrentShoppingItem.ComposerName.English + " - " + CurrentShoppingItem.SongName.English,
                                           CurrentShoppingItem.IsBundle, null, CurrentShoppingItem.IsInWishlist, source);
            }
        }
    }

    public void OnDownloadClick()
    {
        StartCoroutine(DownloadClickCoroutine());
    }

    IEnumerator DownloadClickCoroutine()
    {
        // Stored items: a single song with progress -1 restarts its full download, progress under
        // 100 shows an alert, and 100 stops the preview and plays it from the cabinet. A stored
        // bundle opens its local folder.
        if (Melvotra.Framework.PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CheckIfItemStored(CurrentShoppingItem))
        {
            if (!CurrentShoppingItem.IsBundle)
            {
                int progress = Melvotra.Framework.PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CheckIfThisItemIsInCabinetAndGetDownloadProgress(CurrentShoppingItem.SongId);
                if (progress == -1)
                {
                    Melvotra.Framework.PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.DownloadFullSongAsync(CurrentShoppingItem.SongId);
                }
                else if (progress < 100)
                {
                    NativeWrapper.ShowAlert(VOCABULARY.DownloadInProgressTitle.Get(), VOCABULARY.DownloadInProgressText.Get());
                }
                else
                {
                    PreviewPlayerBehaviour.Stop();
                    BasicObjects.Instance.Shop.SaveTabAndDetailsPageState();
                    BasicObjects.Instance.ScreenManager.Scores.ClickPlayButtonOnCabinetItem(CurrentShoppingItem.SongId);
                }
            }
            else
            {
                BasicObjects.Instance.Shop.SaveTabAndDetailsPageState();
                Melvotra.Framework.PersistentSingletonPrefab<IAPManager>.Instance.ClosePanelAfterPurchase();
                BasicObjects.Instance.ScreenManager.Scores.OpenBundleLocalFolder(CurrentShoppingItem.SongName.Get());
            }
            yield break;
        }

        // The preloader stays open until OnShoppingItemAddedToCabinet closes it.
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader);

        if (!CurrentShoppingItem.IsBundle)
        {
            Melvotra.Framework.PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.SaveSongToCabinet(CurrentShoppingItem.SongId, AccessManager.Instance.Subscription.IsSubscriptionActive, OnShoppingItemAddedToCabinet, CurrentShoppingItem.IsBundle);
        }
        else
        {
            // Bundles are saved as one folder named after the bundle and containing all its song
            // ids.
            List<int> songIdList = new List<int>();

            for (int i = 0; i < CurrentShoppingItem.BundleItemsData.Count; i++)
            {
                songIdList.Add(CurrentShoppingItem.BundleItemsData[i].SongId);
            }
            Melvotra.Framework.PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.SaveListOfSongsInFolderAndImport(songIdList, CurrentShoppingItem.SongName.Get(), OnShoppingItemAddedToCabinet);
        }

        // Downloaded items are taken off the wishlist; the coroutine waits for that request before
        // recording the download.
        if (CurrentShoppingItem.IsInWishlist == true)
        {
            WWWForm removeForm = new WWWForm();
            removeForm.AddField("action", "iRemoveFromWishlist");
            removeForm.AddField("email", BasicObjects.Instance.SettingsManager.GetUserEmail());
            removeForm.AddField("scoreId", CurrentShoppingItem.SongId);

            MelvotraRequest removeFromWishlist = new MelvotraRequest(this, removeForm, "", 15, "iRemoveFromWishlist", true);
            yield return removeFromWishlist.coroutine;
        }

        // Subscription downloads are logged as such; otherwise songs not purchased through IAP are
        // recorded as a free take.
        if (AccessManager.Instance.Subscription.IsSubscriptionActive)
        {
            Melvotra.Framework.PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.LogSubscriptionDownload(CurrentShoppingItem.SongId);
        }
        else if (!IAPManager.IsPurchased(CurrentShoppingItem.SongId))
        {
            yield return RecordFreeTake(this, CurrentShoppingItem.SongId).coroutine;
        }

    }

    /// <summary>
    /// A free, non-subscription download is recorded as a purchase with price 0 and currency
    /// "000" (also for a free score taken from a shop list). testFlight is 1 on any build not
    /// using the production analytics token.
    /// </summary>
    public static MelvotraRequest RecordFreeTake(MonoBehaviour owner, int songId)
    {
        var form = new WWWForm();
        form.AddField("action", "iSetTomProductPurchase");
        form.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
        form.AddField("email", BasicObjects.Instance.SettingsManager.GetUserEmail());
        form.AddField("songId", songId);
        form.AddField("price", "0");
        form.AddField("currency", "000");
        form.AddField("store", MyPlatform.GetCurrentPlatformString());
        form.AddField("testFlight", MixPanelManagerBehaviour.MixpanelTokenType == MIXPANEL_TOKEN.PC ? 0 : 1);
        // The request is returned without being awaited; callers that need it to finish yield on
        // its coroutine, as DownloadClickCoroutine does.
        return new MelvotraRequest(owner, form, "", 15, "iSetTomProductPurchase", true);
    }

    public void OnShoppingItemAddedToCabinet(bool success, bool isBundle, int songId)
    {
        Debug.Log("OnShoppingItemAddedToCabinet");

        BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);

        // Single songs go on to their full download; bundles reload the scores list and refresh
        // the bottom buttons, where -1 means refresh for any current item.
        if (!isBundle)
        {
            Melvotra.Framework.PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.DownloadFullSongAsync(songId);
        }
        else
        {
            BasicObjects.Instance.ScreenManager.Scores.Reload();
            UpdateBottomPart(-1);
        }
    }

    public void BundleLineClickHandler(BundleItemData data)
    {
        // Fills the preview header with the clicked song, replaces any running preview download,
        // and points the audio button at that song.
        PreviewComposerText.text = data.Composer;
        PreviewSongNameText.text = data.Title;
        SetPreviewMode(PreviewMode.BundlePreview);

        if (downloadPreviewCoroutine != null)
            StopCoroutine(downloadPreviewCoroutine);
        downloadPreviewCoroutine = StartCoroutine(DownloadPreviewCoroutine(data.ScorePreviewURL));

        AudioStreamButton.gameObject.SetActive(true);
        AudioStreamButton.SetAudioURL(data.AudioURL);
    }

    public void BundlePreviewBackClickHandler()
    {
        // The preview download is stopped and its preloader hidden only if one was started; audio
        // is then hidden and stopped before returning to the list.
        if (downloadPreviewCoroutine != null)
        {
            StopCoroutine(downloadPreviewCoroutine);
            if (ScorePreviewPreloader != null)
                ScorePreviewPreloader.SetActive(false);
        }
        AudioStreamButton.gameObject.SetActive(false);
        PreviewPlayerBehaviour.Stop();
        SetPreviewMode(PreviewMode.BundleSongs);
    }

    [Obsolete]
    protected bool CheckIfBundleIsStored()
    {
        return Melvotra.Framework.PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CheckIfBundleStored(CurrentShoppingItem);
    }

    private void Update()
    {
        // Polls cabinet progress every frame and passes only in-progress values, from 0 to 99, to
        // the bottom buttons.
        if (CurrentShoppingItem != null)
        {
            var progress = Melvotra.Framework.PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CheckIfThisItemIsInCabinetAndGetDownloadProgress(CurrentShoppingItem.SongId);
            if (progress > -1 && progress < 100)
            {
                PPBottomButtons.SetDownloadProgress(progress);
            }
        }
    }

    public void UpdateBottomPart(int scoreId)
    {
        if (CurrentShoppingItem != null)
        {
            // A negative id refreshes whatever item is shown; otherwise only a matching song is
            // refreshed.
            if (scoreId < 0 || CurrentShoppingItem.SongId == scoreId)
            {
                PPBottomButtons.SetData(CurrentShoppingItem);
            }
        }
    }
}
