/*
 * Reads touch input every frame to decide the current finger gesture over the score view and turns
 * it into horizontal scrolling, pinch zoom or page swipes. Update allows horizontal scrolling only
 * while the score is zoomed past the edge scale and no pinch, multi-finger gesture, playback or
 * erase mode is active. It then classifies touches: one finger goes to TrackSwipe, two go to
 * TrackPinch, and more than two become ManyFingers. Pinches and swipes both block vertical
 * scrolling of the scores scroller until every finger is lifted.
 */
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;


public class SwipeDetectorBehaviour : MonoBehaviour
{
    public StudioPlayerBehaviour StudioPlayer;
    public StudioInitializerBehaviour StudioInitializer;
    public StudioMenuBehaviour StudioMenu;
    public ChooseAccompanimentBehaviour ChooseAccompaniment;
    public PopupInitializerBehaviour PopupInitializer;
    public RectTransform ScoresContainer;
    public ScrollRect ScoresScroller;


    /// <summary>
    /// Seconds a touch must last before a still-moving finger is tested for a swipe; a lifted
    /// finger is tested at once.
    /// </summary>
    float SwipeTime = 0.075f;
    /// <summary>
    /// Minimum horizontal travel as a fraction of screen width; it is halved in LandscapeLeft
    /// orientation.
    /// </summary>
    float SwipeDitance = 0.045f;
    Vector2 swipeStartPosition;
    float swipeStartTime;

    /// <summary>
    /// Shared gesture state that Update, TrackPinch, TrackSwipe and the swipe test all write, and
    /// that Update reads to decide whether horizontal scrolling is allowed.
    /// </summary>
    public FINGER_GESTURES CurrentGesture;

    /// <summary>
    /// True while a pinch or swipe has turned vertical scrolling off; Update clears it once no
    /// touches remain and restores vertical scrolling unless erase mode is on.
    /// </summary>
    bool ScoreVerticalBlocked = false;

    /// <summary>
    /// Scale change applied per pixel of change in the distance between the two fingers.
    /// </summary>
    float zoomSpeed = 0.001f;
    Vector2 LastPinchPos0 = Vector2.zero;
    Vector2 LastPinchPos1 = Vector2.zero;
    Vector2 LastPinchAnchorPos = Vector2.zero;

    /// <summary>
    /// Cached result of GetEdgingScale; zero means it has not been computed yet, and nothing in
    /// this class clears it.
    /// </summary>
    float EdgeScale = 0;


    /// <summary>
    /// Takes the narrower of the left margin (where the first measure starts) and the right margin
    /// (image width minus the end of the first row), takes 92% of it, and returns the scale at
    /// which that width on each side is pushed past the image width. For example, with width 1000,
    /// left margin 60 and first-row end 920: the minimum edge is 60 × 0.92 = 55.2, giving a scale
    /// of 1000 / (1000 − 110.4) ≈ 1.124.
    /// </summary>
    public float GetEdgingScale()
    {
        if (EdgeScale > 0)
        {
            return EdgeScale;
        }

        float leftScoreSpace = PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.Measures[0].PosStartX;
        float rightScoreSpace = SETTINGS.SCORE_IMAGE_WIDTH;

        float minScoreSpace = leftScoreSpace;

        for (int i = 1; i < PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.Measures.Count; i++)
        {
            // A measure starting at or left of the first measure's start begins a new row, so the
            // measure before it ends the first row.
            if (PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.Measures[i].PosStartX <= minScoreSpace)
            {
                rightScoreSpace = PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.Measures[i - 1].PosEndX;
                float minEdge = Mathf.Min(leftScoreSpace, SETTINGS.SCORE_IMAGE_WIDTH - rightScoreSpace);
                minEdge *= 0.92f;
                EdgeScale = SETTINGS.SCORE_IMAGE_WIDTH / (SETTINGS.SCORE_IMAGE_WIDTH - 2 * minEdge);
                return EdgeScale;
            }
        }

        // No measure wraps back, so the score is a single row and its last measure gives the right
        // edge.
        rightScoreSpace = PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.Measures[PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.Measures.Count - 1].PosEndX;
        float min_Edge = Mathf.Min(leftScoreSpace, SETTINGS.SCORE_IMAGE_WIDTH - rightScoreSpace);

        min_Edge *= 0.92f;
        EdgeScale = SETTINGS.SCORE_IMAGE_WIDTH / (SETTINGS.SCORE_IMAGE_WIDTH - 2 * min_Edge);

        return EdgeScale;
    }


    void Update()
    {
        if (ScoresContainer.localScale.x > GetEdgingScale()
            && !SingletonMonoBehavior<StudioPlayerBehaviour>.Instance.IsPlaying
            && CurrentGesture != FINGER_GESTURES.Pinch
            && CurrentGesture != FINGER_GESTURES.ManyFingers
            && !StudioMenuBehaviour.EraseModeOn)
        {
            ScoresScroller.horizontal = true;
        }
        else
        {
            ScoresScroller.horizontal = false;
        }


        if (ScoreVerticalBlocked && Input.touches.Length == 0)
        {
            ScoreVerticalBlocked = false;
            StudioPlayer.SetVerticalForScoresScroller(!StudioMenuBehaviour.EraseModeOn);
            CurrentGesture = FINGER_GESTURES.None;
        }


        // An open pop-up or a loop border being dragged cancels any gesture, so nothing is tracked
        // meanwhile.
        if (!PopupInitializer.AllPopUpsClosed() || LoopBracketBehaviour.DraggingLoopBorder != null)
        {
            CurrentGesture = FINGER_GESTURES.None;
        }
        else if (Input.touchCount == 0)
        {
            CurrentGesture = FINGER_GESTURES.None;
        }
        else if (Input.touchCount > 2)
        {
            CurrentGesture = FINGER_GESTURES.ManyFingers;
        }
        else if (Input.touchCount == 1)
        {
            // A single finger is tracked for swipes only in these menu states and outside erase
            // mode; otherwise CurrentGesture keeps its previous value.
            if (StudioMenu.CurrentState == STUDIO_MENUS.None || StudioMenu.CurrentState == STUDIO_MENUS.Main || StudioMenu.CurrentState == STUDIO_MENUS.Annotate)
            {

                if (!StudioMenuBehaviour.EraseModeOn)
                {
                    TrackSwipe(Input.GetTouch(0));
                }

            }
        }
        else
        {
            // This branch is reached only with exactly two touches.
            TrackPinch(Input.GetTouch(0), Input.GetTouch(1));
        }
    }

