// Stand-in for Unity's UI (UnityEngine.UI): texts, images, buttons, input fields, dropdowns and canvases keep their values and draw nothing.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; }
        /// <summary>
        /// Returns the plain Transform, where Unity's Graphic gives its RectTransform.
        /// </summary>
        public Transform rectTransform { get { return transform; } }
        public Graphic() { color = Color.white; }
    }
    public class Text : Graphic
    {
        public string text { get; set; }
        public int fontSize { get; set; }
        // A line of fontSize for each line of the text.
        public float preferredHeight { get { return (text ?? "").Split('\n').Length * fontSize; } }
        public Text() { text = ""; fontSize = 14; }
    }
    public class Image : Graphic { public Sprite sprite { get; set; } }
    public class RawImage : Graphic { public Texture texture { get; set; } }
    public class Button : MonoBehaviour { public bool interactable { get; set; } public Button() { interactable = true; } }
    public class InputField : MonoBehaviour
    {
        string m_text = "";
        public string text { get { return m_text; } set { m_text = value ?? ""; } }
    }
    public class Dropdown : MonoBehaviour
    {
        public class OptionData
        {
            public string text { get; set; }
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }
        public List<OptionData> options { get; set; }
        /// <summary>
        /// The value is stored as given; unlike Unity's Dropdown, setting it fires no
        /// onValueChanged event.
        /// </summary>
        public int value { get; set; }
        public Dropdown() { options = new List<OptionData>(); }
        public void AddOptions(List<OptionData> o) { options.AddRange(o); }
        public void ClearOptions() { options.Clear(); value = 0; }
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; }
        public Canvas() { sortingLayerName = "Default"; }
    }
}
