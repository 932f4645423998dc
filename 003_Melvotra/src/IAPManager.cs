/*
 * Runs in-app purchasing: it registers subscription, score and print-pack products with Unity IAP,
 * starts purchases, and turns each store purchase into a server request before confirming it.
 * Purchase context is written to PlayerPrefs when a buy starts and read back in
 * ProcessPurchaseCoroutine, because the store reports results later through the IStoreListener
 * callbacks. StoreInitState gates every buy call, and OnInitialized, OnInitializeFailed and the
 * network callbacks move it between None, Initializing and Ready. Subscription and owned-product
 * state come from the server through CheckSubscriptionStatusCoroutineInner and
 * FetchUserPurchasesCoroutine, which then refresh prices, product pages, the cabinet and
 * analytics.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Policy;
using System.Text;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

/// <summary>
/// A single persistent instance is reached through
/// PersistentSingletonPrefab&lt;IAPManager&gt;.Instance. Implementing IStoreListener makes it the
/// object that Unity IAP calls back with initialization and purchase results.
/// </summary>
public class IAPManager : PersistentSingletonPrefab<IAPManager>, IStoreListener
{
    /// <summary>
    /// Debug settings.
    /// </summary>
    public DebugConfig debug = new DebugConfig(DebugConfig.VerboseMode.Auto);
    /// <summary>
    /// An ordered state compared with &lt;, &lt;= and &gt;= throughout. Anything below Ready blocks
    /// buying. None lets InitializeIfNecessary start the store again. Initializing marks a store
    /// start that has not yet reported back.
    /// </summary>
    public STORE_INITIALIZATION_STATE StoreInitState;

    /// <summary>
    /// IStoreController object. Required to continue 1-step Purchasing initialisation.
    /// </summary>
    private IStoreController m_StoreController;

    /// <summary>
    /// IExtensionProvider object. Required to continue 1-step Purchasing initialisation.
    /// </summary>
    private IExtensionProvider m_StoreExtensionProvider;
    /// <summary>
    /// Taken from the extension provider in OnInitialized and used in ProcessPurchaseCoroutine to
    /// read introductory price data for SubscriptionManager.
    /// </summary>
    private IAppleExtensions m_AppleExtensions;

    /// <summary>
    /// Stripped from product ids before they are sent to the webhook or parsed as numbers during
    /// restoration. CustomAwake swaps it for the Android form.
    /// </summary>
    private string OldProductIdPrefix = "com.rensavia.melvotraipad.";
    /// <summary>
    /// BuyConsumable appends the price code to this, so it must match the start of every entry in
    /// ConsumableProductIds.
    /// </summary>
    public const string ConsumableProductPrefix = "com.rensavia.melvotra.ism";

    /// <summary>
    /// A one-shot target, closed and cleared by ClosePanelAfterPurchase when a purchase finishes,
    /// cannot start, or is refused.
    /// </summary>
    public PanelBase PanelToCloseAfterPurchase;

    /// <summary>
    /// These are logical product ids for the subscriptions. InitializeStore maps each one to its
    /// App Store and Google Play id, and the ProductIs... checks compare against these names,
    /// ignoring case.
    /// </summary>
    [HideInInspector]
    public string MonthlySubName = "premiummonthly";
    [HideInInspector]
    public string YearlySubName = "premiumyearly";
    [HideInInspector]
    public string YearlyNoTrialSubName = "premiumyearlynotrial";
    [HideInInspector]
    public string MonthlyDiscSubName = "discountedmonthly";
    [HideInInspector]
    public string YearlyDiscSubName = "discountedyearly";
    [HideInInspector]
    public string YearlyDiscNoTrialSubName = "discountedyearlynotrial";
    /// <summary>
    /// Registered as a consumable with the same id on every store. ProductIsExtraPrint routes its
    /// purchases to the print-pack branch.
    /// </summary>
    public string ExtraPrintingsProductId = "com.rensavia.melvotra.extra4print";

    /// <summary>
    /// Consumable price tiers, ism1 through ism53 and isma1 through isma5. InitializeStore
    /// registers each with one id for all stores, and ProductIsISM uses the list to route score and
    /// bundle purchases.
    /// </summary>
    private List<string> ConsumableProductIds = new List<string>() {
        "com.rensavia.melvotra.ism1",
        "com.rensavia.melvotra.ism2",
        "com.rensavia.melvotra.ism3",
        "com.rensavia.melvotra.ism4",
        "com.rensavia.melvotra.ism5",
        "com.rensavia.melvotra.ism6",
        "com.rensavia.melvotra.ism7",
        "com.rensavia.melvotra.ism8",
        "com.rensavia.melvotra.ism9",
        "com.rensavia.melvotra.ism10",
        "com.rensavia.melvotra.ism11",
        "com.rensavia.melvotra.ism12",
        "com.rensavia.melvotra.ism13",
        "com.rensavia.melvotra.ism14",
        "com.rensavia.melvotra.ism15",
        "com.rensavia.melvotra.ism16",
        "com.rensavia.melvotra.ism17",
        "com.rensavia.melvotra.ism18",
        "com.rensavia.melvotra.ism19",
        "com.rensavia.melvotra.ism20",
        "com.rensavia.melvotra.ism21",
        "com.rensavia.melvotra.ism22",
        "com.rensavia.melvotra.ism23",
        "com.rensavia.melvotra.ism24",
        "com.rensavia.melvotra.ism25",
        "com.rensavia.melvotra.ism26",
        "com.rensavia.melvotra.ism27",
        "com.rensavia.melvotra.ism28",
        "com.rensavia.melvotra.ism29",
        "com.rensavia.melvotra.ism30",
        "com.rensavia.melvotra.ism31",
        "com.rensavia.melvotra.ism32",
        "com.rensavia.melvotra.ism33",
        "com.rensavia.melvotra.ism34",
        "com.rensavia.melvotra.ism35",
        "com.rensavia.melvotra.ism36",
        "com.rensavia.melvotra.ism37",
        "com.rensavia.melvotra.ism38",
        "com.rensavia.melvotra.ism39",
        "com.rensavia.melvotra.ism40",
        "com.rensavia.melvotra.ism41",
        "com.rensavia.melvotra.ism42",
        "com.rensavia.melvotra.ism43",
        "com.rensavia.melvotra.ism44",
        "com.rensavia.melvotra.ism45",
        "com.rensavia.melvotra.ism46",
        "com.rensavia.melvotra.ism47",
        "com.rensavia.melvotra.ism48",
        "com.rensavia.melvotra.ism49",
        "com.rensavia.melvotra.ism50",
        "com.rensavia.melvotra.ism51",
        "com.rensavia.melvotra.ism52",
        "com.rensavia.melvotra.ism53",
        "com.rensavia.melvotra.isma1",
        "com.rensavia.melvotra.isma2",
        "com.rensavia.melvotra.isma3",
        "com.rensavia.melvotra.isma4",
        "com.rensavia.melvotra.isma5",
    };

    /// <summary>
    /// Display templates keyed by ISO currency code, where {0} takes the number. A currency missing
    /// here makes the formatting methods return an empty string or fall back to the store's own
    /// price string.
    /// </summary>
    public static Dictionary<string, string> CurrencyFormats = new Dictionary<string, string>() {
        {"EUR", "€{0}"},
        {"USD", "${0}"},
        {"CHF", "CHF {0}"},
        { "GBP", "£{0}"},
        { "JPY", "¥{0}"},
        { "BRL", "R${0}"},
        { "AUD", "A${0}"},
        { "CAD", "C${0}"},
    };
            
    /// <summary>
    /// Null except while a restore started by RestoreIOSPurchases is collecting ids. A non-null
    /// list also tells ProcessPurchaseCoroutine that an arriving subscription is not a background
    /// renewal.
    /// </summary>
    public List<int> PurchasesToRestore;
    /// <summary>
    /// True from the start of RestoreIOSPurchases until the store's restore callback runs.
    /// </summary>
    public bool WaitingForPurchaseRestoration;
    /// <summary>
    /// Raised by Buy4ExtraPrintings and lowered when the print purchase finishes, fails, or cannot
    /// be started.
    /// </summary>
    public bool PrintingPackPurchaseInProgress;

    /// <summary>
    /// Reported to Crashlytics as a custom key in Start.
    /// </summary>
    string DeviceModelAndName = "";

    /// <summary>
    /// Server-side ids of products the user owns. Null means not fetched yet: IsPurchased treats
    /// that as owning nothing, and CheckSubscriptionStatusCoroutineInner treats it as a reason to
    /// fetch.
    /// </summary>
    public List<int> PurchasedProductIds = null;

    /// <summary>
    /// Set by BuyConsumable when the purchase starts from a band preview. ProcessPurchaseCoroutine
    /// then triggers that popup's download instead of the cabinet save, and clears the field.
    /// </summary>
    private OpenedSongPopupBehaviour BundlePreviewPopUp;
    /// <summary>
    /// True while CheckSubscriptionStatusCoroutineInner runs between its login check and the end of
    /// its response handling.
    /// </summary>
    public bool IsCheckingSubscriptionStatus { get; private set; }

    /// <summary>
    /// Answers from the cached server list only, so it returns false for every id until
    /// FetchUserPurchasesCoroutine has succeeded once.
    /// </summary>
    public static bool IsPurchased(int productId)
    {
        if (PersistentSingletonPrefab<IAPManager>.Instance.PurchasedProductIds == null)
        {
            return false;
        }
        return PersistentSingletonPrefab<IAPManager>.Instance.PurchasedProductIds.Contains(productId);
    }
    /// <summary>
    /// Android builds use a different prefix for old product ids. The base class's awake work runs
    /// first, and then the prefix is switched.
    /// </summary>
    protected override void CustomAwake()
    {
        base.CustomAwake();
        if (MyPlatform.ANDROID)
        {
            OldProductIdPrefix = "com.rensavia.melvotra.";
        }
    }

    /// <summary>
    /// Starting the store here also asks for a subscription check, provided the conditions in
    /// InitializeIfNecessary hold.
    /// </summary>
    void Start()
    {
        ExternalAnalyticsManagerBehaviour.CrashlyticsSetCustomKey("DeviceModelAndName", DeviceModelAndName);
        InitializeIfNecessary(true);
    }

    /// <summary>
    /// Downloads the user's owned product ids and reconciles the cached shopping items with them.
    /// On a network error it stops without touching PurchasedProductIds, so a null list stays null
    /// and the next status check fetches again.
    /// </summary>
    System.Collections.IEnumerator FetchUserPurchasesCoroutine()
    {
        WWWForm w = new WWWForm();
        w.AddField("action", "iGetQuickAllPurchases");
        w.AddField("email", PlayerPrefs.GetString("UserEmail", ""));

        var tr = new MelvotraRequest(this, w, "", 40f, "iGetQuickAllPurchases");
        yield return tr.coroutine;

        if (tr.Result != UnityWebRequest.Result.Success || !string.IsNullOrEmpty(tr.Error))
        {
            yield break;
        }

        // The reply is a JSON array whose second element holds the owned ids as numbers. Each one
        // is rounded to the nearest int, so 1234.0 becomes 1234.
        JSONObject j = new JSONObject(tr.Response).list[1];

        // A fresh list replaces the old one, so ids added locally after a purchase give way to the
        // server's view.
        PurchasedProductIds = new List<int>();
        foreach (JSONObject purchaseData in j.list)
        {
            int purchase = Mathf.RoundToInt(purchaseData.n);
            PurchasedProductIds.Add(purchase);
        }

        // update buy button product price
        if (BasicObjects.Instance.ScreenManager != null)
        {
            if (BasicObjects.Instance.ScreenManager.Search != null)
            {
                BasicObjects.Instance.ScreenManager.Search.UpdateStorePrices();
            }
            if (BasicObjects.Instance.ScreenManager.MusicTheory != null)
            {
                BasicObjects.Instance.ScreenManager.MusicTheory.UpdateStorePrices();
            }
        }

        // check if cabinet includes free purchased items
        bool isFreeScoreFound = false;
        // Each cached item is flipped to match ownership. An owned item loses BySubscription, and
        // an item that is neither owned nor free gains it. For example, SongId 42 in the owned
        // list with BySubscription true becomes false and sets the flag. Items already in the
        // right state change nothing.
        if (PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentShoppingItems != null)
        {
            foreach (ShoppingItem item in PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentShoppingItems.Values)
            {
                if (PurchasedProductIds.Contains(item.SongId))
                {
                    // purchased!
                    if (item.BySubscription)
                    {
                        isFreeScoreFound = true;
                        item.BySubscription = false;
                    }
                }
                else
                {
                    if (!item.BySubscription && !FreeScoresManager.CheckIfScoreIsFree(item.SongId))
                    {
                        isFreeScoreFound = true;
                        item.BySubscription = true;
                    }
                }
            }
        }

        // The XML is rewritten and the cabinet reloaded only when at least one item changed, so a
        // check that changes nothing causes no reload.
        if (isFreeScoreFound)
        {
            PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.UpdateXMLWithCurrentXMLShoppingItems();
            MyCabinetMenuBehaviour myCabinetMenu = FindObjectOfType<MyCabinetMenuBehaviour>();
            if (myCabinetMenu != null)
            {
                myCabinetMenu.Reload();
            }
        }
    }

    /// <summary>
    /// Only a store that is still starting is reset to None, so it can be started again when the
    /// network returns. A Ready store keeps its state.
    /// </summary>
    public void OnInternetNotAvailable()
    {
        if (StoreInitState <= STORE_INITIALIZATION_STATE.Initializing)
        {
            // store was initializing, not ready
            StoreInitState = STORE_INITIALIZATION_STATE.None;
        }
        // StopAllCoroutines stops every coroutine on this component, including purchase processing
        // and analytics sequences, not just the status check.
        StopAllCoroutines(); // e.g. checking subscription might be in progress
    }

    public void OnInternetAvailable()
    {
        // Passes true so a successful restart also rechecks the subscription.
        InitializeIfNecessary(true);
    }

    /// <summary>
    /// Desktop builds skip Unity IAP: the first call marks the store Ready and runs a subscription
    /// check against the server. Mobile builds start the store only from None, with internet
    /// available and a stored user email. Because the state moves off None or below-Ready on the
    /// first start, repeated calls do not begin a second initialization.
    /// </summary>
    public void InitializeIfNecessary(bool doCheckSubscriptionStatus = false)
    {
        if (MyPlatform.PC || MyPlatform.MAC)
        {
            if (StoreInitState < STORE_INITIALIZATION_STATE.Ready)
            {
                // On desktop this check always forces a refetch of purchases, whatever
                // doCheckSubscriptionStatus says.
                StartCoroutine(CheckSubscriptionStatusCoroutineInner(true));
                StoreInitState = STORE_INITIALIZATION_STATE.Ready;
            }
        }
        else
        {
            if (StoreInitState == STORE_INITIALIZATION_STATE.None &&
                PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.IsInternetAvailable &&
                PlayerPrefs.GetString("UserEmail", "") != "")
            {
                StartCoroutine(InitializeStore(doCheckSubscriptionStatus));
            }
        }
    }

    /// <summary>
    /// Registers all products and hands them to Unity IAP, whose answer comes later through
    /// OnInitialized or OnInitializeFailed. The subscription check that follows does not wait for
    /// that answer.
    /// </summary>
    IEnumerator InitializeStore(bool doCheckSubscriptionStatus = true)
    {
        // Create a builder, first passing in a suite of Unity provided stores.
        StoreInitState = STORE_INITIALIZATION_STATE.Initializing;
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        // Each subscription has separate App Store and Google Play ids under one logical id, so
        // the rest of the class works only with the logical names.
        builder.AddProduct(MonthlySubName, ProductType.Subscription, new IDs() {
            { "com.rensavia.melvotraipad.premiummonthly2", AppleAppStore.Name },
            { "com.rensavia.melvotra.premiummonthly2", GooglePlay.Name },
        });
        builder.AddProduct(YearlySubName, ProductType.Subscription, new IDs() {
            { "com.rensavia.melvotraipad.premiumyearly2", AppleAppStore.Name },
            { "com.rensavia.melvotra.premiumyearly2", GooglePlay.Name },
        });
        builder.AddProduct(YearlyNoTrialSubName, ProductType.Subscription, new IDs() {
            { "com.rensavia.melvotraipad.premiumyearly3", AppleAppStore.Name },
            { "com.rensavia.melvotra.premiumyearly", GooglePlay.Name },
        });
        builder.AddProduct(MonthlyDiscSubName, ProductType.Subscription, new IDs() {
            { "com.rensavia.melvotraipad.discountedmonthly2", AppleAppStore.Name },
            { "com.rensavia.melvotra.discountedmonthly2", GooglePlay.Name },
        });
        builder.AddProduct(YearlyDiscSubName, ProductType.Subscription, new IDs() {
            { "com.rensavia.melvotraipad.discountedyearly2", AppleAppStore.Name },
            { "com.rensavia.melvotra.discountedyearly2", GooglePlay.Name },
        });
        builder.AddProduct(YearlyDiscNoTrialSubName, ProductType.Subscription, new IDs() {
            { "com.rensavia.melvotraipad.discountedyearly3", AppleAppStore.Name },
            { "com.rensavia.melvotra.discountedyearly", GooglePlay.Name },
        });

        // Consumables are added without an IDs table, so the same id is used on every store.
        foreach (var productId in ConsumableProductIds)
            builder.AddProduct(productId, ProductType.Consumable);

        builder.AddProduct(ExtraPrintingsProductId, ProductType.Consumable);

        // In the editor an exception here is swallowed, so the coroutine can go on to the status
        // check. On devices it is rethrown, and the check below does not run.
        try
        {
            UnityPurchasing.Initialize(this, builder);
        }
        catch (Exception)
        {
            if (!Application.isEditor)
            {
                throw;
            }
        }

        if (doCheckSubscriptionStatus)
        {
            yield return StartCoroutine(CheckSubscriptionStatusCoroutineInner(true));
        }
    }


    /// <summary>
    /// Unity IAP calls this once the products are fetched. Only after this do GetProductById and
    /// the price helpers return real data.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Purchasing has succeeded initializing. Collect our Purchasing references.
        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
        m_AppleExtensions = extensions.GetExtension<IAppleExtensions>();

        // Setting Ready here unblocks BuyConsumable, BuySubscription, Buy4ExtraPrintings and
        // RestoreIOSPurchases.
        StoreInitState = STORE_INITIALIZATION_STATE.Ready;

        // refresh product pages
        if (BasicObjects.Instance.ScreenManager.Search != null)
        {
            BasicObjects.Instance.ScreenManager.Search.UpdateStorePrices();
        }
        if (BasicObjects.Instance.ScreenManager.MusicTheory != null)
        {
            BasicObjects.Instance.ScreenManager.MusicTheory.UpdateStorePrices();
        }
    }

    /// <summary>
    /// Forwards the newer callback overload to the older one, dropping the message text.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error, string message)
    {
        OnInitializeFailed(error);
    }

    /// <summary>
    /// Resets the state to None so a later InitializeIfNecessary, for example from
    /// OnInternetAvailable, can try again. The alert is suppressed while the studio player is
    /// playing.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.InitializePurchasesFailed);
        
        StoreInitState = STORE_INITIALIZATION_STATE.None;
        Debug.LogError("OnInitializeFailed InitializationFailureReason:" + error);
        if (!StudioPlayerBehaviour.Instance.IsPlaying)
        {
            NativeWrapper.ShowAlert("Store initialization Error", error.ToString());
        }
    }

    /// <summary>
    /// Sends a subscription conversion to Mixpanel, a webhook, Facebook and Firebase. Price and
    /// currency are read from the store product, and pairs of empty frames separate the calls.
    /// </summary>
    private IEnumerator SendSubscriptionConversionEventCoroutine(string currentSubscriptionProductID)
    {
        // Price, currency and display string all come from the same store product. Before
        // OnInitialized they are 0, an empty currency, and the localized Buy word.
        float renewalPrice = (float)PersistentSingletonPrefab<IAPManager>.Instance.GetLocalisedPriceDecimal(currentSubscriptionProductID);
        string renewalCurrency = PersistentSingletonPrefab<IAPManager>.Instance.GetCurrency(currentSubscriptionProductID);
        string renewalPriceString = PersistentSingletonPrefab<IAPManager>.Instance.GetLocalisedPriceString(currentSubscriptionProductID);

        string renewalPriceInUSD = CurrencyConverter.ConvertToUSD(renewalPrice.ToString(CultureInfo.InvariantCulture), renewalCurrency);

        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.LogSubscriptionConversionToMixpanel(currentSubscriptionProductID);

        // insert dummy wait for event callbacks to not get ignored (Firebase and others doesn't like getting concurrent callbacks I think)
        yield return null;
        yield return null;
        // Strips the platform prefix and every "2". For example,
        // "com.rensavia.melvotraipad.premiummonthly2" becomes "premiummonthly".
        ExternalAnalyticsManagerBehaviour.StartWebHookSubscriptionCoroutine(currentSubscriptionProductID.Replace(OldProductIdPrefix, "").Replace("2", ""), false);
        yield return null;
        yield return null;
        PersistentSingletonPrefab<ExternalAnalyticsManagerBehaviour>.Instance.LogSubscriptionConversionEventToFacebook(currentSubscriptionProductID, renewalPrice, renewalCurrency, renewalPriceString);
        yield return null;
        yield return null;
        ExternalAnalyticsManagerBehaviour.SetFirebaseSubscriptionConversion(currentSubscriptionProductID, renewalPrice, renewalCurrency, renewalPriceString);
        yield return null;
        yield return null;
    }

    /// <summary>
    /// Logs the four-print pack purchase to Mixpanel, Facebook and Firebase. Two empty frames come
    /// before and between the calls, and four come after the last one.
    /// </summary>
    private IEnumerator SendPrintingPurchaseEventCoroutine()
    {
        yield return null;
        yield return null;
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.LogExtraPrintingPurchaseToMixpanel(ExtraPrintingsProductId);
        yield return null;
        yield return null;
        PersistentSingletonPrefab<ExternalAnalyticsManagerBehaviour>.Instance.Log4PrintPackPurchaseEventToFacebook();
        yield return null;
        yield return null;
        PersistentSingletonPrefab<ExternalAnalyticsManagerBehaviour>.Instance.SetFirebase4PrintPackPurchaseEvent();
        yield return null;
        yield return null;
        yield return null;
        yield return null;
    }

    /// <summary>
    /// Checks whether a Unity IAP receipt holds enough data for SubscriptionManager. The receipt is
    /// JSON with Store and Payload. For Google Play, the Payload is itself JSON whose json field
    /// holds the purchase JSON; that JSON's developerPayload is JSON again and must contain both
    /// trial keys. Apple, Amazon and Mac receipts pass on store name alone. Any other store, or a
    /// null payload, fails.
    /// </summary>
    private bool checkIfProductIsAvailableForSubscriptionManager(string receipt)
    {
        var wrapper = (Dictionary<string, object>)UnityEngine.Purchasing.MiniJson.JsonDecode(receipt);
        if (!wrapper.ContainsKey("Store") || !wrapper.ContainsKey("Payload"))
        {
            Debug.Log("The product receipt does not contain enough information");
            return false;
        }
        var store = (string)wrapper["Store"];
        var payload = (string)wrapper["Payload"];

        if (payload != null)
        {
            switch (store)
            {
                case GooglePlay.Name:
                    {
                        var payloadWrapper = (Dictionary<string, object>)UnityEngine.Purchasing.MiniJson.JsonDecode(payload);
                        if (!payloadWrapper.ContainsKey("json"))
                        {
                            Debug.Log("The product receipt does not contain enough information, the 'json' field is missing");
                            return false;
                        }
                        var originalJsonPayloadWrapper = (Dictionary<string, object>)UnityEngine.Purchasing.MiniJson.JsonDecode((string)payloadWrapper["json"]);
                        if (originalJsonPayloadWrapper == null || !originalJsonPayloadWrapper.ContainsKey("developerPayload"))
                        {
                            Debug.Log("The product receipt does not contain enough information, the 'developerPayload' field is missing");
                            return false;
                        }
                        var developerPayloadJSON = (Dictionary<string, object>)UnityEngine.Purchasing.MiniJson.JsonDecode((string)originalJsonPayloadWrapper["developerPayload"]);
                        if (developerPayloadJSON == null || !developerPayloadJSON.ContainsKey("is_free_trial") || !developerPayloadJSON.ContainsKey("has_introductory_price_trial"))
                        {
                            Debug.Log("The product receipt does not contain enough information, the product is not purchased using 1.19 or later");
                            return false;
                        }
                        return true;
                    }
                case AppleAppStore.Name:
                case AmazonApps.Name:
                case MacAppStore.Name:
                    return true;
                default:
                    return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Both references are set together in OnInitialized.
    /// </summary>
    private bool IsInitialized()
    {
        // Only say we are initialized if both the Purchasing references are set.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }


    /// <summary>
    /// Looks up by logical id, so callers pass names such as MonthlySubName or a consumable id, not
    /// a store-specific id. Before OnInitialized it returns null.
    /// </summary>
    Product GetProductById(string productId)
    {
        if (m_StoreController == null)
        {
            return null;
        }

        return m_StoreController.products.WithID(productId);
    }

    /// <summary>
    /// True when the store already holds a receipt for the product. BuySubscription uses this to
    /// refuse a subscription that is still on record.
    /// </summary>
    public bool CheckForReceipt(string productId)
    {
        var product = GetProductById(productId);
        if (product != null)
        {
            return product.hasReceipt;
        }
        else
        {
            return false;
        }
    }
    /// <summary>
    /// Formats zero with the currency's template, giving for example €0 for EUR. An unknown
    /// currency gives an empty string.
    /// </summary>
    public string GetMelvotraZeroPriceString(string isoCurrency)
    {
        string res = "";
        if (CurrencyFormats.TryGetValue(isoCurrency, out res))
        {
            decimal d = new decimal(0.0d);
            return String.Format(res, d.ToString(CultureInfo.CurrentCulture)); ;
        }
        else
        {
            return "";
        }
    }

    /// <summary>
    /// The price is rounded to two decimals through float and printed with the current culture. So
    /// 4.994 USD gives $4.99, and 4.999 gives $5 because trailing zeros are not shown. An unknown
    /// currency gives an empty string.
    /// </summary>
    public string GetMelvotraPriceString(decimal localizedPrice, string isoCurrency)
    {
        string res = "";
        if (CurrencyFormats.TryGetValue(isoCurrency, out res))
        {
            float price = Mathf.Round((float)localizedPrice * 100.0f) / 100.0f;
            return String.Format(res, price.ToString(CultureInfo.CurrentCulture));
        }
        else
        {
            return "";
        }
    }

    /// <summary>
    /// Prefers the class's own template filled with the store's numeric price. It falls back to the
    /// store's ready-made price string for currencies not in CurrencyFormats, and to the localized
    /// Buy word when the product is not known yet.
    /// </summary>
    public string GetMelvotraPriceString(string productId)
    {
        Product product = GetProductById(productId);
        if (product == null)
        {
            return VOCABULARY.Buy.Get(); // "Buy";
        }
        string isoCurrency = product.metadata.isoCurrencyCode;
        string res = "";
        // EUR € {0} -4.99
        // USD $ {0}
        if (CurrencyFormats.TryGetValue(isoCurrency, out res))
        {
            // Unlike the decimal overload, this applies no rounding, so the store's decimal prints
            // as is in the current culture; for example, 4.99 EUR prints as €4,99 under a German
            // culture.
            return String.Format(res, product.metadata.localizedPrice.ToString(CultureInfo.CurrentCulture));
        }
        else
        {
            return GetLocalisedPriceString(productId);
        }
    }

    /// <summary>
    /// Returns the store's own formatted price, or the localized Buy word when the product is
    /// unknown, so callers get text in both cases.
    /// </summary>
    private string GetLocalisedPriceString(String productId)
    {
        Product product = GetProductById(productId);
        if (product != null)
        {
            return product.metadata.localizedPriceString;
        }
        else
        {
            Debug.Log("+++ Cannot find " + productId);
            return VOCABULARY.Buy.Get(); // "Buy";
        }
    }

    /// <summary>
    /// Returns 0 when the store is not initialized or the id is unknown.
    /// </summary>
    public decimal GetLocalisedPriceDecimal(string productId)
    {
        Product product = GetProductById(productId);
        if (product != null)
        {
            return product.metadata.localizedPrice;
        }
        else
        {
            return 0.0m;
        }
    }

    /// <summary>
    /// Decides by the currency the store reports for the yearly subscription. Before initialization
    /// that currency is empty, so this returns false.
    /// </summary>
    public bool IsIndia()
    {
        return GetCurrency(PersistentSingletonPrefab<IAPManager>.Instance.YearlySubName) == "INR";
    }


    /// <summary>
    /// Returns an empty string when the product is unknown.
    /// </summary>
    public string GetCurrency(string productId)
    {
        Product product = GetProductById(productId);
        if (product != null)
        {
            return product.metadata.isoCurrencyCode;
        }
        else
        {
            return "";
        }
    }

    /// <summary>
    /// False both when the store lacks the product and when the store reports it as unavailable.
    /// </summary>
    public bool IsAvailableForPurchase(string productId)
    {
        Product product = GetProductById(productId);
        if (product != null)
        {
            return product.availableToPurchase;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// The full-screen preloader opened here is closed by ProcessPurchaseCoroutine or
    /// OnPurchaseFailed once the store answers.
    /// </summary>
    public void Buy4ExtraPrintings()
    {
        if (StoreInitState >= STORE_INITIALIZATION_STATE.Ready)
        {
            PrintingPackPurchaseInProgress = true;
            BasicObjects.Instance.PopupInitializer.OpenPopup(FindObjectOfType<StudioPlayerBehaviour>().FullScreenPreloaderCanvas);
            InitializePurchase(ExtraPrintingsProductId);
        }
        else
        {
            NativeWrapper.ShowAlert(VOCABULARY.PleaseWait.Get(), VOCABULARY.StoreNotInitialized.Get()); // "Please Wait", "The store is not initialized");
        }
    }

    /// <summary>
    /// Starts a score or bundle purchase at a given price tier. The product id is
    /// ConsumableProductPrefix plus priceCode, so a priceCode of 12 buys ism12 and a3 buys isma3.
    /// Before the store is Ready it only shows an alert.
    /// </summary>
    public void BuyConsumable(string priceCode, int songId, int instrumentId, string songNameForStats, bool isBundle, OpenedSongPopupBehaviour bandPreviewPopUp = null, bool isInWishlist = false, PurchaseSource purchaseSource = null)
    {
        if (StoreInitState >= STORE_INITIALIZATION_STATE.Ready)
        {
            BundlePreviewPopUp = bandPreviewPopUp;
            string productId = ConsumableProductPrefix + priceCode;
            BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader, false);

            // The purchase context goes to PlayerPrefs because ProcessPurchaseCoroutine runs later
            // from the store callback and reads it back from there. Only one context is stored, so
            // each call replaces the previous one.
            PlayerPrefs.SetInt("ConsumablePurchaseSongId", songId);
            PlayerPrefs.SetInt("ConsumablePurchaseInstrumentId", instrumentId);
            PlayerPrefs.SetString("ConsumablePurchaseSongName", songNameForStats);
            PlayerPrefs.SetInt("ConsumablePurchaseIsBundle", isBundle ? 1 : 0);
            PlayerPrefs.SetInt("ConsumablePurchaseIsInWishlist", isInWishlist ? 1 : 0);

            // A default source is created when none is given, so a source is always saved for this
            // purchase.
            if (purchaseSource == null)
            {
                purchaseSource = new PurchaseSource();
            }
            purchaseSource.Save();

            // The click event is tracked before the store is asked, so it is logged even if the
            // purchase then fails or is cancelled.
            MixPanelManagerBehaviour mgr = PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance;
            if (isBundle)
            {
                mgr.TrackEvent(MixPanelEvents.BundlePurchaseClick, purchaseSource.AppendParameters(new Dictionary<string, string>() {
                    {"email", PlayerPrefs.GetString("UserEmail") },
                    {"Bundle Name", songNameForStats },
                    {"Bundle ID", songId.ToString(CultureInfo.InvariantCulture) },
                    {"Product ID", productId},
                    {"Price", GetLocalisedPriceString(productId) }
                }, "Purchase Source"));
            }
            else
            {
                mgr.TrackEvent(MixPanelEvents.ScorePurchaseClick, purchaseSource.AppendParameters(new Dictionary<string, string>() {
                    {"email", PlayerPrefs.GetString("UserEmail") },
                    {"Song Name", songNameForStats },
                    {"Song ID", songId.ToString(CultureInfo.InvariantCulture) },
                    {"Product ID", productId},
                    {"Price", GetLocalisedPriceString(productId) }
                }, "Purchase Source"));
            }

            InitializePurchase(productId);
        }
        else
        {
            NativeWrapper.ShowAlert(VOCABULARY.PleaseWait.Get(), VOCABULARY.StoreNotInitialized.Get()); // "Please Wait", "The store is not initialized");
        }
    }

    /// <summary>
    /// Maps the three flags to one subscription. Monthly picks MonthlyDiscSubName or MonthlySubName
    /// and ignores isTrialAvailable; yearly picks among four names. For example, monthly false,
    /// discounted true and isTrialAvailable false give YearlyDiscNoTrialSubName.
    /// </summary>
    public void BuySubscription(bool monthly, bool discounted, bool isTrialAvailable = true, PurchaseSource purchaseSource = null)
    {

        if (StoreInitState >= STORE_INITIALIZATION_STATE.Ready)
        {
            string productId = "";
            if (monthly)
            {
                productId = discounted ? MonthlyDiscSubName : MonthlySubName;
            }
            else
            {
                productId = discounted ? (isTrialAvailable ? YearlyDiscSubName : YearlyDiscNoTrialSubName) : (isTrialAvailable ? YearlySubName : YearlyNoTrialSubName);
            }

            // A receipt already on the device for this product stops the purchase. The user sees
            // an error and is sent to the scores panel and the contact form instead.
            if (CheckForReceipt(productId))
            {
                NativeWrapper.ShowAlert(VOCABULARY.ErrorTitle.Get(), VOCABULARY.CannotPerformAction.Get()); // "Error", "Cannot perform action");
                ClosePanelAfterPurchase();
                BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Scores);
                BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Profile.ContactUsForm, false);
            }
            else
            {
                BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader, false);
                if (purchaseSource == null)
                {
                    purchaseSource = new PurchaseSource();
                }
                purchaseSource.Save();

                PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.SubscriptionPurchaseClick, purchaseSource.AppendParameters(new Dictionary<string, string>() {
                    {"email", PlayerPrefs.GetString("UserEmail") },
                    {"Subscription ID", productId},
                    {"Price", GetLocalisedPriceString(productId) }
                }, "Purchase Source"));
                InitializePurchase(productId);
            }
        }
        else
        {
            NativeWrapper.ShowAlert(VOCABULARY.PleaseWait.Get(), VOCABULARY.StoreNotInitialized.Get()); // "Please Wait", "The store is not initialized");
        }
    }

    /// <summary>
    /// The field is cleared after closing, so a later purchase does not close the same panel again.
    /// </summary>
    public void ClosePanelAfterPurchase()
    {
        if (PanelToCloseAfterPurchase != null)
        {
            // close the panel after
            BasicObjects.Instance.ScreenManager.ClosePanel(PanelToCloseAfterPurchase);
            PanelToCloseAfterPurchase = null;
        }
    }

    /// <summary>
    /// Asks the server to drop the score from the wish list. The reply is neither waited for nor
    /// read.
    /// </summary>
    private void RemoveFromWishList(int songId)
    {
        WWWForm w = new WWWForm();
        w.AddField("action", "iRemoveFromWishlist");
        w.AddField("email", PlayerPrefs.GetString("UserEmail"));
        w.AddField("scoreId", songId);
        var tr = new MelvotraRequest(this, w, "", 15f, "iRemoveFromWishlist");
    }


    /// <summary>
    /// Hands the purchase to Unity IAP once the store is past Initializing and the product is
    /// available. Both refusal paths close the preloaders, clear PrintingPackPurchaseInProgress and
    /// show the store-not-initialized alert.
    /// </summary>
    void InitializePurchase(string productId)
    {
        if(StoreInitState > STORE_INITIALIZATION_STATE.Initializing)
        {
            Product currentProduct = m_StoreController.products.WithID(productId);
            if (currentProduct != null && currentProduct.availableToPurchase)
            {
                if (debug.IsVerbose)
                {
                    Debug.Log("IAPManager: m_StoreController.InitiatePurchase: " + productId);
                }

                // The persisted flag lets ProcessPurchaseCoroutine tell a subscription the user
                // just bought from one the store delivers unasked. PlayerPrefs.Save puts the flag
                // on disk before the store takes over.
                if (ProductIsSubscription(currentProduct.definition.id))
                {
                    Debug.Log("SUBSCRIPTION PURCHASE START");
                    PlayerPrefs.SetInt("SubscriptionPurchaseStarted", 1);
                    PlayerPrefs.Save();
                }

                m_StoreController.InitiatePurchase(currentProduct);
            }
            else
            {
                PrintingPackPurchaseInProgress = false;
                ClosePanelAfterPurchase();
                BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
                NativeWrapper.ShowAlert(VOCABULARY.PleaseWait.Get(), VOCABULARY.StoreNotInitialized.Get()); // "Please Wait", "The store is not initialized");
            }
        }
        else
        {
            PrintingPackPurchaseInProgress = false;
            ClosePanelAfterPurchase();
            BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
            NativeWrapper.ShowAlert(VOCABULARY.PleaseWait.Get(), VOCABULARY.StoreNotInitialized.Get()); // "Please Wait", "The store is not initialized");
        }
    }

    /// <summary>
    /// Returning Pending keeps the transaction open in Unity IAP until ProcessPurchaseCoroutine
    /// calls ConfirmPendingPurchase after the server has recorded it.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        StartCoroutine(ProcessPurchaseCoroutine(args));

        return PurchaseProcessingResult.Pending;
    }

    /// <summary>
    /// Routes a purchase by product id in this order: print pack, consumable tier, subscription,
    /// and anything else as a restored purchase. In the first three branches the transaction is
    /// confirmed only after the server request succeeds, so a failed request leaves it unconfirmed.
    /// </summary>
    IEnumerator ProcessPurchaseCoroutine(PurchaseEventArgs args)
    {
        // to avoid exceptions when receiving is asking for analytics to be initialized
        yield return null;
        yield return null;
        // The panel is closed at once, before any server reply, for every kind of purchase.
        ClosePanelAfterPurchase();
        
        if (debug.IsVerbose)
        {
            Debug.Log("IAPManager: ProcessPurchase: " + args.purchasedProduct.definition.id);
            Debug.Log("IAPManager: args.purchasedProduct.receipt = " + args.purchasedProduct.receipt);
            Debug.Log("IAPManager: args.purchasedProduct.transactionID = " + args.purchasedProduct.transactionID);
        }

        string store = "";
        string transactionID = "";
        string payload = "";

        // Unity IAP receipts are JSON with Store, TransactionID and Payload. Without a receipt,
        // all three are sent to the server as empty strings.
        if (args.purchasedProduct.hasReceipt)
        {
            JSONObject j = new JSONObject(args.purchasedProduct.receipt);
            store = j["Store"].str;
            transactionID = j["TransactionID"].str;
            payload = j["Payload"].str;
        }

        // Reads back the source saved when the purchase was started.
        PurchaseSource purchaseSource = PurchaseSource.Load();

        MelvotraRequest tr;
        // Print pack: the server adds four printings, reported together with price, currency and
        // receipt data.
        if (ProductIsExtraPrint(args.purchasedProduct.definition.id))
        {
            StartCoroutine(SendPrintingPurchaseEventCoroutine());

            WWWForm w = new WWWForm();
            w.AddField("action", "iAddExtraPrintings");
            w.AddField("email", PlayerPrefs.GetString("UserEmail"));
            w.AddField("num", "4");
            w.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
            w.AddField("price", args.purchasedProduct.metadata.localizedPrice.ToString(CultureInfo.InvariantCulture));
            w.AddField("currency", args.purchasedProduct.metadata.isoCurrencyCode);
            w.AddField("store", store);
            w.AddField("transactionID", transactionID);
            w.AddField("payload", payload);
            tr = new MelvotraRequest(this, w, "", 15f, "iAddExtraPrintings");
            yield return tr.coroutine;
            // On a network failure the preloader closes and the transaction stays pending.
            if (tr.Result != UnityWebRequest.Result.Success)
            {
                BasicObjects.Instance.PopupInitializer.ClosePopup(FindObjectOfType<StudioPlayerBehaviour>().FullScreenPreloaderCanvas);
                NativeWrapper.ShowAlert(VOCABULARY.NetworkError.Get(), VOCABULARY.InternetConnectionRequired.Get()); // "Network Error", "Please establish stable internet connection and try again");
                PrintingPackPurchaseInProgress = false;
                yield break;
            }
            BasicObjects.Instance.PopupInitializer.ClosePopup(FindObjectOfType<StudioPlayerBehaviour>().FullScreenPreloaderCanvas);
            
            JSONObject j = new JSONObject(tr.Response);
            // A positive first value in the reply means success. Either way all popups close and
            // the transaction is confirmed; the error alert appears only for a non-positive value.
            if (j.list[0].n > 0)
            {
                BasicObjects.Instance.PopupInitializer.CloseAllPopups();
            }
            else
            {
                BasicObjects.Instance.PopupInitializer.CloseAllPopups();
                NativeWrapper.ShowAlert(VOCABULARY.ErrorTitle.Get(), VOCABULARY.NetworkError.Get());
            }

            PrintingPackPurchaseInProgress = false;

            m_StoreController.ConfirmPendingPurchase(args.purchasedProduct);
        }
        else if (ProductIsISM(args.purchasedProduct.definition.id))
        {
            // The song id was stored by BuyConsumable; -1 means no context was saved.
            int songId = PlayerPrefs.GetInt("ConsumablePurchaseSongId", -1);

            if (debug.IsVerbose)
            {
                Debug.Log("Process product purchase: ProductIsConsumable");
            }
            WWWForm w = new WWWForm();
            w.AddField("action", "iSetTomProductPurchase");
            w.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
            w.AddField("email", PlayerPrefs.GetString("UserEmail"));
            w.AddField("songId", songId);
            w.AddField("price", args.purchasedProduct.metadata.localizedPrice.ToString(CultureInfo.InvariantCulture));
            w.AddField("currency", args.purchasedProduct.metadata.isoCurrencyCode);
            // testFlight is 1 when the Mixpanel token type is NOT_IN_USE, the same test used for
            // subscriptions.
            w.AddField("testFlight", MixPanelManagerBehaviour.MixpanelTokenType == MIXPANEL_TOKEN.NOT_IN_USE ? 1 : 0);
            w.AddField("store", store);
            w.AddField("transactionID", transactionID);
            w.AddField("payload", payload);
            w.AddField("inWishlist", PlayerPrefs.GetInt("ConsumablePurchaseIsInWishlist", 0));
            tr = new MelvotraRequest(this, w, "", 15f, "iSetTomProductPurchase");
            yield return tr.coroutine;
            // A successful request whose reply is not the text false counts as recorded. The reply
            // may be a date, and if it parses as one it resets the new-purchases sync time.
            if (tr.Result == UnityWebRequest.Result.Success && tr.Response != "false")
            {
                if (debug.IsVerbose)
                {
                    Debug.Log("iSetTomProductPurchase: " + tr.Response);
                }

                // Records locally that the instrument has a purchase, then removes the song from
                // the wish list without waiting.
                int instrumentId = PlayerPrefs.GetInt("ConsumablePurchaseInstrumentId", 0);
                StoreLocalInstrumentPurchase(instrumentId);

                RemoveFromWishList(songId);
                DateTime newPurchasesSynchTimeToSet;
                if (DateTime.TryParse(tr.Response, out newPurchasesSynchTimeToSet))
                {
                    AutoSynchManagerBehaviour.ResetNewPurchasesSynchTime(newPurchasesSynchTimeToSet.ToString(SETTINGS.DATE_FORMAT));
                }

                // Confirmed before the download starts, so the transaction is closed whatever
                // happens to the download that follows.
                m_StoreController.ConfirmPendingPurchase(args.purchasedProduct);

                // The id is added to the cached list only if the list was already fetched. A null
                // list stays null until the next fetch.
                if (PersistentSingletonPrefab<IAPManager>.Instance.PurchasedProductIds != null)
                {
                    PersistentSingletonPrefab<IAPManager>.Instance.PurchasedProductIds.Add(songId);
                }

                // DOWNLOAD
                if (BundlePreviewPopUp == null)
                {
                    // IsBundle defaults to 1, so a missing key is treated as a bundle. A single
                    // score is saved straight to the cabinet, while a bundle first asks the server
                    // which scores it holds.
                    if (PlayerPrefs.GetInt("ConsumablePurchaseIsBundle", 1) != 1)
                    {
                        PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.SaveSongToCabinet(songId, false, OnProductAddedToCabinet, PlayerPrefs.GetInt("ConsumablePurchaseIsBundle", 1) == 1, "");
                    }
                    else
                    {
                        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Scores);
                        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader, false);

                        JSONObject bundleChecker = new JSONObject();

                        WWWForm wbundle = new WWWForm();
                        wbundle.AddField("action", "iCheckForBundle");
                        wbundle.AddField("id", songId.ToString());
                        wbundle.AddField("retina", SETTINGS.THIS_IS_RETINA_SCREEN.ToString(CultureInfo.InvariantCulture));
                        MelvotraRequest trBundle = new MelvotraRequest(this, wbundle, "", 15f, "iCheckForBundle");

                        yield return trBundle.coroutine;

                        // On an error the callback is told a bundle failed, and the coroutine ends
                        // here, before the analytics calls below.
                        if (ProductDownloaderBehaviour.WWWRHasError(trBundle))
                        {
                            Debug.Log("ProductDownloaderBehaviour: iCheckForBundle WWW error: " + trBundle.Error);
                            OnProductAddedToCabinet(false, true, 0);
                            yield break;
                        }

                        if (debug.IsVerbose)
                        {
                            Debug.Log("IAPManager: iCheckForBundle: " + DownloadManager.FixCharacterEncoding(trBundle.Response));
                        }

                        bundleChecker = new JSONObject(DownloadManager.FixCharacterEncoding(trBundle.Response));
                        trBundle.Dispose();

                        // yield return null to get rid of micro-freezing:
                        yield return null;

                        List<int> bundledSongs = new List<int>();
                        // The third element of the reply lists the bundle's scores as numeric
                        // strings, and each is parsed, so "17" becomes 17.
                        foreach (JSONObject ji in bundleChecker.list[2].list)
                        {
                            bundledSongs.Add(int.Parse(ji.str));
                        }

                        PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.SaveListOfSongsInFolderAndImport(bundledSongs, PlayerPrefs.GetString("ConsumablePurchaseSongName"), OnProductAddedToCabinet);
                    }
                    // Refreshes any open product page for the bought song.
                    UpdateProductPages(songId);
                }
                else
                {
                    // A band preview popup does its own downloads, so only the main preloader
                    // closes before its Download All handler runs.
                    Debug.Log("ProcessPurchase for BAND");
                    BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
                    // simulate a click on Download All button of BandPreview
                    BundlePreviewPopUp.OnDownloadAllBandSongsClick();
                    BundlePreviewPopUp = null;
                }

                // Analytics run after the download has been started, and all of them read the song
                // name from PlayerPrefs.
                PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.LogPurchaseToMixPanel(songId, args.purchasedProduct.definition.id, PlayerPrefs.GetString("ConsumablePurchaseSongName"), purchaseSource);


                PersistentSingletonPrefab<ExternalAnalyticsManagerBehaviour>.Instance.LogProductPurchaseToFacebook(args.purchasedProduct.definition.id, (float)args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode, PlayerPrefs.GetString("ConsumablePurchaseSongName"));
                ExternalAnalyticsManagerBehaviour.SetFirebaseProductPurchase(args.purchasedProduct.definition.id, (float)args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode, PlayerPrefs.GetString("ConsumablePurchaseSongName"), purchaseSource.Location.ToString());
                PersistentSingletonPrefab<ExternalAnalyticsManagerBehaviour>.Instance.LogIndividualProductPurchaseToFacebook(args.purchasedProduct.definition.id, (float)args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode, PlayerPrefs.GetString("ConsumablePurchaseSongName"), songId.ToString(CultureInfo.InvariantCulture), PlayerPrefs.GetInt("ConsumablePurchaseIsBundle", 1) == 1);
                PersistentSingletonPrefab<ExternalAnalyticsManagerBehaviour>.Instance.SetFirebaseIndividualPurchase(args.purchasedProduct.definition.id, (float)args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode, PlayerPrefs.GetString("ConsumablePurchaseSongName"), songId.ToString(CultureInfo.InvariantCulture), PlayerPrefs.GetInt("ConsumablePurchaseIsBundle", 1) == 1, purchaseSource.Location.ToString());

                PersistentSingletonPrefab<ExternalAnalyticsManagerBehaviour>.Instance.SetAppsFlyerIndividualPurchase(args.purchasedProduct.definition.id, (float)args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode, PlayerPrefs.GetString("ConsumablePurchaseSongName"), songId.ToString(CultureInfo.InvariantCulture), PlayerPrefs.GetInt("ConsumablePurchaseIsBundle", 1) == 1, purchaseSource.Location.ToString());


            }
            else if (tr.Result == UnityWebRequest.Result.Success)
            {
                // A reply of false still confirms the transaction, but skips the wish list,
                // download and analytics work.
                m_StoreController.ConfirmPendingPurchase(args.purchasedProduct);
            }

            tr.Dispose();

        }
        else if (ProductIsSubscription(args.purchasedProduct.definition.id))
        {
            if (debug.IsVerbose)
            {
                Debug.Log("Process Subscription purchase: ProductIsSubscription");
            }

            // Set by InitializePurchase when this app started the subscription purchase.
            bool subscriptionPurchaseStarted = PlayerPrefs.GetInt("SubscriptionPurchaseStarted", 0) == 1;

            // Free-trial detection needs a receipt that SubscriptionManager can read. Introductory
            // price JSON comes from the Apple extension keyed by the store-specific id, or is null
            // when absent. Receipts that fail the check count as paid.
            bool freeTrialUsed = false;
            if ((args.purchasedProduct.receipt != null) && this.checkIfProductIsAvailableForSubscriptionManager(args.purchasedProduct.receipt))
            {
                Dictionary<string, string> introductory_info_dict = m_AppleExtensions.GetIntroductoryPriceDictionary();
                string intro_json = (introductory_info_dict == null || !introductory_info_dict.ContainsKey(args.purchasedProduct.definition.storeSpecificId)) ? null : introductory_info_dict[args.purchasedProduct.definition.storeSpecificId];
                SubscriptionManager p = new SubscriptionManager(args.purchasedProduct, intro_json);
                SubscriptionInfo info = p.getSubscriptionInfo();
                if (info.isFreeTrial() == Result.True)
                {
                    freeTrialUsed = true;
                }
            }

            // The started flag is cleared after one use. When it was not set and no restore is
            // collecting ids, the purchase is counted in Mixpanel as a background renewal.
            if (subscriptionPurchaseStarted)
            {
                PlayerPrefs.SetInt("SubscriptionPurchaseStarted", 0);
                PlayerPrefs.Save();
            }
            else if (PurchasesToRestore == null)
            {
                // if subscription purchase IS NOT STARTED
                // AND restore purchases IS NOT IN PROGRESS
                // it means subscription is automatically renewed IN THE BACKGROUND against the will of the user, it is NOT the app that initiates the purchase

                PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.TestSubscriptionRenewal, new Dictionary<string, string>() {
                { "email", PlayerPrefs.GetString("UserEmail") },
                { "Product Id", args.purchasedProduct.definition.id },
                { "USD Price", CurrencyConverter.ConvertToUSD(((float)args.purchasedProduct.metadata.localizedPrice).ToString(CultureInfo.InvariantCulture), args.purchasedProduct.metadata.isoCurrencyCode) },
                { "Price String", args.purchasedProduct.metadata.localizedPriceString },
                });

                PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.UpdateProfile(MixPanelEvents.ActionAdd, new Dictionary<string, string>()
                {
                    { "Number of Test Subscription Renewals", "1" }
                });
            }

            // The receipt goes to the server with version 2 and the testFlight flag. The server's
            // answer decides whether the subscription is granted.
            WWWForm w = new WWWForm();
            w.AddField("action", "iSetSubscriptionReceipt");
            w.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
            w.AddField("email", PlayerPrefs.GetString("UserEmail"));
            w.AddField("store", store);
            w.AddField("transactionID", transactionID);
            w.AddField("payload", payload);
            w.AddField("version", 2);
            w.AddField("testFlight", MixPanelManagerBehaviour.MixpanelTokenType == MIXPANEL_TOKEN.NOT_IN_USE ? 1 : 0);

            if (debug.IsVerbose)
            {
                Debug.Log("" +
                    "action iSetSubscriptionReceipt\n" +
                    "langCode " + VOCABULARY.GetCurrentWebLangCode() + "\n" +
                    "email " + PlayerPrefs.GetString("UserEmail") + "\n" +
                    "store " + store + "\n" +
                    "transactionID " + transactionID + "\n" +
                    "payload " + payload + "\n" +
                    "version " + 2 + "\n" +
                    "testFlight " + (MixPanelManagerBehaviour.MixpanelTokenType == MIXPANEL_TOKEN.NOT_IN_USE ? 1 : 0));
            }

            tr = new MelvotraRequest(this, w, "", 15f, "iSetSubscriptionReceipt");
            yield return tr.coroutine;

            // On error nothing is confirmed. The reply text is logged when there is no transport
            // error, and the transport error otherwise.
            if (ProductDownloaderBehaviour.WWWRHasError(tr, debug.IsVerbose))
            {
                if (string.IsNullOrEmpty(tr.Error))
                {
                    Debug.LogError("iSetSubscriptionReceipt error: " + tr.Response); 
                }
                else
                {
                    Debug.LogError("iSetSubscriptionReceipt error: " + tr.Error);
                }
            }
            else
            {
                string s = DownloadManager.FixCharacterEncoding(tr.Response);
                if(debug.IsVerbose)
                {
                    Debug.Log("iSetSubscriptionReceipt: " + s); 
                }
                // Reply array: index 0 is the end time, index 1 says whether the receipt is valid,
                // and index 2 says whether it was handled before.
                JSONObject j = new JSONObject(s);
                string subscriptionEndTime = j.list[0].n + "";

                bool receiptIsValid = j.list[1].b;
                bool receiptWasAPreviouslyProcessed = j.list[2].b;

                // A valid receipt updates access, prices, the cabinet and the product pages.
                // Analytics run only for a receipt the server sees for the first time, so a
                // receipt sent again is not counted twice.
                if (receiptIsValid)
                {
                    AccessManager.Instance.Subscription.OnSubscriptionBought(ProductIsSubscriptionWithTrial(args.purchasedProduct.definition.id));

                    BasicObjects.Instance.ScreenManager.Search.UpdateGoPremiumButtonVisibility();
                    BasicObjects.Instance.ScreenManager.Search.UpdateStorePrices();

                    MyCabinetMenuBehaviour myCabinetMenu = FindObjectOfType<MyCabinetMenuBehaviour>();
                    if (myCabinetMenu.IsOpened)
                    {
                        myCabinetMenu.Reload();
                    }

                    UpdateProductPages();

                    if (!receiptWasAPreviouslyProcessed)
                    {
                        Debug.Log("Processing valid unique receipt" + args.purchasedProduct.definition.id);
                        yield return StartCoroutine(TrackSubscriptionPurchase(args, freeTrialUsed, purchaseSource));
                    }
                    else
                    {
                        Debug.Log("Receipt has already been processed. " + args.purchasedProduct.definition.id);
                    }
                }
                else
                {
                    Debug.LogError("Receipt is not valid. " + args.purchasedProduct.definition.id);
                }

                // Confirmed whether or not the receipt was valid, as long as the request
                // succeeded.
                m_StoreController.ConfirmPendingPurchase(args.purchasedProduct);
            }
            tr.Dispose();
            // The main preloader opened by BuySubscription closes in both the success and the
            // error case.
            BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
        }
        else
        {
            if (debug.IsVerbose)
            {
                Debug.Log("Process purchase restoration");
            }

            if (debug.IsVerbose)
            {
                Debug.Log("Restoring purchase " + args.purchasedProduct.definition.id + ": " + Time.time);
            }

            // Ids are collected only during a restore. Each one loses OldProductIdPrefix and every
            // letter a before parsing, so OldProductIdPrefix followed by a45 becomes 45.
            if (PurchasesToRestore != null)
            {
                // purchase restoration in progress
                PurchasesToRestore.Add(Int32.Parse(args.purchasedProduct.definition.id.Replace(OldProductIdPrefix, "").Replace("a", "")));
            }

            // Restored purchases are confirmed straight away, with no server call.
            m_StoreController.ConfirmPendingPurchase(args.purchasedProduct);
        }
    }

    /// <summary>
    /// Refreshes the bottom area of each open product page. songId is passed through unchanged, and
    /// calls made after subscription changes use the default -1.
    /// </summary>
    public void UpdateProductPages(int songId = -1)
    {
        Debug.Log("Trying to update song ID " + songId);
        if (ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.ScoreProductPage))
        {
            BasicObjects.Instance.ScreenManager.ScoreProductPage.UpdateBottomPart(songId);
        }

        if (ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.BundleProductPage))
        {
            BasicObjects.Instance.ScreenManager.BundleProductPage.UpdateBottomPart(songId);
        }

        if (ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.BandProductPage))
        {
            BasicObjects.Instance.ScreenManager.BandProductPage.UpdateBottomPart(songId);
        }

        if (ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.ScoreMasterpieceProductPage))
        {
            BasicObjects.Instance.ScreenManager.ScoreMasterpieceProductPage.UpdateBottomButtons(songId);
        }
        if (ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.BundleMasterpieceProductPage))
        {
            BasicObjects.Instance.ScreenManager.BundleMasterpieceProductPage.UpdateBottomButtons(songId);
        }
        if (ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.BandMasterpieceProductPage))
        {
            BasicObjects.Instance.ScreenManager.BandMasterpieceProductPage.UpdateBottomButtons(songId);
        }
    }

    /// <summary>
    /// Records a confirmed new subscription. It sets the Mixpanel status and
    /// PreviousSubscriptionStatus, then sends Facebook, Firebase, webhook, Mixpanel and AppsFlyer
    /// events two frames apart.
    /// </summary>
    private IEnumerator TrackSubscriptionPurchase(PurchaseEventArgs args, bool freeTrialUsed, PurchaseSource purchaseSource)
    {
        string subscriptionStatus = freeTrialUsed ? "FreeTrial" : "Paid";
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.UpdateProfile(MixPanelEvents.ActionSet, new Dictionary<string, string> { { "Subscription Status", subscriptionStatus } });

        PlayerPrefs.SetString("PreviousSubscriptionStatus", subscriptionStatus);
        PlayerPrefs.Save();

        // insert dummy wait for event callbacks to not get ignored (Firebase and others doesn't like getting concurrent callbacks I think)
        yield return null;
        yield return null;

        PersistentSingletonPrefab<ExternalAnalyticsManagerBehaviour>.Instance.LogSubscriptionPurchaseEventToFacebook(args.purchasedProduct.definition.id, (float)args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode, args.purchasedProduct.metadata.localizedPriceString, freeTrialUsed);
        yield return null;
        yield return null;
        // For a free trial, a fixed 38.5 USD replaces the store price in the generic product
        // purchase calls and in AppsFlyer. The subscription-specific Facebook and Firebase calls
        // still get the store price. For example, a paid 49.99 EUR yearly purchase submits 49.99
        // EUR everywhere.
        float priceToSubmit = freeTrialUsed ? 38.5f : (float)args.purchasedProduct.metadata.localizedPrice;
        string currencyToSubmit = freeTrialUsed ? "USD" : args.purchasedProduct.metadata.isoCurrencyCode;
        PersistentSingletonPrefab<ExternalAnalyticsManagerBehaviour>.Instance.LogProductPurchaseToFacebook(args.purchasedProduct.definition.id, priceToSubmit, currencyToSubmit, args.purchasedProduct.definition.id);
        yield return null;
        yield return null;
        ExternalAnalyticsManagerBehaviour.SetFirebaseSubscriptionPurchase(args.purchasedProduct.definition.id, (float)args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode, args.purchasedProduct.metadata.localizedPriceString, freeTrialUsed, purchaseSource.Location.ToString());
        yield return null;
        yield return null;
        ExternalAnalyticsManagerBehaviour.SetFirebaseProductPurchase(args.purchasedProduct.definition.id, priceToSubmit, currencyToSubmit, args.purchasedProduct.definition.id, purchaseSource.Location.ToString());
        yield return null;
        yield return null;
        ExternalAnalyticsManagerBehaviour.StartWebHookSubscriptionCoroutine(args.purchasedProduct.definition.id, freeTrialUsed);
        yield return null;
        yield return null;
        // Quotes in the receipt become underscores, and backslashes are removed, before it is sent
        // to Mixpanel.
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.LogSubscriptionPurchaseToMixpanel(args.purchasedProduct.definition.id, args.purchasedProduct.receipt.Replace("\"", "_").Replace("\\", ""), freeTrialUsed, purchaseSource);
        yield return null;
        yield return null;
        
        // Free trials are not logged as purchases.
        if (!freeTrialUsed)
        {
            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.LogPurchaseToMixPanel(-1, args.purchasedProduct.definition.id, "", purchaseSource);
        }
        yield return null;
        yield return null;
        ExternalAnalyticsManagerBehaviour.SetAppsFlyerSubscriptionPurchase(args.purchasedProduct.definition.id, priceToSubmit, currencyToSubmit, freeTrialUsed, ProductIsAnnualSubscription(args.purchasedProduct.definition.id), purchaseSource.Location.ToString());
        yield return null;
        yield return null;
    }

    /// <summary>
    /// Callback after a cabinet save. A single score then has its full content downloaded, while a
    /// bundle only reloads the cabinet if it is open.
    /// </summary>
    public void OnProductAddedToCabinet(bool success, bool isBundle, int songId)
    {
        if (debug.IsVerbose)
        {
            Debug.Log("IAPManager: OnProductAddedToCabinet : " + songId);
        }
        BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);

        if (!isBundle)
        {
            // now download full song
            PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.DownloadFullSongAsync(songId);
        }
        else
        {
            MyCabinetMenuBehaviour myCabinetMenu = FindObjectOfType<MyCabinetMenuBehaviour>();
            if (myCabinetMenu.IsOpened)
            {
                myCabinetMenu.Reload();
            }
        }
    }

    /// <summary>
    /// iOS Specific
    /// This is called when a user requests to restore purchases.
    /// </summary>
    public void RestoreIOSPurchases()
    {
        if (debug.IsVerbose)
        {
            Debug.Log("IAPManager: RestoreIOSPurchases: " + Time.time);
        }

        // Restoring needs an initialized store, and only Apple players (iPhone and macOS) run it;
        // other platforms just log.
        if (StoreInitState < STORE_INITIALIZATION_STATE.Ready)
        {
            NativeWrapper.ShowAlert(VOCABULARY.PleaseWait.Get(), VOCABULARY.StoreNotInitialized.Get()); // "Please Wait", "The store is not initialized");
            return;
        }

        // If we are running on an Apple device ... 
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            if (debug.IsVerbose)
            {
                Debug.Log("IAPManager: RestorePurchases started ... " + Time.time);
            }

            // Fetch the Apple store-specific subsystem.
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            // A new empty list is created on each restore, dropping any ids from an earlier one.
            PurchasesToRestore = new List<int>();
            WaitingForPurchaseRestoration = true;
            // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
            // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
            apple.RestoreTransactions((result) => {
                if (result)
                {
                    // OldPurchasesRestored is written only on success, while the waiting flag
                    // clears either way.
                    PlayerPrefs.SetInt("OldPurchasesRestored", 1);
                    PlayerPrefs.Save();
                }
                WaitingForPurchaseRestoration = false;
                if (debug.IsVerbose)
                {
                    Debug.Log("IAPManager: RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore: " + Time.time);
                }
            });
        }
        else
        {
            Debug.Log("IAPManager: RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }

    /// <summary>
    /// Called by Unity IAP when a purchase fails or is cancelled. The event reports song id -2 when
    /// no consumable context exists. The print flag is cleared together with the full-screen
    /// preloader.
    /// </summary>
    public void OnPurchaseFailed(UnityEngine.Purchasing.Product product, PurchaseFailureReason failureReason)
    {
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.OnPurchaseFailed, new Dictionary<string, string>()
        {
            {"Product Id", product.definition.id},
            {"Song Id",  PlayerPrefs.GetInt("ConsumablePurchaseSongId", -2).ToString(CultureInfo.InvariantCulture) },
            {"failureReason", failureReason.ToString(CultureInfo.InvariantCulture) }
        });
        if (BasicObjects.Instance.ScreenManager != null)
        {
            BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
        }

        if (BasicObjects.Instance.PopupInitializer != null)
        {
            BasicObjects.Instance.PopupInitializer.ClosePopup(FindObjectOfType<StudioPlayerBehaviour>().FullScreenPreloaderCanvas);
            PrintingPackPurchaseInProgress = false;
        }


        // print alert only if we sure that it is not caused by user cancellation
        if (failureReason != PurchaseFailureReason.DuplicateTransaction &&
            failureReason != PurchaseFailureReason.UserCancelled)
        {
            NativeWrapper.ShowAlert(VOCABULARY.ErrorTitle.Get(), failureReason.ToString(CultureInfo.InvariantCulture));//"Error", failureReason.ToString());
        }
    }

    /// <summary>
    /// Fire-and-forget wrapper; use CheckSubscriptionStatusCoroutine to wait for completion.
    /// </summary>
    public void CheckSubscriptionStatus(bool isForceFetchingPurchases = false)
    {
        StartCoroutine(CheckSubscriptionStatusCoroutine(isForceFetchingPurchases));
    }
    
    /// <summary>
    /// Passes false to InitializeIfNecessary, so on mobile the store start does not add a second
    /// status check alongside this one.
    /// </summary>
    public IEnumerator CheckSubscriptionStatusCoroutine(bool isForceFetchingPurchases = false)
    {
        InitializeIfNecessary();
        yield return StartCoroutine(CheckSubscriptionStatusCoroutineInner(isForceFetchingPurchases));
    }

    /// <summary>
    /// Reads the full subscription state from the server and applies it. It requires UserLoggedIn
    /// to be 1; otherwise it only closes the preloader. Purchases are fetched first when never
    /// fetched or when forced, with four-frame pauses before and after.
    /// </summary>
    private IEnumerator CheckSubscriptionStatusCoroutineInner(bool isForceFetchingPurchases = false)
    {
        if (PlayerPrefs.GetInt("UserLoggedIn", 0) != 1)
        {
            BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
            yield break;
        }
        IsCheckingSubscriptionStatus = true;

        // wait additional amount of frames
        for (int i = 0; i < 4; i++)
        {
            yield return null;
        }
        if (PurchasedProductIds == null || isForceFetchingPurchases)
        {
            yield return StartCoroutine(FetchUserPurchasesCoroutine());
        }
        // wait additional amount of frames
        for (int i = 0; i < 4; i++)
        {
            yield return null;
        }

        WWWForm w = new WWWForm();
        w.AddField("action", "iGetFullSubscriptionStatus");
        w.AddField("email", PlayerPrefs.GetString("UserEmail"));
        w.AddField("skipSubscriptionData", 1);
        MelvotraRequest tr = new MelvotraRequest(this, w, "", 40f, "iGetFullSubscriptionStatus");

        yield return tr.coroutine;

        // The preloader closes as soon as the reply arrives, before the result is checked.
        if (BasicObjects.Instance.ScreenManager != null)
        {
            BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
        }

        if (tr.Result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("IAPManager: Error checking subscription status");
            yield break;
        }

        JSONObject j = new JSONObject(tr.Response);
        if (debug.IsVerbose)
        {
            Debug.Log("iGetFullSubscriptionStatus: " + tr.Response);
        }
        tr.Dispose();

        // The previous state is read before AccessManager.Instance.Subscription is replaced below,
        // so the two can be compared.
        bool lastSubscriptionStatus = AccessManager.Instance.Subscription.IsSubscriptionActive;
        bool currentBaseSubscriptionStatus = j.list[0].b;
        // FreeTrialActive defaults to -1, which never equals 0 or 1, so without a stored value the
        // change checks below always fire.
        int lastFreeTrialStatus = PlayerPrefs.GetInt("FreeTrialActive", -1);
        // Reply indexes: 0 is base active, 1 is free trial, 2 is the music theory end, 3 is the
        // subscriptions, and 4 to 7 describe the last-chance free trial offer.
        string currentMusicTheorySubscriptionEnd = j.list[2].str;
        bool currentFreeTrialStatus = j.list[1].b;
        bool isLastChanceFreeTrialOffer = j.list[4].b;
        string lastChanceFreeTrialOfferTitle = j.list[5].str;
        bool lastChanceFreeTrialOfferAppeared = j.list[6].b;
        int lastChanceFreeTrialDaysLeft = Mathf.FloorToInt(j.list[7].n);

        // The days-left value is passed only when the offer appeared, and -1 otherwise.
        AccessManager.Instance.Subscription = new AccessManager.SubscriptionState(currentBaseSubscriptionStatus,
            currentFreeTrialStatus,
            j.list[3], // subscriptions
            currentMusicTheorySubscriptionEnd,
            isLastChanceFreeTrialOffer,
            lastChanceFreeTrialOfferTitle,
            lastChanceFreeTrialOfferAppeared ? lastChanceFreeTrialDaysLeft : -1);

        // Labels the state for Mixpanel. Active paid access is Free Trial or Paid; active promo
        // access is Promo plus the longest promo's name when there is one; other active access is
        // Free Access; inactive is No Subscription.
        string globalSubscriptionState = "Undefined";
        if (AccessManager.Instance.Subscription.IsSubscriptionActive)
        {
            if (AccessManager.Instance.Subscription.IsPaidSubscription)
            {
                if (AccessManager.Instance.Subscription.IsFreeTrial)
                {
                    globalSubscriptionState = "Free Trial";
                }
                else
                {
                    globalSubscriptionState = "Paid";
                }
            }
            else if (AccessManager.Instance.Subscription.IsPromo)
            {
                globalSubscriptionState = "Promo";
                AccessManager.Promo? longestPromo = AccessManager.Instance.Subscription.GetLongestPromo();
                if (longestPromo != null)
                {
                    globalSubscriptionState += " " + longestPromo.Value.Name;
                }
            }
            else
            {
                globalSubscriptionState = "Free Access";
            }
        }
        else
        {
            globalSubscriptionState = "No Subscription";
        }

        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.UpdateProfile(MixPanelEvents.ActionSet, new Dictionary<string, string>
        {
            {"Global Subscription State", globalSubscriptionState }
        });


        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.FullSubscriptionStatus, new Dictionary<string, string> {
            { "Last Subscription Status", (lastSubscriptionStatus ? 1 : 0).ToString() },
            { "Current Subscription Status", (currentBaseSubscriptionStatus ? 1 : 0).ToString() },
            { "Last Free Trial Status", lastFreeTrialStatus.ToString() },
            { "Current Free Trial Status", (currentFreeTrialStatus ? 1 : 0).ToString() },
            { "Music Theory Subscription End", currentMusicTheorySubscriptionEnd }
        });

        // A change of base status or trial flag is reported as a change from another device.
        if (lastSubscriptionStatus != currentBaseSubscriptionStatus
            || lastFreeTrialStatus != (currentFreeTrialStatus ? 1 : 0))
        {
            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.SubscriptionChangedFromAnotherDevice, new Dictionary<string, string> {
                { "New status", currentBaseSubscriptionStatus.ToString(CultureInfo.InvariantCulture) },
                { "New free trial status", currentFreeTrialStatus.ToString(CultureInfo.InvariantCulture) }
            });
        }

        // The banner, search panel, cabinet and product pages refresh on a change, or whenever a
        // music theory end is present.
        if (lastSubscriptionStatus != currentBaseSubscriptionStatus || lastFreeTrialStatus != (currentFreeTrialStatus ? 1 : 0) || currentMusicTheorySubscriptionEnd != "")
        {
            // update banner
            BasicObjects.Instance.BannerManager.UpdateBannerData();

            SearchPanelBehaviour searchPanel = BasicObjects.Instance.ScreenManager.Search;
            if (searchPanel != null)
            {
                searchPanel.UpdateGoPremiumButtonVisibility();
                searchPanel.UpdateStorePrices();
            }

            MyCabinetMenuBehaviour myCabinetMenu = FindObjectOfType<MyCabinetMenuBehaviour>();
            if (myCabinetMenu != null && myCabinetMenu.IsOpened)
            {
                myCabinetMenu.Reload();
            }

            UpdateProductPages();
        }
        // The banner page and product pages refresh on every completed check, whether or not
        // anything changed.
        IsCheckingSubscriptionStatus = false;

        BasicObjects.Instance.BannerManager.UpdatePage();
        UpdateProductPages();
    }

    /// <summary>
    /// Matches logical ids, ignoring case, and never store-specific ids.
    /// </summary>
    private bool ProductIsSubscription(string productId)
    {
        return String.Equals(productId, MonthlySubName, StringComparison.OrdinalIgnoreCase) ||
             String.Equals(productId, MonthlyDiscSubName, StringComparison.OrdinalIgnoreCase) ||
            ProductIsAnnualSubscription(productId);
    }

    private bool ProductIsAnnualSubscription(string productId)
    {
        return String.Equals(productId, YearlySubName, StringComparison.OrdinalIgnoreCase) ||
             String.Equals(productId, YearlyDiscSubName, StringComparison.OrdinalIgnoreCase) ||
            String.Equals(productId, YearlyNoTrialSubName, StringComparison.OrdinalIgnoreCase) ||
            String.Equals(productId, YearlyDiscNoTrialSubName, StringComparison.OrdinalIgnoreCase);
    }
    /// <summary>
    /// Only the two yearly plans with a trial count here; monthly plans do not.
    /// </summary>
    private bool ProductIsSubscriptionWithTrial(string productId)
    {
        return String.Equals(productId, YearlySubName, StringComparison.OrdinalIgnoreCase) ||
             String.Equals(productId, YearlyDiscSubName, StringComparison.OrdinalIgnoreCase);
    }

    private bool ProductIsExtraPrint(string productId)
    {
        return String.Equals(productId, ExtraPrintingsProductId, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Case-insensitive membership test over every consumable tier.
    /// </summary>
    private bool ProductIsISM(string productId)
    {
        bool found = false;
        foreach (string i_s_m in ConsumableProductIds)
        {
            if (String.Equals(productId, i_s_m, StringComparison.OrdinalIgnoreCase))
            {
                found = true;
            }
        }
        return found;
    }

    /// <summary>
    /// Keeps instrument ids as a pipe-separated list in PlayerPrefs without duplicates. With 3|7
    /// stored, adding 5 gives 3|7|5, and adding 7 changes nothing.
    /// </summary>
    private void StoreLocalInstrumentPurchase(int instrumentId)
    {
        string purchasesString = PlayerPrefs.GetString("InstrumentsWithPurchases", "");

        if (string.IsNullOrEmpty(purchasesString))
        {
            PlayerPrefs.SetString("InstrumentsWithPurchases", instrumentId.ToString());
            PlayerPrefs.Save();
            return;
        }

        string[] purchasesStrings = purchasesString.Split('|');
        bool found = false;
        for (int i = 0; i < purchasesStrings.Length; i++)
        {
            if (purchasesStrings[i] == instrumentId.ToString())
            {
                found = true;
                break;
            }
        }

        if (!found)
        {
            PlayerPrefs.SetString("InstrumentsWithPurchases", purchasesString + "|" + instrumentId.ToString());
            PlayerPrefs.Save();
            return;
        }
    }

    /// <summary>
    /// Adds each id through StoreLocalInstrumentPurchase, which saves PlayerPrefs for every new id.
    /// </summary>
    public void StoreLocalInstrumentPurchaseList(List<int> instrumentIds)
    {
        for (int i = 0; i < instrumentIds.Count; i++)
        {
            StoreLocalInstrumentPurchase(instrumentIds[i]);
        }
    }

    /// <summary>
    /// Matches whole entries only, so 7 is not found in 17|27.
    /// </summary>
    public bool HasLocalInstrumentPurchaseForInstrument(int instrumentId)
    {
        string purchasesString = PlayerPrefs.GetString("InstrumentsWithPurchases", "");

        if (string.IsNullOrEmpty(purchasesString))
        {
            return false;
        }

        string[] purchasesStrings = purchasesString.Split('|');
        for (int i = 0; i < purchasesStrings.Length; i++)
        {
            if (purchasesStrings[i] == instrumentId.ToString())
            {
                return true;
            }
        }

        return false;
    }
}
