// Stand-in for TextMesh Pro (namespace TMPro), not the real package: TextMeshProUGUI holds its
// text and colour (through UnityEngine.UI.Graphic), TMP_InputField holds its text and raises
// onValueChanged when the text changes. Nothing is rendered.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TextMeshProUGUI : Graphic
    {
        [SerializeField] private string m_text = "";

        public string text
        {
            get { return m_text; }
            set { m_text = value; }
        }
    }

    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] private string m_Text = "";
        private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged ?? (m_OnValueChanged = new OnChangeEvent()); }
        }

        /// <summary>Never null; a change raises onValueChanged.</summary>
        public string text
        {
            get { return m_Text ?? ""; }
            set
            {
                string v = value ?? "";
                if (v == (m_Text ?? "")) return;
                m_Text = v;
                onValueChanged.Invoke(v);
            }
        }
    }
}
