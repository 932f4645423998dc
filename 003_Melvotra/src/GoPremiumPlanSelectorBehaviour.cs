using TMPro;
using UnityEngine;

/// <summary>
/// One plan tile on the go-premium plans page: a selected frame, a price subtitle and an optional
/// saving badge.
/// </summary>
public class GoPremiumPlanSelectorBehaviour : MonoBehaviour
{
    public GameObject SelectedFrame;
    public GameObject UnselectedFrame;
    public TMP_Text Subtitle;
    public GameObject SaveBadge;
    public TMP_Text SaveText;

    public void SetSelection(bool isSelected)
    {
        SelectedFrame.SetActive(isSelected);
        if (UnselectedFrame != null)
            UnselectedFrame.SetActive(!isSelected);
    }

    public void SetSubtitle(string subtitle)
    {
        Subtitle.text = subtitle;
    }

    /// <summary>
    /// The badge hides when there is no saving to show: an empty value, or zero and below.
    /// </summary>
    public void SetSavePercent(string savePercent)
    {
        bool hasSaving = float.TryParse(savePercent, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float percent) && percent > 0;
        SaveBadge.SetActive(hasSaving);
        if (hasSaving)
            SaveText.text = string.Format(VOCABULARY.GoPremiumSaveText.Get(), savePercent);
    }
}
