// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.Events): graphics, texts, images, buttons, input fields, dropdowns and canvases keep their values and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 a);
    public delegate void UnityAction<T0, T1>(T0 a, T1 b);

    public class UnityEvent
    {
        readonly List<UnityAction> m_calls = new List<UnityAction>();
        public void AddListener(UnityAction a) { m_calls.Add(a); }
        public void RemoveListener(UnityAction a) { m_calls.Remove(a); }
        public void RemoveAllListeners() { m_calls.Clear(); }
        public void Invoke() { foreach (UnityAction a in m_calls.ToArray()) a(); }
    }
    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> m_calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> a) { m_calls.Add(a); }
        public void RemoveListener(UnityAction<T0> a) { m_calls.Remove(a); }
        public void RemoveAllListeners() { m_calls.Clear(); }
        public void Invoke(T0 v) { foreach (UnityAction<T0> a in m_calls.ToArray()) a(v); }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class Graphic : UIBehaviour
    {
        public Color color { get; set; }
        public bool raycastTarget { get; set; }
        public RectTransform rectTransform { get { return GetComponent<RectTransform>() ?? gameObject.AddComponent<RectTransform>(); } }
        public Material material { get; set; }
        public Graphic() { color = Color.white; raycastTarget = true; }
        public void SetAllDirty() { }
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { Color c = color; c.a = alpha; color = c; }
    }
    public class MaskableGraphic : Graphic { }
    public class Text : MaskableGraphic
    {
        public string text { get; set; }
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; }
        public float lineSpacing { get; set; }
        public bool resizeTextForBestFit { get; set; }
        public float preferredWidth { get { return (text ?? "").Length * fontSize * 0.5f; } }
        public float preferredHeight { get { return fontSize; } }
        public Text() { text = ""; fontSize = 14; }
    }
    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite { get; set; }
        public Sprite overrideSprite { get; set; }
        public Type type { get; set; }
        public float fillAmount { get; set; }
        public bool preserveAspect { get; set; }
        public void SetNativeSize() { }
        public Image() { fillAmount = 1f; }
    }
    public class RawImage : MaskableGraphic { public Texture texture { get; set; } public Rect uvRect { get; set; } }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; }
        public Graphic targetGraphic { get; set; }
        public Selectable() { interactable = true; }
        public void Select() { }
    }
    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; }
        public Button() { onClick = new ButtonClickedEvent(); }
    }
    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        bool m_isOn;
        public ToggleEvent onValueChanged { get; set; }
        public bool isOn { get { return m_isOn; } set { if (m_isOn == value) return; m_isOn = value; onValueChanged.Invoke(value); } }
        public Toggle() { onValueChanged = new ToggleEvent(); }
    }
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        float m_value;
        public float minValue { get; set; }
        public float maxValue { get; set; }
        public SliderEvent onValueChanged { get; set; }
        public float value { get { return m_value; } set { float v = Mathf.Clamp(value, minValue, maxValue); if (v == m_value) return; m_value = v; onValueChanged.Invoke(v); } }
        public Slider() { maxValue = 1f; onValueChanged = new SliderEvent(); }
    }
    public class InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public class SubmitEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }
        string m_text = "";
        public string text { get { return m_text; } set { string v = value ?? ""; if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit); if (v == m_text) return; m_text = v; onValueChanged.Invoke(v); } }
        public int characterLimit { get; set; }
        public ContentType contentType { get; set; }
        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public bool isFocused { get { return false; } }
        public bool readOnly { get; set; }
        public SubmitEvent onEndEdit { get; set; }
        public OnChangeEvent onValueChanged { get; set; }
        public InputField() { onEndEdit = new SubmitEvent(); onValueChanged = new OnChangeEvent(); }
        public void ActivateInputField() { }
        public void DeactivateInputField() { }
    }
    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text { get; set; }
            public Sprite image { get; set; }
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
        }
        public class DropdownEvent : UnityEvent<int> { }
        int m_value;
        public List<OptionData> options { get; set; }
        public DropdownEvent onValueChanged { get; set; }
        public int value { get { return m_value; } set { if (m_value == value) return; m_value = value; onValueChanged.Invoke(value); } }
        public Dropdown() { options = new List<OptionData>(); onValueChanged = new DropdownEvent(); }
        public void AddOptions(List<OptionData> o) { options.AddRange(o); }
        public void AddOptions(List<string> o) { foreach (string s in o) options.Add(new OptionData(s)); }
        public void AddOptions(List<Sprite> o) { foreach (Sprite s in o) options.Add(new OptionData(s)); }
        public void ClearOptions() { options.Clear(); m_value = 0; }
        public void RefreshShownValue() { }
    }
    public class ScrollRect : UIBehaviour { public Vector2 normalizedPosition { get; set; } public float verticalNormalizedPosition { get; set; } public float horizontalNormalizedPosition { get; set; } }
    public class Mask : UIBehaviour { public bool showMaskGraphic { get; set; } }
    public class CanvasScaler : UIBehaviour { }
    public class GraphicRaycaster : UIBehaviour { }
}

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; }
        public int sortingLayerID { get; set; }
        public bool overrideSorting { get; set; }
        public float planeDistance { get; set; }
        public float scaleFactor { get; set; }
        public Canvas() { sortingLayerName = "Default"; scaleFactor = 1f; }
        public static void ForceUpdateCanvases() { }
    }
    public class CanvasGroup : Component { public float alpha { get; set; } public bool interactable { get; set; } public bool blocksRaycasts { get; set; } public CanvasGroup() { alpha = 1f; interactable = true; blocksRaycasts = true; } }
    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        public Rect rect { get { return new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y); } }
    }
}
