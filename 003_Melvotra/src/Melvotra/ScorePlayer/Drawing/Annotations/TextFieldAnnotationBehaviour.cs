/*
 * Text annotation edited in place through a TMP input field that stays disabled until the
 * annotation is clicked. A click enables the field, forwards the click to it and starts an undo
 * edit. Typing writes straight into the TextAnnotation data, and deselecting finalizes the undo
 * edit if anything changed and then disables the field again. The field's point size is font size
 * times scale, its width is ten times that size, and its height comes from the rendered text.
 */
using Melvotra.Framework;
using Melvotra.Model;
using Melvotra.Model.Studio;
using Melvotra.ScorePlayer.Editing;
using Melvotra.UI.Components;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using EventTrigger = UnityEngine.EventSystems.EventTrigger;
using EventTriggerType = UnityEngine.EventSystems.EventTriggerType;

namespace Melvotra.ScorePlayer.Drawing.Annotations
{
    public class TextFieldAnnotationBehaviour : AnnotationBaseBehaviour,  UnityEngine.EventSystems.IPointerClickHandler
    {
        private const float TextFieldHorizontalMultiplier = 10;

        [SerializeField]
        private TMP_InputField _textInputField;

        [SerializeField]
        private TextMeshProUGUI _text;

        [SerializeField]
        private UiRaycastCollider _raycastBlocker;
        
        private bool _hasBeenEdited;
        private AnnotationEditDiff _currentEditDiff;

        public TextAnnotation TextAnnotationData => (TextAnnotation)_annotationData;
        public override Vector2 AnnotationPivot => Vector2.zero;

        protected override bool IsDraggable => true;
        protected override AnnotationTypeFlags AnnotationType => AnnotationTypeFlags.TextField;


        protected override void Awake()
        {
            base.Awake();
            _textInputField.onDeselect.AddListener(OnInputFieldDeselect);
            _textInputField.onValueChanged.AddListener(OnInputFieldValueChanged);
        }
        
        protected override void Setup()
        {
            _textInputField.caretColor = TextAnnotationData.TextColor;
            _text.color = TextAnnotationData.TextColor;
            _textInputField.text = TextAnnotationData.Text;

            UpdateTextField();
            ToggleTextInputFieldEventProcessing(false);
            // Clears any edited flag raised by assigning the field's text above, so setup never
            // counts as a user edit.
            ResetEditDiff();
        }
        
        private void UpdateTextField()
        {
            _textInputField.pointSize = TextAnnotationData.FontSize * Scale;
            // Example: font size 12 at scale 2 gives a point size of 24 and a width of 240.
            RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _textInputField.pointSize * TextFieldHorizontalMultiplier);
            RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, GetEstimatedHeight());
        }

        public float GetEstimatedHeight()
        {
            // The mesh is rebuilt first so the measured height matches the current text and size.
            _text.ForceMeshUpdate(true, true);
            return _text.GetRenderedValues(false).y;
        }

        public override void UpdatePositionAndScale()
        {
            base.UpdatePositionAndScale();
            UpdateTextField();
        }
        
        public override bool IsEqualTo(AnnotationBaseBehaviour other)
        {
            if (other is not TextFieldAnnotationBehaviour textFieldAnnotationBehaviour)
                return false;
            
            return TextAnnotationData.IsEqualTo(textFieldAnnotationBehaviour.TextAnnotationData);
        }

        public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
        {
            ToggleTextInputFieldEventProcessing(true);
            _textInputField.OnPointerClick(eventData);
            // Every click starts a new diff, replacing any diff still pending.
            _currentEditDiff = LazySingleton<AnnotationUndoManager>.Instance.StartAnnotationEdit(this);
        }

        private void OnInputFieldValueChanged(string textValue)
        {
            TextAnnotationData.Text = textValue;
            _hasBeenEdited = true;
        }
        
        private void OnInputFieldDeselect(string textValue)
        {
            // Compares again on deselect, so a final value that arrived without a change callback
            // is still stored and counted as an edit.
            if (TextAnnotationData.Text != textValue)
            {
                _hasBeenEdited = true;
                TextAnnotationData.Text = textValue;                
            }

            if (_hasBeenEdited)
                LazySingleton<AnnotationUndoManager>.Instance.FinalizeAnnotationEdit(_currentEditDiff, this);

            ResetEditDiff();
            ToggleTextInputFieldEventProcessing(false);
        }

        private void ResetEditDiff()
        {
            _hasBeenEdited = false;
            _currentEditDiff = null;
        }

        private void ToggleTextInputFieldEventProcessing(bool enable)
        {
            // Caret hit-testing and the field itself are switched on and off together.
            _textInputField.GetComponentInChildren<TMP_SelectionCaret>().raycastTarget = enable;
            _textInputField.enabled = enable;
        }
    }
}
