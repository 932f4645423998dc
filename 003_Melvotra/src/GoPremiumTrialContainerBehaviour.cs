/*
 * Fills the free-trial view of the premium panel each time it is enabled. It records an analytics
 * event and positions the title and scroll for the device orientation, then fills the texts one
 * frame later in a coroutine. Prices come from the IAP manager, and students and verified teachers
 * get the discounted yearly plan. Once the texts are set, the main layout is rebuilt and measured
 * to decide whether the scroll and its bottom gradient are needed. The button handlers only
 * forward to the owning GoPremiumPanelBehaviour.
 */
using System.Collections;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;

public class GoPremiumTrialContainerBehaviour : MonoBehaviour
{
    public GoPremiumPanelBehaviour GoPremiumPanel;
    public ScrollRect MainScroll;
    public GameObject MainScrollBottomGradient;

    public RectTransform Title;
    public TMPro.TMP_Text Subtitle;
    public TMPro.TMP_Text SecondCheckText;
    public TMPro.TMP_Text ExtraSubscriptionDataText;

    public LayoutBuilderBehaviour CheckpointsLB;
    public LayoutBuilderBehaviour MainLB;

    /// <summary>
    /// Anchored Y of the title and top offset of the scroll for each orientation. In both
    /// orientations the scroll top is 100 units lower than the title position (1941 against 1841,
    /// 1114 against 1014).
    /// </summary>
    private float TitlePortraitY = -1841;
    private float TitleLandscapeY = -1014;
    private float ScrollPortraitTop = 1941;
    private float ScrollLandscapeTop = 1114;
    /// <summary>
    /// Bottom padding added only when the content scrolls and the bottom gradient is shown.
    /// </summary>
    private int BottomGradientHeight = 231;

    public void OnEnable()
    {
        PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.GoPremiumFreeTrial);
        UpdateLayout();
        FillData();
    }

    private void FillData()
    {
        StartCoroutine(FillDataCoroutine());   
    }

    private IEnumerator FillDataCoroutine()
    {
        // Waits one frame, so the texts are filled and layouts measured after the enabling frame
        // rather than during it.
        yield return null;
        SecondCheckText.text = VOCABULARY.PGRedesignCheck2.Get();

        CheckpointsLB.UpdateAllChildren();

        AccessManager.UserTypes userType = AccessManager.Instance.UserType;
        // Students and verified teachers see the discounted yearly no-trial plan; every other user
        // type sees the regular one.
        string subscriptionName = userType==AccessManager.UserTypes.Student || 
                                  userType==AccessManager.UserTypes.TeacherVerified ? 
                                  PersistentSingletonPrefab<IAPManager>.Instance.YearlyDiscNoTrialSubName :
                                  PersistentSingletonPrefab<IAPManager>.Instance.YearlyNoTrialSubName;

        // The formatted price, decimal price and currency of the chosen plan go to
        // GetOneMonthString. Its result fills the placeholder in the subtitle format.
        string oneMonthString = GoPremiumPanel.GetOneMonthString(PersistentSingletonPrefab<IAPManager>.Instance.GetMelvotraPriceString(subscriptionName),
            PersistentSingletonPrefab<IAPManager>.Instance.GetLocalisedPriceDecimal(subscriptionName),
            PersistentSingletonPrefab<IAPManager>.Instance.GetCurrency(subscriptionName));
        string subtitleString = string.Format(VOCABULARY.GoPremiumTrialSubtitle.Get(), oneMonthString);
        Subtitle.text = subtitleString;

        UpdateExtraSubscriptionText();

        // Padding is reset to 0 and the layout rebuilt before measuring. Without this, padding
        // left from an earlier enable would make the content look taller than the viewport.
        MainLB.Paddings.bottom = 0;
        MainLB.UpdateAllChildren();

        // Equal heights already count as needing scroll.
        bool needsScroll = MainScroll.content.rect.height >= MainScroll.viewport.rect.height;

        if (!needsScroll)
        {
            MainScroll.vertical = false;
            MainScrollBottomGradient.SetActive(false);
        }
        else
        {
            // The padding is added only after the decision, so the layout is rebuilt a second time
            // to include it.
            MainLB.Paddings.bottom = BottomGradientHeight;
            MainLB.UpdateAllChildren();

            MainScroll.vertical = true;
            MainScrollBottomGradient.SetActive(true);
        }
    }

    public void OnViewPlansClick()
    {
        GoPremiumPanel.OnViewPlansClick();
    }

    public void OnBuySubscriptionClick()
    {
        GoPremiumPanel.OnBuySubscriptionClick(true);
    }

    private void UpdateExtraSubscriptionText()
    {
        // Extra subscription details are shown only on Android and in the editor; elsewhere the
        // text object is hidden.
        if (MyPlatform.ANDROID || MyPlatform.EDITOR)
        {
            ExtraSubscriptionDataText.gameObject.SetActive(true);
            AccessManager.UserTypes userType = AccessManager.Instance.UserType;
            string monthlyMelvotraPrice = PersistentSingletonPrefab<IAPManager>.Instance.GetMelvotraPriceString(PersistentSingletonPrefab<IAPManager>.Instance.YearlySubName);
            string monthlyDiscMelvotraPrice = PersistentSingletonPrefab<IAPManager>.Instance.GetMelvotraPriceString(PersistentSingletonPrefab<IAPManager>.Instance.YearlyDiscSubName);
            // Same user-type rule as the subtitle: the discounted yearly price goes to students
            // and verified teachers.
            string usedPrice = userType == AccessManager.UserTypes.Student ||
                               userType == AccessManager.UserTypes.TeacherVerified
                ? monthlyDiscMelvotraPrice
                : monthlyMelvotraPrice;
            // The text is the free-trial sentence with the price, then the renewal and store-offer
            // sentences, then a terms sentence carrying the terms URL, joined by single spaces.
            string text = string.Format(VOCABULARY.GPFreeTrialForNewSubscribers.Get(), usedPrice) + " " +
                          VOCABULARY.GPSubRenew.Get() + " " + VOCABULARY.GPGoolePlayOffer.Get() + " " +
                          string.Format(VOCABULARY.GPSeeTerms.Get(),
                              VOCABULARY.TermsUrl.Get());
            ExtraSubscriptionDataText.text = text;
            // Sizes the rect to the text's preferred height before the main layout is rebuilt, so
            // the wrapped text's full height is counted.
            ExtraSubscriptionDataText.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, ExtraSubscriptionDataText.preferredHeight);
        }
        else
        {
            ExtraSubscriptionDataText.gameObject.SetActive(false);
        }
    }

    public void UpdateLayout()
    {
        // In phone mode the positions set in the scene are left as they are.
        if (SETTINGS.PhoneMode)
            return;
        Title.anchoredPosition = new Vector2(Title.anchoredPosition.x, ScreenManager.DeviceIsPortrait() ? TitlePortraitY : TitleLandscapeY);
        // offsetMax.y is negative here, so the scroll's top edge sits that many units below the
        // parent's top edge.
        TransformUtils.GetRectTransform(MainScroll).offsetMax = new Vector2(TransformUtils.GetRectTransform(MainScroll).offsetMax.x, ScreenManager.DeviceIsPortrait() ? -ScrollPortraitTop : -ScrollLandscapeTop);
    }

}
