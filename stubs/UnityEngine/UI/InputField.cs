// Stand-in for Unity's UI InputField (engine replaced by a plain .NET stand-in; no keyboard, a test sets text and raises onEndEdit).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        private string _text = string.Empty;
        private SubmitEvent _onEndEdit = new SubmitEvent();
        private Graphic _placeholder;
        private bool _isFocused;

        public string text
        {
            get { return _text; }
            set { _text = value ?? string.Empty; }
        }

        public SubmitEvent onEndEdit
        {
            get { return _onEndEdit; }
            set { _onEndEdit = value; }
        }

        /// <summary>
        /// The graphic shown while the field is empty; null unless set.
        /// </summary>
        public Graphic placeholder
        {
            get { return _placeholder; }
            set { _placeholder = value; }
        }

        public bool isFocused
        {
            get { return _isFocused; }
        }

        /// <summary>
        /// Focuses the field for typing (no keyboard opens here).
        /// </summary>
        public void ActivateInputField()
        {
            _isFocused = true;
        }
    }
}
