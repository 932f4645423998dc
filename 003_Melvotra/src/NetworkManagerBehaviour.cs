/*
 * Tracks whether the internet is reachable and tells the rest of the app when that changes.
 * CustomAwake seeds the flag from the OS reachability value. Start then scales the timeout per
 * platform and runs two coroutines: a one-off HTTP probe and an endless ping loop. Both coroutines
 * write the shared IsInternetAvailable flag. BroadcastInternetMessage fans the new state out to
 * singletons, screen panels and scene objects. When the app comes back online with edits pending,
 * UpdateInformationAfterOfflineChange replays them.
 */
using System.Collections;
using System.Text;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.Networking;

public class NetworkManagerBehaviour : PersistentSingletonPrefab<NetworkManagerBehaviour> 
{
    /// <summary>
    /// Starts true, and CustomAwake overwrites it with the reachability result. Both coroutines
    /// write it, so each coroutine's comparison sees whichever value was written last.
    /// </summary>
    public bool IsInternetAvailable = true;

    /// <summary>
    /// Seconds. It is the timeout for each ping and web request and the base wait between checks.
    /// Start scales it once; with only PC true in MyPlatform, 7.0 × 1.2 = 8.4 s.
    /// </summary>
    private float MaxPing = 7.0f;

    protected override void CustomAwake() 
    {
        base.CustomAwake();

        // Reachability only says whether a network is reachable; the coroutines started in Start
        // do the real probing.
        IsInternetAvailable = CheckNetwork();
    }

    private void Start()
    {
        // Branches are tried in order and only the first true flag applies, e.g. Android 14 s, iOS
        // 8.4 s, Mac about 5.83 s.
        if (MyPlatform.ANDROID)
        {
            MaxPing *= 2.0f;
        }
        else if (MyPlatform.IOS)
        {
            MaxPing *= 1.2f;
        }
        else if (MyPlatform.MAC)
        {
            MaxPing /= 1.2f;
        }
        else if (MyPlatform.PC)
        {
            MaxPing *= 1.2f;
        }

        // Both coroutines run side by side on this object; the periodic one waits 1 s before its
        // first probe.
        StartCoroutine(InitialCheck());
        StartCoroutine(CheckInternetCoroutine());
    }


    /// <summary>
    /// One-off startup probe that only broadcasts when the result differs from the value
    /// CustomAwake set. A first failure is checked again with a second timed request before offline
    /// is announced.
    /// </summary>
    private IEnumerator InitialCheck() {
        UnityWebRequest wwwr = UnityWebRequest.Get("http://google.com");
        yield return wwwr.SendWebRequest();

        if (wwwr.result == UnityWebRequest.Result.Success) // First we check if we have internet connection
        {
            if (!IsInternetAvailable)
            // Internet is now available, but we broadcasted that the internet is NOT available => We broadcast that the internet is available
            {
                IsInternetAvailable = true;
                BroadcastInternetMessage();
            }
        }
        else // When we don't have internet, we check twice more before broadcasting the information
        {
            if (IsInternetAvailable)
            // Internet is NOT available, but we broadcasted that the internet is available => We do more checks to see if it's really not available and then broadcast
            {
                // The flag drops to false before the retry, so other readers see offline while the
                // second request is pending.
                IsInternetAvailable = false;

                yield return null;

                float ping2StartTime = Time.time;

                UnityWebRequest wwwr2 = UnityWebRequest.Get("http://google.com");
                wwwr2.SendWebRequest();

                yield return null;

                // Polls once per frame until the request completes or MaxPing seconds pass; at 8.4
                // s, a request still pending after 8.4 s counts as failed.
                while (!wwwr2.isDone && (Time.time - ping2StartTime) < MaxPing)
                {
                    yield return null;
                }

                if (wwwr2 == null || !wwwr2.isDone || wwwr2.isNetworkError || wwwr2.isHttpError) {
                    IsInternetAvailable = false;
                } else {
                    IsInternetAvailable = true;
                }

                // If the retry succeeds, the flag returns to true with no broadcast, since no
                // change was announced.
                if (!IsInternetAvailable) {
                    // It really is not available => broadcast
                    BroadcastInternetMessage();
                }
            }
        }
    }

