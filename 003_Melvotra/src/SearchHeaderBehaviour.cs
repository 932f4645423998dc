using UnityEngine;

/// <summary>
/// Search screen header: the main part below the top safe padding and, under it, the inline
/// filter row, whose height changes as it expands. The header takes their combined height so the
/// results can start right under it.
/// </summary>
public class SearchHeaderBehaviour : MonoBehaviour
{
    public SafeZoneBehaviour SafeZone;
    public RectTransform MainPart;
    public FiltersPanelBehaviour FiltersRow;

    [ContextMenu("UpdateLayout")]
    public void UpdateLayout()
    {
        float offset = SafeZone != null ? -SafeZone.LocalSafeZonePaddings.top : 0;
        MainPart.anchoredPosition = new Vector2(MainPart.anchoredPosition.x, offset);

        // The main part's bottom offset is negative, so its negation is the height down to there.
        float height = -MainPart.offsetMin.y;

        if (FiltersRow != null && FiltersRow.gameObject.activeSelf)
        {
            var filtersRect = FiltersRow.GetRectTransform();
            filtersRect.anchoredPosition = new Vector2(filtersRect.anchoredPosition.x, -height);
            height += FiltersRow.GetPanelHeight();
        }

        this.GetRectTransform().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
    }
}
