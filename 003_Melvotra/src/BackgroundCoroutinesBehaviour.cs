/*
 * Runs the app's background server checks and the web-shop round trip as coroutines on one
 * MonoBehaviour. When the user is logged in, CheckForNewPurchasesAndDeviceLimitation starts a
 * device-limit check and a start-up auto-sync side by side. RedirectToWeb sets
 * IsWaitingForReturnFromWeb, stamps WebShopRedirectTime and opens a URL. While the flag is set,
 * Update keeps the main preloader open. When the app regains focus, the flag is cleared and
 * subscription and purchases are refreshed, and that refresh closes the preloader. Other methods
 * fetch app settings, share a post link and open the store review page.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.Globalization;
using UnityEngine.Events;

public class BackgroundCoroutinesBehaviour : MonoBehaviour
{
    private DebugConfig debug = new DebugConfig(DebugConfig.VerboseMode.Enabled);
    
    public bool IsWaitingForReturnFromWeb;
    public bool IsFullScreenOnReturnFromWeb;
    public bool IsUpdatingPurchasesFromWeb;
    public DateTime WebShopRedirectTime;

    public ImportBannerBehaviour ImportBanner;
    public ActiveDevicesPanelBehaviour ActiveDevicesPanel;

    public void CheckForNewPurchasesAndDeviceLimitation()
    {
        if(PlayerPrefs.GetInt("UserLoggedIn") == 1)
        {
            // Both coroutines start in the same frame and run side by side, so neither waits for
            // the other's result.
            StartCoroutine(CheckDeviceLimitationCoroutine());
            StartCoroutine(CheckForNewPurchasesCoroutine(true));
        }
    }

    private IEnumerator CheckDeviceLimitationCoroutine()
    {
        if(PlayerPrefs.GetInt("UserLoggedIn") != 1)
        {
            yield break;
        }
        
        // Waits 18 frames before checking the network or sending anything.
        for(int i=0; i<18; i++) yield return null;
        if(!NetworkManagerBehaviour.Instance.IsInternetAvailable) yield break;
        
        MelvotraWWWForm tform = new MelvotraWWWForm("iCheckDeviceLimitationWithMessage");
        tform.AddField("deviceName", SystemInfo.deviceName);
        tform.AddField("deviceModel", SystemInfo.deviceModel);
        tform.AddField("deviceUniqueIdentifier", SystemInfo.deviceUniqueIdentifier);
        tform.AddField("email", BasicObjects.Instance.SettingsManager.GetUserEmail());
        tform.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());

        if (debug.IsVerbose)
        {
            Debug.Log(tform.Serialize());
        }
        
        MelvotraRequest tr = new MelvotraRequest(this, tform.Form, "", 15.0f, tform.ActionName);
        yield return tr.coroutine;
        
        // The response is parsed before Dispose releases the request; jo is null on any error, and
        // then nothing further happens.
        JSONObject jo = ProductDownloaderBehaviour.GetJSONObjectIfNoErrors(tr, out string debugJoString, debug.IsVerbose, true);
        tr.Dispose();
        
        if (jo is not null)
        {
            if (debug.IsVerbose)
            {
                Debug.Log(tform.ActionName+":\n"+debugJoString);
            }

            // The response is read by position. When the first value is below 0.1 the user is
            // logged out. Index 1 then holds a "title|message" string, shown as an alert only when
            // it splits into exactly two parts: "A|B" shows title A and message B, while "A|B|C"
            // shows nothing.
            if(jo.list[0].f < 0.1f)
            {
                yield return null;
                // Logout is held back until the Scores screen has finished creating its cabinet
                // items.
                while(BasicObjects.Instance.ScreenManager.Scores.CreatingCabinetItems)
                {
                    yield return null;
                }
                BasicObjects.Instance.ScreenManager.Profile.ForceLogOut();
                yield return null;
                string[] message = jo.list[1].str.Split('|');
                if(message.Length == 2)
                {
                    NativeWrapper.ShowAlert(message[0], message[1]);
                } 
            }
            else if(!jo.list[1].b)
            {
                yield return null;
                while(BasicObjects.Instance.ScreenManager.Scores.CreatingCabinetItems)
                {
                    yield return null;
                }

                MixPanelManagerBehaviour.Instance.TrackEvent(
                    MixPanelEvents.DeviceLimitReached,
                    new Dictionary<string, string>
                    {
                        ["deviceName"] = SystemInfo.deviceName,
                        ["deviceModel"] = SystemInfo.deviceModel,
                        ["deviceUniqueIdentifier"] = SystemInfo.deviceUniqueIdentifier,
                        ["State"] = "On Start"
                    }
                );
                
                yield return null;
                string message = jo.list[4].str;
                
                JSONObject devicesInfo = jo.list[5];
                List<UserActiveDeviceData> activeDevices = new List<UserActiveDeviceData>();
                foreach(string deviceId in devicesInfo.keys)
                {
                    activeDevices.Add(new UserActiveDeviceData(devicesInfo[deviceId].list[1].str, deviceId, devicesInfo[deviceId].list[0].str));
                }
                
                // The panel is opened before it is filled. Of the two callbacks, the first does
                // nothing and the second forces a logout.
                BasicObjects.Instance.ScreenManager.OpenPanel(ActiveDevicesPanel, false, true);
                ActiveDevicesPanel.SetActiveDevicesForStart(activeDevices, () => { }, BasicObjects.Instance.ScreenManager.Profile.ForceLogOut);
            }
            else
            {
                //check for new content
                BasicObjects.Instance.ScreenManager.Scores.CheckForNewSharedContent();
            }
        }
    }
    
    private void OnApplicationFocus(bool focusStatus)
    {
        // Acts only when focus is gained while a redirect is pending. OnReturnedFromWeb clears the
        // flag, so later focus events do not start another update.
        if(focusStatus && IsWaitingForReturnFromWeb)
        {
            OnReturnedFromWeb();
        }
    }
    
    public void OnReturnedFromWeb()
    {
        IsWaitingForReturnFromWeb = false;
        
        StartCoroutine(UpdateUserSubscriptionAndPurchasesCoroutine());
    }

    public void RedirectToWebShop(string instrumentId = "", int postId = 0)
    {
        // A null or empty instrumentId falls back to the user's saved instrument id.
        instrumentId = string.IsNullOrEmpty(instrumentId) ?
            BasicObjects.Instance.SettingsManager.GetUserInstrumentId().ToString() :
            instrumentId;
        
        // The token comes from PlayerPrefs "AuthToken" and is empty if it was never stored. The
        // add-to-cart parameters are appended only for a nonzero postId.
        string url = $"https://webshop.example/{VOCABULARY.GetCurrentWebLangCode()}/" +
                     $"desktop/login/?token={PlayerPrefs.GetString("AuthToken", "")}&platform={MyPlatform.GetCurrentPlatformString().ToLower()}" +
                     $"&instrumentId={instrumentId}";
        if(postId != 0)
        {
            url += $"&postId={postId}&score-action=add-to-cart";
        }

            RedirectToWeb(url, true);
    }

    /// <summary>
    /// Unlike the other overload, this URL carries no instrumentId parameter.
    /// </summary>
    public void RedirectToWebShop(int postId)
    {
        string url = $"https://webshop.example/{VOCABULARY.GetCurrentWebLangCode()}/" +
                     $"desktop/login/?token={PlayerPrefs.GetString("AuthToken", "")}&platform={MyPlatform.GetCurrentPlatformString().ToLower()}" +
                     $"&postId={postId}&score-action=add-to-cart";

        RedirectToWeb(url, true);
    }

    public void RedirectToWeb(string url, bool isUpdatingPurchasesOnReturn = true)
    {
        IsWaitingForReturnFromWeb = true;
        WebShopRedirectTime = DateTime.Now;
        
        // Splitting at '?' logs only the address, without the query string that holds the token.
        if(debug.IsVerbose) { Debug.Log("RedirectToWebShop " + (url ?? "").Split('?')[0]); }

        // The preloader opened here stays up until UpdateUserSubscriptionAndPurchasesCoroutine
        // closes it after the return.
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader, false, true);
        Application.OpenURL(url);
    }

    public void UpdateUserSubscriptionAndPurchases()
    {
        StartCoroutine(UpdateUserSubscriptionAndPurchasesCoroutine());
    }

    private IEnumerator UpdateUserSubscriptionAndPurchasesCoroutine()
    {
        // Marks when the import starts. "Unfocused Time" is this minus WebShopRedirectTime, and
        // "Import Time" is now minus this.
        DateTime importStartedTime = DateTime.Now;
        // The state is taken before the check, so a subscription that became active during the web
        // visit shows up as false then true, which makes isSubPurchase true.
        bool isPrevSub = AccessManager.Instance.Subscription.IsSubscriptionActive;
        yield return StartCoroutine(IAPManager.Instance.CheckSubscriptionStatusCoroutine(true));
        
        bool isSubPurchase = !isPrevSub && AccessManager.Instance.Subscription.IsSubscriptionActive;
        BasicObjects.Instance.BannerManager.UpdateBannerData();

        // Stays null unless the sync invokes the callback.
        int[] purchasedScoreIds = null;
        yield return BasicObjects.Instance.AutoSynchManager.ForceAutoSynch(songIds => { purchasedScoreIds = songIds; } );

        // A new subscription takes precedence, so the score alert and the page changes are skipped
        // in that case.
        if(isSubPurchase)
        {
            NativeWrapper.ShowAlert(VOCABULARY.FromWebShopSubscriptionTitle.Get(), VOCABULARY.FromWebShopSubscriptionMessage.Get());
        }
        else if(purchasedScoreIds is not null && purchasedScoreIds.Length != 0)
        {
            int currentProductPageScoreId = BasicObjects.Instance.Shop.GetCurrentProductPageScoreId();
            // A single purchase opens that score's details unless its product page is already
            // showing. With several purchases, the Scores panel opens only if an open product page
            // belongs to a score not among them: purchased {12, 40} with page 7 open switches to
            // Scores, while page 12 stays.
            if(purchasedScoreIds.Length == 1)
            {
                int scoreId = purchasedScoreIds[0];
                
                if(scoreId!=currentProductPageScoreId)
                {
                    BasicObjects.Instance.Shop.OpenScoreDetailsById(scoreId, ShopStateBehaviour.ScoreType.Unknown, new PurchaseSource(UILocation.WebShop, false));
                }
            }
            else if(currentProductPageScoreId > 0 && !purchasedScoreIds.Contains(currentProductPageScoreId))
            {
                BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Scores, true, false);
            }
            
            NativeWrapper.ShowAlert(VOCABULARY.FromWebShopScoresTitle.Get(), VOCABULARY.FromWebShopScoresMessage.Get());
            IAPManager.Instance.UpdateProductPages();
        }
      
        // Tracked on every return, including when nothing was bought. Counts and times use
        // invariant-culture formatting.
        MixPanelManagerBehaviour.Instance.TrackEvent("WebShopRedirect", new Dictionary<string, string>
        {                                                                                                                              
            ["Purchased Scores"] = purchasedScoreIds is not null ? string.Join(", ", purchasedScoreIds) : "",
            ["Purchased Scores Count"] = purchasedScoreIds is not null ? purchasedScoreIds.Length.ToString(CultureInfo.InvariantCulture) : "0",
            ["Is Subscription Purchased"] = isSubPurchase ? "1" : "0",
            ["Unfocused Time"] = ((int)(importStartedTime - WebShopRedirectTime).TotalSeconds).ToString(CultureInfo.InvariantCulture),
            ["Import Time"] = ((int)(DateTime.Now - importStartedTime).TotalSeconds).ToString(CultureInfo.InvariantCulture)
        });
        // Closes the preloader that RedirectToWeb and Update kept open.
        BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
    }

    /// <summary>
    /// Does nothing when offline or logged out. Otherwise it shows the preloader for the length of
    /// the sync, and the caller must run it as a coroutine.
    /// </summary>
    public IEnumerator ForceAutoSynch()
    {
        if(!NetworkManagerBehaviour.Instance.IsInternetAvailable) yield break;
        if(PlayerPrefs.GetInt("UserLoggedIn", 0) != 1) yield break;
        
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader, false, true);

        yield return BasicObjects.Instance.AutoSynchManager.ForceAutoSynch();

        BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
    }

    private void OnAutoSynchEnded(int[] importedSongs)
    {
    }

    public IEnumerator CheckForNewPurchasesCoroutine(bool isAppStart)
    {
        if(!NetworkManagerBehaviour.Instance.IsInternetAvailable) yield break;
        if(PlayerPrefs.GetInt("UserLoggedIn", 0) != 1) yield break;

        // With isAppStart false, nothing happens after the connectivity and login checks.
        if(isAppStart)
        {
            BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader, false, true);
            yield return BasicObjects.Instance.AutoSynchManager.AutoSynch();
            BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);
        }
    }

    public void OnSharePostClick(int postId, int instrumentId)
    {
        StartCoroutine(OnSharePostClickCoroutine(postId, instrumentId));
    }

    private IEnumerator OnSharePostClickCoroutine(int postId, int instrumentId)
    {
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader, false, true);
        
        WWWForm postForm = new WWWForm();
        postForm.AddField("action", "iGetPostUrl");
        postForm.AddField("postId", postId);
        postForm.AddField("lang", VOCABULARY.GetCurrentWebLangCode());
        MelvotraRequest tr = new MelvotraRequest(this, postForm, "", 5.0f, "iGetPostUrl");
        yield return tr.coroutine;
        
        // The preloader is closed before the result check, so it also closes when the request
        // fails.
        BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.MainPreloader);

        if(tr.Result != UnityWebRequest.Result.Success)
        {
            yield break;
        }

        Debug.Log(tr.Response);
        
        // Quote characters are removed after the encoding fix, so "\"abc\"" becomes abc.
        string webScoreURL = DownloadManager.FixCharacterEncoding(tr.Response).Replace("\"", "");
        
        int myPostId = postId;

        Debug.Log("webScoreURL = " + webScoreURL+"\nmyPostId = "+myPostId+"\ninstrumentId = "+(instrumentId)); 
        
        // The shared link carries the post id, the instrument id and the fetched page URL as
        // $desktop_url.
        NativeWrapper.ShareUrl(
            "https://share.example/share"+ "?" +             
            "shop_score=1"+ "&" +
            "postId="+ postId + "&" +
            "instrumentId="+ instrumentId + "&" +
            "$desktop_url="+webScoreURL
        );
    }

    public IEnumerator GetSettingsCoroutine()
    {
        MelvotraWWWForm tForm = new MelvotraWWWForm("iGetAppSettings");
        tForm.AddField("platform", MyPlatform.GetCurrentPlatformString());
        tForm.AddField("email", BasicObjects.Instance.SettingsManager.GetUserEmail());

        if(debug.IsVerbose) { Debug.Log(tForm.Serialize()); }

        MelvotraRequest tr = new MelvotraRequest(this, tForm.Form,"", tForm.ActionName);
        yield return tr.coroutine;
        
        JSONObject jo = ProductDownloaderBehaviour.GetJSONObjectIfNoErrors(tr, out string debugJoString, debug.IsVerbose, true);

        // On failure the error is logged and SETTINGS.IsPromoCodeEnabled keeps its previous value.
        if(jo is null)
        {
            Debug.LogError(tForm.ActionName + " error: " + tr.Error);
            yield break;
        }

        if(debug.IsVerbose)
        {
            Debug.Log(tForm.ActionName+":\n"+debugJoString);
        }

        SETTINGS.IsPromoCodeEnabled = jo.GetBoolByKey("enablePromocodes");
    }
    
    /// <summary>
    /// Platforms other than iOS and Android do nothing.
    /// </summary>
    public void NavigateStore()
    {
        if(MyPlatform.IOS)
        {
            Application.OpenURL("itms-apps://itunes.apple.com/app/idAPP_STORE_ID?action=write-review");
        }
        else if(MyPlatform.ANDROID)
        {
            Application.OpenURL("market://details?id=com.example.app");
        }
    }
	
    public void Update()
    {
        // Runs every frame, so the preloader is reopened if anything closes it while a web return
        // is pending.
        if(IsWaitingForReturnFromWeb)
        {
            if(!ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.MainPreloader))
            {
                BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MainPreloader, false, true);
            }
        }
    }

}
