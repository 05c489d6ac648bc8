// Stand-in for the Unity engine (UnityEngine.UI): not Unity's code.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// What Dropdown and TMPro's TMP_Dropdown share (a stand-in's own base, not a Unity type); they
    /// differ only in the type of their caption text.
    /// A list of options with one chosen. Setting value to a new index (clamped to the options)
    /// raises onValueChanged and shows the option in captionText. The stand-in opens no list.
    /// </summary>
    public abstract class DropdownBase<TText> : Selectable where TText : Graphic
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;
    
            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }

            public string text
            {
                get { return m_Text; }
                set { m_Text = value; }
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] protected TText m_CaptionText;
        [SerializeField] private int m_Value;
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        protected DropdownBase()
        {
        }

        public TText captionText
        {
            get { return m_CaptionText; }
            set
            {
                m_CaptionText = value;
                RefreshShownValue();
            }
        }

        public List<OptionData> options
        {
            get { return m_Options; }
            set
            {
                m_Options = value;
                RefreshShownValue();
            }
        }

        public DropdownEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public int value
        {
            get { return m_Value; }
            set { Set(value, true); }
        }

        private void Set(int input, bool sendCallback)
        {
            if (input == m_Value || options.Count == 0)
            {
                return;
            }
            m_Value = Mathf.Clamp(input, 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        protected override void Start()
        {
            base.Start();
            RefreshShownValue();
        }

        /// <summary>Shows the chosen option's text in the caption.</summary>
        public void RefreshShownValue()
        {
            OptionData data = s_NoOptionData;
            if (options.Count > 0)
            {
                data = options[Mathf.Clamp(m_Value, 0, options.Count - 1)];
            }
            if (m_CaptionText != null)
            {
                ShowCaption(data != null && data.text != null ? data.text : string.Empty);
            }
        }

        private static readonly OptionData s_NoOptionData = new OptionData();

        public void AddOptions(List<OptionData> options)
        {
            this.options.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
            {
                this.options.Add(new OptionData(option));
            }
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        /// <summary>Shows the chosen option's text in the caption.</summary>
        protected abstract void ShowCaption(string caption);
    }
}
