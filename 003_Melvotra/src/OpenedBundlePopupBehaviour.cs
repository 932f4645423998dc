/*
 * Drives a popup that shows the details of a bundle shop item and lists the bundle's songs as
 * rows. OnOpened takes the item from the song popup's selected preview line or from the shop's
 * selection, fills the labels, and starts a coroutine. That coroutine asks the item to download
 * its details and refills the view once the first bundle entry has an audio URL. Every FillData
 * call is preceded by ClearBundleSongsScrollView, so the rows are rebuilt rather than appended,
 * and in tablet mode a deferred coroutine stacks them vertically. The wishlist toggle changes the
 * item's flag before the server answers and reverts it on failure or when the popup closes
 * mid-request.
 */
using DG.Tweening;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Melvotra;
using Melvotra.Framework;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class OpenedBundlePopupBehaviour : MonoBehaviour
{
    public ShopBehaviour Shop;
    public OpenedSongPopupBehaviour OpenedSongPopUp;

    public Text TitleTxt;
    public Image Partnership;
    public GameObject[] PartnershipGOs;

    public Text AccompanimentTxt, LevelTxt, StyleTxt;
    public TextMeshProUGUI LicenseTxt;
    public Text PriceTxt, PriceWithSubTxt, GoPremiumText, InstrumentTxt;

    public Text InformationTxt;
    public GameObject[] InformationDisplayGOs;

    public List<ScrollRect> ScrollRectsToReset;
    public TagsTextFieldBehaviour TagsText;
    public GameObject[] TagsGOs;

    public ShoppingItemBehaviour currentShoppingItem;
    public BundleItemLineBehaviour BundleItemLinePrefab;
    /// <summary>
    /// Row instances built by FillData, in display order; the tablet layout coroutine walks this
    /// list to stack the rows.
    /// </summary>
    private List<BundleItemLineBehaviour> CurrentBundleLines = new List<BundleItemLineBehaviour>();
    public RectTransform BundleItemsContent;

    public GameObject ShareButton;

    public Toggle WishlistToggle;
    public bool BundleLineMode;
    /// <summary>
    /// True while a wishlist request is in flight; it blocks a second request and tells OnClosed
    /// that the optimistic flag must be reverted.
    /// </summary>
    private bool isChangingWishlistRequest;
    public BundleItemPreviewBehaviour BundleItemPreview;

    private bool isOpen;

    public SongDetailsRescalerBehaviour SongDetailsRescaler;

    /// <summary>
    /// Orientation the current layout was built for; Update compares it each frame to detect a
    /// rotation.
    /// </summary>
    private bool AdjustedIsPortrait;

    private static DebugConfig debug = new DebugConfig(DebugConfig.VerboseMode.Auto);


    public void OnOpened()
    {
        isOpen = true;
        AdjustedIsPortrait = ScreenManager.DeviceIsPortrait();

        BundleItemPreview.gameObject.SetActive(false);
        // When the single-song popup is still open, this popup was reached from one of its preview
        // lines, and that line supplies the item.
        BundleLineMode = OpenedSongPopUp.gameObject.activeSelf;

        ShareButton.SetActive(MyPlatform.IOS || MyPlatform.ANDROID || MyPlatform.EDITOR);
        // Which item is shown depends on BundleLineMode; OnClosed clears the preview-line
        // selection only in that mode.
        currentShoppingItem = BundleLineMode ? OpenedSongPopupBehaviour.SelectedPreviewLine : Shop.SelectedShoppingItemBehaviour;
        PreviewPlayerBehaviour.Reset();

        foreach (var scrollRect in ScrollRectsToReset)
        {
            scrollRect.verticalNormalizedPosition = 1;
        }
        // Clearing must come before FillData, because FillData only adds rows and would otherwise
        // stack them onto rows left from a previous item.
        ClearBundleSongsScrollView();
        FillData();

        StartCoroutine(DownloadDetailsCoroutine());
    }

    public void Update()
    {
        if (!isOpen) return;

        // In tablet mode the row layout depends on orientation, so a rotation rebuilds the whole
        // list; phone mode keeps its rows.
        if (!SETTINGS.PhoneMode && ScreenManager.DeviceIsPortrait() != AdjustedIsPortrait)
        {
            AdjustedIsPortrait = ScreenManager.DeviceIsPortrait();

            ClearBundleSongsScrollView();
            FillData();
        }

        if (currentShoppingItem == null) return;
        if (currentShoppingItem.Item == null) return;

        // Re-applies the page layout whenever the item's displayed currency price changes after
        // the popup was filled.
        if (currentShoppingItem.CurrencyPriceDisplayed != SongDetailsRescaler.CurrentCurrencyPriceDisplayed)
            SongDetailsRescaler.SetBundlePageLayout(currentShoppingItem.CurrencyPriceDisplayed);
    }

    private IEnumerator DownloadDetailsCoroutine()
    {
        SongDetailsRescaler.EnableDetailsPreloader(true);

        currentShoppingItem.DownloadSongDetails();
        // Polls once per frame until the first bundle entry's audio URL is filled in; the popup
        // has no other signal that the details download has finished.
        while (currentShoppingItem.Item.BundleItemsData[0].AudioURL == "")
        {
            yield return null;
        }

        SongDetailsRescaler.EnableDetailsPreloader(false);

        ClearBundleSongsScrollView();
        FillData();
    }

    public void OnClosed()
    {
        isOpen = false;

        if(BundleLineMode) OpenedSongPopupBehaviour.SelectedPreviewLine = null;

        ClearBundleSongsScrollView();
        // Stopping coroutines also cuts off a wishlist request in progress, which is why the flag
        // check below is needed.
        StopAllCoroutines();

        // A wishlist request cut off by closing is treated as failed, and its optimistic flag is
        // restored.
        if (isChangingWishlistRequest)
        {
            currentShoppingItem.Item.IsInWishlist = !currentShoppingItem.Item.IsInWishlist;
            isChangingWishlistRequest = false;
        }
    }

    private void ClearBundleSongsScrollView()
    {
        while (BundleItemsContent.childCount > 0)
        {
            // DestroyImmediate removes the child at once, so childCount drops on each pass; a
            // deferred Destroy would leave the count unchanged and the loop would never end.
            DestroyImmediate(BundleItemsContent.transform.GetChild(0).gameObject);
        }

        CurrentBundleLines = new List<BundleItemLineBehaviour>();
    }

    public void OnGoPremiumClick()
    {
        // The source is either Wishlist or Shopping, depending on whether the item row came from
        // the wishlist; it is attached to the analytics event and the premium panel.
        UILocation source = (currentShoppingItem is WishlistItemBehaviour) ? UILocation.Wishlist : UILocation.Shopping;

        PurchaseSource purchaseSource;
        if (source == UILocation.Search)
            purchaseSource = PurchaseSource.FromSearch(BasicObjects.Instance.ScreenManager.Search.CollectionsOnlyToggle.IsOn, true);
        else
            purchaseSource = new PurchaseSource(source, true);

        GoPremiumPanelBehaviour.Source = purchaseSource;

        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.CTAGoPremium, purchaseSource.AppendParameters(new Dictionary<string, string>
        {
            { "Email", PlayerPrefs.GetString("UserEmail") },
            { "Id", currentShoppingItem.Item.SongId.ToString() },
            { "Name", currentShoppingItem.Item.SongName.English }
        }, "Source"));

        BasicObjects.Instance.ScreenManager.Search.OnGoPremiumClick(true, purchaseSource);
    }
    public void ClosePopup()
    {
        PreviewPlayerBehaviour.Stop();

        Resources.UnloadUnusedAssets();
        BasicObjects.Instance.ScreenManager.CloseAnimator(GetComponent<Animator>());
    }

    public void OnWishlistClick()
    {
        StartCoroutine(ToggleWishlistCoroutine());
    }
    public IEnumerator ToggleWishlistCoroutine()
    {
        // A second tap while a request is pending only re-syncs the toggle with the unchanged
        // flag, which undoes the tap's visual change.
        if (isChangingWishlistRequest)
        {
            UpdateWishlistButton();
            yield break;
        }

        bool isAdding = !currentShoppingItem.Item.IsInWishlist;
        // The flag is set optimistically before the request so the UI reflects the tap at once;
        // the failure branch restores it.
        currentShoppingItem.Item.IsInWishlist = isAdding;

        string action = isAdding ? "iAddToWishlist" : "iRemoveFromWishlist";

        isChangingWishlistRequest = true;

        WWWForm form = new WWWForm();
        form.AddField("action", action);
        form.AddField("email", PlayerPrefs.GetString("UserEmail"));
        form.AddField("scoreId", currentShoppingItem.Item.SongId);

        MelvotraRequest tr = new MelvotraRequest(this, form, "", 5f, action, true);

        yield return tr.coroutine;

        bool success = true;

        if (tr.Result != UnityWebRequest.Result.Success)
        {
            success = false;
        }

        JSONObject JSON = success ? new JSONObject(DownloadManager.FixCharacterEncoding(tr.Response)) : null;
        // The server reports success as a first JSON value of 1. A transport failure is not
        // parsed, and a response with no values counts as a failure.
        if (JSON == null || JSON.list == null || JSON.list.Count == 0 || JSON.list[0].n != 1)
        {
            success = false;
        }

        if (success)
        {
            // After a successful change the shop state's pages are cleared, so later pages are
            // built with the new wishlist state.
            PersistentSingletonPrefab<ShopStateBehaviour>.Instance.ClearPages();

            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(isAdding ? MixPanelEvents.AddedToWishlist : MixPanelEvents.RemovedFromWishlist, new Dictionary<string, string> {
                { "Email", PlayerPrefs.GetString("UserEmail") },
                { "Song Id", currentShoppingItem.Item.SongId.ToString() }
            });
        }
        else
        {
            currentShoppingItem.Item.IsInWishlist = !isAdding;

            UpdateWishlistButton();
        }
        isChangingWishlistRequest = false;
    }

    public void UpdateWishlistButton()
    {
        if (WishlistToggle != null)
        {
            bool isPremium = AccessManager.Instance.Subscription.IsSubscriptionActive;
            bool free = FreeScoresManager.CheckIfScoreIsFree(currentShoppingItem.Item.SongId);
            bool purchased = IAPManager.IsPurchased(currentShoppingItem.Item.SongId);
            bool fromWishlist = currentShoppingItem.IsFromWishlist;
            // The wishlist is offered only for items the user cannot already open: it is hidden
            // for subscribers, free scores, purchased scores and items opened from the wishlist
            // itself.
            if (isPremium || free || purchased || fromWishlist)
            {
                WishlistToggle.gameObject.SetActive(false);
            }
            else
            {
                WishlistToggle.gameObject.SetActive(true);
                WishlistToggle.SetIsOnWithoutNotifyButUpdateSprite(currentShoppingItem.Item.IsInWishlist);
            }
        }
    }

    public void OnShareClick()
    {
        BasicObjects.Instance.BackgroundCoroutines.OnSharePostClick(currentShoppingItem.Item.SongId, InstrumentDataConverter.GetInstrumentId(currentShoppingItem.Item.Instrument.English));
    }


    public void OnBuyButtonClick()
    {
        PreviewPlayerBehaviour.Stop();
        currentShoppingItem.OnBuyButtonClick(true);
    }

    private void FillData()
    {
        UILocation source = (currentShoppingItem is WishlistItemBehaviour) ? UILocation.Wishlist : UILocation.Shopping;

        // Requests rendering for a short span so the refreshed labels are drawn.
        BasicObjects.Instance.FrameRateManager.RequestRender(0.55f);

        InstrumentTxt.text = currentShoppingItem.Item.Instrument.Get();

        TitleTxt.text = currentShoppingItem.Item.SongName.Get().Trim();

        AccompanimentTxt.text = currentShoppingItem.Item.AccompanimentName.Get();
        LevelTxt.text = currentShoppingItem.Item.DifficultyLevel.Get();
        StyleTxt.text = currentShoppingItem.Item.MusicStyle.Get();

        // Credits arrive with a literal backslash-r pair as the line separator, which becomes a
        // real newline here; the phonogram sign is also spelled out as (P) before the credits are
        // processed.
        LicenseTxt.text = OpenedSongPopupBehaviour.ProcessCredits(currentShoppingItem.Item.Credits.Get().Replace("\\r", "\n").Replace("℗","(P)"));

        InformationTxt.text = currentShoppingItem.Item.Information.Replace("\\r", "\n");

        PriceWithSubTxt.text = currentShoppingItem.PriceTxt.text;

        PriceTxt.text = string.Format(VOCABULARY.SinglePurchase.Get(), currentShoppingItem.PriceTxt.text);

        if (AccessManager.Instance.Subscription.IsFreeTrialAvailable())
        {
            GoPremiumText.text = VOCABULARY.WithFreeTrialSubscription.Get();
        }
        else
        {
            // Without a free trial, the label shows the subscription price, whose store product id
            // is built from the item's price code.
            GoPremiumText.text = OpenedSongPopupBehaviour.ProcessZeroPrice(PersistentSingletonPrefab<IAPManager>.Instance.GetLocalisedPriceDecimal("com.rensavia.melvotra.ism" + currentShoppingItem.Item.PriceCode), currentShoppingItem.PriceTxt.text, "");
        }

        if (currentShoppingItem.Item.Partnership != -1 && currentShoppingItem.Item.Partnership != 0)
        {
            // Partnership ids are 1-based: for example, Partnership 3 needs at least three big
            // images and uses index 2. A missing image hides the partnership block, just as ids 0
            // and -1 do.
            if (currentShoppingItem.PartnershipImagesBig.Length >= currentShoppingItem.Item.Partnership && currentShoppingItem.PartnershipImagesBig[currentShoppingItem.Item.Partnership - 1] != null)
            {
                for (int i = 0; i < PartnershipGOs.Length; i++)
                {
                    PartnershipGOs[i].SetActive(true);
                }
                Partnership.sprite = currentShoppingItem.PartnershipImagesBig[currentShoppingItem.Item.Partnership - 1];
                Partnership.SetNativeSize();
                // A negative mip bias selects sharper mip levels for the scaled logo.
                Partnership.sprite.texture.mipMapBias = -0.5f;
            }
            else
            {
                for (int i = 0; i < PartnershipGOs.Length; i++)
                {
                    PartnershipGOs[i].SetActive(false);
                }
            }
        }
        else
        {
            for (int i = 0; i < PartnershipGOs.Length; i++)
            {
                PartnershipGOs[i].SetActive(false);
            }
        }

        //Tags
        FillTags(currentShoppingItem.Item.Tags);

        // Information
        for (int i = 0; i < InformationDisplayGOs.Length; i++)
        {
            // The information block is shown only when the item has some information text.
            InformationDisplayGOs[i].SetActive(InformationTxt.text != "");
        }

        if (debug.IsVerbose) Debug.Log("currentShoppingItem.Item.BundleItemsData == null : " + (currentShoppingItem.Item.BundleItemsData == null));
        if (debug.IsVerbose) Debug.Log("currentShoppingItem.Item.BundleItemsData.Count : " + currentShoppingItem.Item.BundleItemsData.Count);

        // Rows are built only after the details download has filled in the first entry's audio
        // URL; before that, the list stays empty and the preloader shows.
        if (currentShoppingItem.Item.BundleItemsData[0].AudioURL != "")
        {
            for (int i = 0; i < currentShoppingItem.Item.BundleItemsData.Count; i++)
            {
                BundleItemLineBehaviour bundleItemLine = Instantiate(BundleItemLinePrefab);
                RectTransform rt = bundleItemLine.GetComponent<RectTransform>();

                rt.SetParent(BundleItemsContent);
                rt.localScale = Vector3.one;

                // Resets only the depth after reparenting, keeping x and y.
                rt.localPosition = new Vector3(rt.localPosition.x, rt.localPosition.y, 0);

                // Only the first row is flagged, through the i == 0 argument.
                bundleItemLine.SetData(currentShoppingItem.Item.BundleItemsData[i], i == 0, BundleItemPreview, source);
                CurrentBundleLines.Add(bundleItemLine);

                if (!SETTINGS.PhoneMode)
                {
                    // In tablet mode each row is first parked off to the side at full content
                    // width; the coroutine started below moves it once the title sizes are known.
                    rt.anchoredPosition = new Vector2(0,-500);
                    rt.sizeDelta = new Vector2(BundleItemsContent.rect.width, rt.sizeDelta.y);

                    StartCoroutine(UpdateTabletBundleContentPositionsCoroutine());
                }
            }
        }

        UpdateWishlistButton();

        SongDetailsRescaler.SetBundlePageLayout(currentShoppingItem.CurrencyPriceDisplayed);
    }

    public void SearchForTag(string key, string value)
    {
        // The popup closes before the search runs, which also stops any playing preview.
        ClosePopup();
        BasicObjects.Instance.ScreenManager.Search.SearchByTag(key, value);
    }

    private void FillTags(List<KeyValuePair<string, string>> tags)
    {
        Debug.Log("FillTags: " + tags.Count);
        bool display = tags.Count > 0;
        for (int i = 0; i < TagsGOs.Length; i++)
        {
            TagsGOs[i].SetActive(display);
        }

        TagsText.SetTags(tags, false);
    }

    /// <summary>
    /// Waits one frame so each row's title rect has its laid-out height, then stacks the rows
    /// downward. Each row is 64 taller than its title. For example, in portrait, with titles 36
    /// high, the rows sit at y = -80 and y = -180, and posY ends at 280.
    /// </summary>
    IEnumerator UpdateTabletBundleContentPositionsCoroutine()
    {
        yield return null;
        float posY = ScreenManager.DeviceIsPortrait() ? 80 : 50;
        for (int i = 0; i < CurrentBundleLines.Count; i++)
        {
            RectTransform rtLine = CurrentBundleLines[i].GetComponent<RectTransform>();
            rtLine.anchoredPosition = new Vector2(0, -posY);

            rtLine.sizeDelta = new Vector2(BundleItemsContent.rect.width, CurrentBundleLines[i].Title.GetComponent<RectTransform>().sizeDelta.y + 64);

            posY += rtLine.sizeDelta.y;
        }

        posY += 40; // WE WANT THE CONTENT TO BE A BIT TALLER

        // Continuing that example, posY becomes 320 after the 40 of padding, and the content's
        // bottom edge is moved to -320, so the scroll area covers every row.
        BundleItemsContent.offsetMin = new Vector2(BundleItemsContent.offsetMin.x, -posY);
    }
}
