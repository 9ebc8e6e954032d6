// Stand-in for Unity's UI module (UnityEngine.UI), not the real engine: the uGUI components the
// game reads and writes (Text, Image, Button, Toggle, Slider, InputField) as plain MonoBehaviours
// that hold their state. Nothing is drawn and no pointer input exists; the host reads the state and
// invokes the events in place of touches. Setting Toggle.isOn, Slider.value or InputField.text to a
// different value raises onValueChanged, as in Unity.
// State fields are [SerializeField] (copied by Instantiate like Unity's serialized UI state); the
// events are not, so a clone starts with no runtime listeners, as in Unity.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>Base of the visible UI elements: a tint colour.</summary>
    public class Graphic : MonoBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }
    }

    public class Text : Graphic
    {
        [SerializeField] private string m_Text = "";

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }
    }

    public class Image : Graphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        /// <summary>0..1, clamped as Unity does.</summary>
        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = value < 0f ? 0f : (value > 1f ? 1f : value); }
        }
    }

    /// <summary>Base of the controls the player can operate.</summary>
    public class Selectable : MonoBehaviour
    {
        [SerializeField] private bool m_Interactable = true;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick ?? (m_OnClick = new ButtonClickedEvent()); }
        }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        private ToggleEvent m_OnValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged
        {
            get { return m_OnValueChanged ?? (m_OnValueChanged = new ToggleEvent()); }
        }

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float m_MinValue = 0f;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private float m_Value = 0f;
        private SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged
        {
            get { return m_OnValueChanged ?? (m_OnValueChanged = new SliderEvent()); }
        }

        public float minValue
        {
            get { return m_MinValue; }
            set { m_MinValue = value; Set(m_Value); }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set { m_MaxValue = value; Set(m_Value); }
        }

        /// <summary>Kept within [minValue, maxValue]; a change raises onValueChanged.</summary>
        public float value
        {
            get { return m_Value; }
            set { Set(value); }
        }

        private void Set(float input)
        {
            float lo = System.Math.Min(m_MinValue, m_MaxValue);
            float hi = System.Math.Max(m_MinValue, m_MaxValue);
            float clamped = input < lo ? lo : (input > hi ? hi : input);
            if (clamped == m_Value) return;
            m_Value = clamped;
            onValueChanged.Invoke(clamped);
        }
    }

    public class InputField : Selectable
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
