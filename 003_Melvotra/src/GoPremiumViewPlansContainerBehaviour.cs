/*
 * Drives the plan-selection view of the premium panel. On enable it records an analytics event,
 * positions the top container, selects the yearly plan and fills the selector subtitles. Picking a
 * plan updates both selectors' highlight, the buy button label and IsYearlySelected, records the
 * choice and rebuilds the store text, which depends on that flag. Buying passes IsYearlySelected
 * to the owning GoPremiumPanelBehaviour, so the flag has to match the highlighted selector.
 */
using TMPro;
using UnityEngine;
using Melvotra.Framework;

public class GoPremiumViewPlansContainerBehaviour : MonoBehaviour
{
    public GoPremiumPanelBehaviour GoPremiumPanel;
    public TMP_Text ExtraSubscriptionDataText;
    public GoPremiumPlanSelectorBehaviour MonthlySelector;
    public GoPremiumPlanSelectorBehaviour YearlySelector;
    public TextWrapperBehaviour BuyButtonText;
    public RectTransform TopContainer;

    /// <summary>
    /// True means the yearly plan is chosen. OnEnable resets it through OnYearlySelected, so an
    /// earlier choice does not survive reopening, and a yearly selection event is recorded on every
    /// enable.
    /// </summary>
    public bool IsYearlySelected = true;
    /// <summary>
    /// Anchored Y of the top container per orientation, applied only outside phone mode.
    /// </summary>
    private readonly float TopContainerLandscapeY = -780;
    private readonly float TopContainerPortraitY = -1608;

    public void OnEnable()
    {
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.GoPremiumViewPlans);
        UpdateLayout();
        // Runs before FillData and also builds the extra store text, so that text is ready when
        // the view first shows.
        OnYearlySelected();
        FillData();
    }

    private void UpdateExtraSubscriptionText()
    {
        if (MyPlatform.ANDROID || MyPlatform.EDITOR)
        {
            ExtraSubscriptionDataText.gameObject.SetActive(true);
            // The free-trial sentence is added only when yearly is chosen and the subscription
            // still offers a trial; the monthly plan never gets it.
            bool isFreeTrialAvailable = AccessManager.Instance.Subscription.IsFreeTrialAvailable();
            if (IsYearlySelected && isFreeTrialAvailable)
            {
                AccessManager.UserTypes userType = AccessManager.Instance.UserType;
                string monthlyMelvotraPrice = PersistentSingletonPrefab<IAPManager>.Instance.GetMelvotraPriceString(PersistentSingletonPrefab<IAPManager>.Instance.YearlySubName);
                string monthlyDiscMelvotraPrice = PersistentSingletonPrefab<IAPManager>.Instance.GetMelvotraPriceString(PersistentSingletonPrefab<IAPManager>.Instance.YearlyDiscSubName);
                // Discounted yearly price for students and verified teachers, the regular yearly
                // price otherwise.
                string usedPrice = userType == AccessManager.UserTypes.Student ||
                                   userType == AccessManager.UserTypes.TeacherVerified
                    ? monthlyDiscMelvotraPrice
                    : monthlyMelvotraPrice;
                string text = string.Format(VOCABULARY.GPFreeTrialForNewSubscribers.Get(), usedPrice) + " " +
                              VOCABULARY.GPSubPluralRenew.Get() + " " + VOCABULARY.GPGoolePlayOffer.Get() + " " +
                              string.Format(VOCABULARY.GPSeeTerms.Get(),
                                  VOCABULARY.TermsUrl.Get());
                ExtraSubscriptionDataText.text = text;
            }
            else
            {
                // Without the trial sentence, only the renewal, store-offer and terms parts
                // remain.
                string text = VOCABULARY.GPSubPluralRenew.Get() + " " + VOCABULARY.GPGoolePlayOffer.Get() + " " +
                              string.Format(VOCABULARY.GPSeeTerms.Get(),
                                  VOCABULARY.TermsUrl.Get());
                ExtraSubscriptionDataText.text = text;
            }
        }
        else
        {
            ExtraSubscriptionDataText.gameObject.SetActive(false);
        }
    }

    private void FillData()
    {
        AccessManager.UserTypes userType = AccessManager.Instance.UserType;
        // The discount flag is true for students and verified teachers; the second argument is
        // true in all three calls.
        string monthlySubtitle = GoPremiumPanel.GetMonthlySelectorSubtitle(userType==AccessManager.UserTypes.Student || 
                                                                           userType==AccessManager.UserTypes.TeacherVerified, 
                                                                           true);
        MonthlySelector.SetSubtitle(monthlySubtitle);
        string yearlySubtitle = GoPremiumPanel.GetYearlySelectorSubtitle(userType==AccessManager.UserTypes.Student || 
                                                                         userType==AccessManager.UserTypes.TeacherVerified, 
                                                                        true);
        YearlySelector.SetSubtitle(yearlySubtitle);
        YearlySelector.SetSavePercent(GoPremiumPanel.GetYearlySaveString(userType==AccessManager.UserTypes.Student || 
                                                                         userType==AccessManager.UserTypes.TeacherVerified, 
                                                                        true));
    }

    public void OnBackButtonClick()
    {
        GoPremiumPanel.OnViewPlansBackClick();
    }

    public void OnMonthlySelected()
    {
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.GoPremiumSubscriptionSelector, new() {{"Plan", "Monthly"}});
        MonthlySelector.SetSelection(true);
        YearlySelector.SetSelection(false);
        // Monthly uses the no-trial buy label, while OnYearlySelected sets the trial label without
        // checking trial availability.
        BuyButtonText.SetText(VOCABULARY.GoPremiumBuyNoTrial.Get());
        // Set before UpdateExtraSubscriptionText, which reads this flag.
        IsYearlySelected = false;
        UpdateExtraSubscriptionText();
    }

    public void OnYearlySelected()
    {
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.GoPremiumSubscriptionSelector, new() {{"Plan", "Yearly"}});
        MonthlySelector.SetSelection(false);
        YearlySelector.SetSelection(true);
        BuyButtonText.SetText(VOCABULARY.GoPremiumBuyTrial.Get());
        IsYearlySelected = true;
        UpdateExtraSubscriptionText();
    }

    public void OnBuySubscriptionClick()
    {
        // The trial container calls the same method with a fixed true.
        GoPremiumPanel.OnBuySubscriptionClick(IsYearlySelected);
    }

    public void UpdateLayout()
    {
        // In phone mode the scene position is kept.
        if (SETTINGS.PhoneMode)
            return;
        
        TopContainer.anchoredPosition = new Vector2(TopContainer.anchoredPosition.x,
            ScreenManager.DeviceIsPortrait() ? TopContainerPortraitY : TopContainerLandscapeY);
    }
}
