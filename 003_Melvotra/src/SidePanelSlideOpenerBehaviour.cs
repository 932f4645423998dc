using UnityEngine;

/// <summary>
/// Holds cabinet, folder panel and screen manager references plus open and touch-tracking state.
/// </summary>
public class SidePanelSlideOpenerBehaviour : MonoBehaviour
{
    public MyCabinetMenuBehaviour MyCabinet;
    public ViewFolderPanelBehaviour FolderPanel;
    public ScreenManager MyScreenManager;

    public bool IsOpen;

    bool trackingNow;
    Vector2 touchStart;

}
