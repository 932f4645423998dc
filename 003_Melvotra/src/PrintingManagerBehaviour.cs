/*
 * Runs the studio print flow: it decides whether the current score may be printed, asks the server
 * when needed, and then starts rendering through PrintContainerBehaviour, shows a confirmation
 * popup, or offers a purchase or trial skip. OnPrintButtonClick starts PrintButtonCoroutine. For
 * subscription products that coroutine sends an "iCheckPrintings" request with isPaid 0, and the
 * positional JSON array it gets back picks the outcome. When the server reports the score as
 * already printed, a confirmation popup appears; its button leads to OnPrintConfirmationClicked,
 * which sends "iCanPrint" before rendering. Other products render at once and then report with
 * isPaid 1. The coroutines share PrintingValidationInProgress and the static
 * PrintContainerBehaviour.NeedPreloader.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using DG.Tweening;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Newtonsoft.Json;

public class PrintingManagerBehaviour : MonoBehaviour
{
    public StudioInitializerBehaviour StudioInitializer;
    public AnnotationsManagerBehaviour AnnotationsManager;
    public Canvas ExtraPrintingsPopUp;
    public Canvas SkipFreeTrialPricePopUp;
    /// <summary>
    /// Hidden in Start and switched on just before each Print call, so rendering objects are only
    /// active while a print is being produced.
    /// </summary>
    public GameObject PrintRendering;

    public Text PrintingConfirmationText;
    public Canvas PrintingConfirmationCanvas;

    /// <summary>
    /// True only while a server validation request is in flight. OnPrintButtonClick reads it so
    /// repeated taps start no second check. The paid branch never sets it.
    /// </summary>
    bool PrintingValidationInProgress;

    void Start ()
    {
        PrintRendering.SetActive(false);
    }

    public void OnPrintButtonClick()
    {
        // This partner block is checked before the in-progress flag, so the alert appears even
        // while a validation is running.
        if (PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongPrintingBlocked)
        {
            NativeWrapper.ShowAlert(VOCABULARY.PartnerPrintBlockedTitle.Get(), VOCABULARY.PartnerPrintBlockedText.Get());
            return;
        }

        // A coroutine runs synchronously up to its first yield, so the flag is already set when
        // this call returns. A second click during the network wait is therefore ignored.
        if(!PrintingValidationInProgress)
            StartCoroutine(PrintButtonCoroutine());
    }

    public void OnBuy4ExtraPrintingsClick()
    {
        // Mobile builds buy through the in-app store. Other platforms close every popup and open
        // the web cart instead.
        if (MyPlatform.IOS || MyPlatform.ANDROID)
            PersistentSingletonPrefab<IAPManager>.Instance.Buy4ExtraPrintings();
        else
        {
            BasicObjects.Instance.PopupInitializer.CloseAllPopups();
            Application.OpenURL("https://melvotra.example/cart/printings/pay-info");
        }
    }

    /// <summary>
    /// Chooses the popup for a user whose access is blocked by a free trial. An iOS store that is
    /// not ready, or an "apple" trial seen on a non-iOS device, only produces an alert. "stripe"
    /// and "apple" open the priced popup; any other platform value opens the extra-printings popup
    /// with its first argument false.
    /// </summary>
    void OpenSkipFreeTrialPopUp(string trialPlatform, string redirectUrl, string price = "")
    {
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.SkipFreeTrialShown, new Dictionary<string, string>
        {
            { "Email", PlayerPrefs.GetString("UserEmail") },
            { "Song Id", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString(CultureInfo.InvariantCulture) },
            { "Score Id", PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.ScoreId.ToString(CultureInfo.InvariantCulture) },
            { "By Subscription", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongBySubscription.ToString(CultureInfo.InvariantCulture) }
        });

        // The store check comes after the analytics event, so the event is tracked even when the
        // alert stops the flow.
        if (MyPlatform.IOS && PersistentSingletonPrefab<IAPManager>.Instance.StoreInitState != STORE_INITIALIZATION_STATE.Ready)
        {
            NativeWrapper.ShowAlert(VOCABULARY.PleaseWait.Get(), VOCABULARY.StoreNotInitialized.Get());
            return;
        }

        if (trialPlatform == "apple" && !MyPlatform.IOS)
        {
            NativeWrapper.ShowAlert(VOCABULARY.PrintAccess.Get(),
                    VOCABULARY.SubscriptionInFreeTrialNoPrinting.Get() + "\n\n" + VOCABULARY.GoPrintOniOS.Get());
            return;
        }

        if (trialPlatform == "stripe" || trialPlatform == "apple")
        {
            BasicObjects.Instance.PopupInitializer.OpenPopup(SkipFreeTrialPricePopUp);
            SkipFreeTrialPricePopUp.GetComponent<SkipFreeTrialPricedPopupBehaviour>().SetData(trialPlatform, redirectUrl, price);
            
        }
        else
        {
            BasicObjects.Instance.PopupInitializer.OpenPopup(ExtraPrintingsPopUp);
            ExtraPrintingsPopUp.GetComponent<StudioNotesButtonPopUpBehaviour>().SetData(false, trialPlatform, redirectUrl);
        }
    }

    /// <summary>
    /// Offers four extra printings. On mobile the displayed price comes from the ready in-app
    /// store, and webPrice is ignored. Elsewhere webPrice, which the server supplies, is shown as
    /// is.
    /// </summary>
    void OpenExtraPrintingsPopUp(string webPrice)
    {
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.Extra4PrintingsShown, new Dictionary<string, string>
        {
            { "Email", PlayerPrefs.GetString("UserEmail") },
            { "Song Id", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString(CultureInfo.InvariantCulture) },
            { "Score Id", PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.ScoreId.ToString(CultureInfo.InvariantCulture) },
            { "By Subscription", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongBySubscription.ToString(CultureInfo.InvariantCulture) }
        });

        if (MyPlatform.IOS || MyPlatform.ANDROID)
        {
            if (PersistentSingletonPrefab<IAPManager>.Instance.StoreInitState == STORE_INITIALIZATION_STATE.Ready)
            {
                BasicObjects.Instance.PopupInitializer.OpenPopup(ExtraPrintingsPopUp);
                ExtraPrintingsPopUp.GetComponent<StudioNotesButtonPopUpBehaviour>().SetData(true,

                    PersistentSingletonPrefab<IAPManager>.Instance.GetMelvotraPriceString(PersistentSingletonPrefab<IAPManager>.Instance.ExtraPrintingsProductId), "");
            }
            else
            {
                NativeWrapper.ShowAlert(VOCABULARY.PleaseWait.Get(), VOCABULARY.StoreNotInitialized.Get());
            }
        }
        else
        {
            BasicObjects.Instance.PopupInitializer.OpenPopup(ExtraPrintingsPopUp);
            ExtraPrintingsPopUp.GetComponent<StudioNotesButtonPopUpBehaviour>().SetData(true, webPrice, "");
        }
    }

    /// <summary>
    /// Sends the "Print Request" event, then branches on whether the product is a subscription.
    /// Only the subscription branch asks the server before rendering.
    /// </summary>
    IEnumerator PrintButtonCoroutine()
    {
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ScoreButton, new Dictionary<string, string>
        {
            { "Button Name", "Print Request" },
            { "Email", PlayerPrefs.GetString("UserEmail") },
            { "Song Id", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString(CultureInfo.InvariantCulture) },
            { "Score Id", PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.ScoreId.ToString(CultureInfo.InvariantCulture) },
            { "By Subscription", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongBySubscription.ToString(CultureInfo.InvariantCulture) },
            { "Free Trial Active", PlayerPrefs.GetInt("FreeTrialActive", -1).ToString()},
            { "Is Promo", AccessManager.Instance.Subscription.IsPromo ? "1" : "0" }

        });

        if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.SubscriptionProduct)
        {
            if (!PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
            {
                NativeWrapper.ShowAlert(VOCABULARY.PrintNotAvailable.Get(), VOCABULARY.InternetForPrinting.Get());
                yield break;
            }

            // The preloader flag is set true several times around the request and cleared only
            // after it returns, so it stays on for the whole wait.
            PrintContainerBehaviour.NeedPreloader = true;
            WWWForm wwwForm = new WWWForm();
            wwwForm.AddField("action", "iCheckPrintings");
            wwwForm.AddField("isPaid", "0");
            wwwForm.AddField("email", PlayerPrefs.GetString("UserEmail", ""));
            wwwForm.AddField("scoreId", PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.ScoreId);
            wwwForm.AddField("postId", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId);
            wwwForm.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());

            // setId is sent only when DefaultPitch is non-empty, and it carries the score id, the
            // same value as scoreId.
            if (!string.IsNullOrEmpty(PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.DefaultPitch))
            {
                wwwForm.AddField("setId", PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.ScoreId);
            }

            PrintingValidationInProgress = true;
            PrintContainerBehaviour.NeedPreloader = true;
            MelvotraRequest tr = new MelvotraRequest(this, wwwForm, "", "iCheckPrintings");
            yield return tr.coroutine;
            PrintContainerBehaviour.NeedPreloader = true;
            PrintingValidationInProgress = false;
            PrintContainerBehaviour.NeedPreloader = false;

            // A failed request yields the same no-internet alert as the offline check, so the user
            // cannot tell the two apart.
            if (ProductDownloaderBehaviour.WWWRHasError(tr, log: true))
            {
                NativeWrapper.ShowAlert(VOCABULARY.PrintNotAvailable.Get(), VOCABULARY.InternetForPrinting.Get());
                yield break;
            }

            // The response is read as a positional array. Index 1 is access, 2 is extra offered, 3
            // is already printed, 4 and 5 are the message title and text, 6 is the web price, 7
            // and 8 are the trial platform and redirect, and 10 is a price object. Indices 1 to 5
            // are read without a length check. Index 0 is not read here.
            JSONObject nodes = new JSONObject(DownloadManager.FixCharacterEncoding(tr.Response));

            // Numbers are rounded before comparing, so 1.0 or 0.9999 both count as true, and any
            // other value counts as false.
            bool HasAccess = Mathf.RoundToInt(nodes.list[1].n) == 1;
            bool IsExtraOffered = Mathf.RoundToInt(nodes.list[2].n) == 1;
            bool Printed = Mathf.RoundToInt(nodes.list[3].n) == 1;
            string messageTitle = nodes.list[4].str;
            string messageText = nodes.list[5].str;
            // Platform and redirect need at least 9 elements. With 8 elements both stay empty, the
            // trial branch is skipped, and only the message alert can appear.
            string platform = nodes.list.Count >= 9 ? nodes.list[7].str : "";
            string redirect = nodes.list.Count >= 9 ? nodes.list[8].str : "";

            if (!HasAccess)
            {
                // Promo subscribers always get the partner skip-trial popup and stop here,
                // whatever the extra-offer or platform fields say.
                if (AccessManager.Instance.Subscription.IsPromo)
                {
                    BasicObjects.Instance.PopupInitializer.OpenPopup(BasicObjects.Instance.PopupInitializer.DefaultStudioPopup);
                    BasicObjects.Instance.PopupInitializer.DefaultStudioPopup.GetComponent<DefaultStudioPopupBehaviour>()
                        .FillDataWithCallback(VOCABULARY.PrintAccess.Get(), VOCABULARY.SkipFreeTrialTextPartner.Get(),
                            VOCABULARY.SkipFreeTrialButtonPartner.Get(), OnSkipFreeTrialClicked, true);
                    yield break;
                }

                if (IsExtraOffered)
                {
                    // A 7-element response uses element 6 as the price. A shorter one, or an empty
                    // string at index 6, falls back to the localized "Buy" label.
                    var webPrice = nodes.list.Count > 6 ? nodes.list[6].str : VOCABULARY.Buy.Get();

                    if (webPrice == "")
                        webPrice = VOCABULARY.Buy.Get();

                    OpenExtraPrintingsPopUp(webPrice);
                    // After a one-frame wait the coroutine continues to the message alert below,
                    // so the server message can appear on top of the extra-printings popup.
                    yield return null;
                }
                else if (platform != "")
                {
                    string price = "";
                    if (nodes.list.Count > 10)
                    {
                        // Needs at least 11 elements. Inner elements 1 and 2 are joined with a
                        // space, so "USD" and 4.99 give "USD 4.99". The float is formatted with
                        // the current culture.
                        price = $"{nodes.list[10].list[1].str} {nodes.list[10].list[2].f}";
                    }

                    OpenSkipFreeTrialPopUp(platform, redirect, price);
                    yield break;

                }

                if (!string.IsNullOrEmpty(messageTitle) && !string.IsNullOrEmpty(messageText))
                    NativeWrapper.ShowAlert(messageTitle, messageText);
            }
            else
            {
                // With access granted, an unprinted score renders at once. An already printed
                // score first asks for confirmation, and the server's message text fills the
                // confirmation popup.
                if (!Printed)
                {

                    PrintRendering.SetActive(true);
                    FindObjectOfType<PrintContainerBehaviour>().Print();
                }
                else
                {
                    PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ScorePrintConfirmationShown, new Dictionary<string, string>
                    {
                        { "Email", PlayerPrefs.GetString("UserEmail") },
                        { "Song Id", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString(CultureInfo.InvariantCulture) },
                        { "Score Id", PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.ScoreId.ToString(CultureInfo.InvariantCulture) },
                        { "By Subscription", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongBySubscription.ToString(CultureInfo.InvariantCulture) }
                    });

                    BasicObjects.Instance.PopupInitializer.OpenPopup(PrintingConfirmationCanvas);
                    PrintingConfirmationText.text = messageText;
                }
            }
        }
        else
        {
            // Non-subscription products print before any server call. The following isPaid 1
            // request only reports the print; its response is awaited but not read.
            PrintRendering.SetActive(true);
            FindObjectOfType<PrintContainerBehaviour>().Print();

            WWWForm wwwForm = new WWWForm();
            wwwForm.AddField("action", "iCheckPrintings");
            wwwForm.AddField("isPaid", "1");
            wwwForm.AddField("email", PlayerPrefs.GetString("UserEmail", ""));
            wwwForm.AddField("scoreId", PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.ScoreId);
            wwwForm.AddField("postId", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId);
            wwwForm.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());

            if (!string.IsNullOrEmpty(PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.DefaultPitch))
            {
                wwwForm.AddField("setId", PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.ScoreId);
            }

            MelvotraRequest tr = new MelvotraRequest(this, wwwForm, "", "iCheckPrintings");
            yield return tr.coroutine;
        }
    }

    /// <summary>
    /// Sends the user to the upgrade flow. Mobile redirects to the GoPremium shop page. Desktop
    /// builds a login URL from the web language code and the stored AuthToken, which is empty if
    /// none is stored. The studio is then left through StudioInitializer's return-to-shop
    /// coroutine.
    /// </summary>
    void OnSkipFreeTrialClicked()
    {
        GoPremiumPanelBehaviour.Source = new PurchaseSource(UILocation.StudioPrintings, false);

        if (MyPlatform.ANDROID || MyPlatform.IOS)
        {
            PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectPage = ShopStateBehaviour.ShopPage.GoPremium;
        }
        else
        {
            PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectUrl = "https://melvotra.example/" + VOCABULARY.GetCurrentWebLangCode() +
                "/desktop/login/?token=" + PlayerPrefs.GetString("AuthToken", "") + "&redirectUrl=my-account/upgrade-fictive/subscription/plans";
        }

        StartCoroutine(StudioInitializer.OnReturnToShopButtonClickCoroutine(true));
    }

    /// <summary>
    /// Invoked from the confirmation popup. It starts its coroutine without checking
    /// PrintingValidationInProgress.
    /// </summary>
    public void OnPrintConfirmationClicked()
    {
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.ScoreButton, new Dictionary<string, string>
        {
            { "Button Name", "Print Confirmed" },
            { "Email", PlayerPrefs.GetString("UserEmail") },
            { "Song Id", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString(CultureInfo.InvariantCulture) },
            { "Score Id", PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.ScoreId.ToString(CultureInfo.InvariantCulture) },
            { "By Subscription", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongBySubscription.ToString(CultureInfo.InvariantCulture) }
        });

        StartCoroutine(PrintConfirmationCoroutine());
    }

    /// <summary>
    /// Runs the "iCanPrint" check after the user confirms a reprint. Its response layout is shifted
    /// one place from iCheckPrintings: index 0 is a success flag, indices 1 and 2 are access and
    /// extra offered, 3 and 4 are the message, and 5 is the web price.
    /// </summary>
    IEnumerator PrintConfirmationCoroutine()
    {
        if (!PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable)
        {
            NativeWrapper.ShowAlert(VOCABULARY.PrintNotAvailable.Get(), VOCABULARY.InternetForPrinting.Get());
            yield break;
        }

        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("action", "iCanPrint");
        wwwForm.AddField("email", PlayerPrefs.GetString("UserEmail", ""));
        wwwForm.AddField("scoreId", PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.ScoreId);
        wwwForm.AddField("postId", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId);
        wwwForm.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());

        if (!string.IsNullOrEmpty(PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.DefaultPitch))
        {
            wwwForm.AddField("setId", PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.ScoreId);
        }

        PrintingValidationInProgress = true;
        PrintContainerBehaviour.NeedPreloader = true;
        MelvotraRequest tr = new MelvotraRequest(this, wwwForm, "", "iCanPrint");
        yield return tr.coroutine;
        PrintingValidationInProgress = false;
        PrintContainerBehaviour.NeedPreloader = false;

        // Failure is judged by the request's Result here, not by the WWWRHasError helper used in
        // the first check.
        if (tr.Result != UnityWebRequest.Result.Success)
        {
            NativeWrapper.ShowAlert(VOCABULARY.PrintNotAvailable.Get(), VOCABULARY.InternetForPrinting.Get());
            yield break;
        }

        Debug.Log("iCanPrint: " + DownloadManager.FixCharacterEncoding(tr.Response));

        JSONObject nodes = new JSONObject(DownloadManager.FixCharacterEncoding(tr.Response));
        // The response text has already been parsed into nodes, so the request can be disposed
        // before the fields are read.
        tr.Dispose();

        // A zero status is treated like a network failure and shows the same alert.
        if (Mathf.RoundToInt(nodes.list[0].n) == 0)
        {
            NativeWrapper.ShowAlert(VOCABULARY.PrintNotAvailable.Get(), VOCABULARY.InternetForPrinting.Get());
            yield break;
        }

        bool HasAccess = Mathf.RoundToInt(nodes.list[1].n) == 1;
        bool IsExtraOffered = Mathf.RoundToInt(nodes.list[2].n) == 1;
        string messageTitle = nodes.list[3].str;
        string messageText = nodes.list[4].str;

        if (HasAccess)
        {
            PrintRendering.SetActive(true);
            FindObjectOfType<PrintContainerBehaviour>().Print();
        }
        else
        {
            if (IsExtraOffered)
            {
                // Unlike the first check, an empty string at index 5 is passed through unchanged
                // rather than replaced with "Buy". On mobile the store price is used instead.
                var webPrice = nodes.list.Count > 5 ? nodes.list[5].str : VOCABULARY.Buy.Get();

                OpenExtraPrintingsPopUp(webPrice);
                // As in the first check, the server message alert can follow the extra-printings
                // popup after one frame.
                yield return null;
            }

            if (!string.IsNullOrEmpty(messageTitle) && !string.IsNullOrEmpty(messageText))
                NativeWrapper.ShowAlert(messageTitle, messageText);
        }
    }
}
