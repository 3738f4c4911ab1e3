// Stand-in for TextMeshPro (TMPro), written here: text components and the input field, kept as plain state.
// One input field is focused at a time.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        [SerializeField] string m_text = "";
        [SerializeField] float m_fontSize = 36f;
        [SerializeField] Color32 m_faceColor = new Color32(255, 255, 255, 255);
        [SerializeField] Color32 m_outlineColor = new Color32(0, 0, 0, 255);

        public virtual string text { get { return m_text; } set { m_text = value ?? ""; } }
        public float fontSize { get { return m_fontSize; } set { m_fontSize = value; } }
        public Color32 faceColor { get { return m_faceColor; } set { m_faceColor = value; } }
        public Color32 outlineColor { get { return m_outlineColor; } set { m_outlineColor = value; } }

        public void SetText(string sourceText) { text = sourceText; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public enum CharacterValidation { None, EmailAddress }

        [SerializeField] string m_Text = "";
        [SerializeField] CharacterValidation m_CharacterValidation;
        public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        /// <summary>
        /// The setting is only stored; this stub validates no text.
        /// </summary>
        public CharacterValidation characterValidation { get { return m_CharacterValidation; } set { m_CharacterValidation = value; } }
        public bool isFocused { get { return s_Focused == this && this; } }
        public void Select() { s_Focused = this; }
        /// <summary>
        /// Focus moves at once here, while TextMeshPro's ActivateInputField takes focus only on the
        /// next update.
        /// </summary>
        public void ActivateInputField() { s_Focused = this; }
    }
}
