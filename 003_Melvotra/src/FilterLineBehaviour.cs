/*
 * Renders one FilterLineData row in a dynamic scroll list and reports clicks through OnClickEvent,
 * passing the row's data. Selection shows the check mark and changes the font, size, colour and
 * right text inset. Set always forces a restyle, while later UpdateSelectionMode calls restyle
 * only when IsSelected differs from the value last applied.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class FilterLineBehaviour : MonoBehaviour, IDynamicScrollViewItem<FilterLineData>
{
    public FilterLineData MyData;
    public GameObject CheckImage;
    public TMP_Text MyText;
    private bool CurrentSelectionMode;
    public TMP_FontAsset SelectedFont;
    public TMP_FontAsset UnSelectedFont;

    public void Set(FilterLineData data)
    {
        MyData = data;
        MyText.text = MyData.Value;
        UpdateSelectionMode(true);
    }

    public void UpdateSelectionMode(bool forceUpdate = false)
    {
        if (!forceUpdate && CurrentSelectionMode == MyData.IsSelected)
        {
            return;
        }

        CurrentSelectionMode = MyData.IsSelected;
        CheckImage.SetActive(MyData.IsSelected);

        // Selected rows pull the text's right edge in to -180 instead of -72; the y of offsetMax
        // is kept.
        float offsetMax = MyData.IsSelected ? -180f : -72f;
        // All-button rows take the selected size, font and colour even when unselected, but the
        // check mark and inset still follow IsSelected alone.
        MyText.fontSize = MyData.IsSelected || MyData.IsAllButton ? 64f : 60f;
        MyText.font = MyData.IsSelected || MyData.IsAllButton ? SelectedFont : UnSelectedFont;
        MyText.color = MyData.IsSelected || MyData.IsAllButton ? SETTINGS.RedesignMelvotraPink : SETTINGS.RedesignDarkGrey;
        TransformUtils.GetRectTransform(MyText).offsetMax = new Vector2(offsetMax, TransformUtils.GetRectTransform(MyText).offsetMax.y);
    }

    public FilterLineClickEvent OnClickEvent = new FilterLineClickEvent();

    public class FilterLineClickEvent : UnityEvent<FilterLineData>
    {
            
    }

    public void OnClick()
    {
        OnClickEvent?.Invoke(MyData);
    }
}