    /// <summary>
    /// Replays data changed while offline. It sends the webhook, pushes instrument, level and
    /// language to the MixPanel profile, and starts the instrument and level upload coroutines on
    /// this object. BroadcastInternetMessage calls it when the InformationUpdatePending pref is 1.
    /// </summary>
    public void UpdateInformationAfterOfflineChange() {
		Debug.Log("TRYING TO UPDATE");
        ExternalAnalyticsManagerBehaviour.StartWebHookCoroutine(true);

        MixPanelManagerBehaviour.Instance.UpdateProfile(MixPanelEvents.ActionSet, new System.Collections.Generic.Dictionary<string, string>()
        {
            {"$instrument", PlayerPrefs.GetString("UserInstrumentId")},
            {"$level", PlayerPrefs.GetString("UserLevelId")},
            { "Language", VOCABULARY.GetCurrentWebLangCode() }
        });

        StartCoroutine(SelectInstrumentsMenuBehaviour.UpdateInstrumentOnWebCoroutine(this));
        StartCoroutine(SelectInstrumentsMenuBehaviour.UpdateUserLevelOnWebCoroutine(this));
    }

    /// <summary>
    /// Repeats only the offline notice, to the preview player and the Search panel, without
    /// changing any state; does nothing while online.
    /// </summary>
    public void ResendNoInternetMessage() {
        if (!IsInternetAvailable) {
            if (PersistentSingletonPrefab<PreviewPlayerBehaviour>.Instance != null) PersistentSingletonPrefab<PreviewPlayerBehaviour>.Instance.SendMessage("OnInternetNotAvailable", SendMessageOptions.DontRequireReceiver);

            if (BasicObjects.Instance.ScreenManager.Search != null) BasicObjects.Instance.ScreenManager.Search.OnInternetNotAvailable();
        }
    }


