// Stand-in for uGUI's InputField (UnityEngine.UI); plain: holds the text and focus, fires onValueChanged, and onEndEdit when focus leaves; no keyboard (a test fires onSubmit itself).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IPointerClickHandler, ISelectHandler, IDeselectHandler
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class EndEditEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] private TouchScreenKeyboardType m_KeyboardType = TouchScreenKeyboardType.Default;
        [SerializeField] private int m_CaretWidth = 1;
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] private EndEditEvent m_OnEndEdit = new EndEditEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public Text textComponent { get => m_TextComponent; set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; UpdateLabel(); } }
        public TouchScreenKeyboardType keyboardType { get => m_KeyboardType; set => m_KeyboardType = value; }
        public int caretWidth { get => m_CaretWidth; set => m_CaretWidth = value; }
        public bool isFocused { get; private set; }
        public bool wasCanceled { get; private set; }
        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }
        public EndEditEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public string text { get => m_Text; set => SetText(value, true); }
        public void SetTextWithoutNotify(string input) => SetText(input, false);

        protected override void OnEnable() { base.OnEnable(); UpdateLabel(); }

        private void SetText(string value, bool sendCallback)
        {
            value ??= string.Empty;
            if (m_Text == value) return;
            m_Text = value;
            UpdateLabel();
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
        }

        // The label shows the text; the placeholder shows only while it is empty.
        private void UpdateLabel()
        {
            if (m_TextComponent != null) m_TextComponent.text = m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        public void ActivateInputField()
        {
            // Focus is set at once, with no text component or font check. uGUI returns early
            // unless a text component with a font is set, and only turns isFocused true on the
            // next LateUpdate.
            if (!isActiveAndEnabled || !IsInteractable()) return;
            isFocused = true;
            wasCanceled = false;
            if (EventSystem.current.currentSelectedGameObject != gameObject) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        /// <summary>
        /// Any pointer button focuses the field here, while uGUI reacts only to the left button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) => ActivateInputField();
        public virtual void OnSelect(BaseEventData eventData) => ActivateInputField();

        public virtual void OnDeselect(BaseEventData eventData)
        {
            if (!isFocused) return;
            isFocused = false;
            m_OnEndEdit.Invoke(m_Text);
        }
    }
}
