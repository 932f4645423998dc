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
    /// The cursor left the last line of pageId: the next page is turned to at once, and the mask,
    /// whose line now stands on that page in its place, is hidden.
    /// </summary>
    public void OnPageEnd(int pageId)
    {
        PScroller.InstantSetToNextPage();
        HideMask();
    }

    public void HideMask()
    {
        LineMask.OnSwitchToFirstLine();
    }
}
