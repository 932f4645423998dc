/*
 * Drives a pop-up with a single action button that serves two cases chosen by SetData: buying four
 * extra printings, or getting past a free trial that blocks printing. SetData stores the flag, the
 * platform string and the redirect URL and fills the texts, and OnButtonClick later branches on
 * those same stored values, so SetData must run before the button is pressed. For the "stripe"
 * platform the button starts a coroutine that shows a full-screen preloader and posts the
 * encrypted user email and platform to the server. It then either confirms that printing is
 * possible or opens a default pop-up pointing to the stored redirect URL.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Melvotra.Framework;

public class StudioNotesButtonPopUpBehaviour : MonoBehaviour
{
    /// <summary>
    /// Chooses between the extra-printings purchase path and the free-trial paths; it is true
    /// unless SetData sets it otherwise.
    /// </summary>
    public bool IsExtraPrintings = true;

    public StudioInitializerBehaviour StudioInitializer;
    public StudioPlayerBehaviour StudioPlayer;
    public PrintingManagerBehaviour PrintingManager;

    public Text Title;
    public Text MainText;
    public Text BigPinkText;
    public Text SmallBlackText;
    public Text ButtonCaptionText;

    /// <summary>
    /// Set only by SetData on the free-trial path; both methods compare it against exact lower-case
    /// values, and any other value, including the empty default, falls to the
    /// subscription-management branch when the button is clicked.
    /// </summary>
    protected string FreeTrialPlatform = "";
    /// <summary>
    /// Target URL handed to the default pop-up when the server does not confirm the skip.
    /// </summary>
    protected string SkipFreeTrialRedirectURL = "";

    public void OnButtonClick()
    {
        if (IsExtraPrintings)
        {
            PrintingManager.OnBuy4ExtraPrintingsClick();
        }
        else
        {
            if (FreeTrialPlatform == "paypal" || FreeTrialPlatform == "google")
            {
                // Marks the contact page as the redirect target on the shop state before the
                // return-to-shop coroutine starts.
                PersistentSingletonPrefab<ShopStateBehaviour>.Instance.RedirectPage = ShopStateBehaviour.ShopPage.ContactUs;
                StartCoroutine(StudioInitializer.OnReturnToShopButtonClickCoroutine(true));
            }
            else if (FreeTrialPlatform == "stripe")
            {
                StartCoroutine(SkipStripeFreeTrialCoroutine());
            }
            else
            {
                // Any platform other than "paypal", "google" or "stripe", including an empty
                // value, opens the device's subscription management and closes this pop-up at
                // once.
                NativeWrapper.OpenManageSubscriptions();
                BasicObjects.Instance.PopupInitializer.ClosePopup(GetComponent<Canvas>());

            }
        }
    }

    protected System.Collections.IEnumerator SkipStripeFreeTrialCoroutine()
    {
        // The preloader is opened and one frame is allowed to pass before the request is built.
        BasicObjects.Instance.PopupInitializer.OpenPopup(StudioPlayer.FullScreenPreloaderCanvas);
        yield return null;
        string email = PlayerPrefs.GetString("UserEmail", "");
        string platformId = "stripe";

        // The email and the platform id are joined with a single space and encrypted together; an
        // empty string stands in for the email when none is stored.
        string data = SETTINGS.EncryptRJ128(email + " " + platformId);

        WWWForm form = new WWWForm();
        form.AddField("action", "iSkipWebFreeTrial");
        form.AddField("data", data);
        // The request is awaited through its coroutine, and its response text is parsed as JSON
        // before the request is disposed.
        MelvotraRequest tr = new MelvotraRequest(this, form, "", 50f, "iSkipStripeFreeTrial", true);
        yield return tr.coroutine;
        JSONObject answer = new JSONObject(DownloadManager.FixCharacterEncoding(tr.Response), -2, false, false);
        tr.Dispose();
        BasicObjects.Instance.PopupInitializer.ClosePopup(StudioPlayer.FullScreenPreloaderCanvas);
        yield return null;
        // Success needs the first element to be the number 1 and, if a second element exists, that
        // element to be true; for example, [1] or [1,true] show the thank-you alert, while
        // [1,false] or [0] open the redirect pop-up.
        if (answer.list[0].n == 1 && (answer.list.Count == 1 || answer.list[1].b))
        {
            NativeWrapper.ShowAlert(VOCABULARY.Thanks.Get(), VOCABULARY.YouCanPrintNow.Get());
        }
        else
        {
            BasicObjects.Instance.PopupInitializer.OpenPopup(BasicObjects.Instance.PopupInitializer.DefaultStudioPopup);
            BasicObjects.Instance.PopupInitializer.DefaultStudioPopup.GetComponent<DefaultStudioPopupBehaviour>().FillDataWithUrl(VOCABULARY.ActionRequired.Get(), VOCABULARY.ProceedToSite.Get(), "melvotra.com", SkipFreeTrialRedirectURL, false);

        }

        // Closes this pop-up whichever way the server answered.
        BasicObjects.Instance.PopupInitializer.ClosePopup(GetComponent<Canvas>());
    }



    /// <summary>
    /// The meaning of the two strings depends on the flag: for extra printings the first is shown
    /// in the large pink text and the second is ignored; otherwise they are the trial platform and
    /// the redirect URL.
    /// </summary>
    public virtual void SetData(bool isExtraPrintings, string stringParameter, string stringParameter2)
    {

        IsExtraPrintings = isExtraPrintings;
        if (IsExtraPrintings)
        {
            BigPinkText.text = stringParameter;

            // Calls Awake on each label's TranslateBehaviour directly instead of assigning text
            // here, unlike the free-trial branch, which writes these labels by hand.
            Title.GetComponent<TranslateBehaviour>().Awake();
            MainText.GetComponent<TranslateBehaviour>().Awake();
            SmallBlackText.GetComponent<TranslateBehaviour>().Awake();
            ButtonCaptionText.GetComponent<TranslateBehaviour>().Awake();
        }
        else
        {
            FreeTrialPlatform = stringParameter;
            SkipFreeTrialRedirectURL = stringParameter2;

            Title.text = VOCABULARY.PrintAccess.Get();
            BigPinkText.text = "";
            SmallBlackText.text = "";

            // The main text and the caption are set only for the four listed platforms; for any
            // other value they keep whatever they held before.
            if (FreeTrialPlatform == "paypal" || FreeTrialPlatform == "google")
            {
                MainText.text = VOCABULARY.SubscriptionInFreeTrialNoPrinting.Get() + "\n\n" + VOCABULARY.GoPrintContactSupport.Get();
                ButtonCaptionText.text = VOCABULARY.ContactUs.Get();
            }
            else if (FreeTrialPlatform == "stripe")
            {
                MainText.text = VOCABULARY.SubscriptionInFreeTrialNoPrinting.Get() + "\n\n" + VOCABULARY.SkipStripeFreeTrial.Get();
                ButtonCaptionText.text = VOCABULARY.SkipFreeTrial.Get();
            }
            else if (FreeTrialPlatform == "apple")
            {
                MainText.text = VOCABULARY.SubscriptionInFreeTrialNoPrinting.Get() + "\n\n" + VOCABULARY.SkipAppleFreeTrialText.Get();
                ButtonCaptionText.text = VOCABULARY.SkipFreeTrial.Get();
            }
        }

    }



}
