/*
 * The public SetData unpacks a ShoppingItem into the private SetData, then InternalUpdateLayout
 * rebuilds the layout builders. The private SetData fills level, arrangement and the bundle
 * indicator. It then shows either a capped feature list or, when no feature has a name, the
 * information text and tags; the two groups are never shown together. Tag clicks are forwarded to
 * ProductPage.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using TMPro;


/// <summary>
/// Fills the product page details group with level, arrangement, features, information and tags
/// </summary>
public class ProductPageDetailsSmallBehaviour : MonoBehaviour {

	#region Public API

	public void SetData(ShoppingItem shoppingItem) {

		// The bundle count is passed only for bundles with item data; otherwise it is 0.
		SetData(shoppingItem.DifficultyLevelId, shoppingItem.DifficultyLevel.Get(), shoppingItem.AccompanimentName.Get(),
			shoppingItem.Features, shoppingItem.IsBundle, shoppingItem.IsBundle && shoppingItem.BundleItemsData != null ? shoppingItem.BundleItemsData.Count : 0,
			shoppingItem.Tags, shoppingItem.Information);

		InternalUpdateLayout();
	}

	#endregion

	#region Private

	/// <summary>
	/// Inner builders are updated first and the main builder last, which receives the bundle
	/// indicator's RectTransform.
	/// </summary>
	private void InternalUpdateLayout() {

		LeftSideLayoutBuilder.UpdateAllChildren();
		FeaturesContainerLayoutBuilder.UpdateAddedItems();
		RightSideLayoutBuilder.UpdateAllChildren();
		MainLayoutBuilder.UpdateAllChildren(new RectTransform[] { TransformUtils.GetRectTransform(BundleIndicator) });
	}

	#endregion

	#region Events

	void SetData(int levelId, string levelName, string arrangement, List<int> features, bool isBundle, int bundleItemsCount,
		List<KeyValuePair<string, string>> tags, string information) {

		// Without a level name the icon is hidden and the text starts at left offset 0 instead of
		// after the icon padding.
		if (string.IsNullOrEmpty(levelName)) {
			LevelIcon.gameObject.SetActive(false);
			TransformUtils.GetRectTransform(LevelText).offsetMin = new Vector2(0f, TransformUtils.GetRectTransform(LevelText).offsetMin.y);
			LevelText.text = VOCABULARY.AllLevelsSelector.Get(); //Songs without levels are considered to be "advanced". We should display all levels selector in this case
		} else {
			LevelIcon.gameObject.SetActive(true);
			LevelIcon.texture = BasicObjects.Instance.IconsManager.GetSongLevelIcon(levelId);
			TransformUtils.GetRectTransform(LevelText).offsetMin = new Vector2(ProductPageDetailsBigBehaviour.LevelIconPadding, TransformUtils.GetRectTransform(LevelText).offsetMin.y);
			LevelText.text = levelName;
		}
		// The level container takes the text's preferred height.
		TransformUtils.GetRectTransform(LevelText).SetSizeWithCurrentAnchors(UnityEngine.RectTransform.Axis.Vertical, LevelText.preferredHeight);
		LevelContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, LevelText.preferredHeight);

		// An empty arrangement falls back to the all-arrangements label.
		ArrangementText.text = !string.IsNullOrEmpty(arrangement) ? arrangement : VOCABULARY.AllArrangementsSelector.Get();
		ArrangementText.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, ArrangementText.preferredHeight);

		//Bundle indicator
		if (isBundle) {
			BundleIndicator.SetActive(true);
			// With a bundle the main top padding is 123; without one it is 0. The item count fills
			// the format, e.g. 3.
			MainLayoutBuilder.Paddings.top = BundlesIndicatorExtraPadding;
			BundleIndicatorText.text = String.Format(VOCABULARY.CollectionOfScores.Get(), bundleItemsCount);
		}
		else {
			BundleIndicator.SetActive(false);
			MainLayoutBuilder.Paddings.top = 0;
		}
		
		// Old feature lines are destroyed, with the title's RectTransform passed to
		// DestroyChildren. The builder is then cleared and re-seeded with the title alone before
		// lines are added.
		FeaturesContainer.SetActive(true);
		TransformUtils.DestroyChildren(FeaturesContainer.transform, TransformUtils.GetRectTransform(FeaturesTitle));
		FeaturesContainerLayoutBuilder.Clear();
		FeaturesContainerLayoutBuilder.Add(TransformUtils.GetRectTransform(FeaturesTitle));

		//Check if we have at least one valid feature. 
		bool hasValidFeature = false;
		// A feature counts as valid when FeaturesManager gives it a non-empty name; an empty list
		// has none and leads to the information/tags branch.
		for (int i = 0; i < features.Count; ++i) {
			if (!string.IsNullOrEmpty(FeaturesManager.GetFeatureName(features[i]))) {
				hasValidFeature = true;
				break;
			}
		}
		if (hasValidFeature) {
			FeaturesContainer.SetActive(true);
			int featureNumber = 0;
			for (int i = 0; i < features.Count; ++i) {
				// Only shown features count toward the cap, so with 8 valid features and a cap of
				// 6, the first 6 valid ones appear and unnamed IDs are skipped.
				if (featureNumber >= MaxNumberOfFeatures) {
					break;
				}
				if (!string.IsNullOrEmpty(FeaturesManager.GetFeatureName(features[i]))) {
					var featureLine = Instantiate<FeatureLineBehaviour>(FeaturePrefab, FeaturesContainer.transform);
					featureLine.SetData(features[i], FeaturesManager.GetFeatureName(features[i]),
						FeaturesManager.GetFeatureImage(features[i]), FeaturesManager.GetFeatureDescription(features[i]));
					featureNumber++;
					FeaturesContainerLayoutBuilder.Add(TransformUtils.GetRectTransform(featureLine));
				}
			}
			// With features shown, the information and tag objects are hidden.
			foreach (var gameObject in InformationGameObjects) {
				gameObject.SetActive(false);
			}
			foreach (var gameObject in TagsGameObjects) {
				gameObject.SetActive(false);
			}
		}
		else {
			FeaturesContainer.SetActive(false);

			foreach (var gameObject in InformationGameObjects) {
				// Information objects appear only for non-empty information, and the text is set
				// and sized only then.
				gameObject.SetActive(!string.IsNullOrEmpty(information));
			}
			if (!string.IsNullOrEmpty(information)) {
				InformationText.text = information;
				InformationText.rectTransform.SetSizeWithCurrentAnchors(UnityEngine.RectTransform.Axis.Vertical, InformationText.preferredHeight);
			}

			foreach (var gameObject in TagsGameObjects) {
				// Tag objects appear only when the list has at least one tag.
				gameObject.SetActive(tags.Count > 0);
			}
			if (tags.Count > 0) {
				TagsText.SetTags(tags);
			}
		}
	}

	public void OnTagClick(KeyValuePair<string, string> tag) {
		ProductPage.OnTagClick(tag);
	}

	#endregion

	#region Public fields

#pragma warning disable 649
	//Injected dependencies
	public FeaturesManagerBehaviour FeaturesManager;
	public ProductPagePanelBehaviour ProductPage;

	//Header
	public RectTransform LevelContainer;
	public TMP_Text LevelText;
	public RawImage LevelIcon;
	public TMP_Text ArrangementText;

	//Features
	public int MaxNumberOfFeatures = 6;
	public GameObject FeaturesContainer;
	public GameObject FeaturesTitle;
	public FeatureLineBehaviour FeaturePrefab;

	//Other information
	public TMP_Text InformationText;
	public TagsTextFieldBehaviour TagsText;
	//Gameobjects which get activated when no feature is displayed. (Information text, tags)
	public List<GameObject> InformationGameObjects;
	public List<GameObject> TagsGameObjects;

	//Layout builders
	public LayoutBuilderBehaviour LeftSideLayoutBuilder;
	public LayoutBuilderBehaviour RightSideLayoutBuilder;
	public LayoutBuilderBehaviour FeaturesContainerLayoutBuilder;
	public LayoutBuilderBehaviour MainLayoutBuilder;

	//Bundle indicator
	public GameObject BundleIndicator;
	public Text BundleIndicatorText;
	/// <summary>
	/// Private, so Unity does not serialize it and it always stays 123.
	/// </summary>
	private int BundlesIndicatorExtraPadding = 123;
#pragma warning restore 649

	#endregion
}
