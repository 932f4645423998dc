using UnityEngine;

/// <summary>
/// Page-turn helper during playback: while the cursor plays the last line of a page, the line
/// mask reveals the next page's first line over it.
/// </summary>
public class PPageMaskBehaviour : MonoBehaviour
{
    public PScrollerBehaviour PScroller;
    public PLineMaskBehaviour LineMask;

    /// <summary>
    /// Arms the mask with the next page's first line.
    /// </summary>
    public void OnSwitchToLastLine()
    {
        LineMask.OnSwitchToLastLine(PScroller.CurPage, PScroller.NextPage);
    }

    /// <summary>
    /// The cursor left the last line of pageId: the page after it is turned to at once (from
    /// whichever page is shown, as a pin may have turned the view), and the mask, whose line now
    /// stands on that page in its place, is hidden. After the last page nothing turns.
    /// </summary>
    public void OnPageEnd(int pageId)
    {
        if (pageId == PScroller.CurrentPageId)
            PScroller.InstantSetToNextPage();
        else if (pageId + 1 < PScroller.NumberOfLinesInPages.Count)
            PScroller.SetPage(pageId + 1, 0f);
        HideMask();
    }

    public void HideMask()
    {
        LineMask.OnSwitchToFirstLine();
    }
}
