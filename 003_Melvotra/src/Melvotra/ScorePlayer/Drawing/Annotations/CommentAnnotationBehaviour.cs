/*
 * Comment annotation shown as a small numbered bubble that opens a resizable details box with an
 * editable title and text. Each edit is written back into the CommentBox data. Opening the box
 * starts an undo edit with AnnotationUndoManager, and closing it through the background catcher
 * finalizes that edit only if something changed. While the box is open it is kept on screen every
 * frame: it is moved vertically to stay ScreenPadding pixels inside the screen, and flipped to the
 * bubble's other side when it would leave the screen horizontally. Dragging the resize handle
 * changes the stored width within MinWidth to MaxWidth.
 */
using System;
using Melvotra.Framework;
using Melvotra.Model;
using Melvotra.Model.Studio;
using Melvotra.ScorePlayer.Editing;
using Melvotra.UI.Basic;
using Melvotra.UI.Components;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using EventTrigger = UnityEngine.EventSystems.EventTrigger;
using EventTriggerType = UnityEngine.EventSystems.EventTriggerType;

namespace Melvotra.ScorePlayer.Drawing.Annotations
{
    public class CommentAnnotationBehaviour : AnnotationBaseBehaviour
    {
        /// <summary>
        /// Gap, in screen pixels, kept between the details box and the screen edges.
        /// </summary>
        private const int ScreenPadding = 20;
        /// <summary>
        /// Limits used only when a resize drag sets the width; a width loaded from data is applied
        /// as it is by SetupDetailsBox.
        /// </summary>
        private const int MinWidth = 498;
        private const int MaxWidth = 768;
        public const int DefaultWidth = 498;

        [SerializeField]
        private RectTransform _bubble;

        [SerializeField]
        private Button _openDetailsButton;

        [SerializeField]
        private Image _numericTitleBorder;

        [SerializeField]
        private TextMeshProUGUI _numericTitle;

        [SerializeField]
        private RectTransform _detailsRect;

        [SerializeField]
        private Canvas _detailsCanvas;

        [SerializeField]
        private SortingLayerPicker _detailsSortingLayer;

        [SerializeField]
        private TMP_InputField _detailsTitle;

        [SerializeField]
        private TMP_InputField _detailsText;

        [SerializeField]
        private TextMeshProUGUI _editDate;

        [SerializeField]
        private UiDragEventsDelegator _resizerDragDelegator;

        [SerializeField]
        private RectTransform _resizingButton;

        [SerializeField]
        private UiRaycastCollider _closeBackgroundButton;

        private bool _isHighlighted;
        /// <summary>
        /// Set by DataChanged; it decides whether HideDetails finalizes the undo edit.
        /// </summary>
        private bool _hasBeenEdited;
        /// <summary>
        /// Undo record started in ShowDetails and handed back in HideDetails; null while the box is
        /// closed.
        /// </summary>
        private AnnotationEditDiff _currentEditDiff;

        public CommentBox CommentData => (CommentBox)_annotationData;
        public override Vector2 AnnotationPivot => Vector2.zero;

        /// <summary>
        /// While the details box is open, the annotation can't be dragged and passes no drag events
        /// on.
        /// </summary>
        protected override bool IsDraggable => !AreDetailsOpen;
        protected override bool PropagateDragEvents => !AreDetailsOpen;
        protected override AnnotationTypeFlags AnnotationType => AnnotationTypeFlags.Comment;

        /// <summary>
        /// Open state is read from the details box's own active flag, which ShowDetails and
        /// HideDetails switch.
        /// </summary>
        private bool AreDetailsOpen => _detailsRect.gameObject.activeSelf;

        protected override void Awake()
        {
            base.Awake();
            _openDetailsButton.onClick.AddListener(ShowDetails);
            SetupCloseButton();

            _resizerDragDelegator.Drag.AddListener(OnResizerDrag);

            // Any change in either field copies every field into the data and marks the comment
            // edited; SetupText uses SetTextWithoutNotify, so loading text doesn't trigger this.
            _detailsTitle.onValueChanged.AddListener(_ => DataChanged());
            _detailsText.onValueChanged.AddListener(_ => DataChanged());
        }

