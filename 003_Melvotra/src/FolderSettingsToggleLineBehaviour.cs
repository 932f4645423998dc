/*
 * Settings row made of a toggle and a collapsible hint. SetExpanded swaps the hint button for the
 * hint text and resizes the row to the height GetLayoutHeight derives from the visible part's
 * bottom edge. Tapping the hint expands the row and asks whichever owning panel is assigned to lay
 * itself out again.
 */
using UnityEngine;
using UnityEngine.UI;

public class FolderSettingsToggleLineBehaviour : MonoBehaviour
{
    public FolderSettingsMenuBehaviour FolderSettingsMenu;
    public MyScoresSettingsBehaviour MyScoresSettings;

    public AdvancedToggleBehaviour AdvancedToggle;

    public GameObject HintButton;
    public Text HintText;

    public float ExpnandedDeltaHeight;

    public bool IsExpanded { get; private set; }

    public float GetLayoutHeight()
    {
        float result;
        // The height is the negated bottom offset: a hint text with offsetMin.y -80 and
        // ExpnandedDeltaHeight 20 gives 100, and collapsed, a toggle bottom at -56 gives 56.
        if (IsExpanded)
            result = -HintText.rectTransform.offsetMin.y + ExpnandedDeltaHeight;
        else
            result = -AdvancedToggle.GetRectTransform().offsetMin.y;

        return result;
    }

    public void OnHintClickHandler()
    {
        SetExpanded(true);
        if (FolderSettingsMenu != null)
            FolderSettingsMenu.UpdateLayout();

        if (MyScoresSettings != null)
            MyScoresSettings.UpdateLayout(false);
    }

    public void SetExpanded(bool state)
    {
        IsExpanded = state;

        HintButton.SetActive(!state);
        HintText.gameObject.SetActive(state);

        this.GetRectTransform().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, GetLayoutHeight());
    }
}
