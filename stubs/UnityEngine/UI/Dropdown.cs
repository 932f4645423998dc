// Stand-in for uGUI's Dropdown (UnityEngine.UI); plain: holds the option list and the chosen index, fires onValueChanged.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable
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
            // With no options this sets the value to 0, where uGUI leaves the value unchanged and
            // fires nothing.
            input = m_Options.Count == 0 ? 0 : Mathf.Clamp(input, 0, m_Options.Count - 1);
            if (m_Value == input) return;
            m_Value = input;
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }
    }
}
