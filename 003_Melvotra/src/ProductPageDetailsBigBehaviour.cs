/*
 * Fills the large product details view for a song or bundle and lays it out. SetData toggles the
 * conductor block and bundle indicator, then fills the left column (level, arrangement, style,
 * instrument, key, range), the right column (feature rows, information, duration, tags) and the
 * credits. It also hides the in-bundles list unless SetInBundles already filled it. Each section
 * sizes its text to preferredHeight first, and InternalUpdateLayout then rebuilds the nested
 * layout builders from the innermost out so the main builder sees final sizes.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProductPageDetailsBigBehaviour : MonoBehaviour
{
    /// <summary>
    /// Static, so every instance indents the level text by the same amount when an icon is shown.
    /// </summary>
    public static float LevelIconPadding = 59;

    #region Fields

    public ProductPagePanelBehaviour ProductPage;
    public FeaturesManagerBehaviour FeaturesManager;
    /// <summary>
    /// Rebuilt on every SetData; InternalUpdateLayout re-sizes each row before the features builder
    /// runs.
    /// </summary>
    public List<FeatureLineBehaviour> CurrentFeatureLines = new List<FeatureLineBehaviour>();

    public LayoutBuilderBehaviour MainLayoutBuilder;

    public LayoutBuilderBehaviour InfoBlockLayoutBuilder;
    public SoloChildContentFitter ConductorBlock;
    
    public LayoutBuilderBehaviour LeftSideLayoutBuilder;
    
    public RectTransform LevelContainer;
    public TMP_Text LevelText;
    public RawImage LevelIcon;
    public TMP_Text ArrangementText;
    public TMP_Text StyleText;
    public List<GameObject> StyleGameObjects;
    public TMP_Text InstrumentText;
    public TMP_Text KeyText;
    public List<GameObject> KeyGameObjects;
    public TMP_Text RangeText;
    public List<GameObject> RangeGameObjects;
    public TMP_Text KeyRangeText;
    public List<GameObject> KeyRangeGameObjects;
    
    public LayoutBuilderBehaviour RightSideLayoutBuilder;
    
    public LayoutBuilderBehaviour FeaturesLayoutBuilder;
    public GameObject FeaturesContainer;
    public GameObject FeaturesTitle;
    public FeatureLineBehaviour FeaturePrefab;
    public GameObject FeaturesEmpty;
    public TMP_Text InformationText;
    public List<GameObject> InformationGameObjects;
    public int BundlesIndicatorExtraPadding = 123;
    public TMP_Text DurationText;
    public List<GameObject> DurationGameObjects;
    public TagsTextFieldBehaviour TagsText;
    public List<GameObject> TagsGameObjects;
    
    public RectTransform InBundlesBlock;
    public LayoutBuilderBehaviour InBundlesLayoutBuilder;
    public RectTransform InBundlesTitle;
    public ShoppingItemBehaviour InBundlesPrefab;

    public RectTransform CreditsBlock;
    public TMP_Text CreditsText;
    public LayoutBuilderBehaviour CreditsLayoutBuilder;
    public GameObject BundleIndicator;
    public Text BundleIndicatorText;

    /// <summary>
    /// Set once SetInBundles shows a non-empty list, and while it is true SetData leaves that list
    /// alone; Clear resets it for the next item.
    /// </summary>
    private bool BundlesOfSongSet;
    #endregion

    #region Properties

    #endregion

    #region Functions
    private void Start()
    {
	}


    public void Clear()
    {
        BundlesOfSongSet = false;
    }

    /// <summary>
    /// Lays out again on every activation so the builders reflect the current content.
    /// </summary>
    private void OnEnable()
    {
        InternalUpdateLayout();
    }

    public void SetData(ShoppingItem shoppingItem)
    {
        // The conductor block appears only on tablets and only when the instrument's English name
        // matches the name InstrumentDataConverter gives for id 298.
        if (SETTINGS.PhoneMode || shoppingItem.Instrument.English != InstrumentDataConverter.GetInstrumentName(298, LANGUAGE_CODE.En))
        {
            ConductorBlock.gameObject.SetActive(false);
        }
        else
        {
            ConductorBlock.gameObject.SetActive(true);
            ConductorBlock.UpdateSize();
        }

        if (shoppingItem.IsBundle)
        {
            BundleIndicator.SetActive(true);
            // Items without details show an empty count line; room for the indicator is reserved
            // by raising the info block's top padding to BundlesIndicatorExtraPadding (123 by
            // default).
            BundleIndicatorText.text = shoppingItem.HasDetails ? string.Format(VOCABULARY.CollectionOfScores.Get(), shoppingItem.BundleItemsData.Count) : "";
            InfoBlockLayoutBuilder.Paddings.top = BundlesIndicatorExtraPadding;
        }
        else
        {
            BundleIndicator.SetActive(false);
            InfoBlockLayoutBuilder.Paddings.top = 0;
        }
        
        SetLeftSideInfo(shoppingItem);
        SetRightSideInfo(shoppingItem);

        // Without this check, refreshing the same item would hide a bundle list that SetInBundles
        // filled earlier.
        if (!BundlesOfSongSet)
        {
            SetInBundles(null);
        }

        SetCredits(shoppingItem);

        InternalUpdateLayout();
    }

    /// <summary>
    /// Order matters: the left column, the feature rows and the right column are sized first, then
    /// the info block around them, then the optional in-bundles and credits blocks, and finally the
    /// main builder that stacks everything. Builders that are inactive are skipped.
    /// </summary>
    private void InternalUpdateLayout()
    {
        LeftSideLayoutBuilder.UpdateAllChildren();

        foreach(var feature in CurrentFeatureLines)
        {
            feature.UpdateLayout();
        }
        FeaturesLayoutBuilder.UpdateAddedItems();

        RightSideLayoutBuilder.UpdateAllChildren();
        InfoBlockLayoutBuilder.UpdateAllChildren(new [] {BundleIndicator.GetRectTransform()});

        if (InBundlesLayoutBuilder.gameObject.activeSelf)
        {
            InBundlesLayoutBuilder.UpdateAllChildren();
        }

        if (CreditsLayoutBuilder.gameObject.activeSelf)
        {
            CreditsLayoutBuilder.UpdateAllChildren();
        }

        MainLayoutBuilder.UpdateAllChildren();
    }
    
    public void ClearInBundlesShoppingItems()
    {
        InBundlesBlock.DestroyChildren(InBundlesTitle, false);
    }

    public void SetInBundles(List<ShoppingItem> bundlesOfSong)
    {
        // A null or empty list hides the block but leaves BundlesOfSongSet unchanged; a non-empty
        // one replaces the previous entries, keeping the title, and links each item to its new
        // button.
        if (bundlesOfSong == null || bundlesOfSong.Count == 0)
        {
            InBundlesBlock.gameObject.SetActive(false);
        }
        else
        {
            BundlesOfSongSet = true;
            InBundlesBlock.gameObject.SetActive(true);
            InBundlesBlock.DestroyChildren(InBundlesTitle, true);
            for (int i = 0; i < bundlesOfSong.Count; i++)
            {
                var shoppingItemButton = Instantiate(InBundlesPrefab, InBundlesBlock);
                shoppingItemButton.Set(bundlesOfSong[i], true, false);
                bundlesOfSong[i].ShoppingItemBeh = shoppingItemButton;
            }
        }

        // After the local layout, the owning page is forced to lay out again, because this block's
        // height depends on how many bundles it lists.
        InternalUpdateLayout();
        ProductPage.ForceUpdateLayout(true);
    }
    
    public void OnTagClick(KeyValuePair<string, string> tag)
    {
        ProductPage.OnTagClick(tag);
    }

    private void SetCredits(ShoppingItem shoppingItem)
    {
        // Before ProcessCredits runs, the two-character sequence backslash-r becomes a line break
        // and the ℗ sign becomes "(P)"; the text box is then sized to its preferred height.
        if (string.IsNullOrEmpty(shoppingItem.Credits.Get()))
        {
            CreditsBlock.gameObject.SetActive(false);
        }
        else
        {
            CreditsBlock.gameObject.SetActive(true);
            CreditsText.text = OpenedSongPopupBehaviour.ProcessCredits(shoppingItem.Credits.Get().Replace("\\r", "\n").Replace("℗", "(P)"));
            CreditsText.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, CreditsText.preferredHeight);
        }
    }

    private void SetRightSideInfo(ShoppingItem shoppingItem)
    {
        // Old feature rows are destroyed, keeping the title, and the builder restarts with the
        // title as its first item.
        FeaturesContainer.transform.DestroyChildren(FeaturesTitle.transform, false);
        CurrentFeatureLines = new List<FeatureLineBehaviour>();

        FeaturesLayoutBuilder.Clear(false);
        
        FeaturesLayoutBuilder.Add(FeaturesTitle.GetRectTransform(), true);
        bool someFeatureExist = false;
        bool spacingContentExist = false;
        bool durationExist = false;
        bool tagsExist = false;

        // A first pass only checks whether any feature has a non-empty name. Features without a
        // name are never shown, so an item whose features are all unnamed hides the whole features
        // container.
        for (int i = 0; i < shoppingItem.Features.Count; i++)
        {
            if (!string.IsNullOrEmpty(FeaturesManager.GetFeatureName(shoppingItem.Features[i])))
            {
                someFeatureExist = true;
                break;
            }
        }
        FeaturesContainer.SetActive(someFeatureExist);
        FeaturesEmpty.SetActive(someFeatureExist);
        if (someFeatureExist)
        {
            for (int i = 0; i < shoppingItem.Features.Count; i++)
            {
                if (!string.IsNullOrEmpty(FeaturesManager.GetFeatureName(shoppingItem.Features[i])))
                {
                    var featurePanel = Instantiate(FeaturePrefab, FeaturesContainer.transform);
                    // Scale and position are reset so the new row starts at the origin with unit
                    // scale; the layout builder places it afterwards.
                    featurePanel.GetRectTransform().localScale = Vector3.one;
                    featurePanel.transform.position = Vector3.zero;
                    featurePanel.GetRectTransform().localPosition = Vector3.zero;
                    featurePanel.SetData

                    (
                        shoppingItem.Features[i],
                        FeaturesManager.GetFeatureName(shoppingItem.Features[i]),
                        FeaturesManager.GetFeatureImage(shoppingItem.Features[i]),
                        FeaturesManager.GetFeatureDescription(shoppingItem.Features[i])
                    );
                    
                    FeaturesLayoutBuilder.Add(featurePanel.GetRectTransform(), true);
                    CurrentFeatureLines.Add(featurePanel);
                }
            }
        }

        spacingContentExist = !string.IsNullOrEmpty(shoppingItem.Information);
        foreach (var gameObject in InformationGameObjects)
        {
            gameObject.SetActive(spacingContentExist);
        }
        if (spacingContentExist)
        {
            InformationText.text = shoppingItem.Information;
            InformationText.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, InformationText.preferredHeight);

        }

        if (!shoppingItem.IsBundle)
        {
            // Durations of 1 second or less hide the row. For example, 125 gives 2 minutes and 5
            // seconds, shown as "2:05"; seconds under 10 get a leading zero.
            durationExist = shoppingItem.Duration > 1;
            foreach (var gameObject in DurationGameObjects)
            {
                gameObject.SetActive(durationExist);
            }
            if (durationExist)
            {
                int minutes = Mathf.FloorToInt(shoppingItem.Duration / 60);
                int seconds = Mathf.RoundToInt((float)(((int)shoppingItem.Duration) % 60));
                string timeString = (minutes).ToString() + ":" + (seconds > 9 ? seconds.ToString() : ("0" + seconds.ToString()));
                DurationText.text = timeString;
                DurationText.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, DurationText.preferredHeight);
            }
        }
        else
        {
            // Bundles never show a duration.
            durationExist = false;
            foreach (var gameObject in DurationGameObjects)
            {
                gameObject.SetActive(durationExist);
            }
        }

        // The tag rows follow the tag count, so an empty list hides them.
        tagsExist = shoppingItem.Tags.Count > 0;
        foreach (var gameObject in TagsGameObjects)
        {
            gameObject.SetActive(tagsExist);
        }
        TagsText.SetTags(shoppingItem.Tags, true); 

        // Traced together with the earlier SetActive, FeaturesEmpty ends up shown only when
        // features exist and at least one of information, duration or tags is also shown.
        if (someFeatureExist 
            && !spacingContentExist 
            && !durationExist
            && !tagsExist)
        {
            FeaturesEmpty.SetActive(false);
        }
    }

    private void SetLeftSideInfo(ShoppingItem shoppingItem)
    {
        // Without a difficulty, the icon is hidden and the text starts at the left edge with the
        // all-levels label; otherwise the icon is shown and the text is indented by
        // LevelIconPadding. The container then takes the text's height.
        if (string.IsNullOrEmpty(shoppingItem.DifficultyLevel.Get()))
        {
            LevelIcon.gameObject.SetActive(false);
            LevelText.GetRectTransform().offsetMin = new Vector2(0, LevelText.GetRectTransform().offsetMin.y);
            LevelText.text = VOCABULARY.AllLevelsSelector.Get();
        }
        else
        {
            LevelIcon.gameObject.SetActive(true);
            LevelIcon.texture = BasicObjects.Instance.IconsManager.GetSongLevelIcon(shoppingItem.DifficultyLevelId);
            LevelText.GetRectTransform().offsetMin = new Vector2(LevelIconPadding, LevelText.GetRectTransform().offsetMin.y);
            LevelText.text = shoppingItem.DifficultyLevel.Get();
        }
        LevelText.GetRectTransform().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, LevelText.preferredHeight);
        LevelContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, LevelText.preferredHeight);


        // An empty accompaniment name falls back to the all-arrangements label, so this row is
        // never hidden here.
        ArrangementText.text = !string.IsNullOrEmpty(shoppingItem.AccompanimentName.Get()) ? shoppingItem.AccompanimentName.Get() : VOCABULARY.AllArrangementsSelector.Get();
        ArrangementText.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, ArrangementText.preferredHeight);

        // A row whose value is empty is hidden together with its label objects; only visible rows
        // get text and a size.
        foreach (var gameObject in StyleGameObjects)
        {
            gameObject.SetActive(!string.IsNullOrEmpty(shoppingItem.MusicStyle.Get()));
        }

        if (!string.IsNullOrEmpty(shoppingItem.MusicStyle.Get()))
        {
            StyleText.text = shoppingItem.MusicStyle.Get();
            StyleText.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, StyleText.preferredHeight);
        }

        // Instrument has no empty check and is always filled and sized.
        InstrumentText.text = shoppingItem.Instrument.Get();
        InstrumentText.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, InstrumentText.preferredHeight);

        // Key, range and key range apply only to single songs; bundles hide all three rows
        // whatever their values.
        if (!shoppingItem.IsBundle)
        {
            foreach (var gameObject in KeyGameObjects)
            {
                gameObject.SetActive(!string.IsNullOrEmpty(shoppingItem.Key));
            }

            if (!string.IsNullOrEmpty(shoppingItem.Key))
            {
                KeyText.text = shoppingItem.Key;
                KeyText.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, KeyText.preferredHeight);
            }

            foreach (var gameObject in RangeGameObjects)
            {
                gameObject.SetActive(!string.IsNullOrEmpty(shoppingItem.Range));
            }

            if (!string.IsNullOrEmpty(shoppingItem.Range))
            {
                RangeText.text = shoppingItem.Range;
                RangeText.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, RangeText.preferredHeight);
            }

            foreach (var gameObject in KeyRangeGameObjects)
            {
                gameObject.SetActive(!string.IsNullOrEmpty(shoppingItem.KeyRange));
            }

            if (!string.IsNullOrEmpty(shoppingItem.KeyRange))
            {
                KeyRangeText.text = shoppingItem.KeyRange;
                KeyRangeText.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, KeyRangeText.preferredHeight);
            }
        }
        else
        {
            foreach (var gameObject in KeyGameObjects)
            {
                gameObject.SetActive(false);
            }
            foreach (var gameObject in RangeGameObjects)
            {
                gameObject.SetActive(false);
            }
            foreach (var gameObject in KeyRangeGameObjects)
            {
                gameObject.SetActive(false);
            }
        }
    }
    #endregion
}
