/*
 * Maps key and pedal input to score navigation, but only while every popup is closed and the
 * studio menu is not in the Draw, Highlight, Text or CommentBox state. On iOS and Android, Space
 * calls StudioPlayer.OnSpacePressed and the up and down arrows page back and forward. On PC, Mac
 * and the editor, PageUp or W and PageDown or S page instead. Paging goes to PScroller when it is
 * assigned, otherwise to StudioPlayer, and happens only while the player is not playing.
 */
using Melvotra.Framework;
using UnityEngine;

public class ExternalPedalControllerBehaviour : MonoBehaviour
{
    public PScrollerBehaviour PScroller;
    public StudioPlayerBehaviour StudioPlayer;
    /// <summary>
    /// When true, mobile input comes from the flags set by the OnNative…KeyPressed methods instead
    /// of Input.GetKeyDown. It starts false and this class never changes it.
    /// </summary>
    bool useNativeKeyPressTracking = false;
    /// <summary>
    /// Set by the native callbacks and cleared once Update acts on them, so each callback triggers
    /// at most one action.
    /// </summary>
    bool triggerNativeUpArrowKeyPressed = false;
    bool triggerNativeDownArrowKeyPressed = false;
    bool triggerNativeSpaceKeyPressed = false;

    void Start()
    {
    }

    void Update()
    {
        if (BasicObjects.Instance.PopupInitializer.AllPopUpsClosed() && StudioPlayer.StudioMenu.CurrentState != STUDIO_MENUS.Draw && StudioPlayer.StudioMenu.CurrentState != STUDIO_MENUS.Highlight && StudioPlayer.StudioMenu.CurrentState != STUDIO_MENUS.Text && StudioPlayer.StudioMenu.CurrentState != STUDIO_MENUS.CommentBox) {
            if (MyPlatform.IOS || MyPlatform.ANDROID)
            {
                if (useNativeKeyPressTracking ? triggerNativeSpaceKeyPressed : Input.GetKeyDown(KeyCode.Space))
                {
                    triggerNativeSpaceKeyPressed = false;
                    Debug.Log("Space Clicked");
                    if (StudioPlayer != null) StudioPlayer.OnSpacePressed();
                }
                // Paging is skipped during playback; Space above is handled either way. This check
                // reads the singleton instance, not the StudioPlayer field.
                if (!SingletonMonoBehavior<StudioPlayerBehaviour>.Instance.IsPlaying)
                {
                    if (useNativeKeyPressTracking ? triggerNativeUpArrowKeyPressed : Input.GetKeyDown(KeyCode.UpArrow))
                    {
                        triggerNativeUpArrowKeyPressed = false;
                        Debug.Log("Left Pedal Clicked");
                        // PScroller takes priority; false means back and true means forward.
                        if (PScroller != null) PScroller.OnPedalClick(false);
                        else if (StudioPlayer != null) StudioPlayer.ScrollBackOnePage();
                    }

                    if (useNativeKeyPressTracking ? triggerNativeDownArrowKeyPressed : Input.GetKeyDown(KeyCode.DownArrow))
                    {
                        triggerNativeDownArrowKeyPressed = false;
                        Debug.Log("Right Pedal Clicked");
                        if (PScroller != null) PScroller.OnPedalClick(true);
                        else if (StudioPlayer != null) StudioPlayer.OnHorizontalSwipe(false);
                    }
            
                }
            }
            

         
            // Desktop keys fire on release (GetKeyUp), unlike the key-down test used on mobile.
            if (MyPlatform.PC || MyPlatform.MAC || MyPlatform.EDITOR)
            {
                if (!SingletonMonoBehavior<StudioPlayerBehaviour>.Instance.IsPlaying)
                {
                    if (Input.GetKeyUp(KeyCode.PageUp) || Input.GetKeyUp(KeyCode.W))
                    {
                        Debug.Log("Left Pedal Clicked");
                        if (PScroller != null) PScroller.OnPedalClick(false);
                        else if (StudioPlayer != null) StudioPlayer.ScrollBackOnePage();
                    }

                    if (Input.GetKeyUp(KeyCode.PageDown) || Input.GetKeyUp(KeyCode.S))
                    {
                        Debug.Log("Right Pedal Clicked");
                        if (PScroller != null) PScroller.OnPedalClick(true);
                        else if (StudioPlayer != null) StudioPlayer.OnHorizontalSwipe(false);
                    }
                }
            }

        }
    }

    /// <summary>
    /// The string argument is ignored; only the flag is set, and Update consumes it on a later
    /// frame.
    /// </summary>
    public void OnNativeUpArrowKeyPressed(string data)
    {
        Debug.Log("OnNativeUpArrowKeyPressed");
        triggerNativeUpArrowKeyPressed = true;
    }

    public void OnNativeDownArrowKeyPressed(string data)
    {
        Debug.Log("OnNativeDownArrowKeyPressed");
        triggerNativeDownArrowKeyPressed = true;
    }

    public void OnNativeSpaceKeyPressed(string data)
    {
        Debug.Log("OnNativeSpaceKeyPressed");
        triggerNativeSpaceKeyPressed = true;
    }
}
