// Plain stand-in for TextMesh Pro (TMPro): texts, the input field with its validator, and the dropdown.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        [SerializeField] protected string m_text = "";
        public virtual string text { get => m_text; set => m_text = value ?? ""; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_Dropdown : Selectable
    {
        [SerializeField] private int m_Value;
        public int value { get => m_Value; set => m_Value = value; }
    }

    public abstract class TMP_InputValidator : ScriptableObject
    {
        public abstract char Validate(ref string text, ref int pos, char ch);
    }

    public class TMP_InputField : Selectable
    {
        public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] private string m_Text = "";
        [SerializeField] private bool m_ReadOnly;
        public TMP_Text textComponent;
        public TMP_InputValidator inputValidator;
        public SelectionEvent onSelect { get; } = new SelectionEvent();

        /// <summary>The field's text, also shown in its text component.</summary>
        public string text
        {
            get => m_Text;
            set
            {
                m_Text = value ?? "";
                if (textComponent != null) textComponent.text = m_Text;
            }
        }

        public bool readOnly { get => m_ReadOnly; set => m_ReadOnly = value; }

        /// <summary>The player selects the field: onSelect fires with its text.</summary>
        public void Select() => onSelect.Invoke(m_Text);

        /// <summary>The player types one character at the end; the validator, where set, decides what is added.</summary>
        public void Append(char ch)
        {
            if (m_ReadOnly) return;
            string t = m_Text;
            int pos = t.Length;
            if (inputValidator != null) inputValidator.Validate(ref t, ref pos, ch);
            else t += ch;
            text = t;
        }
    }
}
