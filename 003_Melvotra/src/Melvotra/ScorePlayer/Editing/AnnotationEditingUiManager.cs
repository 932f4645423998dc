/*
 * Connects the score player's annotation toolbar to the editing singletons. In Start it subscribes
 * to score-load and editing-mode events, the marker, highlighter and eraser toggles, the color
 * provider, the size slider, the palette's draggable annotations, undo and redo, and the page
 * controls. A toggle change only sets a flag, and LateUpdate then applies the combined toggle
 * state to ScoreAnnotationsEditor once per frame, re-sending size and color. Palette drags are
 * forwarded as begin, drag and end calls. The undo and redo buttons and counters are refreshed
 * every LateUpdate from AnnotationUndoManager's history sizes.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using TMPro;
using Melvotra.Framework;
using Melvotra.ScorePlayer.Drawing;
using Melvotra.ScorePlayer.Drawing.Annotations;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Melvotra.ScorePlayer.Editing
{
    public class AnnotationEditingUiManager : SingletonMonoBehavior<AnnotationEditingUiManager>
    {
        [Header("Left side controls")]
        [SerializeField] private GameObject _basicAnnotationBlocker;
        [SerializeField] private GameObject _allEditingBlocker;
        [SerializeField] private TMP_Dropdown _annotationsSheetsDropdown;

        [SerializeField] private Toggle _markerToggle;
        [SerializeField] private Toggle _highlighterToggle;
        [SerializeField] private Toggle _eraserToggle;
        [SerializeField] private RectTransform _draggableAnnotationHolder;

        [SerializeField] private ColorChoiceProvider _colorChoiceProvider;
        [SerializeField] private Slider _paintingSizeSlider;

        [SerializeField] private Button _undoButton;
        [SerializeField] private TextMeshProUGUI _undoCount;
        [SerializeField] private Button _redoButton;
        [SerializeField] private TextMeshProUGUI _redoCount;
        /// <summary>
        /// Brush width ranges as (min, max), interpolated by the slider value in UpdateSliderSize;
        /// for example a marker at slider 0.5 gives 3 + 0.5 * 27 = 16.5.
        /// </summary>
        private static readonly Vector2 MarkerSizeRange = new Vector2(3, 30);
        private static readonly Vector2 HighlighterSizeRange = new Vector2(7.5f, 225);
        private static readonly Vector2 TextFontSizeRange = new Vector2(12, 120);
        private static readonly Vector2 CommentTitleFontSizeRange = new Vector2(27, 47);
        private static readonly Vector2 CommentDescriptionFontSizeRange = new Vector2(21, 69);

        [Header("Right side controls")]
        [SerializeField] private Toggle _editModeToggle;
        [SerializeField] private Toggle _pageModeButton;
        [SerializeField] private Button _leftPageButton;
        [SerializeField] private Button _rightPageButton;

        private List<DraggableAnnotationBase> _draggableAnnotations;

        /// <summary>
        /// Raised by any tool toggle change and consumed in LateUpdate, so if one toggle turns off
        /// and another turns on in the same frame, the editor is driven only by the final
        /// combination.
        /// </summary>
        private bool _updateToggles;

        #region Unity Methods
        protected void Start()
        {
            ScorePlayerManager.Instance.NewScoreLoaded.AddListener(OnNewScoreLoaded);
            ScoreAnnotationsEditor.Instance.EditingModeChanged.AddListener(OnEditingModeChanged);

            _annotationsSheetsDropdown.onValueChanged.AddListener(OnAnnotationSheetDropdownValueChanged);

            _basicAnnotationBlocker.gameObject.SetActive(false);
            
            // These resets happen before the toggle listeners are added, so they do not raise the
            // update flag.
            _markerToggle.isOn = false;
            _highlighterToggle.isOn = false;

            _markerToggle.onValueChanged.AddListener(OnToggleChanged);
            _highlighterToggle.onValueChanged.AddListener(OnToggleChanged);
            _eraserToggle.onValueChanged.AddListener(OnToggleChanged);

            // The palette is gathered once here, so draggable items added to the holder later are
            // not subscribed.
            _draggableAnnotations = _draggableAnnotationHolder.GetComponentsInChildren<DraggableAnnotationBase>().ToList();

            foreach (var draggableAnnotation in _draggableAnnotations)
            {
                draggableAnnotation.AnnotationDragStarted.AddListener(OnAnnotationDragStarted);
                draggableAnnotation.AnnotationDrag.AddListener(OnAnnotationDrag);
                draggableAnnotation.AnnotationDragEnded.AddListener(OnAnnotationDragEnded);
            }

            // The provider's current color is pushed before subscribing, so the editor has a color
            // before the first user change.
            SetPaintColor(_colorChoiceProvider.Color);
            _colorChoiceProvider.ColorChanged.AddListener(SetPaintColor);

            _paintingSizeSlider.onValueChanged.AddListener(OnMarkerSizeChanged);

            _undoButton.onClick.AddListener(Undo);
            _redoButton.onClick.AddListener(Redo);


            // The blocker covers the editing controls whenever edit mode is off;
            // OnEditingModeChanged keeps it in step afterwards.
            _allEditingBlocker.SetActive(!ScorePlayerManager.Instance.IsInEditMode);
            // isOn is set before the listener is added, so this initial sync does not call
            // ToggleEditing.
            _editModeToggle.isOn = ScorePlayerManager.Instance.IsInEditMode;
            _editModeToggle.onValueChanged.AddListener(OnEditModeToggleClicked);

            _pageModeButton.isOn = ScorePlayerManager.Instance.IsInPageMode;
            _pageModeButton.onValueChanged.AddListener(OnPageModeButtonClicked);
            _leftPageButton.onClick.AddListener(OnLeftPageButtonClicked);
            _rightPageButton.onClick.AddListener(OnRightPageButtonClicked);

            UpdatePagingButtons();
        }

        private void OnEditingModeChanged(EditingMode editingMode)
        {
            // Only marker and highlighter are switched off; if either was on, its change raises
            // the flag, so the next LateUpdate ends painting mode. The eraser keeps its state.
            if (editingMode == EditingMode.Disabled) StopAllEditing();

            _allEditingBlocker.SetActive(!ScorePlayerManager.Instance.IsInEditMode);
        }

        private void OnEditModeToggleClicked(bool enable)
        {
            ScorePlayerManager.Instance.ToggleEditing(enable);
        }
        
        private void OnPageModeButtonClicked(bool enable)
        {
            ScorePlayerManager.Instance.TogglePageMode(enable);
            UpdatePagingButtons();
        }

        private void OnLeftPageButtonClicked()
        {
            // No bounds check is done here; the page buttons are made non-interactable at the ends
            // by UpdatePagingButtons.
            ScorePlayerManager.Instance.SetPageNumber(ScorePlayerManager.Instance.CurrentPage - 1);
            UpdatePagingButtons();
        }

        private void OnRightPageButtonClicked()
        {
            ScorePlayerManager.Instance.SetPageNumber(ScorePlayerManager.Instance.CurrentPage + 1);
            UpdatePagingButtons();
        }

        private void UpdatePagingButtons()
        {
            _leftPageButton.gameObject.SetActive(ScorePlayerManager.Instance.IsInPageMode);
            _rightPageButton.gameObject.SetActive(ScorePlayerManager.Instance.IsInPageMode);

            _leftPageButton.interactable = ScorePlayerManager.Instance.CurrentPage > 0;
            // Pages run from 0 to MaxPage - 1; with MaxPage 5 the right button is disabled on page
            // 4 and the left one on page 0.
            _rightPageButton.interactable = ScorePlayerManager.Instance.CurrentPage < ScorePlayerManager.Instance.MaxPage - 1;
        }

        private void OnNewScoreLoaded(PlayScoreData playScoreData)
        {
            _annotationsSheetsDropdown.ClearOptions();
            // Dropdown option order follows the current score's AnnotationSheets list, and the
            // chosen option's index is passed to ChangeAnnotationSheet, so the two must stay
            // aligned.
            _annotationsSheetsDropdown.AddOptions(PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.AnnotationSheets.ConvertAll(sheet => sheet.Name.ToString()));
            // SetValueWithoutNotify selects the loaded sheet without raising onValueChanged, so
            // ChangeAnnotationSheet is not called again.
            _annotationsSheetsDropdown.SetValueWithoutNotify(playScoreData.AnnotationIndex);
        }

        private void OnAnnotationSheetDropdownValueChanged(int annotationIndex)
        {
            ScorePlayerManager.Instance.ChangeAnnotationSheet(annotationIndex);
        }

        private void OnMarkerSizeChanged(float a)
        {
            UpdateSliderSize();
        }

        private void UpdateSliderSize()
        {
            
            // Mathf.Lerp clamps its t to 0..1. Highlighter at 0.5 gives 7.5 + 0.5 * 217.5 =
            // 116.25.
            float sliderT = _paintingSizeSlider.value;

            // When neither painting tool is on, no size is sent; HandleTogglesUpdate re-sends it
            // once a tool turns on.
            if (_markerToggle.isOn)
            {
                var brushWidth = Mathf.Lerp(MarkerSizeRange.x, MarkerSizeRange.y, sliderT);
                ScoreAnnotationsEditor.Instance.SetPaintSize(brushWidth);
            }
            else if (_highlighterToggle.isOn)
            {
                var brushWidth = Mathf.Lerp(HighlighterSizeRange.x, HighlighterSizeRange.y, sliderT);
                ScoreAnnotationsEditor.Instance.SetPaintSize(brushWidth);
            }
        }

        private void OnAnnotationDragStarted(DraggableAnnotationBase draggableAnnotation)
        {
            ScoreAnnotationsEditor.Instance.BeginNewAnnotationDrag(draggableAnnotation);
        }

        private void OnAnnotationDrag()
        {
            ScoreAnnotationsEditor.Instance.DragAnnotation();
        }

        private void OnAnnotationDragEnded()
        {
            ScoreAnnotationsEditor.Instance.EndDraggingAnnotation();
        }

        private void LateUpdate()
        {
            // Toggle changes are applied before the undo and redo counters are refreshed, within
            // the same frame.
            HandleTogglesUpdate();

            UpdateUndoRedoButtons();
        }


        private void UpdateUndoRedoButtons()
        {
            _undoButton.interactable = AnnotationUndoManager.Instance.AmountOfUndoDiffs > 0;
            _undoCount.text = AnnotationUndoManager.Instance.AmountOfUndoDiffs.ToString();
            _undoCount.gameObject.SetActive(AnnotationUndoManager.Instance.AmountOfUndoDiffs > 0);

            _redoButton.interactable = AnnotationUndoManager.Instance.AmountOfRedoDiffs > 0;
            _redoCount.text = AnnotationUndoManager.Instance.AmountOfRedoDiffs.ToString();
            _redoCount.gameObject.SetActive(AnnotationUndoManager.Instance.AmountOfRedoDiffs > 0);
        }
        
        private void HandleTogglesUpdate()
        {
            if (!_updateToggles) return;
            _updateToggles = false;
            // Size and color are re-sent on each tool change because the width range and the alpha
            // depend on which painting tool is on.
            if(_markerToggle.isOn || _highlighterToggle.isOn){
                UpdateSliderSize();
                SetPaintColor(_colorChoiceProvider.Color);
                ScoreAnnotationsEditor.Instance.BeginPaintingMode();
            }
            // Painting and deleting modes are set independently, so the code does not stop the
            // eraser and a painting tool being active together.
            if (!_highlighterToggle.isOn && !_markerToggle.isOn)
            {
                ScoreAnnotationsEditor.Instance.EndPaintingMode();
            }
            if(_eraserToggle.isOn){
                ScoreAnnotationsEditor.Instance.BeginDeleteAnnotationMode();
            }
            else{
                ScoreAnnotationsEditor.Instance.EndDeletingAnnotationMode();
            }
            bool isAnyToggleActive = _markerToggle.isOn || _highlighterToggle.isOn || _eraserToggle.isOn;
            // The basic annotation blocker is shown whenever any of the three tools is active.
            _basicAnnotationBlocker.gameObject.SetActive(isAnyToggleActive);
        }

        private void SetPaintColor(Color color)
        {
            // Color is a struct, so changing alpha here leaves the provider's Color untouched;
            // highlighter strokes get 0.4 alpha, other strokes full alpha.
            float alpha = _highlighterToggle.isOn ? 0.4f : 1;
            color.a     = alpha;
            
            ScoreAnnotationsEditor.Instance.SetMarkerColor(color);
        }

        private void OnToggleChanged(bool a)
        {
            _updateToggles = true;
        }

        private void StopAllEditing()
        {
            // Setting these raises OnToggleChanged if they were on, which later ends painting mode
            // in HandleTogglesUpdate.
            _highlighterToggle.isOn = false;
            _markerToggle.isOn = false;
            _basicAnnotationBlocker.gameObject.SetActive(false);
        }
        #endregion

        #region Button clicked

        /// <summary>
        /// Undo and redo go through ScoreAnnotationsEditor, which takes the diff from
        /// AnnotationUndoManager and applies it.
        /// </summary>
        private void Redo()
        {
            ScoreAnnotationsEditor.Instance.PerformRedo();
        }

        private void Undo()
        {
            ScoreAnnotationsEditor.Instance.PerformUndo();
        }
        #endregion

    }
}
