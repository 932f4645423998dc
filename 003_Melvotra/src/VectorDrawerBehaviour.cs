/*
 * Draws freehand annotation strokes over the score and turns each finished stroke into a model
 * line. OnPointerDown creates a temporary LineBehaviour whose LineRenderer holds points relative
 * to the pointer position at that moment. OnDrad appends points and splits the stroke into a new
 * line at sharp turns or at the page edge. OnPointerUp reparents the line, converts its points to
 * unscaled score units, passes a model Line to the annotations manager, records a Create action
 * and destroys the temporary object. A second touch turns on PinchZoomOn, which drops the stroke
 * in progress and, in paged mode, forwards pointer events to the page scroller until all touches
 * are released.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class VectorDrawerBehaviour : MonoBehaviour
{
  /// <summary>
  /// Unanchored pointer position taken at the last pointer down; GetMouse(anchored: true) subtracts
  /// it, so stroke points are relative to the line's own anchoredPosition.
  /// </summary>
  private Vector2 LocalAnchorPoint = new Vector2(-1, -1);
  /// <summary>
  /// PrevPos and PrevPrevPos are the last two accepted points, in anchored coordinates; together
  /// they give the direction of the previous segment for the turn check.
  /// </summary>
  private Vector2 PrevPos = Vector2.zero;
  private Vector2 PrevPrevPos = Vector2.zero;
  /// <summary>
  /// A drag must move more than this many camera units before a point is added.
  /// </summary>
  private float MinDistance = 5;
  private float LineWidth = 10;
  /// <summary>
  /// Turn angle in degrees above which the stroke is committed and a new line starts at the last
  /// point.
  /// </summary>
  private int MaxAngle = 45;
  public static float HighlighterOpacity = 0.4f; // the highter opacity of the highlighter color vs the same color of the pen
  public LineBehaviour LinePrefab;
  public RectTransform ScoresContainer;
  private LineBehaviour currentLine;
  private LineRenderer currentLR;
  public StudioMenuBehaviour StudioMenu;
  public AnnotationsManagerBehaviour AnnotationManager;
  bool thisIsHightlight; // if true, the adjusted color is not saved
  bool thisIsOneLine; // for cases where we move across the sheet and have an edge
  public Camera ScoresCamera;

  /// <summary>
  /// Set by a second touch and cleared only once GetTouchCount reports no touches; while set,
  /// pointer events draw nothing.
  /// </summary>
  bool PinchZoomOn = false;

  private void Start()
  {
  }

  public void StartDrawing()
  {
    // Lowering offsetMin.y by the visual instrument height makes the drawing surface extend down
    // over the instrument area.
    GetComponent<RawImage>().enabled = true;

    StudioPlayerBehaviour _studioPlayer = FindObjectOfType<StudioPlayerBehaviour>();

    GetComponent<RectTransform>().offsetMin = new Vector2(0, -_studioPlayer.VisualInstrumentsManager.GetVisualInstrumentHeight());
  }

  IEnumerator CheckPinchZoomEndCoroutine()
  {
    // Waits one frame so the touch state reflects the release before the pinch flag is cleared.
    yield return null;

    if (GetTouchCount() == 0)
    {
      PinchZoomOn = false;
    }
  }

  IEnumerator SendEventToPScrollerCoroutine(int myEvent)
  {
    // Event codes: 0 is pointer down, 1 is drag, 2 is pointer up; pointer up is sent one frame
    // later, and the pinch ends only if no touch remains.
    if (myEvent == 0)
      AnnotationManager.StudioInitializer.StudioPlayer.PScroller.OnPointerDown();
    else if (myEvent == 1)
      AnnotationManager.StudioInitializer.StudioPlayer.PScroller.OnDrag();
    else if (myEvent == 2)
    {
      yield return null;
      AnnotationManager.StudioInitializer.StudioPlayer.PScroller.OnPointerUp();

      if (GetTouchCount() == 0)
      {
        PinchZoomOn = false;
      }
    }
  }

  public void OnPointerDown()
  {
    if (PinchZoomOn)
    {
      if (StudioInitializerBehaviour.PPagingOn)
        StartCoroutine(SendEventToPScrollerCoroutine(0));
      return;
    }

    // A second finger turns the gesture into a pinch; the stroke in progress is destroyed
    // immediately instead of being committed.
    if (GetTouchCount() > 1) // pinch zoom
    {
      Debug.Log("Starting pinch     zoom");
      PinchZoomOn = true;
      currentLR = null;
      if (currentLine != null)
        DestroyImmediate(currentLine.gameObject); ;

      currentLine = null;

      if (StudioInitializerBehaviour.PPagingOn)
        StartCoroutine(SendEventToPScrollerCoroutine(0));
      return;
    }

    // Ignores a new press while a stroke is still in progress; OnPointerUp clears both fields.
    if (currentLR != null || currentLine != null)
      return;

    Vector2 _prevPos;

    if (StudioInitializerBehaviour.PPagingOn)
    {
      Vector2 pointerImagePosition;
      RectTransformUtility.ScreenPointToLocalPointInRectangle(AnnotationManager.PScroller.CurPage.ScalableContainer, Input.mousePosition, ScoresCamera, out pointerImagePosition);

      // In paged mode a stroke can start only inside the current page, which is SCORE_IMAGE_WIDTH
      // wide and as tall as the page container, both centred on zero; a press outside makes the
      // active zone blink and starts no line.
      if (pointerImagePosition.x > -SETTINGS.SCORE_IMAGE_WIDTH / 2 && pointerImagePosition.x < SETTINGS.SCORE_IMAGE_WIDTH / 2 &&
      pointerImagePosition.y > -AnnotationManager.PScroller.CurPage.ScalableContainer.sizeDelta.y / 2 && pointerImagePosition.y < AnnotationManager.PScroller.CurPage.ScalableContainer.sizeDelta.y / 2)
      {
      }
      else
      {
        AnnotationManager.PScroller.GetComponent<ImageBlinkerBehaviour>().BlickActiveZone();
        return;
      }
    }

    // Moves the last point from the old anchor frame into the new one. Example: old anchor
    // (100,100) and PrevPos (20,0) give the absolute point (120,100); with a new pointer at
    // (125,100) the result is (-5,0). A continued stroke uses this so it joins the previous
    // segment.
    _prevPos = PrevPos + new Vector2(LocalAnchorPoint.x, LocalAnchorPoint.y) - GetMouse(anchored: false);

    LocalAnchorPoint = GetMouse(anchored: false);

    currentLine = Instantiate(LinePrefab);
    currentLine.transform.SetParent(GetComponent<RectTransform>());
    currentLine.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
    // z coordinate - prevents a bug where touching the same space between lines on the canvas makes them flicker between each other due to them being the same local z pos
    float _zpos = -2 + AnnotationManager.currentLineBehaviours.Count * 0.001f;
    currentLine.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, _zpos);
    // The line is anchored at the unanchored pointer, which is also the new LocalAnchorPoint, so
    // the first anchored point is (0,0) when the stroke is not continued.
    currentLine.GetComponent<RectTransform>().anchoredPosition = GetMouse(anchored: false);

    currentLine.AnnotationManager = FindObjectOfType<AnnotationsManagerBehaviour>();

    currentLR = currentLine.MyLineRenderer;
    // Current zoom of the page or of the score container; the on-screen width is multiplied by it
    // here, and OnPointerUp divides points and width by it again.
    float _modByScoreScale = StudioInitializerBehaviour.PPagingOn ? AnnotationManager.PScroller.CurPage.ContainerScale : ScoresContainer.localScale.x;

    Color _color = StudioMenu.GetLineColor();
    LineWidth = StudioMenu.GetLineWidth() * _modByScoreScale;
    // A colour with alpha below 1 marks the highlighter; it gets the highlighter material, and its
    // saved alpha is replaced in OnPointerUp.
    if (_color.a < 1)
    {
      thisIsHightlight = true;
      currentLR.sharedMaterial = currentLine.HighlighterMaterial;
    }
    else
      thisIsHightlight = false;

    currentLR.startWidth = LineWidth;
    currentLR.endWidth = LineWidth;
    currentLR.startColor = _color;
    currentLR.endColor = _color;
    currentLR.positionCount = 2;
    Vector2 _mouse = GetMouse();

    // A continued stroke starts both points at the end of the previous segment rather than at the
    // pointer; setting PrevPos and PrevPrevPos equal makes the first turn check see an angle of 0.
    if (thisIsOneLine)
    {
      currentLR.SetPosition(0, _prevPos);
      currentLR.SetPosition(1, _prevPos);
      PrevPos = _prevPos;
      PrevPrevPos = _prevPos;
    }
    else
    {
      currentLR.SetPosition(0, _mouse);
      currentLR.SetPosition(1, _mouse);
      PrevPos = _mouse;
      PrevPrevPos = _mouse;
    }
  }

  public void OnDrad()
  {
    if (PinchZoomOn)
    {
      if (StudioInitializerBehaviour.PPagingOn)
        StartCoroutine(SendEventToPScrollerCoroutine(1));
      return;
    }


    if (currentLine == null)
      return;

    Vector2 _mouse;

    // If the pointer leaves the current page in paged mode, the stroke gets this last point, is
    // committed, and the active zone blinks; later drags return early because currentLine is then
    // null.
    if (StudioInitializerBehaviour.PPagingOn)
    {
      Vector2 pointerImagePosition;
      RectTransformUtility.ScreenPointToLocalPointInRectangle(AnnotationManager.PScroller.CurPage.ScalableContainer, Input.mousePosition, ScoresCamera, out pointerImagePosition);

      if (pointerImagePosition.x > -SETTINGS.SCORE_IMAGE_WIDTH / 2 && pointerImagePosition.x < SETTINGS.SCORE_IMAGE_WIDTH / 2 &&
      pointerImagePosition.y > -AnnotationManager.PScroller.CurPage.ScalableContainer.sizeDelta.y / 2 && pointerImagePosition.y < AnnotationManager.PScroller.CurPage.ScalableContainer.sizeDelta.y / 2)
      {
      }
      else
      {
        _mouse = GetMouse();

        currentLR.positionCount++;
        currentLR.SetPosition(currentLR.positionCount - 1, _mouse);
        PrevPrevPos = PrevPos;
        PrevPos = _mouse;
        OnPointerUp();
        AnnotationManager.PScroller.GetComponent<ImageBlinkerBehaviour>().BlickActiveZone();
        return;
      }
    }

    _mouse = GetMouse();
    // Example: with MinDistance 5, a move of 4 units is ignored and the point is not stored, so
    // small moves add up until one move exceeds the threshold.
    if ((_mouse - PrevPos).magnitude > MinDistance)
    {
      float angle;
      // Equal previous points mean no earlier segment exists, so the first segment never triggers
      // a split.
      if (PrevPrevPos == PrevPos)
      {
        angle = 0;
      }
      else
        angle = Vector3.Angle(new Vector3(PrevPos.x - PrevPrevPos.x, PrevPos.y - PrevPrevPos.y, 0), new Vector3(_mouse.x - PrevPos.x, _mouse.y - PrevPos.y, 0));

      // A sharp turn commits the current line, then starts a new line whose first point is the end
      // of the old one (thisIsOneLine makes OnPointerDown use that point). The current pointer
      // position is not added here; a later drag adds it.
      if (angle > MaxAngle)
      {
        thisIsOneLine = true;
        OnPointerUp();
        OnPointerDown();
        thisIsOneLine = false;
        return;
      }

      currentLR.positionCount++;
      currentLR.SetPosition(currentLR.positionCount - 1, _mouse);
      PrevPrevPos = PrevPos;
      PrevPos = _mouse;
    }
  }

  public void OnPointerUp()
  {
    if (PinchZoomOn)
    {
      // In paged mode the pinch release goes to the scroller; otherwise the flag is checked again
      // next frame. Either way, the pinch ends only when no touch remains.
      if (StudioInitializerBehaviour.PPagingOn)
        StartCoroutine(SendEventToPScrollerCoroutine(2));
      else
        StartCoroutine(CheckPinchZoomEndCoroutine());

      return;

    }

    if (currentLine == null)
      return;

    float _modByScoreScale = StudioInitializerBehaviour.PPagingOn ? AnnotationManager.PScroller.CurPage.ContainerScale : ScoresContainer.localScale.x;

    currentLine.ResetCollider();
    if (StudioInitializerBehaviour.PPagingOn)
    {
      // Anchors are set to the top-left of the page container. The world position is saved first
      // and restored afterwards, so changing the anchors does not move the line on screen.
      currentLine.GetComponent<RectTransform>().SetParent(AnnotationManager.PScroller.CurPage.ScalableContainer); // set to the page's scalable container

      Vector3 _newPos = currentLine.GetComponent<RectTransform>().position;
      currentLine.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
      currentLine.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);
      currentLine.GetComponent<RectTransform>().position = _newPos; // set new worldspace pos
    }
    else
      currentLine.GetComponent<RectTransform>().SetParent(ScoresContainer);

    Vector3 _pos = currentLine.GetComponent<RectTransform>().position;

    // z coordinate - prevents a bug where touching the same space between lines on the canvas makes them flicker between each other due to them being the same local z pos
    float _newZpos = -2 + AnnotationManager.currentLineBehaviours.Count * 0.001f;
    _pos.z = _newZpos;
    currentLine.GetComponent<RectTransform>().position = _pos;

    List<Vector2> _positions = new List<Vector2>();
    int positionCount = currentLR.positionCount;
    for (int i = 0; i < positionCount; i++)
    {
      // Points are divided by the zoom so the model stores unscaled coordinates. Example: at zoom
      // 2, a point at (40,10) is stored as (20,5).
      _positions.Add(new Vector2(currentLR.GetPosition(i).x / _modByScoreScale, currentLR.GetPosition(i).y / _modByScoreScale));
    }

    Color _lineColor = currentLR.startColor;
    // Highlighter strokes are saved with alpha HighlighterOpacity instead of the alpha they were
    // drawn with.
    if (thisIsHightlight) _lineColor.a = HighlighterOpacity;

    Melvotra.Model.Studio.Line _toAdd;
    if (StudioInitializerBehaviour.PPagingOn)
    {
      float _height = 0;
      // Adds the unscaled heights of the pages from the last one down to the current PageId,
      // inclusive, to the stored y. Example: with heights [1000, 1200, 900] and current page 1,
      // 900 + 1200 = 2100 is added.
      for (int i = AnnotationManager.PScroller.PageContainerUnscaledHeight.Count - 1; i >= AnnotationManager.PScroller.CurPage.PageId; i--)
      {
        _height += AnnotationManager.PScroller.PageContainerUnscaledHeight[i];
      }

      _toAdd = new Melvotra.Model.Studio.Line(new Vector2(currentLine.GetComponent<RectTransform>().anchoredPosition.x, currentLine.GetComponent<RectTransform>().anchoredPosition.y + _height), currentLR.startWidth / _modByScoreScale, _lineColor, _positions);
    }
    else
      _toAdd = new Melvotra.Model.Studio.Line(currentLine.GetComponent<RectTransform>().anchoredPosition, currentLR.startWidth / _modByScoreScale, _lineColor, _positions);

    AnnotationManager.AddNewLineToSheet(_toAdd);


    if (StudioInitializerBehaviour.PPagingOn)
    {
      AnnotationManager.PScroller.CurPage.UpdatePageAnnotations();
    }

    // Records the new line as a Create action in the studio menu.
    BasicObjects.Instance.StudioMenu.AddAction(new Melvotra.Model.Studio.APAction(Melvotra.Model.Studio.AP_ACTION_TYPE.Create, null, _toAdd, null, null, Vector2.zero));

    // Clearing both fields lets the next press get past the guard in OnPointerDown; the temporary
    // drawing object is destroyed once its data has been handed over.
    currentLR = null;
    Destroy(currentLine.gameObject);
    currentLine = null;
  }

  public void EndDrawing()
  {
    GetComponent<RawImage>().enabled = false;
  }

  private int GetTouchCount()
  {
    // Touches take priority; with no touches, a held left mouse button counts as one.
    if (Input.touchCount > 0) return Input.touchCount;
    else if (Input.GetMouseButton(0)) return 1;
    return 0;
  }

  private void Update()
  {
  }

  private Vector2 GetMouse(bool anchored = true)
  {
    // Maps screen pixels to camera units, with CAMERA_SCREEN_WIDTH across the screen and the same
    // factor on y. Example: on a 1920x1080 screen, both axes are multiplied by CAMERA_SCREEN_WIDTH
    // / 1920.
    Vector2 _mousePosition = new Vector2(Input.mousePosition.x / Screen.width * SETTINGS.CAMERA_SCREEN_WIDTH, (Input.mousePosition.y / Screen.height * (SETTINGS.CAMERA_SCREEN_WIDTH * Screen.height / Screen.width)));
    return anchored ? _mousePosition - new Vector2(LocalAnchorPoint.x, LocalAnchorPoint.y) : _mousePosition;
  }
}