    void TrackPinch(Touch touch0, Touch touch1)
    {
        // A new finger, or a drop from three or more fingers to two, resets the pinch baseline
        // instead of zooming, so that first frame causes no jump.
        if (touch0.phase == TouchPhase.Began || touch1.phase == TouchPhase.Began || CurrentGesture == FINGER_GESTURES.ManyFingers)
        {
            LastPinchPos0 = touch0.position;
            LastPinchPos1 = touch1.position;
            LastPinchAnchorPos = (LastPinchPos0 + LastPinchPos1) / 2f;
            CurrentGesture = FINGER_GESTURES.Pinch;
            ScoreVerticalBlocked = true;
            StudioPlayer.SetVerticalForScoresScroller(false);
            StudioInitializer.OnPinchZoomStart();
        }
        else
        {
            // The zoom change comes from the change in finger distance since the last frame; for
            // example, going from 300 to 340 pixels gives 40 × 0.001 = 0.04, and the movement of
            // the midpoint is passed along as the pan shift.
            float initialDistance = (LastPinchPos1 - LastPinchPos0).magnitude;

            float zoomDelta = ((touch1.position - touch0.position).magnitude - initialDistance) * zoomSpeed;

            Vector2 anchorPos = ((touch1.position + touch0.position) / 2);
            Vector2 shiftVector2 = anchorPos - LastPinchAnchorPos;
            StudioInitializer.OnPinchZoom(zoomDelta, shiftVector2, GetEdgingScale());

            // The baselines advance every frame, so each call applies only the change from the
            // previous frame.
            LastPinchPos0 = touch0.position;
            LastPinchPos1 = touch1.position;
            LastPinchAnchorPos = new Vector2(anchorPos.x, anchorPos.y);
        }
    }

    void TrackSwipe(Touch touch)
    {
        // Swipes are ignored while the score is zoomed past the edge scale, where horizontal drags
        // scroll the score instead.
        if (ScoresContainer.localScale.x > GetEdgingScale())
        {
            return;
        }

        switch (touch.phase)
        {
            case TouchPhase.Began:
                swipeStartPosition = touch.position;
                swipeStartTime = Time.time;
                CurrentGesture = FINGER_GESTURES.Swipe;
                break;
            case TouchPhase.Moved:
            case TouchPhase.Stationary:
                // While the finger is still down, a swipe is tested only after SwipeTime has
                // passed; the test resets the gesture to None, so each touch yields at most one
                // swipe.
                if (CurrentGesture == FINGER_GESTURES.Swipe && Time.time - swipeStartTime > SwipeTime)
                {
                    CheckIfThereIsSwipe(swipeStartPosition, touch.position, touch.fingerId);
                }
                break;
            case TouchPhase.Ended:
                if (CurrentGesture == FINGER_GESTURES.Swipe)
                {
                    CheckIfThereIsSwipe(swipeStartPosition, touch.position, touch.fingerId);
                }
                break;

        }
    }

    void CheckIfThereIsSwipe(Vector2 startPosition, Vector2 currentPosition, int fingerId)
    {
        CurrentGesture = FINGER_GESTURES.None;

        float xShift = currentPosition.x - startPosition.x;
        float yShift = currentPosition.y - startPosition.y;
        float swipeDistance = SwipeDitance;
        // Only mostly horizontal moves count; for example, on a 1000-pixel-wide screen a 50-pixel
        // shift gives 0.05, which passes the 0.045 threshold, and in LandscapeLeft the threshold
        // drops to 0.0225.
        if (Mathf.Abs(yShift) < Mathf.Abs(xShift))
        {
            if (Screen.orientation == ScreenOrientation.LandscapeLeft)
            {
                swipeDistance /= 2f;
            }

            if (Mathf.Abs(xShift) / Screen.width > swipeDistance)
            {
                if (xShift > 0)
                {
                    OnSwipe(true, fingerId);
                }
                else
                {
                    OnSwipe(false, fingerId);
                }
            }
        }
    }

    /// <summary>
    /// A swipe is dropped during playback or while any pop-up is open; otherwise vertical scrolling
    /// stays blocked until every finger lifts, and the player is told the direction.
    /// </summary>
    void OnSwipe(bool right, int fingerId)
    {
        if (SingletonMonoBehavior<StudioPlayerBehaviour>.Instance.IsPlaying)
        {
            return;
        }

        if (!(PopupInitializer.AllPopUpsClosed()))
        {
            return;
        }

        ScoreVerticalBlocked = true;
        StudioPlayer.SetVerticalForScoresScroller(false);

        if (right)
        {
            StudioPlayer.OnHorizontalSwipe(true);
        }
        else
        {
            StudioPlayer.OnHorizontalSwipe(false);
        }
    }

}