    /// <summary>
    /// Sends the current IsInternetAvailable value to every known listener. With SendMessage and
    /// DontRequireReceiver, a target without the handler is skipped without error. Each target is
    /// null-checked first because it may not exist yet. The coroutines call this only after the
    /// flag has changed.
    /// </summary>
    private void BroadcastInternetMessage() {
        Debug.Log("NetworkManager BroadcastInternetMessage IsInternetAvailable: " + IsInternetAvailable);
        if (IsInternetAvailable) {
            // Same in both branches: any token state below STATE_TOKEN_UPDATED becomes
            // STATE_ERROR_UPDATING_TOKEN.
            if (MelvotraRequest.TokenUpdateState < MelvotraRequest.STATE_TOKEN_UPDATED) MelvotraRequest.TokenUpdateState = MelvotraRequest.STATE_ERROR_UPDATING_TOKEN;

            if (BasicObjects.Instance.ScreenManager != null) BasicObjects.Instance.ScreenManager.ClosePanel(BasicObjects.Instance.ScreenManager.NoInternetBlocker);

            if (PersistentSingletonPrefab<DownloadManager>.Instance != null) PersistentSingletonPrefab<DownloadManager>.Instance.SendMessage("OnInternetAvailable", SendMessageOptions.DontRequireReceiver);

            if (PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance != null) PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.SendMessage("OnInternetAvailable", SendMessageOptions.DontRequireReceiver);

			// This object messages itself too, so an OnInternetAvailable handler on its own
			// GameObject receives the notice.
			if(PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance!=null) PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.SendMessage("OnInternetAvailable", SendMessageOptions.DontRequireReceiver);

            if (PersistentSingletonPrefab<IAPManager>.Instance != null) PersistentSingletonPrefab<IAPManager>.Instance.SendMessage("OnInternetAvailable", SendMessageOptions.DontRequireReceiver);

            if (PersistentSingletonPrefab<PreviewPlayerBehaviour>.Instance != null) PersistentSingletonPrefab<PreviewPlayerBehaviour>.Instance.SendMessage("OnInternetAvailable", SendMessageOptions.DontRequireReceiver);

            if (BasicObjects.Instance.ScreenManager != null) {
                if (BasicObjects.Instance.ScreenManager.Search != null) BasicObjects.Instance.ScreenManager.Search.OnInternetAvailable();
                if (BasicObjects.Instance.ScreenManager.MusicTheory != null) BasicObjects.Instance.ScreenManager.MusicTheory.OnInternetAvailable();
                if (BasicObjects.Instance.ScreenManager.Discover != null) BasicObjects.Instance.ScreenManager.Discover.OnInternetAvailable();
                if (BasicObjects.Instance.ScreenManager.Profile != null) BasicObjects.Instance.ScreenManager.Profile.SendMessage("OnInternetAvailable", SendMessageOptions.DontRequireReceiver);
            }

            // FindObjectOfType searches the scene on each call and returns only active objects, so
            // an inactive studio gets no notice.
            StudioInitializerBehaviour studioInitializer = FindObjectOfType<StudioInitializerBehaviour>();
            if (studioInitializer != null) studioInitializer.OnInternetAvailable();

            // Offline edits are replayed only on the switch to online.
            if (PlayerPrefs.GetInt("InformationUpdatePending") == 1) {
                UpdateInformationAfterOfflineChange();
            }
        } else {
            if (MelvotraRequest.TokenUpdateState < MelvotraRequest.STATE_TOKEN_UPDATED) MelvotraRequest.TokenUpdateState = MelvotraRequest.STATE_ERROR_UPDATING_TOKEN;

            // The blocker is not opened while the Scores panel is open, so it never covers that
            // panel.
            if (BasicObjects.Instance.ScreenManager != null && !ScreenManager.IsOpened(BasicObjects.Instance.ScreenManager.Scores)) BasicObjects.Instance.ScreenManager.OpenPanelAsSecond(BasicObjects.Instance.ScreenManager.NoInternetBlocker, false);

            if (PersistentSingletonPrefab<DownloadManager>.Instance != null) PersistentSingletonPrefab<DownloadManager>.Instance.SendMessage("OnInternetNotAvailable", SendMessageOptions.DontRequireReceiver);

            if (PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance != null) PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.SendMessage("OnInternetNotAvailable", SendMessageOptions.DontRequireReceiver);

            if (PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance != null) PersistentSingletonPrefab<NetworkManagerBehaviour>.Instance.SendMessage("OnInternetNotAvailable", SendMessageOptions.DontRequireReceiver);

            if (PersistentSingletonPrefab<IAPManager>.Instance != null) PersistentSingletonPrefab<IAPManager>.Instance.SendMessage("OnInternetNotAvailable", SendMessageOptions.DontRequireReceiver);

            if (PersistentSingletonPrefab<PreviewPlayerBehaviour>.Instance != null) PersistentSingletonPrefab<PreviewPlayerBehaviour>.Instance.SendMessage("OnInternetNotAvailable", SendMessageOptions.DontRequireReceiver);


            // AllPurchasesPanelBehaviour is notified only of going offline; the online branch has
            // no matching call.
            AllPurchasesPanelBehaviour allPurchases = FindObjectOfType<AllPurchasesPanelBehaviour>();
            if (allPurchases != null) allPurchases.OnInternetNotAvailable();


            if (BasicObjects.Instance.ScreenManager != null) {
                if (BasicObjects.Instance.ScreenManager.Search != null) BasicObjects.Instance.ScreenManager.Search.OnInternetNotAvailable();
                if (BasicObjects.Instance.ScreenManager.MusicTheory != null) BasicObjects.Instance.ScreenManager.MusicTheory.OnInternetNotAvailable();
                if (BasicObjects.Instance.ScreenManager.Discover != null) BasicObjects.Instance.ScreenManager.Discover.OnInternetNotAvailable();
                if (BasicObjects.Instance.ScreenManager.Profile != null) BasicObjects.Instance.ScreenManager.Profile.SendMessage("OnInternetNotAvailable", SendMessageOptions.DontRequireReceiver);
            }

            StudioInitializerBehaviour studioInitializer = FindObjectOfType<StudioInitializerBehaviour>();
            if (studioInitializer != null) studioInitializer.OnInternetNotAvailable();

            ViewFolderPanelBehaviour viewFolderBehaviour = FindObjectOfType<ViewFolderPanelBehaviour>();
            if (viewFolderBehaviour != null) {
                // Only a view-folder panel whose own GameObject is active is told.
                if(viewFolderBehaviour.gameObject.activeSelf) viewFolderBehaviour.OnInternetNotAvailable();
            }
        }
    }

