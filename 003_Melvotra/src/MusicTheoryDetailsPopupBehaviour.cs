/*
 * Shows a details popup for the music theory bundle currently selected on the music theory screen.
 * It fills titles, price labels and one line per level, laying those lines out in two columns.
 * Opening the popup starts a cover image download and fills the data at once; if the first level
 * has no title yet, it fetches the details, waits for them, then clears and fills again. The
 * bottom buttons either fetch the free song or buy or download the bundle. Both download paths end
 * in OnShoppingItemAddedToCabinet, which closes the main preloader and reloads the scores cabinet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System.Globalization;

/// <summary>
/// Every method reads the bundle through the shared selected-bundle reference instead of keeping
/// its own copy, so the buttons act on whatever is selected at click time.
/// </summary>
public class MusicTheoryDetailsPopupBehaviour : PanelBase
{
    /// <summary>
    /// Holds the first half of the sorted level lines. In landscape it is the left column; in
    /// portrait it is the upper block.
    /// </summary>
    public RectTransform SongLinesContainer0;
    /// <summary>
    /// Holds the remaining level lines. In landscape it sits beside container 0; in portrait it is
    /// placed directly below it.
    /// </summary>
    public RectTransform SongLinesContainer1;
    public Text Title1;
    public Text Title2;
    public Text Subtitle;
    /// <summary>
    /// Every entry receives the same price string in FillData.
    /// </summary>
    public Text[] PriceTxts;
    /// <summary>
    /// These are switched on or off together, from one showBuyNow test.
    /// </summary>
    public Text[] BuyNowTxts;

    public LayoutBuilderBehaviour MainLayoutBuilder;
    public LayoutBuilderBehaviour LevelsLayoutBuilder0;
    public LayoutBuilderBehaviour LevelsLayoutBuilder1;
    public SoloChildContentFitter InfoBubble;
    public Text InfoBubbleText;
    public RectTransform LevelsBubble;
    public ScrollRect Scroll;
    public PreloaderWithDelayBehaviour Preloader;
    public MusicTheorySongLineBehaviour SongLinePrefab;
    public RawImageFadeInBehaviour ComposerImage;
    /// <summary>
    /// Kept so that reopening or closing the popup can stop a cover download that is still running
    /// before another one starts.
    /// </summary>
    Coroutine ComposerImageDownloadCoroutine = null;

    public LayoutBuilderBehaviour BottomButtonsLayoutBuilder;
    public GameObject TryFreeButton;
    public GameObject BuyButton;
    public Text TryFreeButtonText;
    public Text BuyButtonText;
    public RectTransform BottomGradientRect;

    /// <summary>
    /// Called from FillData, so it runs again when DownloadDetailsCoroutine refills the popup after
    /// the details arrive.
    /// </summary>
    void InitBottomButtons()
    {
        ShoppingItem shoppingItem = BasicObjects.Instance.ScreenManager.MusicTheory.SelectedMusicTheoryBundleBehaviour.Item;
        string free = "";
        foreach (BundleItemData bundleItemData in shoppingItem.BundleItemsData)
        {
            if (bundleItemData.SongId == FreeScoresManager.FreeMusicTheorySongId)
            {
                free = bundleItemData.Title;
            }
        }
        // The trial button shows only when the bundle contains song FreeMusicTheorySongId. The title is collected
        // only to test for its presence.
        if (free != "")
            TryFreeButton.SetActive(true);
        else
            TryFreeButton.SetActive(false);

        BuyButtonText.text = GetBuyButtonText(shoppingItem);

        if (SETTINGS.PhoneMode)
        {
            // ** PHONE
            BottomButtonsLayoutBuilder.UpdateAllChildren(new[] { BottomGradientRect.GetRectTransform() });
        }
        else
        {
            // ** TABLET / PC
            float y = (TryFreeButton.activeSelf && Screen.height > Screen.width) ? 618f : 330f;
            // On tablet or PC, the top edge of the button area is 618 when the trial button is
            // active in portrait, where the two buttons are stacked. Otherwise it is 330.
            // UpdateComponentsLayout later reads this rect's height to set the bottom padding.
            BottomButtonsLayoutBuilder.GetRectTransform().offsetMax = new Vector2(BottomButtonsLayoutBuilder.GetRectTransform().offsetMax.x, y);
        }
    }

    /// <summary>
    /// The first matching case wins. Owned or subscribed gives Download, then stored gives Play,
    /// then desktop or editor gives the web shop label, and otherwise Buy with the localized store
    /// price. An owned item that is also stored therefore still reads Download.
    /// </summary>
    string GetBuyButtonText(ShoppingItem shoppingItem)
    {
        if (AccessManager.Instance.Subscription.IsMusicTheoryActive || IAPManager.IsPurchased(shoppingItem.SongId))
            return VOCABULARY.Download.Get() + " " + shoppingItem.GetMusicTheoryShortSongName() + ".";
        else if (ProductDownloaderBehaviour.Instance.CheckIfThisItemIsStored(shoppingItem.SongId))
            return VOCABULARY.Play.Get() + " " + shoppingItem.GetMusicTheoryShortSongName() + ".";
        else if (MyPlatform.PC || MyPlatform.MAC || MyPlatform.EDITOR)
            return VOCABULARY.WebShopBuy.Get();
        else
            return VOCABULARY.Buy.Get() + " " + shoppingItem.GetMusicTheoryShortSongName() + ". " + IAPManager.Instance.GetMelvotraPriceString("com.rensavia.melvotra.ism" + shoppingItem.PriceCode);
    }

    public void OnDownloadFreeClick()
    {
        if (BasicObjects.Instance.ScreenManager.MusicTheory.SelectedMusicTheoryBundleBehaviour.Item == null)
        {
            Debug.LogError("ERROR: cannot download free Music Theory : null");
            return;
        }
        // This path always acts on the fixed free song id, not on the selected bundle's ids. The
        // null check above only makes sure a bundle is selected.
        int songId = FreeScoresManager.FreeMusicTheorySongId;

        if (ProductDownloaderBehaviour.Instance.CheckIfThisItemIsStored(songId))
        {
            // The result decides the action. -1 closes the popup, shows the scores panel and
            // starts the full download. Any other value below 100 shows the in-progress alert. 100
            // or more plays the song from the cabinet.
            int songProgress = ProductDownloaderBehaviour.Instance.CheckIfThisItemIsInCabinetAndGetDownloadProgress(songId);

            if (songProgress == -1)
            {
                ClosePopup();
                BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Scores);
                ProductDownloaderBehaviour.Instance.DownloadFullSongAsync(songId);
            }
            else if (songProgress < 100)
                NativeWrapper.ShowAlert(VOCABULARY.DownloadInProgressTitle.Get(), VOCABULARY.DownloadInProgressText.Get());
            else
                FindObjectOfType<MyCabinetMenuBehaviour>().ClickPlayButtonOnCabinetItem(songId);
        }
        else
        {
            ClosePopup();
            // The main preloader opened here is closed again in OnShoppingItemAddedToCabinet once
            // the save reports back.
            BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader, false);
            BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Scores);

            // The flag passed on is the inverse of the free song's purchase status.
            bool changeCabinet = !IAPManager.IsPurchased(songId);
            ProductDownloaderBehaviour.Instance.SaveSongToCabinet(songId, changeCabinet, OnShoppingItemAddedToCabinet);
        }
    }

    public void OnBuyButtonClick()
    {
        if (BasicObjects.Instance.ScreenManager.MusicTheory.SelectedMusicTheoryBundleBehaviour.Item == null)
        {
            Debug.LogError("ERROR: cannot buy Music Theory : null");
            return;
        }
        ShoppingItem shoppingItem = BasicObjects.Instance.ScreenManager.MusicTheory.SelectedMusicTheoryBundleBehaviour.Item;

        // The analytics event is sent on every click that gets past the null check, before any
        // branch. That includes owned items that are only downloaded or focused.
        MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.ShopBuyButton, new Dictionary<string, string>
        {
            {"Song ID", shoppingItem.SongId.ToString(CultureInfo.InvariantCulture)},
            {"Song Name", shoppingItem.SongName.Get()},
            {"Composer Name", shoppingItem.ComposerName.Get()},
            {"Instrument", shoppingItem.Instrument.Get()},
            {"Music Theory", "true" }
        });

        if (IAPManager.IsPurchased(shoppingItem.SongId) || AccessManager.Instance.Subscription.IsMusicTheoryActive)
        {
            // When every level is already stored, the cabinet is only focused on the first level
            // and the popup stays open. FillData sorts the list in place, so index 0 is the level
            // whose title sorts first.
            if (CheckIfAllBundleItemsAreStored(shoppingItem))
            {
                BasicObjects.Instance.ScreenManager.Scores.FocusCabinetOnItem(shoppingItem.BundleItemsData[0].SongId);
            }
            else
            {
                BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader, false);
                BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Scores);

                List<int> songIds = new List<int>();
                foreach (BundleItemData bundleItemData in shoppingItem.BundleItemsData)
                {
                    songIds.Add(bundleItemData.SongId);
                }
                // All level ids go into one call, grouped under the bundle's English song name.
                ProductDownloaderBehaviour.Instance.SaveListOfSongsInFolderAndImport(songIds, shoppingItem.SongName.English, OnShoppingItemAddedToCabinet);
                // This runs whenever the subscription is active, even if the item was also bought.
                if (AccessManager.Instance.Subscription.IsMusicTheoryActive)
                    ProductDownloaderBehaviour.Instance.LogSubscriptionDownload(shoppingItem.SongId);

                ClosePopup();
            }
        }
        else
        {
            // Desktop buyers go to the web shop, with the instrument id from the English
            // instrument name as an invariant string. This path does not check whether the store
            // is ready.
            if (MyPlatform.MAC || MyPlatform.PC)
            {
                BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Scores);
                BasicObjects.Instance.BackgroundCoroutines.RedirectToWebShop(InstrumentDataConverter.GetInstrumentId(shoppingItem.Instrument.English).ToString(CultureInfo.InvariantCulture),
                    shoppingItem.SongId);
            }
            else
            {
                // Purchases are refused until the store reaches Ready.
                // The enum is compared by order, so states declared after it also pass.
                if (IAPManager.Instance.StoreInitState < STORE_INITIALIZATION_STATE.Ready)
                {
                    NativeWrapper.ShowAlert(VOCABULARY.PleaseWait.Get(), VOCABULARY.StoreNotInitialized.Get());
                    return;
                }
                // ** Appstore product id
                string melvotraSongId = MusicTheoryBundleBehaviour.GetMTPriceCodeWithSubscriptionStatus(shoppingItem.PriceCode);

                IAPManager.Instance.BuyConsumable(melvotraSongId, shoppingItem.SongId, InstrumentDataConverter.GetInstrumentId(shoppingItem.Instrument.Get()),
                    shoppingItem.SongName.English, shoppingItem.IsBundle, null, false, new PurchaseSource(UILocation.Discover, true));

                ClosePopup();
            }
        }
    }

    /// <summary>
    /// Shared completion handler for the single-song and bundle downloads. The preloader is closed
    /// and an open cabinet is reloaded whatever success holds. Only non-bundle saves go on to fetch
    /// the full song.
    /// </summary>
    public void OnShoppingItemAddedToCabinet(bool success, bool isBundle, int songId)
    {
        BasicObjects.Instance.FrameRateManager.RequestRender(0.55f); // we need to wait for vectrosity lines to fade in
        BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
        var cabinet = BasicObjects.Instance.ScreenManager.Scores;
        if (cabinet.IsOpened)
            cabinet.Reload();

        if (!isBundle)
            ProductDownloaderBehaviour.Instance.DownloadFullSongAsync(songId);
    }

    /// <summary>
    /// Returns true for an empty list, because the loop never runs.
    /// </summary>
    bool CheckIfAllBundleItemsAreStored(ShoppingItem item)
    {
        foreach (BundleItemData bundleItemData in item.BundleItemsData)
        {
            if (!ProductDownloaderBehaviour.Instance.CheckIfThisItemIsStored(bundleItemData.SongId))
                return false;
        }
        return true;
    }

    /// <summary>
    /// Order matters here. The earlier cover download is stopped, the old lines are cleared before
    /// FillData adds new ones, and the scroll resets to the top after the content is built. The
    /// details coroutine may then clear and refill again.
    /// </summary>
    public override void OnOpened()
    {
        base.OnOpened();

        if (ComposerImageDownloadCoroutine != null)
            StopCoroutine(ComposerImageDownloadCoroutine);
        ComposerImageDownloadCoroutine = StartCoroutine(DownloadCoverImageCoroutine(BasicObjects.Instance.ScreenManager.MusicTheory.SelectedMusicTheoryBundleBehaviour.Item.ImageURL));

        ClearScrollView();
        FillData();
        Scroll.verticalNormalizedPosition = 1f;

        StartCoroutine(DownloadDetailsCoroutine());
    }

    /// <summary>
    /// Resetting first keeps the previous bundle's cover from showing while loading. It waits one
    /// more frame after the request ends. On failure it only logs, leaving the image in its reset
    /// state.
    /// </summary>
    IEnumerator DownloadCoverImageCoroutine(string url)
    {
        ComposerImage.Reset();

        MelvotraRequest tr = new TextureRequest(this, url, "MusicTheoryDetailsPopupBehaviour_DownloadCover");
        yield return tr.coroutine;

        yield return null;

        if (tr.Result != UnityWebRequest.Result.Success)
        {
            Debug.Log("MusicTheoryDetailsPopupBehaviour DownloadCoverCoroutine: WWW error: " + tr.Error);
            yield break;
        }

        ComposerImage.SetTextureWithFadeIn(tr.Texture);
    }

    /// <summary>
    /// Rebuilds the level columns, then sizes the levels bubble from them. The bubble height is the
    /// content height plus 150 plus 48. With columns of 400 and 300, portrait stacks them for
    /// 400+300+198 = 898, and landscape places them side by side for max(400,300)+198 = 598.
    /// </summary>
    void UpdateComponentsLayout()
    {
        LevelsLayoutBuilder0.UpdateAllChildren();
        LevelsLayoutBuilder1.UpdateAllChildren();

        if (Screen.width < Screen.height)
        {
            // ** PORTRAIT MODE
            SongLinesContainer0.anchorMax = new Vector2(
                1f,
                1f
            );
            SongLinesContainer1.anchorMin = new Vector2(
                0f,
                1f
            );
            // Places container 1 right under container 0's bottom edge, so this depends on
            // container 0's height already being up to date.
            SongLinesContainer1.anchoredPosition = new Vector2(
                SongLinesContainer1.anchoredPosition.x,
                -SongLinesContainer0.rect.height + SongLinesContainer0.anchoredPosition.y
            );

            LevelsBubble.SetSizeWithCurrentAnchors(
                RectTransform.Axis.Vertical,
                SongLinesContainer0.rect.height + SongLinesContainer1.rect.height + 150f + 48f
            );
        }
        else
        {
            // ** LANDSCAPE MODE
            SongLinesContainer0.anchorMax = new Vector2(
                0.5f,
                1f
            );
            SongLinesContainer1.anchorMin = new Vector2(
                0.5f,
                1f
            );
            SongLinesContainer1.anchoredPosition = new Vector2(
                SongLinesContainer1.anchoredPosition.x,
                -150f
            );

            LevelsBubble.SetSizeWithCurrentAnchors(
                RectTransform.Axis.Vertical,
                Mathf.Max(
                    SongLinesContainer0.rect.height,
                    SongLinesContainer1.rect.height
                ) + 150f + 48f
            );
        }

        InfoBubble.UpdateSize();

        // The content's bottom padding clears the button area plus 48, floored. For example, a
        // button area 330.6 high gives 378.
        MainLayoutBuilder.Paddings.bottom = Mathf.FloorToInt(BottomButtonsLayoutBuilder.GetRectTransform().rect.height + 48f);
        MainLayoutBuilder.UpdateAllChildren();

        UpdateBottomButtonsPosition();
    }

    /// <summary>
    /// In phone mode the positions are left as they are. On tablet or PC, portrait with a trial
    /// button stacks Buy at 402 and trial at 114. Landscape places them side by side at x -604 and
    /// 604. Without a trial button, Buy is centred at 114.
    /// </summary>
    void UpdateBottomButtonsPosition()
    {
        if (!SETTINGS.PhoneMode)
        {
            if (TryFreeButton.activeSelf)
            {
                if (Screen.height > Screen.width)
                {
                    BuyButton.GetRectTransform().anchoredPosition = new Vector2(0.0f, 402.0f);
                    TryFreeButton.GetRectTransform().anchoredPosition = new Vector2(0.0f, 114.0f);
                }
                else
                {
                    TryFreeButton.GetRectTransform().anchoredPosition = new Vector2(-604.0f, 114.0f);
                    BuyButton.GetRectTransform().anchoredPosition = new Vector2(604.0f, 114.0f);
                }
            }
            else
            {
                BuyButton.GetRectTransform().anchoredPosition = new Vector2(0.0f, 114.0f);
            }

        }

        if (SETTINGS.PhoneMode || !TryFreeButton.activeSelf)
        {
            return;
        }
        if (Screen.height > Screen.width)
        {
            BuyButton.GetRectTransform().anchoredPosition = new Vector2(0.0f, 402.0f);
            TryFreeButton.GetRectTransform().anchoredPosition = new Vector2(0.0f, 114.0f);
        }
        else
        {
            TryFreeButton.GetRectTransform().anchoredPosition = new Vector2(-604.0f, 114.0f);
            BuyButton.GetRectTransform().anchoredPosition = new Vector2(604.0f, 114.0f);
        }
    }

    /// <summary>
    /// A non-empty first-level title is taken to mean the details are already loaded, and then
    /// nothing happens. Otherwise it shows the preloader, requests the details and checks once per
    /// frame until loading ends. It then rebuilds the lines and hides the preloader.
    /// </summary>
    IEnumerator DownloadDetailsCoroutine()
    {
        if (!string.IsNullOrEmpty(BasicObjects.Instance.ScreenManager.MusicTheory.SelectedMusicTheoryBundleBehaviour.Item.BundleItemsData[0].Title))
            yield break;

        Preloader.StartWithDelay(PreloaderDelayType.NoDelay);

        BasicObjects.Instance.ScreenManager.MusicTheory.SelectedMusicTheoryBundleBehaviour.DownloadSongDetails();
        while (BasicObjects.Instance.ScreenManager.MusicTheory.SelectedMusicTheoryBundleBehaviour.LoadingDetailsNow)
            yield return null;

        ClearScrollView();
        FillData();
        Preloader.FadeOutAndDisable();
    }

    public override void UpdateLayout(bool hasResolutionChanged, bool hasOrientationChanged = false)
    {
        base.UpdateLayout(hasResolutionChanged, hasOrientationChanged);
        UpdateComponentsLayout();
    }

    /// <summary>
    /// Stops the cover download, clears the image and removes the level lines, so the next open
    /// starts empty.
    /// </summary>
    public override void OnClosed()
    {
        base.OnClosed();

        if (ComposerImageDownloadCoroutine != null)
            StopCoroutine(ComposerImageDownloadCoroutine);

        ComposerImage.Reset();

        Resources.UnloadUnusedAssets();
        ClearScrollView();
    }

    /// <summary>
    /// DestroyImmediate removes each child at once, so childCount drops and the loops end. Plain
    /// Destroy only takes effect at the end of the frame. It also ensures FillData, which runs
    /// right after, builds into empty containers.
    /// </summary>
    void ClearScrollView()
    {
        while (SongLinesContainer0.childCount > 0)
        {
            DestroyImmediate(SongLinesContainer0.transform.GetChild(0).gameObject);
        }
        while (SongLinesContainer1.childCount > 0)
        {
            DestroyImmediate(SongLinesContainer1.transform.GetChild(0).gameObject);
        }
        Resources.UnloadUnusedAssets();
    }

    public void ClosePopup()
    {
        BasicObjects.Instance.ScreenManager.ClosePanel(this);
    }

    void FillData()
    {
        InitBottomButtons();

        Title1.text = VOCABULARY.BundleNameBeginning.Get();
        Title2.text = BasicObjects.Instance.ScreenManager.MusicTheory.SelectedMusicTheoryBundleBehaviour.Item.GetMusicTheoryShortSongName();
        Subtitle.text = BasicObjects.Instance.ScreenManager.MusicTheory.SelectedMusicTheoryBundleBehaviour.Item.SongName.Get();
        InfoBubbleText.text = VOCABULARY.MTSub1.Get() + Title2.text +
                              VOCABULARY.MTSub2.Get() + BasicObjects.Instance.ScreenManager.MusicTheory.SelectedMusicTheoryBundleBehaviour.Item.BundleItemsData.Count.ToString(CultureInfo.InvariantCulture) +
                              VOCABULARY.MTSub3.Get();

        // The price starts as the bundle list's own label. It is replaced only when that label is
        // the try-for-free text: with Restore if owned, with a fixed label on desktop, and
        // otherwise with the store price.
        string priceText = BasicObjects.Instance.ScreenManager.MusicTheory.SelectedMusicTheoryBundleBehaviour.PriceTxt.text, musicTheoryCode;
        bool showBuyNow;
        if (priceText == VOCABULARY.TryForFree.Get())
        {
            if (IAPManager.IsPurchased(BasicObjects.Instance.ScreenManager.MusicTheory.SelectedMusicTheoryBundleBehaviour.Item.SongId))
                priceText = VOCABULARY.Restore.Get();
            else if (MyPlatform.PC || MyPlatform.MAC)
                priceText = "Melvotra";
            else
            {
                musicTheoryCode = MusicTheoryBundleBehaviour.GetMTPriceCodeWithSubscriptionStatus(BasicObjects.Instance.ScreenManager.MusicTheory.SelectedMusicTheoryBundleBehaviour.Item.PriceCode);
                priceText = IAPManager.Instance.GetMelvotraPriceString("com.rensavia.melvotra.ism" + musicTheoryCode);
            }
        }

        for (int i = 0; i < PriceTxts.Length; i++)
        {
            PriceTxts[i].text = priceText;
        }

        musicTheoryCode = MusicTheoryBundleBehaviour.GetMTPriceCodeWithSubscriptionStatus(BasicObjects.Instance.ScreenManager.MusicTheory.SelectedMusicTheoryBundleBehaviour.Item.PriceCode);
        // Buy-now labels show only when the final price text equals the store price string for
        // this code. That is the case when the price came from the store lookup, not Restore or
        // the "Melvotra" label.
        showBuyNow = priceText == IAPManager.Instance.GetMelvotraPriceString("com.rensavia.melvotra.ism" + musicTheoryCode);

        for (int i = 0; i < BuyNowTxts.Length; i++)
        {
            BuyNowTxts[i].gameObject.SetActive(showBuyNow);
        }

        // ** Sort levels by title
        BasicObjects.Instance.ScreenManager.MusicTheory.SelectedMusicTheoryBundleBehaviour.Item.BundleItemsData
            .Sort(CompareBundleItemsData);

        // ** Create lines for each level
        int count = BasicObjects.Instance.ScreenManager.MusicTheory.SelectedMusicTheoryBundleBehaviour.Item.BundleItemsData.Count;
        // The list was just sorted in place on the shared item. Lines with index below count/2 go
        // to container 0. For 5 levels, 2.5 sends indices 0, 1 and 2 to container 0 and 3 and 4 to
        // container 1; for 4 levels it splits 2 and 2.
        for (int i = 0; i < count; i++)
        {
            MusicTheorySongLineBehaviour musicTheorySongLineBehaviour = Instantiate(SongLinePrefab, i < count / 2f ? SongLinesContainer0 : SongLinesContainer1);
            RectTransform rectTransform = musicTheorySongLineBehaviour.GetRectTransform();
            // Forces unit scale and zero local position under the new parent, whatever the prefab
            // holds.
            rectTransform.localScale = Vector3.one;
            rectTransform.localPosition = Vector3.zero;
            // Every line gets the purchase status of the whole bundle, not of its own level.
            musicTheorySongLineBehaviour.Set(BasicObjects.Instance.ScreenManager.MusicTheory.SelectedMusicTheoryBundleBehaviour.Item.BundleItemsData[i],
                BasicObjects.Instance.ScreenManager.MusicTheory.SelectedMusicTheoryBundleBehaviour.Item.GetMusicTheoryShortSongName(), IAPManager.IsPurchased(BasicObjects.Instance.ScreenManager.MusicTheory.SelectedMusicTheoryBundleBehaviour.Item.SongId));
            // The back-reference lets the line call into this popup.
            musicTheorySongLineBehaviour.DetailsPopup = this;
        }

        UpdateComponentsLayout();
    }

    /// <summary>
    /// This is the current-culture string comparison, with null titles sorting first. Numbers are
    /// compared as text, so "Level 10" sorts before "Level 2".
    /// </summary>
    static int CompareBundleItemsData(BundleItemData x, BundleItemData y)
    {
        return String.Compare(x.Title, y.Title);
    }
}
