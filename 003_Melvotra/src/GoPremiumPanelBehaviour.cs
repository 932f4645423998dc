using System.Collections.Generic;
using System.Globalization;
using Melvotra.Framework;
using UnityEngine;

/// <summary>
/// Subscription offer panel: a free-trial page and a plan selector page, with the price strings
/// both pages show. Source is set by whoever opens the panel and travels with the purchase.
/// </summary>
public class GoPremiumPanelBehaviour : PanelBase
{
    public static PurchaseSource Source { get; set; }

    public GoPremiumTrialContainerBehaviour TrialContainer;
    public GoPremiumViewPlansContainerBehaviour ViewPlansContainer;

    public override void OnOpened()
    {
        base.OnOpened();

        // The trial page is shown only while this account can still start a trial.
        bool isTrialAvailable = AccessManager.Instance.Subscription.IsFreeTrialAvailable();
        TrialContainer.gameObject.SetActive(isTrialAvailable);
        ViewPlansContainer.gameObject.SetActive(!isTrialAvailable);

        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(isTrialAvailable ? MixPanelEvents.GoPremiumOpened : MixPanelEvents.GoPremiumNoTrial,
            (Source ?? new PurchaseSource()).AppendParameters(new Dictionary<string, string>
            {
                { "User type", AccessManager.GetAccountTypeString((int)AccessManager.Instance.UserType) }
            }, "Source"));
    }

    public void OnCloseClick()
    {
        BasicObjects.Instance.ScreenManager.ClosePanel(this);
    }

    public void OnViewPlansClick()
    {
        TrialContainer.gameObject.SetActive(false);
        ViewPlansContainer.gameObject.SetActive(true);
    }

    /// <summary>
    /// Back from the plans returns to the trial page, or closes the panel when there is none.
    /// </summary>
    public void OnViewPlansBackClick()
    {
        if (AccessManager.Instance.Subscription.IsFreeTrialAvailable())
        {
            ViewPlansContainer.gameObject.SetActive(false);
            TrialContainer.gameObject.SetActive(true);
        }
        else
        {
            OnCloseClick();
        }
    }

    private static bool IsDiscountedUser()
    {
        var userType = AccessManager.Instance.UserType;
        return userType == AccessManager.UserTypes.Student || userType == AccessManager.UserTypes.TeacherVerified;
    }

    /// <summary>
    /// Paid subscribers go to their profile instead of buying twice; desktop buys on the web.
    /// The yearly plan carries the trial while the account can still start one.
    /// </summary>
    public void OnBuySubscriptionClick(bool isYearly)
    {
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.GoPremiumCTA,
            (Source ?? new PurchaseSource()).AppendParameters(new Dictionary<string, string> { { "Plan", isYearly ? "Yearly" : "Monthly" } }, "Source"));

        if (AccessManager.Instance.Subscription.IsPaidSubscription)
        {
            OnCloseClick();
            BasicObjects.Instance.ScreenManager.OpenPanel(BasicObjects.Instance.ScreenManager.Profile, true, false);
            return;
        }

        if (MyPlatform.PC || MyPlatform.MAC || MyPlatform.EDITOR)
        {
            var url = $"https://sheetmusic.example/{VOCABULARY.GetCurrentWebLangCode()}/desktop/login/?token={PlayerPrefs.GetString("AuthToken", "")}&platform={MyPlatform.GetCurrentPlatformString().ToLower()}&redirectUrl=premium";
            BasicObjects.Instance.BackgroundCoroutines.RedirectToWeb(url);
            return;
        }

        PersistentSingletonPrefab<IAPManager>.Instance.PanelToCloseAfterPurchase = this;
        bool withTrial = isYearly && AccessManager.Instance.Subscription.IsFreeTrialAvailable();
        PersistentSingletonPrefab<IAPManager>.Instance.BuySubscription(!isYearly, IsDiscountedUser(), withTrial, Source);
    }

    private static string GetYearlyProductId(bool isDiscounted, bool withFreeTrial)
    {
        var iap = PersistentSingletonPrefab<IAPManager>.Instance;
        if (isDiscounted)
            return withFreeTrial ? iap.YearlyDiscSubName : iap.YearlyDiscNoTrialSubName;
        return withFreeTrial ? iap.YearlySubName : iap.YearlyNoTrialSubName;
    }

    /// <summary>
    /// The monthly plan has no trial product, so withFreeTrial does not change its price.
    /// </summary>
    public string GetMonthlySelectorSubtitle(bool isDiscounted, bool withFreeTrial)
    {
        var iap = PersistentSingletonPrefab<IAPManager>.Instance;
        return string.Format(VOCABULARY.PricePerMonth.Get(), iap.GetMelvotraPriceString(isDiscounted ? iap.MonthlyDiscSubName : iap.MonthlySubName));
    }

    /// <summary>
    /// The yearly price with its monthly equivalent.
    /// </summary>
    public string GetYearlySelectorSubtitle(bool isDiscounted, bool withFreeTrial)
    {
        var iap = PersistentSingletonPrefab<IAPManager>.Instance;
        string productId = GetYearlyProductId(isDiscounted, withFreeTrial);
        string yearlyPrice = iap.GetMelvotraPriceString(productId);
        string oneMonth = GetOneMonthString(yearlyPrice, iap.GetLocalisedPriceDecimal(productId), iap.GetCurrency(productId));
        return string.Format(VOCABULARY.PricePerYearNoTrial.Get(), yearlyPrice, oneMonth);
    }

    /// <summary>
    /// Saving of the yearly plan over twelve months, in whole percent: monthly 9.99 and yearly
    /// 59.99 give 100 - 59.99 * 100 / 119.88, rounded to 50. Unknown prices give "".
    /// </summary>
    public string GetYearlySaveString(bool isDiscounted, bool withFreeTrial)
    {
        var iap = PersistentSingletonPrefab<IAPManager>.Instance;
        decimal monthly = iap.GetLocalisedPriceDecimal(isDiscounted ? iap.MonthlyDiscSubName : iap.MonthlySubName);
        decimal yearly = iap.GetLocalisedPriceDecimal(GetYearlyProductId(isDiscounted, withFreeTrial));
        if (monthly <= 0 || yearly <= 0)
            return "";

        float save = Mathf.Round(100f - (float)yearly * 100f / ((float)monthly * 12f));
        return save.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A twelfth of a yearly price in the store's currency layout; without a known currency the
    /// yearly price string is returned unchanged.
    /// </summary>
    public string GetOneMonthString(string yearlyPriceString, decimal yearlyPrice, string currency)
    {
        string monthly = PersistentSingletonPrefab<IAPManager>.Instance.GetMelvotraPriceString(yearlyPrice / 12m, currency);
        return string.IsNullOrEmpty(monthly) ? yearlyPriceString : monthly;
    }

    public string ProcessZeroPriceString(decimal price, string priceString, string currency)
    {
        return OpenedSongPopupBehaviour.ProcessZeroPrice(price, priceString, currency);
    }
}
