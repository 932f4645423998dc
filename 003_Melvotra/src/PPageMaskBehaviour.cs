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
    /// The cursor reached the last line of pageId. A page with a single line never had a
    /// second-to-last line to arm the mask, so it is armed here.
    /// </summary>
    public void OnPageEnd(int pageId)
    {
        if (LineMask.State == 0 && pageId + 1 < PScroller.NumberOfLinesInPages.Count)
            OnSwitchToLastLine();
    }

    public void HideMask()
    {
        LineMask.OnSwitchToFirstLine();
    }
}
