/*
 * Forwards a click to the assigned song popup so it opens the conductor preview.
 */
using UnityEngine;
using UnityEngine.UI;
using Melvotra.Framework;

public class BandConductorItemBehaviour : MonoBehaviour
{
    public OpenedSongPopupBehaviour BandPreview;

    public void OnClick()
    {
        BandPreview.OpenConductorPreview();
    }
}
