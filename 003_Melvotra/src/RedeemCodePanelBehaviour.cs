/*
 * Panel that takes a promo code and posts it, with the user email, platform, language and a test
 * flag, as the "iActivatePromoCode" action. While the request runs, State is Preloader, which
 * hides the input, shows the delayed preloader and makes Close do nothing; State returns to Code
 * once the request ends. The reply's data may hold an action, a popup, or both. Actions close the
 * panel, import scores, redirect to a URL or screen, or refresh subscription status. Popups open
 * the shared universal popup with up to two buttons, each running its own action. Unknown replies
 * show a default error offering contact support.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class RedeemCodePanelBehaviour : PanelBase
{
    public enum RedeemState
    {
        None,
        Code,
        Preloader,
    }

    /// <summary>
    /// When verbose, the serialized form and the reply text are logged.
    /// </summary>
    private static DebugConfig debug = new DebugConfig(DebugConfig.VerboseMode.Enabled);

    [SerializeField]
    private RedeemState _state;
    /// <summary>
    /// Each assignment re-applies container visibility even for an unchanged value, and entering
    /// Preloader restarts the preloader with a short delay.
    /// </summary>
    public RedeemState State
    {
        get => _state;
        set
        {
            _state = value;
            Preloader.gameObject.SetActive(value == RedeemState.Preloader);
            if (value == RedeemState.Preloader)
            {
                Preloader.StartWithDelay(PreloaderDelayType.ShortDelay);
            }
            CodeContainer.SetActive(value == RedeemState.Code);
        }
    }

    [Header("Code")]
    public GameObject CodeContainer;
    public InputField CodeInput;
    
    [Header("Preloader")]
    public PreloaderWithDelayBehaviour Preloader;

    
    private void Awake()
    {
        // Re-applies the serialized state so the containers match it before the panel is used.
        OnValidate();
        CodeInput.onSubmit.AddListener(OnInputPseudoSubmit);
    }

    private void OnDestroy()
    {
        CodeInput.onSubmit.RemoveListener(OnInputPseudoSubmit);
    }

    /// <summary>
    /// Submits only when the input's editing was not cancelled.
    /// </summary>
    private void OnInputPseudoSubmit(string text)
    {
        if (!CodeInput.wasCanceled)
        {
            OnSubmit();
        }
    }

    /// <summary>
    /// Each opening resets the panel to Code with empty input.
    /// </summary>
    public override void OnOpened()
    {
        base.OnOpened();

        State = RedeemState.Code;
        CodeInput.text = "";
    }

    public void OnSubmit()
    {
        // Blank or whitespace input sends nothing and leaves the state unchanged.
        if (string.IsNullOrWhiteSpace(CodeInput.text))
        {
            return;
        }

        // State is set before the request starts, so Close is blocked for its whole duration.
        State = RedeemState.Preloader;

        StartCoroutine(SubmitCode(CodeInput.text));
    }

    private IEnumerator SubmitCode(string code)
    {
        MelvotraWWWForm tform = new MelvotraWWWForm("iActivatePromoCode");
        tform.AddField("code", code);
        tform.AddField("email", BasicObjects.Instance.SettingsManager.GetUserEmail());
        tform.AddField("platform", MyPlatform.GetCurrentPlatformString());
        tform.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
        tform.AddField("testFlight", MixPanelManagerBehaviour.MixpanelTokenType == MIXPANEL_TOKEN.Test);

        if (debug.IsVerbose)
        {
            Debug.Log(tform.ActionName + ": " + tform.Serialize());
        }

        MelvotraRequest tr = new MelvotraRequest(this, tform.Form, "", tform.ActionName);
        yield return tr.coroutine;
        // State goes back to Code before the reply is handled; otherwise Close calls made by
        // actions and popups would return without closing.
        State = RedeemState.Code;

        // A null result means the request or reply failed. After a successful transport the reason
        // is in resultDebug, otherwise it is in tr.Error.
        JSONObject json =
            ProductDownloaderBehaviour.GetJSONObjectIfNoErrors(tr, out string resultDebug, debug.IsVerbose, false);
        if (json == null)
        {
            if (tr.Result == UnityWebRequest.Result.Success)
            {
                Debug.LogError(tform.ActionName + ": " + resultDebug);
            }
            else
            {
                Debug.LogError(tform.ActionName + ": " + tr.Error);
            }
            tr.Dispose();
        }
        else
        {
            tr.Dispose();
            if (debug.IsVerbose)
            {
                Debug.Log(tform.ActionName + ": " + resultDebug);
            }
            JSONObject data = json.GetChildByKey("data");
            if (data != null)
            {
                JSONObject action = data.GetChildByKey("action");
                if (action != null)
                {
                    // The action runs before the popup, so an action may close the panel and the
                    // popup still opens afterwards.
                    ProcessAction(action);
                }
                
                JSONObject popup = data.GetChildByKey("popup");
                if (popup != null)
                {
                    ProcessPopup(popup);
                }

                // The default error appears only when both keys are missing; a reply without
                // "data" is just logged.
                if (action == null && popup == null)
                {
                    ShowDefaultError();
                    Debug.LogError("Submit promo code: No action, no popup");
                }
            }
            else
            {
                Debug.LogError(tform.ActionName + ": " + tr.Error);
            }
        }
    }

    /// <summary>
    /// A success popup closes this panel first and fills a blank title or text with defaults. A
    /// failure popup falls back to the default error only when both title and text are blank; with
    /// one blank it shows as is.
    /// </summary>
    private void ProcessPopup(JSONObject popup)
    {
        bool isSuccess = popup.GetStringByKey("type") == "success";
        if (isSuccess)
        {
            Close();
        }
        
        string title = popup.GetStringByKey("title");
        string text = popup.GetStringByKey("text");
        JSONObject buttons = popup.GetChildByKey("buttons");
        if (isSuccess)
        {
            if (string.IsNullOrWhiteSpace(title))
            {
                title = VOCABULARY.RedeemCodeDefaultSuccessTitle.Get();
            }
            if (string.IsNullOrWhiteSpace(text))
            {
                text = VOCABULARY.RedeemCodeDefaultSuccessMessage.Get();
            }
        }
        else
        {
            if (string.IsNullOrWhiteSpace(title) && string.IsNullOrWhiteSpace(text))
            {
                ShowDefaultError();
                return;
            }
        }

        List<UniversalPopupBehaviour.ButtonData> buttonsData = new List<UniversalPopupBehaviour.ButtonData>();
        if (buttons != null && buttons.list != null)
        {
            foreach (var buttonJson in buttons.list)
            {
                string caption = buttonJson.GetStringByKey("text");
                bool isHighlighted = buttonJson.GetBoolByKey("is_highlighted");
                // Each button captures its own action. A null action makes ProcessAction return at
                // once, so that button only closes the popup.
                JSONObject action = buttonJson.GetChildByKey("action");
                buttonsData.Add(new UniversalPopupBehaviour.ButtonData
                {
                    caption = caption,
                    isHighlighted = isHighlighted,
                    callback = () => ProcessAction(action),
                    isClosingPopup = true,
                });
            }
        }
        
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.UniversalPopup);
        // Only the first two buttons are used, and any more are ignored.
        if (buttonsData.Count > 1)
        {
            BasicObjects.Instance.ScreenManager.UniversalPopup.SetData(
                title,
                text,
                buttonsData[0],
                buttonsData[1]);
        }
        else if (buttonsData.Count > 0)
        {
            BasicObjects.Instance.ScreenManager.UniversalPopup.SetData(
                title,
                text,
                buttonsData[0],
                null);
        }
        else
        {
            BasicObjects.Instance.ScreenManager.UniversalPopup.SetData(
                title,
                text,
                null,
                null);
        }
    }

    public void ProcessAction(JSONObject action)
    {
        // Null, a JSON null, or the string "null" do nothing.
        if (action == null || action.IsNull || action.GetString() == "null")
        {
            return;
        }
        string actionType = action.GetStringByKey("type");
        switch (actionType)
        {
            case "close":
                Close();
                break;
            
            case "import_scores":
            { 
                // Data must be an array of ints; for example [12, 40] imports scores 12 and 40,
                // then the panel closes.
                int[] ids = action.GetChildByKey("data")
                    .list
                    .Select(x => x.GetInt())
                    .ToArray();
                ImportScores(ids);
                Close();
                break;
            }

            case "redirect":
            {
                JSONObject data = action.GetChildByKey("data");
                // The target is the name of data's first key, and its value is read under that
                // same key; for example {"url": ...} opens that URL.
                string target = data.GetStringKeyByIndex(0);
                if (target == "url")
                {
                    Close();
                    GoToWeb(data.GetStringByKey("url"));
                }
                else if (target == "screen")
                {
                    // NavigateTo closes the panel itself.
                    NavigateTo(data.GetStringByKey("screen"));
                }
                else
                {
                    Debug.LogError("Redeem Code: Can't redirect to " + data);
                }
                break;
            }
            
            case "update_subscription_status":
            {
                // Unlike the other actions, this one leaves the panel open.
                UpdateSubState();
                break;
            }

            default:
            {
                ShowDefaultError();
                Debug.LogError("Redeem Code: Unknown action type: " + action);
                break;
            }
        }
    }

    /// <summary>
    /// The contact-support button closes this panel and opens the contact panel, while OK only
    /// closes the popup.
    /// </summary>
    private void ShowDefaultError()
    {
        BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.UniversalPopup);
        BasicObjects.Instance.ScreenManager.UniversalPopup.SetData(
            VOCABULARY.RedeemCodeDefaultErrorTitle.Get(),
            VOCABULARY.RedeemCodeDefaultErrorMessage.Get(),
            new UniversalPopupBehaviour.ButtonData
            {
                caption = VOCABULARY.ContactSupport.Get(),
                isHighlighted = true,
                isClosingPopup = true,
                callback = () =>
                {
                    Close();
                    BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.ContactUsPanel);
                }
            },
            new UniversalPopupBehaviour.ButtonData
            {
                caption = VOCABULARY.OK.Get(),
            });
    }

    private void NavigateTo(string target)
    {
        // Closing happens before the switch, so an unknown target still closes the panel and is
        // only logged.
        Close();
        switch (target)
        {
            case "my_scores":
                BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Scores, true, false);
                break;
            case "discover":
                BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Discover, true, false);
                break;
            case "music_theory":
                BasicObjects.Instance.SettingsManager.SetShopInstrument(291, UILocation.Profile);
                BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.MusicTheory, true, false);
                break;
            case "search":
                BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Search, true, false);
                break;
            case "contact_us":
                BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.ContactUsPanel);
                break;
            case "subscription_settings":
                NativeWrapper.OpenManageSubscriptions();
                break;
            default:
                Debug.LogError("Redeem Code: Can't redirect to screen \"" + target + "\"");
                break;
        }
    }

    private void ImportScores(int[] scoreIds)
    {
        SongImporterBehaviour.Instance.ImportToCabinet(scoreIds.ToList(), new List<int>(), null, null);
    }

    private void GoToWeb(string url)
    {
        BasicObjects.Instance.BackgroundCoroutines.RedirectToWeb(url);
    }

    private void UpdateSubState()
    {
        BasicObjects.Instance.BackgroundCoroutines.UpdateUserSubscriptionAndPurchases();
    }

    private void OnValidate()
    {
        // Runs from Awake and in the editor when inspector values change, keeping the containers
        // in step with the serialized state.
        State = _state;
    }

    public void Close()
    {
        // Ignored while a request is running.
        if (State == RedeemState.Preloader)
        {
            return;
        }
        BasicObjects.Instance.ScreenManager.ClosePanel(this);
    }
}