    private IEnumerator CheckInternetCoroutine() {
        yield return new WaitForSeconds(1.0f);
        while (true) {
            bool prevState = IsInternetAvailable;

            Ping ping = new Ping("8.8.8.8");
            float elapsedPingTime = 0.0f;
            // Waits frame by frame, adding deltaTime, until the ping finishes, MaxPing passes, or
            // reachability reports no network. In that last case the loop ends at once with the
            // ping unfinished, and the HTTP fallback runs.
            while (!ping.isDone && CheckNetwork() && elapsedPingTime < MaxPing) {
                elapsedPingTime += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            // Only completion is checked; any finished ping counts as online, and its result time
            // is not read.
            if(!ping.isDone)
            {
                // It's considered loss of internet only if we try twice
                IsInternetAvailable = false;

                yield return null;

                float ping2StartTime = Time.time;

                UnityWebRequest wwwr2 = UnityWebRequest.Get("http://google.com");
                wwwr2.SendWebRequest();

                yield return null;

                while (!wwwr2.isDone && (Time.time - ping2StartTime) < MaxPing)
                {
                    yield return null;
                }

                if (wwwr2 == null || !wwwr2.isDone || wwwr2.isNetworkError || wwwr2.isHttpError) {
                    IsInternetAvailable = false;
                } else {
                    IsInternetAvailable = true;
                }
            }
            else // We are online
            {
                IsInternetAvailable = true;

                int offlineScoreOpens = PlayerPrefs.GetInt("OfflineScoreOpensCounter", 0);
                if (offlineScoreOpens > 0)
                {
                    // The counter is reset and saved before the event is sent, so each count is
                    // reported once.
                    PlayerPrefs.SetInt("OfflineScoreOpensCounter", 0);
                    PlayerPrefs.Save();

                    MixPanelManagerBehaviour.Instance.TrackEvent(MixPanelEvents.OfflineScoreOpenings, new System.Collections.Generic.Dictionary<string, string>()
                    {
                        {"Count", offlineScoreOpens.ToString()}
                    });
                }
            }
            
            // A cycle that goes true, then false during the fallback, then true again ends equal
            // to prevState, so nothing is broadcast.
            if (prevState != IsInternetAvailable) {
                BroadcastInternetMessage();
            }
            // Releases the ping every cycle, whichever path was taken.
            ping.DestroyPing();

            // Offline cycles check twice as often: on PC the wait is 8.4 s online and 4.2 s
            // offline, on top of the probe time.
            if (IsInternetAvailable)
            {
                yield return new WaitForSeconds(MaxPing);
            }
            else
            {
                yield return new WaitForSeconds(MaxPing/2.0f);
            }
        }
    }

    /// <summary>
    /// Logs and returns false only for NotReachable; a carrier or local-network connection counts
    /// as true.
    /// </summary>
    public bool CheckNetwork() {
        if (Application.internetReachability == NetworkReachability.NotReachable) {
            Debug.Log("NetworkReachability.NotReachable");
        }
        return Application.internetReachability != NetworkReachability.NotReachable; 
    }
}