        /// <summary>
        /// Adds an EventTrigger at runtime so that a click on the background collider closes the
        /// details box.
        /// </summary>
        private void SetupCloseButton()
        {
            var closeBackgroundTrigger = new EventTrigger.TriggerEvent();
            closeBackgroundTrigger.AddListener(OnCloseButtonPressed);
            var eventTrigger = _closeBackgroundButton.gameObject.AddComponent<EventTrigger>();
            eventTrigger.triggers.Add(new EventTrigger.Entry { eventID = EventTriggerType.PointerClick, callback = closeBackgroundTrigger });
        }

        private void OnResizerDrag(UnityEngine.EventSystems.PointerEventData dragEventData)
        {
            // +1 when the box lies to the right of the resize button, -1 when it lies to the left.
            // Subtracting sign times delta widens the box when dragging away from it. Example: box
            // on the right, drag 10 px left, width 500 becomes 500 - (+1)(-10) = 510. Width 760
            // dragged 20 px the same way clamps to 768.
            float dragDirectionFromButton = Mathf.Sign((_detailsRect.position - _resizingButton.position).x);
            float newWidth = Mathf.Clamp(CommentData.Width - dragDirectionFromButton * dragEventData.delta.x, MinWidth, MaxWidth);
            CommentData.Width = newWidth;

            // Must run before DataChanged, which reads the width back from the box's sizeDelta;
            // otherwise the old width would be stored again.
            SetupDetailsBox();
            //Forcing text field resize
            foreach (var text in GetComponentsInChildren<TextMeshProUGUI>())
                text.ForceMeshUpdate();
            DataChanged();
        }

        /// <summary>
        /// Copies the whole UI state into the data, with the width taken from the box rather than
        /// the data, and stamps a fresh edit date that is also shown in the box.
        /// </summary>
        private void DataChanged()
        {
            CommentData.Title = _detailsTitle.text;
            CommentData.Description = _detailsText.text;
            CommentData.Width = _detailsRect.sizeDelta.x;
            CommentData.EditDate = CommentBox.GetCurrentDate();

            _editDate.text = CommentData.EditDate;
            _hasBeenEdited = true;
        }

        protected override void Setup()
        {
            UpdateTextFields();
            SetupText();
            SetupDetailsColors();
            SetupHighlighting();

            SetupDetailsBox();
            // false: closing the box during setup must not finalize an undo edit.
            HideDetails(false);
        }

        private void SetupDetailsColors()
        {
            _detailsTitle.textComponent.color = CommentData.TitleTextColor;
            _detailsText.textComponent.color = CommentData.TextColor;
        }

        private void SetupDetailsBox()
        {
            // Only the width comes from the data; the box keeps its current height.
            _detailsRect.sizeDelta = new Vector2(CommentData.Width, _detailsRect.sizeDelta.y);
            _detailsCanvas.sortingLayerID = _detailsSortingLayer.id;
        }

        private void OnCloseButtonPressed(UnityEngine.EventSystems.BaseEventData arg0)
        {
            HideDetails();
        }

        private void HideDetails(bool registerUndo = true)
        {
            _detailsRect.gameObject.SetActive(false);
            _closeBackgroundButton.gameObject.SetActive(false);
            // The undo edit is finalized only after a change since ShowDetails. Either way the
            // flag and pending diff are cleared, so the next opening starts fresh.
            if (_hasBeenEdited && registerUndo)
                LazySingleton<AnnotationUndoManager>.Instance.FinalizeAnnotationEdit(_currentEditDiff, this);

            _hasBeenEdited = false;
            _currentEditDiff = null;
        }

