/*
 * Lets the user edit the annotations drawn over the current score: dragging new or existing
 * annotations onto score lines, painting freehand marker strokes, and erasing annotations under
 * the pointer. A single EditingMode value gates every public entry point and pointer callback, and
 * each mode change also sets which annotation types are editable and notifies listeners. Edits are
 * recorded as diffs in the shared AnnotationUndoManager. When editing is enabled, a copy of the
 * annotation sheet is taken. The score's sheet is later rebuilt from that copy plus all recorded
 * diffs. Undo and redo replay single diffs back onto the live annotation objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Melvotra.Framework;
using Melvotra.Model.Studio;
using Melvotra.NewStudio.Utils;
using Melvotra.ScorePlayer.Drawing;
using Melvotra.ScorePlayer.Drawing.Annotations;
using Melvotra.ScorePlayer.Pooling;
using Melvotra.ScorePlayer.Utils;
using Melvotra.UI.Components;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Melvotra.ScorePlayer.Editing
{
    /// <summary>
    /// Singleton that receives the UI drag and pointer events itself, so painting and erasing are
    /// driven by the events that reach this object's raycast area.
    /// </summary>
    public class ScoreAnnotationsEditor : SingletonMonoBehavior<ScoreAnnotationsEditor>,
        IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
    {
        /// <summary>
        /// Raised after EditingMode and EditableAnnotations have both been updated, so listeners
        /// see a consistent pair.
        /// </summary>
        [HideInInspector] public UnityEvent<EditingMode> EditingModeChanged = new UnityEvent<EditingMode>();

        [SerializeField] private Image _bgBlocker;
        [SerializeField] private RectTransform _eraserTool;
        [SerializeField] private RectTransform _acceptedArea;
        /// <summary>
        /// Copy of the sheet taken when editing was enabled. Every rebuild starts from this copy
        /// and replays the recorded diffs, rather than adding edits to the live sheet.
        /// </summary>
        private AnnotationSheet _annotationSheetBeforeEdit;
        private Color _paintColor;
        private float _paintSize;

        /// <summary>
        /// Screen position of the last point added to the current stroke, used as the distance
        /// origin for the next point.
        /// </summary>
        private Vector3 _lastMarkerScreenPoint;
        /// <summary>
        /// Direction of the last accepted stroke segment. It is zero until the first segment of a
        /// stroke exists, which disables the corner check for that segment.
        /// </summary>
        private Vector2 _lastMarkerVector;

        /// <summary>
        /// Set only by SetEditingMode, from a fixed table per mode.
        /// </summary>
        public AnnotationTypeFlags EditableAnnotations { get; private set; }
        public EditingMode EditingMode { get; private set; }
        private AnnotationBaseBehaviour _currentlyEditedAnnotation;
        private RectTransform _containerRectTransform;
        private RectTransform _bgBlockerRectTransform;
        /// <summary>
        /// World-space offset from the pointer to the dragged annotation, captured at drag start so
        /// the annotation keeps its grab point.
        /// </summary>
        private Vector2 _mouseOffset;
        /// <summary>
        /// Diff opened by StartAnnotationEdit and closed by FinalizeAnnotationEdit.
        /// StopEditingCurrentAnnotation clears it.
        /// </summary>
        private AnnotationEditDiff _currentEditDiff;
        private Tween _flashBgBlockerTween;
        private CanvasRenderer _drawingAreaCanvasRenderer;
        private UiRaycastCollider _drawingAreaRaycastBlocker;

        protected override void CustomAwake()
        {
            base.CustomAwake();
            _containerRectTransform = TransformUtils.GetRectTransform(this);
            _bgBlockerRectTransform = _bgBlocker.rectTransform;
            // Starts in Disabled. HandleAnnotationSaving returns early while no sheet or score is
            // loaded, so this is safe before a score exists.
            ToggleEditing(false);
        }

        public void ToggleEditing(bool enable)
        {
            // Must run before the history reset. When disabling, the sheet is rebuilt from the
            // diffs that the reset would discard. When enabling, the backup is taken first, so the
            // fresh history applies to that backup.
            HandleAnnotationSaving(enable);
            LazySingleton<AnnotationUndoManager>.Instance.ResetHistory();
            // Its internal UpdateCurrentAnnotationSheet call does nothing now, because the history
            // was just emptied. It briefly switches to DefaultEdit, which the next call overrides.
            ResetAnnotationEditingMode();

            SetEditingMode(enable ? EditingMode.DefaultEdit : EditingMode.Disabled);
        }

        /// <summary>
        /// Enabling snapshots the sheet. Disabling writes the edited sheet back. Either is skipped
        /// when the manager, sheet or score is missing.
        /// </summary>
        private void HandleAnnotationSaving(bool enable)
        {
            var scorePlayerManager = ScorePlayerManager.Instance;
            if (scorePlayerManager is null || scorePlayerManager.CurrentAnnotationSheet is null ||
                scorePlayerManager.Score is null)
            {
                return;
            }

            if (enable)
            {
                BackupCurrentAnnotationSheet();
                return;
            }

            UpdateCurrentAnnotationSheet();
        }

        public void BackupCurrentAnnotationSheet()
        {
            _annotationSheetBeforeEdit = ScorePlayerManager.Instance.CurrentAnnotationSheet.GetCopy();
        }

        /// <summary>
        /// Replays the whole undo history onto a fresh copy of the backup and stores the result in
        /// the score's sheet list at the active annotation index. It is called after every finished
        /// edit through StopEditingCurrentAnnotation, so the score always reflects the history so
        /// far.
        /// </summary>
        public void UpdateCurrentAnnotationSheet()
        {
            var scorePlayerManager = ScorePlayerManager.Instance;
            if (_annotationSheetBeforeEdit is null || scorePlayerManager is null ||
                scorePlayerManager.CurrentAnnotationSheet is null || scorePlayerManager.Score is null)
            {
                return;
            }

            // With no recorded diffs, and none undone, the current sheet is left untouched. When
            // every edit was undone, the rebuild below restores the pre-edit backup.
            if (LazySingleton<AnnotationUndoManager>.Instance.AmountOfUndoDiffs <= 0 &&
                LazySingleton<AnnotationUndoManager>.Instance.AmountOfRedoDiffs <= 0)
            {
                return;
            }

            // Copying again keeps the backup unchanged, so later rebuilds start from the same
            // base.
            AnnotationSheet newAnnotationSheet = _annotationSheetBeforeEdit.GetCopy();
            LazySingleton<AnnotationUndoManager>.Instance.ApplyAllEditsToAnnotationSheet(newAnnotationSheet);
            ScorePlayerManager.Instance.CurrentPlayScoreData.Score.AnnotationSheets[
                    ScorePlayerManager.Instance.CurrentPlayScoreData.AnnotationIndex]
                = newAnnotationSheet;
        }

        public void SetMarkerColor(Color color)
        {
            _paintColor = color;
        }

        /// <summary>
        /// Only reachable from DefaultEdit. Any annotation being edited is stopped before the
        /// drawing area is enabled.
        /// </summary>
        public void BeginPaintingMode()
        {
            if (EditingMode != EditingMode.DefaultEdit)
            {
                return;
            }

            ResetAnnotationEditingMode();

            CreatePaintingArea();
            SetEditingMode(EditingMode.ReadyToPaint);
        }

        public void EndPaintingMode()
        {
            if (EditingMode != EditingMode.Painting && EditingMode != EditingMode.ReadyToPaint)
            {
                return;
            }

            ResetAnnotationEditingMode();
        }

        /// <summary>
        /// Each drag step either extends the current stroke or erases whatever lies under the
        /// pointer. Other modes ignore drags.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            if (EditingMode == EditingMode.Painting)
            {
                PaintNewPoint();
                return;
            }

            if (EditingMode == EditingMode.DeletingAnnotations)
            {
                DeleteAnnotations();
                return;
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Pointer-down normally starts the stroke already. This covers a pointer-down that
            // found no score line and left the mode at ReadyToPaint. There is no return, but after
            // BeginPainting the mode is Painting or ReadyToPaint, so the delete branch below
            // cannot run.
            if (EditingMode == EditingMode.ReadyToPaint)
            {
                BeginPainting();
            }

            if (EditingMode == EditingMode.DeletingAnnotations)
            {
                DeleteAnnotations();
                return;
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (EditingMode == EditingMode.Painting)
            {
                EndPainting();
                return;
            }

            if (EditingMode == EditingMode.DeletingAnnotations)
            {
                EndDeleting();
                return;
            }
        }

        private void EndDeleting()
        {
            _eraserTool.gameObject.SetActive(false);
        }

        /// <summary>
        /// With no stroke in progress, for example in ReadyToPaint, this does nothing. Otherwise
        /// the stroke's diff is closed, the sheet is rebuilt, and the mode goes back to
        /// ReadyToPaint so the next press starts a new stroke.
        /// </summary>
        private void EndPainting()
        {
            if (_currentlyEditedAnnotation == null)
            {
                return;
            }

            LazySingleton<AnnotationUndoManager>.Instance.FinalizeAnnotationEdit(_currentEditDiff,
                _currentlyEditedAnnotation);
            StopEditingCurrentAnnotation();

            SetEditingMode(EditingMode.ReadyToPaint);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Starting the stroke on press rather than on drag lets a single click leave a mark.
            if (EditingMode == EditingMode.ReadyToPaint)
            {
                BeginPainting();
                return;
            }

            if (EditingMode == EditingMode.DeletingAnnotations)
            {
                DeleteAnnotations();
                return;
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (EditingMode == EditingMode.Painting)
            {
                EndPainting();
                return;
            }

            if (EditingMode == EditingMode.DeletingAnnotations)
            {
                EndDeleting();
                return;
            }
        }

        /// <summary>
        /// The mode is set before the drawing area is created, so pointer events over the area run
        /// DeleteAnnotations from the first press.
        /// </summary>
        public void BeginDeleteAnnotationMode()
        {
            if (EditingMode != EditingMode.DefaultEdit)
            {
                return;
            }

            ResetAnnotationEditingMode();
            SetEditingMode(EditingMode.DeletingAnnotations);
            CreatePaintingArea();
        }

        public void EndDeletingAnnotationMode()
        {
            if (EditingMode != EditingMode.DeletingAnnotations)
            {
                return;
            }

            ResetAnnotationEditingMode();
        }

        public void SetPaintSize(float size)
        {
            _paintSize = size;
        }

        /// <summary>
        /// Adds the two components to the accepted area only if the cached references are empty.
        /// DestroyPaintingArea removes them again when a paint or erase mode ends.
        /// </summary>
        private void CreatePaintingArea()
        {
            if (_drawingAreaCanvasRenderer == null)
            {
                _drawingAreaCanvasRenderer = _acceptedArea.gameObject.AddComponent<CanvasRenderer>();
            }

            if (_drawingAreaRaycastBlocker == null)
            {
                _drawingAreaRaycastBlocker = _acceptedArea.gameObject.AddComponent<UiRaycastCollider>();
            }
        }

        private void Update()
        {
            // Keeps the accepted area the same size as the score container every frame, so the
            // legal drawing region follows the rendered score.
            _acceptedArea.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
                ScorePlayerManager.Instance.ScoreRenderer.ContainerRectTransform.rect.height);
            _acceptedArea.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
                ScorePlayerManager.Instance.ScoreRenderer.ContainerRectTransform.rect.width);

            // While the button is held during painting, leaving the legal area flashes the blocker
            // and ends the stroke. In ReadyToPaint, EndPainting returns at once and the flash
            // guard prevents restarting the tween each frame.
            if (Input.GetMouseButton(0) && EditingMode is EditingMode.Painting or EditingMode.ReadyToPaint &&
                !IsScreenPointInsideLegalArea(Input.mousePosition))
            {
                FlashBgBlocker();
                EndPainting();
            }
        }

        /// <summary>
        /// Creates a pooled annotation that matches the kind of palette item dragged. It gives the
        /// annotation blank data at the origin, places it at the palette item's position, and then
        /// follows the pointer. It is not placed on a score line until AnnotationDragEnded.
        /// </summary>
        public void BeginNewAnnotationDrag(DraggableAnnotationBase draggableAnnotation)
        {
            if (EditingMode != EditingMode.DefaultEdit)
            {
                return;
            }

            StopEditingCurrentAnnotation();

            var scoreData = new ScoreLineData
            {
                Container = _containerRectTransform,
                ScaleProvider = ScorePlayerManager.Instance.ScoreRenderer
            };

            AnnotationBaseBehaviour annotationBaseBehaviour;

            switch (draggableAnnotation)
            {
                case BasicDraggableAnnotation basicDraggableAnnotation:
                    BasicAnnotationBehaviour basicAnnotation =
                        PersistentSingletonPrefab<StudioPoolingManager>.Instance.AnnotationsPooler
                            .GetBasicAnnotation();
                    annotationBaseBehaviour = basicAnnotation;
                    var basicData = new Annotation(basicDraggableAnnotation.ImageId, Vector2.zero);
                    basicAnnotation.Setup(scoreData, basicData);
                    basicAnnotation.UpdateSpriteSize();
                    break;

                case CommentDraggableAnnotation:
                    CommentAnnotationBehaviour commentAnnotation =
                        PersistentSingletonPrefab<StudioPoolingManager>.Instance.AnnotationsPooler
                            .GetCommentAnnotation();
                    annotationBaseBehaviour = commentAnnotation;
                    // The comment number is computed from the current sheet, so it depends on the
                    // boxes already on it.
                    int commentNumber =
                        ScoreAnnotationUtils.GetNewCommentBoxNumber(ScorePlayerManager.Instance
                            .CurrentAnnotationSheet);
                    var commentData = new CommentBox(Vector2.zero, commentNumber, "", "", 40, _paintColor, 30, _paintColor, 498, false);
                    commentAnnotation.Setup(scoreData, commentData);
                    break;

                case TextFieldDraggableAnnotation:
                    TextFieldAnnotationBehaviour textFieldAnnotation =
                        PersistentSingletonPrefab<StudioPoolingManager>.Instance.AnnotationsPooler
                            .GetTextAnnotation();
                    annotationBaseBehaviour = textFieldAnnotation;
                    var textData = new TextAnnotation("", Vector2.zero, 50, _paintColor);
                    textFieldAnnotation.Setup(scoreData, textData);
                    break;

                default:
                    // Any other draggable subtype is unsupported and fails loudly instead of
                    // creating nothing.
                    throw new ArgumentOutOfRangeException();
            }

            Vector2 startScreenPos = draggableAnnotation.RectTransform.position;

            annotationBaseBehaviour.RectTransform.position = startScreenPos;
            StartAnnotationEditing(annotationBaseBehaviour, EditingMode.DraggingAnnotation);
        }

        /// <summary>
        /// Returns false when not in DefaultEdit, so the caller can tell that the drag was refused.
        /// </summary>
        public bool BeginDraggingExistingAnnotation(AnnotationBaseBehaviour annotation)
        {
            if (EditingMode != EditingMode.DefaultEdit)
            {
                return false;
            }

            StopEditingCurrentAnnotation();
            StartAnnotationEditing(annotation, EditingMode.DraggingAnnotation);
            return true;
        }

        /// <summary>
        /// DragAnnotation and EndDraggingAnnotation also return false outside DraggingAnnotation,
        /// which lets callers ignore stray events.
        /// </summary>
        public bool DragAnnotation()
        {
            if (EditingMode != EditingMode.DraggingAnnotation)
            {
                return false;
            }

            UpdateDraggedAnnotationPosition();
            return true;
        }

        public bool EndDraggingAnnotation()
        {
            if (EditingMode != EditingMode.DraggingAnnotation)
            {
                return false;
            }

            AnnotationDragEnded();
            return true;
        }

        /// <summary>
        /// Ignored while a flash is still running. Six yoyo loops of 0.1 s make three out-and-back
        /// pulses, about 0.6 s in total. The blocker is reset to white whenever the tween is
        /// killed.
        /// </summary>
        private void FlashBgBlocker()
        {
            if (_flashBgBlockerTween != null && _flashBgBlockerTween.IsActive())
            {
                return;
            }

            _flashBgBlockerTween?.Kill(false);
            _flashBgBlockerTween = _bgBlocker.DOColor(new Color(0.5f, 0.5f, 0.7f), 0.1f)
                .SetEase(Ease.InOutCirc)
                .SetLoops(6, LoopType.Yoyo)
                .OnKill(() => _bgBlocker.color = Color.white);
        }

        /// <summary>
        /// The offset is captured after the annotation has been positioned, so the later drag
        /// updates keep the pointer at the same spot on it.
        /// </summary>
        private void StartAnnotationEditing(AnnotationBaseBehaviour annotation, EditingMode editingMode)
        {
            SetEditedAnnotation(annotation, editingMode);
            annotation.StartEditing();
            _mouseOffset = GetMouseOffset(annotation.RectTransform.position);
        }

        /// <summary>
        /// The previous annotation is stopped first, which also rebuilds the sheet, before the new
        /// one becomes current.
        /// </summary>
        private void SetEditedAnnotation(AnnotationBaseBehaviour annotation, EditingMode editingMode)
        {
            StopEditingCurrentAnnotation();
            _currentlyEditedAnnotation = annotation;

            SetEditingMode(editingMode);
        }

        /// <summary>
        /// Maps the annotation's world position back to screen space to find the score line under
        /// it. If there is none, the annotation is dropped with a flash and is not added to any
        /// line. Otherwise, opening the diff before AddNewAnnotation and finalizing it after lets
        /// the diff record the state before and after the placement.
        /// </summary>
        private void AnnotationDragEnded()
        {
            Vector2 screenPos =
                ScorePlayerManager.Instance.ScoreRenderer.ScoreRenderingCamera.WorldToScreenPoint(
                    _currentlyEditedAnnotation.transform.position);
            var (scoreLine, raycastResult) = GetParentScoreLineAtScreenPos(screenPos);

            if (scoreLine == null || raycastResult == null)
            {
                FlashBgBlocker();
                StopEditingCurrentAnnotation();
                return;
            }

            _currentEditDiff = LazySingleton<AnnotationUndoManager>.Instance.StartAnnotationEdit(
                _currentlyEditedAnnotation);
            scoreLine.AddNewAnnotation(_currentlyEditedAnnotation, raycastResult.Value.screenPosition,
                ScorePlayerManager.Instance.ScoreRenderer.ScoreRenderingCamera);
            LazySingleton<AnnotationUndoManager>.Instance.FinalizeAnnotationEdit(_currentEditDiff,
                _currentlyEditedAnnotation);
            StopEditingCurrentAnnotation();
        }

        private void SetEditingMode(EditingMode editingMode)
        {
            EditingMode = editingMode;

            // Dragging allows only Basic. Painting modes allow none. Deleting allows All. Any mode
            // missing from this table throws.
            EditableAnnotations = EditingMode switch
            {
                EditingMode.Disabled => AnnotationTypeFlags.None,
                EditingMode.DefaultEdit => AnnotationTypeFlags.Basic
                                           | AnnotationTypeFlags.TextField
                                           | AnnotationTypeFlags.Comment,

                EditingMode.DraggingAnnotation => AnnotationTypeFlags.Basic,
                EditingMode.ReadyToPaint => AnnotationTypeFlags.None,
                EditingMode.Painting => AnnotationTypeFlags.None,
                EditingMode.DeletingAnnotations => AnnotationTypeFlags.All,
                _ => throw new ArgumentOutOfRangeException()
            };

            EditingModeChanged.Invoke(EditingMode);
        }

        /// <summary>
        /// Rebuilds the sheet before resetting the mode. StopEditing runs only when an annotation
        /// is actually being edited.
        /// </summary>
        private void StopEditingCurrentAnnotation()
        {
            UpdateCurrentAnnotationSheet();

            SetEditingMode(EditingMode.DefaultEdit);
            _currentEditDiff = null;

            if (_currentlyEditedAnnotation == null)
            {
                return;
            }

            _currentlyEditedAnnotation.StopEditing();
            _currentlyEditedAnnotation = null;
        }

        private void ResetAnnotationEditingMode()
        {
            _eraserTool.gameObject.SetActive(false);
            DestroyPaintingArea();

            StopEditingCurrentAnnotation();
        }

        /// <summary>
        /// Example: an annotation at world (10,5) grabbed with the pointer at (8,5) stores an
        /// offset of (2,0). Moving the pointer to (20,7) then places the annotation at (22,7).
        /// </summary>
        private void UpdateDraggedAnnotationPosition()
        {
            Vector2 mousePos =
                ScorePlayerManager.Instance.ScoreRenderer.ScoreRenderingCamera.ScreenToWorldPoint(Input.mousePosition);
            _currentlyEditedAnnotation.RectTransform.position = mousePos + _mouseOffset;
        }

        private Vector2 GetMouseOffset(Vector3 startPos)
        {
            Vector2 mousePos =
                ScorePlayerManager.Instance.ScoreRenderer.ScoreRenderingCamera.ScreenToWorldPoint(Input.mousePosition);
            return (Vector2)startPos - mousePos;
        }

        /// <summary>
        /// Shows the eraser at the pointer, placed on the container's plane, and deletes every
        /// annotation found in the parents of any UI element hit at that position. The hits are
        /// collected into a list before any deletion runs.
        /// </summary>
        private void DeleteAnnotations()
        {
            _eraserTool.gameObject.SetActive(true);

            RectTransformUtility.ScreenPointToWorldPointInRectangle(_containerRectTransform, Input.mousePosition,
                ScorePlayerManager.Instance.ScoreRenderer.ScoreRenderingCamera, out Vector3 pos);
            _eraserTool.position = pos;

            UiUtils.GetAllRaycastHitsAtScreenPosition(Input.mousePosition)
                .Select(raycastResult => raycastResult.gameObject.GetComponentInParent<AnnotationBaseBehaviour>())
                .Where(annotation => annotation != null)
                .ToList()
                .ForEach(annotationBehaviour => annotationBehaviour.Delete(true));
        }

        /// <summary>
        /// Points closer than 5 units, after multiplying the screen distance by the annotation's
        /// scale, are skipped. With a scale of 2, a 3-pixel move gives 6 and is kept. A turn of
        /// more than 45 degrees closes the current stroke and starts a new one at the last point.
        /// For example, a previous segment of (10,0) and a new one of (0,10) form a 90-degree
        /// angle, which splits the stroke.
        /// </summary>
        private void PaintNewPoint()
        {
            if ((Input.mousePosition - _lastMarkerScreenPoint).magnitude * _currentlyEditedAnnotation.Scale < 5f)
            {
                return;
            }

            Vector2 newMarkerVector = Input.mousePosition - _lastMarkerScreenPoint;
            // True once a previous segment vector exists. The first segment of a stroke is never
            // split.
            bool isFirstMarkerSet = _lastMarkerVector != Vector2.zero;
            float markerVectorAngle = Vector2.Angle(_lastMarkerVector, newMarkerVector);

            if (isFirstMarkerSet && markerVectorAngle > 45f)
            {
                LazySingleton<AnnotationUndoManager>.Instance.FinalizeAnnotationEdit(_currentEditDiff,
                    _currentlyEditedAnnotation);
                // The new stroke gets the corner point as its extra start point, so the two
                // strokes meet without a gap.
                BeginPainting(_lastMarkerScreenPoint);
                return;
            }

            _lastMarkerVector = newMarkerVector;
            _lastMarkerScreenPoint = Input.mousePosition;

            ((MarkerAnnotationBehaviour)_currentlyEditedAnnotation).AddScreenPoint(_lastMarkerScreenPoint, -1);
        }

        /// <summary>
        /// Stops any current edit, and gives up, staying in ReadyToPaint, if no score line lies
        /// under the pointer. Otherwise it builds a pooled marker and attaches it to that line. It
        /// registers the creation and opens an edit diff, which EndPainting or a corner split later
        /// finalizes.
        /// </summary>
        private void BeginPainting(Vector2? extraStartScreenSpacePoint = null)
        {
            StopEditingCurrentAnnotation();

            var (scoreLine, raycastHit) = GetParentScoreLineAtScreenPos(Input.mousePosition);
            if (scoreLine == null || raycastHit == null)
            {
                SetEditingMode(EditingMode.ReadyToPaint);
                return;
            }

            MarkerAnnotationBehaviour mouseMarker =
                PersistentSingletonPrefab<StudioPoolingManager>.Instance.AnnotationsPooler.GetMarkerAnnotation();

            // Two points 0.001 apart give the new line two distinct points before the pointer
            // moves.
            List<Vector2> points = new List<Vector2> {Vector2.zero, Vector2.zero + Vector2.right * 0.001f};
            var data = new Line(Vector2.zero, _paintSize, _paintColor, points);
            var scoreData = new ScoreLineData
            {
                Container = _containerRectTransform,
                ScaleProvider = ScorePlayerManager.Instance.ScoreRenderer
            };
            mouseMarker.Setup(scoreData, data);
            mouseMarker.UpdatePointsPositions();

            StartAnnotationEditing(mouseMarker, EditingMode.Painting);

            scoreLine.AddNewAnnotation(mouseMarker, raycastHit.Value.screenPosition,
                ScorePlayerManager.Instance.ScoreRenderer.ScoreRenderingCamera);

            // Resetting the segment vector stops the next PaintNewPoint from comparing against the
            // previous stroke's direction.
            _lastMarkerVector = Vector2.zero;
            _lastMarkerScreenPoint = Input.mousePosition;
            if (extraStartScreenSpacePoint.HasValue)
            {
                // The corner point from a split is passed with 0, while points added during
                // dragging are passed with -1.
                mouseMarker.AddScreenPoint(extraStartScreenSpacePoint.Value, 0);
            }

            LazySingleton<AnnotationUndoManager>.Instance.RegisterAnnotationCreation(mouseMarker);
            _currentEditDiff = LazySingleton<AnnotationUndoManager>.Instance.StartAnnotationEdit(mouseMarker);
        }

        /// <summary>
        /// Returns the first hit, in raycast order, that carries a score line target, together with
        /// that hit. Both items are null when the point is outside the legal area or no line is
        /// hit.
        /// </summary>
        private (SingleScoreLineBehaviour scoreLine, RaycastResult? raycast) GetParentScoreLineAtScreenPos(
            Vector2 screenPosition)
        {
            if (!IsScreenPointInsideLegalArea(screenPosition))
            {
                return (null, null);
            }

            foreach (var result in UiUtils.GetAllRaycastHitsAtScreenPosition(screenPosition))
            {
                SingleScoreLineRaycastTarget component = result.gameObject.GetComponent<SingleScoreLineRaycastTarget>();
                if (component != null)
                {
                    return (component.ScoreLine, result);
                }
            }

            return (null, null);
        }

        /// <summary>
        /// A point is legal inside the accepted area, or anywhere outside the blocker. Only blocker
        /// space outside the accepted area is rejected.
        /// </summary>
        private bool IsScreenPointInsideLegalArea(Vector2 screenPosition)
        {
            return IsScreenPointInsideDrawingArea(screenPosition) || !IsScreenPointInsideBgBlocker(screenPosition);
        }

        private bool IsScreenPointInsideDrawingArea(Vector2 screenPosition)
        {
            return RectTransformUtility.RectangleContainsScreenPoint(_acceptedArea, screenPosition,
                ScorePlayerManager.Instance.ScoreRenderer.ScoreRenderingCamera);
        }

        private bool IsScreenPointInsideBgBlocker(Vector2 screenPosition)
        {
            return RectTransformUtility.RectangleContainsScreenPoint(_bgBlockerRectTransform, screenPosition,
                ScorePlayerManager.Instance.ScoreRenderer.ScoreRenderingCamera);
        }

        /// <summary>
        /// DestroyImmediate removes the components within the same frame, so CreatePaintingArea can
        /// add them again straight away.
        /// </summary>
        private void DestroyPaintingArea()
        {
            if (_drawingAreaRaycastBlocker)
            {
                DestroyImmediate(_drawingAreaRaycastBlocker);
            }

            if (_drawingAreaCanvasRenderer)
            {
                DestroyImmediate(_drawingAreaCanvasRenderer);
            }
        }

        /// <summary>
        /// A redo diff is inverted and then passed through the undo path. Reverting the inverse
        /// reapplies the original change. Nothing happens when there is nothing to redo.
        /// </summary>
        public void PerformRedo()
        {
            var redoDiff = LazySingleton<AnnotationUndoManager>.Instance.PerformAndGetSingleRedoDiff();
            AnnotationEditDiff revertChanges = redoDiff?.GetInvertedVersion();
            RevertAnnotationEditDiff(revertChanges);
        }

        public void PerformUndo()
        {
            var undoDiff = LazySingleton<AnnotationUndoManager>.Instance.PerformAndGetSingleUndoDiff();
            RevertAnnotationEditDiff(undoDiff);
        }

        /// <summary>
        /// The kind of change is read from which side of the diff is empty. With no data before,
        /// the diff recorded a creation, and reverting removes the annotation. With no data after,
        /// it recorded a deletion. With both sides present, it was an edit.
        /// </summary>
        private void RevertAnnotationEditDiff(AnnotationEditDiff editDiff)
        {
            if (editDiff == null)
            {
                return;
            }

            if (editDiff.AnnotationDataBefore == null)
            {
                editDiff.RevertAnnotationCreation();
                return;
            }

            if (editDiff.AnnotationDataAfter == null)
            {
                editDiff.RevertAnnotationDeletion();
                return;
            }

            editDiff.RevertAnnotationEdit();
        }
    }
}
