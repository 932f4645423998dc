// Stand-in for TextMeshPro's TMP_InputField and TMP_Dropdown; plain: hold the text / options and fire their real events (onDeselect when the selection leaves); no keyboard, nothing drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IPointerClickHandler, ISelectHandler, IDeselectHandler
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private float m_GlobalPointSize = 14f;
        [SerializeField] private Color m_CaretColor = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);
        [SerializeField] private SelectionEvent m_OnDeselect = new SelectionEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public TMP_Text textComponent { get => m_TextComponent; set { m_TextComponent = value; UpdateLabel(); } }
        public Color caretColor { get => m_CaretColor; set => m_CaretColor = value; }
        public bool isFocused { get; private set; }
        public SelectionEvent onDeselect { get => m_OnDeselect; set => m_OnDeselect = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        // Sets the font size of the text and of a text placeholder.
        public float pointSize
        {
            get => m_GlobalPointSize;
            set
            {
                m_GlobalPointSize = Mathf.Max(0f, value);
                if (m_TextComponent != null) m_TextComponent.fontSize = m_GlobalPointSize;
                if (m_Placeholder is TMP_Text p) p.fontSize = m_GlobalPointSize;
            }
        }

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

        /// <summary>
        /// Focus is set at once, and the call does not check for a text component. TextMesh Pro
        /// returns early without a text component and font, and only turns isFocused true on the
        /// next LateUpdate.
        /// </summary>
        public void ActivateInputField()
        {
            if (!isActiveAndEnabled || !IsInteractable()) return;
            isFocused = true;
            if (EventSystem.current.currentSelectedGameObject != gameObject) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        /// <summary>
        /// Any pointer button focuses the field here, while TextMesh Pro reacts only to the left
        /// button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) => ActivateInputField();
        public virtual void OnSelect(BaseEventData eventData) => ActivateInputField();

        public virtual void OnDeselect(BaseEventData eventData)
        {
            isFocused = false;
            m_OnDeselect.Invoke(m_Text);
        }
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options { get => m_Options; set { m_Options = value; SetValue(m_Value, false); } }
        public int value { get => m_Value; set => SetValue(value, true); }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public void ClearOptions() { m_Options.Clear(); m_Value = 0; }
        public void AddOptions(List<string> options) { foreach (var o in options) m_Options.Add(new OptionData(o)); }
        public void SetValueWithoutNotify(int input) => SetValue(input, false);

        private void SetValue(int input, bool sendCallback)
        {
            // With no options this sets the value to 0. TextMesh Pro leaves the value unchanged
            // and fires nothing when the option list is empty.
            input = m_Options.Count == 0 ? 0 : Mathf.Clamp(input, 0, m_Options.Count - 1);
            if (m_Value == input) return;
            m_Value = input;
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }
    }
}
