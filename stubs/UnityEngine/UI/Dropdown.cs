// Stand-in for Unity's UI Dropdown (engine replaced by a plain .NET stand-in; no list is shown).
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>
    /// A choice among options; the chosen option's text shows in captionText when that is set.
    /// </summary>
    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        private List<OptionData> _options = new List<OptionData>();
        private int _value;
        private Text _captionText;

        public List<OptionData> options
        {
            get { return _options; }
            set
            {
                _options = value;
                RefreshShownValue();
            }
        }

        /// <summary>
        /// The index of the chosen option, kept within the options.
        /// </summary>
        public int value
        {
            get { return _value; }
            set
            {
                if (value == _value || _options.Count == 0)
                {
                    return;
                }
                _value = Mathf.Clamp(value, 0, _options.Count - 1);
                RefreshShownValue();
            }
        }

        /// <summary>
        /// The Text showing the chosen option; null unless set.
        /// </summary>
        public Text captionText
        {
            get { return _captionText; }
            set
            {
                _captionText = value;
                RefreshShownValue();
            }
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
            {
                _options.Add(new OptionData(option));
            }
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            _options.Clear();
            _value = 0;
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            if (_captionText == null)
            {
                return;
            }
            _captionText.text = _options.Count > 0 ? _options[Mathf.Clamp(_value, 0, _options.Count - 1)].text : string.Empty;
        }
    }
}
