/*
 * Fills and sizes a priced offer popup that skips the free trial. SetData stores the platform and
 * redirect URL, builds the price and feature text, and then runs UpdateLayout. UpdateLayout
 * rebuilds the inner layouts, fits the panel to the parent with padding, decides whether scrolling
 * is needed and can enlarge the panel. It also records the orientation, and Update re-runs the
 * layout when the orientation changes.
 */
using TMPro;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;

public class SkipFreeTrialPricedPopupBehaviour : StudioNotesButtonPopUpBehaviour
{
    [Header("Skip Free Trial")]
    public RectTransform Panel;
    public ScrollRect Scroll;

    public SoloChildContentFitter ContentLayout;
    
    public LayoutBuilderBehaviour CenterPartLayout;
    public TextMeshProUGUI CenterText;
    
    public Text FeaturePrintCountText;
    
    public GameObject AppleInstructions;

    public TextWrapperBehaviour Button;
    public bool IsScalingPopup;
    
    public RectOffset MinPaddings;

    public void SetData(string subscriptionPlatform,string redirectUrl, string price = "")
    {
        FreeTrialPlatform = subscriptionPlatform;
        SkipFreeTrialRedirectURL = redirectUrl;
        // Verified teachers get the same pricing and print count as students.
        bool isStudent = AccessManager.Instance.UserType == AccessManager.UserTypes.Student|| AccessManager.Instance.UserType == AccessManager.UserTypes.TeacherVerified;

        // On "apple" the price passed in is replaced by the store price of the yearly no-trial
        // subscription, using the discounted one for students.
        if (FreeTrialPlatform == "apple")
        {
            var subName = isStudent ? PersistentSingletonPrefab<IAPManager>.Instance.YearlyDiscNoTrialSubName : PersistentSingletonPrefab<IAPManager>.Instance.YearlyNoTrialSubName;
            price = PersistentSingletonPrefab<IAPManager>.Instance.GetMelvotraPriceString(subName);
        }
        
        CenterText.text = VOCABULARY.SkipFreeTrialCantPrint.Get() + "\n\n" +
                          string.Format(VOCABULARY.SkipFreeTrialPrice.Get(), price);
        
        // Students see 96 prints, and everyone else sees 48.
        int printCountValue = isStudent ? 8 * 12 : 2 * 2 * 12;
        FeaturePrintCountText.text =
            string.Format(VOCABULARY.SkipFreeTrialPrintingCountFeature.Get(), printCountValue.ToString());
        AppleInstructions.SetActive(FreeTrialPlatform == "apple");
        Button.SetText(VOCABULARY.SkipFreeTrialButtonCharge.Get());
        
        UpdateLayout();
    }

    
    [ContextMenu("UpdateLayout")]
    public void UpdateLayout()
    {
        // The inner layouts are rebuilt first so the content height read below is current.
        CenterPartLayout.UpdateLayout();
        ContentLayout.UpdateLayout();

        Vector2 canvasSize = ((RectTransform) Panel.parent).rect.size;
        float maxHeight = canvasSize.y - MinPaddings.vertical;
        // The panel takes the content height, limited to the parent height minus vertical padding.
        // With a 1000 parent, 100 padding and 1200 content, the panel is 900.
        float panelHeight = Mathf.Min(Scroll.content.rect.height, maxHeight);
        Panel.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, panelHeight);
        
        Scroll.verticalNormalizedPosition = 1;
        UpdateScrollState();

        if (IsScalingPopup)
        {
            Vector2 paddedSize = canvasSize - new Vector2(MinPaddings.horizontal, MinPaddings.vertical);
            // The scale is the smaller of the width and height fits, and never below 1, so this
            // only enlarges. A padded 900×900 area with 600×450 content gives min(1.5, 2)=1.5.
            float scale = Mathf.Max(1f, Mathf.Min(paddedSize.x / Scroll.content.rect.width, paddedSize.y / Scroll.content.rect.height));
            Panel.localScale = Vector2.one * scale;
        }
        isPortrait = ScreenManager.DeviceIsPortrait();
    }

    /// <summary>
    /// Scrolling is enabled only when the content is taller than the viewport. Otherwise the
    /// scrollbar is hidden and the content is moved by half the spare height to centre it; a 900
    /// viewport with 700 content gives y = -100.
    /// </summary>
    private void UpdateScrollState()
    {
        if (Scroll != null)
        {
            bool state = Scroll.viewport.rect.height < Scroll.content.rect.height;
            Scroll.enabled = state;
            if (!state)
            {
                Scroll.verticalNormalizedPosition = 1;
                Scroll.verticalScrollbar.gameObject.SetActive(false);
                Scroll.content.anchoredPosition = Scroll.content.anchoredPosition.GetChanged(y: -(Scroll.viewport.rect.height - Scroll.content.rect.height)/2);
            }
        }
    }

    private bool isPortrait;
    public void Update()
    {
        // Only runs the layout again when the orientation differs from the one recorded by the
        // last UpdateLayout.
        if (isPortrait != ScreenManager.DeviceIsPortrait())
        {
          UpdateLayout();
        }
    }
}
