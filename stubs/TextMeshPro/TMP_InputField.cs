// Stand-in of TextMeshPro's TMP_InputField: holds its text, validates typed characters, focus, and the change/submit/end-edit events.
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Text field. Setting text fires onValueChanged; a click or ActivateInputField focuses it; DeactivateInputField (or deselection)
    /// ends the edit with onEndEdit. The host types with Type(s) and presses Enter with Submit().
    /// </summary>
    public partial class TMP_InputField : Selectable, IPointerClickHandler, IDeselectHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public partial class OnChangeEvent : UnityEvent<string> { }
        public partial class SubmitEvent : UnityEvent<string> { }
        public partial class SelectionEvent : UnityEvent<string> { }

        private string _text = "";

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();
        public TMP_Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public RectTransform textViewport { get; set; }
        public int characterLimit { get; set; }
        public ContentType contentType { get; set; }
        public LineType lineType { get; set; }
        public bool readOnly { get; set; }
        public bool isFocused { get; private set; }
        public int caretPosition { get; set; }
        public bool customCaretColor { get; set; }
        public Color caretColor { get; set; } = Color.white;
        /// <summary>Focusing the field selects its whole text, so the first typed character replaces it.</summary>
        public bool onFocusSelectAll { get; set; } = true;
        private bool _allSelected;

        public string text { get { return _text; } set { SetText(value, true); } }
        public void SetTextWithoutNotify(string input) => SetText(input, false);

        private void SetText(string value, bool sendCallback)
        {
            value = value ?? "";
            if (characterLimit > 0 && value.Length > characterLimit)
            {
                value = value.Substring(0, characterLimit);
            }
            if (value == _text)
            {
                return;
            }
            _text = value;
            caretPosition = _text.Length;
            if (textComponent != null)
            {
                textComponent.text = _text;
            }
            // The placeholder shows only while the field is empty.
            if (placeholder != null)
            {
                placeholder.enabled = _text.Length == 0;
            }
            if (sendCallback)
            {
                onValueChanged.Invoke(_text);
            }
        }

        /// <summary>Whether c may be typed at position pos for the content type.</summary>
        private bool Accepts(char c, string current)
        {
            switch (contentType)
            {
                case ContentType.IntegerNumber:
                    return char.IsDigit(c) || c == '-' && current.Length == 0;
                case ContentType.DecimalNumber:
                    return char.IsDigit(c) || c == '-' && current.Length == 0 || c == '.' && !current.Contains(".");
                case ContentType.Alphanumeric:
                    return char.IsLetterOrDigit(c);
                case ContentType.Pin:
                    return char.IsDigit(c);
                default:
                    return !char.IsControl(c) || c == '\n' && lineType == LineType.MultiLineNewline;
            }
        }

        public void ActivateInputField()
        {
            if (isFocused || !IsActive() || !IsInteractable())
            {
                return;
            }
            isFocused = true;
            caretPosition = _text.Length;
            _allSelected = onFocusSelectAll;
            // The focused field is the event system's selection, so selecting anything else ends the edit.
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
            onSelect.Invoke(_text);
        }

        /// <summary>Ends the edit: onEndEdit fires when the field was focused.</summary>
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!isFocused)
            {
                return;
            }
            isFocused = false;
            onEndEdit.Invoke(_text);
            onDeselect.Invoke(_text);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                ActivateInputField();
            }
        }

        public virtual void OnDeselect(BaseEventData eventData) => DeactivateInputField();

        /// <summary>Host-facing: types s as a user would ('\b' erases one character); focuses the field first.</summary>
        public void Type(string s)
        {
            ActivateInputField();
            if (!isFocused || readOnly)
            {
                return;
            }
            StringBuilder sb = new StringBuilder(_allSelected && s.Length > 0 ? string.Empty : _text);
            _allSelected = false;
            foreach (char c in s)
            {
                if (c == '\b')
                {
                    if (sb.Length > 0)
                    {
                        sb.Length--;
                    }
                }
                else if (Accepts(c, sb.ToString()) && (characterLimit <= 0 || sb.Length < characterLimit))
                {
                    sb.Append(c);
                }
            }
            SetText(sb.ToString(), true);
        }

        /// <summary>Host-facing: Enter: onSubmit, then the edit ends (onEndEdit).</summary>
        public void Submit()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            onSubmit.Invoke(_text);
            if (isFocused)
            {
                DeactivateInputField();
            }
            else
            {
                onEndEdit.Invoke(_text);
            }
        }
    }
}