        private void ShowDetails()
        {
            // Puts the box back on its default side before showing it, so an earlier flip doesn't
            // carry over.
            EnsureDetailsBoxIsVisible(true);
            
            _detailsRect.gameObject.SetActive(true);
            _closeBackgroundButton.gameObject.SetActive(true);
            
            _hasBeenEdited = false;
            // Each opening begins a new undo record, which HideDetails passes back on close.
            _currentEditDiff = LazySingleton<AnnotationUndoManager>.Instance.StartAnnotationEdit(this);
        }

        private void SetupHighlighting()
        {
            _isHighlighted = CommentData.NeedHighlight;
            // Pink when the data asks for highlighting, light grey otherwise; the number and its
            // border always share one colour.
            _numericTitle.color = _isHighlighted ? SETTINGS.MelvotraPink : SETTINGS.LightGrey;
            _numericTitleBorder.color = _isHighlighted ? SETTINGS.MelvotraPink : SETTINGS.LightGrey;
        }

        private void SetupText()
        {
            _numericTitle.text = CommentData.NumericTitle.ToString();
            _detailsTitle.SetTextWithoutNotify(CommentData.Title);
            // Stored descriptions mark line breaks with "|||", which are turned into real newlines
            // for display.
            _detailsText.SetTextWithoutNotify(CommentData.Description.Replace("|||", Environment.NewLine));
            _editDate.text = CommentData.EditDate;
        }

        private void UpdateTextFields()
        {
            _detailsTitle.textComponent.fontSize = CommentData.TitleFontSize;
            _detailsText.textComponent.fontSize = CommentData.FontSize;
        }

        public override bool IsEqualTo(AnnotationBaseBehaviour other)
        {
            if (other is not CommentAnnotationBehaviour commentAnnotationBehaviour)
                return false;

            return CommentData.IsEqualTo(commentAnnotationBehaviour.CommentData);
        }

        protected override void SetInteractability(bool interactable)
        {
            // The annotation's own collider stays hit-testable in every case; only the text fields
            // and the resizer follow the flag.
            _raycastCollider.raycastTarget = true;
            _detailsText.interactable = interactable;
            _detailsTitle.interactable = interactable;
            _resizerDragDelegator.gameObject.SetActive(interactable);
        }

        protected override void Update()
        {
            base.Update();
            // Runs every frame while the box is shown, so the box stays on screen as the score
            // moves or scales.
            if (_detailsRect.gameObject.activeInHierarchy)
                EnsureDetailsBoxIsVisible();
        }

        /// <summary>
        /// With resetToDefault, the box is pivoted on its right edge at its anchor, so it extends
        /// to the left, and the resize button is anchored to the box's left edge. The box's corners
        /// are then converted to screen pixels through the root canvas camera, and the vertical
        /// correction is applied before the horizontal one.
        /// </summary>
        private void EnsureDetailsBoxIsVisible(bool resetToDefault = false)
        {
            var rootCanvas = GetComponentInParent<Canvas>().rootCanvas;
            var camera = rootCanvas.worldCamera;

            if (resetToDefault)
            {
                _resizingButton.pivot = new Vector2(1, _resizingButton.pivot.y);
                _resizingButton.anchorMin = new Vector2(0, _resizingButton.anchorMin.y);
                _resizingButton.anchorMax = new Vector2(0, _resizingButton.anchorMax.y);
                _detailsRect.pivot = new Vector2(1, _detailsRect.pivot.y);        
                _detailsRect.anchoredPosition = new Vector2(0, 0);
            }

            Vector3[] corner = new Vector3[4];
            // GetWorldCorners fills the corners clockwise from bottom-left, so index 0 is
            // bottom-left and index 2 is top-right.
            _detailsRect.GetWorldCorners(corner);
            var bottomLeft = (Vector2)camera.WorldToScreenPoint(corner[0]);
            var topRight = (Vector2)camera.WorldToScreenPoint(corner[2]);
            var bubbleSize = _bubble.rect.size;
            
            HandleVisibilityInYAxis(bottomLeft, topRight);
            HandleVisibilityInXAxis(bottomLeft, topRight, bubbleSize, rootCanvas);
        }

