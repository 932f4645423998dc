using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Names, descriptions and icons of the score features the server lists by number (1 to 22).
/// Unknown numbers have no name, which callers use to skip them.
/// </summary>
public class FeaturesManagerBehaviour : MonoBehaviour
{
    /// <summary>
    /// Icons by feature number: feature 1 is element 0.
    /// </summary>
    public List<Texture2D> FeatureImages;

    // Terms are looked up on each call, so texts loaded after start are picked up.
    private static VocabularyTerm GetNameTerm(int featureId) => featureId switch
    {
        1 => VOCABULARY.Feature1, 2 => VOCABULARY.Feature2, 3 => VOCABULARY.Feature3, 4 => VOCABULARY.Feature4,
        5 => VOCABULARY.Feature5, 6 => VOCABULARY.Feature6, 7 => VOCABULARY.Feature7, 8 => VOCABULARY.Feature8,
        9 => VOCABULARY.Feature9, 10 => VOCABULARY.Feature10, 11 => VOCABULARY.Feature11, 12 => VOCABULARY.Feature12,
        13 => VOCABULARY.Feature13, 14 => VOCABULARY.Feature14, 15 => VOCABULARY.Feature15, 16 => VOCABULARY.Feature16,
        17 => VOCABULARY.Feature17, 18 => VOCABULARY.Feature18, 19 => VOCABULARY.Feature19, 20 => VOCABULARY.Feature20,
        21 => VOCABULARY.Feature21, 22 => VOCABULARY.Feature22,
        _ => null
    };

    // Only these features have a description.
    private static VocabularyTerm GetDescriptionTerm(int featureId) => featureId switch
    {
        1 => VOCABULARY.FeatureDescription1, 8 => VOCABULARY.FeatureDescription8, 13 => VOCABULARY.FeatureDescription13,
        14 => VOCABULARY.FeatureDescription14, 17 => VOCABULARY.FeatureDescription17, 18 => VOCABULARY.FeatureDescription18,
        19 => VOCABULARY.FeatureDescription19, 22 => VOCABULARY.FeatureDescription22,
        _ => null
    };

    public string GetFeatureName(int featureId)
    {
        return GetNameTerm(featureId)?.Get() ?? "";
    }

    public string GetFeatureDescription(int featureId)
    {
        return GetDescriptionTerm(featureId)?.Get() ?? "";
    }

    public Texture2D GetFeatureImage(int featureId)
    {
        return featureId >= 1 && featureId <= FeatureImages.Count ? FeatureImages[featureId - 1] : null;
    }
}
