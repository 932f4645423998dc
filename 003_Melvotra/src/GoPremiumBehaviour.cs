/*
 * Shows the premium subscription offer with monthly and yearly prices for the current user type.
 * OnOpened shows a local preloader and starts CheckForDiscountCoroutine. That coroutine waits for
 * the subscription status check and for the store to reach Ready, then FillData fills texts and
 * prices and the preloader is hidden. Update keeps requesting renders while the preloader is
 * visible. FillData also stores the user type in CurrentPopupType, which BuySubscription reads to
 * pick the price variant, so a purchase before FillData runs sees the field's default value.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Melvotra;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;

public class GoPremiumBehaviour : MonoBehaviour
{
    public GameObject LocalPreloader;
    public Text Text1;
    public Text Text2;
    public Text Checkmark1;
    public Text Checkmark2;
    public Text Checkmark3;
    public Text Checkmark4;
    public Text Checkmark5;
    public Text SmallPriceTextM;
    public Text BigPriceTextM;
    public RectTransform BigPriceHolderM;
    public RawImage CrossM;
    public Text SmallPriceTextY;
    public Text BigPriceTextY;
    public RectTransform BigPriceHolderY;
    public RawImage CrossY;
    public Text YouSaveText;
    public Text PercentDiscountText;
    public GameObject SmallFreeTrialTextBlocker;
    public Text FooterText;
    public GameObject BackButton;

    /// <summary>
    /// When true, this is the in-cabinet variant: the back button is left alone, subscription
    /// details skip the Scores panel, and analytics report "In cabinet" instead of "In shop".
    /// </summary>
    public bool CabinetPopup;

    /// <summary>
    /// Written only by FillData and read only by BuySubscription.
    /// </summary>
    private AccessManager.UserTypes CurrentPopupType;

    private Color GreyText = new Color(0.4196079f, 0.4196079f, 0.4196079f);
    private Color PinkText = new Color(0.8745098f, 0.01176471f, 0.4352941f);

    /// <summary>
    /// Y anchored positions for the big price holders. The Discounted values are used when a
    /// crossed-out regular price sits beside a discounted one, and the Phone values when
    /// SETTINGS.PhoneMode is on.
    /// </summary>
    private float BigPriceAnchoredYPosFull = 347f;
    private float BigPriceAnchoredYPosDiscounted = 305f;
    private float BigPriceAnchoredYPosFullPhone = 5f;
    private float BigPriceAnchoredYPosDiscountedPhone = -14.68f;

    public Text YerlyGoPremiumButtonText;
    /// <summary>
    /// Static, so the account type string of the last filled popup stays readable after this
    /// instance is closed or destroyed.
    /// </summary>
    public static string LastGoPremiumPopupType;

    /// <summary>
    /// When false, FillData shows SmallFreeTrialTextBlocker and the no-trial yearly products are
    /// priced. When true, the trial yearly products are used, and trial texts replace the savings
    /// line and the fifth checkmark.
    /// </summary>
    private bool IsTrialAvailable = false;

    void Start()
    {

    }

    public void OnOpened()
    {
        // The preloader stays up until CheckForDiscountCoroutine has filled the data.
        LocalPreloader.SetActive(true);
        StartCoroutine(CheckForDiscountCoroutine());
        // Outside the cabinet the back button is hidden. Inside it, its state is left unchanged.
        if (!CabinetPopup && BackButton.activeSelf)
            BackButton.SetActive(false);
    }

    public void OnClosed()
    {

    }

    public void OnCloseButtonClick()
    {
        BasicObjects.Instance.ScreenManager.CloseAnimator(GetComponent<Animator>());
    }

    public void OnBackButtonClick()
    {
        // Closes this popup first, then opens My Account on the first MyCabinetMenuBehaviour found
        // in the scene.
        OnCloseButtonClick();
        FindObjectOfType<MyCabinetMenuBehaviour>().OnMyAccountButtonClick();
    }

    public void OnPrivacyButtonClick()
    {
        BasicObjects.Instance.BackgroundCoroutines.RedirectToWeb("https://ws.melvotra.example/ApplePrivacy/", false);
    }

    public void OnTermsButtonClick()
    {
        BasicObjects.Instance.BackgroundCoroutines.RedirectToWeb("https://ws.melvotra.example/AppleTerms/", false);
    }

    public void OpenSubscriptionDetailsPopUp()
    {
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.SubscriptionDetailsOpened, null);
        // In the shop variant the Scores panel is opened before the details popup.
        if (!CabinetPopup)
            BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Scores, true, false);
        BasicObjects.Instance.ScreenManager.OpenPopup(BasicObjects.Instance.ScreenManager.SubscriptionDetailsPopup);
    }

    IEnumerator CheckForDiscountCoroutine()
    {
        // Waits for the subscription status check to finish before testing the store state.
        yield return StartCoroutine(PersistentSingletonPrefab<IAPManager>.Instance.CheckSubscriptionStatusCoroutine(false));
        // The alert is shown once. The loop below then polls at the end of every frame, with no
        // timeout, until the store reports Ready, and the preloader stays up the whole time.
        if (PersistentSingletonPrefab<IAPManager>.Instance.StoreInitState < STORE_INITIALIZATION_STATE.Ready)
            NativeWrapper.ShowAlert(VOCABULARY.PleaseWait.Get(), VOCABULARY.StoreNotInitialized.Get());
        while (PersistentSingletonPrefab<IAPManager>.Instance.StoreInitState < STORE_INITIALIZATION_STATE.Ready)
        {
            yield return new WaitForEndOfFrame();
        }
        FillData(AccessManager.Instance.UserType);
        LocalPreloader.SetActive(false);
        // Uses the panel's purchase source, or a new PurchaseSource when none is set, and appends
        // the user type and popup type under "Source".
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.GoPremiumOpened,
                                                                                (GoPremiumPanelBehaviour.Source ?? new PurchaseSource()).AppendParameters(new Dictionary<string, string>()
        {
            {"User type", AccessManager.GetAccountTypeString((int)AccessManager.Instance.UserType)},
            {"Popup type", CabinetPopup ? "In cabinet" : "In shop" }
        }, "Source"));
    }

    public void BuySubscription(bool monthly)
    {
        // Users who already pay are sent to My Account instead of being offered a purchase.
        if (AccessManager.Instance.Subscription.IsPaidSubscription)
        {
            BasicObjects.Instance.ScreenManager.CloseAnimator(GetComponent<Animator>());
            FindObjectOfType<MyCabinetMenuBehaviour>().OnMyAccountButtonClick();
        }
        else
        {
            // Mac and PC builds get an alert and no purchase call.
            if (MyPlatform.MAC || MyPlatform.PC)
            {
                NativeWrapper.ShowAlert("Purchasing not supported", "Please visit melvotra.example in order to make purchases.");
            }
            else
            {
                // Unknown and non-verified teacher accounts buy at the regular price; every
                // other type passes true to the purchase call.
                if (CurrentPopupType == AccessManager.UserTypes.Unknown || CurrentPopupType == AccessManager.UserTypes.TeacherNonVerified)
                    PersistentSingletonPrefab<IAPManager>.Instance.BuySubscription(monthly, false, IsTrialAvailable, GoPremiumPanelBehaviour.Source);
                else
                    PersistentSingletonPrefab<IAPManager>.Instance.BuySubscription(monthly, true, IsTrialAvailable, GoPremiumPanelBehaviour.Source);
            }
        }
    }

    void FillData(AccessManager.UserTypes userType)
    {
        CurrentPopupType = userType;

        LastGoPremiumPopupType = AccessManager.GetAccountTypeString((int)userType);

        // Without a trial, the yearly button gets the plain Go Premium text. With one, calling
        // Awake on its TranslateBehaviour re-applies that component's own translation.
        if (!IsTrialAvailable)
        {
            SmallFreeTrialTextBlocker.SetActive(true);
            YerlyGoPremiumButtonText.text = VOCABULARY.GoPremium.Get() + "!";
        }
        else
        {
            SmallFreeTrialTextBlocker.SetActive(false);
            YerlyGoPremiumButtonText.GetComponent<TranslateBehaviour>().Awake();
        }

        // Edits the footer's current text: Android shows Google, iOS keeps iTunes, and other
        // platforms drop the word. Because the text is changed in place, later openings find no
        // "iTunes" and leave it as it is.
        if (MyPlatform.ANDROID)
        {
            FooterText.text = FooterText.text.Replace("iTunes", "Google");
        }
        else if (!MyPlatform.IOS)
        {
            FooterText.text = FooterText.text.Replace("iTunes", "");
        }

        // Formatted price strings for display. The yearly pair switches between trial and no-trial
        // products according to IsTrialAvailable.
        var price = PersistentSingletonPrefab<IAPManager>.Instance.GetMelvotraPriceString(PersistentSingletonPrefab<IAPManager>.Instance.MonthlySubName);
        var discPrice = PersistentSingletonPrefab<IAPManager>.Instance.GetMelvotraPriceString(PersistentSingletonPrefab<IAPManager>.Instance.MonthlyDiscSubName);
        var price1 = PersistentSingletonPrefab<IAPManager>.Instance.GetMelvotraPriceString(IsTrialAvailable ? PersistentSingletonPrefab<IAPManager>.Instance.YearlySubName : PersistentSingletonPrefab<IAPManager>.Instance.YearlyNoTrialSubName);
        var price1Disc = PersistentSingletonPrefab<IAPManager>.Instance.GetMelvotraPriceString(IsTrialAvailable ? PersistentSingletonPrefab<IAPManager>.Instance.YearlyDiscSubName : PersistentSingletonPrefab<IAPManager>.Instance.YearlyDiscNoTrialSubName);

        // The same products as decimals, used only for the savings and percentage arithmetic
        // below.
        decimal initPrice = PersistentSingletonPrefab<IAPManager>.Instance.GetLocalisedPriceDecimal(PersistentSingletonPrefab<IAPManager>.Instance.MonthlySubName);
        decimal initDiscPrice = PersistentSingletonPrefab<IAPManager>.Instance.GetLocalisedPriceDecimal(PersistentSingletonPrefab<IAPManager>.Instance.MonthlyDiscSubName);
        decimal initAnnualPrice = PersistentSingletonPrefab<IAPManager>.Instance.GetLocalisedPriceDecimal(IsTrialAvailable ? PersistentSingletonPrefab<IAPManager>.Instance.YearlySubName : PersistentSingletonPrefab<IAPManager>.Instance.YearlyNoTrialSubName);
        decimal initAnnualDiscPrice = PersistentSingletonPrefab<IAPManager>.Instance.GetLocalisedPriceDecimal(IsTrialAvailable ? PersistentSingletonPrefab<IAPManager>.Instance.YearlyDiscSubName : PersistentSingletonPrefab<IAPManager>.Instance.YearlyDiscNoTrialSubName);

        // In both price layouts, the currency in the savings line comes from the yearly discounted
        // product.
        var currency = PersistentSingletonPrefab<IAPManager>.Instance.GetCurrency(PersistentSingletonPrefab<IAPManager>.Instance.YearlyDiscSubName);
        // Student and TeacherVerified quote the discounted monthly price in the second checkmark.
        // TeacherNonVerified and every type handled by default quote the regular monthly price.
        switch (userType)
        {
            case AccessManager.UserTypes.Student:
                Text1.text = VOCABULARY.GPText1S.Get();
                Text2.text = VOCABULARY.GPText2S.Get();
                Checkmark1.text = VOCABULARY.GPCheckmark1.Get();
                Checkmark2.text = VOCABULARY.GPCheckmark2S_1.Get() + discPrice + VOCABULARY.GPCheckmark2S_2.Get();
                Checkmark3.text = VOCABULARY.GPCheckmark3S.Get();
                Checkmark4.text = VOCABULARY.GPCheckmark4.Get();
                Checkmark5.text = VOCABULARY.GPCheckmark5S.Get();
                break;
            case AccessManager.UserTypes.TeacherNonVerified:
                Text1.text = VOCABULARY.GPText1T.Get();
                Text2.text = VOCABULARY.GPText2T.Get();
                Checkmark1.text = VOCABULARY.GPCheckmark1.Get();
                Checkmark2.text = VOCABULARY.GPCheckmark2R_1.Get() + price + VOCABULARY.GPCheckmark2R_2.Get();
                Checkmark3.text = VOCABULARY.GPCheckmark3T.Get();
                Checkmark4.text = VOCABULARY.GPCheckmark4.Get();
                Checkmark5.text = VOCABULARY.GPCheckmark5T.Get();
                break;
            case AccessManager.UserTypes.TeacherVerified:
                Text1.text = VOCABULARY.GPText1V.Get();
                Text2.text = VOCABULARY.GPText2V.Get();
                Checkmark1.text = VOCABULARY.GPCheckmark1.Get();
                Checkmark2.text = VOCABULARY.GPCheckmark2V_1.Get() + discPrice + VOCABULARY.GPCheckmark2V_2.Get();
                Checkmark3.text = VOCABULARY.GPCheckmark3V.Get();
                Checkmark4.text = VOCABULARY.GPCheckmark4.Get();
                Checkmark5.text = VOCABULARY.GPCheckmark5V.Get();
                break;
            default:
                Text1.text = VOCABULARY.GPText1R.Get();
                Text2.text = VOCABULARY.GPText2R.Get();
                Checkmark1.text = VOCABULARY.GPCheckmark1.Get();
                Checkmark2.text = VOCABULARY.GPCheckmark2R_1.Get() + price + VOCABULARY.GPCheckmark2R_2.Get();
                Checkmark3.text = VOCABULARY.GPCheckmark3R.Get();
                Checkmark4.text = VOCABULARY.GPCheckmark4.Get();
                Checkmark5.text = VOCABULARY.GPCheckmark5R.Get();
                break;
        }

        // With a trial, the fifth checkmark text chosen above is overwritten.
        if (IsTrialAvailable)
        {
            Checkmark5.text = VOCABULARY.FreeTrialAdditionalText.Get();
        }

        // Discount layout: the discounted price shows small and pink, the regular price big and
        // grey with a cross, and both holders move to the Discounted Y positions.
        if (userType == AccessManager.UserTypes.Student || userType == AccessManager.UserTypes.TeacherVerified)
        {
            SmallPriceTextM.gameObject.SetActive(true);
            BigPriceTextM.gameObject.SetActive(true);
            CrossM.gameObject.SetActive(true);
            SmallPriceTextM.text = discPrice;
            BigPriceTextM.text = price;
            SmallPriceTextM.color = PinkText;
            BigPriceTextM.color = GreyText;

            SmallPriceTextY.gameObject.SetActive(true);
            BigPriceTextY.gameObject.SetActive(true);
            CrossY.gameObject.SetActive(true);
            SmallPriceTextY.text = price1Disc;
            BigPriceTextY.text = price1;
            SmallPriceTextY.color = PinkText;
            BigPriceTextY.color = GreyText;
            // Compares twelve discounted months with one discounted year, floored to whole units.
            // Example: monthly 4.99 and yearly 39.99 give 59.88 - 39.99 = 19.89, shown as 19. The
            // percent is then floor(19.89 * 100 / 59.88) = floor(33.2) = 33.
            float savings = (float)initDiscPrice * 12f - (float)initAnnualDiscPrice;
            int savingsVal = Mathf.FloorToInt(savings);
            YouSaveText.text = VOCABULARY.YouSave1.Get() + " " +currency + " " + savingsVal.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + VOCABULARY.YouSave2.Get();
            // With a trial, the savings sentence is replaced by one quoting the discounted yearly
            // price.
            if (IsTrialAvailable)
            {
                YouSaveText.text = VOCABULARY.SaveMoney1.Get() + price1Disc + VOCABULARY.SaveMoney2.Get();
            }
            PercentDiscountText.text = VOCABULARY.SavingPercent0.Get() + Mathf.FloorToInt(savings * 100f / ((float)initDiscPrice * 12f)) + VOCABULARY.SavingPercent1.Get();

            if (!SETTINGS.PhoneMode)
            {
                BigPriceHolderM.anchoredPosition = new Vector2(BigPriceHolderM.anchoredPosition.x, BigPriceAnchoredYPosDiscounted);
                BigPriceHolderY.anchoredPosition = new Vector2(BigPriceHolderY.anchoredPosition.x, BigPriceAnchoredYPosDiscounted);
            }
            else
            {
                BigPriceHolderM.anchoredPosition = new Vector2(BigPriceHolderM.anchoredPosition.x, BigPriceAnchoredYPosDiscountedPhone);
                BigPriceHolderY.anchoredPosition = new Vector2(BigPriceHolderY.anchoredPosition.x, BigPriceAnchoredYPosDiscountedPhone);
            }
        }
        else
        {
            // Regular layout: only the big price shows, in pink with no cross. Savings compare
            // twelve regular months with the regular yearly price, using the same arithmetic as
            // above.
            SmallPriceTextM.gameObject.SetActive(false);
            BigPriceTextM.gameObject.SetActive(true);
            CrossM.gameObject.SetActive(false);
            BigPriceTextM.text = price;
            BigPriceTextM.color = PinkText;

            SmallPriceTextY.gameObject.SetActive(false);
            BigPriceTextY.gameObject.SetActive(true);
            CrossY.gameObject.SetActive(false);
            BigPriceTextY.text = price1;
            BigPriceTextY.color = PinkText;
            float savings = (float)initPrice * 12f - (float)initAnnualPrice;
            int savingsVal = Mathf.FloorToInt(savings);
            YouSaveText.text = VOCABULARY.YouSave1.Get() + " " +currency + " " + savingsVal.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + VOCABULARY.YouSave2.Get();
            if (IsTrialAvailable)
            {
                YouSaveText.text = VOCABULARY.SaveMoney1.Get() + price1 + VOCABULARY.SaveMoney2.Get();
            }
            PercentDiscountText.text = VOCABULARY.SavingPercent0.Get() + Mathf.FloorToInt(savings * 100f / ((float)initPrice * 12f)) + VOCABULARY.SavingPercent1.Get();
            

            // Regular layout uses the Full Y positions for both holders.
            if (!SETTINGS.PhoneMode)
            {
                BigPriceHolderM.anchoredPosition = new Vector2(BigPriceHolderM.anchoredPosition.x, BigPriceAnchoredYPosFull);
                BigPriceHolderY.anchoredPosition = new Vector2(BigPriceHolderY.anchoredPosition.x, BigPriceAnchoredYPosFull);
            }
            else
            {
                BigPriceHolderM.anchoredPosition = new Vector2(BigPriceHolderM.anchoredPosition.x, BigPriceAnchoredYPosFullPhone);
                BigPriceHolderY.anchoredPosition = new Vector2(BigPriceHolderY.anchoredPosition.x, BigPriceAnchoredYPosFullPhone);
            }
        }
    }

    public void Update()
    {
        // Asks the frame rate manager to render on every frame the preloader is visible.
        if (LocalPreloader.activeSelf)
            BasicObjects.Instance.FrameRateManager.RequestRender(.55f);
    }

    }