        /// <summary>
        /// A box crossing the left padding is flipped to the right of the bubble: pivot on its left
        /// edge, placed one bubble width past the anchor, button on its right edge. A box crossing
        /// the right edge is either pulled left by the overflow or returned to the default side.
        /// </summary>
        private void HandleVisibilityInXAxis(Vector2 bottomLeft, Vector2 topRight, Vector2 smallBubbleSize, Canvas rootCanvas)
        {
            float screenWidth = Screen.width;

            //move Details Box to the other side
            if (bottomLeft.x < ScreenPadding + _resizingButton.rect.size.x)
            {
                _resizingButton.pivot = new Vector2(0, _resizingButton.pivot.y);
                _resizingButton.anchorMin = new Vector2(1, _resizingButton.anchorMin.y);
                _resizingButton.anchorMax = new Vector2(1, _resizingButton.anchorMax.y);
                _detailsRect.pivot = new Vector2(0, _detailsRect.pivot.y);
                _detailsRect.anchoredPosition = new Vector2(smallBubbleSize.x, _detailsRect.anchoredPosition.y);
                return;
            }

            // Overflow past the right edge, counting padding and the button. Example: screen 1920,
            // top-right x 1900, button 40 wide gives 1900 - 1920 + 20 + 40 = 40, so the box is 40
            // over.
            float exceededWidth = topRight.x - screenWidth + ScreenPadding + _resizingButton.rect.size.x;
            if (exceededWidth > 0)
            {
                // When box, button, padding and bubble together are wider than half the root
                // canvas, the box stays on this side and is only moved left by the overflow.
                float maxVisibleWidth = rootCanvas.GetRectTransform().rect.width / 2;
                //ensure comment box can be fitted into visible screen
                if (_detailsRect.rect.size.x + _resizingButton.rect.size.x + ScreenPadding + smallBubbleSize.x > maxVisibleWidth)
                {
                    _detailsRect.anchoredPosition = new Vector2(-exceededWidth, _detailsRect.anchoredPosition.y); 
                    return;
                }
 
                //Details Box perfectly fits back to opposite side - move it back
                _resizingButton.pivot = new Vector2(1, _resizingButton.pivot.y);
                _resizingButton.anchorMin = new Vector2(0, _resizingButton.anchorMin.y);
                _resizingButton.anchorMax = new Vector2(0, _resizingButton.anchorMax.y);
                _detailsRect.pivot = new Vector2(1, _detailsRect.pivot.y);        
                _detailsRect.anchoredPosition = new Vector2(0, _detailsRect.anchoredPosition.y);
            }  
        }

        /// <summary>
        /// Makes at most one vertical correction per call: up when the bottom is below the padding,
        /// otherwise down when the top is past the screen height minus the padding. Example: bottom
        /// at y 5 moves up by 20 - 5 = 15. With a screen height of 1080, a top at 1070 moves down
        /// by 1070 - 1080 + 20 = 10.
        /// </summary>
        private void HandleVisibilityInYAxis(Vector2 bottomLeft, Vector2 topRight)
        {
            float screenHeight = Screen.height;

            //if comment exceed the visible screen, move it up
            if (bottomLeft.y < ScreenPadding)
            {
                var detailsAnchoredPosition = _detailsRect.anchoredPosition;
                var newUpYPosition = detailsAnchoredPosition.y + ScreenPadding - bottomLeft.y;
                var newTopPostion = new Vector2(detailsAnchoredPosition.x, newUpYPosition);
                _detailsRect.anchoredPosition = newTopPostion;
            }
            //if comment exceed the visible screen, move it down
            else if (topRight.y > screenHeight - ScreenPadding)
            {
                var detailsAnchoredPosition = _detailsRect.anchoredPosition;
                var newDownYPosition = detailsAnchoredPosition.y - (topRight.y - screenHeight + ScreenPadding);
                var newBottomPostion = new Vector2(detailsAnchoredPosition.x, newDownYPosition);
                _detailsRect.anchoredPosition = newBottomPostion;
            }
        }
    }
}
