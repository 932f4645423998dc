/*
 * Manages the accompaniment chooser panel and a stop button for recordings that keep playing after
 * the panel closes. OnOpened and OnClosed set IsOn and attach or detach the scroll view's render
 * listener. Start fetches that listener, so Start must run before either of them. OnClosed
 * remembers the first playing local recording and the first playing shared recording. While the
 * panel is closed, Update polls them each frame and hides the stop button once both have stopped.
 */
using UnityEngine;
using Melvotra;
using Melvotra.Framework;
using UnityEngine.UI;

public class ChooseAccompanimentBehaviour : MonoBehaviour {

    public bool IsOn;
    public StudioInitializerBehaviour StudioInitializer;
    public GameObject StopRecStreamButton;
    public GameObject StopRecStreamButtonPitchPart;
    public RecordingBehaviour LocalRecStreamingAfterClose;
    public SharedRecordingLineBehaviour SharedRecStreamingAfterClose;
    bool StreamInProgressAfterClose;

    ScrollViewRenderRequesterBehaviour RenderRequester;
    public ScrollRect MyScroll;

    // Use this for initialization
    void Start ()
    {
        PreviewPlayerBehaviour.Reset();
        StopRecStreamButton.SetActive(false);
        // The pitch part of the stop button is shown only when the studio data holds at least one
        // available pitch.
        StopRecStreamButtonPitchPart.SetActive(PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.AvailablePitches.Count > 0);
        RenderRequester = this.GetComponentInChildren<ScrollViewRenderRequesterBehaviour>();
	}

    public void OnOpened()
    {
        IsOn = true;
        StopRecStreamButton.SetActive(false);
        RenderRequester.AddListener();
        if(MyScroll != null)
        {
            MyScroll.verticalNormalizedPosition = 1;
        }
    }

    void Update()
    {
        if (!IsOn && StreamInProgressAfterClose)
        {
            bool localRecStreamingStillGoing = LocalRecStreamingAfterClose != null && LocalRecStreamingAfterClose.MyPlayingState != PlayingState.NotPlaying;
            bool sharedRecStreamingStillGoing = SharedRecStreamingAfterClose != null && SharedRecStreamingAfterClose.MyPlayingState != PlayingState.NotPlaying;

            // A null reference counts as stopped, so the button hides as soon as every non-null
            // tracked player reports NotPlaying.
            if (!localRecStreamingStillGoing && !sharedRecStreamingStillGoing)
            {
                StopRecStreamButton.SetActive(false);
                StreamInProgressAfterClose = false;
            }
        }
    }

    public void OnStopStreamAfterCloseClick()
    {
        // StreamInProgressAfterClose is not cleared here; Update clears it once the tracked
        // players report NotPlaying.
        StopRecStreamButton.SetActive(false);
        if (LocalRecStreamingAfterClose != null)
        {
            Debug.Log("LocalRecStreamingAfterClose.MyPlayingState = " + LocalRecStreamingAfterClose.MyPlayingState);
            LocalRecStreamingAfterClose.OnPlayClick();
        }
        if (SharedRecStreamingAfterClose != null)
        {
            Debug.Log("SharedRecStreamingAfterClose.MyPlayingState = " + SharedRecStreamingAfterClose.MyPlayingState);
            PreviewPlayerBehaviour.Stop();
        }
    }

    public void OnClosed()
    {
        Debug.Log("ChooseAccompanimentBehaviour OnClosed");
        IsOn = false;
        RenderRequester.RemoveListener();
        // References from an earlier close are dropped before the rescan, so only players found
        // playing now are polled.
        LocalRecStreamingAfterClose = null;
        SharedRecStreamingAfterClose = null;
        StreamInProgressAfterClose = false;
        // Only the first playing entry of each list is kept; for example, if local entries 1 and 3
        // play, entry 1 is tracked and entry 3 is ignored.
        for (int i = 0; i < StudioInitializer.LocalRecBehaviours.Count; i++)
        {
            if (StudioInitializer.LocalRecBehaviours[i].MyPlayingState != PlayingState.NotPlaying)
            {
                StreamInProgressAfterClose = true;
                LocalRecStreamingAfterClose = StudioInitializer.LocalRecBehaviours[i];
                break;
            }
        }

        for (int i = 0; i < StudioInitializer.SharedRecBehaviours.Count; i++)
        {
            if (StudioInitializer.SharedRecBehaviours[i].MyPlayingState != PlayingState.NotPlaying)
            {
                StreamInProgressAfterClose = true;
                SharedRecStreamingAfterClose = StudioInitializer.SharedRecBehaviours[i];
                break;
            }
        }

        if (StreamInProgressAfterClose)
        {
            StopRecStreamButton.SetActive(true);
        }
    }
	
}
